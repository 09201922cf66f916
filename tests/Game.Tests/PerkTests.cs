/*
 * Tests perks, perk points, prestige and idle income against the running game, building by hand
 * the scene pieces each path needs. Window, MainScene and PrestigeTabButton build those pieces.
 * Playing boots the game, hires a teammate and waits out the controller's opening routine.
 * ComeBack suspends and resumes the controller around a clock jump and returns the income bounds.
 * PrestigeFrom sets the completed stages and runs the reset before presenting the summary. The
 * tests combine these helpers with the Wire, Child, Field, Blank and Clock helpers imported from
 * Scene.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class PerkTests
{
    // A dialog window as the scene holds it: GenericDialog with its body, title, close button.
    static GenericDialog Window(GameObject go)
    {
        GenericDialog window = go.AddComponent<GenericDialog>();
        var body = new GameObject("Dialog");
        // Parented with worldPositionStays set to false, so the body keeps local coordinates under
        // the window.
        body.transform.SetParent(go.transform, false);
        body.AddComponent<CanvasGroup>();
        Wire(window, "dialog", body);
        Wire(window, "title", Child<Text>(go, "Title").GetComponent<Localize>());
        Wire(window, "_closeButton", new GameObject("Close").AddComponent<Button>());
        Wire(window, "header", new GameObject("Header"));
        return window;
    }

    // What the main scene holds for these jobs: the dialog manager and the game controller with
    // the dialogs they open, for a player past the tutorial who has had today's daily reward.
    static GameController MainScene()
    {
        GuideManager.instance.GuideFinish();
        DailyRewardManager.instance.AcceptDailyReward();
        Dialogs();

        IdleCurrencyDialog idle = Blank<IdleCurrencyDialog>();
        Window(idle.gameObject);
        Text amount = Child<Text>(new GameObject("Reward").AddComponent<IconLabel>().gameObject, "Amount");
        amount.transform.parent.SetParent(idle.transform, false);
        Wire(idle, "amountText", amount);
        Wire(idle, "_doubleButton", Blank<RequestAdViewButton>(idle.transform));
        idle.GetComponentInChildren<RequestAdViewButton>(true).gameObject.AddComponent<Button>();
        idle.GetComponentInChildren<RequestAdViewButton>(true).gameObject.SetActive(true);
        Wire(idle, "maxIncomeReachedObject", Child<Text>(idle.gameObject, "Max").gameObject);
        // The collect button is the one the dialog already holds, and it is given a Label child.
        Child<Text>(Field<Button>(idle, "collectButton").gameObject, "Label");

        GameController game = Controller();
        game.screenBlocker.gameObject.SetActive(false);
        game.idleCurrencyDialog = idle;
        game.dailyRewardDialog = Blank<DailyRewardDialog>();
        game.postPrestigeDialog = Blank<PostPrestigeDialog>();
        game.revealCardDialog = Reveal();
        // The controller's own transform serves as the icon layer canvas.
        game.iconLayerCanvas = game.transform;
        Blank<CashContainer>(game.hudCanvas.transform).gameObject.SetActive(true);
        game.perkPointDisplay = Blank<CurrencyToast>(game.hudCanvas.transform);
        game.perkPointDisplay.currency = PerkManager.PerkPointCurrency;
        Child<Text>(game.perkPointDisplay.gameObject, "Amount");
        game.perkPointDisplay.gameObject.SetActive(true);
        // The controller is activated only after every dialog field is set, and two frames then
        // run so that its startup sees them.
        game.gameObject.SetActive(true);
        TestGame.Frames(2);
        return game;
    }

    static void NoExceptions()
    {
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// Perk points are held as an inventory item under the perk point currency key.
    /// </summary>
    static double Points()
    {
        return InventoryManager.instance.InventoryOfItem(PerkManager.PerkPointCurrency);
    }

    /// <summary>
    /// Levels the perk at the cost boundary. One point short, the call leaves the level at 1 and
    /// changes neither the points nor the damage constant. One more point buys level 2, spends
    /// every point, raises player damage by 0.1 and fires the leveled-up event once.
    /// </summary>
    [Fact]
    public void LevelingAPerkSpendsItsPointsAndRaisesItsBoost()
    {
        TestGame.Boot();
        Perk perk = PerkManager.instance.PerkForIdentifier("player_power");
        double damage = BoostManager.instance.GetConstantValue("player_damage");
        int raised = 0;
        PerkManager.instance.OnPerkLeveledUp += p => raised++;

        InventoryManager.instance.ChangeInventory(PerkManager.PerkPointCurrency, perk.LevelUpgradeCost() - 1);
        PerkManager.instance.LevelUpPerk(perk);
        Assert.Equal(1, perk.Level);
        Assert.Equal(perk.LevelUpgradeCost() - 1, Points());
        Assert.Equal(damage, BoostManager.instance.GetConstantValue("player_damage"));

        InventoryManager.instance.ChangeInventory(PerkManager.PerkPointCurrency, 1);
        PerkManager.instance.LevelUpPerk(perk);
        Assert.Equal(2, perk.Level);
        Assert.Equal(0, Points());
        // Compared to 9 decimal places because the sum of doubles can carry rounding.
        Assert.Equal(damage + 0.1, BoostManager.instance.GetConstantValue("player_damage"), 9);
        Assert.Equal(1, raised);
    }

    /// <summary>
    /// Boots the same folder twice with a quit in between, so the second boot loads what the first
    /// one saved: the perk is still at level 2 and its damage boost has the same value.
    /// </summary>
    [Fact]
    public void PerkLevelsSurviveARestart()
    {
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        Perk perk = PerkManager.instance.PerkForIdentifier("player_power");
        InventoryManager.instance.ChangeInventory(PerkManager.PerkPointCurrency, perk.LevelUpgradeCost());
        PerkManager.instance.LevelUpPerk(perk);
        double damage = BoostManager.instance.GetConstantValue("player_damage");
        EngineLoop.Quit();

        TestGame.Boot(folder);
        Assert.Equal(2, PerkManager.instance.PerkForIdentifier("player_power").Level);
        Assert.Equal(damage, BoostManager.instance.GetConstantValue("player_damage"), 9);
    }

    /// <summary>
    /// Moving the clock two days ahead fills the cached perk points to the configured cap, and the
    /// widget shows cap/cap. Four days ahead the cache still holds the cap. Collecting moves all
    /// cached points into the inventory and empties the cache.
    /// </summary>
    [Fact]
    public void PerkPointsSpawnUpToTheCapAndTheWidgetCollectsThem()
    {
        TestGame.Boot();
        MainScene();
        FreePerkPointsWidget widget = Blank<FreePerkPointsWidget>();
        widget.gameObject.SetActive(true);
        TestGame.Seconds(2);
        int cap = ConfigManager.instance.PerkPointCachedMax;

        // Each clock jump is followed by two seconds of play so the game can act on the new time.
        Clock(DateTime.Now.AddDays(2));
        TestGame.Seconds(2);
        Assert.Equal(cap, PerkManager.instance.GetCachedPerkPoints());
        Assert.Equal(cap + "/" + cap, Field<Text>(widget, "walletText").text);
        // A further jump checks the cache stays at the cap, e.g. 5 stays 5 for a cap of 5.
        Clock(DateTime.Now.AddDays(4));
        TestGame.Seconds(2);
        Assert.Equal(cap, PerkManager.instance.GetCachedPerkPoints());

        widget.CollectButtonClicked();
        TestGame.Seconds(3);
        Assert.Equal(cap, Points());
        Assert.Equal(0, PerkManager.instance.GetCachedPerkPoints());
        NoExceptions();
    }

    /// <summary>
    /// At grade 1 only the first teammate perk is unlocked. Two upgrades, each given just the
    /// fragments the next grade needs, reach grade 3 and unlock the second perk but not the third.
    /// The unlocked event fires exactly once, for the second perk.
    /// </summary>
    [Fact]
    public void TeammatePerkSlotsUnlockWithTheTeammatesGrade()
    {
        TestGame.Boot();
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        CombatManager.instance.HireTeammate(enzo, 0, true);
        List<Perk> perks = PerkManager.instance.GetPerksByCategory(Perk.PerkCategory.Teammate, "enzo_amore");
        var unlocked = new List<Perk>();
        PerkManager.instance.OnPerkUnlocked += unlocked.Add;
        Assert.Equal(1, enzo.Grade);
        Assert.True(perks[0].IsUnlocked());
        Assert.False(perks[1].IsUnlocked());

        for (int grade = 2; grade <= 3; grade++)
        {
            // Fragments are added before each upgrade call, so each call has what the next grade
            // needs.
            enzo.AddFragments(enzo.FragmentsForNextGrade());
            TeammateManager.instance.UpgradeTeammate(enzo);
        }
        Assert.Equal(3, enzo.Grade);
        Assert.True(perks[1].IsUnlocked());
        Assert.False(perks[2].IsUnlocked());
        Assert.Equal(new[] { perks[1] }, unlocked);
    }

    // The prestige tab's button with its label, in its panel, left inactive.
    static GameObject PrestigeTabButton()
    {
        var holder = new GameObject("PrestigeButton");
        holder.SetActive(false);
        holder.transform.SetParent(new GameObject("PrestigePanel").transform, false);
        holder.AddComponent<Button>();
        Child<Text>(holder, "Label");
        holder.AddComponent<PrestigeButton>();
        return holder;
    }

    /// <summary>
    /// The stage count comes from the fake_stages inventory item. One stage below the unlock, the
    /// tab button cannot be pressed, its label uses the Locked term, and the panel shows progress
    /// such as 9/10 for an unlock stage of 10. One more stage makes the button interactable with
    /// the Button term, and the progress panel turns itself off.
    /// </summary>
    [Fact]
    public void PrestigeStaysLockedBelowItsUnlockStage()
    {
        TestGame.Boot();
        GameObject holder = PrestigeTabButton();
        Button button = holder.GetComponent<Button>();
        Localize label = holder.GetComponentInChildren<Localize>(true);
        PrestigeProgressPanel progress = Blank<PrestigeProgressPanel>();
        int unlock = (int)ConfigManager.instance.PrestigeUnlockStage;

        InventoryManager.instance.ChangeInventory("fake_stages", unlock - 1);
        holder.SetActive(true);
        progress.gameObject.SetActive(true);
        TestGame.Frames(1);
        Assert.False(button.interactable);
        Assert.Equal("Panels/Wrestler/Tabs/Prestige/Locked", label.Term);
        Assert.Equal((unlock - 1) + "/" + unlock, Field<Text>(progress, "stageProgressText").text);

        InventoryManager.instance.ChangeInventory("fake_stages", 1);
        // The objects are switched off and on so their enable code runs again with the new stage
        // count.
        holder.SetActive(false);
        holder.SetActive(true);
        progress.gameObject.SetActive(false);
        progress.gameObject.SetActive(true);
        Assert.True(button.interactable);
        Assert.Equal("Panels/Wrestler/Tabs/Prestige/Button", label.Term);
        Assert.False(progress.gameObject.activeSelf);
        NoExceptions();
    }

    /// <summary>
    /// Pressing the tab button loads the prestige dialog through its resource path into the generic
    /// dialog. The title numbers the first prestige, and the new bonus shows the prestige currency
    /// for 120 stages as a whole percentage. The dialog's button performs the prestige, after which
    /// the choose-type dialog shows and the run restarts at stage 1 with one prestige.
    /// </summary>
    [Fact]
    public void ThePrestigeTabsButtonOpensTheNumberedPrestigeDialogAndItsButtonPrestiges()
    {
        TestGame.Boot();
        GameController game = MainScene();
        Menu();
        game.prestigeDialog = Wire(new AsyncDialog(), "_resourcePath", "Prefabs/Dialogs/Prestige");
        game.chooseTypeDialog = Wire(new AsyncDialog(), "_resourcePath", "Prefabs/Dialogs/ChooseType");
        PrestigeDialog prefab = Fill(GivePrefab<PrestigeDialog>("Prefabs/Dialogs/Prestige"));
        GameObject prestigeButton = Field<StandardButton>(prefab, "prestigeButton").gameObject;
        prestigeButton.AddComponent<Button>();
        prestigeButton.AddComponent<Localize>();
        prestigeButton.AddComponent<Text>();
        GameObject holder = PrestigeTabButton();
        int stages = 120;
        InventoryManager.instance.ChangeInventory("fake_stages", stages);
        holder.SetActive(true);
        TestGame.Frames(1);

        holder.GetComponent<Button>().onClick.Invoke();
        TestGame.Frames(2);
        GenericDialog window = DialogManager.instance.genericDialog;
        Assert.Equal("PRESTIGE #1", Field<Localize>(window, "title").GetComponent<Text>().text);
        PrestigeDialog dialog = window.content.GetComponent<PrestigeDialog>();
        Assert.StartsWith("Prestige to start over from stage 1.", Field<Text>(dialog, "descriptionText").text);
        double bonus = PlayerManager.instance.PrestigeCurrencyForStages(stages);
        // P0 formats as a percentage with no decimal places, so 1.5 shows as 150 percent.
        Assert.Equal(bonus.ToString("P0", InventoryManager.instance.GetCultureInfo(false)), Field<Text>(dialog, "newBonusText").text);
        Assert.Equal("Prestige", Field<StandardButton>(dialog, "prestigeButton").GetComponent<Text>().text);

        Field<StandardButton>(dialog, "prestigeButton").GetComponent<Button>().onClick.Invoke();
        // The assertions below run only once the choose-type dialog is showing.
        TestGame.RunUntil(() => game.chooseTypeDialog.isShowing);
        Assert.Equal(1, PlayerManager.instance.NumPrestiges());
        Assert.Equal(0, PlayerManager.instance.GetStagesCompleted());
        Assert.Equal(1, OpponentManager.instance.Stage);
        NoExceptions();
    }

    /// <summary>
    /// Pressing the star bonus info button in the team tab's card section opens a generic popup
    /// headed STAR BONUS and hides the hire button that was showing.
    /// </summary>
    [Fact]
    public void StarBonusInfoOpensItsPopupAndDropsTheHireChoice()
    {
        TestGame.Boot();
        GameController game = MainScene();
        game.genericPopupPrefab = Dialog<GenericPopup>(Asset("GenericPopup"));
        TeammatesTab tab = TeamTests.Tab(1, out _, out CardCollectionContainer cards);
        Button hire = Field<Button>(tab, "hireButton");
        hire.gameObject.SetActive(true);
        GameObject bonus = Field<GameObject>(cards.GetComponentInParent<CardCollectionSection>(), "starBonusTextContainer");
        Assert.True(bonus.activeSelf);
        bonus.GetComponentInChildren<Button>().onClick.Invoke();
        TestGame.Seconds(0.5);
        GenericPopup popup = game.dialogCanvas.GetComponentInChildren<GenericPopup>();
        Assert.Equal("STAR BONUS", popup.headerLabel.text);
        Assert.False(hire.gameObject.activeSelf);
        NoExceptions();
    }

    // A player with a teammate in the main scene, the opening popups done.
    static GameController Playing()
    {
        TestGame.Boot();
        CombatManager.instance.HireTeammate(TeammateManager.instance.TeammateForIdentifier("enzo_amore"), 0, true);
        GameController game = MainScene();
        // Waits until the controller clears its entering routine field, which marks the end of its
        // opening sequence.
        TestGame.RunUntil(() => Field<Coroutine>(game, "enteringGameRoutine") == null);
        return game;
    }

    // The player leaves the game for the given time and comes back to it, as the engine tells the
    // game when the app is suspended and resumed. Gives the coins held before and the income the
    // configured share of that time (up to the max time, give or take a minute) makes.
    static (IdleCurrencyDialog idle, double coins, double low, double high) ComeBack(GameController game, double seconds)
    {
        // OnApplicationPause is non-public, so it is found by reflection and called with true and
        // then false to stand for suspend and resume.
        MethodInfo pause = typeof(GameController).GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.NonPublic);
        pause.Invoke(game, new object[] { true });
        Clock(DateTime.Now.AddSeconds(seconds));
        double max = ConfigManager.instance.IdleIncomeMaxTime;
        // Read while paused, after the clock jump, so the coins exclude the payout. The low bound
        // pays for min(seconds, max) and the high bound allows 60 s more; two hours away with a
        // four-hour max gives bounds for 7200 s and 7260 s.
        var away = (game.idleCurrencyDialog, Coins(), Income(Math.Min(seconds, max)), Income(Math.Min(seconds + 60, max)));
        pause.Invoke(game, new object[] { false });
        return away;
    }

    /// <summary>
    /// Coins from warping the given seconds, times the configured idle percent, times one plus the
    /// offline income boost; 1000 coins at 0.5 with a 0.2 boost gives 600.
    /// </summary>
    static double Income(double seconds)
    {
        return OpponentManager.instance.TimeWarp(seconds, false, false) * ConfigManager.instance.IdleIncomePercent
            * (1 + BoostManager.instance.GetConstantValue("offline_income"));
    }

    /// <summary>
    /// Two hours away opens the idle dialog with an amount inside ComeBack's bounds, shown as "+ "
    /// followed by the formatted value. Collecting adds exactly that amount and closes the dialog.
    /// Once the floating cash has landed, the HUD label reads the formatted coin total.
    /// </summary>
    [Fact]
    public void ComingBackAfterTimeAwayOffersIdleIncomeToCollect()
    {
        var (idle, coins, low, high) = ComeBack(Playing(), 2 * 3600);
        TestGame.Seconds(4);
        Assert.True(idle.gameObject.activeSelf);
        double amount = Field<double>(idle, "amount");
        Assert.InRange(amount, low, high);
        Assert.Equal("+ " + InventoryManager.instance.FormatValueString(amount), Field<Text>(idle, "amountText").text);

        Text cash = Child<Text>(GameController.instance.hudCanvas.GetComponentInChildren<CashContainer>().gameObject, "Cash");
        // The HUD label gets its Cash component before collecting, so it is in place to count up.
        cash.gameObject.AddComponent<Cash>();
        idle.CollectClicked();
        TestGame.Seconds(0.25);
        Assert.Equal(coins + amount, Coins());
        Assert.False(idle.gameObject.activeSelf);
        // The floating cash lands and the label counts up to the coins held.
        TestGame.Seconds(2);
        Assert.Equal(InventoryManager.instance.FormatValueString(Coins()), cash.text);
        NoExceptions();
    }

    [Fact]
    public void IdleIncomeStopsAtTheMaxTimeAndASpellBelowTheMinTimeIsPaidWithoutTheDialog()
    {
        GameController game = Playing();
        var over = ComeBack(game, ConfigManager.instance.IdleIncomeMaxTime + 3 * 3600);
        Assert.True(over.idle.gameObject.activeSelf);
        // Past the max time, both bounds are capped at the max, so an amount equal to low shows
        // that income stops there; eleven hours away with an eight-hour max pays for eight hours.
        Assert.Equal(over.low, Field<double>(over.idle, "amount"));

        // Playing boots the game again, so the short spell starts from a newly booted game.
        game = Playing();
        var under = ComeBack(game, ConfigManager.instance.IdleIncomeMinTime / 2);
        Assert.False(under.idle.gameObject.activeSelf);
        Assert.True(under.low > 0);
        Assert.InRange(Coins() - under.coins, under.low, under.high);
    }

    // What the prestige routine does once the screen is white: the reset, then the summary.
    static PostPrestigeDialog PrestigeFrom(GameController game, int stages, out List<Loot[]> rolls)
    {
        PostPrestigeDialog summary = game.postPrestigeDialog;
        // An empty epic list and a type label are wired so the summary has what it reads when
        // presented.
        Wire(summary, "epicElements", new List<EpicElement>());
        GameObject type = Child<Text>(summary.gameObject, "Type").gameObject;
        Wire(summary, "playerTypeLabel", type.AddComponent<CombatantTypeLabel>());
        PrestigeGuide.instance.GuideFinish();
        // Out parameters cannot be captured in a lambda, so a local refers to the same list.
        var rolled = rolls = new List<Loot[]>();
        // Every loot roll during the reset must come from the prestige pack table, and each one is
        // recorded for the caller.
        LootTableManager.instance.OnLootRolled += (loot, table) =>
        {
            Assert.Equal("prestige_pack", table);
            rolled.Add(loot);
        };
        // Adds the difference to the target, so the completed stages become exactly the given
        // number whatever they were before.
        InventoryManager.instance.ChangeInventory("fake_stages", stages - PlayerManager.instance.GetStagesCompleted());
        // Cached on the summary before the reset brings the completed stages back to zero.
        summary.cachedStagesCompleted = PlayerManager.instance.GetStagesCompleted();
        game.PrestigeActions();
        summary.gameObject.SetActive(true);
        summary.PresentAnimation();
        return summary;
    }

    /// <summary>
    /// Reads a parameter from the private _params dictionary of the label's
    /// LocalizationParamsManager; a missing name throws KeyNotFoundException.
    /// </summary>
    static string Param(Text label, string name)
    {
        var values = Field<Dictionary<string, string>>(label.GetComponent<LocalizationParamsManager>(), "_params");
        return values[name];
    }

    [Fact]
    public void PrestigeResetsTheRunAndGrantsCurrencyPerkPointsAndPacksFromTheConfig()
    {
        TestGame.Boot();
        CombatManager.instance.HireTeammate(TeammateManager.instance.TeammateForIdentifier("enzo_amore"), 0, true);
        // Enough coins for one player level plus 500 more, so the run has both a raised level and
        // leftover coins for the reset to clear.
        InventoryManager.instance.ChangeCoins(PlayerManager.instance.Player.LevelUpgradeCost() + 500);
        PlayerManager.instance.LevelUpPlayer();
        ConfigManager c = ConfigManager.instance;
        int s = 120;
        // With a multiplier of 1, a divider of 100 and no base tokens, 120 × 119 = 14280 gives
        // 142.8, which floors to 142, so the base bonus is 1.42.
        double baseBonus = Math.Floor(c.PrestigeStageMultiplier * (s * (s - 1) / c.PrestigeStageDivider) + c.PrestigeBaseTokens) / 100;
        // The star share is truncated to hundredths before it is added to the base bonus.
        double gain = baseBonus + Math.Floor(baseBonus * TeammateManager.instance.GetTotalStars() * c.PrestigeStarMultiplier * 100) / 100;
        // Perk points are the floored power of the stages above the minimum over the divider; a
        // minimum of 100, a divider of 10 and an exponent of 1 give 2.
        double points = Math.Floor(Math.Pow((s - c.PerkPrestigeStageMin) / c.PerkPrestigeStageDivider, c.PerkPrestigeStageExp));

        PostPrestigeDialog summary = PrestigeFrom(MainScene(), s, out List<Loot[]> rolls);
        Assert.Equal(1, OpponentManager.instance.Stage);
        Assert.Equal(1, PlayerManager.instance.Player.Level);
        Assert.Equal(0, Coins());
        Assert.Equal(0, PlayerManager.instance.GetStagesCompleted());
        Assert.Equal(1, PlayerManager.instance.NumPrestiges());
        Assert.Equal(gain, InventoryManager.instance.InventoryOfItem("prestige"), 9);
        Assert.Equal(points, Points());
        // The same gain is also running as a global damage boost.
        Assert.Equal(gain, BoostManager.instance.GetRunningBoost("prestige", "prestige", "global_damage").Amount, 9);
        Assert.Single(rolls);
        // One pack roll, with one loot for each whole pack the gain buys; the cast truncates, so a
        // gain of 3.7 at a cost of 1 gives 3.
        Assert.Equal((int)(gain / c.PrestigePackCost), rolls[0].Length);
        Assert.Equal(points.ToString(), Param(Field<Text>(summary, "perkPointLabel"), "AMOUNT"));
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// With one prestige already on record, the next prestige shows the perk unlock label and no
    /// cap label. The prestige after that shows the new perk level cap in green as the label's
    /// AMOUNT parameter and hides the unlock label.
    /// </summary>
    [Fact]
    public void PostPrestigeShowsTheNewPerkLevelCapOnlyOnThePrestigeThatRaisesIt()
    {
        TestGame.Boot();
        AchievementManager.instance.SetRecord("num_prestiges", 1);
        GameController game = MainScene();
        PostPrestigeDialog second = PrestigeFrom(game, 100, out _);
        Assert.False(Field<Text>(second, "perkCapLabel").gameObject.activeSelf);
        Assert.True(Field<Text>(second, "perkUnlockLabel").gameObject.activeSelf);

        TestGame.Seconds(2);
        PostPrestigeDialog third = PrestigeFrom(game, 100, out _);
        Text cap = Field<Text>(third, "perkCapLabel");
        Assert.True(cap.gameObject.activeSelf);
        Assert.Equal("<color=#00FF00>" + ConfigManager.instance.GetPerkLevelCapForPrestige(3) + "</color>", Param(cap, "AMOUNT"));
        // Confirms from the config that the cap does change at the third prestige, which the cap
        // label check depends on.
        Assert.NotEqual(ConfigManager.instance.GetPerkLevelCapForPrestige(2), ConfigManager.instance.GetPerkLevelCapForPrestige(3));
        Assert.False(Field<Text>(third, "perkUnlockLabel").gameObject.activeSelf);
    }
}
