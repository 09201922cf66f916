/*
 * Manages the player's timed objectives: it loads story and random objective templates from CSV,
 * fills free objective slots on a timer, and tracks a separate challenger objective tied to the
 * next opponent encounter. LoadData must run first because it builds the random template
 * generator, which LoadFromSaveState and the roll methods use. Update only starts rolling once a
 * save state has been applied, so restored timers and counters take effect before any new
 * objective is created. Each roll picks "story" or "random" from the configured order, pushes the
 * next-available time forward by the wait, and raises change events; claiming frees a slot and
 * restarts the timer when it has already run out.
 */
using IdleEngine.Models;
using System;
using System.Collections;
using System.Collections.Generic;


using System.Globalization;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class ObjectiveManager : Singleton<ObjectiveManager>, ICSVLoadingManager
    {
        /// <summary>
        /// Save-state keys; ACTIVE_OBJECTIVES_SAVE_KEY also names the CSV file the templates are
        /// read from.
        /// </summary>
        private const string ACTIVE_OBJECTIVES_SAVE_KEY = "objectives";
        private const string NEXT_AVAILABLE_TIME_SAVE_KEY = "objective_next_available";
        private const string STORY_TEMPLATE_SAVE_KEY = "story_objective";
        private const string RANDOM_TEMPLATE_SAVE_KEY = "random_objectives";
        private const string FREE_PACKS_OBJECTIVE_SAVE_KEY = "free_packs_objective";

        /// <summary>
        /// Achievement record counting objectives assigned so far; RollNewObjective reads it to
        /// pick the next entry in the objective order.
        /// </summary>
        private const string ASSIGNED_RECORD_KEY = "objectives_assigned";

        private List<ObjectiveTemplate> _randomTemplates = new List<ObjectiveTemplate>();
        private List<ObjectiveTemplate> _storyTemplates = new List<ObjectiveTemplate>();

        private List<Objective> _activeObjectives = new List<Objective>();

        /// <summary>
        /// Index into _storyTemplates of the next story objective; it keeps growing past the list's
        /// end once the story runs out.
        /// </summary>
        private int _nextStoryTemplate = 0;
        private RandomNoRepeatSet _randomTemplateGenerator;

        /// <summary>
        /// Counter handed to each new free-packs objective; it goes up only when one is created
        /// fresh, not when one is loaded.
        /// </summary>
        private int _freePacksObjectiveCount = 0;

        /// <summary>
        /// Gates Update so no objective is rolled before LoadFromSaveState has restored the timer
        /// and counters.
        /// </summary>
        private bool _loaded = false;

        public event Action<Objective> OnNewObjectiveCreated;
        public event Action<IList<Objective>> OnObjectivesChanged;
        public event Action<Objective> OnObjectiveCompleted;

        public ChallengerObjective challengerObjective { get; private set; }
        public IList<Objective> activeObjectives { get { return _activeObjectives.AsReadOnly(); } }
        public DateTime nextAvailableObjectiveTime { get; private set; }

        protected override void Awake()
        {
            base.Awake();
        }

        public IEnumerator LoadData()
        {
            yield return LoadObjectiveTemplates();

            // The generator needs the random template count, so it can only be built after the CSV
            // has loaded.
            _randomTemplateGenerator = new RandomNoRepeatSet(_randomTemplates.Count, Singleton<ConfigManager>.instance.ConcurrentObjectiveCount);
        }

        private IEnumerator LoadObjectiveTemplates()
        {
            yield return CSVLoader.ReadCSVFromFileRoutine(ACTIVE_OBJECTIVES_SAVE_KEY, (lineDict) =>
            {
                bool enabled = bool.Parse(lineDict["enabled"]);
                // Disabled rows are skipped entirely and end up in neither template list.
                if (!enabled) return;

                string type = lineDict["type"];
                double min = double.Parse(lineDict["min"], CultureInfo.InvariantCulture);
                double max = double.Parse(lineDict["max"], CultureInfo.InvariantCulture);
                string identifier = lineDict["identifier"];
                string rewardKind = lineDict["reward_kind"];
                string rewardIdentifier = lineDict["reward_identifier"];
                int rewardAmount = int.Parse(lineDict["reward_amount"]);

                var template = new ObjectiveTemplate(type, min, max, identifier, rewardKind, rewardIdentifier, rewardAmount);

                // The "random" column splits templates into the random pool and the ordered story
                // sequence, which keeps its CSV row order.
                bool isRandom = bool.Parse(lineDict["random"]);
                if (isRandom)
                {
                    _randomTemplates.Add(template);
                }
                else
                {
                    _storyTemplates.Add(template);
                }
            });
        }

        private void Start()
        {
            CreateChallengerObjective();

            Singleton<OpponentManager>.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        }

        public void AttachSaveListeners()
        {
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            var rawActiveObjectives = saveState.ValueOrDefault<List<object>>(ACTIVE_OBJECTIVES_SAVE_KEY);

            // Active objectives are replaced only when the key exists, so a save without it keeps
            // whatever list is already in memory.
            if (rawActiveObjectives != null)
            {
                _activeObjectives.Clear();

                foreach (var wrapped in rawActiveObjectives)
                {
                    var saved = wrapped as IDictionary<string, object>;
                    var loadedObjective = LoadObjective(saved);
                    // Entries that fail to load come back null and are dropped, so the restored
                    // list can be shorter than the saved one.
                    if (loadedObjective != null)
                    {
                        _activeObjectives.Add(loadedObjective);
                    }
                }
            }

            var rawNextAvailableTime = saveState.ValueOrDefault<string>(NEXT_AVAILABLE_TIME_SAVE_KEY);
            if (rawNextAvailableTime != null)
            {
                // Parsed with the invariant culture to match how SaveToSaveState writes it; when
                // absent the value stays at its default, which lies in the past, so slots fill at
                // once.
                nextAvailableObjectiveTime = DateTime.Parse(rawNextAvailableTime, CultureInfo.InvariantCulture);
            }

            _nextStoryTemplate = saveState.ValueOrDefault<int>(STORY_TEMPLATE_SAVE_KEY);

            var rawLastRandom = saveState.ValueOrDefault<List<int>>(RANDOM_TEMPLATE_SAVE_KEY);
            if (rawLastRandom != null)
            {
                // Requires LoadData to have run, since the generator is created there.
                _randomTemplateGenerator.SetLastValues(rawLastRandom);
            }

            _freePacksObjectiveCount = saveState.ValueOrDefault<int>(FREE_PACKS_OBJECTIVE_SAVE_KEY);

            _loaded = true;
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            List<Dictionary<string, object>> rawActiveObjectives = new List<Dictionary<string, object>>();
            for (int i = 0; i < _activeObjectives.Count; i++)
            {
                var active = _activeObjectives[i];
                var saved = active.Save();
                // Objectives whose Save returns null are left out of the save.
                if (saved != null)
                {
                    rawActiveObjectives.Add(saved);
                }
            }
            saveState.SetValue(ACTIVE_OBJECTIVES_SAVE_KEY, rawActiveObjectives);

            saveState.SetValue(NEXT_AVAILABLE_TIME_SAVE_KEY, nextAvailableObjectiveTime.ToString(CultureInfo.InvariantCulture));

            saveState.SetValue(STORY_TEMPLATE_SAVE_KEY, _nextStoryTemplate);
            saveState.SetValue(RANDOM_TEMPLATE_SAVE_KEY, _randomTemplateGenerator.lastValues);
            saveState.SetValue(FREE_PACKS_OBJECTIVE_SAVE_KEY, _freePacksObjectiveCount);
        }

        private void Update()
        {
            if (!_loaded) return;

            // Each roll pushes nextAvailableObjectiveTime forward by the wait, so after time away
            // several objectives can be rolled in one frame. With a 30 minute wait, the time 70
            // minutes ago and three free slots: rolls move it to 40 and then 10 minutes ago, and a
            // third roll sets it 20 minutes ahead, ending the loop.
            while (nextAvailableObjectiveTime < DateTime.Now && _activeObjectives.Count < Singleton<ConfigManager>.instance.ConcurrentObjectiveCount)
            {
                RollNewObjective();
            }
        }

        private void ObjectivesChanged()
        {
            if (OnObjectivesChanged != null)
            {
                OnObjectivesChanged(_activeObjectives.AsReadOnly());
            }
        }

        public void OnOpponentKnockedOut(Opponent opponent, double reward)
        {
            // Exhibition knockouts do not advance the challenger track.
            if (opponent.OppType == Opponent.OpponentType.Exhibition)
            {
                return;
            }

            var encounter = GetNextEncounter();
            if (encounter == null)
            {
                // We are out of the challenger track, we can stop checking.
                challengerObjective = null;
            }
            else if (challengerObjective != null && encounter != challengerObjective.encounter)
            {
                CreateChallengerObjective();
            }
            else if (challengerObjective != null && Singleton<OpponentManager>.instance.Stage == encounter.CalloutStage)
            {
                ObjectivesChanged();
            }
        }

        private void CreateChallengerObjective()
        {
            var nextEncounter = GetNextEncounter();
            if (nextEncounter == null)
            {
                return;
            }

            challengerObjective = new ChallengerObjective(nextEncounter);
            ObjectivesChanged();
        }

        /// <summary>
        /// Picks the active encounter with the lowest EncounterStage; on ties the first in the list
        /// wins, and an empty list gives null.
        /// </summary>
        private Encounter GetNextEncounter()
        {
            List<Encounter> encounters = Singleton<OpponentManager>.instance.GetActiveEncounters();

            Encounter selectedEncounter = null;
            for (int i = 0; i < encounters.Count; i++)
            {
                if (selectedEncounter == null || encounters[i].EncounterStage < selectedEncounter.EncounterStage)
                {
                    selectedEncounter = encounters[i];
                }
            }

            return selectedEncounter;
        }

        public void ObjectiveCompleted(Objective objective)
        {
            if (OnObjectiveCompleted != null)
            {
                OnObjectiveCompleted(objective);
            }
        }

        public void ObjectiveClaimed(Objective objective)
        {
            // When the timer has already run out it restarts from now; if a slot is still counting
            // down, that countdown is left alone.
            if (nextAvailableObjectiveTime < DateTime.Now)
            {
                nextAvailableObjectiveTime = DateTime.Now + new TimeSpan(0, Singleton<ConfigManager>.instance.ObjectiveWaitMinutes, 0);
            }

            _activeObjectives.Remove(objective);
            ObjectivesChanged();
        }

        private void RollNewObjective()
        {
            int assignedCount = (int)Singleton<AchievementManager>.instance.GetRecord(ASSIGNED_RECORD_KEY);

            var orders = Singleton<ConfigManager>.instance.ObjectiveOrder;
            // The order list repeats by cycling on the assigned count, e.g. with
            // ["story","random","random"] and 4 assigned, index 4 % 3 = 1 gives "random".
            string nextOrder = orders[assignedCount % orders.Count];

            Objective nextObjective = null;

            switch (nextOrder)
            {
                case "story":
                    nextObjective = GetNextStoryObjective();
                    break;

                case "random":
                    nextObjective = GetRandomObjective();
                    break;

                default:
                    throw new Exception("Unknown objective type " + nextOrder + ", expected 'story' or 'random'");
            }

            _activeObjectives.Add(nextObjective);
            // Added to the old time, not to now, so overdue slots catch up in the Update loop.
            nextAvailableObjectiveTime += new TimeSpan(0, Singleton<ConfigManager>.instance.ObjectiveWaitMinutes, 0);
            Singleton<AchievementManager>.instance.UpdateRecord(ASSIGNED_RECORD_KEY, 1.0);

            ObjectivesChanged();

            if (OnNewObjectiveCreated != null)
            {
                OnNewObjectiveCreated(nextObjective);
            }
        }

        private Objective GetNextStoryObjective()
        {
            ObjectiveTemplate template;
            if (_nextStoryTemplate < _storyTemplates.Count)
            {
                template = _storyTemplates[_nextStoryTemplate];
            }
            else
            {
                // Once the story list is used up, story slots reuse a random template's goal but
                // carry the configured story-end reward.
                var lastTemplate = GetRandomObjectiveTemplate();
                template = new ObjectiveTemplate(
                        lastTemplate.type,
                        lastTemplate.min,
                        lastTemplate.max,
                        lastTemplate.specifier,
                        Singleton<ConfigManager>.instance.ObjectiveStoryEndRewardKind,
                        Singleton<ConfigManager>.instance.ObjectiveStoryEndRewardIdentifier,
                        Singleton<ConfigManager>.instance.ObjectiveStoryEndRewardAmount);
            }

            // The index is passed before incrementing, so each story objective records which step
            // of the sequence it is.
            var objective = CreateObjective(template, storyIndex: _nextStoryTemplate);
            _nextStoryTemplate++;
            return objective;
        }

        private ObjectiveTemplate GetRandomObjectiveTemplate()
        {
            // Indices of random templates already held by active objectives, passed as exclusions
            // so the same template is not handed out twice at once; objectives whose template is
            // not in the random list give -1 and are skipped.
            var alreadyChosen = new List<int>();
            for (int i = 0; i < _activeObjectives.Count; i++)
            {
                int foundType = _randomTemplates.IndexOf(_activeObjectives[i].template);
                if (foundType != -1)
                {
                    alreadyChosen.Add(foundType);
                }
            }

            int chosen = _randomTemplateGenerator.GetNextValueExcluding(alreadyChosen);
            return _randomTemplates[chosen];
        }

        private Objective GetRandomObjective()
        {
            var template = GetRandomObjectiveTemplate();
            return CreateObjective(template);
        }

        /// <summary>
        /// Maps the template's type string to an objective class. A null saved dictionary means a
        /// fresh objective, storyIndex -1 marks a non-story one, and an unknown type logs an error
        /// and returns null.
        /// </summary>
        private Objective CreateObjective(ObjectiveTemplate template, IDictionary<string, object> saved = null, int storyIndex = -1)
        {
            switch (template.type)
            {
                case "record":
                    return new RecordObjective(template, saved, storyIndex);

                case "level_up":
                    return new LevelUpObjective(template, saved, storyIndex);

                case "collect_cash":
                    return new CollectCashObjective(template, saved, storyIndex);

                case "deal_damage":
                    return new DealDamageObjective(template, saved, storyIndex);

                case "activate_affinities":
                    return new AffinityObjective(template, saved, storyIndex);

                case "add_friend":
                    return new AddFriendsObjective(template, saved, storyIndex);

                case "collect_type":
                    return new CollectTypeObjective(template, saved, storyIndex);

                case "open_free_packs":
                    // Only fresh free-packs objectives bump the counter; loaded ones receive the
                    // current value unchanged.
                    if (saved == null)
                    {
                        _freePacksObjectiveCount++;
                    }
                    return new FreePacksObjective(template, _freePacksObjectiveCount, saved, storyIndex);

                case "inventory":
                    return new InventoryObjective(template, saved, storyIndex);

                case "perks_upgraded":
                    return new PerkObjective(template, saved, storyIndex);

                case "upgrade_wrestler":
                    return new UpgradeWrestlerObjective(template, saved, storyIndex);

                default:
                    Debug.LogError("Unknown objective type: " + template.type);
                    return null;
            }
        }

        private Objective LoadObjective(IDictionary<string, object> serialized)
        {
            bool validLoad;
            // The template is rebuilt from the saved data itself; an invalid one is logged and the
            // objective is skipped by the caller.
            var template = new ObjectiveTemplate(serialized, out validLoad);
            if (!validLoad)
            {
                TLDebug.LogWarning("Invalid template: " + template.ToString());
                return null;
            }

            var objective = CreateObjective(template, saved: serialized);
            return objective;
        }

        public void TimeWarp(float seconds)
        {
            // With no free slots the timer is not advanced at all.
            int availableSlots = Singleton<ConfigManager>.instance.ConcurrentObjectiveCount - _activeObjectives.Count;
            if (availableSlots == 0)
            {
                return;
            }

            // Seconds until the next slot opens (negative if overdue); fullQueue adds one full
            // wait for each further free slot. E.g. two free slots, a 30 minute wait and the next
            // slot 600 s away: fullQueue = 600 + 1800 = 2400.
            double previousSlot = (nextAvailableObjectiveTime - DateTime.Now).TotalSeconds;
            double fullQueue = previousSlot + (Singleton<ConfigManager>.instance.ObjectiveWaitMinutes * 60 * (availableSlots - 1));

            if (seconds > fullQueue)
            {
                // Warping past the whole queue resets the time to its default, which lies in the
                // past, so Update fills every free slot; a smaller warp only moves the timer back,
                // e.g. 1000 s leaves the first slot 400 s overdue and the second still pending.
                nextAvailableObjectiveTime = new DateTime();
            }
            else
            {
                // The seconds are truncated to a whole number before being subtracted.
                nextAvailableObjectiveTime -= new TimeSpan(0, 0, (int)seconds);
            }
        }

        /// <summary>
        /// Gives the time at which every free slot will be filled and returns true, or false with a
        /// default time when no slot is free. E.g. three free slots, a 30 minute wait: result is
        /// the next available time plus 60 minutes.
        /// </summary>
        public bool AllSlotsFullTime(out DateTime result)
        {
            int availableSlots = Singleton<ConfigManager>.instance.ConcurrentObjectiveCount - _activeObjectives.Count;
            if (availableSlots == 0)
            {
                result = new DateTime();
                return false;
            }

            int minutes = Singleton<ConfigManager>.instance.ObjectiveWaitMinutes * (availableSlots - 1);
            TimeSpan additionalTime = new TimeSpan(0, minutes, 0);

            result = nextAvailableObjectiveTime + additionalTime;
            return true;
        }

        /// <summary>
        /// Shared helper for reading one saved field: a missing key gives default(T) and false,
        /// while a present value is converted by ConfigManager and returns true.
        /// </summary>
        public static bool Deserialize<T>(IDictionary<string, object> serialized, string key, out T result)
        {
            object inner = null;
            if (serialized.TryGetValue(key, out inner))
            {
                result = Singleton<ConfigManager>.instance.ConvertFromJSONObject<T>(inner);
                return true;
            }
            result = default(T);
            return false;
        }
    }
}
