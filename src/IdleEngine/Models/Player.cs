using System;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    /// <summary>
    /// The player's own wrestler: attacks on taps, stats from player_stats and the player
    /// thresholds in config, signature move from its combatant type.
    /// </summary>
    public class Player : AlliedCombatant
    {
        public const string PlayerIdentifier = "player";

        public Player()
        {
            Identifier = PlayerIdentifier;
            Name = string.Empty;
            SignatureMoveName = string.Empty;
            Level = 1;
            Grade = (int)Config.PlayerAssumedGrade;
        }

        private static ConfigManager Config
        {
            get { return Singleton<ConfigManager>.instance; }
        }

        public override int MinimumGrade
        {
            get { return (int)Config.PlayerAssumedGrade; }
        }

        public override string SpriteName
        {
            get { return "card_art-" + PlayerIdentifier; }
        }

        protected override string BoostPrefix
        {
            get { return "player_"; }
        }

        public override bool IsUnlocked()
        {
            return true;
        }

        /// <summary>
        /// Back to level 1, unhurt, special ready; the passive skills' boosts are taken off.
        /// </summary>
        public void Reset()
        {
            if (HasPassiveSkills())
            {
                Singleton<PassiveSkillManager>.instance.SetPassiveSkillsFor(PlayerIdentifier, false);
            }
            Level = 1;
            SustainedDamage = 0;
            TimeSinceKnockout = 0;
            SetTimeSinceSpecialUsed(0, false);
        }

        /// <summary>
        /// The price of the next level.
        /// </summary>
        public override double LevelUpgradeCost()
        {
            double cost = Config.PlayerLevelCostBase * Math.Pow(Config.PlayerLevelCostExp, Level - 1) * Config.CurrentPlayerLevelCostThreshold(Level + 1).Value;
            return Math.Ceiling(Boosted(cost, "level_cost", true, true));
        }

        public override void LevelUp()
        {
            Singleton<PlayerManager>.instance.LevelUpPlayer();
        }

        public override PassiveSkill NextPassiveSkill()
        {
            return Singleton<PassiveSkillManager>.instance.NextPassiveSkillForPlayer();
        }

        public override PassiveSkill MostRecentPassiveSkill()
        {
            return Singleton<PassiveSkillManager>.instance.MostRecentPassiveSkillForPlayer();
        }

        public override double KnockoutCooldown()
        {
            return Config.PlayerKnockoutCooldown;
        }

        public override double HealPercentage()
        {
            return Config.PlayerHealPercentage;
        }

        private double GradeFactor()
        {
            return GradeFactor(Grade, Level, Config.PlayerGradeMultiplier, Config.PlayerGradeDivider);
        }

        protected override double BaseDamage()
        {
            return Config.PlayerDamageBase * Math.Pow(Config.PlayerDamageExp, Level - 1) * Config.CurrentPlayerDamageThreshold(Level).Value * GradeFactor();
        }

        protected override double BaseHealth()
        {
            return Config.PlayerHealthBase * Math.Pow(Config.PlayerHealthExp, Level - 1) * Config.CurrentPlayerHealthThreshold(Level).Value * GradeFactor();
        }

        protected override double BaseCritChance()
        {
            return Config.PlayerCritChance;
        }

        protected override double BaseCritDamage()
        {
            return Config.PlayerCritDamage;
        }

        // The player attacks on taps; this is the tap interval DPS estimates assume.
        protected override double BaseCooldown()
        {
            return Config.PlayerExpectedAttackCooldown;
        }

        protected override double BaseSpecialDamage()
        {
            var type = GetCombatantType();
            return type != null ? type.SpecialDamage : 1;
        }

        protected override double BaseSpecialStrength()
        {
            var type = GetCombatantType();
            return type != null ? type.SpecialStrength : 0;
        }

        protected override double BaseSpecialDuration()
        {
            var type = GetCombatantType();
            return type != null ? type.SpecialDuration : 0;
        }

        protected override double BaseSpecialCooldown()
        {
            var type = GetCombatantType();
            return type != null ? type.SpecialCooldown : 0;
        }
    }
}
