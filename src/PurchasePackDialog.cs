/*
 * Presents one purchasable pack: its name, purchase options, featured loot, image and remaining
 * buys. SetPack fills all of these. After any package purchase the dialog either re-renders for
 * its pack or hides once that pack is sold out. While the dialog is enabled, ClickReceiver is
 * disabled.
 */
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class PurchasePackDialog : MonoBehaviour 
{
	[SerializeField]
	private Text packNameLabel;
	[SerializeField]
	private PurchasePackPossibleCardsPanel possibleCardsPanel;
	
    [SerializeField]
    private PurchasePackOptionsPanel purchaseOptionsPanel;
	
	[SerializeField]
	private Image packImage;

	[SerializeField]
	private ShopPanel shopPanel;

	[SerializeField]
	private CardPackNameContainer packNameContainer;

	[SerializeField]
	private Text buysLeftLabel;

	private Package pack;

	private void Start()
	{
		InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;
        GuideManager.instance.SetComponentForKey("PurchasePackOptionsPanel", purchaseOptionsPanel, true);
	}

	private void OnEnable()
	{
		// Blocks ClickReceiver while this dialog is shown; OnDisable restores it.
		ClickReceiver.instance.disable = true;
	}

	private void OnDisable()
	{
		ClickReceiver.instance.disable = false;
	}

	private void OnDestroy()
	{
		InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
	}

	public void OnPackagePurchased(Package package, int count)
	{
		// Uses this dialog's stored pack, so SetPack must have run first.
		bool soldOut = InventoryManager.instance.IsPackageSoldOut(pack);
		if (soldOut)
		{
			gameObject.SetActive(false);
		}
		else
		{
			SetPack(pack);
		}
	}

	public void SetPack(Package pack)
	{
		this.pack = pack;
		packNameLabel.GetComponent<Localize>().SetTerm(pack.GetNameTerm());

		purchaseOptionsPanel.SetPack(pack);

		string tableID = pack.GetLootDrop();
		// The loot drop ID is expected to start with "loot_drop-", which is stripped, so
		// "loot_drop-X" becomes "X".
		tableID = tableID.Substring("loot_drop-".Length);

		List<Loot> possibleItems = LootTableManager.instance.FeaturedLoot(tableID);
		possibleCardsPanel.SetPossibleCards(possibleItems);
		
		// A pack-specific image takes precedence; otherwise the loot table's sprite is used.
		string spriteName = GetImageOverride(tableID);
		if(string.IsNullOrEmpty(spriteName))
		{
			spriteName = LootTableManager.instance.GetSpriteName(tableID);
		}
		packImage.sprite = SpriteManager.instance.GetSprite(spriteName);
		// The name container receives the sprite name with "card_pack-" removed.
		packNameContainer.SetPack(spriteName.Replace("card_pack-", string.Empty));

		// A positive BuyLimit shows the remaining buys, so a limit of 5 with 2 bought shows 3; a
		// limit of zero or less hides the label.
		if(pack.BuyLimit > 0)
		{
			buysLeftLabel.gameObject.SetActive(true);
			buysLeftLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", (pack.BuyLimit - pack.AmountPurchased).ToString());
		}
		else
		{
			buysLeftLabel.gameObject.SetActive(false);
		}
	}

    private string GetImageOverride(string tableID)
    {
        string spritename = null;
        // The key adds the prefix back. A missing key leaves null, which SetPack treats as no
        // override.
        pack.YieldImages.TryGetValue("loot_drop-" + tableID, out spritename);
        return spritename;
    }
}
