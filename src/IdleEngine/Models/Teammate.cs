/*
 * A collectible card's state and formulas: grade and fragments decide whether it is owned and what
 * the next grade costs, and the per-card numbers given to the constructor feed BaseStat and the
 * level prices. Level costs are summed level by level and then pass through the level_cost boost;
 * hiring adds the passive skill costs and applies the swap discount. ApplySpeculative and
 * UnApplySpeculative bracket a what-if state, running the card's CombatManager boosts when it is
 * not among the fielded teammates and switching them off again afterwards.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Models
{
    /// <summary>
    /// A card from the teammates sheet: owned once its grade is above 0, fights on its own when
    /// hired into one of CombatManager's slots.
    /// </summary>
    public class Teammate : AlliedCombatant
    {
        public static class Grades
        {
            /// <summary>
            /// Grade 0 means not owned; IsUnlocked tests Grade above this, and a full Reset puts
            /// the grade back to it.
            /// </summary>
            public const int Locked = 0;
        }

        private readonly int minimumGrade;
        private readonly double levelCostBase, levelCostExp, damageBase, damageExp, healthBase, healthExp;
        private readonly double cooldown, critChance, critDamage;
        private readonly double specialDamage, specialStrength, specialDuration, specialCooldown;
        /// <summary>
        /// Only AddAffinity grows this list; outside code reads it through the read-only Affinities
        /// wrapper.
        /// </summary>
        private readonly List<Affinity> affinities = new List<Affinity>();

        public string SkeletonName { get; protected set; }
        public string SkeletonSkin { get; protected set; }
        public Vector3 SkeletonScale { get; protected set; }
        public string SignatureMoveAnimation { get; protected set; }
        public bool Flippable { get; protected set; }

        public Teammate(string identifier, string name, string voice, string signatureMoveName, string skeletonName, string skeletonSkin,
                        Vector3 skeletonScale, string signatureMoveAnimation, string combatantTypeId, int minimumGrade,
                        double levelCostBase, double levelCostExp, double damageBase, double damageExp, double healthBase, double healthExp,
                        double cooldown, double critChance, double critDamage, double specialDamage, double specialStrength,
                        double specialDuration, double specialCooldown, bool flippable)
        {
            Identifier = identifier;
            Name = name;
            // Only the exact, case-sensitive string "female" marks the card female; a null voice
            // throws here.
            IsFemale = voice.Equals("female");
            SignatureMoveName = signatureMoveName;
            SkeletonName = skeletonName;
            SkeletonSkin = skeletonSkin;
            SkeletonScale = skeletonScale;
            SignatureMoveAnimation = signatureMoveAnimation;
            CombatantTypeId = combatantTypeId;
            this.minimumGrade = minimumGrade;
            this.levelCostBase = levelCostBase;
            this.levelCostExp = levelCostExp;
            this.damageBase = damageBase;
            this.damageExp = damageExp;
            this.healthBase = healthBase;
            this.healthExp = healthExp;
            this.cooldown = cooldown;
            this.critChance = critChance;
            this.critDamage = critDamage;
            this.specialDamage = specialDamage;
            this.specialStrength = specialStrength;
            this.specialDuration = specialDuration;
            this.specialCooldown = specialCooldown;
            Flippable = flippable;
        }

        private static ConfigManager Config
        {
            get { return Singleton<ConfigManager>.instance; }
        }

        public override int MinimumGrade
        {
            get { return minimumGrade; }
        }

        public override string SpriteName
        {
            get { return "card_art-" + Identifier; }
        }

        protected override string BoostPrefix
        {
            get { return "teammate_"; }
        }

        public IList<Affinity> Affinities
        {
            // The wrapper blocks changes from callers but still shows affinities added later.
            get { return affinities.AsReadOnly(); }
        }

        public void AddAffinity(Affinity affinity)
        {
            affinities.Add(affinity);
        }

        public override bool IsUnlocked()
        {
            return Grade > Grades.Locked;
        }

        public void SetState(int level, int grade, int fragments, double sustainedDamage, double timeSinceUsedSpecial)
        {
            Level = level;
            Grade = grade;
            Fragments = fragments;
            SustainedDamage = sustainedDamage;
            // A negative saved time is clamped to 0 and passed with false; a zero or positive time
            // passes as it is with true.
            SetTimeSinceSpecialUsed(Math.Max(0, timeSinceUsedSpecial), timeSinceUsedSpecial >= 0);
        }

        /// <summary>
        /// Owned from now on, at its minimum grade and the given level.
        /// </summary>
        public void Unlock(int level)
        {
            // Even a card whose minimum grade is 0 unlocks at grade 1, since grade 0 would read as
            // locked.
            Grade = Math.Max(1, MinimumGrade);
            Level = level;
        }

        /// <summary>
        /// Spends the fragments for the next grade: a locked card unlocks at its minimum grade.
        /// </summary>
        public void Upgrade()
        {
            // The price is taken before Grade changes, so it is the price of the grade being
            // bought, not the one after. Fragments never drop below 0: holding 5 against a price
            // of 8 leaves 0.
            Fragments = Math.Max(0, Fragments - FragmentsForNextGrade());
            // An owned card goes up one grade, capped at MaxGrade (grade 3 with a cap of 5 becomes
            // 4; at 5 it stays 5); a locked card jumps to its minimum grade, at least 1.
            Grade = IsUnlocked() ? Math.Min(Grade + 1, Config.MaxGrade()) : Math.Max(1, MinimumGrade);
            // A card that was locked at level 0 becomes level 1 on its first upgrade.
            if (Level < 1)
            {
                Level = 1;
            }
        }

        public void AddFragments(int amount)
        {
            Fragments += amount;
        }

        public int FragmentsForNextGrade()
        {
            // Priced by the grade about to be reached: the next grade when owned, otherwise the
            // unlock grade. The config value is cut to an int.
            return (int)Config.GetFragmentCostForGrade(IsUnlocked() ? Grade + 1 : Math.Max(1, MinimumGrade));
        }

        /// <summary>
        /// A prestige (full = false) keeps grade and fragments and drops the level back to 1; full
        /// forgets the card entirely. removeBoosts takes the passive skills' boosts off.
        /// </summary>
        public void Reset(bool removeBoosts, bool full)
        {
            if (removeBoosts && HasPassiveSkills())
            {
                Singleton<PassiveSkillManager>.instance.SetPassiveSkillsFor(Identifier, false);
            }
            if (full)
            {
                Grade = Grades.Locked;
                Fragments = 0;
            }
            // After a full reset the card is locked and drops to level 0; a prestige leaves an
            // owned card at level 1.
            Level = IsUnlocked() ? 1 : 0;
            SustainedDamage = 0;
            TimeSinceAttack = 0;
            TimeSinceKnockout = 0;
            SetTimeSinceSpecialUsed(0, false);
        }

        #region Costs

        private double CostOfLevel(int level)
        {
            // Price of buying one given level: base times the exponent to the power level - 1
            // times that level's threshold row. Base 50, exponent 1.07, level 3 and threshold 1
            // give 50 × 1.1449 = 57.245.
            return levelCostBase * Math.Pow(levelCostExp, level - 1) * Config.CurrentLevelCostThreshold(level).Value;
        }

        /// <summary>
        /// The price of every level from the current one up to toLevel.
        /// </summary>
        public double LevelUpgradeCost(int toLevel)
        {
            double cost = 0;
            // Sums the levels from Level + 1 through toLevel: at Level 4 with toLevel 6, levels 5
            // and 6. A toLevel at or below Level sums nothing and costs 0.
            for (int level = Level + 1; level <= toLevel; level++)
            {
                cost += CostOfLevel(level);
            }
            // The boost is applied once to the whole sum, and only then rounded up.
            return Math.Ceiling(Boosted(cost, "level_cost", true, true));
        }

        public override double LevelUpgradeCost()
        {
            // Just the next level.
            return LevelUpgradeCost(Level + 1);
        }

        /// <summary>
        /// Hiring at toLevel buys the missing levels and the passive skills up to it, at the swap
        /// discount.
        /// </summary>
        public double HireCost(int toLevel)
        {
            // The passive skill total comes from PassiveSkillManager for this card up to toLevel.
            // Levels 100 plus skills 20 is 120; a discount factor of 0.75 gives 90, rounded up.
            double cost = LevelUpgradeCost(toLevel) + Singleton<PassiveSkillManager>.instance.TotalCostUpToLevel(this, toLevel);
            return Math.Ceiling(cost * Config.TeammateSwapDiscount);
        }

        public override void LevelUp()
        {
            // The level change itself is left to TeammateManager.
            Singleton<TeammateManager>.instance.LevelUpTeammate(this);
        }

        public override PassiveSkill NextPassiveSkill()
        {
            return Singleton<PassiveSkillManager>.instance.NextPassiveSkillForTeammate(this);
        }

        public override PassiveSkill MostRecentPassiveSkill()
        {
            return Singleton<PassiveSkillManager>.instance.MostRecentPassiveSkillForTeammate(this);
        }

        #endregion

        #region Stats

        public override double KnockoutCooldown()
        {
            return Config.TeammateKnockoutCooldown;
        }

        public override double HealPercentage()
        {
            return Config.TeammateHealPercentage;
        }

        protected override double BaseStat(string stat)
        {
            switch (stat)
            {
                case "damage":
                    // Damage and health grow from this card's own base and exponent, the config
                    // threshold row for the current level, and the teammate grade multiplier and
                    // divider.
                    return Grown(damageBase, damageExp, Config.CurrentDamageThreshold(Level).Value, Config.TeammateGradeMultiplier, Config.TeammateGradeDivider);
                case "health":
                    return Grown(healthBase, healthExp, Config.CurrentHealthThreshold(Level).Value, Config.TeammateGradeMultiplier, Config.TeammateGradeDivider);
                // The remaining stats are the fixed per-card numbers from the constructor and do
                // not change with level or grade.
                case "crit_chance": return critChance;
                case "crit_damage": return critDamage;
                case "cooldown": return cooldown;
                case "special_damage": return specialDamage;
                case "special_strength": return specialStrength;
                case "special_duration": return specialDuration;
                case "special_cooldown": return specialCooldown;
                // A misspelled stat name throws here instead of reading as 0.
                default: throw new ArgumentException("Unknown stat " + stat);
            }
        }

        #endregion

        #region Speculative

        public override List<Teammate> ApplySpeculative(int level, int grade, int fragments, bool applyBoosts, bool applyFinite)
        {
            // The list from the base call is added to rather than replaced, so UnApplySpeculative
            // receives every teammate whose boosts were switched on.
            var applied = base.ApplySpeculative(level, grade, fragments, applyBoosts, applyFinite);
            // A card already among CombatManager's teammates is skipped; for any other card its
            // boosts are run at the speculative level and it is recorded for removal.
            if (applyBoosts && !Singleton<CombatManager>.instance.GetTeammates().Contains(this))
            {
                Singleton<CombatManager>.instance.SetTeammateBoosts(this, true, level);
                applied.Add(this);
            }
            return applied;
        }

        public override void UnApplySpeculative(List<Teammate> applied, int level, int grade, int fragments, bool applyBoosts, bool applyFinite)
        {
            // A null list skips straight to the base undo.
            if (applied != null)
            {
                // Boosts come off before the base undo runs, using each recorded card's Level as
                // it stands at that moment.
                for (int i = 0; i < applied.Count; i++)
                {
                    Singleton<CombatManager>.instance.SetTeammateBoosts(applied[i], false, applied[i].Level);
                }
            }
            base.UnApplySpeculative(applied, level, grade, fragments, applyBoosts, applyFinite);
        }

        #endregion
    }
}
