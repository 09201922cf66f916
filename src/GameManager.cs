/*
 * Starts the game after backend login, then brings up the other singleton managers in a fixed
 * order. Each manager loads its data where needed and hooks its save listeners before
 * SaveManager.Load runs, and ManagersAwoken rises by one per step so progress can be shown. After
 * loading it connects gameplay events to analytics, public profile updates, loot presentation and
 * idle income. It also keeps a list of savable boosts that it writes to the save state and
 * restores from it. A few counters gather per-stage statistics, are reported when a stage ends,
 * and are then reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using I2.Loc;

using IdleEngine.Models;
using IdleEngine.Modules;

using Noah;

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Reached as Singleton&lt;GameManager&gt;.instance, for example from the relaunch callback in
/// CanMakeIAPPurchase.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Inventory item id that GetSuperProperties and OnInventoryChanged read as the premium
    /// balance.
    /// </summary>
    public const string PREMIUM_CURRENCY_ID = "gold";
    public const string EVENT_CURRENCY_ID = "event_point";

    /// <summary>
    /// Keys of the dictionary built by GetPublicInfo and CreateRandomPlayer and sent to the backend
    /// as public player info.
    /// </summary>
    public const string PUBLIC_INFO_NAME = "name";
    public const string PUBLIC_INFO_SIGNATURE_MOVE = "signature_move";
    public const string PUBLIC_INFO_COMBATANT_TYPE = "combatant_type";
    /// <summary>
    /// Also used as the AchievementManager record id for the prestige count.
    /// </summary>
    public const string PUBLIC_INFO_NUM_PRESTIGES = "num_prestiges";
    public const string PUBLIC_INFO_STAGE = "stage";

    /// <summary>
    /// Integer slots passed to AnalyticsManager.SetCustomDimension, so the numbers are the slot ids
    /// and not a running sequence.
    /// </summary>
    public enum AnalyticsCustomDimension
    {
        CurrentStageBucket = 0,
        HighestStageBucket = 1,
        LogTeamPower = 2,
        LiveEvent = 3,
        PrestigeCount = 5,
        LifetimeEventsJoined = 6,
    };

    /// <summary>
    /// Per-stage statistics filled by the event handlers below. ReportStageCompleted sends them and
    /// then resets them to false and zero.
    /// </summary>
    private bool _withdrew;
    private int _playerLevelUps;
    private int _teammateLevelUps;
    private int _abilitiesUsed;
    /// <summary>
    /// Pause state from the previous OnApplicationPause call, used to tag a warm "App Opened" only
    /// on a real resume.
    /// </summary>
    private bool _wasPaused;

    /// <summary>
    /// Raised once per manager step in LoadManagers, right after ManagersAwoken is incremented.
    /// </summary>
    public Action OnManagerAwoken;

    public int ManagersAwoken;
    /// <summary>
    /// Matches the number of UpdateManagersAwoken calls in LoadManagers, so ManagersAwoken equals
    /// ManagersTotal once every step has finished.
    /// </summary>
    public const int ManagersTotal = 17;

    /// <summary>
    /// Boosts that persist across sessions. They are written by SaveToSaveState and rebuilt by
    /// LoadFromSaveState.
    /// </summary>
    public List<Boost> savableBoosts = new List<Boost>();

    void Start()
    {
        ManagersAwoken = 0;

        // In Unity, targetFrameRate only takes effect when vSyncCount is 0, so both lines are
        // needed to cap the frame rate at 30.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;

        // Tags the cold launch. A resume from the background is tagged separately in
        // OnApplicationPause with "Cold Start" false.
        Singleton<AnalyticsManager>.instance.TagEvent("App Opened", new Dictionary<string, object>()
        {
            {"Cold Start", true},
        });

        Shader.WarmupAllShaders();

        Singleton<BackendManager>.instance.LoginAndLoad((result) =>
        {
            // If the backend reports the client is below the minimum version, the managers are
            // never loaded and the game stops at this point.
            if (Singleton<BackendManager>.instance.belowMinVersion)
            {
                return;
            }

            StartCoroutine(LoadManagers());
        });
    }

    /// <summary>
    /// Runs as a coroutine. Each "yield return null" spreads the work over separate frames, and
    /// "yield return ...LoadData()" waits for that manager's loader to finish before its save
    /// listeners are attached.
    /// </summary>
    IEnumerator LoadManagers()
    {
        Singleton<LegalModule>.instance.LoadData();
        yield return null;

        // The save state object must exist before any AttachSaveListeners call and before
        // SaveManager.Load below.
        Singleton<SaveManager>.instance.SaveState = new DORTEDEXSaveState();
        // GameManager registers as the first manager, so its LoadFromSaveState and SaveToSaveState
        // join SaveManager's events with the others.
        AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<PlayerManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<TeammateManager>.instance.LoadData();
        Singleton<TeammateManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<PassiveSkillManager>.instance.LoadData();
        Singleton<PassiveSkillManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<PerkManager>.instance.LoadData();
        Singleton<PerkManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<OpponentManager>.instance.LoadData();
        Singleton<OpponentManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<InventoryManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<CombatManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<AchievementManager>.instance.LoadData();
        Singleton<AchievementManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<LootTableManager>.instance.LoadData();
        Singleton<LootTableManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<RechargingCardManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<AttireManager>.instance.LoadData();
        Singleton<AttireManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<LiveEventsManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<AppsFlyerManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<BadgeManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        yield return Singleton<ObjectiveManager>.instance.LoadData();
        Singleton<ObjectiveManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        Singleton<EnvironmentManager>.instance.AttachSaveListeners();
        UpdateManagersAwoken();
        yield return null;

        // Subscribed before Load is called so the load-finished callback is not missed.
        Singleton<SaveManager>.instance.OnSaveStateLoadFinished += OnSaveStateLoadFinished;
        yield return null;

        // Every manager that should restore from the save has attached its listeners above. A
        // listener attached after this call would miss this load.
        Singleton<SaveManager>.instance.Load();

        Singleton<IAPManager>.instance.InitializePurchasing();
        yield return null;

        Singleton<AudioManager>.instance.AttachListeners();
        yield return null;

        // The "coin" instant boost multiplier is the knockout reward with a null opponent,
        // evaluated each time the provider is called rather than once here.
        Singleton<BoostManager>.instance.InstantBoostMultiplierProviders["coin"] = () =>
        {
            return Singleton<OpponentManager>.instance.RewardForKnockout(null);
        };
        yield return null;

        // Gameplay event subscriptions start only after loading, so no handler runs against state
        // that has not been restored. OnDestroy removes the same set.
        Singleton<PlayerManager>.instance.OnPrestige += OnPrestige;
        Singleton<PlayerManager>.instance.OnPlayerNameChanged += OnPlayerNameChanged;
        Singleton<PlayerManager>.instance.OnPlayerSignatureMoveChanged += OnPlayerSignatureMoveChanged;
        Singleton<InventoryManager>.instance.OnInventoryChanged += OnInventoryChanged;

        Singleton<OpponentManager>.instance.OnPlayerTappedOut += OnPlayerTappedOut;
        Singleton<OpponentManager>.instance.OnOpponentVictory += OnOpponentVictory;
        Singleton<OpponentManager>.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;

        Singleton<PlayerManager>.instance.OnPlayerLeveledUp += OnPlayerLeveledUp;
        Singleton<TeammateManager>.instance.OnTeammateLeveledUp += OnTeammateLeveledUp;
        Singleton<CombatManager>.instance.OnTeammateUsedSpecial += OnTeammateUsedSpecial;
        Singleton<CombatManager>.instance.OnPlayerUsedSpecial += OnPlayerUsedSpecial;

        Singleton<LootTableManager>.instance.OnLootRolled += OnLootRolled;
        yield return null;

        // Before login succeeds, the analytics profile gets the literal "Not Logged In" in place
        // of a Playfab id.
        Singleton<AnalyticsManager>.instance.SetProfileAttribute("Playfab ID", Singleton<BackendManager>.instance.loggedIn ? Singleton<BackendManager>.instance.playfabID : "Not Logged In");
        if (Singleton<BackendManager>.instance.loggedIn)
        {
            Singleton<AnalyticsManager>.instance.SetCustomerID(Singleton<BackendManager>.instance.playfabID);
            AppsFlyer.setCustomerUserID(Singleton<BackendManager>.instance.playfabID);
        }

        // Tells the backend's loading listener, if there is one, that the manager sequence has
        // finished.
        if(Singleton<BackendManager>.instance.loadingListener != null)
            Singleton<BackendManager>.instance.loadingListener.ManagersProcessed();
    }

    /// <summary>
    /// Counts one loaded manager and notifies listeners. A listener can compare ManagersAwoken with
    /// ManagersTotal to work out progress.
    /// </summary>
    void UpdateManagersAwoken()
    {
        ManagersAwoken++;
        if(OnManagerAwoken != null)
        {
            OnManagerAwoken();
        }
    }

    /// <summary>
    /// Removes each handler added at the end of LoadManagers, so the other singletons hold no
    /// delegates to a destroyed GameManager.
    /// </summary>
    void OnDestroy()
    {
        Singleton<PlayerManager>.instance.OnPrestige -= OnPrestige;
        Singleton<PlayerManager>.instance.OnPlayerNameChanged -= OnPlayerNameChanged;
        Singleton<PlayerManager>.instance.OnPlayerSignatureMoveChanged -= OnPlayerSignatureMoveChanged;
        Singleton<InventoryManager>.instance.OnInventoryChanged -= OnInventoryChanged;

        Singleton<OpponentManager>.instance.OnPlayerTappedOut -= OnPlayerTappedOut;
        Singleton<OpponentManager>.instance.OnOpponentVictory -= OnOpponentVictory;
        Singleton<OpponentManager>.instance.OnOpponentKnockedOut -= OnOpponentKnockedOut;

        Singleton<PlayerManager>.instance.OnPlayerLeveledUp -= OnPlayerLeveledUp;
        Singleton<TeammateManager>.instance.OnTeammateLeveledUp -= OnTeammateLeveledUp;
        Singleton<CombatManager>.instance.OnTeammateUsedSpecial -= OnTeammateUsedSpecial;
        Singleton<CombatManager>.instance.OnPlayerUsedSpecial -= OnPlayerUsedSpecial;

        Singleton<LootTableManager>.instance.OnLootRolled -= OnLootRolled;
    }

    /// <summary>
    /// The late-load event restores the savable boosts, and the save-started event writes them
    /// back.
    /// </summary>
    public void AttachSaveListeners()
    {
        Singleton<SaveManager>.instance.OnSaveStateLoadLateLoad += LoadFromSaveState;
        Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
    }

    public void InitializeAds()
    {
        StartCoroutine(InitializeAdsRoutine());
    }


    /// <summary>
    /// Runs the NoahPassManager setup first, then the AdManager Taqdaq and IronSource setups, one
    /// frame apart. IronSource is set up only on Android and iPhone, with the device's unique
    /// identifier as the user id.
    /// </summary>
    IEnumerator InitializeAdsRoutine()
    {
        Singleton<NoahPassManager>.instance.InitializeNoah();
        yield return null;

        Singleton<AdManager>.instance.initTaqdaq(); 
        yield return null;

        if (Application.platform == RuntimePlatform.Android)
        {
            Singleton<AdManager>.instance.initIronSourceWithAppKeyAndUserId("IRONSOURCE_ANDROID_APP_KEY", SystemInfo.deviceUniqueIdentifier);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Singleton<AdManager>.instance.initIronSourceWithAppKeyAndUserId("IRONSOURCE_IOS_APP_KEY", SystemInfo.deviceUniqueIdentifier);
        }
    }

    /// <summary>
    /// Rebuilds savableBoosts from the "savable_boosts" entry, which is empty when the key is
    /// missing. Each entry is converted to a dictionary and then to a Boost. Each boost that is
    /// kept is both started in BoostManager and listed again for the next save.
    /// </summary>
    public void LoadFromSaveState(ISaveState saveState)
    {
        List<Dictionary<string, object>> boostDictList = new List<Dictionary<string, object>>();
        List<object> savableBoostDictList = saveState.ValueOrDefault("savable_boosts", new List<object>());
        for (int i = 0; i < savableBoostDictList.Count; i++)
        {
            boostDictList.Add(Singleton<ConfigManager>.instance.ConvertFromJSONObject<Dictionary<string, object>>(savableBoostDictList[i]));
        }

        // The list is replaced rather than cleared, so a repeated load never adds the same boost
        // twice.
        savableBoosts = new List<Boost>();
        for (int i = 0; i < boostDictList.Count; i++)
        {
            Boost boost = Boost.FromJsonDict(boostDictList[i]);

            // Don't add any boosts that are past their duration
            if(boost.Duration > 0 && boost.TimeElapsed >= boost.Duration)
            {
                continue;
            }

            Singleton<BoostManager>.instance.RunBoost(boost);
            savableBoosts.Add(boost);
        }
    }

    /// <summary>
    /// Writes every boost in savableBoosts, expired ones included, as a list of dictionaries. If
    /// the list is null, the existing "savable_boosts" value is left unchanged.
    /// </summary>
    public void SaveToSaveState(ISaveState saveState)
    {
        if(savableBoosts != null)
        {
            List<Dictionary<string, object>> boostDictList = new List<Dictionary<string, object>>();
            for (int i = 0; i < savableBoosts.Count; i++)
            {
                boostDictList.Add(savableBoosts[i].ToJsonDict());
            }
            saveState.SetValue("savable_boosts", boostDictList);
        }
    }

    /// <summary>
    /// Runs once the save is loaded. Super properties, public info, friend gifts, live events and
    /// daily rewards are all set up here because they read restored data such as the player's name
    /// and records.
    /// </summary>
    void OnSaveStateLoadFinished(ISaveState saveState)
    {
        Singleton<AnalyticsManager>.instance.GetSuperProperties += GetSuperProperties;

        // Sent with false as the second argument, while UpdatePublicInfo passes true for later
        // changes.
        Singleton<BackendManager>.instance.SetPublicInfo(GetPublicInfo(), false, null);

        // The cooldown is in seconds: 24 * 60 * 60 = 86400. It is also used as the gift boost's
        // duration.
        Singleton<FriendManager>.instance.friendGiftCooldown = 24f * 60f * 60f;
        Singleton<FriendManager>.instance.friendGiftBoost = new Boost(5e-002d, "bonus_knockout_cash", Singleton<FriendManager>.instance.friendGiftCooldown);
        Singleton<FriendManager>.instance.GameLoaded();

        Singleton<LiveEventsManager>.instance.RandomPlayerCreator += CreateRandomPlayer;
        Singleton<LiveEventsManager>.instance.Initialize();

        Singleton<DailyRewardManager>.instance.LoadDailyRewards();
        // Daily rewards receive the server's currency data only when the backend has already
        // loaded it.
        if (Singleton<BackendManager>.instance.virtualCurrency != null)
        {
            Singleton<DailyRewardManager>.instance.ServerInventoryLoaded(Singleton<BackendManager>.instance.virtualCurrency);
        }
    }

    // "Safe" since it first removes any boosts with the same constant, category and identifier
    public void SafeAddSavableBoost(Boost boost)
    {
        SafeRemoveSavableBoost(boost);
        savableBoosts.Add(boost);
    }

    /// <summary>
    /// Removes every matching entry, not just the first, so duplicates with the same constant,
    /// category and identifier are all removed.
    /// </summary>
    public void SafeRemoveSavableBoost(Boost boost)
    {
        savableBoosts.RemoveAll(b =>
        {
            return boost.Constant == b.Constant && boost.Category == b.Category && boost.Identifier == b.Identifier;
        });
    }

    /// <summary>
    /// One-shot overrides for the next loot reveal. OnLootRolled uses them and then sets both back
    /// to null.
    /// </summary>
    public string LootGrantOverrideImageID { get; set; }
    public CurrencyGrant[] AdditionalGrantsForNextLootRoll { get; set; }

    /// <summary>
    /// Shows the reveal dialog with the rolled loot and any extra grants. Clearing the overrides
    /// afterwards means they apply only to this roll.
    /// </summary>
    public void OnLootRolled(Loot[] gainedLoot, string tableID)
    {
        string imageOverride = GetImageOverride(tableID);
        GameController.instance.revealCardDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
        GameController.instance.revealCardDialog.PresentLoot(gainedLoot, tableID, imageOverride, AdditionalGrantsForNextLootRoll);

        AdditionalGrantsForNextLootRoll = null;
        LootGrantOverrideImageID = null;
    }

    /// <summary>
    /// The result comes only from LootGrantOverrideImageID and is null unless an override was set.
    /// </summary>
    string GetImageOverride(string tableID)
    {
        string lootOverrideID = null;

        lootOverrideID = LootGrantOverrideImageID;

        return lootOverrideID;
    }

    /// <summary>
    /// Number of whole packs the player's "prestige" balance can buy. The integer cast truncates,
    /// so a balance of 250 with a pack cost of 100 gives 2.
    /// </summary>
    public int PrestigePacksAvailable()
    {
        double total = Singleton<InventoryManager>.instance.InventoryOfItem("prestige");

        int result = (int)(total / Singleton<ConfigManager>.instance.PrestigePackCost);
        return result;
    }

    /// <summary>
    /// Attempts login again every 60 seconds until the backend reports loggedIn. Each attempt
    /// ignores its result.
    /// </summary>
    IEnumerator RetryLogin()
    {
        while (!Singleton<BackendManager>.instance.loggedIn)
        {
            yield return new WaitForSeconds(60);
            Singleton<BackendManager>.instance.LoginAndLoad((result) => { }, true, false, false);
        }
    }

    /// <summary>
    /// Used by LiveEventsManager as RandomPlayerCreator. It returns only a name entry, and the coin
    /// flip on Random.value is passed to the name generator.
    /// </summary>
    Dictionary<string, string> CreateRandomPlayer()
    {
        return new Dictionary<string, string>() { { PUBLIC_INFO_NAME, RandomNameGenerator.instance.GetRandomName(UnityEngine.Random.value > 0.5f, true) } };
    }

    /// <summary>
    /// Integer division snaps the stage to its interval. For stage 73 with interval 2, 73 / 2 = 36,
    /// so min = 72 and max = 37 * 2 - 1 = 73, which gives "72-73".
    /// </summary>
    string GetStageRange(int stage, int interval)
    {
        int min = (stage / interval) * interval;
        int max = ((stage / interval) + 1) * interval - 1;
        return string.Format("{0}-{1}", min.ToString(CultureInfo.InvariantCulture), max.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Groups stages into analytics buckets that get wider as stages rise. Stage 49 gives "49", 73
    /// gives "72-73", 150 gives "150-154", 347 gives "340-349", and 500 or more gives "500+".
    /// </summary>
    string GetStageBucket(int stage)
    {
        if (stage < 50)
        {
            return stage.ToString(CultureInfo.InvariantCulture);
        }
        else if (stage < 100)
        {
            return GetStageRange(stage, 2);
        }
        else if (stage < 200)
        {
            return GetStageRange(stage, 5);
        }
        else if (stage < 500)
        {
            return GetStageRange(stage, 10);
        }

        return "500+";
    }

    /// <summary>
    /// Built fresh each time AnalyticsManager asks for super properties. Cash and team power are
    /// sent as the whole-number part of their base-10 log, so 12,345 coins gives 4.
    /// </summary>
    Dictionary<string, object> GetSuperProperties()
    {
        var properties = new Dictionary<string, object>()
        {
            {"Log(Cash)", (int)Math.Log10(Singleton<InventoryManager>.instance.CurrentCoins())},
            {"Gold", (int)Singleton<InventoryManager>.instance.InventoryOfItem(PREMIUM_CURRENCY_ID)},
            {"Stage", GetStageBucket(Singleton<OpponentManager>.instance.Stage)},
            {"Log(Team Power)", (int)System.Math.Log10(Singleton<CombatManager>.instance.TeamPower())},
            {"Live Event", Singleton<LiveEventsManager>.instance.InLiveEvent()},
            {"Highest Stage", GetStageBucket((int)Singleton<AchievementManager>.instance.GetRecord("highest_stage"))},
            {"Lifetime Spent", (float)Singleton<AchievementManager>.instance.GetRecord("lifetime_spent")},
            {"Lifetime Events Joined", (int)Singleton<AchievementManager>.instance.GetRecord("events_joined")},
            {"Prestige Count", (int)Singleton<AchievementManager>.instance.GetRecord(PUBLIC_INFO_NUM_PRESTIGES)},
            {"Playfab ID", Singleton<BackendManager>.instance.loggedIn ? Singleton<BackendManager>.instance.playfabID : "Not Logged In"},

            {"Low-spec Device", GraphicsSettingsManager.IsShittyDevice()}
        };

        return properties;
    }

    /// <summary>
    /// Records are formatted with the invariant culture so the backend receives the same number
    /// text on every device locale. The signature-move key is not part of this dictionary.
    /// </summary>
    Dictionary<string, string> GetPublicInfo()
    {
        Player player = Singleton<PlayerManager>.instance.Player;
        var publicInfo = new Dictionary<string, string>() 
        { 
            {PUBLIC_INFO_NAME, player.Name},
            {PUBLIC_INFO_COMBATANT_TYPE, player.CombatantTypeId },
            {PUBLIC_INFO_NUM_PRESTIGES, Singleton<AchievementManager>.instance.GetRecord(PUBLIC_INFO_NUM_PRESTIGES).ToString(CultureInfo.InvariantCulture)},
            {PUBLIC_INFO_STAGE, Singleton<AchievementManager>.instance.GetRecord("highest_stage").ToString(CultureInfo.InvariantCulture)},
        };

        return publicInfo;
    }

    /// <summary>
    /// Applies time spent away from the game: idle currency first, then a combat time warp, then
    /// ticking down finite boosts by the same number of seconds.
    /// </summary>
    public void IdleTimePassed(double seconds)
    {
        GenerateIdleCurrency(seconds);
        Singleton<CombatManager>.instance.TimeWarp(seconds);
        Singleton<BoostManager>.instance.UpdateFiniteBoosts((float)seconds);
    }

    /// <summary>
    /// Income is the opponent time-warp reward over the capped time, multiplied by
    /// IdleIncomePercent and by one plus the "offline_income" boost value. A boost value of 0.25,
    /// for example, scales the reward by 1.25.
    /// </summary>
    public void GenerateIdleCurrency(double seconds)
    {
        double actualSeconds = Math.Min(seconds, Singleton<ConfigManager>.instance.IdleIncomeMaxTime);
        double totalCash = ( Singleton<OpponentManager>.instance.TimeWarp(actualSeconds, false, false) * Singleton<ConfigManager>.instance.IdleIncomePercent * (1d + Singleton<BoostManager>.instance.GetConstantValue("offline_income")));

        // Don't show the idle income if the amount is effectively 0
        if (totalCash > 0)
        {
            // This check and the dialog use the uncapped seconds, while the income itself is
            // computed from the capped time.
            if (seconds >= Singleton<ConfigManager>.instance.IdleIncomeMinTime)
            {
                GameController.instance.idleCurrencyDialog.PresentIdleIncome(totalCash, seconds);
            }
            else
            {
                // Idle time too short to present, so just add the income to coins
                Singleton<InventoryManager>.instance.ChangeCoins(totalCash);
            }
        }
    }

    /// <summary>
    /// After a prestige the public info is resent, and the prestige-count dimension is updated from
    /// the achievement record.
    /// </summary>
    public void OnPrestige(bool reset)
    {
        UpdatePublicInfo();
        Singleton<AnalyticsManager>.instance.SetCustomDimension((int)AnalyticsCustomDimension.PrestigeCount, ((int)Singleton<AchievementManager>.instance.GetRecord(PUBLIC_INFO_NUM_PRESTIGES)).ToString(CultureInfo.InvariantCulture));
    }

    public void OnPlayerNameChanged(string name)
    {
        UpdatePublicInfo();
    }

    /// <summary>
    /// The parameter is the new signature move, but only the shared public info update is run.
    /// </summary>
    public void OnPlayerSignatureMoveChanged(string name)
    {
        UpdatePublicInfo();
    }

    public void UpdatePublicInfo()
    {
        Singleton<BackendManager>.instance.SetPublicInfo(GetPublicInfo(), true, null);
    }

    /// <summary>
    /// For the premium currency only, sends lifetime and current balances as whole-number profile
    /// attributes. The delta is not used.
    /// </summary>
    public void OnInventoryChanged(string id, double delta)
    {
        if(id == PREMIUM_CURRENCY_ID)
        {
            Singleton<AnalyticsManager>.instance.SetProfileAttribute("Lifetime Gold", (long)Singleton<InventoryManager>.instance.LifetimeInventoryOfItem(PREMIUM_CURRENCY_ID));
            Singleton<AnalyticsManager>.instance.SetProfileAttribute("Current Gold", (long)Singleton<InventoryManager>.instance.InventoryOfItem(PREMIUM_CURRENCY_ID));
        }
    }

    /// <summary>
    /// Makes the next ReportStageCompleted with a loss report "Withdrew" rather than "Lost".
    /// </summary>
    public void OnPlayerTappedOut()
    {
        _withdrew = true;
    }

    public void OnOpponentVictory(Opponent opponent)
    {
        ReportStageCompleted(false);
    }

    /// <summary>
    /// Only a boss knockout counts as winning a stage. Other knockouts leave the counters running.
    /// </summary>
    public void OnOpponentKnockedOut(Opponent opponent, double reward)
    {
        if (opponent.IsBoss)
            ReportStageCompleted(true);
    }

    public void OnPlayerLeveledUp(IAlliedCombatant player)
    {
        _playerLevelUps++;
    }

    public void OnTeammateLeveledUp(IAlliedCombatant teammate)
    {
        _teammateLevelUps++;
    }

    public void OnTeammateUsedSpecial(Teammate teammate, double damage)
    {
        _abilitiesUsed++;
    }

    public void OnPlayerUsedSpecial(double damage)
    {
        _abilitiesUsed++;
    }

    /// <summary>
    /// Updates the analytics dimensions and cash attributes, then tags the stage result with the
    /// statistics counted since the last report.
    /// </summary>
    private void ReportStageCompleted(bool won)
    {
        Singleton<AnalyticsManager>.instance.SetCustomDimension((int)AnalyticsCustomDimension.CurrentStageBucket, GetStageBucket(Singleton<OpponentManager>.instance.Stage));
        Singleton<AnalyticsManager>.instance.SetCustomDimension((int)AnalyticsCustomDimension.HighestStageBucket, GetStageBucket((int)Singleton<AchievementManager>.instance.GetRecord("highest_stage")));
        Singleton<AnalyticsManager>.instance.SetCustomDimension((int)AnalyticsCustomDimension.LogTeamPower, ((int)System.Math.Log10(Singleton<CombatManager>.instance.TeamPower())).ToString(CultureInfo.InvariantCulture));
        Singleton<AnalyticsManager>.instance.SetCustomDimension((int)AnalyticsCustomDimension.LiveEvent, Singleton<LiveEventsManager>.instance.InLiveEvent().ToString(CultureInfo.InvariantCulture));
        Singleton<AnalyticsManager>.instance.SetCustomDimension((int)AnalyticsCustomDimension.LifetimeEventsJoined, ((int)Singleton<AchievementManager>.instance.GetRecord("events_joined")).ToString(CultureInfo.InvariantCulture));
        Singleton<AnalyticsManager>.instance.SetProfileAttribute("Log(Lifetime Cash)", (long)System.Math.Log10(Singleton<InventoryManager>.instance.LifetimeInventoryOfItem("coin")));
        Singleton<AnalyticsManager>.instance.SetProfileAttribute("Log(Current Cash)", (long)System.Math.Log10(Singleton<InventoryManager>.instance.InventoryOfItem("coin")));

        // Highest level across the player and all non-null teammates.
        int highestLevel = Singleton<PlayerManager>.instance.Player.Level;

        List<Teammate> teammates = Singleton<CombatManager>.instance.GetTeammates();
        for (int i = 0; i < teammates.Count; ++i)
        {
            if (teammates[i] != null)
            {
                highestLevel = Mathf.Max(highestLevel, teammates[i].Level);
            }
        }

        string resultString;
        // Precedence is a win, then a withdrawal, then a loss, so a withdrawal flag left over when
        // a stage is won is ignored.
        if (won)
            resultString = "Won";
        else if (_withdrew)
            resultString = "Withdrew";
        else
            resultString = "Lost";

        Singleton<AnalyticsManager>.instance.TagEvent("Stage Completed", new Dictionary<string, object>()
        {
            {"Result", resultString},
            {"Highest Level", highestLevel},
            {"Player Level Ups", _playerLevelUps},
            {"Teammate Level Ups", _teammateLevelUps},
            {"Abilities Used", _abilitiesUsed},
        });

        // Resetting here makes each "Stage Completed" event count only the activity since the
        // previous one.
        _withdrew = false;
        _playerLevelUps = 0;
        _teammateLevelUps = 0;
        _abilitiesUsed = 0;

        // Public info is resent only when the current stage has reached or passed the
        // highest-stage record.
        if (Singleton<OpponentManager>.instance.Stage >= (int)Singleton<AchievementManager>.instance.GetRecord("highest_stage"))
            UpdatePublicInfo();
    }

    /// <summary>
    /// Tags "App Closed" on pause, and a warm "App Opened" only when resuming from an earlier
    /// pause, so the first unpause call does not double-count the cold start.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Singleton<AnalyticsManager>.instance.TagEvent("App Closed");
        }
        else if (_wasPaused)
        {
            Singleton<AnalyticsManager>.instance.TagEvent("App Opened", new Dictionary<string, object>()
            {
                {"Cold Start", false},
            });
        }

        _wasPaused = paused;
    }

    /// <summary>
    /// Optionally saves (Save is called with true), then loads the "ClearScene" scene.
    /// </summary>
    public void Relaunch(bool save=false)
    {
        if (save)
        {
            Singleton<SaveManager>.instance.Save(true);
        }

        SceneManager.LoadScene("ClearScene");
    }

    /// <summary>
    /// Purchases require both an initialized IAPManager and a backend login. When either is
    /// missing, the player sees a localized popup and the result is false.
    /// </summary>
    public bool CanMakeIAPPurchase()
    {
        if (!Singleton<IAPManager>.instance.IsInitialized())
        {
            // Starts initialization again so a later attempt may succeed, but this call still
            // returns false.
            Singleton<IAPManager>.instance.InitializePurchasing();

            var popup = GameController.instance.GetGenericPopup();
            string text = LocalizationManager.GetTermTranslation("Dialogs/Offline/IAPUninitialized");
            popup.ShowDialog(text, false, null);

            return false;
        }

        if(!Singleton<BackendManager>.instance.loggedIn)
        {
            var popup = GameController.instance.GetGenericPopup();
            string text = LocalizationManager.GetTermTranslation("Dialogs/Offline/IAPPlayfab");
            // If the player confirms, the game saves and relaunches so login can be attempted
            // again.
            popup.ShowDialog(text, true, (okay) =>
            {
                if (okay)
                {
                    Singleton<GameManager>.instance.Relaunch(true);
                }
            });

            return false;
        }

        return true;
    }
}
