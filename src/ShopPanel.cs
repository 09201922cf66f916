/*
 * Builds the shop's scrolling content once, in this child order: free cards, special deals, timed
 * packages, one widget per card-pack subcategory, boosts, then gold bars. Update re-feeds the two
 * timed widgets once a second with fresh package lists. SetScroll returns the scroll view to the
 * top after the first build and on every later enable. OnEnable also starts store initialization
 * if it has not happened yet.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using I2.Loc;

public class ShopPanel : MonoBehaviour {

    [SerializeField]
    protected RectTransform packContentRect;

    [SerializeField]
    protected PackCategoryWidget packCategoryPrefab;

    [SerializeField]
    protected GameObject boostItemPrefab;

    [SerializeField]
    public PurchasePackDialog purchasePackDialog;
    
    [SerializeField]
    private FreeCardsCategoryWidget freeCardsPrefab;
    private FreeCardsCategoryWidget freeCardsWidget;

    private PackCategoryWidget timedPackageWidget;
    private PackCategoryWidget specialDealsWidget;
    private ScrollRect _scrollRect;
    /// <summary>
    /// Set at the end of Start so that OnEnable can tell first activation apart from a later
    /// re-enable.
    /// </summary>
    private bool started;
    private float elapsed;
    private List<PackCategoryWidget> packCategories;

    private void Awake() {
        _scrollRect = GetComponentInChildren<ScrollRect>();
        // Clears any children already under the content rect before Start adds the widgets.
        packContentRect.DestroyAllChildren();
    }

    void Start() {
        freeCardsWidget = Instantiate(freeCardsPrefab);
        freeCardsWidget.transform.SetParent(packContentRect, false);
        
        specialDealsWidget = Instantiate(packCategoryPrefab);
        specialDealsWidget.gameObject.SetActive(true);
        specialDealsWidget.transform.SetParent(packContentRect, false);
        // Both timed widgets query "special_deal". Only the boolean argument separates the two
        // lists, and the third SetContent argument differs.
        specialDealsWidget.SetContent("Panels/Shop/Subcategories/special_deal", InventoryManager.instance.GetTimedPackages("special_deal", false), true);

        timedPackageWidget = Instantiate(packCategoryPrefab);
        timedPackageWidget.gameObject.SetActive(true);
        timedPackageWidget.transform.SetParent(packContentRect, false);
        timedPackageWidget.SetContent("Panels/Shop/Subcategories/timed_package", InventoryManager.instance.GetTimedPackages("special_deal", true), false);

        // add card/chest packs widgets
        var packs = InventoryManager.instance.PackagesByCategory("card_pack");
        // Groups card packs by Subcategory, with null grouped under "no_category". Widgets are
        // created in the dictionary's enumeration order.
        var packByCategory = new Dictionary<string, List<Package>>();
        for(var i = 0; i < packs.Count; i++) {
            var pack = packs[i];
            var key = pack.Subcategory ?? "no_category";
            List<Package> categoryList;
            if(!packByCategory.TryGetValue(key, out categoryList)) {
                categoryList = new List<Package>();
                packByCategory[key] = categoryList;
            }
            categoryList.Add(pack);
        }

        var categories = new List<string>(packByCategory.Keys);
        for(int i = 0; i < categories.Count; ++i) {
            var widget = Instantiate(packCategoryPrefab);
            widget.gameObject.SetActive(true);
            widget.transform.SetParent(packContentRect, false);
            widget.SetContent("Panels/Shop/Subcategories/" + categories[i], packByCategory[categories[i]], false);
            // Only the "card_packs" widget, together with the scroll and content rects, is
            // registered with GuideManager.
            if(categories[i] == "card_packs") {
                GuideManager.instance.SetComponentForKey("PackScrollRect", _scrollRect, true);
                GuideManager.instance.SetComponentForKey("PackContentRect", packContentRect, true);
                GuideManager.instance.SetComponentForKey("PackCategoryWidget", widget, true);
            }
        }
        
        var boosts = Instantiate(boostItemPrefab);
        boosts.gameObject.SetActive(true);
        boosts.transform.SetParent(packContentRect, false);

        var goldWidget = Instantiate(packCategoryPrefab);
        goldWidget.gameObject.SetActive(true);
        goldWidget.transform.SetParent(packContentRect, false);
        goldWidget.SetContent("Panels/Shop/Subcategories/gold_bars", InventoryManager.instance.PackagesByCategory("gold"), false);

        StartCoroutine(SetScroll());
        started = true;
    }

    void Update() {
        elapsed += Time.deltaTime;
        if(elapsed >= 1f) {
            // The counter resets to 0 rather than subtracting 1, so the fraction of a frame past
            // one second is dropped.
            elapsed = 0;
            specialDealsWidget.SetContent("Panels/Shop/Subcategories/special_deal", InventoryManager.instance.GetTimedPackages("special_deal", false), true);
            timedPackageWidget.SetContent("Panels/Shop/Subcategories/timed_package", InventoryManager.instance.GetTimedPackages("special_deal", true), false);
        }
    }

    private IEnumerator SetScroll() {
        if(!started) {
            // When Start launches this, started is still false, so the reset waits one frame until
            // the widgets exist.
            yield return null;
        }

        if(_scrollRect != null) {
            _scrollRect.verticalNormalizedPosition = 1;
        }
    }

    void OnEnable() {
        // The first enable comes before Start and is skipped here; Start runs SetScroll itself.
        if(started) {
            StartCoroutine(SetScroll());
        }
        
        if(!IAPManager.instance.IsInitialized()) {
            IAPManager.instance.InitializePurchasing();
        }
    }

    private void CloseButtonPressed() {
        // Activates the shop tab on the bottom menu with no open context.
        SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Shop, BottomMenu.OpenContext.None);
    }
}
