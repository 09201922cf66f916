/*
 * Puts together each live event from three sources: the schedule in the live_events config file,
 * the player's joined state from the save, and the bucket's other players from the server. Saved
 * state reaches an event through ApplySavedState, whether the config or the save is read first,
 * and only while the event is not yet joined. Joining stores a record remotely and then builds the
 * leaderboard locally from the player and filler players. After Initialize hooks the opponent and
 * prestige events, knockouts and stage gains add points to the running event only. _savedEvents is
 * written back in full on each save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Models;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Keeps the scheduled live events (from the live_events data file), the player's joined
    /// events with their leaderboards, and scores points from matches and stages while an event
    /// runs.
    /// </summary>
    public class LiveEventsManager : Singleton<LiveEventsManager>
    {
        private const string kDataFile = "live_events";
        private const string kJoinedEvents = "live_events.joined";
        private const string kLastStage = "live_events.last_stage";
        private const string kJoinTime = "join";
        private const string kPrefix = "prefix";
        private const string kCollected = "collected";
        private const string kEntries = "entries";
        /// <summary>
        /// The saved player id marks which saved leaderboard entry is the player's own.
        /// </summary>
        private const string kPlayerId = "player";
        private const string kRemoteKey = "live_event";
        private const string kLeaderboardFunction = "getLiveEventLeaderboard";

        /// <summary>
        /// Event objects are kept for the life of the manager and updated in place, so screens can
        /// hold references to them.
        /// </summary>
        private List<LiveEvent> _events = new List<LiveEvent>();
        // Saved state of joined events, by event id, kept until the event is listed again.
        private Dictionary<string, IDictionary<string, object>> _savedEvents = new Dictionary<string, IDictionary<string, object>>();
        /// <summary>
        /// Stage at which stage points were last counted; 0 means none was saved yet, and
        /// Initialize then takes the current stage.
        /// </summary>
        private int _lastStage;

        public bool initialized { get; private set; }

        /// <summary>
        /// Raised when the event list, a join, a score or a collection changes.
        /// </summary>
        public event Action<bool> OnLiveEventsUpdated;

        /// <summary>
        /// Gives the public tags (name…) of a filler player for a new event bucket.
        /// </summary>
        public event Func<Dictionary<string, string>> RandomPlayerCreator;

        public void AttachSaveListeners()
        {
            // Must be attached before the save loads, or joined events are not restored.
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            _savedEvents.Clear();
            // Each saved dictionary must carry an event id; if two share one, the later one wins.
            List<object> saved = saveState.ValueOrDefault<List<object>>(kJoinedEvents, (object)null, SaveManager.LiveEventBucket);
            if (saved != null)
            {
                for (int i = 0; i < saved.Count; i++)
                {
                    var dict = saved[i] as IDictionary<string, object>;
                    _savedEvents[dict[LiveEvent.kEventId] as string] = dict;
                }
            }
            // Stored as a double, like every number in the save state.
            _lastStage = (int)saveState.ValueOrDefault<double>(kLastStage, 0.0, SaveManager.LiveEventBucket);

            // Events already read from config get their state here; events read later get it in
            // ProcessLiveEvents.
            for (int i = 0; i < _events.Count; i++)
            {
                ApplySavedState(_events[i]);
            }
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            // Collected events still count as joined, so they stay saved with collected set to
            // true.
            for (int i = 0; i < _events.Count; i++)
            {
                if (_events[i].HasJoined())
                {
                    _savedEvents[_events[i].eventIdentifier] = EventSaveDict(_events[i]);
                }
            }
            // Includes saved events no longer in the schedule, since nothing removes them from
            // _savedEvents.
            saveState.SetValue(kJoinedEvents, new List<object>(_savedEvents.Values), SaveManager.LiveEventBucket);
            saveState.SetValue(kLastStage, (double)_lastStage, SaveManager.LiveEventBucket);
        }

        private Dictionary<string, object> EventSaveDict(LiveEvent liveEvent)
        {
            var entries = new List<object>();
            for (int i = 0; i < liveEvent.leaderboard.Count; i++)
            {
                entries.Add(liveEvent.leaderboard[i].ToSaveDict());
            }
            return new Dictionary<string, object>
            {
                { LiveEvent.kEventId, liveEvent.eventIdentifier },
                { kJoinTime, liveEvent.joinTime.ToString("o", CultureInfo.InvariantCulture) },
                { kPrefix, liveEvent.skillPrefix },
                { kCollected, liveEvent.collected },
                { kPlayerId, liveEvent.playerEntry.playerId },
                { kEntries, entries },
            };
        }

        private void ApplySavedState(LiveEvent liveEvent)
        {
            IDictionary<string, object> saved;
            // In-memory state wins: a joined event is never overwritten by the save, so a second
            // load leaves it as it is.
            if (liveEvent.HasJoined() || !_savedEvents.TryGetValue(liveEvent.eventIdentifier, out saved))
            {
                return;
            }

            liveEvent.joinTime = LiveEvent.ParseTime(saved[kJoinTime]);
            liveEvent.skillPrefix = saved[kPrefix] as string;
            liveEvent.collected = Convert.ToBoolean(saved[kCollected]);
            string playerId = saved[kPlayerId] as string;

            liveEvent.leaderboard.Clear();
            var entries = saved[kEntries] as IList<object>;
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = new LiveEventEntry();
                entry.UpdateFromSaveDict(entries[i] as IDictionary<string, object>);
                liveEvent.leaderboard.Add(entry);
                // When no saved entry has the saved player id, playerEntry keeps whatever value it
                // had.
                if (entry.playerId == playerId)
                {
                    liveEvent.playerEntry = entry;
                }
            }
            liveEvent.UpdateRanks();
        }

        /// <summary>
        /// Reads the scheduled events; events already known are updated in place so screens keep
        /// their references.
        /// </summary>
        public void ProcessLiveEvents()
        {
            string json = Singleton<BackendManager>.instance.GetLatestVersionOfConfigFile(kDataFile);
            var list = PlayFabSimpleJson.DeserializeObject(json) as JsonArray;
            for (int i = 0; i < list.Count; i++)
            {
                var dict = list[i] as IDictionary<string, object>;
                string id = dict[LiveEvent.kEventId] as string;
                // Matched by id, so an event already known is updated rather than added twice.
                LiveEvent liveEvent = _events.Find(e => e.eventIdentifier == id);
                if (liveEvent == null)
                {
                    liveEvent = new LiveEvent(dict);
                    _events.Add(liveEvent);
                }
                else
                {
                    liveEvent.UpdateInfo(dict);
                }
                ApplySavedState(liveEvent);
            }

            RaiseUpdated();
        }

        /// <summary>
        /// Called once the save has loaded: from here on, matches and stages score points.
        /// </summary>
        public void Initialize()
        {
            OpponentManager opponents = Singleton<OpponentManager>.instance;
            // Removing before adding keeps each handler subscribed once, however often Initialize
            // runs.
            opponents.OnOpponentKnockedOut -= OnOpponentKnockedOut;
            opponents.OnOpponentKnockedOut += OnOpponentKnockedOut;
            opponents.OnOpponentChanged -= OnOpponentChanged;
            opponents.OnOpponentChanged += OnOpponentChanged;
            Singleton<PlayerManager>.instance.OnPrestige -= OnPrestige;
            Singleton<PlayerManager>.instance.OnPrestige += OnPrestige;

            // A zero stage means nothing was saved, so stages reached before this point score
            // nothing.
            if (_lastStage == 0)
            {
                _lastStage = opponents.Stage;
            }

            // Only events still in play ask the server for their bucket; collected ones keep their
            // saved leaderboard.
            for (int i = 0; i < _events.Count; i++)
            {
                if (_events[i].HasJoined() && !_events[i].collected)
                {
                    RefreshLeaderboard(_events[i]);
                }
            }

            initialized = true;
            RaiseUpdated();
        }

        public bool LiveEventsUnlocked()
        {
            // Joining an event starts with a prestige, so events open with prestige.
            return Singleton<PlayerManager>.instance.PrestigeUnlocked();
        }

        /// <summary>
        /// True while a joined event still has time to play.
        /// </summary>
        public bool InLiveEvent()
        {
            return RunningEvent() != null;
        }

        private LiveEvent RunningEvent()
        {
            for (int i = 0; i < _events.Count; i++)
            {
                // The first match in _events order is taken; an ended but uncollected event does
                // not count, so it scores no more points.
                if (_events[i].HasJoined() && !_events[i].collected && _events[i].TimeLeft() > 0)
                {
                    return _events[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The first uncollected event that can be joined now, or null.
        /// </summary>
        public LiveEvent FindActiveEvent()
        {
            List<LiveEvent> events = GetSortedEvents();
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].IsActive())
                {
                    return events[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The joined, uncollected event if there is one; otherwise the joinable one.
        /// </summary>
        public LiveEvent MostRelevantEvent()
        {
            List<LiveEvent> events = GetSortedEvents();
            for (int i = 0; i < events.Count; i++)
            {
                // The sorted list holds no collected events, so this is a joined event that may
                // already have ended and be waiting for collection.
                if (events[i].HasJoined())
                {
                    return events[i];
                }
            }
            return FindActiveEvent();
        }

        /// <summary>
        /// Uncollected events by start time; events never joined are left out once they have
        /// ended.
        /// </summary>
        public List<LiveEvent> GetSortedEvents()
        {
            DateTime now = Singleton<BackendManager>.instance.GetTime();
            // An event that ended yesterday is dropped if never joined, but kept if joined and not
            // yet collected, so its rewards can still be taken.
            var result = _events.FindAll(e => !e.collected && (e.HasJoined() || e.end > now));
            result.Sort((a, b) => a.start.CompareTo(b.start));
            return result;
        }

        /// <summary>
        /// Joins the player into a bucket (skillPrefix, may be null) of the event: the join is
        /// recorded on the server, the leaderboard starts with the player at zero and filler
        /// players, and the callback tells whether it worked.
        /// </summary>
        public void JoinLiveEvent(LiveEvent liveEvent, string skillPrefix, Action<bool> callback)
        {
            // callback is called directly on every path, so callers must pass one.
            if (!liveEvent.IsActive() || liveEvent.HasJoined())
            {
                callback(false);
                return;
            }

            // The time is taken once, so the remote record and the local join time are the same.
            DateTime joinTime = Singleton<BackendManager>.instance.GetTime();
            var record = new Dictionary<string, object>
            {
                { LiveEvent.kEventId, liveEvent.eventIdentifier },
                { kPrefix, skillPrefix },
                { kJoinTime, joinTime.ToString("o", CultureInfo.InvariantCulture) },
            };

            // The local event starts only after the remote save reports success; on failure the
            // event stays unjoined.
            Singleton<BackendManager>.instance.SaveRemote(new Dictionary<string, string> { { kRemoteKey, PlayFabSimpleJson.SerializeObject(record) } }, result =>
            {
                if (result)
                {
                    StartEvent(liveEvent, skillPrefix, joinTime);
                }
                callback(result);
            });
        }

        private void StartEvent(LiveEvent liveEvent, string skillPrefix, DateTime joinTime)
        {
            BackendManager backend = Singleton<BackendManager>.instance;
            liveEvent.joinTime = joinTime;
            liveEvent.skillPrefix = skillPrefix;
            liveEvent.leaderboard.Clear();

            liveEvent.playerEntry = new LiveEventEntry { playerId = backend.playfabID, score = 0 };
            liveEvent.playerEntry.tags = backend.publicInfo != null ? new Dictionary<string, string>(backend.publicInfo) : new Dictionary<string, string>();
            liveEvent.leaderboard.Add(liveEvent.playerEntry);

            // The rest of the bucket is filled with players scoring up to the event's bot maximum.
            for (int i = 1; i < liveEvent.BucketSize(); i++)
            {
                var filler = new LiveEventEntry
                {
                    playerId = string.Format("bot-{0}-{1}", liveEvent.eventIdentifier, i),
                    score = UnityEngine.Random.Range(0, liveEvent.config.maxBotScore + 1),
                    tags = RandomPlayerCreator != null ? RandomPlayerCreator() : new Dictionary<string, string>(),
                };
                liveEvent.leaderboard.Add(filler);
            }
            liveEvent.UpdateRanks();

            // Stage points count from the stage held at the join.
            _lastStage = Singleton<OpponentManager>.instance.Stage;
            Singleton<AchievementManager>.instance.UpdateRecord("events_joined", 1);
            // The new state goes into _savedEvents at once, so the next save includes it even if
            // nothing else changes.
            _savedEvents[liveEvent.eventIdentifier] = EventSaveDict(liveEvent);

            RefreshLeaderboard(liveEvent);
            RaiseUpdated();
        }

        /// <summary>
        /// Asks the server for the other players of the player's bucket; they take the place of
        /// filler players. Without an answer the leaderboard stays as it is.
        /// </summary>
        private void RefreshLeaderboard(LiveEvent liveEvent)
        {
            // Without a login, the leaderboard keeps its filler players and nothing is reported.
            if (!Singleton<BackendManager>.instance.loggedIn)
            {
                return;
            }

            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest
            {
                FunctionName = kLeaderboardFunction,
                FunctionParameter = new Dictionary<string, string>
                {
                    { "event", liveEvent.eventIdentifier },
                    { "prefix", liveEvent.skillPrefix },
                },
            }, result =>
            {
                if (Singleton<BackendManager>.instance.CheckCloudscriptError(kLeaderboardFunction, result))
                {
                    return;
                }

                // The answer maps player ids to entry data.
                var entries = result.FunctionResult as IDictionary<string, object>;
                foreach (var pair in entries)
                {
                    // The player's own score is kept locally and is never taken from the server.
                    if (pair.Key == liveEvent.playerEntry.playerId)
                    {
                        continue;
                    }

                    LiveEventEntry entry = liveEvent.leaderboard.Find(e => e.playerId == pair.Key);
                    if (entry == null)
                    {
                        // A server player takes over the first remaining filler slot, keeping the
                        // bucket size; the new id drops the "bot-" prefix, so that slot is not
                        // picked again. A new row is appended only once no fillers are left.
                        entry = liveEvent.leaderboard.Find(e => e.playerId.StartsWith("bot-"));
                        if (entry == null)
                        {
                            entry = new LiveEventEntry();
                            liveEvent.leaderboard.Add(entry);
                        }
                        entry.playerId = pair.Key;
                    }
                    entry.UpdateEntry(pair.Value as IDictionary<string, object>);
                }
                liveEvent.UpdateRanks();
                RaiseUpdated();
            }, error =>
            {
                TLDebug.Log("Live event leaderboard not available: " + error.ErrorMessage);
            });
        }

        /// <summary>
        /// Ends the player's part in a finished event; the dialog grants the tier's rewards.
        /// </summary>
        public void CollectLiveEvent(LiveEvent liveEvent)
        {
            // Collection is only recorded here and kept in the save; the rewards are granted
            // elsewhere.
            liveEvent.collected = true;
            _savedEvents[liveEvent.eventIdentifier] = EventSaveDict(liveEvent);
            RaiseUpdated();
        }

        public void OnOpponentKnockedOut(Opponent opponent, double reward)
        {
            AddPoints(Singleton<ConfigManager>.instance.TournamentPointsPerMatch);
        }

        public void OnOpponentChanged(Opponent opponent)
        {
            int stage = Singleton<OpponentManager>.instance.Stage;
            // With _lastStage at 10, a stage of 13 and 5 points per stage, this adds 15 points; a
            // lower stage adds nothing and only moves the mark.
            if (stage > _lastStage)
            {
                AddPoints(Singleton<ConfigManager>.instance.TournamentPointsPerStage * (stage - _lastStage));
            }
            _lastStage = stage;
        }

        private void OnPrestige(bool reset)
        {
            // Moves the mark to the stage held when the prestige is reported, so a stage change
            // across the prestige is not scored.
            _lastStage = Singleton<OpponentManager>.instance.Stage;
        }

        private void AddPoints(double points)
        {
            LiveEvent running = RunningEvent();
            // Points earned with no running event are dropped, not kept for later.
            if (running == null || points <= 0)
            {
                return;
            }

            running.playerEntry.score += points;
            running.UpdateRanks();
            RaiseUpdated();
        }

        private void RaiseUpdated()
        {
            if (OnLiveEventsUpdated != null)
            {
                OnLiveEventsUpdated(true);
            }
        }
    }
}
