/*
 * Builds the text of a combatant's detailed stats sheet each time the dialog is enabled, from
 * localized format strings whose placeholder tokens are replaced with stat names, values, gains
 * and colour tags. OnEnable writes the sections into one StringBuilder in a fixed order (basic
 * stats, signature move, passive skills, then perks) and assigns the finished text once. For a
 * Teammate it applies a speculative state before any stat is read and undoes it after the perk
 * section, so those two calls must stay paired around all the reads. Combatant must be assigned
 * before the dialog is enabled.
 */
#region Imports

using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using IdleEngine.Models;
using IdleEngine.Helpers;
using IdleEngine.Modules;

#endregion

public class DetailedStatsDialog : MonoBehaviour
{
    /// <summary>
    /// Tokens inside the localized format terms; PrintStat replaces them with the stat's name, its
    /// boosted value and its gain.
    /// </summary>
    const string StatName = "{[STAT_NAME]}";
    const string StatValue = "{[STAT_VALUE]}";
    const string BoostedStatValue = "{[BOOSTED_STAT_VALUE]}";
    const string Newline = "{[BR]}";

    #region Basic Stats Consts

    const string BasicStatsHeader = "Dialogs/DetailedStats/Headers/BasicStats";
    const string BasicStatsFormat = "Dialogs/DetailedStats/Formats/BasicStats";

    const string Power = "Dialogs/DetailedStats/Stats/Power";
    const string Damage = "Dialogs/DetailedStats/Stats/Damage";
    const string CritChance = "Dialogs/DetailedStats/Stats/CritChance";
    const string CritDamage = "Dialogs/DetailedStats/Stats/CritDamage";
    const string Health = "Dialogs/DetailedStats/Stats/Health";

    #endregion

    #region Signature Stat Consts

    const string SigMoveHeader = "Dialogs/DetailedStats/Headers/SigMove";
    const string SigMoveFormat = "Dialogs/DetailedStats/Formats/SigMove";

    const string DamageMultiplier = "Dialogs/DetailedStats/Stats/DamageMultiplier";
    const string SigMoveStrength = "Dialogs/DetailedStats/Stats/SignatureStrength";
    const string SigMoveDuration = "Dialogs/DetailedStats/Stats/SignatureDuration";
    const string SigMoveCooldown = "Dialogs/DetailedStats/Stats/SignatureCooldown";

    #endregion

    #region Perk Stat Consts

    const string PerksHeader = "Dialogs/DetailedStats/Headers/Perks/";
    const string PerksFormat = "Dialogs/DetailedStats/Formats/Perks";

    /// <summary>
    /// PrintSkills fills Level and Description in the passive skill format.
    /// </summary>
    const string Name = "{[NAME]}";
    const string Description = "{[DESCRIPTION]}";

    #endregion

    #region Passive Skills Stat Consts

    const string PassiveHeader = "Dialogs/DetailedStats/Headers/PassiveSkills";
    const string PassiveFormat = "Dialogs/DetailedStats/Formats/PassiveSkills";
    const string Level = "{[LEVEL]}";

    #endregion

    public IAlliedCombatant Combatant { get; set; }

    [SerializeField]
    private Text statsText;
    private StringBuilder sb;

    private void OnEnable()
    {
        List<Teammate> removed = null;
        int grade = this.Combatant.Grade;
        if (this.Combatant is Teammate) {
            // Teammate only: the level is floored at 1 and the grade raised to at least
            // MinimumGrade before applying. The original grade was captured first so the undo
            // receives it, and the returned list is handed back to UnApplySpeculative.
            removed = Combatant.ApplySpeculative(Mathf.Max(1, this.Combatant.Level), Mathf.Max(this.Combatant.MinimumGrade, grade), this.Combatant.Fragments, true, true);
        }
        this.sb = new StringBuilder();


        #region Basic Stats

        this.sb.AppendLine(I2.Loc.LocalizationManager.GetTermTranslation(BasicStatsHeader));
        string format = I2.Loc.LocalizationManager.GetTermTranslation(BasicStatsFormat);

        // Each stat is computed twice, with both flags true for the boosted value and both false
        // for the base, so PrintStat can show the difference.
        this.PrintStat(format, Power, this.Combatant.CalculatePower(this.Combatant.Level, this.Combatant.Grade, this.Combatant.Fragments, true, true), this.Combatant.CalculatePower(this.Combatant.Level, this.Combatant.Grade, this.Combatant.Fragments, false, false));
        this.PrintStat(format, Damage, this.Combatant.Damage(true, true), this.Combatant.Damage(false, false));
        // Crit chance is a fraction, so formatValue false prints it with the P0 percent format,
        // e.g. 0.25 as 25 percent.
        this.PrintStat(format, CritChance, this.Combatant.CritChance(true, true), this.Combatant.CritChance(false, false), false);
        this.PrintStat(format, CritDamage, this.Combatant.CritDamage(true, true), this.Combatant.CritDamage(false, false));
        if (this.Combatant is Teammate) {
            this.PrintStat(format, Health, this.Combatant.TotalHealth(true, true), this.Combatant.TotalHealth(false, false));
        }

        #endregion

        #region Special Stats

        this.sb.AppendLine();
        this.sb.AppendLine(I2.Loc.LocalizationManager.GetTermTranslation(SigMoveHeader));
        format = I2.Loc.LocalizationManager.GetTermTranslation(SigMoveFormat);

        this.PrintStat(format, DamageMultiplier, this.Combatant.SpecialDamageModifier(true, true), this.Combatant.SpecialDamageModifier(false, false), false);
        this.PrintStat(format, SigMoveStrength, this.Combatant.SpecialStrength(true, true), this.Combatant.SpecialStrength(false, false));
        this.PrintStat(format, SigMoveDuration, this.Combatant.SpecialDuration(true, true), this.Combatant.SpecialDuration(false, false));
        this.PrintStat(format, SigMoveCooldown, this.Combatant.SpecialCooldown(true, true), this.Combatant.SpecialCooldown(false, false));

        #endregion

        #region Passive Skills

        this.PrintSkills();

        #endregion

        #region Perks

        if (this.Combatant is Player) {
            this.PrintPerks(Perk.PerkCategory.Player);
            this.PrintPerks(Perk.PerkCategory.CombatantType, this.Combatant.GetCombatantType().Identifier);
        }
        else if (this.Combatant is Teammate) {
            this.PrintPerks(Perk.PerkCategory.CombatantType, this.Combatant.GetCombatantType().Identifier);
            this.PrintPerks(Perk.PerkCategory.Teammate, this.Combatant.Identifier);
            // Undoes the speculative apply from the start with the original grade; this happens
            // only in the Teammate branch, the only case where removed was set.
            Combatant.UnApplySpeculative(removed, this.Combatant.Level, grade, this.Combatant.Fragments, true, true);
        }

        #endregion

        this.statsText.text = this.sb.ToString();
        // Returns the scroll view to the top so the new text is read from its start.
        this.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
    }
    /// <summary>
    /// Writes one stat line showing the boosted value, plus the gain over base only when it is
    /// positive. With formatValue true, a gain of at least 1 uses the game's value formatter and a
    /// smaller gain the N format; with formatValue false the gain uses P0, e.g. 0.05 as +5 percent.
    /// A zero or negative gain leaves the token empty.
    /// </summary>
    private void PrintStat(string format, string statTerm, double boosted, double unboosted, bool formatValue = true)
    {
        double delta = boosted - unboosted;
        string boostedValue = formatValue ? StringFormatter.FormatValueString(boosted) : boosted.ToString("P0", StringFormatter.GetCultureInfo());
        string deltaValue = string.Empty;
        if (formatValue && delta >= 1) {
            deltaValue = string.Format("+{0}", StringFormatter.FormatValueString(delta));
        }
        else if (delta > 0) {
            deltaValue = string.Format("+{0}", delta.ToString(formatValue ? "N" : "P0", StringFormatter.GetCultureInfo()));
        }
        // Colour tokens in the format pass through here untouched and become rich-text tags in
        // Colorize.
        string s = format.Replace(StatName, I2.Loc.LocalizationManager.GetTermTranslation(statTerm))
                         .Replace(StatValue, boostedValue)
                         .Replace(BoostedStatValue, deltaValue);
        this.sb.AppendLine(this.Colorize(s));
    }

    /// <summary>
    /// Maps colour tokens found in localized strings to Unity rich-text colour tags; the boosted
    /// stat and unlocked skill colours are the same green.
    /// </summary>
    private static readonly Dictionary<string, string> ColorReplacements = new Dictionary<string, string>(){
        { "{[STAT_NAME_COLOR]}", "<color=#4786D0FF>" },
        { "{[BOOSTED_STAT_COLOR]}", "<color=#77D300FF>" },
        { "{[UNLOCKED_SKILL_COLOR]}", "<color=#77D300FF>" },
        { "{[END_COLOR]}", "</color>" }
    };

    /// <summary>
    /// Applies each mapping in turn; any token not in the table stays in the text as written.
    /// </summary>
    private string Colorize(string s)
    {
        foreach (var replacement in ColorReplacements) {
            s = s.Replace(replacement.Key, replacement.Value);
        }
        return s;
    }

    /// <summary>
    /// Lists only unlocked perks of a category. The header, preceded by a blank line, is written
    /// once before the first unlocked perk, so a category with none prints nothing. For combatant
    /// type perks catId also names the type in the header, while teammate headers use the current
    /// combatant's name.
    /// </summary>
    private void PrintPerks(Perk.PerkCategory cat, string catId = null)
    {
        bool printHeader = true;
        List<Perk> perks = PerkManager.instance.GetPerksByCategory(cat, catId);
        for (int i = 0; i < perks.Count; i++) {
            Perk perk = perks[i];
            if (!perk.IsUnlocked()) {
                continue;
            }
            if (printHeader) {
                string header = I2.Loc.LocalizationManager.GetTermTranslation("Config/Perks/Categories/" + cat.ToString());
                if (cat == Perk.PerkCategory.CombatantType) {
                    header = header.Replace("{[TYPE]}", I2.Loc.LocalizationManager.GetTermTranslation(ConfigManager.instance.GetCombatentTypeById(catId).GetNameTerm()));
                }
                else if (cat == Perk.PerkCategory.Teammate) {
                    header = header.Replace("{[TEAMMATE]}", I2.Loc.LocalizationManager.GetTermTranslation(this.Combatant.GetNameTerm()));
                }
                this.sb.AppendLine();
                this.sb.AppendLine(header.ToUpper());
                printHeader = false;
            }
            this.sb.AppendLine(this.Colorize("{[UNLOCKED_SKILL_COLOR]}" + perk.Description() + "{[END_COLOR]}"));
        }
    }

    /// <summary>
    /// Lists every passive skill for the combatant, owned or not, under a header written before the
    /// first one; each line shows the level required, and owned skills get the unlocked colour.
    /// </summary>
    private void PrintSkills()
    {
        bool printHeader = true;
        var skills = PassiveSkillManager.instance.GetAllSkillsForTeammate(this.Combatant);
        for (int i = 0; i < skills.Count; i++) {
            var skill = skills[i];
            if (printHeader) {
                this.sb.AppendLine();
                this.sb.AppendLine(I2.Loc.LocalizationManager.GetTermTranslation(PassiveHeader));
                printHeader = false;
            }
            string format = I2.Loc.LocalizationManager.GetTermTranslation(PassiveFormat);

            string description;
            if (skill.Owned) {
                description = string.Format("{0}{1}{2}", "{[UNLOCKED_SKILL_COLOR]}", skill.Description(), "{[END_COLOR]}");
            }
            else {
                description = skill.Description();
            }
            string s = format.Replace(Level, skill.LevelRequired.ToString(StringFormatter.GetCultureInfo()))
                             .Replace(Description, description);
            this.sb.AppendLine(this.Colorize(s));
        }
    }

}
