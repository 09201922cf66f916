/*
 * Owns every teammate loaded from the teammates CSV, keyed by identifier, and drives their
 * unlocking, levelling, grading and fragment collection. LoadData must run first: it builds the
 * dictionary, attaches affinities from a second CSV, reports bad affinity rows, subscribes to
 * inventory changes and unlocks the configured starting cards. Inventory gains of shard or hero
 * items are turned into fragments or unlocks, and the save listeners copy teammate progress to and
 * from a compact save record. Every load, unlock and upgrade reapplies a global damage boost
 * proportional to the total stars of owned teammates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

using PlayFab.Json;

using IdleEngine.Models;
using IdleEngine.Helpers;
using System.Globalization;

namespace IdleEngine.Modules
{
    public class TeammateManager : Singleton<TeammateManager>, ICSVLoadingManager
    {
        const bool AutoUpgradeTeammates = false;

        /// <summary>
        /// Short per-record keys keep each saved teammate small; the outer key also names the CSV
        /// that LoadTeammates reads.
        /// </summary>
        const string TeammatesSaveKey = "teammates";
        const string TeammateIdSaveKey = "i";
        const string TeammateGradeSaveKey = "g";
        const string TeammateLevelSaveKey = "l";
        const string TeammateFragmentsSaveKey = "f";
        const string TeammateSustainedDamageSaveKey = "d";
        const string TeammateLastUsedSpecialKey = "sp";
        /// <summary>
        /// An inventory id made of one of these prefixes plus a teammate identifier stands for
        /// shards of that teammate or for the whole hero; neither prefix starts with the other, so
        /// the checks cannot both match.
        /// </summary>
        public const string TEAMMATE_SHARD_ITEM_PREFIX = "teammate_shard-";
        public const string TEAMMATE_ITEM_PREFIX = "teammate-";

        public event Action<IAlliedCombatant> OnTeammateLeveledUp;
        public event Action<IAlliedCombatant> OnTeammateUpgrade;
        public event Action<IAlliedCombatant> OnTeammateUnlocked;
        public event Action<IAlliedCombatant, int> OnTeammateAddedFragments;

        /// <summary>
        /// Replaced entirely by LoadTeammates; only enabled CSV rows end up here.
        /// </summary>
        Dictionary<string, Teammate> teammates = new Dictionary<string, Teammate> ();

        /// <summary>
        /// Stays null until the first invalid affinity is logged; PrintAffinityWarnings emits the
        /// text and resets it.
        /// </summary>
        StringBuilder invalidAffinityMessage;

        protected override void Awake() {
            base.Awake();
        }

        // Coroutine to load all data for the game
        public IEnumerator LoadData() {
            yield return LoadTeammates();
            yield return LoadAffinities();
            PrintAffinityWarnings();
            // Subscribed only after the teammates exist, so incoming items can be resolved to
            // them.
            Singleton<InventoryManager>.instance.OnInventoryChanged += OnInventoryChanged;
            // Starting cards are unlocked here; a later save-state load overwrites their state for
            // any teammate that has a saved record.
            SetState();
        }

        void OnInventoryChanged(string currency, double delta) {
            // Only gains count, so spending shards (a negative delta) is ignored; e.g.
            // "teammate_shard-x" with +5 adds 5 fragments to teammate x.
            if (currency.StartsWith(TEAMMATE_SHARD_ITEM_PREFIX) && delta > 0) {
                string identifier = currency.Substring(TEAMMATE_SHARD_ITEM_PREFIX.Length);
                var shardTeammate = TeammateForIdentifier(identifier);
                if (shardTeammate != null) {
                    // The cast truncates any fractional delta.
                    AddFragmentsToTeammate(shardTeammate, (int)delta);
                }

            } else if (currency.StartsWith(TEAMMATE_ITEM_PREFIX) && delta > 0) {
                string identifier = currency.Substring(TEAMMATE_ITEM_PREFIX.Length);
                // UnlockTeammate throws if the hero is already unlocked, so a duplicate hero item
                // or an unknown identifier is skipped here.
                var itemTeammate = TeammateForIdentifier(identifier);
                if (itemTeammate != null && !itemTeammate.IsUnlocked()) {
                    UnlockTeammate(itemTeammate);
                }

            }
        }


        public void AttachSaveListeners() {
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState(ISaveState saveState) {
            // Each saved entry is a JSON object keyed by the short keys; identifiers missing from
            // the loaded CSV are skipped.
            List<object> teammateData = saveState.ValueOrDefault<List<object>>(TeammatesSaveKey, (object)null, "teammate_data");
            if (teammateData != null) {
                for (int i = 0; i < teammateData.Count; i++) {
                    JsonObject data = teammateData[i] as JsonObject;
                    string identifier = data[TeammateIdSaveKey] as string;
                    var teammate = TeammateForIdentifier(identifier);
                    if (teammate == null) {
                        continue;
                    }
                    // JSON numbers come back as doubles, hence the double reads and int casts.
                    int grade = (int)Singleton<ConfigManager>.instance.EntryOrDefault<double>(data, TeammateGradeSaveKey, 0);
                    int fragments = (int)Singleton<ConfigManager>.instance.EntryOrDefault<double>(data, TeammateFragmentsSaveKey, 0);
                    // Records with neither grade nor fragments are ignored, leaving the teammate
                    // as SetState left it.
                    if ((grade > 0 || fragments > 0)) {
                        int level = (int)Singleton<ConfigManager>.instance.EntryOrDefault<double>(data, TeammateLevelSaveKey, 0);
                        double sustainedDamage = Singleton<ConfigManager>.instance.EntryOrDefault<double>(data, TeammateSustainedDamageSaveKey, 0f);
                        // -1 marks a special that was never used, the same value SaveToSaveState
                        // writes.
                        double timeSinceUsedSpecial = Singleton<ConfigManager>.instance.EntryOrDefault<double>(data, TeammateLastUsedSpecialKey, -1);
                        teammate.SetState(level, grade, fragments, sustainedDamage, timeSinceUsedSpecial);
                    }
                }
            }
            // Note we always apply damage boost for stars so it works with any changes to star counts
            ApplyDamageBoostForStars();
        }

        public void SaveToSaveState(ISaveState saveState) {
            // Lowercase to decrease save file size
            var teammateDataForSave = new List<object>();
            List<string> identifiers = new List<string>(teammates.Keys);
            for (int i = 0; i < identifiers.Count; i++) {
                string key = identifiers[i];
                Teammate teammate = TeammateForIdentifier(key);
                // Only teammates with progress are written: unlocked ones, and locked ones that
                // hold fragments.
                if (teammate.IsUnlocked() || teammate.Fragments > 0) {

                    teammateDataForSave.Add(new Dictionary<string, object> {
                        { TeammateIdSaveKey, teammate.Identifier },
                        { TeammateGradeSaveKey, teammate.Grade },
                        { TeammateLevelSaveKey, teammate.Level },
                        { TeammateFragmentsSaveKey, teammate.Fragments },
                        { TeammateSustainedDamageSaveKey, teammate.SustainedDamage },
                        { TeammateLastUsedSpecialKey, teammate.HasUsedSpecial ? teammate.TimeSinceUsedSpecial : -1f },
                    });
                }
            }
            // The key is set only when at least one record qualifies.
            if (teammateDataForSave.Count > 0) {
                saveState.SetValue(TeammatesSaveKey, teammateDataForSave, "teammate_data");
            }
        }


        IEnumerator LoadTeammates() {
            teammates = new Dictionary<string, Teammate> ();
            yield return CSVLoader.ReadCSVFromFileRoutine(
                TeammatesSaveKey,
                (lineDict) => {
                    // Disabled rows are skipped, so those teammates are unknown to every lookup
                    // and save load.
                    bool enabled = bool.Parse(lineDict["enabled"]);
                    if (!enabled) {
                        return;
                    }
                    
                    // Numbers are parsed with the invariant culture so that decimal points read
                    // the same under any device locale; a malformed value throws.
                    var teammate = new Teammate(
                        lineDict["identifier"],
                        lineDict["name"],
                        lineDict["voice"],
                        lineDict["signature_move"],
                        lineDict["skeleton_name"],
                        lineDict["skeleton_skin"],
                        new Vector3(float.Parse(lineDict["x_scale"], CultureInfo.InvariantCulture), float.Parse(lineDict["y_scale"], CultureInfo.InvariantCulture), 1f),
                        lineDict["signature_move_animation"],
                        lineDict["combatant_type"],
                        int.Parse(lineDict["minimum_grade"]),
                        double.Parse(lineDict["level_cost_base"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["level_cost_exp"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["damage_base"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["damage_exp"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["health_base"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["health_exp"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["crit_chance"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["crit_damage"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["special_damage"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["special_strength"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["special_duration"], CultureInfo.InvariantCulture),
                        double.Parse(lineDict["special_cooldown"], CultureInfo.InvariantCulture),
                        bool.Parse(lineDict["flippable"])
                    );
                    // A duplicate identifier overwrites the earlier row.
                    teammates[teammate.Identifier] = teammate;
                }
            );
        }

        IEnumerator LoadAffinities() {
            yield return CSVLoader.ReadCSVFromFileRoutine(
                "affinities",
                (lineDict) => {
                    string sourceIdentifier = lineDict["source"];
                    string targetIdentifier = lineDict["target"];
                    Teammate source = null;
                    Teammate target = null;
                    bool foundSource = teammates.TryGetValue(sourceIdentifier, out source);
                    bool foundTarget = teammates.TryGetValue(targetIdentifier, out target);
                    var boost = Boost.FromCSVDict(lineDict, "boost.");
                    // It's possible the teammate is locked, so we can't always set the affinity
                    // but we want to create it at runtime
                    if(foundSource && foundTarget) {
                        var affinity = new Affinity(source, target, boost);
                        // The affinity is stored on its target teammate, and only when both ends
                        // were loaded.
                        affinity.TargetTeammate.AddAffinity(affinity);
                    }
                    // If we create it in editor, but the teammate doesn't exists, we log it
                    if (Application.isEditor) {
                        if(!foundSource) {
                            LogInvalidAffinity(boost.Identifier, sourceIdentifier);
                        }
                        if (!foundTarget) {
                            LogInvalidAffinity(boost.Identifier, targetIdentifier);
                        }
                    }
                }
            );
        }

        void LogInvalidAffinity(string boostId, string teammateId) {
            if (invalidAffinityMessage == null) {
                invalidAffinityMessage = new StringBuilder();
                invalidAffinityMessage.AppendFormat("<size=18><color=red><b>INVALID AFFINITIES FOUND:</b></color></size>");
            }
            // Entries are appended without line breaks and are separated only by the leading tab.
            invalidAffinityMessage.AppendFormat("\tID: {0}, Teammate:{1}", boostId, teammateId);

        }

        void PrintAffinityWarnings() {
            if (invalidAffinityMessage != null) {
                TLDebug.LogWarning(invalidAffinityMessage.ToString());
                // Cleared so that a later load reports only its own problems.
                invalidAffinityMessage = null;
            }

        }

        public void Reset(bool full = false) {
            var teammateList = new List<Teammate> (teammates.Values);
            for (int i = 0; i < teammateList.Count; i++) {
                var teammate = teammateList[i];
                // Every teammate is reset with its boosts removed; only a full reset also unlocks
                // the starting cards again.
                teammate.Reset(removeBoosts: true, full: full);
            }
            if (full) {
                // Refresh the starting cards
                SetState();
            }
        }

        public void SetState() {
			// Each starting card gets level 1, its minimum grade, no fragments or damage, and -1
			// for the special timer.
			List<string> cards = Singleton<ConfigManager>.instance.StartingCards;
            if (cards != null) {
                for (int i = 0; i < cards.Count; i++) {
                    Teammate teammate = TeammateForIdentifier(cards[i]);
                    if (teammate != null) {
                        // Note we always unlock at the minimum (i.e. starting) grade
                        // This gets overriden if the player is loading from save state
                        teammate.SetState(1, teammate.MinimumGrade, 0, 0, -1);
                    }
                }
            }
        }

        public Teammate TeammateForIdentifier(string identifier) {
            Teammate teammate;
            // Returns null for an unknown identifier, so callers must check; a null identifier
            // makes the dictionary throw.
            teammates.TryGetValue(identifier, out teammate);
            return teammate;
        }

        // Teammate Upgrade Callouts
        public void LevelUpTeammate(Teammate teammate) {
            // A paid level-up of exactly one level, charged at the level-up cost rather than the
            // hire cost.
            LevelUpTeammate(teammate, teammate.Level + 1, hire: false);
        }

        public void LevelUpTeammate(Teammate teammate, int toLevel, bool hire=false) {
            // Deducts the hire cost when hiring and the level-up cost for toLevel otherwise; the
            // balance is not checked here.
            Singleton<InventoryManager>.instance.ChangeCoins(hire ? -teammate.HireCost(toLevel) : -teammate.LevelUpgradeCost(toLevel), false);
            teammate.SetLevel(toLevel);
            if (OnTeammateLeveledUp != null) {
                OnTeammateLeveledUp(teammate);
            }
            if (hire) {
                // Only hiring unlocks passive skills up to the new level.
                Singleton<PassiveSkillManager>.instance.UnlockSkillsUpToCurrentLevel(teammate);
            }
        }

        public void UnlockTeammate(Teammate teammate) {
            if (teammate.IsUnlocked()) {
                // A second unlock throws, which is why OnInventoryChanged checks IsUnlocked first.
                throw new ArgumentException(teammate.Name + " is already unlocked");
            }
            // Note we set the level to the HIGHEST level so you are never behind
            teammate.Unlock(GetHighestLevel() + Singleton<ConfigManager>.instance.TeammateUnlockLevelBonus);
            Singleton<PassiveSkillManager>.instance.UnlockSkillsUpToCurrentLevel(teammate);
            ApplyDamageBoostForStars();
            if (OnTeammateUnlocked != null) {
                OnTeammateUnlocked(teammate);
            }
        }

        public void UpgradeTeammate(Teammate teammate) {
            // State is captured before Upgrade so the method can tell a first unlock from a
            // rank-up and detect a level change afterwards.
            bool wasUnlocked = teammate.IsUnlocked();
            int previousGrade = teammate.Grade;
            int previousLevel = teammate.Level;
            teammate.Upgrade();
            // Note we set the level to the HIGHEST level so you are never behind
            teammate.SetLevel(GetHighestLevel() + Singleton<ConfigManager>.instance.TeammateUnlockLevelBonus);
            Singleton<PassiveSkillManager>.instance.UnlockSkillsUpToCurrentLevel(teammate);
            ApplyDamageBoostForStars();
            // The upgrade event and its analytics tag fire only for an already unlocked teammate,
            // and only when OnTeammateUpgrade has a subscriber.
            if (!wasUnlocked && OnTeammateUnlocked!=null) {
                OnTeammateUnlocked(teammate);
            } else if (wasUnlocked && OnTeammateUpgrade != null) {
                OnTeammateUpgrade(teammate);
                // Log a custom event for tracking how often the players tap on a Teammate upgrade
                Singleton<AnalyticsManager>.instance.TagEvent("Teammate Upgraded", new Dictionary<string, object>() {
                    { "Identifier", teammate.Identifier },
                    { "Previous Rank", previousGrade },
                    { "New Rank", teammate.Grade }
                });
            }
            // A separate level-up event fires whenever the level moved, in addition to the unlock
            // or upgrade event.
            if (previousLevel != teammate.Level && OnTeammateLeveledUp != null) {
                OnTeammateLeveledUp(teammate);
            }
        }

        public int GetHighestLevel(bool includePlayer=false) {
            var allTeammates = GetAllTeammates();
            // The floor is 1 unless the player's level is included; locked teammates' levels count
            // as well.
            int maxLevel = includePlayer ? Singleton<PlayerManager>.instance.Player.Level : 1;
            for (int i = 0; i < allTeammates.Count; i++) {
                maxLevel = Math.Max(maxLevel, allTeammates[i].Level);
            }
            return maxLevel;
        }

        public void AddFragmentsToTeammate(Teammate teammate, int amount) {
            teammate.AddFragments(amount);
            // Only locked teammates grade up automatically. The loop runs while fragments meet the
            // next grade's requirement and the grade is below the cap, so one large gift can raise
            // several grades.
            if (!teammate.IsUnlocked()) {
                while(teammate.Grade < Singleton<ConfigManager>.instance.MaxGrade() && teammate.Fragments >= teammate.FragmentsForNextGrade()) {
                    UpgradeTeammate(teammate);
                }
            }
            // Notify listeners
            if(OnTeammateAddedFragments != null) {
                // Listeners receive the amount that was added, not the resulting total.
                OnTeammateAddedFragments(teammate, amount);
            }
        }

        // Returns a list of all teammates from the game
        public List<Teammate> GetAllTeammates() {
            // A fresh list on each call, so callers may change it without touching the dictionary.
            return new List<Teammate>(teammates.Values);
        }

        public int GetTotalStars() {
            var allTeammates = GetAllTeammates();
            int total = 0;
            for (int i = 0; i < allTeammates.Count; i++) {
                // Don't count teammates the player doesn't own
                if (allTeammates[i].IsUnlocked()) {
                    total += allTeammates[i].Grade;
                }
            }
            return total;
        }

        public double GetBoostForStars(int stars) {
            // Linear in stars, e.g. 12 stars at 0.02 per star give 0.24.
            return stars * Singleton<ConfigManager>.instance.DamageBonusPerStar;
        }

        public double GetBoostForStars() {
            return GetBoostForStars(GetTotalStars());
        }

        public Boost ApplyDamageBoostForStars() {
            // Note this returns a number between 0-1
            double boost = GetBoostForStars();
            var boostObj = new Boost(boost, "global_damage", -1);
            boostObj.Category = "star_boost";
            // Always override any previous star boosts
            boostObj.Identifier = "star_boost";
            // The fixed identifier lets each call replace the previous star boost, so the boost
            // always matches the current star total.
            Singleton<BoostManager>.instance.RunBoost(boostObj);
            return boostObj;
        }
    }

}
