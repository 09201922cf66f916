/*
 * Holds one achievement's definition, set once in the constructor, plus a settable Attained flag.
 * Progress reads the live record value from AchievementManager and divides it by the target. The
 * localization helpers build term keys from Identifier and put the formatted target into the
 * translated text.
 */
using System;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    /// <summary>
    /// A goal reached when a record gets to RecordAmount; it pays its reward once.
    /// </summary>
    public class Achievement
    {
        public string Identifier { get; protected set; }
        public string Type { get; protected set; }
        public string RecordId { get; protected set; }
        public double RecordAmount { get; protected set; }
        public string RewardCurrency { get; protected set; }
        public double RewardAmount { get; protected set; }
        public string IosId { get; protected set; }
        public string GooglePlayId { get; protected set; }
        /// <summary>
        /// Attained is publicly settable, and once it is true Progress reports 1 whatever the
        /// record holds.
        /// </summary>
        public bool Attained { get; set; }

        public Achievement(string identifier, string type, string recordId, double recordAmount, string rewardCurrency, double rewardAmount, string iosId, string googlePlayId)
        {
            Identifier = identifier;
            Type = type;
            RecordId = recordId;
            RecordAmount = recordAmount;
            RewardCurrency = rewardCurrency;
            RewardAmount = rewardAmount;
            IosId = iosId;
            GooglePlayId = googlePlayId;
        }

        /// <summary>
        /// From 0 to 1: the record against its target.
        /// </summary>
        public double Progress()
        {
            // Record 30 against a target of 50 gives 0.6, and a record of 80 is capped at 1.
            return Attained ? 1d : Math.Min(1d, AchievementManager.instance.GetRecord(RecordId) / RecordAmount);
        }

        public string GetNameTerm()
        {
            return "Config/Achievements/Name/" + Identifier;
        }

        public string GetDescriptionTerm()
        {
            return "Config/Achievements/Description/" + Identifier;
        }

        /// <summary>
        /// The translated name with {[AMOUNT]} filled in with the target.
        /// </summary>
        public string AttainedDescription()
        {
            // This reads the name term, not the description term, and falls back to Identifier
            // when the translation lookup returns null.
            string text = LocalizationManager.GetTermTranslation(GetNameTerm()) ?? Identifier;
            // With RecordAmount 1000, a text such as "Reach {[AMOUNT]} wins" gets the formatted
            // value of 1000 in place of the token.
            return text.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(RecordAmount));
        }
    }
}
