/*
 * Shows one purchasable package: its localized name and description, up to three preview cards or
 * icons for its contents, a price, an optional expiry countdown and a buy button. SetPack stores
 * the package and builds the view through UpdatePack and UpdatePackPricing; Update then refreshes
 * the countdown once per second. Events from the inventory and IAP singletons, subscribed in Start
 * and removed in OnDestroy, rebuild or re-enable the panel after purchases and once store prices
 * become available. The soldOut flag, set only in UpdatePack, drives both the button state and
 * whether a purchase is attempted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;

public class EventPackagePanel : MonoBehaviour
{
	public Package pack;

	[SerializeField] private Text nameLabel;
	[SerializeField] private Text descriptionLabel;
	[SerializeField] private Text timerLabel;
	[SerializeField] private Text timerDesc;
	[SerializeField] private Image timerBackground;
	[SerializeField] private Button buyButton;
	[SerializeField] private Image priceCurrencyIcon;
	[SerializeField] private Text priceLabel;
	[SerializeField] private Text exampleLabel;
	[SerializeField] private GameObject bundleContentsContainer;
	[SerializeField] private GameObject packContentsContainer;
	[SerializeField] private GameObject packageYieldItemPrefab;
	[SerializeField] private Sprite timerBackgroundBlue;
	[SerializeField] private Sprite timerBackgroundRed;
	
	/// <summary>
	/// Whole seconds of unscaled time; the countdown is redrawn only when newTime moves past
	/// lastTime.
	/// </summary>
	private int lastTime;
	private int newTime;
	private bool soldOut;

	private void Start ()
	{
		Singleton<InventoryManager>.instance.OnPackagePurchased += OnPackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed += OnPackagePurchaseFailed;
		buyButton.onClick.AddListener ( PurchasePackage );
		
		// IAP pricing is updated on Initialization or update of pack
		Singleton<IdleEngine.Modules.IAPManager>.instance.OnIAPInitialized += OnIAPInitialized;
	}

	/// <summary>
	/// Store prices may arrive after SetPack has run, so IAP packs redo their price label here;
	/// other packs keep their in-game price.
	/// </summary>
	private void OnIAPInitialized ()
	{
		// Only update if applicable
		if (pack != null && pack.IsIAP()) {
			UpdatePackPricing();
			UpdateAffordability();
		}
	}

	private void OnEnable ()
	{
		UpdateAffordability ();
	}

	private void OnDestroy ()
	{
		Singleton<InventoryManager>.instance.OnPackagePurchased -= OnPackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed -= OnPackagePurchaseFailed;
		Singleton<IdleEngine.Modules.IAPManager>.instance.OnIAPInitialized -= OnIAPInitialized;
	}

	private void Update ()
	{
		if ( pack != null && pack.HasExpiration() )
		{
			newTime = (int) Time.unscaledTime;
			if ( newTime != lastTime )
			{
				// Measured against the backend clock rather than the device clock; the label is
				// clamped to zero, but the raw, possibly negative value still picks the sprite.
				double timeLeft = pack.Expiration().Subtract( Singleton<BackendManager>.instance.GetTime()).TotalSeconds;
				timerLabel.text = StringFormatter.TimeStringForSeconds ( Math.Max( 0, (int) timeLeft ) );
				SetBackgroundSprite ( timeLeft );
				lastTime = newTime;
			}
		}
	}

	private void UpdateAffordability()
	{
		if ( pack != null )
		{
			buyButton.interactable = !soldOut;
		}
	}

	/// <summary>
	/// UpdatePack runs before UpdatePackPricing, and both dereference pack, so the argument must
	/// not be null.
	/// </summary>
	public void SetPack ( Package pack )
	{
		this.pack = pack;
		UpdatePack();
		UpdatePackPricing();
	}

	/// <summary>
	/// There are three price sources in order: a localized store price for IAP packs, Revenue in
	/// hundredths shown as culture currency (499 becomes 4.99), or an in-game cost with a gold or
	/// coin icon.
	/// </summary>
	private void UpdatePackPricing()
	{
		// If IAP replace price label with localized version
		if (pack.IsIAP()) {
			this.priceLabel.text = Singleton<IAPManager>.instance.PriceForPackage (pack);
			this.priceCurrencyIcon.gameObject.SetActive (false);

		} else if (pack.Revenue > 0) {
			this.priceCurrencyIcon.gameObject.SetActive (false);
			this.priceLabel.text = string.Format ("{0:C}", pack.Revenue / 100.0f);
		
		// If non-IAP product, calculate in-game
		} else {
			this.priceCurrencyIcon.gameObject.SetActive (true);
			this.priceLabel.text = Singleton<InventoryManager>.instance.FormatValueString (pack.CostAmount);
			// A currency other than gold or coin leaves whatever sprite the icon already had.
			if ( pack.CostCurrency.Equals( "gold" ) )
			{
				priceCurrencyIcon.sprite = Singleton<SpriteManager>.instance.goldSprite;
			}
			else if ( pack.CostCurrency.Equals( "coin" ) )
			{
				priceCurrencyIcon.sprite = Singleton<SpriteManager>.instance.cashSprite;
			}
		}
	}

	private void UpdatePack()
	{
		nameLabel.GetComponent<Localize>().SetTerm ( pack.GetNameTerm() );
		descriptionLabel.GetComponent<Localize>().SetTerm ( pack.GetDescriptionTerm() );

		// Old previews are destroyed first so rebuilding after a purchase does not stack
		// duplicates.
		bundleContentsContainer.transform.DestroyAllChildren ();
		packContentsContainer.transform.DestroyAllChildren ();
		if ( pack.ContainsLootDrop() )
		{
			bundleContentsContainer.SetActive( false );
			packContentsContainer.SetActive( true );
			exampleLabel.gameObject.SetActive( true );
			string id =  pack.GetLootDrop();
			// Strips the fixed prefix, so an id such as loot_drop-x is looked up as x.
			id = id.Substring ( "loot_drop-".Length);
			var popularLoot = Singleton<LootTableManager>.instance.FeaturedLoot( id );
			// At most three featured items are shown; loot with no matching card is skipped
			// without a placeholder.
			for ( int i = 0; i < Math.Min ( 3, popularLoot.Count ); i++ )
			{
				CardPanel card = Singleton<CardManager>.instance.CardForLoot ( popularLoot[ i ] );
				if ( card != null )
				{
					card.transform.SetParent( packContentsContainer.transform, false );
				}
			}
		}
		else
		{
			bundleContentsContainer.SetActive( true );
			packContentsContainer.SetActive( false );
			exampleLabel.gameObject.SetActive( false );
			var list = new System.Collections.Generic.List<string>( pack.Yield.Keys );
			for ( var i = 0; i < Math.Min ( 3, list.Count ); i++ )
			{
				string currency = list[ i ];
				CardPanel card = null;
				
				// An image override for a currency wins over a card; without one, a card is tried,
				// and the generic prefab with the currency icon is the fallback.
				bool hasImageReplacement = pack.YieldImages.ContainsKey(currency);
				if(!hasImageReplacement) card = Singleton<CardManager>.instance.CardForCurrency ( currency, pack.Yield[ currency ] );
				
				if ( hasImageReplacement || card == null )
				{
					GameObject yieldContainer = Instantiate( packageYieldItemPrefab ) as GameObject;
					yieldContainer.transform.SetParent ( bundleContentsContainer.transform, false );
					Image image = yieldContainer.GetComponentInChildren<Image>();
					Text label = yieldContainer.GetComponentInChildren<Text>();
					
					if(hasImageReplacement)
					{
						image.sprite = Singleton<SpriteManager>.instance.GetSprite( pack.YieldImages[currency] );
					}
					else
					{
						image.sprite = Singleton<SpriteManager>.instance.SpriteForCurrency ( currency, SpriteManager.SpriteSize.Icon );
					}
					image.preserveAspect = true;
					// The label term is looked up by the key's position i in the yield list.
					label.GetComponent<Localize>().SetTerm( pack.GetYieldTerm( i ) );
				}
				else
				{
					card.transform.SetParent( bundleContentsContainer.transform, false );
				}
			}
		}

		timerLabel.gameObject.SetActive( pack.HasExpiration() );
		timerDesc.gameObject.SetActive ( pack.HasExpiration() );

		soldOut = Singleton<InventoryManager>.instance.IsPackageSoldOut ( pack );
		buyButton.interactable = !soldOut;

		if ( soldOut )
		{
			// Appended after the localized name term is set, so the sold-out marker follows the
			// name.
			nameLabel.text += string.Format( "   <color=red>{0}</color>", LocalizationManager.GetTermTranslation( "Cells/EventPackageItem/SoldOut" ) ).ToUpper();
		}
		else
		{
			UpdateAffordability();
		}
	}

	private void PurchasePackage()
	{
		if ( !soldOut )
		{
			// A loot-drop pack with a single yield entry opens the pack dialog; loot-drop packs
			// with more entries buy one directly, and IAP packs only when the game manager allows
			// store purchases.
			if(pack.ContainsLootDrop() && pack.Yield.Count == 1)
			{
				// Ideally we'd have a more generic dialog... This will suffice for now.
				PurchasePackDialog purchasePackDialog = Singleton<GameController>.instance.purchasePackDialog;
				purchasePackDialog.gameObject.GetComponent<GenericDialog> ().SetDialogVisible (true);
				purchasePackDialog.SetPack( pack );
			}
			else if(pack.ContainsLootDrop())
			{
				if (!pack.IsIAP () || Singleton<GameManager>.instance.CanMakeIAPPurchase ()) {
					Singleton<InventoryManager>.instance.PurchasePackage( pack, 1);
				}
			}
		}
	}

	private string GetImageOverride( string tableID )
	{
		string result = null;
		pack.YieldImages.TryGetValue( "loot_drop-" + tableID, out result );
		return result;
	}

	/// <summary>
	/// Buying this pack may sell it out, so the whole view is rebuilt; purchases of other packs
	/// only refresh the button.
	/// </summary>
	public void OnPackagePurchased( Package package, int count )
	{
		if ( pack == package )
		{
			UpdatePack();
		}
		else
		{
			UpdateAffordability();
		}
	}
	
	public void OnPackagePurchaseFailed( Package package, bool userCancelled )
	{
	}
	
	/// <summary>
	/// Blue above the almost-gone threshold in seconds, red at or below it; with a threshold of
	/// 3600, 3601 seconds is blue and 3600 is red.
	/// </summary>
	private void SetBackgroundSprite( double timeLeft )
	{
		if ( timeLeft > ConfigManager.instance.LimitedTimePackAlmostGone )
		{
			timerBackground.sprite = timerBackgroundBlue;
		}
		else
		{
			timerBackground.sprite = timerBackgroundRed;
		}
	}
}
