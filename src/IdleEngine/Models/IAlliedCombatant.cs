/*
 * Declares what every player-side fighter exposes: identity, stat getters that take applyBoosts
 * and applyFinite flags (both true by default), cooldown timers, and level and skill progress. An
 * extension method uses a fighter's unlock, knockout, level and grade state together with the
 * current coins to decide what its level button buys.
 */
using System.Collections.Generic;

namespace IdleEngine.Models
{
    /// <summary>
    /// A fighter on the player's side: the player character or a hired teammate.
    /// </summary>
    public interface IAlliedCombatant
    {
        string Identifier { get; }
        string Name { get; }
        string CombatantTypeId { get; }
        string SignatureMoveName { get; }
        string SpriteName { get; }
        bool IsFemale { get; }
        int Level { get; }
        int Grade { get; }
        int MinimumGrade { get; }
        int Fragments { get; }
        double SustainedDamage { get; set; }
        bool HasUsedSpecial { get; }
        double TimeSinceUsedSpecial { get; }

        CombatantType GetCombatantType();
        string GetNameTerm();
        string GetSignatureMoveTickerText();
        bool IsUnlocked();
        bool IsKnockedOut();
        void SetLevel(int level);
        void LevelUp();
        double LevelUpgradeCost();
        PassiveSkill NextPassiveSkill();
        PassiveSkill MostRecentPassiveSkill();

        double Damage(bool applyBoosts = true, bool applyFinite = true);
        double TotalHealth(bool applyBoosts = true, bool applyFinite = true);
        double CritChance(bool applyBoosts = true, bool applyFinite = true);
        double CritDamage(bool applyBoosts = true, bool applyFinite = true);
        double Cooldown(bool applyBoosts = true, bool applyFinite = true);
        double SpecialDamageModifier(bool applyBoosts = true, bool applyFinite = true);
        double SpecialStrength(bool applyBoosts = true, bool applyFinite = true);
        double SpecialDuration(bool applyBoosts = true, bool applyFinite = true);
        double SpecialCooldown(bool applyBoosts = true, bool applyFinite = true);
        double KnockoutCooldown();
        double HealPercentage();
        double CooldownRemaining();
        double SpecialCooldownRemaining();
        double KnockoutCooldownRemaining();
        void SetTimeSinceSpecialUsed(double time, bool used);

        double CalculatePower(bool applyBoosts = true, bool applyFinite = true);
        double CalculatePower(int level, int grade, int fragments, bool applyBoosts = true, bool applyFinite = true);
        List<Teammate> ApplySpeculative(int level, int grade, int fragments, bool applyBoosts, bool applyFinite);
        void UnApplySpeculative(List<Teammate> applied, int level, int grade, int fragments, bool applyBoosts, bool applyFinite);
    }

    public static class IAlliedCombatantExtensions
    {
        /// <summary>
        /// These are the possible results of CanBuy.
        /// </summary>
        public enum Buyable
        {
            Nothing,
            Level,
            PassiveSkill
        }

        /// <summary>
        /// What one tap on the combatant's level button buys: the next passive skill once its level
        /// and grade are reached, otherwise the next level; Nothing when it can't be paid for.
        /// </summary>
        public static Buyable CanBuy(this IAlliedCombatant combatant)
        {
            // These checks come before any coin lookup. A null, locked or knocked-out combatant
            // can buy nothing.
            if (combatant == null || !combatant.IsUnlocked() || combatant.IsKnockedOut())
            {
                return Buyable.Nothing;
            }
            double coins = Singleton<InventoryManager>.instance.CurrentCoins();
            PassiveSkill skill = combatant.NextPassiveSkill();
            // The skill is offered only once both requirements are met. Example: a skill at level
            // 25 grade 2 with the combatant at level 25 grade 1 falls through to the level
            // purchase.
            if (skill != null && combatant.Grade >= skill.GradeRequired && combatant.Level >= skill.LevelRequired)
            {
                // When a skill is due but the player can't afford it, the result is Nothing even
                // if a level upgrade would be affordable. A level is never offered past a pending
                // skill.
                return coins >= skill.Cost ? Buyable.PassiveSkill : Buyable.Nothing;
            }
            // The comparison is inclusive. 100 coins against a cost of 100 returns Level.
            return coins >= combatant.LevelUpgradeCost() ? Buyable.Level : Buyable.Nothing;
        }
    }
}
