/*
 * Tests of buying and opening card packs, the shop, boosts and loot rolls; every test first boots
 * the game, whose singletons (reached through .instance) hold all the shared state. A test builds
 * only the scene objects its code reads, using the statically imported Scene helpers, then drives
 * game time with TestGame.Frames and TestGame.Seconds and moves the server clock with Clock. Rolls
 * are fixed in advance with RigOneLoot. Store payments are decided by
 * AppStore.StoreService.TestPurchaseHook, which a test sets and then clears in a finally block.
 * Persistence tests boot twice on one folder with EngineLoop.Quit between, and most tests end by
 * asserting that TestGame.Exceptions is empty.
 */
using System;
using System.Linq;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

public class CardTests
{
    // What the main scene holds for the card jobs: the controller with its dialogs (the reveal one
    // built out), the generic popup and the card prefabs the card manager builds cards from.
    static RevealCardDialog OpenMainScene()
    {
        GuideManager.instance.GuideFinish();
        Dialogs();
        // The generic popup prefab set below is what the purchase-error test later finds under the
        // controller's dialog canvas.
        GameController game = Controller();
        game.gameObject.SetActive(true);
        game.genericPopupPrefab = Dialog<GenericPopup>(Asset("GenericPopup"));

        // Purchases show their cards through the controller's revealCardDialog, so the tests hold
        // this same dialog to watch and tap through reveals.
        RevealCardDialog reveal = Reveal();
        game.revealCardDialog = reveal;
        // One frame runs so the objects just built and enabled get their first update before a
        // test acts on them.
        TestGame.Frames(1);
        return reveal;
    }

    // The shop's pack dialog (a scene dialog) and a card pack button in the shop that opens it.
    static CardPackButton PackButton(string package)
    {
        PurchasePackDialog dialog = Dialog<PurchasePackDialog>(null, "shopPanel");
        // The controller's field and the button's must name one dialog, because tests click the
        // button and then check the dialog through the controller.
        GameController.instance.purchasePackDialog = dialog;
        CardPackButton button = Node("CardPackButton").AddComponent<CardPackButton>();
        button.purchaseDialog = dialog;
        Fill(button);
        button.SetPack(InventoryManager.instance.packages[package]);
        return button;
    }

    static RevealCardDialog BootToMainScene(string folder = null)
    {
        // A test that restarts passes one folder to both of its boots, so the second boot reads
        // what the first left there.
        Boot(folder);
        return OpenMainScene();
    }

    [Fact]
    public void BuyingAPackWithGoldTakesItsPriceAndAddsTheRolledCard()
    {
        RevealCardDialog reveal = BootToMainScene();
        CardPackButton shopCard = PackButton("premium_pack");
        PurchasePackOptionsPanel options = GameController.instance.purchasePackDialog.GetComponentInChildren<PurchasePackOptionsPanel>(true);
        Button buy = options.GetComponentInChildren<Button>(true);
        Teammate bayley = TeammateManager.instance.TeammateForIdentifier("bayley");
        // ChangeInventory adds a difference, so this sets gold to exactly 150: with 40 held, it
        // adds 110.
        InventoryManager.instance.ChangeInventory("gold", 150 - InventoryManager.instance.InventoryOfItem("gold"));
        // The pack's next roll is fixed to a whole bayley card, so the reveal and the unlock below
        // are known in advance.
        LootTableManager.instance.RigOneLoot(new Loot(LootType.Teammate, "bayley", 1, 0));
        int rolls = 0;
        LootTableManager.instance.OnLootRolled += (loot, table) => rolls++;

        // The click opens the pack dialog; ten frames let it show, and with 150 gold its buy
        // button is on.
        shopCard.OnClick();
        TestGame.Frames(10);
        Assert.True(GameController.instance.purchasePackDialog.gameObject.activeSelf);
        Assert.True(buy.interactable);
        options.BuyButtonClicked();
        // The pack costs 100: 150 less 100 leaves 50.
        Assert.Equal(50, InventoryManager.instance.InventoryOfItem("gold"));
        // The reveal opens at once, but the card is granted only when it is tapped through, so
        // bayley is still locked here.
        Assert.True(reveal.gameObject.activeSelf);
        Assert.False(bayley.IsUnlocked());
        TestGame.Seconds(2);
        Assert.Contains(reveal.GetComponentsInChildren<TeammatePanel>(true), card => card.teammate == bayley);
        TapThrough(reveal);
        Assert.True(bayley.IsUnlocked());
        // One roll for one purchase: the reveal and the unlock roll nothing more.
        Assert.Equal(1, rolls);

        // 50 gold left: the buy button is off and a buy takes nothing and rolls nothing.
        Assert.False(buy.interactable);
        // The click handler is called directly, bypassing the button, so the refusal must come
        // from the handler itself.
        options.BuyButtonClicked();
        TestGame.Frames(10);
        Assert.Equal(50, InventoryManager.instance.InventoryOfItem("gold"));
        Assert.Equal(1, rolls);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void FreePacksComeBackAfterTheRechargeInterval()
    {
        RevealCardDialog reveal = BootToMainScene();
        // The free-cards piece is built inactive and switched on only once its timer, both card
        // panels and the widget are in place.
        GameObject shop = Node("FreeCards", null, false);
        FreeCardsTimer timer = Fill(Node("Timer", shop).AddComponent<FreeCardsTimer>());
        for (int i = 0; i < 2; i++)
        {
            // Two panels, one per free pack, with card indexes 0 and 1.
            FreeCardPanel panel = Fill(Node("Card" + i, shop).AddComponent<FreeCardPanel>());
            panel.cardIndex = i;
            Fill(Holder("PackName", panel.gameObject, typeof(CardPackNameContainer)).GetComponent<CardPackNameContainer>());
        }
        shop.AddComponent<FreeCardsCategoryWidget>();
        shop.SetActive(true);
        TestGame.Frames(2);
        Button open = timer.GetComponentInChildren<Button>();
        Func<double> packs = () => InventoryManager.instance.InventoryOfItem(RechargingCardManager.FREE_PACK_ITEM_ID);
        Assert.Equal(2, packs());

        for (int i = 0; i < 2; i++)
        {
            Assert.True(open.interactable);
            // Each open spends one free pack and shows its reveal, which is tapped through before
            // the next open: 2, then 1, then 0.
            open.onClick.Invoke();
            Assert.True(reveal.gameObject.activeSelf);
            TapThrough(reveal);
        }
        Assert.Equal(0, packs());
        Assert.False(open.interactable);
        // onClick.Invoke skips the button's own interactable check, so the reveal staying shut
        // shows that the handler itself refuses when there are no packs.
        open.onClick.Invoke();
        Assert.False(reveal.gameObject.activeSelf);

        // The server's clock moves past the recharge interval.
        Clock(DateTime.Now.AddSeconds(ConfigManager.instance.FreePackRechargeInterval + 1));
        // Half a second of game time passes so the timer can act on the new time.
        TestGame.Seconds(0.5);
        Assert.True(open.interactable);
        Assert.True(packs() >= 1);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ARealMoneyPackageIsRefusedAsUnpaidAndGrantedOnlyWhenPaid()
    {
        BootToMainScene();
        GameObject tile = Node("PackageButton", null, false);
        tile.AddComponent<Button>();
        PackageButton button = Fill(tile.AddComponent<PackageButton>(), 0);
        Package gold = InventoryManager.instance.packages["gold_small"];
        button.SetPack(gold);
        tile.SetActive(true);
        TestGame.Frames(2);
        // The gold held before either attempt, compared after each one.
        double held = InventoryManager.instance.InventoryOfItem("gold");

        // No purchase hook is set, so the payment fails: no gold, no purchase counted, and the
        // generic popup shows the localized purchase error.
        tile.GetComponent<Button>().onClick.Invoke();
        TestGame.Frames(10);
        Assert.Equal(held, InventoryManager.instance.InventoryOfItem("gold"));
        Assert.Equal(0, gold.GlobalPurchased);
        GenericPopup error = GameController.instance.dialogCanvas.GetComponentInChildren<GenericPopup>();
        Assert.Equal(LocalizationManager.GetTermTranslation("General/PurchaseError"), error.label.text);

        // Payment succeeds only for this package's gpIAPIdentifier; any other product is refused.
        AppStore.StoreService.TestPurchaseHook = product => product == gold.gpIAPIdentifier;
        try
        {
            tile.GetComponent<Button>().onClick.Invoke();
        }
        finally
        {
            // The hook is static, so it is cleared even if the click throws; otherwise it would
            // decide payments in later tests.
            AppStore.StoreService.TestPurchaseHook = null;
        }
        // gold_small yields 100 gold, and its global purchase count goes from 0 to 1.
        Assert.Equal(held + 100, InventoryManager.instance.InventoryOfItem("gold"));
        Assert.Equal(1, gold.GlobalPurchased);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ShortOfGoldTheNearestGoldPackageIsOfferedAndAnUnpaidOneFailsTheWish()
    {
        BootToMainScene();
        GameObject root = Node("BackedPurchaseDialog", null, false);
        BackedPurchaseDialog dialog = Dialog<BackedPurchaseDialog>(root, "ClosestPackageButton", "RecommendedPackageButton");
        // Each of the two slots gets a node under its own slot node, holding a Button and a
        // PackageButton wired into the dialog's field of the same name.
        foreach (string slot in new[] { "ClosestPackageButton", "RecommendedPackageButton" })
        {
            GameObject tile = Node(slot, Node(slot + "Slot", root));
            tile.AddComponent<Button>();
            Wire(dialog, slot, Fill(tile.AddComponent<PackageButton>(), 0));
        }
        GameController.instance.backedPurchaseDialog = dialog;
        var answers = new System.Collections.Generic.List<bool>();

        // Asks to spend 500 gold; the answer arrives through answers.Add only once the offered
        // package is bought or refused.
        InventoryManager.instance.AttemptBackedPurchase("gold", 500, answers.Add);
        TestGame.Frames(5);
        Assert.True(dialog.gameObject.activeSelf);
        // gold_medium is the package the dialog offers as closest for this request.
        Assert.Same(InventoryManager.instance.packages["gold_medium"], dialog.ClosestPackage);
        // With no purchase hook the package is not paid, so the request is answered false and the
        // dialog closes.
        dialog.ClosestPackageButton.GetComponent<Button>().onClick.Invoke();
        TestGame.Frames(5);
        Assert.Equal(new[] { false }, answers);
        Assert.False(dialog.gameObject.activeSelf);

        // More than the largest package yields can't be backed; enough gold needs no package.
        InventoryManager.instance.AttemptBackedPurchase("gold", 5000, answers.Add);
        // All three answers are present with no frames run, so each of these two calls answers at
        // once: 5000 is refused, and an amount equal to the gold held is granted.
        InventoryManager.instance.AttemptBackedPurchase("gold", InventoryManager.instance.InventoryOfItem("gold"), answers.Add);
        Assert.Equal(new[] { false, false, true }, answers);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void ATimedBoostRaisesItsConstantUntilItsDurationEnds()
    {
        TestGame.Boot();
        BoostManager boosts = BoostManager.instance;
        // finite is passed as the last argument: with true the timed boosts count too, with false
        // only the boost with no duration counts.
        Func<bool, double> value = finite => boosts.GetConstantValue("global_damage", 0, null, null, finite);
        double stars = value(true);
        // The two timed boosts share a category and identifier, so the second replaces the first:
        // 0.25 + 0.1 = 0.35, not 0.5 + 0.25 + 0.1.
        boosts.RunBoost(new Boost(0.5, "global_damage", 2) { Category = "test", Identifier = "timed" });
        boosts.RunBoost(new Boost(0.25, "global_damage", 2) { Category = "test", Identifier = "timed" });
        // No duration and not cleared on prestige, so this 0.1 stays through the expiry and the
        // prestige below.
        boosts.RunBoost(new Boost(0.1, "global_damage") { ClearOnPrestige = false });
        Assert.Equal(stars + 0.35, value(true), 6);
        Assert.Equal(stars + 0.1, value(false), 6);

        // Time stands still while combat is paused.
        CombatManager.instance.CombatPaused = true;
        TestGame.Seconds(3);
        Assert.Equal(stars + 0.35, value(true), 6);
        CombatManager.instance.CombatPaused = false;
        // 1.5 seconds of running combat is still within the 2-second duration; the next 1.5
        // seconds make 3 and end the timed boost.
        TestGame.Seconds(1.5);
        Assert.Equal(stars + 0.35, value(true), 6);
        TestGame.Seconds(1.5);
        Assert.Equal(stars + 0.1, value(true), 6);

        // A prestige clears the boosts it clears, not the persistent one.
        boosts.ClearBoosts(false);
        // The expected value is the persistent boost alone, with nothing of the starting value
        // left.
        Assert.Equal(0.1, value(true), 6);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void SavableBoostsSurviveASaveAndLoad()
    {
        // A fresh folder holds this test's save, which the second boot reads again.
        string folder = TestGame.NewFolder();
        TestGame.Boot(folder);
        double before = BoostManager.instance.GetConstantValue("bonus_knockout_cash");
        // The dialog serves only to create the Jeritron boost; its node is never switched on.
        Boost jeritron = Node("JeritronDialog", null, false).AddComponent<JeritronDialog>().CreateJeritronBoost();
        TestGame.Seconds(5);
        double elapsed = jeritron.TimeElapsed;
        // Five seconds ran, but only four are required of the elapsed time.
        Assert.True(elapsed >= 4);
        // Quitting ends this run; the next boot on the same folder must find the boost as it was
        // saved.
        EngineLoop.Quit();

        TestGame.Boot(folder);
        Boost loaded = BoostManager.instance.GetRunningBoost(JeritronDialog.BoostCategory, JeritronDialog.BoostId, "bonus_knockout_cash");
        Assert.Equal(jeritron.Amount, loaded.Amount);
        Assert.Equal(jeritron.Duration, loaded.Duration);
        // Elapsed time resumes where it stopped, allowing up to one more second for the restart.
        Assert.InRange(loaded.TimeElapsed, elapsed, elapsed + 1);
        // The restored boost counts again: its amount is back on top of the starting value.
        Assert.Equal(before + jeritron.Amount, BoostManager.instance.GetConstantValue("bonus_knockout_cash"), 6);
        Assert.Contains(loaded, GameManager.instance.savableBoosts);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void RollsTakeTheListsTablesInTurnAndNeverAZeroWeightRow()
    {
        TestGame.Boot();
        LootTableManager loot = LootTableManager.instance;
        // free_pack: table a holds whole cards and no shards, table b shards and no whole cards.
        Loot rigged = new Loot(LootType.Shard, "bayley", 7, 0);
        // A rigged loot comes back as the very next roll of free_pack.
        loot.RigOneLoot(rigged);
        Assert.Equal(rigged, loot.RollLoot("free_pack", 1, false)[0]);
        Loot[] rolls = Enumerable.Range(0, 40).Select(i => loot.RollLoot("free_pack", 1, false)[0]).ToArray();
        // The tables take turns: every shard falls on one parity of turns, every whole card on the other.
        Func<LootType, int[]> turns = type => Enumerable.Range(0, rolls.Length).Where(i => rolls[i].type == type).Select(i => i % 2).Distinct().ToArray();
        Assert.Single(turns(LootType.Shard));
        Assert.Single(turns(LootType.Teammate));
        Assert.NotEqual(turns(LootType.Shard)[0], turns(LootType.Teammate)[0]);
        Assert.DoesNotContain(rolls, r => r.name == "triple_h");
    }

    [Fact]
    public void LootRolledButNotYetRevealedIsGrantedAfterARestart()
    {
        string folder = TestGame.NewFolder();
        BootToMainScene(folder);
        // A rigged kofi_kingston card, plus 100 gold for one premium_pack.
        LootTableManager.instance.RigOneLoot(new Loot(LootType.Teammate, "kofi_kingston", 1, 0));
        InventoryManager.instance.ChangeInventory("gold", 100);
        Assert.True(InventoryManager.instance.PurchasePackage(InventoryManager.instance.packages["premium_pack"]));
        // The card is rolled, but because its reveal is not tapped through, it is not yet granted.
        Assert.False(TeammateManager.instance.TeammateForIdentifier("kofi_kingston").IsUnlocked());
        // The game quits before the reveal finishes; the second boot on this folder must grant the
        // card by itself.
        EngineLoop.Quit();

        TestGame.Boot(folder);
        Assert.True(TeammateManager.instance.TeammateForIdentifier("kofi_kingston").IsUnlocked());
    }

    [Fact]
    public void SkippingAPackGrantsEveryCardLeft()
    {
        RevealCardDialog reveal = BootToMainScene();
        string[] names = { "big_cass", "bayley", "kofi_kingston", "john_cena", "triple_h" };
        foreach (string name in names)
        {
            LootTableManager.instance.RigOneLoot(new Loot(LootType.Teammate, name, 1, 0));
        }
        // 450 gold for premium_pack_x5.
        InventoryManager.instance.ChangeInventory("gold", 450);
        Assert.True(InventoryManager.instance.PurchasePackage(InventoryManager.instance.packages["premium_pack_x5"]));
        TestGame.Seconds(3);
        // The skip button is searched for among inactive children too, then asserted to be
        // showing, so it must be live after three seconds.
        Button skip = reveal.GetComponentsInChildren<Button>(true).First(b => b.name == "Skip");
        Assert.True(skip.gameObject.activeInHierarchy);
        // Skipping must grant all five cards, including those not yet turned; the reveal is then
        // tapped through to close it.
        skip.onClick.Invoke();
        TestGame.Seconds(3);
        Assert.All(names, name => Assert.True(TeammateManager.instance.TeammateForIdentifier(name).IsUnlocked()));
        TapThrough(reveal);
        Assert.Empty(TestGame.Exceptions);
    }

    // The shop as the scene holds it: its scroll and content, the category, free-cards and boost prefabs.
    static ShopPanel Shop()
    {
        GameObject root = Node("ShopPanel", null, false);
        // The scroll's first child is the content; the tests reach the sections through that
        // index.
        GameObject scroll = Holder("Scroll", root, typeof(ScrollRect));
        GameObject content = Node("Content", scroll);
        Node("Placeholder", content);
        ShopPanel shop = root.AddComponent<ShopPanel>();
        // Wire sets a field by name; the shop places its sections under this content rect.
        Wire(shop, "packContentRect", (RectTransform)content.transform);
        GameObject free = Asset("FreeCards");
        GameObject card = Node("Card", free);
        Fill(card.AddComponent<FreeCardPanel>());
        Fill(Holder("PackName", card, typeof(CardPackNameContainer)).GetComponent<CardPackNameContainer>());
        Fill(Node("Timer", free).AddComponent<FreeCardsTimer>());
        // The section prefabs are built here: free cards, boosts, and a pack category whose grid
        // makes card-pack and package buttons and whose Deals node holds the promo prefab.
        Wire(shop, "freeCardsPrefab", free.AddComponent<FreeCardsCategoryWidget>());
        Wire(shop, "boostItemPrefab", Asset("Boosts"));
        GameObject category = Asset("PackCategory");
        Child<Text>(category, "Title");
        GameObject grid = Holder("Packs", category, typeof(GridLayoutGroup));
        PackCategoryContentPanel packs = grid.AddComponent<PackCategoryContentPanel>();
        GameObject packButton = Asset("CardPackButton");
        Fill(packButton.AddComponent<CardPackButton>(), 1, "purchaseDialog");
        Wire(packs, "packButtonPrefab", packButton);
        GameObject packageButton = Asset("PackageButton");
        packageButton.AddComponent<Button>();
        Fill(packageButton.AddComponent<PackageButton>(), 0);
        Wire(packs, "packageButtonPrefab", packageButton);
        SpecialDealPanel deals = Node("Deals", category).AddComponent<SpecialDealPanel>();
        GameObject promo = Asset("Promo");
        Holder("Viewport", promo);
        PromoPackagePanel promoPanel = Fill(promo.AddComponent<PromoPackagePanel>(), 1, "cardContainer", "cardPreviewPrefab");
        // The viewport added above is the promo's first child, so the cards go inside it.
        Wire(promoPanel, "cardContainer", Node("Cards", promo.transform.GetChild(0).gameObject));
        Wire(promoPanel, "cardPreviewPrefab", Fill(Asset("CardPreview").AddComponent<CardPreview>()));
        // Wire returns what it was given, so both timer sprites are set in one chain; Blue and Red
        // are the names the special-deal test checks.
        Wire(Wire(promoPanel, "timerBackgroundBlue", Resources.Load<Sprite>("Blue")), "timerBackgroundRed", Resources.Load<Sprite>("Red"));
        Wire(deals, "promoPrefab", promoPanel);
        Wire(shop, "packCategoryPrefab", category.AddComponent<PackCategoryWidget>());
        return shop;
    }

    // A scheduled package's first slot not yet ended (live or next).
    static SchedulerItem Slot(string package)
    {
        return InventoryManager.instance.scheduledPackages.First(s => s.identifier == package);
    }

    // The package a shop tile or the pack dialog holds (a private field).
    static Package PackOf(Component c)
    {
        return Field<Package>(c, "pack");
    }

    static Package[] Shown(PackCategoryWidget section)
    {
        // Card-pack buttons come first, then package buttons, then promos, so an expected array
        // checks order only within each kind.
        return section.GetComponentsInChildren<CardPackButton>().Select(PackOf).Concat(section.GetComponentsInChildren<PackageButton>().Select(PackOf))
            .Concat(section.GetComponentsInChildren<PromoPackagePanel>().Select(p => p.pack)).ToArray();
    }

    [Fact]
    public void TheShopListsItsSectionsInOrderAndASpecialDealOnlyWhileItsSlotIsLive()
    {
        BootToMainScene();
        SchedulerItem deal = Slot("starter_deal");
        // One minute past the deal's end, so the deal is not live when the shop is built.
        Clock(deal.end.AddMinutes(1));
        ShopPanel shop = Shop();
        shop.gameObject.SetActive(true);
        TestGame.Frames(2);
        Transform content = shop.GetComponentInChildren<ScrollRect>().transform.GetChild(0);
        // Six sections under the content: free cards first and boosts at index 4, with pack
        // categories at 1, 2, 3 and 5.
        Assert.Equal(6, content.childCount);
        Assert.NotNull(content.GetChild(0).GetComponent<FreeCardsCategoryWidget>());
        // Only the first six letters are compared, so any suffix on the copy's name doesn't
        // matter.
        Assert.Equal("Boosts", content.GetChild(4).name.Substring(0, 6));
        Func<int, PackCategoryWidget> section = i => content.GetChild(i).GetComponent<PackCategoryWidget>();
        Func<string, Package> pack = id => InventoryManager.instance.packages[id];
        // Section 1 holds the special deals, which stay hidden while no slot is live.
        Assert.False(section(1).gameObject.activeSelf);
        Assert.Equal(new[] { pack("event_pack_1") }, Shown(section(2)));
        Assert.Equal(new[] { pack("premium_pack"), pack("premium_pack_x5") }, Shown(section(3)));
        Assert.Equal(new[] { pack("gold_small"), pack("gold_medium"), pack("gold_large") }, Shown(section(5)));
        // The guide finds the premium-pack section by its key.
        Assert.Same(section(3), GuideManager.instance.ComponentForKey("PackCategoryWidget"));

        // The deal's slot opens: within a second the special deals show it with its time left.
        Clock(deal.start.AddMinutes(1));
        TestGame.Seconds(1.2);
        Assert.True(section(1).gameObject.activeSelf);
        PromoPackagePanel promo = section(1).GetComponentInChildren<PromoPackagePanel>();
        Assert.Same(pack("starter_deal"), promo.pack);
        // The label shows the slot's length less 61 seconds; for a one-hour slot, that is the time
        // string for 3539 seconds.
        Assert.Equal(StringFormatter.TimeStringForSeconds((int)(deal.end - deal.start).TotalSeconds - 61, true),
            promo.GetComponentsInChildren<Text>().First(t => t.name == "timerLabel").text);
        Assert.Equal(new[] { pack("event_pack_1") }, Shown(section(2)));

        Clock(deal.end.AddMinutes(1));
        TestGame.Seconds(1.2);
        Assert.False(section(1).gameObject.activeSelf);
        Assert.Empty(TestGame.Exceptions);
    }

    // An IAP overlay as a screen holds it: the controller and its (hidden) overlay.
    static GameObject Overlay(GameObject screen)
    {
        GameObject overlay = Node("IAPOverlay", screen);
        // The IAP widget controller is given this overlay, a child of the screen, to show while a
        // purchase is under way.
        Wire(Node("IAPWidget", screen).AddComponent<IAPPurchaseWidgetController>(), "widget", overlay);
        return overlay;
    }

    [Fact]
    public void ASpecialDealIsGrantedOnlyWhenPaidWithTheTopOverlayShownMeanwhile()
    {
        RevealCardDialog reveal = BootToMainScene();
        SchedulerItem deal = Slot("starter_deal");
        // One minute into the deal's slot, so the shop shows the deal live.
        Clock(deal.start.AddMinutes(1));
        ShopPanel shop = Shop();
        GameObject shopOverlay = Overlay(shop.gameObject);
        shop.gameObject.SetActive(true);
        TestGame.Frames(2);
        // A second screen, built after the shop, with its own overlay.
        GameObject dialog = Node("Dialog");
        GameObject dialogOverlay = Overlay(dialog);
        TestGame.Frames(2);
        PromoPackagePanel promo = shop.GetComponentInChildren<PromoPackagePanel>();
        Button buy = promo.GetComponentsInChildren<Button>().First(b => b.name == "buyButton");
        Package starter = promo.pack;
        double gold = InventoryManager.instance.InventoryOfItem("gold");
        var overlays = new System.Collections.Generic.List<(bool, bool)>();
        // Records which overlays are showing at the moment of payment, then refuses the payment.
        AppStore.StoreService.TestPurchaseHook = product =>
        {
            overlays.Add((shopOverlay.activeSelf, dialogOverlay.activeSelf));
            return false;
        };
        try
        {
            // Unpaid: nothing granted; only the overlay of the screen on top showed, and it hides again.
            buy.onClick.Invoke();
            // One payment was asked for, inside the click, with only the dialog's overlay up;
            // afterwards that overlay hides again.
            Assert.Equal(new[] { (false, true) }, overlays);
            Assert.False(dialogOverlay.activeSelf);
            Assert.Equal(gold, InventoryManager.instance.InventoryOfItem("gold"));
            Assert.False(reveal.gameObject.activeSelf);

            // The dialog closes: the shop's overlay is on top; paid, the deal's gold and cards come and it sells out.
            dialog.SetActive(false);
            AppStore.StoreService.TestPurchaseHook = product =>
            {
                overlays.Add((shopOverlay.activeSelf, dialogOverlay.activeSelf));
                return product == starter.gpIAPIdentifier;
            };
            buy.onClick.Invoke();
        }
        finally
        {
            AppStore.StoreService.TestPurchaseHook = null;
        }
        // The second payment saw the shop's overlay up and the dialog's overlay down.
        Assert.Equal((true, false), overlays[1]);
        Assert.False(shopOverlay.activeSelf);
        // The starter deal yields 300 gold along with cards, which the reveal shows.
        Assert.Equal(gold + 300, InventoryManager.instance.InventoryOfItem("gold"));
        Assert.True(reveal.gameObject.activeSelf);
        TapThrough(reveal);
        // Sold out after one purchase: the buy button is off and the sold-out sash shows.
        Assert.True(InventoryManager.instance.IsPackageSoldOut(starter));
        Assert.False(buy.interactable);
        Assert.True(promo.GetComponentsInChildren<Image>(true).First(i => i.name == "soldOutSash").gameObject.activeSelf);

        // The timer turns red once the time left is within the configured threshold.
        Image timer = promo.GetComponentsInChildren<Image>().First(i => i.name == "timerBackground");
        Assert.Equal("Blue", timer.sprite.name);
        // end − threshold + 60 leaves threshold − 60 seconds; with a 3600-second threshold, 3540
        // seconds are left, inside it.
        Clock(deal.end.AddSeconds(-ConfigManager.instance.LimitedTimePackAlmostGone + 60));
        TestGame.Seconds(1.2);
        Assert.Equal("Red", timer.sprite.name);
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void AnEventPackageShowsExampleCardsOrItsBundleAndALootPackOpensThePackDialog()
    {
        BootToMainScene();
        GameObject root = Node("EventPackagePanel", null, false);
        EventPackagePanel panel = Fill(root.AddComponent<EventPackagePanel>(), 1, "packageYieldItemPrefab");
        GameObject item = Asset("PackageYieldItem");
        Child<Image>(item, "Icon");
        Child<Text>(item, "Label");
        Wire(panel, "packageYieldItemPrefab", item);
        PurchasePackDialog dialog = Dialog<PurchasePackDialog>(null, "shopPanel");
        GameController.instance.purchasePackDialog = dialog;
        root.SetActive(true);
        TestGame.Frames(1);
        // Finds a descendant by name, including inactive ones, so a hidden container is still
        // found.
        Func<string, Transform> container = name => root.GetComponentsInChildren<Transform>(true).First(t => t.name == name);

        // A loot pack: three of its table's cards as examples; buying opens the pack dialog on it.
        panel.SetPack(InventoryManager.instance.packages["event_pack_1"]);
        TestGame.Frames(1);
        // Three example cards from the pack's table are shown, and the bundle container stays
        // hidden.
        Assert.Equal(3, container("packContentsContainer").GetComponentsInChildren<CardPanel>().Length);
        Assert.False(container("bundleContentsContainer").gameObject.activeSelf);
        panel.GetComponentsInChildren<Button>().First(b => b.name == "buyButton").onClick.Invoke();
        TestGame.Frames(2);
        Assert.True(dialog.gameObject.activeSelf);
        // The dialog opens on the same package the panel shows.
        Assert.Same(panel.pack, PackOf(dialog));

        // A bundle shows its yields as cards; a new pack replaces the last one's contents.
        Transform bundle = container("bundleContentsContainer");
        panel.SetPack(InventoryManager.instance.packages["gold_small"]);
        // Destroy takes effect at the end of a frame, so one frame passes before the old contents
        // are counted.
        TestGame.Frames(1);
        Assert.True(bundle.gameObject.activeSelf);
        Assert.Equal(0, container("packContentsContainer").childCount);
        // IsType needs the exact type: gold yields show as HardCurrencyPanel.
        Assert.IsType<HardCurrencyPanel>(bundle.GetComponentInChildren<CardPanel>());
        panel.SetPack(InventoryManager.instance.packages["jeritron_upgrade"]);
        TestGame.Frames(1);
        // One child only: the gold card from the previous pack is gone, and the jeritron_upgrade
        // yield is a CurrencyPanel.
        Assert.Equal(1, bundle.childCount);
        Assert.IsType<CurrencyPanel>(bundle.GetComponentInChildren<CardPanel>());
        Assert.Empty(TestGame.Exceptions);
    }

    [Fact]
    public void TheRevealsCardInfoShowsATeammatesTypeAndStarsButNoneForCurrency()
    {
        RevealCardDialog reveal = BootToMainScene();
        // These parts are looked up before any reveal has run, so inactive children are included.
        CardInfoPanel info = reveal.GetComponentInChildren<CardInfoPanel>(true);
        StarContainer stars = info.GetComponentInChildren<StarContainer>(true);
        Node("Star", stars.gameObject);
        Image type = info.GetComponentsInChildren<Image>(true).First(i => i.name == "typeIcon");
        Teammate cass = TeammateManager.instance.TeammateForIdentifier("big_cass");
        // 200 gold pays for two premium_pack purchases of 100 each: 200, then 100, then 0.
        InventoryManager.instance.ChangeInventory("gold", 200);
        Package pack = InventoryManager.instance.packages["premium_pack"];

        LootTableManager.instance.RigOneLoot(new Loot(LootType.Teammate, "big_cass", 1, 0));
        InventoryManager.instance.PurchasePackage(pack);
        TestGame.Seconds(3);
        Assert.True(type.gameObject.activeSelf);
        // The type icon's sprite is named after the teammate's CombatantTypeId.
        Assert.Equal("icon-type-" + cass.CombatantTypeId, type.sprite.name);
        Assert.True(stars.gameObject.activeSelf);
        Assert.NotEmpty(stars.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Star")));
        TapThrough(reveal);

        // Five gold as the next roll: a currency card shows neither a type icon nor stars.
        LootTableManager.instance.RigOneLoot(new Loot(LootType.HardCurrency, "gold", 5, 0));
        InventoryManager.instance.PurchasePackage(pack);
        TestGame.Seconds(3);
        Assert.False(type.gameObject.activeSelf);
        Assert.False(stars.gameObject.activeSelf);
        TapThrough(reveal);
        Assert.Empty(TestGame.Exceptions);
    }
}
