/*
 * Runs a frame-driven fight between the player plus hired teammates and the current opponent, and
 * keeps the team in numbered slots that round-trip through the save state as identifier lists.
 * Every attack is split in two steps: its damage is computed and queued (pendingHits for allies,
 * pendingTargets for the opponent) while an event announces it, and it lands later, either through
 * ApplyDamageToOpponent or ApplyDamageToTeammates or once Advance finds the entry at least
 * HitLandTime seconds old. Update drives Advance only after LoadingFinished has set loaded, and
 * only while CombatPaused is false. AttachSaveListeners must run before a save loads so that slots
 * are filled before LoadingFinished switches boosts on.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Models;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Runs the fight each frame: the player attacks on taps (PlayerAttack), hired teammates on
    /// their cooldowns, the boss on its own while its timer runs; allies heal over time and get up
    /// after their knockout cooldown. An attack is announced first (OnPlayerAttack,
    /// OnTeammateAttack, OnOpponentAttack) and its damage lands on the animation's hit event
    /// (ApplyDamageToOpponent, ApplyDamageToTeammates); a hit no animation lands within
    /// HitLandTime lands by itself.
    /// </summary>
    public class CombatManager : Singleton<CombatManager>
    {
        /// <summary>
        /// Save key for the slot list; LoadFromSaveState and SaveToSaveState both pass it together
        /// with "teammate_data".
        /// </summary>
        private const string kTeam = "team";
        private const string SpecialBoostCategory = "special";
        /// <summary>
        /// Boost constant read in TimeToDefeatBoss; its value v scales the boss timer by (1 + v),
        /// so 0.5 on a 30 s base gives 45 s.
        /// </summary>
        private const string BossTimeConstant = "boss_time";
        /// <summary>
        /// Seconds a queued hit or opponent attack waits in Advance before it lands with no
        /// animation event; both ages are compared with &gt;=.
        /// </summary>
        public const float HitLandTime = 1f;

        public event Action<double, bool> OnPlayerAttack;
        public event Action<double> OnPlayerUsedSpecial;
        public event Action<Teammate, double, bool> OnTeammateAttack;
        public event Action<Teammate, double> OnTeammateUsedSpecial;
        public event Action<IAlliedCombatant, double> OnTeammateDamaged;
        public event Action<IAlliedCombatant> OnTeammateKnockedOut;
        public event Action<IAlliedCombatant> OnTeammateRevived;
        public event Action OnTeammatesHealed;
        public event Action<IList<Teammate>> OnTeammatesChanged;
        /// <summary>
        /// The lists are parallel, with damages[i] meant for targets[i]; the same list objects are
        /// kept as the pending attack.
        /// </summary>
        public event Action<List<IAlliedCombatant>, List<double>> OnOpponentAttack;
        public event Action<double, bool> OnOpponentDamaged;

        /// <summary>
        /// CombatPaused stops Update and blocks PlayerAttack, TeammatesPaused skips only
        /// AdvanceAllies, and OpponentPaused skips only the boss timer and opponent attacks, while
        /// queued hits keep aging and landing.
        /// </summary>
        public bool CombatPaused { get; set; }
        public bool TeammatesPaused { get; set; }
        public bool OpponentPaused { get; set; }

        /// <summary>
        /// One ally blow whose damage was fixed when it was queued; age grows by the frame delta in
        /// Advance until HitLandTime, unless ApplyDamageToOpponent for its attacker takes it first.
        /// </summary>
        private class PendingHit
        {
            public IAlliedCombatant attacker;
            public double damage;
            public bool special;
            public float age;
        }

        /// <summary>
        /// Indexed by slot number; null entries are empty slots and are kept, so positions survive
        /// saving and loading.
        /// </summary>
        private readonly List<Teammate> slots = new List<Teammate>();
        private readonly List<PendingHit> pendingHits = new List<PendingHit>();
        /// <summary>
        /// Only one opponent attack is held at a time; a new one replaces any that is still
        /// waiting.
        /// </summary>
        private List<IAlliedCombatant> pendingTargets;
        private List<double> pendingTargetDamage;
        private float pendingTargetAge;
        /// <summary>
        /// Seconds the current boss has been fought; Reset and OpponentChanged set it back to 0.
        /// </summary>
        private double bossElapsed;
        /// <summary>
        /// Carries over between frames and is not cleared by Reset or by an opponent change.
        /// </summary>
        private double healElapsed;
        /// <summary>
        /// False until LoadingFinished; until then Update, PlayerAttack, UseSpecial and TimeWarp do
        /// nothing.
        /// </summary>
        private bool loaded;

        /// <summary>
        /// Looked up from PlayerManager on each use, not cached.
        /// </summary>
        private static Player Player
        {
            get { return Singleton<PlayerManager>.instance.Player; }
        }

        #region Saving

        /// <summary>
        /// Loading fills slots first, LoadingFinished then enables boosts and sets loaded, saving
        /// writes slots back, and an opponent change drops queued blows.
        /// </summary>
        public void AttachSaveListeners()
        {
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateLoadFinished += LoadingFinished;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
            Singleton<OpponentManager>.instance.OnOpponentChanged += OpponentChanged;
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            slots.Clear();
            // With no saved team the result is null and the slots stay empty.
            var team = saveState.ValueOrDefault<List<object>>(kTeam, (object)null, "teammate_data");
            if (team == null)
            {
                return;
            }
            for (int i = 0; i < team.Count; i++)
            {
                // Non-string or empty entries, unknown identifiers and teammates that are not
                // unlocked become null slots, so the list keeps its length: ["a", "", "b"] gives
                // three slots with the middle one empty.
                var identifier = team[i] as string;
                var teammate = string.IsNullOrEmpty(identifier) ? null : Singleton<TeammateManager>.instance.TeammateForIdentifier(identifier);
                slots.Add(teammate != null && teammate.IsUnlocked() ? teammate : null);
            }
        }

        public void LoadingFinished(ISaveState saveState)
        {
            // Boosts go on only after the whole save has loaded: first the player's passive
            // skills, then each hired teammate's skills and perks.
            if (Player.HasPassiveSkills())
            {
                Singleton<PassiveSkillManager>.instance.SetPassiveSkillsFor(Player.PlayerIdentifier, true);
            }
            var team = GetTeammates();
            for (int i = 0; i < team.Count; i++)
            {
                SetTeammateBoosts(team[i], true);
            }
            // Setting loaded here starts the frame advance and unblocks attacks.
            loaded = true;
            TeammatesChanged();
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            var team = new List<object>();
            for (int i = 0; i < slots.Count; i++)
            {
                // Empty slots are written as empty strings, so LoadFromSaveState rebuilds the same
                // positions.
                team.Add(slots[i] != null ? slots[i].Identifier : string.Empty);
            }
            saveState.SetValue(kTeam, team, "teammate_data");
        }

        #endregion

        #region Team

        /// <summary>
        /// The hired teammates, in slot order, without the empty slots.
        /// </summary>
        public List<Teammate> GetTeammates()
        {
            // Returns a new list on each call; its indices are not slot numbers once a slot is
            // empty.
            return slots.FindAll(t => t != null);
        }

        public Teammate GetTeammate(int slot)
        {
            // Negative or out-of-range slots give null, the same as an empty slot.
            return slot >= 0 && slot < slots.Count ? slots[slot] : null;
        }

        public int MinLevelForSlot(int slot)
        {
            return Singleton<ConfigManager>.instance.GetMinLevelForSlot(slot);
        }

        /// <summary>
        /// Puts the teammate in the slot, sending its occupant off (a teammate hired elsewhere
        /// moves). It is brought up to the slot's minimum level (matchSlotLevel), paying HireCost
        /// (and the swap's gold when it sends an occupant off) unless free; its passive skills and
        /// perks then take effect.
        /// </summary>
        public void HireTeammate(Teammate teammate, int slot, bool free = false, bool matchSlotLevel = true)
        {
            if (teammate == null || slot < 0)
            {
                return;
            }
            // Pads with empty slots up to the index, so hiring into slot 4 of a two-slot list adds
            // slots 2, 3 and 4.
            while (slots.Count <= slot)
            {
                slots.Add(null);
            }
            // Three cases: the teammate is already hired elsewhere, it is new and the slot is
            // occupied, or it is new and the slot is empty.
            int currentSlot = slots.IndexOf(teammate);
            Teammate previous = slots[slot];
            if (currentSlot >= 0)
            {
                // A teammate that is already hired trades places with the occupant, which may be
                // null; its boosts are already on, so nothing is paid and nothing is re-levelled.
                slots[currentSlot] = previous;
            }
            else if (previous != null)
            {
                // Sending the occupant off is a swap, paid in gold.
                if (!free)
                {
                    Singleton<InventoryManager>.instance.ChangeInventory("gold", -Singleton<ConfigManager>.instance.TeammateSwapGoldCost);
                }
                SetTeammateBoosts(previous, false);
            }
            slots[slot] = teammate;

            // Only a newly hired teammate is unlocked, levelled and has its boosts enabled.
            if (currentSlot < 0)
            {
                if (!teammate.IsUnlocked())
                {
                    teammate.Unlock(1);
                }
                // The level is at least 1 and at least the current level, and with matchSlotLevel
                // at least the slot minimum: level 3 in a slot with minimum 10 becomes 10, and
                // level 12 stays 12.
                int level = Math.Max(1, matchSlotLevel ? Math.Max(teammate.Level, MinLevelForSlot(slot)) : teammate.Level);
                // When free, the level is set directly and skills are unlocked up to it; otherwise
                // TeammateManager's level-up is asked to reach it.
                if (free)
                {
                    teammate.SetLevel(level);
                    Singleton<PassiveSkillManager>.instance.UnlockSkillsUpToCurrentLevel(teammate);
                }
                else
                {
                    Singleton<TeammateManager>.instance.LevelUpTeammate(teammate, level, true);
                }
                // The first automatic attack comes one full Cooldown after hiring.
                teammate.TimeSinceAttack = 0;
                SetTeammateBoosts(teammate, true);
            }
            TeammatesChanged();
        }

        /// <summary>
        /// Turns a teammate's passive skills (those owned, or all up to forceLevel) and its perks on
        /// or off.
        /// </summary>
        public void SetTeammateBoosts(Teammate teammate, bool enabled, int forceLevel = -1)
        {
            // Passive skills are switched only for teammates that have any; perks in the Teammate
            // category are switched for every teammate by identifier.
            if (teammate.HasPassiveSkills())
            {
                Singleton<PassiveSkillManager>.instance.SetPassiveSkillsFor(teammate.Identifier, enabled, forceLevel);
            }
            Singleton<PerkManager>.instance.SetEnabled(enabled, Perk.PerkCategory.Teammate, teammate.Identifier);
        }

        private void TeammatesChanged()
        {
            if (OnTeammatesChanged != null)
            {
                OnTeammatesChanged(GetTeammates());
            }
        }

        /// <summary>
        /// A prestige: the team stays, everyone is back on their feet and the fight starts over.
        /// </summary>
        public void Reset()
        {
            // Only damage and knockout timers are cleared; special timers, the heal timer and
            // boosts stay. Queued blows and the pending opponent attack are dropped without
            // landing.
            Player.SustainedDamage = 0;
            Player.TimeSinceKnockout = 0;
            var team = GetTeammates();
            for (int i = 0; i < team.Count; i++)
            {
                team[i].SustainedDamage = 0;
                team[i].TimeSinceKnockout = 0;
                team[i].TimeSinceAttack = 0;
            }
            ClearPending();
            bossElapsed = 0;
            TeammatesChanged();
        }

        private List<AlliedCombatant> Allies()
        {
            // The player comes first, then teammates in slot order; opponent targets and ally
            // ticks follow this order.
            var allies = new List<AlliedCombatant>();
            if (Player != null)
            {
                allies.Add(Player);
            }
            allies.AddRange(GetTeammates());
            return allies;
        }

        #endregion

        #region Attacks

        /// <summary>
        /// A tap on the ring: the player attacks, unless knocked out or the fight is paused.
        /// </summary>
        public void PlayerAttack()
        {
            // The blow is queued and announced here, and it reaches the opponent on
            // ApplyDamageToOpponent(Player) or after HitLandTime.
            if (!loaded || CombatPaused || Player.IsKnockedOut())
            {
                return;
            }
            // Random.value lies in [0, 1], so a CritChance of 0.25 crits about a quarter of taps;
            // a crit multiplies Damage by CritDamage, so 100 x 2.5 gives 250.
            bool crit = UnityEngine.Random.value < Player.CritChance();
            double damage = Player.Damage() * (crit ? Player.CritDamage() : 1);
            AddPendingHit(Player, damage, false);
            if (OnPlayerAttack != null)
            {
                OnPlayerAttack(damage, crit);
            }
        }

        /// <summary>
        /// The player's signature move; returns its damage, 0 when it isn't ready.
        /// </summary>
        public double UsePlayerSpecial()
        {
            // Zero means the special was refused, so no event fires.
            double damage = UseSpecial(Player);
            if (damage > 0 && OnPlayerUsedSpecial != null)
            {
                OnPlayerUsedSpecial(damage);
            }
            return damage;
        }

        public double UseTeammateSpecial(Teammate teammate)
        {
            double damage = UseSpecial(teammate);
            if (damage > 0 && OnTeammateUsedSpecial != null)
            {
                OnTeammateUsedSpecial(teammate, damage);
            }
            return damage;
        }

        /// <summary>
        /// The move hits for Damage x SpecialDamageModifier and runs the combatant type's effect: a
        /// boost of SpecialStrength on its constant for SpecialDuration seconds.
        /// </summary>
        private double UseSpecial(AlliedCombatant combatant)
        {
            // Before loading, for a null or knocked-out combatant, or while the cooldown has time
            // left, it returns 0 and changes nothing.
            if (!loaded || combatant == null || combatant.IsKnockedOut() || combatant.SpecialCooldownRemaining() > 0)
            {
                return 0;
            }
            // Damage 200 with a modifier of 3 queues a 600 hit; specials get no crit roll.
            double damage = combatant.Damage() * combatant.SpecialDamageModifier();
            // Restarts the special timer from zero; here the second argument is true, while
            // AdvanceAllies passes back the combatant's own HasUsedSpecial.
            combatant.SetTimeSinceSpecialUsed(0, true);
            CombatantType type = combatant.GetCombatantType();
            // The boost runs only when the type names a constant and the duration is positive, and
            // it is tagged "special" with the combatant's identifier; the hit is queued either
            // way.
            if (type != null && !string.IsNullOrEmpty(type.SpecialConstant) && combatant.SpecialDuration() > 0)
            {
                Singleton<BoostManager>.instance.RunBoost(new Boost(combatant.SpecialStrength(), type.SpecialConstant, combatant.SpecialDuration())
                {
                    Category = SpecialBoostCategory,
                    Identifier = combatant.Identifier
                });
            }
            AddPendingHit(combatant, damage, true);
            return damage;
        }

        private void TeammateAttack(Teammate teammate)
        {
            // Same crit roll as PlayerAttack, using the teammate's own chance and multiplier.
            bool crit = UnityEngine.Random.value < teammate.CritChance();
            double damage = teammate.Damage() * (crit ? teammate.CritDamage() : 1);
            AddPendingHit(teammate, damage, false);
            if (OnTeammateAttack != null)
            {
                OnTeammateAttack(teammate, damage, crit);
            }
        }

        // The boss hits every ally still standing for its damage.
        private void OpponentAttack(Opponent opponent)
        {
            // Damage() is read once per standing ally at the moment of the attack.
            var targets = new List<IAlliedCombatant>();
            var damages = new List<double>();
            var allies = Allies();
            for (int i = 0; i < allies.Count; i++)
            {
                if (!allies[i].IsKnockedOut())
                {
                    targets.Add(allies[i]);
                    damages.Add(opponent.Damage());
                }
            }
            // SetAttacking runs even when every ally is down; in that case nothing is queued or
            // announced, and an earlier pending attack stays.
            opponent.SetAttacking();
            if (targets.Count == 0)
            {
                return;
            }
            // Overwrites any attack still waiting without landing it, and restarts its age.
            pendingTargets = targets;
            pendingTargetDamage = damages;
            pendingTargetAge = 0;
            if (OnOpponentAttack != null)
            {
                OnOpponentAttack(targets, damages);
            }
        }

        private void AddPendingHit(IAlliedCombatant attacker, double damage, bool special)
        {
            pendingHits.Add(new PendingHit { attacker = attacker, damage = damage, special = special });
        }

        private void ClearPending()
        {
            // Drops everything queued without applying any damage.
            pendingHits.Clear();
            pendingTargets = null;
            pendingTargetDamage = null;
        }

        /// <summary>
        /// The attacker's blows land on the opponent (its animation's hit event).
        /// </summary>
        public void ApplyDamageToOpponent(IAlliedCombatant attacker)
        {
            // Only this attacker's hits land, in queue order; other attackers' hits stay queued,
            // and an attacker with nothing queued does nothing.
            var hits = pendingHits.FindAll(h => h.attacker == attacker);
            pendingHits.RemoveAll(h => h.attacker == attacker);
            LandHits(hits);
        }

        private void LandHits(List<PendingHit> hits)
        {
            var opponentManager = Singleton<OpponentManager>.instance;
            for (int i = 0; i < hits.Count; i++)
            {
                // Re-read on each hit; once the opponent is gone or down, the remaining hits are
                // discarded rather than carried to the next opponent.
                Opponent opponent = opponentManager.CurrentOpponent;
                if (opponent == null || opponent.SustainedDamage >= opponent.TotalHealth)
                {
                    return;
                }
                // SustainedDamage can pass TotalHealth: at 50 of 100 with an 80 hit it becomes 130
                // before the knockout is reported.
                opponent.SustainedDamage += hits[i].damage;
                if (OnOpponentDamaged != null)
                {
                    OnOpponentDamaged(hits[i].damage, hits[i].special);
                }
                if (opponent.SustainedDamage >= opponent.TotalHealth)
                {
                    // Reported once, and the remaining hits in this batch are dropped.
                    opponentManager.OpponentKnockedOut();
                    return;
                }
            }
        }

        /// <summary>
        /// The opponent's announced attack lands (its animation's hit event).
        /// </summary>
        public void ApplyDamageToTeammates()
        {
            // Taken and cleared before it is applied, so a second call, or Advance's age check,
            // finds nothing.
            var targets = pendingTargets;
            var damages = pendingTargetDamage;
            pendingTargets = null;
            pendingTargetDamage = null;
            if (targets == null)
            {
                return;
            }
            for (int i = 0; i < targets.Count; i++)
            {
                // Targets that are not AlliedCombatant, or went down after the attack was
                // announced, are skipped.
                var target = targets[i] as AlliedCombatant;
                if (target == null || target.IsKnockedOut())
                {
                    continue;
                }
                // Clamped at TotalHealth: 70 of 100 taken plus a 50 hit ends at 100; the event
                // still reports 50.
                target.SustainedDamage = Math.Min(target.TotalHealth(), target.SustainedDamage + damages[i]);
                if (OnTeammateDamaged != null)
                {
                    OnTeammateDamaged(target, damages[i]);
                }
                if (target.IsKnockedOut())
                {
                    // The knockout timer restarts on the downing hit, and AdvanceAllies counts it
                    // up to KnockoutCooldown.
                    target.TimeSinceKnockout = 0;
                    if (OnTeammateKnockedOut != null)
                    {
                        OnTeammateKnockedOut(target);
                    }
                }
            }
        }

        public void ReviveTeammate(IAlliedCombatant combatant)
        {
            // Only a knocked-out AlliedCombatant, the player included, is revived; its attack
            // timer also restarts, so a teammate waits a full Cooldown before attacking.
            var ally = combatant as AlliedCombatant;
            if (ally == null || !ally.IsKnockedOut())
            {
                return;
            }
            ally.SustainedDamage = 0;
            ally.TimeSinceKnockout = 0;
            ally.TimeSinceAttack = 0;
            if (OnTeammateRevived != null)
            {
                OnTeammateRevived(ally);
            }
        }

        private void OpponentChanged(Opponent opponent)
        {
            // A new opponent discards all queued blows and the pending attack, and restarts the
            // boss timer.
            ClearPending();
            bossElapsed = 0;
        }

        #endregion

        #region Frame

        private void Update()
        {
            if (loaded && !CombatPaused)
            {
                Advance(Time.deltaTime);
            }
        }

        private void Advance(float delta)
        {
            // Allies tick first, so teammate hits queued this frame are aged by the same delta
            // further down.
            if (!TeammatesPaused)
            {
                AdvanceAllies(delta);
            }

            Opponent opponent = Singleton<OpponentManager>.instance.CurrentOpponent;
            if (!OpponentPaused && opponent != null)
            {
                if (opponent.IsBoss)
                {
                    bossElapsed += delta;
                    // When time runs out the opponent wins, and the rest of the frame, including
                    // hit landing, is skipped.
                    if (bossElapsed >= TimeToDefeatBoss())
                    {
                        Singleton<OpponentManager>.instance.OpponentVictory();
                        return;
                    }
                }
                // Short-circuit: the attack timer advances only while the opponent has positive
                // damage and is not stunned, and a result of zero or less triggers the attack.
                if (opponent.Damage() > 0 && !opponent.IsStunned() && opponent.UpdateTimeSinceAttack(delta) <= 0)
                {
                    OpponentAttack(opponent);
                }
            }

            // Blows no animation has landed land now.
            for (int i = 0; i < pendingHits.Count; i++)
            {
                pendingHits[i].age += delta;
            }
            // Due hits land in queue order: with HitLandTime 1, a hit aged 0.6 that gets a 0.5 s
            // frame lands now.
            var due = pendingHits.FindAll(h => h.age >= HitLandTime);
            if (due.Count > 0)
            {
                pendingHits.RemoveAll(h => h.age >= HitLandTime);
                LandHits(due);
            }
            if (pendingTargets != null)
            {
                pendingTargetAge += delta;
                if (pendingTargetAge >= HitLandTime)
                {
                    ApplyDamageToTeammates();
                }
            }
        }

        private void AdvanceAllies(double delta)
        {
            var allies = Allies();
            bool healTick = false;
            healElapsed += delta;
            // The shared heal timer restarts at 0 and drops any excess; every standing, damaged
            // ally then heals HealPercentage of TotalHealth, so 0.1 of 200 takes 20 off.
            if (healElapsed >= Singleton<ConfigManager>.instance.TeammateHealCooldown)
            {
                healElapsed = 0;
                healTick = true;
            }
            bool healed = false;
            for (int i = 0; i < allies.Count; i++)
            {
                var ally = allies[i];
                // Special cooldowns advance for every ally, knocked out or not.
                ally.SetTimeSinceSpecialUsed(ally.TimeSinceUsedSpecial + delta, ally.HasUsedSpecial);
                if (ally.IsKnockedOut())
                {
                    ally.TimeSinceKnockout += delta;
                    if (ally.TimeSinceKnockout >= ally.KnockoutCooldown())
                    {
                        // After being revived the ally skips the rest of this frame, so it gets no
                        // heal and makes no attack until the next one.
                        ReviveTeammate(ally);
                    }
                    continue;
                }
                if (healTick && ally.SustainedDamage > 0)
                {
                    ally.SustainedDamage = Math.Max(0, ally.SustainedDamage - ally.HealPercentage() * ally.TotalHealth());
                    healed = true;
                }
                var teammate = ally as Teammate;
                if (teammate != null)
                {
                    teammate.TimeSinceAttack += delta;
                    // The counter resets to 0 rather than subtracting Cooldown, so leftover time
                    // is lost and there is at most one attack per frame.
                    if (teammate.TimeSinceAttack >= teammate.Cooldown())
                    {
                        teammate.TimeSinceAttack = 0;
                        TeammateAttack(teammate);
                    }
                }
            }
            if (healed && OnTeammatesHealed != null)
            {
                OnTeammatesHealed();
            }
        }

        /// <summary>
        /// Time passed away from the game: specials recharge, the knocked out get up and the rest
        /// heal as they would have.
        /// </summary>
        public void TimeWarp(double seconds)
        {
            if (!loaded || seconds <= 0)
            {
                return;
            }
            // Counts fractional heal ticks: 60 s with a 5 s cooldown gives 12, so an ally with 0.1
            // heal recovers 1.2 x TotalHealth, floored at no damage; the 0.01 floor keeps the
            // divisor above zero.
            double heals = seconds / Math.Max(0.01, Singleton<ConfigManager>.instance.TeammateHealCooldown);
            var allies = Allies();
            for (int i = 0; i < allies.Count; i++)
            {
                var ally = allies[i];
                ally.SetTimeSinceSpecialUsed(ally.TimeSinceUsedSpecial + seconds, ally.HasUsedSpecial);
                if (ally.IsKnockedOut())
                {
                    // An ally revived here comes back at full health; one still down gets no heal.
                    // No attacks are simulated.
                    ally.TimeSinceKnockout += seconds;
                    if (ally.TimeSinceKnockout >= ally.KnockoutCooldown())
                    {
                        ReviveTeammate(ally);
                    }
                }
                else
                {
                    ally.SustainedDamage = Math.Max(0, ally.SustainedDamage - heals * ally.HealPercentage() * ally.TotalHealth());
                }
            }
            // Fires whether or not anyone was healed.
            if (OnTeammatesHealed != null)
            {
                OnTeammatesHealed();
            }
        }

        #endregion

        #region Estimates

        public double TimeToDefeatBoss()
        {
            // With no boost the constant is 0 and the base time is used unchanged.
            return Singleton<ConfigManager>.instance.TimeToDefeatBoss * (1 + Singleton<BoostManager>.instance.GetConstantValue(BossTimeConstant, 0));
        }

        public double GetBossTimeRemaining()
        {
            Opponent opponent = Singleton<OpponentManager>.instance.CurrentOpponent;
            // Outside a boss fight the full time is reported; during one, the time left, never
            // below zero.
            return opponent != null && opponent.IsBoss ? Math.Max(0, TimeToDefeatBoss() - bossElapsed) : TimeToDefeatBoss();
        }

        /// <summary>
        /// Damage per second of the hired teammates still standing.
        /// </summary>
        public double GetTeamDPS(bool applyBoosts = true, bool applyFinite = true)
        {
            // Only standing teammates count; the player is not included.
            double dps = 0;
            var team = GetTeammates();
            for (int i = 0; i < team.Count; i++)
            {
                if (!team[i].IsKnockedOut())
                {
                    dps += team[i].DPS(applyBoosts, applyFinite);
                }
            }
            return dps;
        }

        /// <summary>
        /// The player's damage per second tapping at player_expected_attack_cooldown.
        /// </summary>
        public double GetPlayerEstimatedDPS(bool applyBoosts = true, bool applyFinite = true)
        {
            return Player != null ? Player.DPS(applyBoosts, applyFinite) : 0;
        }

        public double TeamPower()
        {
            // Sums the player and every hired teammate, knocked out or not.
            double power = Player != null ? Player.CalculatePower() : 0;
            var team = GetTeammates();
            for (int i = 0; i < team.Count; i++)
            {
                power += team[i].CalculatePower();
            }
            return power;
        }

        #endregion
    }
}
