/*
 * Fills in the price and buy button for the pack handed to SetPack. While enabled, it keeps the
 * button's interactable state current by listening for inventory changes to the pack's cost
 * currency. SetPack picks one of three price displays, and UpdateBuyButton reruns the
 * affordability and sold-out check. BuyButtonClicked checks sold-out again before buying a single
 * pack.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The buy part of the pack purchase dialog: the price (store price, money or game currency with
/// its icon) and the buy button, usable when the pack can be paid for and is not sold out.
/// </summary>
public class PurchasePackOptionsPanel : MonoBehaviour
{
    [SerializeField]
    private Button buyButton;

    [SerializeField]
    private Text priceLabel;

    [SerializeField]
    private Image priceCurrencyIcon;

    private Package pack;

    private void OnEnable()
    {
        InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
        // Before SetPack there is no pack to check. On a later enable the button is rechecked,
        // because the inventory may have changed while the panel was disabled.
        if (pack != null)
        {
            UpdateBuyButton();
        }
    }

    private void OnDisable()
    {
        InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
    }

    public void OnInventoryChanged(string itemID, double delta)
    {
        if (pack != null && itemID == pack.CostCurrency)
        {
            UpdateBuyButton();
        }
    }

    public void SetPack(Package pack)
    {
        this.pack = pack;
        if (pack.IsIAP())
        {
            priceLabel.text = IAPManager.instance.PriceForPackage(pack);
            priceCurrencyIcon.gameObject.SetActive(false);
        }
        else if (pack.Revenue > 0)
        {
            // Revenue is in cents.
            priceLabel.text = string.Format("{0:C}", pack.Revenue / 100.0);
            priceCurrencyIcon.gameObject.SetActive(false);
        }
        else
        {
            priceLabel.text = InventoryManager.instance.FormatValueString(pack.CostAmount);
            priceCurrencyIcon.gameObject.SetActive(true);
            priceCurrencyIcon.sprite = SpriteManager.instance.SpriteForCurrency(pack.CostCurrency);
        }
        UpdateBuyButton();
    }

    private void UpdateBuyButton()
    {
        // Store and money packs always count as affordable. Only a currency pack compares its cost
        // with the amount held, so 40 held against a cost of 50 leaves the button off.
        bool affordable = pack.IsIAP() || pack.Revenue > 0
            || InventoryManager.instance.InventoryOfItem(pack.CostCurrency, true) >= pack.CostAmount;
        buyButton.interactable = affordable && !InventoryManager.instance.IsPackageSoldOut(pack);
    }

    public void BuyButtonClicked()
    {
        if (pack == null || InventoryManager.instance.IsPackageSoldOut(pack))
        {
            return;
        }
        // Currency and money packs are bought at once. A store pack also needs CanMakeIAPPurchase
        // to pass; otherwise the click does nothing.
        if (!pack.IsIAP() || GameManager.instance.CanMakeIAPPurchase())
        {
            InventoryManager.instance.PurchasePackage(pack, 1);
        }
    }
}
