using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;

/// <summary>
/// One reward of a check-in day: the boost run when the day is collected.
/// </summary>
public class DailyReward
{
    public int day;
    public bool majorReward;
    public Boost boost;

    public DailyReward(int day, bool majorReward, Boost boost)
    {
        this.day = day;
        this.majorReward = majorReward;
        this.boost = boost;
    }

    /// <summary>
    /// The amount and the translated currency name, e.g. "250 Gold".
    /// </summary>
    public string DisplayText()
    {
        string name = LocalizationManager.GetTermTranslation("General/Currency/" + boost.Constant) ?? boost.Constant;
        return StringFormatter.FormatValueString(boost.EffectiveAmount()) + " " + name;
    }
}

/// <summary>
/// Rewards grouped by day, in day order: entry i holds the rewards of one day.
/// </summary>
public class DailyRewardInformation : List<List<DailyReward>>
{
    /// <summary>
    /// The last day number the rewards cover.
    /// </summary>
    public int Days()
    {
        return Count == 0 ? 0 : this[Count - 1][0].day;
    }
}
