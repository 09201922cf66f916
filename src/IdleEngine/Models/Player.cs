/*
 * The player's own wrestler, an allied combatant whose numbers come from the shared config instead
 * of a data row. Level cost, damage and health grow from config bases, exponents and level
 * threshold rows, the special stats come from the combatant type, and BaseStat answers each stat
 * name with its unboosted value. Leveling up and passive skill lookups are handed to PlayerManager
 * and PassiveSkillManager.
 */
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
            // The player has no grades of its own; it stands at the config's assumed grade cut to
            // an int (2.7 becomes 2), the same number MinimumGrade reports.
            Grade = (int)Config.PlayerAssumedGrade;
        }

        private static ConfigManager Config
        {
            // Read on every access, so each formula uses the ConfigManager instance and values
            // current at that moment.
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
            // Passive skill boosts are switched off only when there are passive skills to take
            // off; the level, damage and timers are reset either way.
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
            // Config base times the exponent to the power Level - 1, times the threshold row for
            // the level being bought (Level + 1). Base 10, exponent 1.1, Level 3 and threshold 2
            // give 10 × 1.21 × 2 = 24.2.
            double cost = Config.PlayerLevelCostBase * Math.Pow(Config.PlayerLevelCostExp, Level - 1) * Config.CurrentPlayerLevelCostThreshold(Level + 1).Value;
            // The level_cost boost is applied and the result rounded up, so 24.2 with no boost
            // costs 25.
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

        protected override double BaseStat(string stat)
        {
            switch (stat)
            {
                case "damage":
                    // Damage and health grow from the config base and exponent, the threshold row
                    // for the current level, and the player grade multiplier and divider.
                    return Grown(Config.PlayerDamageBase, Config.PlayerDamageExp, Config.CurrentPlayerDamageThreshold(Level).Value, Config.PlayerGradeMultiplier, Config.PlayerGradeDivider);
                case "health":
                    return Grown(Config.PlayerHealthBase, Config.PlayerHealthExp, Config.CurrentPlayerHealthThreshold(Level).Value, Config.PlayerGradeMultiplier, Config.PlayerGradeDivider);
                case "crit_chance": return Config.PlayerCritChance;
                case "crit_damage": return Config.PlayerCritDamage;
                // The player attacks on taps; this is the tap interval DPS estimates assume.
                case "cooldown": return Config.PlayerExpectedAttackCooldown;
            }
            // The signature move comes from the combatant type.
            CombatantType type = GetCombatantType();
            switch (stat)
            {
                // Without a combatant type the special stats fall back to 1 for special damage and
                // 0 for the rest.
                case "special_damage": return type != null ? type.SpecialDamage : 1;
                case "special_strength": return type != null ? type.SpecialStrength : 0;
                case "special_duration": return type != null ? type.SpecialDuration : 0;
                case "special_cooldown": return type != null ? type.SpecialCooldown : 0;
                // A misspelled stat name throws here instead of quietly reading as 0.
                default: throw new ArgumentException("Unknown stat " + stat);
            }
        }
    }
}
