using System;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;

/// <summary>
/// A perk card. Its parts (PerkImage, PerkDescription, PerkFragments, PerkGradeStars…) find the
/// panel above them and redraw on OnPerkChanged; the state says how much of the card shows.
/// </summary>
public class PerkPanel : CardPanel
{
    public enum PerkState
    {
        Normal,
        Preview,
        PreviewShards
    }

    private const string NAME_TERM_PREFIX = "Config/Perks/Name/";
    private const string TEMPLATE_TERM_PREFIX = "Config/Perks/DescriptionTemplates/";

    public event Action<Perk> OnPerkChanged;

    public Perk Perk { get; private set; }
    public PerkState State { get; private set; }
    // When set, shown in place of the perk's own grade and fragment count.
    public int? GradeOverride { get; private set; }
    public int? FragmentOverride { get; private set; }

    public void SetPerk(Perk perk, PerkState state, int? gradeOverride, int? fragmentOverride)
    {
        Perk = perk;
        State = state;
        GradeOverride = gradeOverride;
        FragmentOverride = fragmentOverride;
        if (OnPerkChanged != null)
        {
            OnPerkChanged(perk);
        }
    }

    public override string CardNameTerm()
    {
        return Perk == null ? base.CardNameTerm() : NAME_TERM_PREFIX + Perk.Identifier;
    }

    /// <summary>
    /// The description template of the perk's boost constant; OnLocalizeCardSubtitle fills it in.
    /// </summary>
    public override string CardSubtitleTerm()
    {
        if (Perk == null)
        {
            return base.CardSubtitleTerm();
        }
        Constant constant = BoostManager.instance.GetConstant(Perk.GetCurrentBoost().Constant);
        bool scoped = constant != null && !string.IsNullOrEmpty(constant.DisplayDescription);
        return TEMPLATE_TERM_PREFIX + (scoped ? constant.DisplayDescription : "Unscoped");
    }

    public override void OnLocalizeCardSubtitle()
    {
        if (Perk != null)
        {
            Localize.MainTranslation = Perk.Description(Localize.MainTranslation);
        }
    }

    public override object Model()
    {
        return Perk;
    }
}
