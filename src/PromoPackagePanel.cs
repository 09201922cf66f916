/*
 * Shows one Package as a promo card with name, description, price, background art, gold yield, a
 * countdown and a sliding row of featured loot cards. Sold-out cards are greyed out and show a
 * sash. SetPack, purchases of this pack and any asset-bundle load all rebuild the card through
 * UpdatePack, and IAP initialization re-prices it through UpdatePackPricing. Update redraws the
 * timer once per whole second and pans the card row back and forth whenever it is wider than its
 * parent. Clicks open the pack dialog for loot-drop-only packs or buy packs that mix a loot drop
 * with other yields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;

public class PromoPackagePanel : MonoBehaviour {
    [SerializeField]
    private Image background;

    [SerializeField]
    private Image packImage;

    [SerializeField]
    private Text nameLabel;

    [SerializeField]
    private Text descriptionLabel;

    [SerializeField]
    private GameObject timerContainer;

    [SerializeField]
    private Text timerLabel;

    [SerializeField]
    private Image timerBackground;

    [SerializeField]
    private Button buyButton;

    [SerializeField]
    private Image priceCurrencyIcon;

    [SerializeField]
    private Text priceLabel;

    [SerializeField]
    private Image soldOutSash;

    [SerializeField]
    private GameObject goldContainer;

    [SerializeField]
    private Text goldText;

    [SerializeField]
    private GameObject cardContainer;

    [SerializeField]
    private Sprite timerBackgroundBlue;

    [SerializeField]
    private Sprite timerBackgroundRed;

    [SerializeField]
    private CardPreview cardPreviewPrefab;

    [SerializeField]
    private Material greyscale;

    public Package pack;

    /// <summary>
    /// Whole seconds of unscaled time. The timer is redrawn only when this integer changes.
    /// </summary>
    private int lastTime;
    private int newTime;
    private bool soldOut;

    // card container sliding fields
    private const float slideSpeed = 10f;
    /// <summary>
    /// False moves the card row left; true moves it back right.
    /// </summary>
    private bool reverseSlider;

    /// <summary>
    /// Tracks the applied material so that SetGreyscale skips repeated calls with the same value.
    /// </summary>
    private bool isGreyscale;

    void Start() {
        InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed += OnPackagePurchaseFailed;
        // Every bundle load rebuilds the card. Card previews skipped because their sprite was not
        // yet downloaded get another chance this way.
        BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleLoaded;
        buyButton.onClick.AddListener(PurchasePackage);

        IAPManager.instance.OnIAPInitialized += OnIAPInitialized;
    }

    void OnIAPInitialized() {
        if(pack != null && pack.IsIAP()) {
            UpdatePackPricing();
        }
    }

    void OnEnable() {
        UpdateAffordability();
    }

    public void OnAssetBundleLoaded(string bundle) {
        UpdatePack();
    }

    void OnDestroy() {
        InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed -= OnPackagePurchaseFailed;
        BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleLoaded;
        IAPManager.instance.OnIAPInitialized -= OnIAPInitialized;
    }

    void Update() {
        if(pack != null && pack.HasExpiration()) {
            // Unscaled time keeps the countdown running even when Time.timeScale is 0.
            newTime = (int)Time.unscaledTime;
            if(newTime != lastTime) {
                var timeLeft = pack.Expiration().Subtract(BackendManager.instance.GetTime(true, true)).TotalSeconds;
                // The label clamps at zero after expiry, while SetBackgroundSprite receives the
                // raw, possibly negative value.
                timerLabel.text = IdleEngine.Helpers.StringFormatter.TimeStringForSeconds(Math.Max(0, (int)timeLeft), true);

                SetBackgroundSprite(timeLeft);
                lastTime = newTime;
            }
        }

        // slide card container if needed
        RectTransform rt = cardContainer.transform as RectTransform;
        RectTransform container = cardContainer.transform.parent as RectTransform;
        float width = rt.rect.width;
        float containerWidth = container.rect.width;
        // diff is how far the row overflows its parent. For example, a 600-wide row in a 400-wide
        // parent slides between x = 0 and x = −200 at 10 units per second.
        float diff = width - containerWidth;
        if(diff > 0) {
            // Position is not clamped, so the row can pass a bound by one frame's step before the
            // direction flips.
            float offsetX = rt.localPosition.x - (Time.deltaTime * slideSpeed) * (reverseSlider ? -1.0f : 1.0f);
            if(offsetX <= -diff) {
                reverseSlider = true;
            } else if(offsetX >= 0) {
                reverseSlider = false;
            }
            rt.localPosition = new Vector3(offsetX, rt.localPosition.y);
        }
    }

    private void UpdateAffordability() {
        if(pack != null) {
            // Unlike the shop tile, this checks only sold-out status and never the player's
            // balance.
            buyButton.interactable = !soldOut;
        }
    }

    public void SetPack(Package pack) {
        this.pack = pack;
        UpdatePack();
    }

    /// <summary>
    /// Uses the same three-way price choice as the shop tile: store price for IAP, Revenue in
    /// cents, or a soft-currency cost with a gold or coin icon.
    /// </summary>
    private void UpdatePackPricing() {
        if(pack.IsIAP()) {
            priceLabel.text = IAPManager.instance.PriceForPackage(pack);
            priceCurrencyIcon.gameObject.SetActive(false);
        } else if(pack.Revenue > 0) {
            priceLabel.text = String.Format("{0:C}", pack.Revenue / 100.0F);
            priceCurrencyIcon.gameObject.SetActive(false);
        } else {
            priceCurrencyIcon.gameObject.SetActive(true);
            priceLabel.text = InventoryManager.instance.FormatValueString(pack.CostAmount);
            if(pack.CostCurrency.Equals("gold")) {
                priceCurrencyIcon.sprite = SpriteManager.instance.goldSprite;
            } else if(pack.CostCurrency.Equals("coin")) {
                priceCurrencyIcon.sprite = SpriteManager.instance.cashSprite;
            }
        }
    }

    private void UpdatePack() {
        nameLabel.GetComponent<Localize>().SetTerm(pack.GetNameTerm());
        descriptionLabel.GetComponent<Localize>().SetTerm(pack.GetDescriptionTerm());

        UpdatePackPricing();

        // The background changes only when an icon name is set and its sprite resolves. Otherwise
        // the previous sprite stays.
        if(!string.IsNullOrEmpty(pack.IconName)) {
            var backgroundObj = SpriteManager.instance.GetSprite(pack.IconName);
            if(backgroundObj != null) {
                background.sprite = backgroundObj;
            }
        }

        var haveGold = false;
        var keys = new List<string>(pack.Yield.Keys);
        for(var i = 0; i < keys.Count; i++) {
            var key = keys[i];
            // For a loot-drop yield, the key suffix is the loot table ID ("loot_drop-abc" gives
            // "abc"). The pack image comes from YieldImages if present, else from the currency's
            // default sprite.
            if(key.StartsWith("loot_drop-")) {
                cardContainer.transform.DestroyAllChildren();
                if(pack.YieldImages.ContainsKey(key)) {
                    packImage.sprite = SpriteManager.instance.GetSprite(pack.YieldImages[key]);

                } else {
                    packImage.sprite = SpriteManager.instance.SpriteForCurrency(key); // yield image doesn't exist, use default
                }
                
                var tableID = key.Substring("loot_drop-".Length);
                var loot = LootTableManager.instance.FeaturedLoot(tableID);
                for(int j = 0; j < loot.Count; ++j) {
                    // Only Team and Shard loot get previews. Shards additionally show the shard
                    // overlay.
                    if(loot[j].type != LootType.Team && loot[j].type != LootType.Shard) {
                        continue;
                    }

                    var teammate = TeammateManager.instance.TeammateForIdentifier(loot[j].name);

                    // Teammates whose sprite is not downloaded yet are skipped. A later
                    // OnAssetBundleLoaded rebuild can add them.
                    if(!BackendManager.instance.IsAssetDownloaded(teammate.SpriteName)) {
                        continue;
                    }
                    
                    var cardPreview = (CardPreview)Instantiate(cardPreviewPrefab);
                    var teammateSprite = SpriteManager.instance.GetSprite(teammate.SpriteName);
                    cardPreview.wrestlerImage.sprite = teammateSprite;
                    cardPreview.shardImage.gameObject.SetActive(loot[j].type == LootType.Shard);
                    cardPreview.transform.SetParent(cardContainer.transform, false);
                    // The check runs after adding a preview, so at most five previews are shown.
                    if(cardContainer.transform.childCount >= 5) {
                        break;
                    }
                }
            } else if(key == "gold") {
                haveGold = true;
                var goldParams = goldText.GetComponent<LocalizationParamsManager>();
                goldParams.SetParameterValue("AMOUNT", IdleEngine.Helpers.StringFormatter.FormatValueString(pack.Yield[key]));
                // The GOLD parameter uses the plural form of the currency term chosen for the
                // amount.
                goldParams.SetParameterValue("GOLD", LocalizationManager.GetTermTranslation(StringFormatter.GetTermForPlural("General/Currency/gold", pack.Yield[key])));
            }
        }
        
        // set gold yield
        goldContainer.SetActive(haveGold);
        // The timer appears only for expiring packs, which matches the condition in Update.
        timerContainer.gameObject.SetActive(pack.HasExpiration());

        soldOut = InventoryManager.instance.IsPackageSoldOut(pack);
        buyButton.interactable = !soldOut;
        // Sold-out packs are greyed out, shown with the sash, and made non-interactive.
        SetGreyscale(soldOut);
        soldOutSash.gameObject.SetActive(soldOut);

        if(!soldOut) {
            UpdateAffordability();
        }
    }

    private void SetGreyscale(bool grey) {
        if(grey == isGreyscale) {
            return;
        }

        // Every child Image except the sash switches material. Null restores the default UI
        // material.
        var images = GetComponentsInChildren<Image>();
        for(var i = 0; i < images.Length; i++) {
            if(images[i] != soldOutSash) {
                images[i].material = grey ? greyscale : null;
            }
        }
        isGreyscale = grey;
    }

    private void PurchasePackage() {
        if(!soldOut) {
            // A pack whose only yield is a loot drop opens the purchase dialog instead of buying.
            // Mixed loot-drop packs buy directly, and IAP packs also need CanMakeIAPPurchase.
            // Packs without a loot drop do nothing on click.
            if(pack.ContainsLootDrop() && pack.Yield.Count == 1) {
                var dialog = GameController.instance.purchasePackDialog;
                dialog.gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
                dialog.SetPack(pack);
            } else if(pack.ContainsLootDrop()) {
                if(!pack.IsIAP() || GameManager.instance.CanMakeIAPPurchase()) {
                    InventoryManager.instance.PurchasePackage(pack, 1);
                }
            }
        }
    }

    private string GetImageOverride(string tableID) {
        string ret = null;
        // Returns null when the table has no image override.
        pack.YieldImages.TryGetValue("loot_drop-" + tableID, out ret);
        return ret;
    }

    public void OnPackagePurchased(Package package, int count) {
        if(this.pack == package) {
            UpdatePack();
        } else {
            UpdateAffordability();
        }
    }

    public void OnPackagePurchaseFailed(Package package, bool userCancelled) {
    }

    private void SetBackgroundSprite(double timeLeft) {
        // Blue above the configured threshold and red at or below it. Remaining time exactly equal
        // to the threshold is red.
        if(timeLeft > ConfigManager.instance.LimitedTimePackAlmostGone) {
            timerBackground.sprite = timerBackgroundBlue;
        } else {
            timerBackground.sprite = timerBackgroundRed;
        }
    }

}
