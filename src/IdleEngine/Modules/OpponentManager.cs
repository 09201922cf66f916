using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Models;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// The ladder: jobbers for matches 1..MatchesPerStage of a stage, then the stage's boss (a Boss
    /// every StagesPerBoss stages, a Miniboss otherwise) against CombatManager's boss timer.
    /// Beating the boss opens the next stage; losing to it (or tapping out) leaves the player
    /// fighting jobbers on the last match until ChallengeBoss. Stats scale with the stage as in
    /// opponent_stats: base * coeff1^min(s-1, inflection) * coeff2^max(0, s-1-inflection).
    /// </summary>
    public class OpponentManager : Singleton<OpponentManager>, ICSVLoadingManager
    {
        private const string kStage = "opponents.stage";
        private const string kMatch = "opponents.match";
        private const string kHighestStage = "opponents.highest_stage";
        private const string kBossFailed = "opponents.boss_failed";
        private const string kRepeatEncounters = "opponents.repeat_encounters";
        private const string kHighestStageRecord = "highest_stage";

        public event Action<Opponent> OnOpponentChanged;
        public event Action<Opponent, double> OnOpponentKnockedOut;
        public event Action<Opponent> OnOpponentVictory;
        public event Action OnPlayerTappedOut;

        private readonly List<Opponent> opponents = new List<Opponent>();
        private readonly List<Encounter> encounters = new List<Encounter>();
        private int highestStage = 1;
        private bool bossFailed;

        public Dictionary<string, Opponent> OpponentsById { get; protected set; }
        public int Stage { get; protected set; }
        public int Match { get; protected set; }
        public Opponent CurrentOpponent { get; protected set; }
        public Opponent NextOpponent { get; protected set; }
        public Opponent CurrentBoss { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
            OpponentsById = new Dictionary<string, Opponent>();
            Stage = 1;
            Match = 1;
        }

        #region Loading and saving

        public IEnumerator LoadData()
        {
            opponents.Clear();
            OpponentsById.Clear();
            yield return CSVLoader.ReadCSVFromFileRoutine("opponents", (lineDict) =>
            {
                var opponent = new Opponent(lineDict["identifier"], lineDict["name"], lineDict["voice"], lineDict["combatant_type"],
                    lineDict["skeleton_name"], lineDict["skeleton_skin"],
                    (Opponent.OpponentType)Enum.Parse(typeof(Opponent.OpponentType), lineDict["type"], true),
                    int.Parse(lineDict["progression"]),
                    (Opponent.Flip)Enum.Parse(typeof(Opponent.Flip), lineDict["flip"], true));
                opponents.Add(opponent);
                OpponentsById[opponent.Identifier] = opponent;
            });
            encounters.Clear();
            yield return CSVLoader.ReadCSVFromFileRoutine("encounters", (lineDict) =>
            {
                encounters.Add(new Encounter(lineDict["opponent_id"], int.Parse(lineDict["encounter_stage"]), int.Parse(lineDict["callout_stage"])));
            });
        }

        public void AttachSaveListeners()
        {
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            Stage = Math.Max(1, (int)saveState.ValueOrDefault<double>(kStage, 1, "general"));
            Match = Mathf.Clamp((int)saveState.ValueOrDefault<double>(kMatch, 1, "general"), 1, MatchesPerStage);
            highestStage = Math.Max(Stage, (int)saveState.ValueOrDefault<double>(kHighestStage, 1, "general"));
            bossFailed = saveState.ValueOrDefault<double>(kBossFailed, 0, "general") > 0;
            var repeats = saveState.ValueOrDefault<List<object>>(kRepeatEncounters, (object)null, "general");
            for (int i = 0; i < encounters.Count; i++)
            {
                encounters[i].IsRepeat = repeats != null && repeats.Contains(encounters[i].Key);
            }
            // A boss fight is never resumed: the stage's jobbers come first again.
            SetOpponent(CreateJobber(), false);
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            saveState.SetValue(kStage, Stage, "general");
            saveState.SetValue(kMatch, Match, "general");
            saveState.SetValue(kHighestStage, highestStage, "general");
            saveState.SetValue(kBossFailed, bossFailed ? 1 : 0, "general");
            var repeats = new List<object>();
            for (int i = 0; i < encounters.Count; i++)
            {
                if (encounters[i].IsRepeat)
                {
                    repeats.Add(encounters[i].Key);
                }
            }
            saveState.SetValue(kRepeatEncounters, repeats, "general");
        }

        #endregion

        #region Progress

        private static int MatchesPerStage
        {
            get { return Math.Max(1, Singleton<ConfigManager>.instance.MatchesPerStage); }
        }

        public int GetHighestStageReached()
        {
            return highestStage;
        }

        /// <summary>
        /// Called by CombatManager when the current opponent's damage reaches its health: pays the
        /// reward, advances match or stage, then brings on the next opponent.
        /// </summary>
        public void OpponentKnockedOut()
        {
            Opponent beaten = CurrentOpponent;
            double reward = RewardForKnockout(beaten);
            Singleton<InventoryManager>.instance.ChangeCoins(reward, true);

            bool bossNext = false;
            if (beaten.IsBoss)
            {
                Stage = Math.Min(Stage + 1, Singleton<ConfigManager>.instance.MaxStage);
                Match = 1;
                bossFailed = false;
                if (Stage > highestStage)
                {
                    highestStage = Stage;
                }
                if (Stage > Singleton<AchievementManager>.instance.GetRecord(kHighestStageRecord))
                {
                    Singleton<AchievementManager>.instance.SetRecord(kHighestStageRecord, Stage);
                }
            }
            else if (Match < MatchesPerStage)
            {
                Match++;
            }
            else
            {
                bossNext = !bossFailed;
            }

            if (OnOpponentKnockedOut != null)
            {
                OnOpponentKnockedOut(beaten, reward);
            }
            SetOpponent(bossNext ? CreateBoss() : CreateJobber(), true);
        }

        /// <summary>
        /// The boss won (its timer ran out or the app was suspended mid-fight): back to the jobbers
        /// of the last match until the player challenges it again.
        /// </summary>
        public void OpponentVictory()
        {
            Opponent winner = CurrentOpponent;
            bossFailed = true;
            if (OnOpponentVictory != null)
            {
                OnOpponentVictory(winner);
            }
            SetOpponent(CreateJobber(), true);
        }

        public void PlayerTappedOut()
        {
            if (CurrentOpponent == null || !CurrentOpponent.IsBoss)
            {
                return;
            }
            if (OnPlayerTappedOut != null)
            {
                OnPlayerTappedOut();
            }
            OpponentVictory();
        }

        /// <summary>
        /// Brings on the stage's boss; the tutorial's opener passes the tutorial HP boost.
        /// </summary>
        public void ChallengeBoss(double healthBoost = 1)
        {
            if (CurrentOpponent != null && CurrentOpponent.IsBoss)
            {
                return;
            }
            bossFailed = false;
            Match = MatchesPerStage;
            SetOpponent(CreateBoss(healthBoost), true);
        }

        /// <summary>
        /// Back to stage 1 (prestige); the challengers beaten in this run count as repeats.
        /// </summary>
        public void ResetProgress()
        {
            for (int i = 0; i < encounters.Count; i++)
            {
                if (encounters[i].EncounterStage < Stage)
                {
                    encounters[i].IsRepeat = true;
                }
            }
            Stage = 1;
            Match = 1;
            highestStage = 1;
            bossFailed = false;
            SetOpponent(CreateJobber(), true);
        }

        /// <summary>
        /// Cash the team's DPS would earn on this stage's jobbers in the given time. advance moves
        /// the matches on by the knockouts (never past the boss); grant pays the cash.
        /// </summary>
        public double TimeWarp(double seconds, bool advance = true, bool grant = true)
        {
            double hp = JobberHealth(Stage);
            double knockouts = Math.Floor(Singleton<CombatManager>.instance.GetTeamDPS(true, true) * seconds / hp);
            double cash = knockouts * RewardForKnockout(null);
            if (advance && knockouts > 0 && !CurrentOpponent.IsBoss)
            {
                Match = (int)Math.Min(MatchesPerStage, Match + knockouts);
                if (OnOpponentChanged != null)
                {
                    OnOpponentChanged(CurrentOpponent);
                }
            }
            if (grant && cash > 0)
            {
                Singleton<InventoryManager>.instance.ChangeCoins(cash);
            }
            return cash;
        }

        private void SetOpponent(Opponent opponent, bool notify)
        {
            CurrentOpponent = opponent;
            CurrentBoss = CurrentOpponent.IsBoss ? CurrentOpponent : CreateBoss();
            NextOpponent = (!CurrentOpponent.IsBoss && Match == MatchesPerStage && !bossFailed) ? CurrentBoss : PickJobber(Stage, new System.Random());
            if (notify && OnOpponentChanged != null)
            {
                OnOpponentChanged(CurrentOpponent);
            }
        }

        #endregion

        #region Opponents and rewards

        private static double Scaled(double baseValue, double coeff1, double coeff2, int stage)
        {
            int inflection = Singleton<ConfigManager>.instance.StageInflectionPoint;
            int steps = Math.Max(0, stage - 1);
            return baseValue * Math.Pow(coeff1, Math.Min(steps, inflection)) * Math.Pow(coeff2, Math.Max(0, steps - inflection));
        }

        private static double JobberHealth(int stage)
        {
            var config = Singleton<ConfigManager>.instance;
            return Scaled(config.OpponentBaseHP, config.OpponentHPCoeff1, config.OpponentHPCoeff2, stage);
        }

        // Boss modifiers run through the stages of a boss cycle; the last entry covers the rest.
        private static double BossMod(List<double> mods, int stage)
        {
            if (mods == null || mods.Count == 0)
            {
                return 1;
            }
            int index = (stage - 1) % Math.Max(1, Singleton<ConfigManager>.instance.StagesPerBoss);
            return mods[Math.Min(index, mods.Count - 1)];
        }

        private Opponent CreateJobber()
        {
            var opponent = NextOpponent != null && !NextOpponent.IsBoss ? NextOpponent : PickJobber(Stage, new System.Random());
            opponent.Setup(JobberHealth(Stage));
            return opponent;
        }

        private Opponent CreateBoss(double healthBoost = 1)
        {
            var config = Singleton<ConfigManager>.instance;
            Opponent boss = PickBoss(Stage);
            double health = JobberHealth(Stage) * BossMod(config.OpponentBossHPMods, Stage) * healthBoost;
            double damage = Scaled(config.OpponentBaseDamage, config.OpponentDamageCoeff1, config.OpponentDamageCoeff2, Stage) * BossMod(config.OpponentBossDamageMods, Stage);
            boss.Setup(health, damage, config.OpponentCooldown * BossMod(config.OpponentBossCooldownMods, Stage));
            return boss;
        }

        private Opponent PickJobber(int stage, System.Random random)
        {
            return PickOpponent(Opponent.OpponentType.Jobber, stage, random);
        }

        /// <summary>
        /// A stage's boss is the challenger of an encounter at that stage, else one picked from the
        /// stage number, so it stays the same across loads.
        /// </summary>
        private Opponent PickBoss(int stage)
        {
            Opponent boss;
            Encounter encounter = EncounterAtStage(stage);
            if (encounter != null && OpponentsById.TryGetValue(encounter.OpponentId, out boss))
            {
                return boss;
            }
            int stagesPerBoss = Math.Max(1, Singleton<ConfigManager>.instance.StagesPerBoss);
            var type = stage % stagesPerBoss == 0 ? Opponent.OpponentType.Boss : Opponent.OpponentType.Miniboss;
            return PickOpponent(type, stage, new System.Random(stage));
        }

        // Opponents whose progression (first stage) has been reached; the earliest if none has.
        private Opponent PickOpponent(Opponent.OpponentType type, int stage, System.Random random)
        {
            var pool = opponents.FindAll(o => o.OppType == type && o.Progression <= stage);
            if (pool.Count == 0)
            {
                pool = opponents.FindAll(o => o.OppType == type);
                pool.Sort((a, b) => a.Progression.CompareTo(b.Progression));
                pool.RemoveRange(Math.Min(1, pool.Count), Math.Max(0, pool.Count - 1));
            }
            if (pool.Count == 0)
            {
                pool = opponents;
            }
            return pool[random.Next(pool.Count)];
        }

        /// <summary>
        /// Cash for knocking out the opponent (null: a jobber of the current stage): its health
        /// times opponent_reward_mult, times 1 + the bonus_knockout_cash boosts (spinner, TV, gifts).
        /// </summary>
        public double RewardForKnockout(Opponent opponent)
        {
            double health = opponent != null ? opponent.TotalHealth : JobberHealth(Stage);
            return Math.Ceiling(health * Singleton<ConfigManager>.instance.OpponentRewardMult
                * (1 + Singleton<BoostManager>.instance.GetConstantValue("bonus_knockout_cash")));
        }

        /// <summary>
        /// Shards of a challenger for beating it: fragment_base * (1 + fragment_exp)^stage, at least
        /// one; applyBoosts adds the "boss_shards" boosts.
        /// </summary>
        public int ShardsForKnockout(Opponent opponent, bool applyBoosts = true)
        {
            var config = Singleton<ConfigManager>.instance;
            double shards = config.OpponentFragmentBase * Math.Pow(1 + config.OpponentFragmentExp, Stage);
            if (applyBoosts)
            {
                shards *= 1 + Singleton<BoostManager>.instance.GetConstantValue("boss_shards", 0);
            }
            return Math.Max(1, (int)Math.Floor(shards));
        }

        #endregion

        #region Encounters

        private Encounter EncounterAtStage(int stage)
        {
            return encounters.Find(e => e.EncounterStage == stage);
        }

        /// <summary>
        /// The encounter whose challenger is the boss being fought (or just beaten).
        /// </summary>
        public Encounter GetCurrentEncounter()
        {
            if (CurrentOpponent == null || CurrentOpponent.OppType != Opponent.OpponentType.Boss)
            {
                return null;
            }
            return encounters.Find(e => e.OpponentId == CurrentOpponent.Identifier && (e.EncounterStage == Stage || e.EncounterStage == Stage - 1));
        }

        public Encounter GetCalloutForCurrentStage()
        {
            return encounters.Find(e => e.CalloutStage == Stage && e.EncounterStage >= Stage);
        }

        /// <summary>
        /// The challengers still ahead in this run.
        /// </summary>
        public List<Encounter> GetActiveEncounters()
        {
            return encounters.FindAll(e => e.EncounterStage >= Stage);
        }

        /// <summary>
        /// After a prestige, the first challenger of the new run has a word.
        /// </summary>
        public Encounter GetCurrentPrestigeNarrative()
        {
            Encounter next = null;
            var active = GetActiveEncounters();
            for (int i = 0; i < active.Count; i++)
            {
                if (next == null || active[i].EncounterStage < next.EncounterStage)
                {
                    next = active[i];
                }
            }
            return next;
        }

        public bool DoesStageHaveEncounter(int stage)
        {
            return EncounterAtStage(stage) != null;
        }

        /// <summary>
        /// Whether the skeletons of the event's boss roster are downloaded.
        /// </summary>
        public bool HasRequiredResourcesForEvent(LiveEvent liveEvent)
        {
            var roster = liveEvent.config != null ? liveEvent.config.bossRoster : null;
            if (roster == null)
            {
                return true;
            }
            for (int i = 0; i < roster.Count; i++)
            {
                Opponent opponent;
                if (OpponentsById.TryGetValue(roster[i], out opponent) && !Singleton<BackendManager>.instance.IsAssetDownloaded(opponent.SkeletonName, true))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
