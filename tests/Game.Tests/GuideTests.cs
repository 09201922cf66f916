/*
 * Tests the game's guided tutorials and the interface around them (back stack, tabs, scenery,
 * sound, quality, effects, loading) on a booted engine. Each test boots with TestGame.Boot and
 * builds only the scene pieces it needs with the Scene helpers. It then advances frames or
 * seconds, acts as the player and asserts on guide steps, dialogs and saved state. Reach and
 * Follow form the main loop: Reach runs frames until StepName reports the wanted step, and Follow
 * takes at most one player action per frame. StepName and StepIndex read a guide's private _steps
 * list and _currentStepIndex, so a guide past its last step reads as null. PastTheTutorial and
 * PastTheHireGuides build the shared starting states for the later guides.
 */
using System.Collections.Generic;
using System.Linq;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class GuideTests
{
    [Fact]
    public void NewPlayersTutorialStartsAndEachStepWaitsForItsAction()
    {
        TestGame.Boot();
        OpenMainScene();
        // Runs frames, following every earlier step, until the opening guide stands on
        // TapToAttack.
        Reach(GuideManager.instance, "TapToAttack");
        Opponent opener = OpponentManager.instance.CurrentOpponent;
        Assert.True(opener.IsBoss);
        // The opener is a boss whose health exceeds OpponentTutorialHPBoost times the player's
        // Damage().
        Assert.True(opener.TotalHealth > ConfigManager.instance.OpponentTutorialHPBoost * PlayerManager.instance.Player.Damage());
        // Three seconds later the step has not moved, so TapToAttack waits for taps rather than a
        // timer.
        TestGame.Seconds(3);
        Assert.Equal("TapToAttack", StepName(GuideManager.instance));
        for (int i = 0; i < 5; i++)
        {
            Program.Tap();
        }
        // Five taps and two frames move the guide on to DontHaveAChance, which shows a character
        // dialog.
        TestGame.Frames(2);
        Assert.Equal("DontHaveAChance", StepName(GuideManager.instance));
        Assert.NotNull(GuideManager.instance.GetActiveCharacterDialog());

        // By LevelPlayer the boss has been replaced by an ordinary opponent, and the first
        // teammate is john_cena.
        Reach(GuideManager.instance, "LevelPlayer");
        Assert.False(OpponentManager.instance.CurrentOpponent.IsBoss);
        Assert.Equal("john_cena", CombatManager.instance.GetTeammates()[0].Identifier);
        // FreePack is reached only after Follow's LevelPlayer branch has levelled the player once
        // coins allowed it.
        Reach(GuideManager.instance, "FreePack");
        Assert.True(PlayerManager.instance.Player.Level > 1);
        // The step index is kept in PlayerPrefs under TutorialStep and matches the guide's own
        // index.
        Assert.Equal(StepIndex(GuideManager.instance), PlayerPrefs.GetInt("TutorialStep"));
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TutorialSignatureMoveShowsItsNameAndTheTutorialRunsToItsEnd()
    {
        TestGame.Boot();
        OpenMainScene();
        // The scene's signature-move banner, notification prompt and signature move button.
        GameController game = GameController.instance;
        // The reveal dialog is set on the controller so the free pack's cards appear in a dialog
        // the test can tap through.
        RevealCardDialog reveal = game.revealCardDialog = Reveal();
        // The banner prefab gets a Text and goes into BigTextManager's private
        // _sigMoveElementPrefab, so signature moves spawn banners whose text can be read.
        SigMoveEpicElement banner = GivePrefab<SigMoveEpicElement>("Prefabs/SigMoveText");
        banner.gameObject.AddComponent<Text>();
        Wire(BigTextManager.instance, "_sigMoveElementPrefab", banner);
        // The NotifPrompt resource gets its dialog component, and the controller's AsyncDialog
        // loads that resource path.
        Resources.Load<GameObject>("Prefabs/Dialogs/NotifPrompt").AddComponent<NotificationPromptDialog>();
        game.notifPromptDialog = new AsyncDialog();
        Wire(game.notifPromptDialog, "_resourcePath", "Prefabs/Dialogs/NotifPrompt");
        // The button is created inactive and switched on only after its Button, Label Text and
        // SignatureMoveButton are added, because Unity runs Awake when the object becomes active.
        GameObject button = Node("SignatureMoveButton", null, false);
        button.AddComponent<Button>();
        Child<Text>(button, "Label");
        SignatureMoveButton signature = button.AddComponent<SignatureMoveButton>();
        button.SetActive(true);

        // OpenFreePack waits for a pack to be opened: one item-free_pack is granted,
        // FreeCardsTimer opens it and TapThrough taps past the reveal.
        Reach(GuideManager.instance, "OpenFreePack");
        InventoryManager.instance.ChangeInventory("item-free_pack", 1);
        Node("FreeCards", null, false).AddComponent<FreeCardsTimer>().OpenFreePackClicked();
        TapThrough(reveal);
        Reach(GuideManager.instance, "DoSignature");
        signature.OnClick();
        // The expected banner is the move name upper-cased plus "!" (a name "Big Slam" gives "BIG
        // SLAM!"); inactive banners are searched too.
        string move = PlayerManager.instance.Player.SignatureMoveName.ToUpper() + "!";
        Assert.Contains(move, BigTextManager.instance.GetComponentsInChildren<SigMoveEpicElement>(true).Select(e => e.BigText().text));

        Reach(GuideManager.instance, "LevelTeammates");
        // LevelTeammates waits for enzo_amore to gain a level.
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        enzo.LevelUp();
        Reach(GuideManager.instance, "PromptNotifs");
        // The prompt loads asynchronously, so the test waits until it is loaded and no longer
        // loading before reaching its component.
        TestGame.RunUntil(() => game.notifPromptDialog.isLoaded && !game.notifPromptDialog.isLoading);
        game.notifPromptDialog.gameObject.GetComponent<NotificationPromptDialog>().NoPressed();
        // A null target means running until StepName returns null, that is, until the index passes
        // the last step.
        Reach(GuideManager.instance, null);
        Assert.True(GuideManager.instance.HasGuideFinished());

        // The hired teammate's move, with its ticker line now that the tutorial is over.
        Assert.True(CombatManager.instance.UseTeammateSpecial(enzo) > 0);
        var shown = BigTextManager.instance.GetComponentsInChildren<SigMoveEpicElement>(true).Select(e => e.BigText().text).ToList();
        Assert.Contains("EAT THE TURNBUCKLE!", shown);
        Assert.Contains("ENZO AMORE: EAT THE TURNBUCKLE!", shown);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void FinishedGuideStaysFinishedAfterSaveAndLoad()
    {
        // A fresh folder is booted so the second Boot(folder) reads back this run's save.
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        // With enzo_amore unlocked and hired into slot 0 before the scene opens, the opening guide
        // reads as finished three frames later and no guide is active.
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        enzo.Unlock(1);
        CombatManager.instance.HireTeammate(enzo, 0, true);
        OpenMainScene();
        TestGame.Frames(3);
        Assert.True(GuideManager.instance.HasGuideFinished());
        Assert.Null(GuideManager.instance.ActiveGuide);

        // Levelling to the first skill's level starts the passive skill guide.
        Player player = PlayerManager.instance.Player;
        PassiveSkill skill = PassiveSkillsGuide.instance.FirstSkill();
        // Coins are granted first; then LevelUp repeats until the player reaches the first passive
        // skill's LevelRequired, which starts that guide.
        InventoryManager.instance.ChangeCoins(1e9, false);
        while (player.Level < skill.LevelRequired)
        {
            player.LevelUp();
        }
        Assert.Equal("PassiveSkillsGuide", GuideManager.instance.ActiveGuide);
        Reach(PassiveSkillsGuide.instance, "BuySkill");
        // BuySkill still holds after two seconds, so it waits for the unlock.
        TestGame.Seconds(2);
        Assert.Equal("BuySkill", StepName(PassiveSkillsGuide.instance));
        PassiveSkillManager.instance.UnlockPassiveSkill(skill);
        // Follow and one frame per pass until the passive skill guide reports finished.
        TestGame.RunUntil(() => { Follow(PassiveSkillsGuide.instance); TestGame.Frames(1); return PassiveSkillsGuide.instance.HasGuideFinished(); });
        Assert.Null(GuideManager.instance.ActiveGuide);
        // The engine is quit before the same folder is booted again.
        EngineLoop.Quit();

        TestGame.Boot(); // another folder first, so PlayerPrefs are read back from the file
        TestGame.Boot(folder);
        // After the reload the guide stays finished, and GuideStart returns false, so it does not
        // run again.
        Assert.True(PassiveSkillsGuide.instance.HasGuideFinished());
        Assert.False(PassiveSkillsGuide.instance.GuideStart());
        Assert.Null(GuideManager.instance.ActiveGuide);
    }

    [Fact]
    public void DialogsAndTabsGoOnTheBackStackAndBackClosesTheTopOne()
    {
        TestGame.Boot();
        OpenMainScene();
        // Mid-tutorial on a step with no tap blocker (which turns the back button off).
        Reach(GuideManager.instance, "TapToAttack");
        BottomMenu menu = BottomMenu.instance;
        var tabs = new List<BottomMenu.Tab>();
        // Each tab change is recorded so the final check can confirm the order: Teammates, then
        // None.
        menu.OnTabChanged += tabs.Add;
        menu.ActivateTab(BottomMenu.Tab.Teammates);
        TestGame.Seconds(0.5);
        Assert.Equal(BottomMenu.Tab.Teammates, menu.ActiveTab());
        // A CloseTabButton for Teammates, with its private tab field set through Wire, is active
        // in the scene before the dialogs open.
        CloseTabButton close = Node("CloseTeammates", null, false).AddComponent<CloseTabButton>();
        Wire(close, "tab", BottomMenu.Tab.Teammates);
        close.gameObject.SetActive(true);

        // The stack now holds the tab, the superstar detail dialog and, on top, the popup.
        GameController.instance.superstarDetailDialog.LoadAndShow();
        TestGame.Seconds(0.5);
        Assert.True(GameController.instance.superstarDetailDialog.isShowing);
        GenericPopup popup = GameController.instance.GetGenericPopup();
        // The nullable answer tells apart a callback that never ran (null) from one that received
        // false.
        bool? answer = null;
        popup.ShowDialog("Sure?", true, ok => answer = ok);
        TestGame.Seconds(0.5);

        // The first Back destroys the popup (a destroyed Unity object compares equal to null) and
        // passes false to its callback; the detail dialog remains.
        Back();
        TestGame.Seconds(0.5);
        Assert.True(popup == null);
        Assert.False(answer);
        Assert.True(GameController.instance.superstarDetailDialog.isShowing);
        // The second Back closes the detail dialog and leaves the tab open; the third closes the
        // tab.
        Back();
        TestGame.Seconds(0.5);
        Assert.False(GameController.instance.superstarDetailDialog.isShowing);
        Assert.Equal(BottomMenu.Tab.Teammates, menu.ActiveTab());
        Back();
        TestGame.Seconds(0.5);
        Assert.Equal(BottomMenu.Tab.None, menu.ActiveTab());
        Assert.Equal(new[] { BottomMenu.Tab.Teammates, BottomMenu.Tab.None }, tabs);

        // With nothing open, back asks whether to leave the game.
        Back();
        // A fourth Back on an empty stack shows a generic popup asking whether to leave the game.
        GenericPopup exit = GameController.instance.dialogCanvas.GetComponentInChildren<GenericPopup>();
        Assert.Equal("Exit the game?", exit.label.text);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void WrestlerTabsSwapPanelsAndTheOpenOneStaysOpen()
    {
        TestGame.Boot();
        // Two tab buttons, Perks and Prestige, are built under an inactive group, each with an
        // Image and a Label carrying a Text and a Shadow.
        GameObject group = Node("WrestlerTabs", null, false);
        var buttons = new List<WrestlerTabButton>();
        foreach (string name in new[] { "Perks", "Prestige" })
        {
            GameObject go = Node(name, group);
            go.AddComponent<Image>();
            Node("Label", go).AddComponent<Text>().gameObject.AddComponent<Shadow>();
            buttons.Add(Fill(go.AddComponent<WrestlerTabButton>()));
        }
        // WrestlerTab is added while the group is inactive, given the second button as
        // prestigeTab, and only then activated.
        WrestlerTab tab = group.AddComponent<WrestlerTab>();
        Wire(tab, "prestigeTab", buttons[1]);
        group.SetActive(true);
        TestGame.Frames(1);
        // After one frame the guide manager maps PrestigeTabButton to the prestige button, giving
        // guides a target to point at.
        Assert.Same(buttons[1], GuideManager.instance.ComponentForKey("PrestigeTabButton"));
        Assert.True(buttons[0].IsPanelActive() && !buttons[1].IsPanelActive());
        // Clicking the prestige tab swaps the panels; clicking it again leaves its panel open
        // instead of toggling it.
        buttons[1].OnClick();
        TestGame.Frames(2);
        Assert.True(!buttons[0].IsPanelActive() && buttons[1].IsPanelActive());
        buttons[1].OnClick();
        TestGame.Frames(2);
        Assert.True(buttons[1].IsPanelActive());
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void GuideBlockerTurnsTheBackButtonOffUntilItGoes()
    {
        TestGame.Boot();
        OpenMainScene();
        // TryAndBeat, which comes before TapToAttack, shows the tap blocker and switches the back
        // button off.
        Reach(GuideManager.instance, "TryAndBeat");
        TestGame.Frames(2);
        Assert.False(BackButtonManager.instance.backButtonEnabled);
        bool empty = false;
        // With the back button off, a press raises no empty-stack event even though the stack is
        // empty.
        BackButtonManager.instance.OnEmptyStackBackButtonPressed += () => empty = true;
        BackButtonManager.instance.BackButtonPressed();
        Assert.False(empty);
        // Moving on to TapToAttack, a step with no blocker, switches the back button on again.
        Reach(GuideManager.instance, "TapToAttack");
        Assert.True(BackButtonManager.instance.backButtonEnabled);
    }

    [Fact]
    public void EnvironmentChangesAfterTheBossThatStartsAStageBatch()
    {
        TestGame.Boot();
        // One sprite per environment colour is loaded, from Sprites/Ring/0 to the count less one,
        // and handed to EnvironmentSprite through _sprites.
        var sprites = Enumerable.Range(0, EnvironmentManager.ENVIRONMENT_COLOR_COUNT_V2).Select(i => Resources.Load<Sprite>("Sprites/Ring/" + i)).ToArray();
        GameObject scenery = Node("Scenery", null, false);
        scenery.AddComponent<SpriteRenderer>();
        Wire(scenery.AddComponent<EnvironmentSprite>(), "_sprites", sprites);
        scenery.SetActive(true);
        TestGame.Frames(1);
        SpriteRenderer shown = scenery.GetComponent<SpriteRenderer>();
        int batch = ConfigManager.instance.EnvironmentBatchCount;
        int color = EnvironmentManager.instance.CurrentColorIndex;
        // At start the renderer already shows the sprite at GetEnvironmentColorIndex.
        Assert.Same(sprites[EnvironmentManager.instance.GetEnvironmentColorIndex()], shown.sprite);

        // Each pass taps, levels up when the upgrade is affordable and checks that the colour
        // holds while Stage is at or below the batch count; with a batch count of 5, stages 1 to 5
        // keep one colour. The loop stops once a stage beyond the batch is reached, with 600 as
        // the limit.
        TestGame.RunUntil(() =>
        {
            Program.Tap();
            if (InventoryManager.instance.CurrentCoins() >= PlayerManager.instance.Player.LevelUpgradeCost())
            {
                PlayerManager.instance.Player.LevelUp();
            }
            TestGame.Frames(1);
            Assert.True(OpponentManager.instance.Stage > batch || EnvironmentManager.instance.CurrentColorIndex == color);
            return OpponentManager.instance.Stage > batch;
        }, 600);
        // Past the batch the colour index has changed, and a second later the renderer shows the
        // matching sprite.
        Assert.NotEqual(color, EnvironmentManager.instance.CurrentColorIndex);
        TestGame.Seconds(1);
        Assert.Same(sprites[EnvironmentManager.instance.GetEnvironmentColorIndex()], shown.sprite);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void VoiceOverIsNotRepeatedInsideItsMinimumInterval()
    {
        TestGame.Boot();
        TestGame.Seconds(1);
        // The same event and speaker played again straight away is refused.
        Assert.True(AudioManager.instance.PlayVoiceOver("boss_start", "boss"));
        Assert.False(AudioManager.instance.PlayVoiceOver("boss_start", "boss"));
        // Another line of the same speaker, and one of low priority inside the gap after a line.
        Assert.True(AudioManager.instance.PlayVoiceOver("boss_victory", "boss"));
        Assert.False(AudioManager.instance.PlayVoiceOver("boss_start", "miniboss"));
        // An event with no lines is refused as well.
        Assert.False(AudioManager.instance.PlayVoiceOver("no_such_event"));
    }

    [Fact]
    public void QualityLevelTogglesHighOnlyPartsAndIsKept()
    {
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        GameObject glow = new GameObject("Glow");
        // The activator keeps its object active only while the quality level is at or above High.
        QualitySettingActivator activator = glow.AddComponent<QualitySettingActivator>();
        activator.compareMode = QualitySettingActivator.Comparator.GreaterOrEqualTo;
        activator.quality = QualitySettingActivator.QualitySetting.High;
        TestGame.Frames(1);
        Assert.True(glow.activeSelf);
        // One cycle drops the level below High, and the glow is switched off within the call, with
        // no frame run.
        GraphicsSettingsManager.instance.CycleQualityLevel();
        Assert.False(glow.activeSelf);
        // A reboot on the same folder reads the kept level 0; one cycle from 0 gives 2.
        TestGame.Boot(folder);
        Assert.Equal(0, GraphicsSettingsManager.instance.GetQualityLevel());
        GraphicsSettingsManager.instance.CycleQualityLevel();
        Assert.Equal(2, GraphicsSettingsManager.instance.GetQualityLevel());
    }

    [Fact]
    public void ATiltedSheenStartsJustBelowItsImageAndASecondSlamSettlesAtTheRestingScale()
    {
        TestGame.Boot();
        GameObject button = Node("Button", null, false);
        button.AddComponent<Image>();
        button.AddComponent<Mask>();
        ((RectTransform)button.transform).sizeDelta = new Vector2(300f, 100f);
        ImageSheen sheen = button.AddComponent<ImageSheen>();
        // The sheen is tilted -30 degrees, and with autoSheen off it runs only when PerformSheen
        // is called.
        sheen.zRotation = -30f;
        sheen.autoSheen = false;
        button.SetActive(true);
        TestGame.Frames(1);
        sheen.PerformSheen();
        // The SHEEN child starts half a width to the left and one and a half heights down: (-150,
        // -150), checked to three decimal places.
        Vector2 start = button.GetComponentsInChildren<RectTransform>().Single(r => r.name == "SHEEN").anchoredPosition;
        Assert.Equal(-0.5f * 300f, start.x, 3);
        Assert.Equal(-1.5f * 100f, start.y, 3);

        SlamEffect slam = Node("Title").AddComponent<SlamEffect>();
        TestGame.Frames(2);
        // Two frames after Slam the scale has risen above 1; one second later it is back at
        // exactly one.
        slam.Slam();
        TestGame.Frames(2);
        Assert.True(slam.transform.localScale.x > 1f);
        TestGame.Seconds(1);
        Assert.Equal(Vector3.one, slam.transform.localScale);
    }

    [Fact]
    public void LoadingScreenProgressReachesOneWhenTheManagersAreDone()
    {
        // This test does not use TestGame.Boot, so it resets the engine loop, clears the exception
        // list and opens the game on a new folder through Program.Open.
        EngineLoop.Reset();
        TestGame.Exceptions.Clear();
        GameManager game = Program.Open(TestGame.NewFolder());
        GameObject screen = Node("LoadingScreen", null, false);
        screen.AddComponent<Canvas>();
        LoadingScene loading = screen.AddComponent<LoadingScene>();
        // The loading screen gets a popup prefab, filled references and two fade groups in its
        // private earlyFadeElements.
        loading.genericPopupPrefab = GivePrefab<GenericPopup>("Prefabs/GenericPopup");
        Fill(loading);
        Wire(loading, "earlyFadeElements", new List<CanvasGroup> { Node("Fade1", screen).AddComponent<CanvasGroup>(), Node("Fade2", screen).AddComponent<CanvasGroup>() });
        Node("LoadingCamera", screen).AddComponent<Camera>().tag = "MainCamera";
        // When the MainGUI scene loads, a MainCamera object with a Camera is added to it.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "MainGUI")
            {
                Node("MainCamera").AddComponent<Camera>();
            }
        };
        float progress = 0;
        // progress keeps the last value the loading screen reported.
        loading.OnLoadProgressChanged += p => progress = p;
        screen.SetActive(true);

        // The screen deactivates itself when loading ends; by then every manager has woken,
        // progress is 1, and combat is running.
        TestGame.RunUntil(() => !screen.activeSelf);
        Assert.Equal(GameManager.ManagersTotal, game.ManagersAwoken);
        Assert.Equal(1f, progress, 3);
        Assert.False(CombatManager.instance.CombatPaused);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void HireGuideStartsAtItsSlotsStageAndEachStepWaitsForTheHire()
    {
        TestGame.Boot();
        // Hiring enzo_amore into slot 0 first leaves the opening tutorial finished, so only the
        // later guides are in play.
        CombatManager.instance.HireTeammate(TeammateManager.instance.TeammateForIdentifier("enzo_amore"), 0, true);
        OpenMainScene();
        RevealCardDialog reveal = GameController.instance.revealCardDialog = Reveal();
        TestGame.Frames(3);
        // Below slot 1's minimum stage no guide starts; at that stage HireGuide does.
        GuideManager.instance.AttemptOtherGuides();
        Assert.Null(GuideManager.instance.ActiveGuide);
        GoToStage(ConfigManager.instance.GetMinStageForSlot(1));
        GuideManager.instance.AttemptOtherGuides();
        Assert.Equal("HireGuide", GuideManager.instance.ActiveGuide);
        Reach(HireGuide.instance, "TapFreePack");
        // TapFreePack holds for a second until a free pack is granted and opened, which moves it
        // on to OpenFreePack.
        TestGame.Seconds(1);
        Assert.Equal("TapFreePack", StepName(HireGuide.instance));
        InventoryManager.instance.ChangeInventory("item-free_pack", 1);
        Node("FreeCards", null, false).AddComponent<FreeCardsTimer>().OpenFreePackClicked();
        TestGame.Frames(3);
        Assert.Equal("OpenFreePack", StepName(HireGuide.instance));
        // Tapping through the reveal leads to TapSlot. Opening the Teammates tab moves the guide
        // to TapTeammate, and showing the detail dialog moves it to TapHire.
        TapThrough(reveal);
        Reach(HireGuide.instance, "TapSlot");
        BottomMenu.instance.ActivateTab(BottomMenu.Tab.Teammates);
        TestGame.Frames(3);
        Assert.Equal("TapTeammate", StepName(HireGuide.instance));
        GameController.instance.superstarDetailDialog.LoadAndShow();
        TestGame.Frames(3);
        Assert.Equal("TapHire", StepName(HireGuide.instance));
        // TapHire waits for the hire itself; hiring big_cass into slot 1 finishes the guide.
        TestGame.Seconds(1);
        Assert.Equal("TapHire", StepName(HireGuide.instance));
        CombatManager.instance.HireTeammate(TeammateManager.instance.TeammateForIdentifier("big_cass"), 1);
        TestGame.Frames(3);
        Assert.True(HireGuide.instance.HasGuideFinished());
        Assert.Null(GuideManager.instance.ActiveGuide);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void HireGuidesTakeTurnsAndOneLeftHalfWayOrNoLongerNeededIsFinishedAtOnce()
    {
        PastTheTutorial();
        // At slot 3's stage HireGuide starts, and HireAgainGuide cannot start while it runs;
        // GuideFinish clears the active guide.
        GoToStage(ConfigManager.instance.GetMinStageForSlot(3));
        GuideManager.instance.AttemptOtherGuides();
        Assert.Equal("HireGuide", GuideManager.instance.ActiveGuide);
        Assert.False(HireAgainGuide.instance.CanGuideStart());
        HireGuide.instance.GuideFinish();
        Assert.Null(GuideManager.instance.ActiveGuide);

        // Left on its third step: bayley is hired into slot 2 and the guide is done.
        PlayerPrefs.SetInt("HireAgainGuideStep", 2);
        // LoadCurrentStep reads the step back from PlayerPrefs; index 2 is the third step.
        HireAgainGuide.instance.LoadCurrentStep();
        GuideManager.instance.AttemptOtherGuides();
        Assert.True(HireAgainGuide.instance.HasGuideFinished());
        Assert.Equal("bayley", CombatManager.instance.GetTeammate(2).Identifier);
        Assert.Equal("HireFinalGuide", GuideManager.instance.ActiveGuide);
        // The final hire guide is reset and the active guide cleared by hand, so the next check
        // starts with no guide running.
        HireFinalGuide.instance.Reset();
        GuideManager.instance.ActiveGuide = null;

        // Every slot up to the third filled already: the last hire guide is not needed.
        foreach (var (who, slot) in new[] { ("big_cass", 1), ("kofi_kingston", 3) })
        {
            Teammate teammate = TeammateManager.instance.TeammateForIdentifier(who);
            teammate.Unlock(1);
            CombatManager.instance.HireTeammate(teammate, slot, true);
        }
        // With enzo_amore in slot 0, bayley in 2 and these two in 1 and 3, every slot through 3 is
        // filled.
        Assert.False(HireFinalGuide.instance.CanGuideStart());
        Assert.True(HireFinalGuide.instance.HasGuideFinished());
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void BossKnockoutsPastTheirStagesStartTheObjectivesThenThePerkGuide()
    {
        PastTheHireGuides();
        ConfigManager config = ConfigManager.instance;
        // With ObjectivesTutorialStage at 10, a knockout at stage 8 starts nothing and one at 9
        // starts ObjectivesGuide.
        BeatBossAt(config.ObjectivesTutorialStage - 2);
        Assert.Null(GuideManager.instance.ActiveGuide);
        BeatBossAt(config.ObjectivesTutorialStage - 1);
        Assert.Equal("ObjectivesGuide", GuideManager.instance.ActiveGuide);
        Reach(ObjectivesGuide.instance, null);
        Assert.Null(GuideManager.instance.ActiveGuide);

        // Not while a tab is open; then through its steps as the player collects and spends.
        BottomMenu.instance.ActivateTab(BottomMenu.Tab.Teammates);
        BeatBossAt(config.PerkTutorialStage - 1);
        Assert.Null(GuideManager.instance.ActiveGuide);
        // The Teammates tab is activated again and half a second passes; after that the same
        // knockout starts PerkGuide.
        BottomMenu.instance.ActivateTab(BottomMenu.Tab.Teammates);
        TestGame.Seconds(0.5);
        BeatBossAt(config.PerkTutorialStage - 1);
        Assert.Equal("PerkGuide", GuideManager.instance.ActiveGuide);
        Reach(PerkGuide.instance, "CollectPerkPoints");
        // CollectPerkPoints finds cached perk points and waits for a blank FreePerkPointsWidget's
        // collect button.
        Assert.True(PerkManager.instance.GetCachedPerkPoints() > 0);
        FreePerkPointsWidget widget = Blank<FreePerkPointsWidget>();
        widget.gameObject.SetActive(true);
        widget.CollectButtonClicked();
        Reach(PerkGuide.instance, "SelectTeammate");
        // Opening the Teammates tab and then the detail dialog moves the guide to UpgradePerk;
        // levelling player_power runs it to its end.
        BottomMenu.instance.ActivateTab(BottomMenu.Tab.Teammates);
        TestGame.Frames(3);
        GameController.instance.superstarDetailDialog.LoadAndShow();
        TestGame.Frames(3);
        Assert.Equal("UpgradePerk", StepName(PerkGuide.instance));
        PerkManager.instance.LevelUpPerk(PerkManager.instance.PerkForIdentifier("player_power"));
        Reach(PerkGuide.instance, null);
        Assert.Null(GuideManager.instance.ActiveGuide);
        Assert.Empty(TestGame.Exceptions);
    }

    // A player past the opening tutorial, with a teammate, in the main scene.
    static void PastTheTutorial()
    {
        TestGame.Boot();
        CombatManager.instance.HireTeammate(TeammateManager.instance.TeammateForIdentifier("enzo_amore"), 0, true);
        // Before the scene opens, today's daily reward is accepted and the ratings-prompt count is
        // set to the number of prompt stages.
        DailyRewardManager.instance.AcceptDailyReward();
        AchievementManager.instance.SetRecord("times_prompted_for_ratings", ConfigManager.instance.RatingsPromptStages.Count);
        OpenMainScene();
        GameController.instance.revealCardDialog = Reveal();
        TestGame.Frames(3);
    }

    [Fact]
    public void PrestigeGuideStartsAtItsStageAndThePostPrestigeGuideOnlyAfterTheFirstPrestige()
    {
        PastTheHireGuides();
        // The prestige dialog is an AsyncDialog loading Prefabs/Dialogs/Prestige, so PrestigeNow
        // has a dialog to wait for.
        GameController.instance.prestigeDialog = new AsyncDialog();
        Wire(GameController.instance.prestigeDialog, "_resourcePath", "Prefabs/Dialogs/Prestige");
        // Below its stage it waits for the tabs to close; at its stage it starts whatever is open.
        GoToStage(ConfigManager.instance.PrestigeTutorialStage - 1);
        BottomMenu.instance.ActivateTab(BottomMenu.Tab.Teammates);
        TestGame.Seconds(0.5);
        Assert.Null(GuideManager.instance.ActiveGuide);
        // Before any prestige the post-prestige guide cannot start.
        Assert.False(PostPrestigeGuide.instance.CanGuideStart());
        GoToStage(ConfigManager.instance.PrestigeTutorialStage);
        GuideManager.instance.AttemptOtherGuides();
        Assert.Equal("PrestigeGuide", GuideManager.instance.ActiveGuide);
        Reach(PrestigeGuide.instance, "PrestigeNow");
        // PrestigeNow still holds after a second, and showing the dialog finishes the guide.
        TestGame.Seconds(1);
        Assert.Equal("PrestigeNow", StepName(PrestigeGuide.instance));
        GameController.instance.prestigeDialog.LoadAndShow();
        Reach(PrestigeGuide.instance, null);
        Assert.Null(GuideManager.instance.ActiveGuide);

        // The post-prestige guide can start only while num_prestiges is exactly 1; at 2 it reads
        // as finished.
        AchievementManager.instance.SetRecord("num_prestiges", 1);
        Assert.True(PostPrestigeGuide.instance.CanGuideStart());
        AchievementManager.instance.SetRecord("num_prestiges", 2);
        Assert.False(PostPrestigeGuide.instance.CanGuideStart());
        Assert.True(PostPrestigeGuide.instance.HasGuideFinished());
        Assert.Empty(TestGame.Exceptions);
    }

    /// <summary>
    /// Starts past the tutorial, then marks the three hire guides and the passive skill guide
    /// finished through GuideFinish.
    /// </summary>
    static void PastTheHireGuides()
    {
        PastTheTutorial();
        HireGuide.instance.GuideFinish();
        HireAgainGuide.instance.GuideFinish();
        HireFinalGuide.instance.GuideFinish();
        PassiveSkillsGuide.instance.GuideFinish();
    }

    // A save's stage, as the ladder loads it.
    static void BeatBossAt(int stage)
    {
        GoToStage(stage);
        OpponentManager.instance.ChallengeBoss();
        OpponentManager.instance.OpponentKnockedOut();
        TestGame.Frames(2);
    }

    // What the main scenes hold for these jobs: the controller with its canvases, dialogs and the
    // guides' prefabs, the dialog manager and the bottom menu.
    static void OpenMainScene()
    {
        // The dialog manager and bottom menu are built before the controller.
        Dialogs();

        Menu();

        GameController game = Controller();
        // The HUD canvas gets a Cash object carrying a CashContainer.
        Node("Cash", game.hudCanvas.gameObject).AddComponent<CashContainer>();
        game.genericPopupPrefab = Dialog<GenericPopup>(GivePrefab<GenericPopup>("Prefabs/GenericPopup").gameObject);
        game.superstarDetailDialog = new AsyncDialog();
        Wire(game.superstarDetailDialog, "_resourcePath", "Prefabs/Dialogs/SuperstarDetail");
        // The controller is activated only after its prefab and dialog fields are set.
        game.gameObject.SetActive(true);
        // The ring's opponent view registers itself for the guides to point at.
        GuideManager.instance.SetComponentForKey("OpponentAnimation", Node("Opponent"));
    }

    // Runs frames, doing what a player does for each step, until the guide is on the step named.
    static void Reach(object guide, string step)
    {
        // The step is checked before acting, so nothing is done once the guide stands on the
        // target.
        TestGame.RunUntil(() =>
        {
            if (StepName(guide) == step)
            {
                return true;
            }
            Follow(guide);
            TestGame.Frames(1);
            return false;
        });
    }

    /// <summary>
    /// Takes at most one action, in priority order: click an active tap blocker, else tap when the
    /// first finger is showing, else level the player on LevelPlayer when the coins cover the cost.
    /// Otherwise it does nothing and leaves the step to its timer or to other code.
    /// </summary>
    static void Follow(object guide)
    {
        TapBlocker blocker = GuideManager.instance.Blocker;
        TapFinger[] fingers = GuideManager.instance.Fingers;
        if (blocker != null && blocker.gameObject.activeInHierarchy)
        {
            blocker.OnPointerClick(new PointerEventData(EventSystem.current));
        }
        else if (fingers != null && fingers.Length > 0 && fingers[0].gameObject.activeInHierarchy)
        {
            Program.Tap();
        }
        else if (StepName(guide) == "LevelPlayer" && InventoryManager.instance.CurrentCoins() >= PlayerManager.instance.Player.LevelUpgradeCost())
        {
            PlayerManager.instance.Player.LevelUp();
        }
    }

    // The device's back key, pressed as the engine reads it.
    static void Back()
    {
        Input.PressKey(KeyCode.Escape);
        // One frame lets the engine read the key press.
        TestGame.Frames(1);
    }

    /// <summary>
    /// Reads the guide's private _currentStepIndex.
    /// </summary>
    static int StepIndex(object guide) => Field<int>(guide, "_currentStepIndex");

    /// <summary>
    /// Returns the type name of the current step, or null once the index reaches the count (five
    /// steps at index 5 give null).
    /// </summary>
    static string StepName(object guide)
    {
        var steps = Field<List<GuideStep>>(guide, "_steps");
        return StepIndex(guide) < steps.Count ? steps[StepIndex(guide)].GetType().Name : null;
    }
}
