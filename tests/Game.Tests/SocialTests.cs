/*
 * Each test boots the game from a fresh or reused save folder, drives its managers and hand-built
 * dialogs through one social or reward flow, and then checks inventories, boosts, saved state and
 * the analytics lines written to the log. Scene, Hud, MainScene and the other static helpers
 * assemble just enough of a scene for a dialog's fields to resolve, and they build their objects
 * inactive so that nothing wakes before it is wired. Tests that check persistence call
 * EngineLoop.Quit and boot again from the same folder, so whatever survives has to come from the
 * saved files. Most tests end by asserting that TestGame.Exceptions is empty, so an exception
 * logged during any frame fails the test even when every other check passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IdleEngine.Models;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class SocialTests
{
    // A scene's object of T: each serialized object field it holds is wired to a blank object, the
    // game's own screens hidden, the engine's parts shown.
    static T Scene<T>(bool showAll = false) where T : MonoBehaviour
    {
        // The root is created inactive, so Awake and OnEnable on T do not run until the loop below
        // has filled every field and the final SetActive(true) wakes it.
        GameObject go = Node(typeof(T).Name, null, false);
        T c = go.AddComponent<T>();
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            Type t = f.FieldType;
            // A field counts as serialized under Unity's rule: it is public or marked
            // SerializeField, and it is not marked NonSerialized.
            bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized;
            // The cast to UnityEngine.Object uses Unity's own null check, so fields already set to
            // a live object keep their value and only empty slots get filled.
            if (!serialized || (f.GetValue(c) as UnityEngine.Object) != null)
            {
                continue;
            }
            // An AsyncDialog field gets a plain new instance and no scene object.
            if (t == typeof(AsyncDialog))
            {
                f.SetValue(c, new AsyncDialog());
            }
            else if (t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract))
            {
                // A GameObject field gets a bare child node, while a component field gets a child
                // that carries that component, and either way the child is named after the field.
                Component part = t == typeof(GameObject) ? null : Child(go, f.Name, t);
                GameObject child = part?.gameObject ?? Node(f.Name, go);
                // Children whose type comes from the same assembly as T are the game's own screens
                // and start hidden unless showAll is set, while engine types such as Canvas or
                // Button stay active.
                child.SetActive(showAll || t.Assembly != typeof(T).Assembly);
                f.SetValue(c, part ?? (object)child);
                // Every child except a Text gets a Text child called "Label", so code that looks
                // for a label below a wired button finds one.
                if (!(part is Text))
                {
                    Child<Text>(child, "Label");
                }
                // A Canvas also gets the raycaster and scaler that UI input needs.
                if (t == typeof(Canvas))
                {
                    child.AddComponent<GraphicRaycaster>();
                    child.AddComponent<CanvasScaler>();
                }
            }
        }
        go.SetActive(true);
        return c;
    }

    // The clock moved on, as the server's time would tell the game.
    static void Later(double seconds) => Clock(BackendManager.instance.GetTime().AddSeconds(seconds));

    /// <summary>
    /// Taps and steps two frames at a time until the opponent stage has risen by exactly the given
    /// number of stages, stopping after 20000 taps. The final assert fails if the target was never
    /// reached or was passed.
    /// </summary>
    static void WinStages(int stages)
    {
        int target = OpponentManager.instance.Stage + stages;
        for (int i = 0; i < 20000 && OpponentManager.instance.Stage < target; i++)
        {
            Program.Tap();
            TestGame.Frames(2);
        }
        Assert.Equal(target, OpponentManager.instance.Stage);
    }

    /// <summary>
    /// Returns a list that keeps filling as later matching log messages arrive, so it has to be
    /// created before the action whose events are checked. Each entry holds the text that follows
    /// the event prefix, for example "Boost Sent {Count=1,...".
    /// </summary>
    static List<string> Analytics()
    {
        var events = new List<string>();
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (message.StartsWith("Localytics: event "))
            {
                events.Add(message.Substring("Localytics: event ".Length));
            }
        };
        return events;
    }

    [Fact]
    public void AJoinedEventScoresStagesAndItsFinishedTierPaysOnce()
    {
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        LiveEventsManager events = LiveEventsManager.instance;
        LiveEvent liveEvent = events.FindActiveEvent();
        bool? joined = null;
        events.JoinLiveEvent(liveEvent, null, result => joined = result);
        TestGame.RunUntil(() => joined != null);
        Assert.True(joined.Value);
        // Joining fills the leaderboard to the event's bucket size, and a new entry starts at
        // score 0.
        Assert.Equal(liveEvent.BucketSize(), liveEvent.leaderboard.Count);
        Assert.Equal(0, liveEvent.playerEntry.score);

        WinStages(2);
        // Each stage won adds one point, so two stages give a score of 2.
        Assert.Equal(2, liveEvent.playerEntry.score);
        // Rank counts only entries with a strictly higher score, so rivals tied at 2 do not push
        // the player down. For example, three rivals above 2 give rank 4.
        Assert.Equal(1 + liveEvent.leaderboard.Count(e => e.score > 2), liveEvent.playerRank);

        Scene<GameController>();
        GuidePrefabs();
        Dialogs();
        // Moving the clock a minute past the event's duration ends the event, so the collect flow
        // pays out the tier that was reached.
        Later(liveEvent.config.duration + 60);
        LiveEventRewardTier tier = liveEvent.GetCurrentRewardTier();
        double gold = InventoryManager.instance.InventoryOfItem("gold");
        double tokens = InventoryManager.instance.InventoryOfItem("event_point");
        // The dialog stays inactive while its GenericDialog, event and collect button are wired,
        // so the collect call reads wired fields.
        var go = new GameObject("LiveEventDialog");
        go.SetActive(false);
        go.AddComponent<CanvasGroup>();
        Wire(go.AddComponent<GenericDialog>(), "dialog", go);
        LiveEventDialog dialog = go.AddComponent<LiveEventDialog>();
        Wire(dialog, "liveEvent", liveEvent);
        Wire(dialog, "collectButton", new GameObject().AddComponent<Button>());
        dialog.CollectButtonClicked();
        TestGame.Frames(10);

        // Gold may be missing from the tier's rewards and then counts as 0, but event_point is
        // read with the indexer and must be present.
        Assert.Equal(gold + tier.rewards.GetValueOrDefault("gold"), InventoryManager.instance.InventoryOfItem("gold"));
        Assert.Equal(tokens + tier.rewards["event_point"], InventoryManager.instance.InventoryOfItem("event_point"));
        Assert.DoesNotContain(liveEvent, events.GetSortedEvents());
        Assert.False(events.InLiveEvent());
        Assert.Empty(TestGame.Exceptions);

        EngineLoop.Quit();
        // After a reboot from the same folder the event is still gone, so collecting it also
        // removed it from the save.
        TestGame.Boot(folder);
        Assert.DoesNotContain(LiveEventsManager.instance.GetSortedEvents(), e => e.eventIdentifier == liveEvent.eventIdentifier);
    }

    [Fact]
    public void AFriendGiftWaitsOutItsCooldownAndAReceivedGiftRunsTheGiftBoost()
    {
        string folder = TestGame.NewFolder();
        // The friend list is written into the folder before boot, so the game loads one friend
        // whose status is "f" and who already holds a received gift.
        File.WriteAllText(Path.Combine(folder, "playfab-friends.json"),
            "[{\"id\":\"RIVAL1\",\"status\":\"f\",\"tags\":{\"name\":\"Rival\",\"stage\":\"7\"},\"gift_received\":true}]");
        TestGame.Boot(folder);
        List<string> analytics = Analytics();
        FriendData friend = FriendManager.instance.allFriends["RIVAL1"];
        var go = new GameObject("FriendDialog");
        go.SetActive(false);
        FriendDialog dialog = go.AddComponent<FriendDialog>();

        dialog.OnGiftAllClicked();
        // Sending a gift changes the friend's status from "f" to "a" and logs one sent boost.
        Assert.Equal("a", friend.status);
        Assert.Contains(analytics, a => a.StartsWith("Boost Sent {Count=1,"));
        DateTime sent = friend.giftSentTime;
        // A second send inside the cooldown logs a count of 0, and the status stays "a" after a
        // refresh.
        dialog.OnGiftAllClicked();
        FriendManager.instance.Refresh();
        // Refresh replaces the friend objects, so the entry is looked up again.
        friend = FriendManager.instance.allFriends["RIVAL1"];
        Assert.Equal("a", friend.status);
        Assert.Contains(analytics, a => a.StartsWith("Boost Sent {Count=0,"));

        // A minute past the cooldown, the refresh puts the friend back to "f", and the next send
        // stamps a later sent time.
        Later(FriendManager.instance.friendGiftCooldown + 60);
        FriendManager.instance.Refresh();
        friend = FriendManager.instance.allFriends["RIVAL1"];
        Assert.Equal("f", friend.status);
        dialog.OnGiftAllClicked();
        Assert.True(friend.giftSentTime > sent.AddSeconds(FriendManager.instance.friendGiftCooldown));

        double reward = OpponentManager.instance.RewardForKnockout(null);
        dialog.OnCollectAllClicked();
        // Collecting the received gift sets the knockout cash constant to 0.05, which scales the
        // knockout reward by 1.05 and rounds it up. A reward of 100, for example, becomes 105.
        Assert.Equal(0.05, BoostManager.instance.GetConstantValue("bonus_knockout_cash"), 6);
        Assert.Equal(Math.Ceiling(reward * 1.05), OpponentManager.instance.RewardForKnockout(null));
        Assert.False(FriendManager.instance.BoostAvailable("RIVAL1"));
        // A second collect finds no boost left, and the constant stays at 0.05 instead of growing.
        dialog.OnCollectAllClicked();
        Assert.Equal(0.05, BoostManager.instance.GetConstantValue("bonus_knockout_cash"), 6);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ASpinsWinningSliceRunsItsBoostAloneUntilItsDurationEnds()
    {
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        SpinnerManager spinner = SpinnerManager.instance;
        // The constant comes out one below the first argument, 3 giving 2 and 4 giving 3. The
        // second call replaces the first boost, so only one spinner boost ever runs.
        spinner.CreateWinningBoost(3, 0);
        Assert.Equal(2, BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        spinner.CreateWinningBoost(4, 4);
        Assert.Equal(3, BoostManager.instance.GetConstantValue("bonus_knockout_cash"));

        EngineLoop.Quit();
        // After a reboot the boost still runs with the same value, so it was saved.
        TestGame.Boot(folder);
        Assert.True(SpinnerManager.instance.BoostRunning());
        Assert.Equal(3, BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        // Sixty seconds before 7200 seconds the boost is still running, and sixty seconds after
        // it, it has ended and the constant drops to 0.
        BoostManager.instance.UpdateFiniteBoosts(7200 - 60);
        Assert.True(SpinnerManager.instance.BoostRunning());
        BoostManager.instance.UpdateFiniteBoosts(120);
        Assert.False(SpinnerManager.instance.BoostRunning());
        Assert.Equal(0, BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TheSpinnerUpgradeShowsItsStorePriceFailsUnpaidAndOncePaidAddsOneToEverySlice()
    {
        TestGame.Boot();
        GameController game = Hud();
        SpinnerManager.instance.CreateWinningBoost(3, 0);
        // The dialog's root starts inactive so that its fields, slice template, sprites and
        // upgrade dialog are all set before it wakes.
        GameObject root = Node("SpinnerDialog", null, false);
        SpinnerDialog spinner = root.AddComponent<SpinnerDialog>();
        // The action button carries a RequestAdViewButton next to its Button and gets a Label
        // child for its text.
        spinner.actionButton = Holder("ActionButton", root, typeof(Button), typeof(RequestAdViewButton)).GetComponent<Button>();
        Child<Text>(spinner.actionButton.gameObject, "Label");
        spinner.slotSlice = Asset("SlotSlice");
        spinner.slotSlice.AddComponent<Image>();
        Child<Text>(spinner.slotSlice, "Amount");
        spinner.slotImages = new List<Sprite> { Resources.Load<Sprite>("x2"), Resources.Load<Sprite>("x3"), Resources.Load<Sprite>("x4") };
        GameObject upgradeDialog = Node("UpgradeDialog", root, false);
        Wire(upgradeDialog.AddComponent<GenericDialog>(), "dialog", Holder("Dialog", upgradeDialog, typeof(CanvasGroup)));
        spinner.upgradeDialog = (RectTransform)upgradeDialog.transform;
        FillEngine(spinner);
        root.SetActive(true);
        TestGame.Frames(2);
        // Reads the AMOUNT parameter of each slice in child order, so the array lists the wheel's
        // values clockwise as built.
        Func<int[]> slices = () => spinner.sliceContainer.GetComponentsInChildren<LocalizationParamsManager>()
            .Select(p => int.Parse(Field<Dictionary<string, string>>(p, "_params")["AMOUNT"])).ToArray();
        // With no upgrade owned the eight slices hold these amounts.
        Assert.Equal(new[] { 3, 2, 3, 2, 4, 2, 3, 2 }, slices());
        int tvBonus = game.jeritronDialog.GetCurrentBonus();

        spinner.UpgradePressed();
        Package upgrade = SpinnerManager.instance.spinnerIAPs.Single();
        Assert.True(upgradeDialog.activeSelf);
        // The upgrade dialog shows the store price of the single spinner package.
        Assert.Equal(IAPManager.instance.PriceForPackage(upgrade), spinner.upgradeCashLabel.text);
        // With no purchase hook set, the purchase fails: the error popup appears, nothing is
        // owned, the slices stay the same and both buttons work again.
        spinner.UpgradePurchasePressed();
        TestGame.Frames(10);
        Assert.Equal(LocalizationManager.GetTermTranslation("General/PurchaseError"), Popup());
        Assert.Equal(0, SpinnerManager.instance.OwnedSpinnerUpgrades());
        Assert.Equal(new[] { 3, 2, 3, 2, 4, 2, 3, 2 }, slices());
        Assert.True(spinner.purchaseUpgradeButton.interactable && spinner.upgradeButton.interactable);

        // The hook approves only the upgrade's product, and the finally block clears it so that
        // later purchases, in this test or another, fail again.
        AppStore.StoreService.TestPurchaseHook = product => product == upgrade.gpIAPIdentifier;
        try
        {
            spinner.UpgradePurchasePressed();
        }
        finally
        {
            AppStore.StoreService.TestPurchaseHook = null;
        }
        TestGame.Seconds(2);
        Assert.Equal(1, SpinnerManager.instance.OwnedSpinnerUpgrades());
        Assert.Equal(3, SpinnerManager.instance.GetRunningBoost().Amount);
        // One upgrade adds one to every slice, and the TV bonus rises by one as well.
        Assert.Equal(new[] { 4, 3, 4, 3, 5, 3, 4, 3 }, slices());
        Assert.Equal(tvBonus + 1, game.jeritronDialog.GetCurrentBonus());

        // Back leaves the dialog open while the wheel spins, and closes it once a slice is won.
        game.dialogCanvas.GetComponentInChildren<GenericPopup>().OkButtonClicked();
        TestGame.Frames(1);
        spinner.wheel.AddComponent<CanvasGroup>();
        spinner.SpinTheWheel();
        Input.PressKey(KeyCode.Escape);
        TestGame.Frames(1);
        Assert.True(root.activeSelf);
        // RunUntil waits, with 20 as its limit, until the spin has won a slice and its boost is
        // running.
        TestGame.RunUntil(() => SpinnerManager.instance.BoostRunning(), 20);
        Input.PressKey(KeyCode.Escape);
        TestGame.Frames(1);
        Assert.False(root.activeSelf);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TheTvBonusMultipliesKnockoutCashForItsIntervalAndPausingSchedulesItsEnd()
    {
        TestGame.Boot();
        var go = new GameObject("JeritronDialog");
        go.SetActive(false);
        JeritronDialog tv = go.AddComponent<JeritronDialog>();
        double reward = OpponentManager.instance.RewardForKnockout(null);
        tv.CreateJeritronBoost();
        // The bonus multiplies the knockout reward by 1 plus the constant, and the range allows
        // one unit of rounding below the exact double.
        Assert.Equal(tv.GetCurrentBonus(), BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        Assert.InRange(OpponentManager.instance.RewardForKnockout(null), 2 * reward - 1, 2 * reward);

        Scene<GameController>();
        GuidePrefabs();
        DialogManager dialogs = Dialogs();
        // The shared window gets a CanvasGroup as its dialog, so the notification prompt can open
        // and close it.
        Wire(dialogs.genericDialog, "dialog", dialogs.genericDialog.gameObject.AddComponent<CanvasGroup>().gameObject);
        // Answering yes turns notifications on, which lets quitting schedule the Spinner
        // notification for the boost's end.
        new GameObject("NotificationPromptDialog").AddComponent<NotificationPromptDialog>().YesPressed();
        Assert.True(NotificationManager.instance.NotificationsEnabled());
        DateTime now = BackendManager.instance.GetTime();
        EngineLoop.Quit();
        var end = NotificationManager.instance.Scheduled.Single(n => n.id == NotificationManager.NotificationId.Spinner);
        // The end notification fires no sooner than the interval minus a minute after the time
        // noted before quitting.
        Assert.True(end.fireTimeUtc >= now.AddSeconds(ConfigManager.instance.JeritronInterval - 60));

        // Boosts still update after EngineLoop.Quit: a minute before the interval ends the bonus
        // holds, and a minute after it the constant is 0 and the reward is back to its first
        // value.
        BoostManager.instance.UpdateFiniteBoosts((float)ConfigManager.instance.JeritronInterval - 60);
        Assert.Equal(tv.GetCurrentBonus(), BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        BoostManager.instance.UpdateFiniteBoosts(120);
        Assert.Equal(0, BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        Assert.Equal(reward, OpponentManager.instance.RewardForKnockout(null));
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ARewardedAdThatIsNotAvailableGrantsNothing()
    {
        TestGame.Boot();
        Scene<GameController>();
        GuidePrefabs();
        Dialogs();
        // showAll keeps the dialog's own children active, so GetComponentInChildren below finds
        // the ad button and the skeleton graphic.
        IntermittentAdDialog dialog = Scene<IntermittentAdDialog>(true);
        Wire(dialog, "_canvasGroup", dialog.gameObject.AddComponent<CanvasGroup>());
        // The skeleton graphic gets an empty data asset.
        dialog.GetComponentInChildren<Spine.Unity.SkeletonGraphic>().skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
        var reward = new IntermittentAdReward(true, new Boost(5, "gold", 0) { Identifier = "briefcase_gold_ad" }, 1);
        dialog.Setup(reward);
        Button watch = dialog.GetComponentInChildren<RequestAdViewButton>().GetComponent<Button>();
        // With no ad available, the watch button starts disabled.
        Assert.False(watch.interactable);
        double gold = InventoryManager.instance.InventoryOfItem("gold");

        List<string> analytics = Analytics();
        // The source string shows up in the analytics event as Source=Drone.
        Wire(dialog.GetComponentInChildren<RequestAdViewButton>(), "source", "Drone");
        dialog.GetComponentInChildren<RequestAdViewButton>().RequestAd();
        TestGame.Seconds(1);
        dialog.OnClick();
        TestGame.Seconds(1);
        Assert.Equal(gold, InventoryManager.instance.InventoryOfItem("gold"));
        Assert.False(watch.interactable);
        // The request finishes as not completed, no gold is paid, and the time scale is back to 1.
        Assert.Contains(analytics, a => a.StartsWith("Video Ad Completed {Source=Drone, Completed=False"));
        Assert.Equal(1, Time.timeScale);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ASignatureMoveNameThatIsEmptyOrSwearsIsRefusedAndARandomOneComesFromTheList()
    {
        TestGame.Boot();
        var go = new GameObject("SignatureMoveName");
        go.AddComponent<InputField>();
        SignatureMoveName name = go.AddComponent<SignatureMoveName>();
        TestGame.Frames(1);
        Player player = PlayerManager.instance.Player;

        // A name that holds a refused word only inside a longer word is accepted.
        name.ChangeName("Shitake Slam");
        Assert.Equal("Shitake Slam", player.SignatureMoveName);
        // The empty name, a whole refused word in any letter case, and a name that is only a
        // refused word are all rejected: the saved name stays the same and the field's text is put
        // back to it.
        foreach (string refused in new[] { "", "Big SHIT Slam", "Bastard" })
        {
            go.GetComponent<InputField>().text = refused;
            name.ChangeName(refused);
            Assert.Equal("Shitake Slam", player.SignatureMoveName);
            Assert.Equal("Shitake Slam", go.GetComponent<Text>().text);
        }

        // A random pick comes from one of the two configured names.
        name.RandomSignatureMove();
        Assert.Contains(player.SignatureMoveName, new[] { "Thunder Slam", "Skyline Drop" });
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TheLegalLinksKeepTheirDefaultsWhenTheirRequestFails()
    {
        TestGame.Boot();
        // With the request failing, the three links keep their built-in values.
        LegalModule.instance.LoadData();
        TestGame.Frames(10);
        Assert.Equal("http://www.publisher.example/mprivacy", LegalModule.instance.PrivacyLink);
        Assert.Equal("http://www.publisher.example/terms", LegalModule.instance.TermsLink);
        Assert.Equal("https://legal.publisher.example/legals/english-us-faq/", LegalModule.instance.FAQLink);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void AJoinedEventsLeaderboardAndScoreSurviveASaveAndLoad()
    {
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        LiveEvent liveEvent = LiveEventsManager.instance.FindActiveEvent();
        // The skill prefix passed on joining is saved together with the event.
        LiveEventsManager.instance.JoinLiveEvent(liveEvent, "rookie", result => { });
        WinStages(1);
        // Entries are recorded as "id=score" in board order, so the compare below checks both the
        // order and the scores.
        var scores = liveEvent.leaderboard.Select(e => e.playerId + "=" + e.score).ToList();
        EngineLoop.Quit();

        TestGame.Boot(folder);
        // After reboot, MostRelevantEvent returns the joined event with its board, rank and prefix
        // as saved.
        LiveEvent loaded = LiveEventsManager.instance.MostRelevantEvent();
        Assert.Equal(liveEvent.eventIdentifier, loaded.eventIdentifier);
        Assert.Equal(scores, loaded.leaderboard.Select(e => e.playerId + "=" + e.score));
        Assert.Equal(liveEvent.playerRank, loaded.playerRank);
        Assert.Equal("rookie", loaded.skillPrefix);
        WinStages(1);
        // One more stage gives 2, so scoring resumes from the saved 1 and does not start over.
        Assert.Equal(2, loaded.playerEntry.score);
    }

    [Fact]
    public void NotificationsAreMovedIntoTheAllowedHours()
    {
        TestGame.Boot();
        NotificationManager notifications = NotificationManager.instance;
        DateTime day = DateTime.Today;
        // Three times are scheduled under the same id, and all three are kept in the order they
        // were scheduled.
        notifications.ScheduleNotification(NotificationManager.NotificationId.Spinner, day.AddHours(3).ToUniversalTime());
        notifications.ScheduleNotification(NotificationManager.NotificationId.Spinner, day.AddHours(12).ToUniversalTime());
        notifications.ScheduleNotification(NotificationManager.NotificationId.Spinner, day.AddHours(22).ToUniversalTime());
        // Local times outside the allowed window move to 8:00. 03:00 goes to 08:00 the same day,
        // 12:00 stays, and 22:00 goes to 08:00 the next day.
        Assert.Equal(new[] { day.AddHours(8), day.AddHours(12), day.AddDays(1).AddHours(8) },
            notifications.Scheduled.Select(n => n.fireTimeUtc.ToLocalTime()));
    }

    // The main scene's dialog manager, its shared window and the game controller's dialogs.
    static DialogManager MainScene()
    {
        // The daily reward is claimed before the scene is built.
        DailyRewardManager.instance.AcceptDailyReward();
        Scene<GameController>();
        GuidePrefabs();
        return Dialogs();
    }

    [Fact]
    public void TheRatingsPromptComesOnlyPastEachStageAndRatingEndsIt()
    {
        TestGame.Boot();
        List<string> analytics = Analytics();
        List<int> stages = ConfigManager.instance.RatingsPromptStages;
        // The configured list is changed in place, so the prompt fires at stages 1 and 2.
        stages.Clear();
        stages.AddRange(new[] { 1, 2 });
        // Winning one stage puts the player past the first prompt stage.
        WinStages(1);
        DialogManager dialogs = MainScene();
        RatingsPromptManager ratings = Scene<RatingsPromptManager>();
        var go = new GameObject("RatingsPrompt");
        go.SetActive(false);
        // The prompt is parented under the shared window, so hiding that window also takes the
        // prompt out of the hierarchy.
        go.transform.SetParent(dialogs.genericDialog.transform);
        RatingsPrompt prompt = go.AddComponent<RatingsPrompt>();
        foreach (string field in new[] { "_noButtonText", "_yesButtonText" })
        {
            Wire(prompt, field, Child<Text>(null, field).GetComponent<Localize>());
        }
        foreach (string field in new[] { "_areYouEnjoying", "_reviewGame", "_leaveFeedback" })
        {
            var state = new GameObject(field);
            state.transform.SetParent(go.transform);
            // Each state of the prompt gets its own child object and the same No and Yes terms.
            Wire(prompt, field, new RatingsPrompt.DialogState { gameObject = state, noButtonTerm = "No", yesButtonTerm = "Yes" });
        }
        // The prompt object is handed to the manager's AsyncDialog, so the manager shows this
        // object and does not load one.
        Field<AsyncDialog>(ratings, "_ratingsDialog").SetInstance(go);
        TestGame.Frames(1);

        // The first knockout past a prompt stage shows the prompt and counts one prompt.
        ratings.OnOpponentKnockedOut(OpponentManager.instance.CurrentOpponent, 0);
        TestGame.Frames(10);
        Assert.True(go.activeInHierarchy);
        Assert.Equal(1, AchievementManager.instance.GetRecord("times_prompted_for_ratings"));
        // After the shared window is hidden, another knockout leaves the prompt out of the active
        // hierarchy.
        dialogs.genericDialog.SetDialogVisible(false);
        TestGame.Frames(10);
        ratings.OnOpponentKnockedOut(OpponentManager.instance.CurrentOpponent, 0);
        TestGame.Frames(10);
        Assert.False(go.activeInHierarchy);

        // Answering No and then Yes is logged as Took Action with Enjoying Game=False and sets the
        // record that turns the prompt off.
        prompt.OnNoClicked();
        prompt.OnYesClicked();
        TestGame.Frames(10);
        Assert.Contains(analytics, a => a.StartsWith("Ratings Prompt Dismissed {Result=Took Action, Enjoying Game=False"));
        Assert.Equal(1, AchievementManager.instance.GetRecord("squelch_ratings_prompt"));
        Assert.Empty(TestGame.Exceptions);
    }

    // The main scene's HUD: the controller (its dialogs blank) with a working popup, guides done.
    static GameController Hud()
    {
        // The daily reward is claimed and the guides finished first, then the shared dialogs are
        // built, and the controller is activated last, once its popup prefab is set.
        DailyRewardManager.instance.AcceptDailyReward();
        GuideManager.instance.GuideFinish();
        Dialogs();
        GameController game = Controller();
        game.genericPopupPrefab = Dialog<GenericPopup>(Asset("GenericPopup"));
        game.gameObject.SetActive(true);
        return game;
    }

    /// <summary>
    /// Reads the text of the last GenericPopup under the dialog canvas, which is taken to be the
    /// newest popup.
    /// </summary>
    static string Popup() => GameController.instance.dialogCanvas.GetComponentsInChildren<GenericPopup>().Last().label.text;

    [Fact]
    public void TheEventCardOpensItsEventOnlyOncePrestigeIsOpenAndItHasStarted()
    {
        TestGame.Boot();
        GameController game = Hud();
        Menu();
        GameObject tabs = Node("Tabs");
        LiveEventDialog eventDialog = Node("LiveEventDialog", null, false).AddComponent<LiveEventDialog>();
        // Each tab button is wired to its scroll list through a WrestlerTabButton panel, and the
        // dialog gets both the list and its tab field.
        foreach (var (tab, field) in new[] { ("prizeButton", "prizeScroll"), ("leaderboardButton", "leaderScroll") })
        {
            ScrollRect list = Holder(field, eventDialog.gameObject, typeof(ScrollRect)).GetComponent<ScrollRect>();
            list.content = (RectTransform)Node("Content", list.gameObject).transform;
            GameObject button = Holder(tab, tabs, typeof(Button), typeof(Image));
            Child<Text>(button, "Label").gameObject.AddComponent<Shadow>();
            Wire(Wire(eventDialog, field, list), tab, Wire(button.AddComponent<WrestlerTabButton>(), "_panel", list.gameObject));
        }
        tabs.transform.SetParent(eventDialog.transform);
        GameObject join = Holder("Join", eventDialog.gameObject, typeof(Button));
        Child<Text>(join, "Label");
        Wire(eventDialog, "joinButton", join.GetComponent<Button>());
        game.liveEventsDialog = Dialog<LiveEventDialog>(eventDialog.gameObject);
        FillEngine(eventDialog.GetComponent<GenericDialog>());
        game.launchCarouselDialog = Dialog<LaunchCarousel>();

        GameObject root = Node("EventsPanel", null, false);
        EventsPanel panel = root.AddComponent<EventsPanel>();
        ScrollRect scroll = Holder("Scroll", root, typeof(ScrollRect)).GetComponent<ScrollRect>();
        scroll.content = (RectTransform)Node("Content", scroll.gameObject).transform;
        Wire(panel, "scrollRect", scroll);
        Wire(Holder("Close", root, typeof(Button), typeof(CloseTabButton)).GetComponent<CloseTabButton>(), "tab", BottomMenu.Tab.Events);
        // The panel clones these prefabs for each event card and each event package.
        Wire(panel, "eventPanelPrefab", FillEngine(Asset("EventPanel").AddComponent<EventPanel>()));
        Wire(panel, "eventPackagePrefab", Fill(Asset("PromoPackagePanel").AddComponent<PromoPackagePanel>()));
        BottomMenu.instance.ActivateTab(BottomMenu.Tab.Events);
        root.SetActive(true);
        TestGame.Frames(5);
        EventPanel card = scroll.content.GetComponentInChildren<EventPanel>();
        // Content children are mapped in order, with null for an event card, the pack identifier
        // for a package, and "-" for anything else, which is then dropped. So the list holds one
        // card followed by event_pack_1.
        Assert.Equal(new[] { null, "event_pack_1" }, scroll.content.GetComponentsInChildren<MonoBehaviour>()
            .Select(c => c is PromoPackagePanel p ? p.pack.Identifier : c is EventPanel ? (string)null : "-").Where(n => n != "-"));
        Assert.Equal("summer_slam-2020", card.liveEvent.eventIdentifier);
        Assert.Equal("Ends in", Field<Text>(card, "timeDescLabel").text);

        // Before prestige is unlocked, pressing the card only shows a popup.
        card.ActionButtonPressed();
        Assert.Equal("Prestige once to take part in events.", Popup());
        // Adding fake_stages up to the prestige unlock stage opens events, so the next press opens
        // the event dialog with this event and closes the bottom tab.
        InventoryManager.instance.ChangeInventory("fake_stages", ConfigManager.instance.PrestigeUnlockStage);
        card.ActionButtonPressed();
        Assert.Same(card.liveEvent, Field<LiveEvent>(eventDialog, "liveEvent"));
        Assert.True(eventDialog.gameObject.activeInHierarchy);
        Assert.Equal(BottomMenu.Tab.None, BottomMenu.instance.ActiveTab());

        // An event that has not started yet shows "Starts in", and pressing it gives a popup with
        // the days and hours left.
        card.SetLiveEvent(LiveEventsManager.instance.GetSortedEvents().Single(e => e.eventIdentifier == "winter_war-2099"));
        Assert.Equal("Starts in", Field<Text>(card, "timeDescLabel").text);
        card.ActionButtonPressed();
        Assert.Matches(@"^This event starts in \d+d \d+h\.$", Popup());
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TheSpinnerIconRestsWhileAWonBoostRunsAndAnOldSpinnerBoostBecomesAJeritronBoost()
    {
        TestGame.Boot();
        Hud();
        SpinnerIcon spinner = Blank<SpinnerIcon>();
        // The sprite and colour lists are matched to the running boost, so a boost made from a 3
        // shows the second sprite, x3, and the second colour, red.
        Wire(spinner, "statusSprites", new List<Sprite> { Resources.Load<Sprite>("x2"), Resources.Load<Sprite>("x3") });
        Wire(spinner, "statusColors", new List<Color> { Color.white, Color.red });
        spinner.gameObject.SetActive(true);
        TestGame.Frames(3);
        Assert.True(spinner.IsSpinning());
        SpinnerManager.instance.CreateWinningBoost(3, 0);
        TestGame.Seconds(10);
        Assert.False(spinner.IsSpinning());
        Assert.Equal("x3", Field<Image>(spinner, "statusImage").sprite.name);
        Assert.Equal(Color.red, Field<Text>(spinner, "bonusText").color);
        // 7300 seconds is past the end of the won boost, so the icon goes back to spinning with
        // its none sprite.
        BoostManager.instance.UpdateFiniteBoosts(7300);
        TestGame.Seconds(2);
        Assert.True(spinner.IsSpinning());
        Assert.Equal("noneSprite", Field<Image>(spinner, "statusImage").sprite.name);

        GameObject icon = Node("JeritronIcon", null, false);
        icon.AddComponent<RectTransform>();
        JeritronIcon tv = FillEngine(icon.AddComponent<JeritronIcon>());
        Wire(tv, "staticSprites", new List<Sprite> { Resources.Load<Sprite>("static") });
        // An old spinner boost lasting 600 seconds, with this identifier, is picked up by the TV
        // icon. After 2 seconds the timer reads 9:58, which is 598 seconds, and the constant
        // equals the TV's current bonus.
        BoostManager.instance.RunBoost(new Boost(4, "bonus_knockout_cash", 600) { Identifier = "spinner-boost-<1>-old" });
        icon.SetActive(true);
        TestGame.Seconds(2);
        Assert.Equal("9:58", Field<Text>(tv, "timerText").text);
        Assert.Equal(GameController.instance.jeritronDialog.GetCurrentBonus(), BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TheDroneShrinksWhenTappedAndLeavesOnceItsTimeIsUp()
    {
        TestGame.Boot();
        GameObject go = Node("Drone", null, false);
        go.AddComponent<Spine.Unity.SkeletonAnimation>();
        Drone drone = go.AddComponent<Drone>();
        Wire(drone, "_acceleration", new Vector2(2, 2));
        Wire(drone, "_spawnPosition", new Vector2(5, 1));
        // The horizontal stage spans x from -4 to 4, and the vertical stage spans x from -4 to -2.
        Wire(drone, "_horizontalStage", new Drone.AnimationStageData { bounds = new Rect(-4, -1, 8, 2), maxVelocity = new Vector2(3, 1), duration = 2 });
        Wire(drone, "_verticalStage", new Drone.AnimationStageData { bounds = new Rect(-4, -1, 2, 2), maxVelocity = new Vector2(1, 2), duration = 2 });
        go.SetActive(true);
        float start = Time.time;
        // A tap shrinks the drone below 0.4 scale within a second while it stays within half a
        // unit of the horizontal bounds.
        drone.OnClick();
        TestGame.Seconds(1);
        Assert.True(go.transform.localScale.x < 0.4f);
        Assert.InRange(go.transform.position.x, -4.5f, 4.5f);
        // One second plus the duration minus two leaves the drone short of its ad duration, so it
        // is still active.
        TestGame.Seconds(ConfigManager.instance.IntermittentAdDuration - 2);
        Assert.True(go.activeSelf);
        // Ten seconds later it has flown out past 5 units on either side, switched off, and
        // recorded its deactivation time after the duration.
        TestGame.Seconds(10);
        Assert.False(go.activeSelf);
        Assert.True(Mathf.Abs(go.transform.position.x) > 5);
        Assert.True(Field<float>(IntermittentAdManager.instance, "_lastAdDeactivateTime") > start + ConfigManager.instance.IntermittentAdDuration);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void APickedTypeIsKeptOnlyOnPlayAndTheWardrobeReportsItsAttireOnClose()
    {
        TestGame.Boot();
        GameController game = Hud();
        List<string> analytics = Analytics();
        ChooseTypeDialog choose = Dialog<ChooseTypeDialog>();
        var types = new List<string> { "brawler", "high_flyer" };
        var buttons = types.Select(t => Holder(t, choose.gameObject, typeof(Button), typeof(PulsatingObject)).GetComponent<Button>()).ToList();
        buttons.ForEach(b => Holder("Lit", b.gameObject, typeof(Image)).GetComponent<Image>().enabled = false);
        // The buttons and type identifiers are matched by index, so button 1 picks high_flyer.
        Wire(Wire(choose, "typeButtons", buttons), "combatantTypes", types);
        Assert.Equal("brawler", PlayerManager.instance.Player.CombatantTypeId);
        choose.gameObject.SetActive(true);
        TestGame.Frames(2);
        // Clicking a type makes only that button pulse, but does not change the player's type.
        buttons[1].onClick.Invoke();
        Assert.Equal(new[] { false, true }, buttons.Select(b => b.GetComponent<PulsatingObject>().Pulsing));
        // Reopening the dialog without pressing Play lights the saved type again, which is still
        // brawler.
        choose.gameObject.SetActive(false);
        choose.gameObject.SetActive(true);
        Assert.Equal(new[] { true, false }, buttons.Select(b => b.transform.GetChild(0).GetComponent<Image>().enabled));
        buttons[1].onClick.Invoke();
        // Only Play keeps the picked type.
        choose.PlayButtonClicked();
        Assert.Equal("high_flyer", PlayerManager.instance.Player.CombatantTypeId);

        EditSuperstarDialog edit = Node("EditSuperstarDialog", null, false).AddComponent<EditSuperstarDialog>();
        edit.preview = Node("Preview", edit.gameObject).AddComponent<PreviewAnimation>();
        Text tokens = Child<Text>(edit.gameObject, "Tokens");
        EventTokenLabel label = tokens.gameObject.AddComponent<EventTokenLabel>();
        edit.gameObject.SetActive(true);
        InventoryManager.instance.ChangeInventory("event_point", 1500);
        // The token label shows 1500 as 1.50K.
        Assert.Equal("1.50K", tokens.text);
        // Pressing the token label hides the preview behind a popup, and closing the popup shows
        // the preview again.
        label.EventTokenPressed();
        Assert.False(edit.preview.gameObject.activeSelf);
        game.dialogCanvas.GetComponentInChildren<GenericPopup>().OkButtonClicked();
        Assert.True(edit.preview.gameObject.activeSelf);
        AttireManager.instance.SetAttire(AttireManager.instance.GetAttireByIdentifier("head_bandana"));
        // Closing the wardrobe logs the current attire, with None for each empty slot.
        edit.gameObject.SetActive(false);
        Assert.Contains(analytics, a => a.StartsWith("Superstar Attire Changed {Skin=None, Head=head_bandana, Body=None, FX=None,"));
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void AnUnlockedAttireIsNewUntilItsBadgeIsClearedAndStaysClearedOverARestart()
    {
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        // One prestige unlocks skin_bronze, and it is marked new.
        AchievementManager.instance.UpdateRecord("num_prestiges", 1);
        Assert.True(BadgeManager.instance.IsNewObject(BadgeManager.NewObjectCategory.Attire, "skin_bronze"));
        SaveManager.instance.Save(true);
        TestGame.Seconds(1);

        // The badge is cleared after the explicit save, so the cleared state reaches the next boot
        // only through the save made on quit.
        BadgeManager.instance.ClearNewObject(BadgeManager.NewObjectCategory.Attire, "skin_bronze");
        EngineLoop.Quit();
        TestGame.Boot(folder);
        Assert.False(BadgeManager.instance.IsNewObject(BadgeManager.NewObjectCategory.Attire, "skin_bronze"));
    }

    [Fact]
    public void AFriendRowSendsAGiftOnlyToAFriendAndItsRemoveButtonDropsTheRequest()
    {
        string folder = TestGame.NewFolder();
        File.WriteAllText(Path.Combine(folder, "playfab-friends.json"),
            "[{\"id\":\"RIVAL1\",\"status\":\"f\",\"tags\":{\"stage\":\"7\"}},{\"id\":\"ASKER\",\"status\":\"t\",\"tags\":{\"stage\":\"3\"}}]");
        TestGame.Boot(folder);
        // One cell is built for each loaded friend, keyed by friend id.
        var cells = FriendManager.instance.allFriends.Values.ToDictionary(f => f.friendId, f =>
        {
            FriendCell cell = Fill(Node("FriendCell").AddComponent<FriendCell>());
            cell.Setup(f);
            return cell;
        });
        // Sending a gift leaves the "t" entry unchanged and moves the "f" entry to "a".
        cells["ASKER"].OnSendGift();
        cells["RIVAL1"].OnSendGift();
        Assert.Equal("t", FriendManager.instance.allFriends["ASKER"].status);
        Assert.Equal("a", FriendManager.instance.allFriends["RIVAL1"].status);

        // Removing ASKER drops that entry, so after a refresh only RIVAL1 remains, with its gift
        // state kept.
        cells["ASKER"].OnRemoveButtonClicked();
        FriendManager.instance.Refresh();
        Assert.Equal(new[] { "RIVAL1" }, FriendManager.instance.allFriends.Keys);
        Assert.Equal("a", FriendManager.instance.allFriends["RIVAL1"].status);
        Assert.Empty(TestGame.Exceptions);
    }
}
