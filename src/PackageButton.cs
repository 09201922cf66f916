/*
 * Shows one Package as a shop tile with its name, price, yield, icon, sash and countdown, and buys
 * one unit when the tile is clicked. SetPack stores the package and UpdatePack fills every widget
 * from it. Later refreshes come from InventoryManager's purchase events and IAPManager's
 * initialized event; Start subscribes to them and OnDestroy removes them. The pointer handlers
 * only set flags, and Update turns those flags into a scale change once per change. soldOut and
 * purchaseInProgress are shared by the refresh path, the click path and the gold animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;

public class PackageButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {

    /// <summary>
    /// Sash identifiers that SetSash compares against pack.SashText. Any other value, including
    /// null, hides the sash.
    /// </summary>
    public const string BEST_VALUE = "best_value";
    public const string MOST_POPULAR = "most_popular";
    public const string SOLD_OUT = "sold_out";
    public const string RECOMMENDED = "recommended";
    public const string JUST_ENOUGH = "just_enough";

    /// <summary>
    /// Localization terms written to sashText. In SetSash, RECOMMENDED reuses the best-value sprite
    /// and JUST_ENOUGH reuses the most-popular sprite.
    /// </summary>
    private const string BEST_VALUE_TERM = "Panels/Shop/Sash/BestValue";
    private const string MOST_POPULAR_TERM = "Panels/Shop/Sash/MostPopular";
    private const string SOLD_OUT_TERM = "Panels/Shop/Sash/SoldOut";
    private const string RECOMMENDED_TERM = "Panels/Shop/Sash/Recommended";
    private const string JUST_ENOUGH_TERM = "Panels/Shop/Sash/JustEnough";

    [SerializeField]
    private Text nameLabel;

    [SerializeField]
    private Text priceLabel;

    [SerializeField]
    private Image priceCurrencyIcon;

    [SerializeField]
    private Text yieldLabel;

    [SerializeField]
    private Image yieldCurrencyIcon;

    [SerializeField]
    private Text timerLabel;

    [SerializeField]
    private Image sashImage;

    [SerializeField]
    private Text sashText;

    [SerializeField]
    private Sprite soldOutSprite;

    [SerializeField]
    private Sprite bestValueSprite;

    [SerializeField]
    private Sprite mostPopularSprite;

    [SerializeField]
    private Image image;

    [SerializeField]
    private Button buyButton;

    private Package pack;
    /// <summary>
    /// Last remaining time written to timerLabel. Update compares only its Seconds component, so
    /// the label is rewritten once per second instead of every frame.
    /// </summary>
    private TimeSpan currentDisplayedTime = TimeSpan.MinValue;

    private bool isPressed;
    private bool isOver;
    /// <summary>
    /// Set by the pointer handlers so that Update touches localScale only after the press or hover
    /// state changes.
    /// </summary>
    private bool isDirty;

    /// <summary>
    /// Cached from IsPackageSoldOut in UpdatePack. It blocks the press scale, the buy button and
    /// PurchasePackage.
    /// </summary>
    private bool soldOut;

    /// <summary>
    /// True only between a click on this tile and the next purchased or failed event. The gold
    /// animation therefore runs only for purchases started from this tile.
    /// </summary>
    private bool purchaseInProgress;

    void Start() {
        // These subscriptions live from Start to OnDestroy, so the handlers still run while the
        // tile is disabled.
        InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed += OnPackagePurchaseFailed;

        GetComponent<Button>().onClick.AddListener(PurchasePackage);

        // IAP prices may be unknown until the store initializes, so IAP packs refresh once it
        // reports ready.
        IAPManager.instance.OnIAPInitialized += OnIAPInitialized;
    }

    void OnIAPInitialized() {
        // The event can fire before SetPack, so a null pack is skipped. Non-IAP prices do not
        // depend on the store.
        if(pack != null && pack.IsIAP()) {
            UpdatePack();
        }
    }

    void OnEnable() {
        // Re-evaluates the buy button each time the tile is shown. Before SetPack, pack is null
        // and nothing changes.
        UpdateAffordability();
    }

    void OnDestroy() {

        InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed -= OnPackagePurchaseFailed;
        IAPManager.instance.OnIAPInitialized -= OnIAPInitialized;
    }

    /// <summary>
    /// Pressing or releasing always needs a redraw.
    /// </summary>
    public void OnPointerDown(PointerEventData data) {

        isPressed = true;
        isDirty = true;
    }

    public void OnPointerUp(PointerEventData data) {

        isPressed = false;
        isDirty = true;
    }

    /// <summary>
    /// Entering or leaving changes the scale only while the pointer is held, so only then is the
    /// tile marked dirty.
    /// </summary>
    public void OnPointerEnter(PointerEventData data) {

        isOver = true;
        if(isPressed) {
            isDirty = true;
        }
    }

    public void OnPointerExit(PointerEventData data) {

        isOver = false;
        if(isPressed) {
            isDirty = true;
        }
    }

    void Update() {

        if(isDirty) {
            isDirty = false;
            // Shrinks the tile to 95% only while the pointer is held down over it and the pack is
            // not sold out. Every other combination restores full scale.
            if(isPressed && isOver && !soldOut) {
                transform.localScale = new Vector3(0.95f, 0.95f, 1f);
            } else {
                transform.localScale = Vector3.one;
            }
        }

        if(pack != null && pack.HasExpiration()) {
            // Remaining time is the expiration minus the backend clock. For example, an expiration
            // 90 s ahead gives 00:01:30.
            var timeLeft = pack.Expiration().Subtract(BackendManager.instance.GetTime(true, true));
            if(currentDisplayedTime.Seconds != timeLeft.Seconds) {
                // The cast to int drops fractions. For example, 89.7 s is formatted as 89 seconds.
                timerLabel.text = StringFormatter.TimeStringForSeconds((int)timeLeft.TotalSeconds, false);
                currentDisplayedTime = timeLeft;
            }
        }
    }

    private void UpdateAffordability() {
        if(pack != null) {
            // IAP packs and real-money packs (Revenue > 0) are clickable whenever they are not
            // sold out. Other packs need at least CostAmount of CostCurrency in inventory; for
            // example, a cost of 500 against a balance of 499 disables the button.
            buyButton.interactable = !soldOut &&
                (pack.IsIAP() || pack.Revenue > 0 ||
                InventoryManager.instance.InventoryOfItem(pack.CostCurrency, true) >= pack.CostAmount);
        }
    }

    public void SetPack(Package pack) {
        this.pack = pack;
        UpdatePack();
    }

    /// <summary>
    /// Requires a non-null pack. It rewrites every widget, so SetPack, IAP init and purchases of
    /// this pack all share this one path.
    /// </summary>
    private void UpdatePack() {
        nameLabel.GetComponent<Localize>().SetTerm(pack.GetNameTerm());

        // Price source, in order: the store's localized string for IAP packs, then Revenue in
        // cents, then a soft-currency cost.
        if(pack.IsIAP()) {
            priceLabel.text = IAPManager.instance.PriceForPackage(pack);
            priceCurrencyIcon.gameObject.SetActive(false);
        } else if(pack.Revenue > 0) {
            // Revenue is in cents, so 499 becomes 4.99 and is formatted with the current culture's
            // currency pattern.
            priceLabel.text = String.Format("{0:C}", pack.Revenue / 100.0F);
            priceCurrencyIcon.gameObject.SetActive(false);
        } else {
            priceCurrencyIcon.gameObject.SetActive(true);
            priceLabel.text = InventoryManager.instance.FormatValueString(pack.CostAmount);
            // Only gold and coin pick an icon. Any other currency keeps whatever sprite the icon
            // already had.
            if(pack.CostCurrency.Equals("gold")) {
                priceCurrencyIcon.sprite = SpriteManager.instance.goldSprite;
            } else if(pack.CostCurrency.Equals("coin")) {
                priceCurrencyIcon.sprite = SpriteManager.instance.cashSprite;
            }
        }

        // The yield is drawn only when the pack yields exactly one currency. Otherwise the yield
        // label and icon keep their previous contents.
        if(pack.Yield.Count == 1) {
            var yieldKeys = new List<string>(pack.Yield.Keys);
            var yieldKey = yieldKeys[0];
            if(yieldKey.Equals("gold")) {
                yieldCurrencyIcon.sprite = SpriteManager.instance.goldSprite;
            } else if(yieldKey.Equals("coin")) {
                yieldCurrencyIcon.sprite = SpriteManager.instance.cashSprite;
            }
            yieldLabel.text = InventoryManager.instance.FormatValueString(pack.Yield[yieldKey]);
        }

        ((RectTransform)nameLabel.transform).sizeDelta = new Vector2(0, timerLabel.gameObject.activeInHierarchy ? 30 : 60);
        
        // soldOut must be refreshed before UpdateAffordability, which reads it.
        soldOut = InventoryManager.instance.IsPackageSoldOut(pack);
        UpdateAffordability();

        // Sold out overrides the pack's configured sash.
        SetSash(soldOut ? SOLD_OUT : pack.SashText);

        image.sprite = SpriteManager.instance.GetSprite(pack.IconName);
    }

    public void SetSash(string sashType) {
        if(sashType == BEST_VALUE) {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = bestValueSprite;
            sashText.GetComponent<Localize>().SetTerm(BEST_VALUE_TERM);
        } else if(sashType == MOST_POPULAR) {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = mostPopularSprite;
            sashText.GetComponent<Localize>().SetTerm(MOST_POPULAR_TERM);
        } else if(sashType == RECOMMENDED) {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = bestValueSprite;
            sashText.GetComponent<Localize>().SetTerm(RECOMMENDED_TERM);
        } else if(sashType == JUST_ENOUGH) {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = mostPopularSprite;
            sashText.GetComponent<Localize>().SetTerm(JUST_ENOUGH_TERM);
        } else if(sashType == SOLD_OUT) {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = soldOutSprite;
            sashText.GetComponent<Localize>().SetTerm(SOLD_OUT_TERM);
        } else {
            sashImage.gameObject.SetActive(false);
        }
    }

	public void PurchasePackage() {
        // A sold-out tile ignores clicks entirely, with no sound.
        if(!soldOut) {
            AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
            // An IAP pack also needs CanMakeIAPPurchase. If that fails, only the tap sound plays
            // and purchaseInProgress stays false. The result arrives later through
            // OnPackagePurchased or OnPackagePurchaseFailed.
            if(!pack.IsIAP() || GameManager.instance.CanMakeIAPPurchase()) {
                purchaseInProgress = true;
                InventoryManager.instance.PurchasePackage(pack, 1);
            }
        }
	}

    public void OnPackagePurchased(Package package, int count) {
        if(this.pack == package) {
            // The gold fly-in plays only for a gold-category pack, inside a ShopPanel, and bought
            // from this tile. UpdatePack runs before the flag is cleared; a purchase of another
            // package only re-checks affordability, because balances may have changed.
            if(pack.Category.Equals("gold") && GetComponentInParent<ShopPanel>() != null && purchaseInProgress) {
                StartCoroutine(PresentGold());
            }
            UpdatePack();
            purchaseInProgress = false;
        } else {
            UpdateAffordability();
        }
    }

    public void OnPackagePurchaseFailed(Package package, bool userCancelled) {
        // This handler clears the flag for a failure of any package, not just this one.
        purchaseInProgress = false;
    }

    public IEnumerator PresentGold() {
        // Requires a "gold" entry in Yield; without one, the indexer throws KeyNotFoundException.
        // The negative redeem here and the positive redeem in the animation callback use the same
        // amount.
        var gold = pack.Yield["gold"];
        InventoryManager.instance.RedeemPendingCurrency("gold", -gold, false, 8);
        yield return new WaitForSeconds(0.1f);

        var strength = 2f;
        // Strength grows with Revenue in cents. For example, 1999 gives 5, and the callback then
        // passes RoundToInt(8 × 5) = 40; anything below 999 keeps 2, which gives 16.
        if(pack.Revenue >= 9999) {
            strength = 10f;
        } else if(pack.Revenue >= 4999) {
            strength = 7f;
        } else if(pack.Revenue >= 1999) {
            strength = 5f;
        } else if(pack.Revenue >= 999) {
            strength = 3f;
        }

        var goldCounter = GetComponentInParent<ShopPanel>().GetComponentInChildren<HardCurrencyContainer>();
        var goldConfig = new FloatingCurrencyConfig();
        goldConfig.type = FloatingCurrency.FloatingCurrencyType.Gold;
        goldConfig.startPosition = transform.position;
        goldConfig.destination = goldCounter.CurrencyIcon.transform.position;
        goldConfig.relativeStrength = strength;
        goldConfig.callback = delegate {
            InventoryManager.instance.RedeemPendingCurrency("gold", gold, true, Mathf.RoundToInt(8f * strength));
        };
        goldConfig.desiredZ = -0.1f;
        goldConfig.burstRadius = 1.5f;
        GameController.instance.PresentCurrencyAnimation(goldConfig);
    }
}
