/*
 * Base for allied fighters. Subclasses supply base stats, costs, passive skills and cooldowns, and
 * this class turns those into boosted stats, combat timers and a power score. Each stat goes from
 * BaseStat through Boosted, which multiplies it by one plus the BoostManager constant BoostPrefix
 * + stat, scoped by CombatantTypeId and Identifier. DPS, CalculatePower and the remaining-cooldown
 * helpers combine those stats. The speculative methods overwrite Level, Grade and Fragments so the
 * same formulas can price another state.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    /// <summary>
    /// State and stat formulas shared by the player and teammates. A stat is its base value times
    /// (1 + the boosts on "{prefix}{stat}"), boosts filtered on the combatant type and identifier;
    /// damage also takes "global_damage".
    /// </summary>
    public abstract class AlliedCombatant : IAlliedCombatant
    {
        public const string GlobalDamageConstant = "global_damage";
        private const string NAME_TERM_PREFIX = "Config/Teammates/Name/";
        private const string TICKER_TERM = "Config/Teammates/SignatureMoveTicker";

        public string Identifier { get; protected set; }
        public string Name { get; set; }
        public string CombatantTypeId { get; set; }
        public string SignatureMoveName { get; set; }
        public bool IsFemale { get; protected set; }
        public int Level { get; protected set; }
        public int Grade { get; protected set; }
        public int Fragments { get; protected set; }
        /// <summary>
        /// Compared against boosted TotalHealth, so the combatant counts as knocked out once this
        /// reaches it.
        /// </summary>
        public double SustainedDamage { get; set; }
        public bool HasUsedSpecial { get; protected set; }
        public double TimeSinceUsedSpecial { get; protected set; }

        // Combat clocks CombatManager advances; not saved.
        public double TimeSinceAttack { get; set; }
        public double TimeSinceKnockout { get; set; }

        public abstract int MinimumGrade { get; }
        public abstract string SpriteName { get; }
        protected abstract string BoostPrefix { get; }

        public abstract double LevelUpgradeCost();
        public abstract void LevelUp();
        public abstract PassiveSkill NextPassiveSkill();
        public abstract PassiveSkill MostRecentPassiveSkill();
        public abstract bool IsUnlocked();
        public abstract double KnockoutCooldown();
        public abstract double HealPercentage();

        // A stat before boosts, by its boost name: "damage", "health", "crit_chance", "crit_damage",
        // "cooldown", "special_damage", "special_strength", "special_duration" or "special_cooldown".
        protected abstract double BaseStat(string stat);

        public virtual void SetLevel(int level)
        {
            Level = level;
        }

        public CombatantType GetCombatantType()
        {
            return Singleton<ConfigManager>.instance.GetCombatentTypeById(CombatantTypeId);
        }

        public string GetNameTerm()
        {
            return NAME_TERM_PREFIX + Identifier;
        }

        public string GetSignatureMoveTickerText()
        {
            // When a translation is missing, the built-in format and the plain Name are used, and
            // the finished line is upper-cased.
            string format = LocalizationManager.GetTermTranslation(TICKER_TERM) ?? "{[NAME]}: {[MOVE_NAME]}!";
            string name = LocalizationManager.GetTermTranslation(GetNameTerm()) ?? Name;
            return format.Replace("{[NAME]}", name).Replace("{[MOVE_NAME]}", SignatureMoveName).ToUpper();
        }

        public bool IsKnockedOut()
        {
            // Uses boosted health, so a health boost ending can knock out a combatant whose damage
            // has not changed.
            return SustainedDamage >= TotalHealth();
        }

        // PassiveSkillManager only knows identifiers that have skills in its sheet.
        public bool HasPassiveSkills()
        {
            // Each call returns null when no skill exists in that direction.
            return NextPassiveSkill() != null || MostRecentPassiveSkill() != null;
        }

        public void SetTimeSinceSpecialUsed(double time, bool used)
        {
            TimeSinceUsedSpecial = time;
            HasUsedSpecial = used;
        }

        #region Stats

        /// <summary>
        /// Grows per level from base (base * exp ^ (level - 1) * the level's threshold), and grade
        /// raises the growth: * (1 + multiplier * grade) ^ (level / divider).
        /// </summary>
        protected double Grown(double baseValue, double exp, double threshold, double gradeMultiplier, double gradeDivider)
        {
            // Example: base 10, exp 1.1, level 3, threshold 1, grade 2, multiplier 0.5, divider 10
            // gives 10 * 1.21 * 2^0.3, about 14.9. A level at or below 0 makes the grade factor 1.
            return baseValue * Math.Pow(exp, Level - 1) * threshold * Math.Pow(1 + gradeMultiplier * Grade, Math.Max(0, Level) / gradeDivider);
        }

        protected double Boosted(double value, string stat, bool applyBoosts, bool applyFinite)
        {
            if (!applyBoosts)
            {
                // Without boosts the raw value is returned, which the applyBoosts=false stat calls
                // rely on.
                return value;
            }
            // A base of 100 with boosts summing to 0.25 gives 125. A missing constant counts as 0,
            // leaving the value unchanged.
            return value * (1 + Singleton<BoostManager>.instance.GetConstantValue(BoostPrefix + stat, 0, CombatantTypeId, Identifier, applyFinite));
        }

        private double Stat(string stat, bool applyBoosts, bool applyFinite)
        {
            return Boosted(BaseStat(stat), stat, applyBoosts, applyFinite);
        }

        public double Damage(bool applyBoosts = true, bool applyFinite = true)
        {
            // Global damage scales only the unboosted base and is added, not multiplied. Base 100,
            // damage boost 0.5 and global 0.2 give 150 + 20 = 170.
            double global = applyBoosts ? Singleton<BoostManager>.instance.GetConstantValue(GlobalDamageConstant, 0, CombatantTypeId, Identifier, applyFinite) : 0;
            return Stat("damage", applyBoosts, applyFinite) + BaseStat("damage") * global;
        }

        public double TotalHealth(bool applyBoosts = true, bool applyFinite = true)
        {
            return Stat("health", applyBoosts, applyFinite);
        }

        public double CritChance(bool applyBoosts = true, bool applyFinite = true)
        {
            // Capped at 1 so a crit chance above 100% from boosts cannot inflate DPS.
            return Math.Min(1, Stat("crit_chance", applyBoosts, applyFinite));
        }

        public double CritDamage(bool applyBoosts = true, bool applyFinite = true)
        {
            return Stat("crit_damage", applyBoosts, applyFinite);
        }

        public double Cooldown(bool applyBoosts = true, bool applyFinite = true)
        {
            return Stat("cooldown", applyBoosts, applyFinite);
        }

        public double SpecialDamageModifier(bool applyBoosts = true, bool applyFinite = true)
        {
            return Stat("special_damage", applyBoosts, applyFinite);
        }

        public double SpecialStrength(bool applyBoosts = true, bool applyFinite = true)
        {
            return Stat("special_strength", applyBoosts, applyFinite);
        }

        public double SpecialDuration(bool applyBoosts = true, bool applyFinite = true)
        {
            return Stat("special_duration", applyBoosts, applyFinite);
        }

        public double SpecialCooldown(bool applyBoosts = true, bool applyFinite = true)
        {
            return Stat("special_cooldown", applyBoosts, applyFinite);
        }

        /// <summary>
        /// Average damage per second of normal attacks, crits included.
        /// </summary>
        public double DPS(bool applyBoosts = true, bool applyFinite = true)
        {
            // Damage 100, crit chance 0.2 and crit damage 2 average 120 per hit; with a cooldown
            // of 1.5 that is 80 DPS. The 0.01 floor keeps a zero cooldown from dividing by zero.
            double average = Damage(applyBoosts, applyFinite) * (1 + CritChance(applyBoosts, applyFinite) * (CritDamage(applyBoosts, applyFinite) - 1));
            return average / Math.Max(0.01, Cooldown(applyBoosts, applyFinite));
        }

        public double CooldownRemaining()
        {
            // TimeSinceAttack is advanced by combat code; the result stays at 0 once the cooldown
            // has passed.
            return Math.Max(0, Cooldown() - TimeSinceAttack);
        }

        public double SpecialCooldownRemaining()
        {
            // Reports 0 until the special has been used at least once.
            return HasUsedSpecial ? Math.Max(0, SpecialCooldown() - TimeSinceUsedSpecial) : 0;
        }

        public double KnockoutCooldownRemaining()
        {
            // Reports 0 whenever the combatant is not knocked out.
            return IsKnockedOut() ? Math.Max(0, KnockoutCooldown() - TimeSinceKnockout) : 0;
        }

        #endregion

        #region Power

        /// <summary>
        /// Weighted sum (power_formula weights) of attack DPS, signature move DPS and health.
        /// </summary>
        public double CalculatePower(bool applyBoosts = true, bool applyFinite = true)
        {
            var config = Singleton<ConfigManager>.instance;
            // The special cooldown is floored at 1 second here, unlike the 0.01 floor inside DPS.
            double specialDps = Damage(applyBoosts, applyFinite) * SpecialDamageModifier(applyBoosts, applyFinite) / Math.Max(1, SpecialCooldown(applyBoosts, applyFinite));
            return config.PowerFormulaDamageWeight * DPS(applyBoosts, applyFinite)
                + config.PowerFormulaSpecialWeight * specialDps
                + config.PowerFormulaHPWeight * TotalHealth(applyBoosts, applyFinite);
        }

        public double CalculatePower(int level, int grade, int fragments, bool applyBoosts = true, bool applyFinite = true)
        {
            // The old values are restored after the calculation, so the call leaves the combatant
            // as it was.
            int oldLevel = Level, oldGrade = Grade, oldFragments = Fragments;
            Level = level;
            Grade = grade;
            Fragments = fragments;
            double power = CalculatePower(applyBoosts, applyFinite);
            Level = oldLevel;
            Grade = oldGrade;
            Fragments = oldFragments;
            return power;
        }

        /// <summary>
        /// Shows the combatant at the given state; a teammate not on the team also gets the boosts
        /// it would bring when hired, and is returned so UnApplySpeculative takes them off again.
        /// </summary>
        public virtual List<Teammate> ApplySpeculative(int level, int grade, int fragments, bool applyBoosts, bool applyFinite)
        {
            // The base version only sets the three fields and returns an empty list, so there are
            // no boosts to undo.
            Level = level;
            Grade = grade;
            Fragments = fragments;
            return new List<Teammate>();
        }

        /// <summary>
        /// The caller passes the original level, grade and fragments to restore. The base version
        /// ignores applied and both flags.
        /// </summary>
        public virtual void UnApplySpeculative(List<Teammate> applied, int level, int grade, int fragments, bool applyBoosts, bool applyFinite)
        {
            Level = level;
            Grade = grade;
            Fragments = fragments;
        }

        #endregion
    }
}
