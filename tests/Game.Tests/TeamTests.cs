/*
 * Tests levelling, hiring, swapping, specials, shards and the stats dialog for the player and
 * teammates, working through the game's own UI components. Each test first calls TestGame.Boot for
 * a fresh world. It then builds only the objects it needs with the Node, Wire and Child helpers,
 * and drives them with clicks, pointer presses and game time from Frames and Seconds. Afterwards
 * it checks manager state and that TestGame.Exceptions stayed empty. The helpers create objects
 * inactive, set their fields, and only then switch them on, so components start up with their
 * references in place.
 */
using System;
using System.Linq;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class TeamTests
{
    // A card (the detail dialog's) with its level button; the HUD's copy adds only effects.
    static AlliedCombatantLevelButton LevelButton(IAlliedCombatant combatant)
    {
        // The card starts inactive (false argument) and is switched on only after the panel's
        // location and the button's owner are set, so its startup code sees both.
        GameObject card = Node("Card", null, false);
        AlliedCombatantPanel panel = card.AddComponent<AlliedCombatantPanel>();
        panel.location = AlliedCombatantPanel.Location.TeammateDetailDialog;
        GameObject go = Node("LevelButton", card);
        go.AddComponent<Button>();
        // Wire sets the named field and returns the component it was given, which is why the
        // result can be kept as the level button.
        var button = Wire(go.AddComponent<AlliedCombatantLevelButton>(), "owner", panel);
        card.SetActive(true);
        // The teammate is assigned after activation, and one frame lets the components' updates
        // run before the test presses anything.
        panel.SetTeammate(combatant);
        TestGame.Frames(1);
        return button;
    }

    // The engine's physics tells the cards in the scroll view that they are on screen.
    static void Show(CardCollectionContainer cards)
    {
        // Two frames let the container build its cards before each observer is marked on screen by
        // hand.
        TestGame.Frames(2);
        foreach (OnScreenObserver observer in cards.GetComponentsInChildren<OnScreenObserver>())
        {
            observer.EnteredScreen();
        }
    }

    // The teammates tab as the scene holds it: the hire button, the hired row's slot card and the
    // owned cards' section.
    internal static TeammatesTab Tab(int slot, out TeammatePanel slotCard, out CardCollectionContainer cards)
    {
        ReusablePrefabContainer.ClearStatic(); // as ClearScene does for each new scene
        GameObject tabObject = Node("TeammatesTab", null, false);
        var tab = tabObject.AddComponent<TeammatesTab>();
        Button hire = Node("Hire", tabObject).AddComponent<Button>();
        // The hire button reaches the tab in two ways: its clicks call HireButtonClicked, and the
        // same button is wired as hireButton so the tab can show, hide or grey it, as the hiring
        // tests check.
        hire.onClick.AddListener(tab.HireButtonClicked);
        Wire(tab, "hireButton", hire);
        slotCard = Node("Slot", tabObject).AddComponent<TeammatePanel>();
        slotCard.location = AlliedCombatantPanel.Location.TeammatesTabHired;
        slotCard.slot = slot;
        GameObject scroll = Node("Scroll", tabObject);
        var scrollRect = scroll.AddComponent<ScrollRect>();
        scrollRect.viewport = Node("Viewport", scroll).GetComponent<RectTransform>();
        // The owned section sits under the viewport and becomes the scroll content, matching the
        // scene's layout.
        GameObject section = Node("Owned", scrollRect.viewport.gameObject);
        scrollRect.content = section.GetComponent<RectTransform>();
        Text header = Child<Text>(section, "Header");
        GameObject bonus = Node("StarBonus", section);
        Node("Info", bonus).AddComponent<Button>();
        Node("Text", bonus).AddComponent<UnityEngine.UI.Extensions.TextWithIcons>().gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
        Wire(Wire(section.AddComponent<CardCollectionSection>(), "headerText", header), "starBonusTextContainer", bonus);
        // The prefab stays inactive. It serves only as the template wired into the container as
        // teammatePanelPrefab.
        GameObject prefab = Node("TeammatePanelPrefab", null, false);
        prefab.AddComponent<TeammatePanel>();
        Node("Glow", prefab).AddComponent<Image>();
        // The true argument includes inactive children, which is needed because the prefab is
        // never switched on.
        Wire(prefab.GetComponent<TeammatePanel>(), "selectedGlow", prefab.GetComponentInChildren<Image>(true));
        cards = Node("Cards", section).AddComponent<CardCollectionContainer>();
        Wire(cards, "sortButton", Node("Sort", cards.gameObject).AddComponent<Button>());
        Wire(cards, "teammatePanelPrefab", prefab.GetComponent<TeammatePanel>());
        tabObject.SetActive(true);
        Show(cards);
        return tab;
    }

    static TeammatePanel Card(CardCollectionContainer cards, string identifier)
    {
        // First throws if no active card has that identifier, so a missing card fails the test at
        // once.
        return cards.GetComponentsInChildren<TeammatePanel>().First(p => p.teammate.Identifier == identifier);
    }

    static void Click(Button button)
    {
        // A Button only fires onClick from OnPointerClick while it is active and interactable, so
        // a click on a greyed button does nothing; the tests rely on this.
        button.OnPointerClick(new PointerEventData(EventSystem.current));
    }

    static TeammateCell Cell(Teammate teammate)
    {
        GameObject go = Node("TeammateCell", null, false);
        var cell = go.AddComponent<TeammateCell>();
        cell.nameText = Node("Name", go).AddComponent<Text>();
        cell.gradeText = Node("Grade", go).AddComponent<Text>();
        cell.damageText = Node("Damage", go).AddComponent<Text>();
        cell.healthText = Node("Health", go).AddComponent<Text>();
        cell.cooldownText = Node("Cooldown", go).AddComponent<Text>();
        cell.specialButton = Node("Special", go).AddComponent<Button>();
        cell.levelButton = Node("Level", go).AddComponent<Button>();
        cell.fragmentButton = Node("Fragment", go).AddComponent<Button>();
        // The true argument is needed because the cell is still inactive; each button gets a Label
        // text child.
        foreach (Button button in go.GetComponentsInChildren<Button>(true))
        {
            Node("Label", button.gameObject).AddComponent<Text>();
        }
        // Listeners are added by hand because nothing else connects these buttons to the cell.
        cell.specialButton.onClick.AddListener(cell.SpecialButtonPressed);
        cell.levelButton.onClick.AddListener(cell.LevelButtonPressed);
        cell.fragmentButton.onClick.AddListener(cell.FragmentButtonPressed);
        go.SetActive(true);
        cell.SetWrestler(teammate);
        TestGame.Frames(1);
        return cell;
    }

    /// <summary>
    /// A press is pointer down, a hold of the given game time, then pointer up. With seconds 0,
    /// Seconds runs Ceiling(0) = 0 frames, so it is a bare tap, while a longer hold lets the button
    /// keep buying.
    /// </summary>
    static void Press(AlliedCombatantLevelButton button, double seconds = 0)
    {
        button.OnPointerDown(new PointerEventData(EventSystem.current));
        TestGame.Seconds(seconds);
        button.OnPointerUp(null);
    }

    [Fact]
    public void LevelButtonSpendsTheCostAndRaisesDamageAndHealthByTheFormula()
    {
        TestGame.Boot();
        ConfigManager config = ConfigManager.instance;
        Player player = PlayerManager.instance.Player;
        var button = LevelButton(player);
        Text power = Node("PlayerPower", null, false).AddComponent<Text>();
        power.gameObject.AddComponent<PlayerPowerLabel>();
        power.gameObject.SetActive(true);
        InventoryManager.instance.ChangeCoins(1000);
        // Coins are read after the grant, so the difference below is exactly what the press spent.
        double coins = Coins();

        TestGame.Frames(1);
        Press(button);

        // Level 2 of player_stats' defaults; below the first threshold every multiplier is 1.
        double grade = Math.Pow(1 + config.PlayerGradeMultiplier * player.Grade, 2 / config.PlayerGradeDivider);
        Assert.Equal(2, player.Level);
        // The first level's price is the cost base rounded up.
        Assert.Equal(Math.Ceiling(config.PlayerLevelCostBase), coins - Coins());
        Assert.Equal(config.PlayerDamageBase * config.PlayerDamageExp * grade, player.Damage(false, false), 9);
        Assert.Equal(config.PlayerHealthBase * config.PlayerHealthExp * grade, player.TotalHealth(false, false), 6);
        // The power label shows the player's recalculated power in the shared number format.
        Assert.Equal(IdleEngine.Helpers.StringFormatter.FormatValueString(player.CalculatePower()), power.text);

        // A teammate's card levels it at its own sheet's price.
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        double cost = enzo.LevelUpgradeCost(), damage = enzo.Damage(false, false);
        coins = Coins();
        Press(LevelButton(enzo));
        Assert.Equal(2, enzo.Level);
        // Enzo's first level costs Ceiling(50 × 1.075) = Ceiling(53.75) = 54.
        Assert.Equal(Math.Ceiling(50 * 1.075), cost);
        Assert.Equal(cost, coins - Coins());
        Assert.True(enzo.Damage(false, false) > damage * 1.05);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TooLittleCashBuysNothing()
    {
        TestGame.Boot();
        Player player = PlayerManager.instance.Player;
        var button = LevelButton(player);
        // One coin short of the first level.
        InventoryManager.instance.ChangeCoins(player.LevelUpgradeCost() - 1);

        // Even a one-second hold buys nothing, and the coins stay untouched.
        Press(button, 1);
        Assert.Equal(1, player.Level);
        Assert.Equal(player.LevelUpgradeCost() - 1, Coins());

        // The debug cell's level button greys out, and a tap on it does nothing.
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        TeammateCell cell = Cell(enzo);
        Click(cell.levelButton);
        Assert.Equal(1, enzo.Level);
        // The player's cost is unchanged because the player is still level 1, so this confirms the
        // cell spent nothing.
        Assert.Equal(player.LevelUpgradeCost() - 1, Coins());
    }

    [Fact]
    public void HoldingBuysLevelsUntilTheSkillThenTheSkillAppliesItsBoost()
    {
        TestGame.Boot();
        Player player = PlayerManager.instance.Player;
        var button = LevelButton(player);
        PassiveSkill skill = player.NextPassiveSkill();
        Assert.Equal(10, skill.LevelRequired);
        double levels = 0;
        // Sums the rounded price of each level from 1 to 9, for example 25 for level 1 and
        // Ceiling(26.75) = 27 for level 2, giving exactly the cash to reach level 10.
        for (int level = 1; level < 10; level++)
        {
            levels += Math.Ceiling(25 * Math.Pow(1.07, level - 1));
        }
        // The HUD card's new-skill label takes the power label's place while the skill is affordable.
        GameObject hud = Node("HudCard", null, false);
        hud.AddComponent<AlliedCombatantPanel>();
        IconLabel powerLabel = Node("Power", hud).AddComponent<IconLabel>();
        // The new-skill label is a Text whose AlliedCombatantNewSkill is wired to the power label
        // it replaces.
        Text newSkill = Wire(Node("NewSkill", hud).AddComponent<Text>().gameObject.AddComponent<AlliedCombatantNewSkill>(), "powerIconLabel", powerLabel).GetComponent<Text>();
        hud.SetActive(true);
        InventoryManager.instance.ChangeCoins(levels);
        double boost = BoostManager.instance.GetConstantValue("player_damage");

        // A three-second hold spends everything and stops at level 10, the skill's required level.
        // The skill itself is not bought, because no coins are left for it.
        Press(button, 3);
        Assert.Equal(10, player.Level);
        Assert.Equal(0, Coins());
        Assert.False(skill.Owned);
        Assert.False(newSkill.enabled);
        // Granting exactly the skill's cost makes it affordable; after one frame the new-skill
        // label shows and the power label is hidden.
        InventoryManager.instance.ChangeCoins(skill.Cost);
        TestGame.Frames(1);
        Assert.True(newSkill.enabled);
        Assert.False(powerLabel.gameObject.activeSelf);

        // At the skill's level a press buys the skill rather than another level.
        Press(button, 1);
        Assert.Equal(10, player.Level);
        Assert.True(skill.Owned);
        TestGame.Frames(1);
        Assert.False(newSkill.enabled);
        Assert.Equal(0, Coins());
        Assert.Same(skill, player.MostRecentPassiveSkill());
        // Owning the skill adds 0.5 to the player_damage constant boost.
        Assert.Equal(boost + 0.5, BoostManager.instance.GetConstantValue("player_damage"), 9);
        // Full damage is the base damage times 1 plus the player_damage and global_damage boosts.
        Assert.Equal(player.Damage(false, false) * (1 + boost + 0.5 + BoostManager.instance.GetConstantValue("global_damage")), player.Damage(), 9);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void HiringFillsAnOpenedSlotAtItsMinimumLevel()
    {
        TestGame.Boot();
        // Slot 1 is used because it opens later than slot 0, so both its locked and its open state
        // can be tested.
        TeammatesTab tab = Tab(1, out TeammatePanel slot, out CardCollectionContainer cards);
        // The hire button is the tab's first Button in hierarchy order, since Tab adds it first.
        Button hire = tab.GetComponentInChildren<Button>(true);
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");

        // Slot 1 opens at stage 3; before that it can't be picked.
        Assert.Equal(AlliedCombatantPanel.State.Locked, slot.state);
        // Clicking a locked slot and then a card selects nothing, so the hire button stays hidden.
        slot.OnClick();
        Card(cards, "enzo_amore").OnClick();
        Assert.False(hire.gameObject.activeSelf);

        // Each knockout moves the stage on, until slot 1 opens at stage 3.
        while (OpponentManager.instance.Stage < 3)
        {
            OpponentManager.instance.OpponentKnockedOut();
        }
        Assert.Equal(AlliedCombatantPanel.State.Empty, slot.state);
        slot.OnClick();
        Card(cards, "enzo_amore").OnClick();
        Assert.True(hire.interactable);
        // Levels 2 to 10 of the sheet's formula and the skill at level 10, at the swap discount (1).
        double levels = 0;
        // Unlike the player test, the unrounded prices of levels 2 to 10 are summed and rounded
        // once. The 250 added below is the level-10 skill.
        for (int level = 2; level <= 10; level++)
        {
            levels += 50 * Math.Pow(1.075, level - 1);
        }
        double coins = Coins();
        Click(hire);

        Assert.Same(enzo, CombatManager.instance.GetTeammate(1));
        Assert.Same(enzo, slot.teammate);
        Assert.Equal(CombatManager.instance.MinLevelForSlot(1), enzo.Level);
        // Hiring raises enzo to the slot's minimum level, and the coins pay for those levels and
        // the skill.
        Assert.Equal(Math.Ceiling(levels) + 250, coins - Coins());
        Assert.True(enzo.MostRecentPassiveSkill().Owned);
        // The passive skill's boost runs under the key enzo_amore-1.
        Assert.NotNull(BoostManager.instance.GetRunningBoost("passive_skill", "enzo_amore-1", "teammate_damage"));
        Assert.False(hire.gameObject.activeSelf);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ASwapChargesItsGoldAndTakesTheOccupantsBoostsOff()
    {
        TestGame.Boot();
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        // Enzo is placed directly, which starts his perk boost without any UI.
        CombatManager.instance.HireTeammate(enzo, 0);
        Assert.NotNull(BoostManager.instance.GetRunningBoost("perk", "enzo_amore-1", "teammate_damage"));
        Assert.Equal(0, InventoryManager.instance.InventoryOfItem("gold"));
        // Owning this item makes big_cass a card the tab lists.
        InventoryManager.instance.ChangeInventory("teammate-big_cass", 1);
        TeammatesTab tab = Tab(0, out TeammatePanel slot, out CardCollectionContainer cards);
        Button hire = tab.GetComponentInChildren<Button>(true);

        slot.OnClick();
        Card(cards, "big_cass").OnClick();
        // With no gold the hire button is greyed, so the click that follows changes nothing.
        Assert.False(hire.interactable);
        Click(hire);
        Assert.Same(enzo, CombatManager.instance.GetTeammate(0));

        double gold = ConfigManager.instance.TeammateSwapGoldCost;
        // One more gold than the swap costs, so exactly 1 is left afterwards.
        InventoryManager.instance.ChangeInventory("gold", gold + 1);
        slot.OnClick();
        Card(cards, "big_cass").OnClick();
        Click(hire);
        Assert.Equal("big_cass", CombatManager.instance.GetTeammate(0).Identifier);
        Assert.Equal(1, InventoryManager.instance.InventoryOfItem("gold"));
        Assert.Equal(new[] { "big_cass" }, CombatManager.instance.GetTeammates().Select(t => t.Identifier));
        // The swapped-out occupant's perk boost is gone.
        Assert.Null(BoostManager.instance.GetRunningBoost("perk", "enzo_amore-1", "teammate_damage"));
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void SignatureMoveDealsItsDamageThenWaitsOutItsCooldown()
    {
        TestGame.Boot();
        Player player = PlayerManager.instance.Player;
        GameObject go = Node("SignatureMove", null, false);
        Button button = go.AddComponent<Button>();
        Node("Label", go).AddComponent<Text>();
        button.onClick.AddListener(go.AddComponent<SignatureMoveButton>().OnClick);
        go.SetActive(true);
        var hits = new System.Collections.Generic.List<double>();
        // Only special hits are collected; ordinary hits also raise this event.
        CombatManager.instance.OnOpponentDamaged += (damage, special) => { if (special) hits.Add(damage); };
        // The expected damage is taken before the click so later changes can't alter it.
        double expected = player.Damage() * player.SpecialDamageModifier();

        TestGame.Frames(1);
        Click(button);
        // The hit lands HitLandTime after the click; the extra 0.1 s covers frame rounding.
        TestGame.Seconds(CombatManager.HitLandTime + 0.1);
        Assert.Equal(new[] { expected }, hits);
        Assert.False(button.interactable);

        // Five seconds before the cooldown ends, the click is ignored.
        TestGame.Seconds(player.SpecialCooldown() - 5);
        Click(button);
        Assert.Single(hits);
        // Seconds rounds up to whole frames, so by now the full cooldown has passed.
        TestGame.Seconds(5);
        Assert.True(button.interactable);
        Click(button);
        TestGame.Seconds(CombatManager.HitLandTime + 0.1);
        Assert.Equal(2, hits.Count);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ATeammatesSpecialHitsAndRunsItsTypesBoostUntilItsCooldownEnds()
    {
        TestGame.Boot();
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        CombatManager.instance.HireTeammate(enzo, 0, true);
        TeammateCell cell = Cell(enzo);
        double used = 0;
        // Sums the damage of every special enzo uses.
        CombatManager.instance.OnTeammateUsedSpecial += (teammate, damage) => used += damage;

        Click(cell.specialButton);
        // Enzo's special deals eight times his damage.
        Assert.Equal(enzo.Damage() * 8, used, 9);
        // Enzo is a showboat: bonus knockout cash at the special's strength for its duration.
        Boost boost = BoostManager.instance.GetRunningBoost("special", "enzo_amore", "bonus_knockout_cash");
        Assert.Equal(1, boost.Amount);
        TestGame.Frames(1);
        Assert.False(cell.specialButton.interactable);
        Click(cell.specialButton);
        // The total is unchanged because the greyed button ignored the second click.
        Assert.Equal(enzo.Damage() * 8, used, 9);

        // When the cooldown ends, the special's boost ends with it and the button is enabled
        // again.
        TestGame.Seconds(enzo.SpecialCooldown() + 0.1);
        Assert.Null(BoostManager.instance.GetRunningBoost("special", "enzo_amore", "bonus_knockout_cash"));
        Assert.True(cell.specialButton.interactable);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ShardsUnlockALockedCardAndAnOwnedCardUpgradesWithThem()
    {
        TestGame.Boot();
        ConfigManager config = ConfigManager.instance;
        Teammate bayley = TeammateManager.instance.TeammateForIdentifier("bayley");
        // One shard short of the grade-1 cost leaves bayley locked.
        InventoryManager.instance.ChangeInventory("teammate_shard-bayley", config.GetFragmentCostForGrade(1) - 1);
        Assert.False(bayley.IsUnlocked());
        // The last shard unlocks her at her minimum grade and uses up the shards. She starts at 1
        // plus the unlock bonus.
        InventoryManager.instance.ChangeInventory("teammate_shard-bayley", 1);
        Assert.Equal(bayley.MinimumGrade, bayley.Grade);
        Assert.Equal(0, bayley.Fragments);
        Assert.Equal(1 + config.TeammateUnlockLevelBonus, bayley.Level);
        Assert.Equal(2 * config.DamageBonusPerStar, BoostManager.instance.GetRunningBoost("star_boost", "star_boost", "global_damage").Amount);

        // An owned card keeps its shards until the cell's upgrade spends them on the next grade.
        Teammate enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
        // Enzo is already owned, so these shards are kept, not spent, and his grade stays 1.
        InventoryManager.instance.ChangeInventory("teammate_shard-enzo_amore", config.GetFragmentCostForGrade(2));
        Assert.Equal(1, enzo.Grade);
        double damage = enzo.Damage(false, false);
        Click(Cell(enzo).fragmentButton);
        Assert.Equal(2, enzo.Grade);
        Assert.Equal(0, enzo.Fragments);
        Assert.True(enzo.Damage(false, false) > damage);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void DetailedStatsShowAnUnhiredCardAsHiredAndLeaveNoBoostsBehind()
    {
        TestGame.Boot();
        InventoryManager.instance.ChangeInventory("teammate-big_cass", 1);
        Teammate cass = TeammateManager.instance.TeammateForIdentifier("big_cass");
        GameObject go = Node("DetailedStats", null, false);
        Node("Scroll", go).AddComponent<ScrollRect>();
        var dialog = Wire(go.AddComponent<DetailedStatsDialog>(), "statsText", Node("Stats", go).AddComponent<Text>());
        // The combatant is set before activation so the dialog has it when it fills its text.
        dialog.Combatant = cass;

        go.SetActive(true);

        // Stats is the only child with a Text, so it is element 0.
        string stats = go.GetComponentsInChildren<Text>()[0].text;
        Assert.Contains("PASSIVE SKILLS", stats);
        Assert.Contains("BIG CASS PERKS", stats);
        // After filling the text, no passive-skill boost is left running for big_cass.
        Assert.Null(BoostManager.instance.GetRunningBoost("passive_skill", "big_cass-1", "teammate_damage"));
        Assert.Equal(11, cass.Level);
        Assert.Empty(TestGame.Exceptions);
    }
}
