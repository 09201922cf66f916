/*
 * Tests daily check-ins, objectives, achievements, attire and the challengers' speech lines on a
 * booted game with the clock set by Clock. Day1 fixes the starting day, and Rolled collects the
 * loot rolls that NoRevealScreen captures in place of the card reveal. Restart tests boot a
 * folder, quit with EngineLoop.Quit and boot the same folder again to check what the save keeps.
 * CheckIn performs the launch popup's check-in and counts the boosts granted, and TapThrough reads
 * and dismisses the active speech bubble. MainScreen, DailyDialog, Prefab and Scene build minimal
 * scene objects; the class's own Scene<T> and TapThrough() take precedence over the same names
 * imported with using static Scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class ProgressTests
{
    /// <summary>
    /// A fixed noon start day; the tests pass it, or AddDays offsets from it, to Clock.
    /// </summary>
    static readonly DateTime Day1 = new DateTime(2030, 3, 1, 12, 0, 0);
    /// <summary>
    /// Shared between tests; NoRevealScreen clears it before capturing.
    /// </summary>
    static readonly List<Loot> Rolled = new List<Loot>();

    [Fact]
    public void CheckingInOnANewDayGrantsThatDaysRewardOnce()
    {
        Boot();
        MainScreen();
        Clock(Day1);
        DailyRewardDialog dialog = DailyDialog();
        double coins = Coins();

        Assert.True(DailyRewardManager.instance.CanShowDailyRewards() && DailyRewardManager.instance.CanAcceptReward());
        // The first check-in on Day1 grants one reward.
        Assert.Equal(1, CheckIn());
        dialog.gameObject.SetActive(true);
        TestGame.Frames(2);
        // Day one pays five knockout rewards in coins: a knockout worth 20 gives 100.
        double cash = 5 * OpponentManager.instance.RewardForKnockout(null);
        Assert.Equal(coins + cash, Coins());
        // The grid holds seven cells, and only the first day's cell is highlighted.
        DailyRewardCell[] cells = dialog.GetComponentInChildren<DailyRewardGrid>().GetComponentsInChildren<DailyRewardCell>(true);
        Assert.Equal(7, cells.Length);
        Assert.True(Field<Image>(cells[0], "highlightedDayImage").gameObject.activeSelf);
        Assert.False(Field<Image>(cells[1], "highlightedDayImage").gameObject.activeSelf);
        // The label shows the amount followed by " Cash".
        Assert.Equal(cash + " Cash", Field<Text>(dialog.GetComponentInChildren<CollectDailyRewardCell>(), "todaysRewardLabel").text);

        // A second check-in on the same day grants nothing and leaves the coins unchanged.
        Assert.False(DailyRewardManager.instance.CanAcceptReward());
        Assert.Equal(0, CheckIn());
        Assert.Equal(coins + cash, Coins());
        // The collect button closes the dialog.
        Field<Button>(dialog.GetComponentInChildren<CollectDailyRewardCell>(), "collectRewardButton").onClick.Invoke();
        Assert.False(dialog.gameObject.activeSelf);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TheGamesLaunchPopupsGrantEachRewardOfATwoRewardDayOnceTheDialogCloses()
    {
        Boot();
        CombatManager.instance.HireTeammate(TeammateManager.instance.TeammateForIdentifier("enzo_amore"), 0, true);
        MainScreen();
        // Check-ins on the first two days, then the clock moves to the third day and the game is
        // saved, leaving that day's rewards unclaimed.
        Clock(Day1);
        CheckIn();
        Clock(Day1.AddDays(1));
        CheckIn();
        Clock(Day1.AddDays(2));
        SaveManager.instance.Save(true);
        TestGame.Seconds(1);
        DailyRewardDialog dialog = DailyDialog();
        GameController.instance.revealCardDialog = Reveal();

        // The controller's start opens the launch popups (no idle income: the save is just made).
        GameController.instance.enabled = true;
        TestGame.RunUntil(() => dialog.gameObject.activeSelf, 5);
        TestGame.Seconds(1);
        double coins = Coins();
        double gold = Gold();
        Field<Button>(dialog.GetComponentInChildren<CollectDailyRewardCell>(), "collectRewardButton").onClick.Invoke();
        TestGame.Seconds(1);
        // The third day pays both rewards: ten knockout rewards in coins and 5 gold.
        Assert.Equal(coins + 10 * OpponentManager.instance.RewardForKnockout(null), Coins());
        Assert.Equal(gold + 5, Gold());
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void CheckInsRunOnOverMissedDaysUntilTheMaximumAndSurviveARestart()
    {
        string folder = TestGame.NewFolder();
        Boot(folder);
        NoRevealScreen();
        Clock(Day1);
        Assert.Equal(1, CheckIn());
        Clock(Day1.AddDays(1));
        double gold = Gold();
        // On the next day the count still reads 1 before checking in; the check-in then pays 5
        // gold.
        Assert.Equal(1, DailyRewardManager.instance.DaysCheckedIn());
        Assert.Equal(1, CheckIn());
        Assert.Equal(gold + 5, Gold());

        // Two days missed: the run goes on at day 3, which holds two rewards.
        Clock(Day1.AddDays(4));
        Assert.Equal(2, CheckIn());
        // The run's window is 30 days from Day1; checked on Day1 plus 4, 30 - 4 = 26 days remain.
        Assert.Equal(26, DailyRewardManager.instance.DaysUntilReset());
        EngineLoop.Quit();

        Boot(folder);
        NoRevealScreen();
        // After a reboot from the same folder a check-in grants nothing, and the count of 2 is
        // kept.
        Assert.Equal(0, CheckIn());
        Assert.Equal(2, DailyRewardManager.instance.DaysCheckedIn());

        // Past max_days_passed_for_daily_reward (30) from the run's first day, it starts again.
        Clock(Day1.AddDays(30));
        // On Day1 plus 30 the count reads 0, and the check-in pays day one's coin reward again.
        Assert.Equal(0, DailyRewardManager.instance.DaysCheckedIn());
        double coins = Coins();
        Assert.Equal(1, CheckIn());
        Assert.Equal(coins + 5 * OpponentManager.instance.RewardForKnockout(null), Coins());

        // Once every day of the calendar is collected, the next day starts it again.
        for (int day = 31; day < 37; day++)
        {
            Clock(Day1.AddDays(day));
            Assert.NotEqual(0, CheckIn());
        }
        Clock(Day1.AddDays(37));
        Assert.Equal(0, DailyRewardManager.instance.DaysCheckedIn());
    }

    [Fact]
    public void AnObjectiveCountsPlayPaysOnCollectAndTheNextWaitsItsMinutes()
    {
        string folder = TestGame.NewFolder();
        Boot(folder);
        // The objective tab gets its panel and cooldown-panel prefabs through Wire.
        ObjectiveTab tab = Scene<ObjectiveTab>(null, t =>
        {
            Wire(t, "_objectivePanelPrefab", Prefab<ObjectivePanel>());
            Wire(t, "_objectiveOnCooldownPrefab", Prefab<ObjectiveOnCooldownPanel>());
        });
        TestGame.Frames(1);
        Transform root = Field<RectTransform>(tab, "_panelRoot");
        // After one frame the panel root has four children, and the panel at index 1 is the one
        // checked.
        Assert.Equal(4, root.childCount);
        ObjectivePanel panel = root.GetChild(1).GetComponent<ObjectivePanel>();
        Objective cash = ObjectiveManager.instance.activeObjectives[0];
        Assert.IsType<CollectCashObjective>(cash);

        // Loot rolls from collecting go to Rolled instead of a reveal screen.
        NoRevealScreen();
        // The tab is switched off while tapping until the cash objective completes, with 120 as
        // the limit, and switched on again before its collect button is checked.
        tab.gameObject.SetActive(false);
        TapUntil(() => cash.completed, 120);
        tab.gameObject.SetActive(true);
        Assert.True(Field<Button>(panel, "_collectButton").gameObject.activeSelf);
        double gold = Gold();
        panel.OnCollectClicked();
        // Collecting rolls exactly one loot: 10 gold.
        Assert.Equal(new Loot(LootType.HardCurrency, "gold", 10, 0), Rolled.Single());
        // One objective leaves, a cooldown panel appears, and the next objective becomes available
        // in 479 to 480 minutes, which is eight hours.
        Assert.Equal(2, ObjectiveManager.instance.activeObjectives.Count);
        Assert.NotNull(root.GetComponentInChildren<ObjectiveOnCooldownPanel>());
        Assert.InRange((ObjectiveManager.instance.nextAvailableObjectiveTime - DateTime.Now).TotalMinutes, 479, 480);
        // Two seconds later no new objective has arrived.
        TestGame.Seconds(2);
        Assert.Equal(2, ObjectiveManager.instance.activeObjectives.Count);
        EngineLoop.Quit();

        // The roll not yet presented is paid on the next load.
        Boot(folder);
        Assert.Equal(gold + 10, Gold());
        Assert.Equal(2, ObjectiveManager.instance.activeObjectives.Count);
        // Advancing 8 × 60 × 60 = 28800 seconds passes the cooldown, and one frame later a third
        // objective is active.
        ObjectiveManager.instance.TimeWarp(8 * 60 * 60);
        TestGame.Frames(1);
        Assert.Equal(3, ObjectiveManager.instance.activeObjectives.Count);
        // Order story, random, random: the fourth is the second story objective.
        Objective next = ObjectiveManager.instance.activeObjectives[2];
        Assert.IsType<DealDamageObjective>(next);
        Assert.Equal(new Loot(LootType.Perk, "perk_point", 3, 0), next.loot);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void AnAchievementUnlocksAtItsRecordAndPaysOnce()
    {
        string folder = TestGame.NewFolder();
        Boot(folder);
        // The toast is built with its animator's object inactive.
        AchievementToast toast = Scene<AchievementToast>(null, t => Field<Animator>(t, "_toastAnimator").gameObject.SetActive(false));
        double gold = Gold();
        OpponentManager.instance.ChallengeBoss();
        // Beating the first boss reaches stage 2, raises highest_stage to 2, pays 5 gold and sets
        // the toast text.
        TapUntil(() => OpponentManager.instance.Stage == 2, 60);
        Assert.Equal(2, AchievementManager.instance.GetRecord("highest_stage"));
        Assert.Equal(gold + 5, Gold());
        TestGame.Frames(1);
        Assert.Equal("Reach stage 2", Field<Text>(toast, "_toastText").text);

        // The achievement dialog is given its panel prefab and after one frame lists six panels.
        AchievementDialog dialog = Scene<AchievementDialog>(null, d => Wire(d, "_achievementPanelPrefab", Prefab<AchievementPanel>().gameObject));
        TestGame.Frames(1);
        AchievementPanel[] panels = dialog.GetComponentsInChildren<AchievementPanel>();
        Assert.Equal(6, panels.Length);
        Assert.True(Field<GameObject>(panels[0], "attainedMark").activeSelf);
        Assert.False(Field<GameObject>(panels[1], "attainedMark").activeSelf);
        // The first panel is marked attained; the second is not, and its fill stands at 0.2.
        Assert.Equal(0.2f, Field<Image>(panels[1], "progressFill").fillAmount);
        EngineLoop.Quit();

        Boot(folder);
        // After a reboot the gold stays at the paid amount, and raising the record to 3 pays
        // nothing further.
        Assert.Equal(gold + 5, Gold());
        AchievementManager.instance.SetRecord("highest_stage", 3);
        Assert.Equal(gold + 5, Gold());
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void WithNobodySignedInTheAchievementsPlatformButtonShowsTheLockedPopupNamingThePlatform()
    {
        Boot();
        MainScreen();
        GameController.instance.genericPopupPrefab = Dialog<GenericPopup>(Asset("GenericPopup"));
        AchievementDialog dialog = Scene<AchievementDialog>(null, d => Wire(d, "_achievementPanelPrefab", Prefab<AchievementPanel>().gameObject));
        TestGame.Frames(1);
        // With no user signed in, the achievements button opens exactly one generic popup on the
        // dialog canvas.
        Assert.False(Social.localUser.authenticated);

        dialog.AchievementButtonClicked();
        TestGame.Frames(1);
        GenericPopup popup = GameController.instance.dialogCanvas.GetComponentsInChildren<GenericPopup>().Single();
        Assert.Equal("Sign in to Google Play to see your achievements.", popup.label.text);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void AnUnlockedAttireAppliesItsBoostAndALockedOneCannotBeWorn()
    {
        string folder = TestGame.NewFolder();
        Boot(folder);
        // A Head attire collection whose panel prefab's buy button is given a Text.
        AttireCollection heads = Scene<AttireCollection>(null, c =>
        {
            Wire(c, "_attirePrefab", Prefab<AttirePanel>(p => Field<Button>(p, "buyButton").gameObject.AddComponent<Text>()));
            Wire(c, "_category", Attire.Category.Head);
        });
        TestGame.Frames(1);
        // The second panel holds head_mask; its buy button is shown but not interactable.
        AttirePanel mask = heads.GetComponentsInChildren<AttirePanel>()[1];
        Assert.Equal("head_mask", ((Attire)mask.Model()).identifier);
        Button buy = Field<Button>(mask, "buyButton");
        Assert.True(buy.gameObject.activeSelf && !buy.interactable);

        // Clicking the locked mask selects nothing, and no knockout cash bonus applies.
        mask.OnClick();
        Assert.Null(AttireManager.instance.GetSelectedAttire(Attire.Category.Head).identifier);
        Assert.Equal(0, BoostManager.instance.GetConstantValue("bonus_knockout_cash"));

        // With 50 gold granted, switching the panel off and on makes its buy button interactable.
        InventoryManager.instance.ChangeInventory("gold", 50);
        mask.gameObject.SetActive(false);
        mask.gameObject.SetActive(true);
        Assert.True(buy.interactable);
        // Buying spends all 50 gold and hides the buy button; wearing the mask gives
        // bonus_knockout_cash of 0.1.
        mask.BuyButtonClicked();
        Assert.Equal(0, Gold());
        Assert.False(buy.gameObject.activeSelf);
        mask.OnClick();
        Assert.Equal("head_mask", AttireManager.instance.GetSelectedAttire(Attire.Category.Head).identifier);
        Assert.Equal(0.1, BoostManager.instance.GetConstantValue("bonus_knockout_cash"), 6);
        heads.gameObject.SetActive(false);
        EngineLoop.Quit();

        // After a reboot the mask is still worn with its bonus; removing it drops the bonus to 0.
        Boot(folder);
        Assert.Equal("head_mask", AttireManager.instance.GetSelectedAttire(Attire.Category.Head).identifier);
        Assert.Equal(0.1, BoostManager.instance.GetConstantValue("bonus_knockout_cash"), 6);
        AttireManager.instance.RemoveAttire(Attire.Category.Head);
        Assert.Equal(0, BoostManager.instance.GetConstantValue("bonus_knockout_cash"));
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void AChallengerSpeaksWhenItsStagesBossComesOn()
    {
        Boot();
        MainScreen();
        // Reaching its callout stage, the challenger calls the player out.
        GoToStage(2);
        OpponentManager.instance.ChallengeBoss();
        // Beating stage 2's boss reaches stage 3; the bubble is not shown at once, and the line
        // can be read a second later.
        TapUntil(() => OpponentManager.instance.Stage == 3, 60);
        Assert.Null(GuideManager.instance.GetActiveCharacterDialog());
        TestGame.Seconds(1);
        Assert.Equal("You're climbing fast. I'll be waiting at stage 5.", TapThrough());

        // Another stage's boss has nothing to say.
        GoToStage(4);
        OpponentManager.instance.ChallengeBoss();
        TestGame.Frames(2);
        Assert.Null(GuideManager.instance.GetActiveCharacterDialog());

        GoToStage(5);
        OpponentManager.instance.ChallengeBoss();
        // At stage 5 the boss is triple_h; its bubble appears at once and pauses the opponent.
        Assert.Equal("triple_h", OpponentManager.instance.CurrentOpponent.Identifier);
        CharacterDialog dialog = GuideManager.instance.GetActiveCharacterDialog();
        Assert.NotNull(dialog);
        Assert.True(CombatManager.instance.OpponentPaused);
        // The header's Localize term is triple_h's name entry.
        Assert.Equal("Config/Teammates/Name/triple_h", dialog.HeaderText.GetComponent<Localize>().Term);
        // Tapping the line away removes the bubble and lets the opponent fight.
        Assert.Equal("Time to play the game!", TapThrough());
        Assert.Null(GuideManager.instance.GetActiveCharacterDialog());
        Assert.False(CombatManager.instance.OpponentPaused);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void BeatingAChallengerPaysItsShardsThroughTheRevealOnceItsWinLineIsTapped()
    {
        Boot();
        MainScreen();
        RevealCardDialog reveal = GameController.instance.revealCardDialog = Reveal();
        Teammate challenger = TeammateManager.instance.TeammateForIdentifier("triple_h");
        int fragments = challenger.Fragments;
        GoToStage(5);
        OpponentManager.instance.ChallengeBoss();
        // The intro line is tapped away first.
        TapThrough();
        // A Boost of 10000 on the global damage constant, with 600 as its last argument, is run
        // before tapping until the win line appears.
        BoostManager.instance.RunBoost(new Boost(10000, AlliedCombatant.GlobalDamageConstant, 600));
        TapUntil(() => GuideManager.instance.GetActiveCharacterDialog() != null);

        // The shard count is taken before the win line is tapped.
        int shards = OpponentManager.instance.ShardsForKnockout(null, false);
        Assert.Equal("Not bad kid. Not bad at all.", TapThrough());
        Assert.True(reveal.gameObject.activeSelf);
        // The global:: prefix reaches the imported Scene.TapThrough for the reveal, which this
        // class's own TapThrough() would otherwise hide.
        global::Scene.TapThrough(reveal);
        Assert.Equal(fragments + shards, challenger.Fragments);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ObjectivesKeepTheirProgressOverARestartAndCountOn()
    {
        string folder = TestGame.NewFolder();
        Boot(folder);
        // Taps until the first objective has progress, with 30 as the limit, then records each
        // objective's description.
        TapUntil(() => ObjectiveManager.instance.activeObjectives[0].GetCurrentAmount() > 0, 30);
        string[] before = ObjectiveManager.instance.activeObjectives.Select(Describe).ToArray();
        EngineLoop.Quit();

        Boot(folder);
        // After a reboot the descriptions match, and tapping still adds progress to the cash
        // objective.
        Assert.Equal(before, ObjectiveManager.instance.activeObjectives.Select(Describe).ToArray());
        Objective cash = ObjectiveManager.instance.activeObjectives[0];
        double done = cash.GetCurrentAmount();
        TapUntil(() => cash.GetCurrentAmount() > done, 30);
    }

    [Fact]
    public void ARecordObjectiveCompletesWhenItsRecordMoves()
    {
        Boot();
        ISaveState state = SaveManager.instance.SaveState;
        // The save holds one record objective on passive_skills_unlocked, from 0 to 1, paying 2
        // perk points.
        state.SetValue("objectives", new List<object>
        {
            new Dictionary<string, object>
            {
                { "template_type", "record" }, { "template_specifier", "passive_skills_unlocked" },
                { "loot_type", "Perk" }, { "loot_id", "perk_point" }, { "loot_amount", 2 }, { "start", 0d }, { "target", 1d },
            },
        });
        ObjectiveManager.instance.LoadFromSaveState(state);
        Objective skill = ObjectiveManager.instance.activeObjectives.Single();
        Assert.False(skill.completed);

        // The coins for the next skill's cost are granted, and its unlock moves the record,
        // completing the objective with progress 1.
        PassiveSkill next = PassiveSkillManager.instance.NextPassiveSkillForPlayer();
        InventoryManager.instance.ChangeCoins(next.Cost);
        PassiveSkillManager.instance.UnlockPassiveSkill(next);
        Assert.True(skill.completed);
        Assert.Equal(1f, skill.Progress());
    }

    [Fact]
    public void APerkObjectiveMetWhenLoadedCompletesOnceAndNotAgainOnTheNextLevel()
    {
        Boot();
        int levels = PerkManager.instance.GetTotalPerkLevels();
        var completions = new List<Objective>();
        ObjectiveManager.instance.OnObjectiveCompleted += completions.Add;
        ISaveState state = SaveManager.instance.SaveState;
        // Start and target both equal the current perk levels, so the objective loads already
        // completed.
        state.SetValue("objectives", new List<object>
        {
            new Dictionary<string, object>
            {
                { "template_type", "perks_upgraded" }, { "template_specifier", "" },
                { "loot_type", "HardCurrency" }, { "loot_id", "gold" }, { "loot_amount", 15 }, { "start", levels }, { "target", levels },
            },
        });
        ObjectiveManager.instance.LoadFromSaveState(state);
        Objective perks = ObjectiveManager.instance.activeObjectives.Single();
        Assert.True(perks.completed);

        Perk perk = PerkManager.instance.PerkForIdentifier("player_power");
        // Perk points covering one upgrade are granted; the completed objective appears in
        // completions exactly once, even after a further level.
        InventoryManager.instance.ChangeInventory(PerkManager.PerkPointCurrency, perk.LevelUpgradeCost());
        PerkManager.instance.LevelUpPerk(perk);
        Assert.Equal(levels + 1, PerkManager.instance.GetTotalPerkLevels());
        Assert.Single(completions, o => o == perks);

        // A save and reload builds a new objective that is still completed, and no completion is
        // raised for it.
        ObjectiveManager.instance.SaveToSaveState(state);
        ObjectiveManager.instance.LoadFromSaveState(state);
        Objective restored = ObjectiveManager.instance.activeObjectives.Single();
        Assert.True(restored.completed);
        Assert.DoesNotContain(restored, completions);
    }

    [Fact]
    public void LosingToAChallengerIsToldOnceAndItsIntroIsNotRepeated()
    {
        Boot();
        MainScreen();
        GoToStage(5);
        OpponentManager.instance.ChallengeBoss();
        // After the intro line the player taps out, and the loss line is shown.
        TapThrough();
        OpponentManager.instance.PlayerTappedOut();
        Assert.Equal("Come back when you're ready.", TapThrough());

        // A rematch shows no intro, and a second loss shows no line.
        OpponentManager.instance.ChallengeBoss();
        Assert.True(OpponentManager.instance.CurrentOpponent.IsBoss);
        Assert.Null(GuideManager.instance.GetActiveCharacterDialog());
        OpponentManager.instance.PlayerTappedOut();
        Assert.Null(GuideManager.instance.GetActiveCharacterDialog());
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// One line per objective: type, current/target, then loot type, name and quantity, as "type
    /// 40/100 HardCurrency gold 10".
    /// </summary>
    static string Describe(Objective o) => o.template.type + " " + o.GetCurrentAmount() + "/" + o.GetAmount() + " " + o.loot.type + " " + o.loot.name + " " + o.loot.quantity;

    // Waits for the speech bubble to finish its text, taps the blocker under it and tells the text.
    static string TapThrough()
    {
        TestGame.Seconds(1);
        string text = GuideManager.instance.GetActiveCharacterDialog().MessageText.text;
        // The click is sent through the event system to the blocker's pointer-click handlers.
        ExecuteEvents.Execute(GuideManager.instance.Blocker.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        TestGame.Frames(1);
        return text;
    }

    // The card reveal screen is not in these scenes: the test takes the rolls it would present,
    // which stay pending until it does (or the next load grants them).
    static void NoRevealScreen()
    {
        Rolled.Clear();
        // Assigning OnLootRolled replaces any handler already set, so only this capture runs.
        LootTableManager.instance.OnLootRolled = (loot, table) => Rolled.AddRange(loot);
    }

    // What the game's launch popups do (GameController): check in and run the day's rewards; tells
    // how many there were.
    static int CheckIn()
    {
        int granted = 0;
        // Each boost handed out is counted and run.
        Action<Boost, bool> grant = (boost, result) =>
        {
            granted++;
            BoostManager.instance.RunBoost(boost);
        };
        // The handler is attached only for the check-in and one frame, then removed so later
        // check-ins are not counted twice.
        DailyRewardManager.instance.OnAcceptBoost += grant;
        DailyRewardManager.instance.AcceptDailyReward();
        TestGame.Frames(1);
        DailyRewardManager.instance.OnAcceptBoost -= grant;
        return granted;
    }

    // A save's stage, as the ladder loads it.
    static DailyRewardDialog DailyDialog()
    {
        // Builds the grid with its cell prefab, the collect cell and the countdown label under the
        // controller's daily dialog; MainScreen must have run first to create that dialog.
        DailyRewardDialog dialog = GameController.instance.dailyRewardDialog;
        DailyRewardCell cell = Prefab<DailyRewardCell>();
        Scene<DailyRewardGrid>(dialog.transform, g => g.dailyRewardCell = cell);
        Scene<CollectDailyRewardCell>(dialog.transform);
        Scene<DailyRewardCountdownLabel>(dialog.transform, l => l.gameObject.AddComponent<Text>());
        return dialog;
    }

    // The main screen as far as these jobs reach it: the controller's canvases and closed dialogs,
    // the dialog manager, and the guides' tap blocker and speech bubbles. The controller's own
    // start (guides, launch popups) is not part of these jobs, so it is left off.
    static void MainScreen()
    {
        Dialogs();
        Scene<EncounterManager>(null);
        // The tap blocker and the left speech bubble are created inactive, each with a
        // CanvasGroup; the bubble's header also gets a Localize.
        GuideManager.instance.Blocker = Scene<TapBlocker>(null, b => b.gameObject.AddComponent<CanvasGroup>(), false);
        GuideManager.instance.LeftCharacterDialog = Scene<CharacterDialog>(null, d =>
        {
            d.gameObject.AddComponent<CanvasGroup>();
            d.HeaderText.gameObject.AddComponent<Localize>();
        }, false);
        GameController c = Controller();
        // The controller is disabled before it is activated, so its start runs only when a test
        // enables it.
        c.enabled = false;
        // The daily, idle-currency and post-prestige dialogs are created inactive under the dialog
        // canvas.
        c.dailyRewardDialog = Scene<DailyRewardDialog>(c.dialogCanvas.transform, null, false);
        c.idleCurrencyDialog = Scene<IdleCurrencyDialog>(c.dialogCanvas.transform, null, false);
        c.postPrestigeDialog = Scene<PostPrestigeDialog>(c.dialogCanvas.transform, null, false);
        c.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds T to the asset named after the type, fills its engine references, then applies the
    /// optional wiring.
    /// </summary>
    static T Prefab<T>(Action<T> wire = null) where T : Component
    {
        T prefab = FillEngine(Asset(typeof(T).Name).AddComponent<T>());
        wire?.Invoke(prefab);
        return prefab;
    }

    // A scene object as its prefab holds it: T on its own object, its unset engine and
    // localization references filled with blank ones, then set active.
    static T Scene<T>(Transform parent, Action<T> wire = null, bool active = true) where T : Component
    {
        T c = Blank<T>(parent);
        // Wiring runs before activation, so the fields are set before the component's Awake.
        wire?.Invoke(c);
        c.gameObject.SetActive(active);
        return c;
    }
}
