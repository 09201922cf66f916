/*
 * Runs a dialog that grants and extends a timed cash boost, with category and identifier
 * "jeritron", in return for watched ads, and sells upgrades that raise its multiplier. Completed
 * ads either create the boost or add one interval to its duration. Purchases go through the
 * inventory manager and end in an upgrade animation. Update refreshes the countdown and the
 * ads-left label once per second and animates the glow or the static every frame. OnEnable pauses
 * combat and snapshots state for the analytics event that OnDisable sends. The bonus shown
 * anywhere is the base multiplier plus lifetime upgrade counts, plus one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class JeritronDialog : MonoBehaviour
{
	[SerializeField]
	private Text headerText;

	[SerializeField]
	private GameObject timeRemainingContainer;

	[SerializeField]
	private Text currentBonusText;

	[SerializeField]
	private TextWithIcons instructionsText;

	[SerializeField]
	private Text adsLeftText;

	[SerializeField]
	private Button upgradeDialogButton;

	[SerializeField]
	private RequestAdViewButton watchAdButton;

	[SerializeField]
	private Image tvBgImage;

	[SerializeField]
	private Image glowRing;

	[SerializeField]
	private Image staticImage;

	[SerializeField]
	private Text inactiveText;

	[SerializeField]
	private List<Sprite> staticSprites;

	[SerializeField]
	private GameObject upgradeFX;

	// Upgrade dialog
	[SerializeField]
	private GenericDialog upgradeDialog;

	[SerializeField]
	private Text nextUpgradeText;

	[SerializeField]
	private Text currentUpgradeText;

	[SerializeField]
	private Button upgradeButton;

	[SerializeField]
	private Text upgradeButtonText;

	public Action OnBoostUpdated;

	/// <summary>
	/// Whole seconds of unscaled time, used to run the label refresh in Update at most once per
	/// second.
	/// </summary>
	private int lastTime;

	private int newTime;

	/// <summary>
	/// Counts completed ads for the analytics event. Nothing in this class resets it.
	/// </summary>
	private int adsWatched;

	private int initialViewsAvailable;

	private float elapsed = 0f;

	private bool started;

	/// <summary>
	/// Set when an ad is requested and cleared in AdCompleted, so the ad button stays disabled
	/// while an ad is showing.
	/// </summary>
	private bool watchingAd;

	private bool hadBoostOnOpen;

	public const string BoostCategory = "jeritron";

	public const string BoostId = "jeritron";

	private const float GlowLoopDuration = 2f;

	private const float GlowLoopScale = 2f;

	private Boost boost;

	/// <summary>
	/// The getter lazily expires the boost. Once TimeElapsed reaches Duration, it removes the boost
	/// from the savable list and returns null, so every reader sees null instead of an expired
	/// boost.
	/// </summary>
	private Boost CurrentBoost
	{
		get
		{
			if (boost != null && boost.TimeElapsed >= boost.Duration)
			{
				Singleton<GameManager>.instance.SafeRemoveSavableBoost(boost);
				boost = null;
			}

			return boost;
		}
		set
		{
			boost = value;
		}
	}

	void Start()
	{
		// Turns off the button's own availability handling, because Update sets interactable every
		// frame from ad availability, ads left and watchingAd.
		watchAdButton.updateInteractabilityOnAvailabilityChanged = false;
		watchAdButton.AdViewComplete += AdCompleted;

		RefreshUI();
		started = true;
	}

	/// <summary>
	/// watchingAd is cleared whether or not the ad finished, so a cancelled ad re-enables the
	/// button. Only a completed ad grants time.
	/// </summary>
	void AdCompleted(bool completed)
    {
		watchingAd = false;

		if(completed)
		{
			if(CurrentBoost == null)
            {
				CreateJeritronBoost();
				Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.jeritronPowerOn);
			}
			else
            {
				// Extends the existing boost instead of replacing it, so the time already
				// remaining is kept.
				CurrentBoost.Duration += Singleton<ConfigManager>.instance.JeritronInterval;
				Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.jeritronExtend);
			}
			
			RefreshUI();
			if(OnBoostUpdated != null)
            {
				OnBoostUpdated();
			}

			adsWatched++;
		}
	}

	/// <summary>
	/// The boost amount is the current bonus and its duration is one interval. It is registered
	/// both as a running boost and as a savable boost.
	/// </summary>
	public Boost CreateJeritronBoost()
    {
		CurrentBoost = new Boost(
			GetCurrentBonus(),
			"bonus_knockout_cash",
			Singleton<ConfigManager>.instance.JeritronInterval);

		CurrentBoost.Category = BoostCategory;
		CurrentBoost.Identifier = BoostId;

		Singleton<BoostManager>.instance.RunBoost(CurrentBoost);
		Singleton<GameManager>.instance.SafeAddSavableBoost(CurrentBoost);

		return CurrentBoost;
	}

	void OnEnable()
    {
		// Both sides of combat stay paused while the dialog is open, and OnDisable unpauses them.
		Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;

		// Reloads the running boost each time the dialog opens, because it may have been created
		// elsewhere or expired while the dialog was hidden.
		CurrentBoost = Singleton<BoostManager>.instance.GetRunningBoost(BoostCategory, BoostId, "bonus_knockout_cash");

		// On the first activation OnEnable runs before Start, so RefreshUI is left to Start there.
		if(started)
        {
			RefreshUI();
		}

		hadBoostOnOpen = CurrentBoost != null;
		initialViewsAvailable = GetAdsLeft();
	}

	void OnDisable()
    {
		Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = false;

		Singleton<AnalyticsManager>.instance.TagEvent("Jeritron Viewed", new Dictionary<string, object>()
		{
			{ "Ads Watched", adsWatched },
			{ "Upgrade Count", Singleton<SpinnerManager>.instance.OwnedSpinnerUpgrades() },
			{ "Already Had Boost", hadBoostOnOpen },
			{ "Views Remaining", GetAdsLeft() },
			{ "Initial Views Available", initialViewsAvailable }
		});

		hadBoostOnOpen = false;
		initialViewsAvailable = 0;
	}

	void Update()
    {
		newTime = (int)Time.unscaledTime;

		// Integer truncation makes this block run when the second changes, not every frame.
		if(newTime != lastTime)
        {
			if(CurrentBoost != null && !timeRemainingContainer.activeInHierarchy)
            {
				SetJeritronActive(true);
			}
			else if(CurrentBoost == null && timeRemainingContainer.activeInHierarchy)
            {
				SetJeritronActive(false);
			}

			if(CurrentBoost != null)
            {
				// Shows remaining time as Duration minus TimeElapsed, truncated to whole seconds.
				timeRemainingContainer.GetComponentInChildren<LocalizationParamsManager>().SetParameterValue("TIME", string.Format("<color=#00FF00>{0}</color>",StringFormatter.TimeStringForSeconds( (int)(CurrentBoost.Duration-CurrentBoost.TimeElapsed) )));
			}

			adsLeftText.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", string.Format("<color=#EDF013>{0}</color>", GetAdsLeft()));

			lastTime = newTime;
		}

		watchAdButton.GetComponent<Button>().interactable = (!watchingAd) && GetAdsLeft() > 0 && watchAdButton.adAvailable;

		elapsed += Time.deltaTime;
		// elapsed cycles from 0 to 2 seconds. At elapsed 1, the ring has scale 1 and alpha 0.5,
		// and it grows to scale 2 as it fades out.
		if(elapsed > GlowLoopDuration)
        {
			elapsed = 0f;
		}

		if(CurrentBoost != null)
        {
			glowRing.transform.localScale = new Vector3(elapsed / GlowLoopDuration * GlowLoopScale, elapsed / GlowLoopDuration * GlowLoopScale);
			glowRing.GetComponent<CanvasRenderer>().SetAlpha(1f - elapsed / GlowLoopDuration);
		}
		else
        {
			// Shows TV static by advancing one sprite every 0.1 seconds of scaled time, wrapping
			// around the list.
			staticImage.sprite = staticSprites[(int)(Time.time / 0.1f) % staticSprites.Count];
		}
	}

	void RefreshUI()
    {
		// The header number rises by 500 per bonus point. For a bonus of 3 it is 5500 + 1500 =
		// 7000.
		headerText.GetComponent<LocalizationParamsManager>().SetParameterValue("VERSION", (5500 + GetCurrentBonus() * 500).ToString());
		// The shown multiplier is bonus + 1. With a base multiplier of 1 and 2 upgrades, the bonus
		// is 3 and the text reads "4x".
		currentBonusText.text = string.Format("{0}x", GetCurrentBonus() + 1);

		// Uses the first set of instructions when there is no boost and the second while one is
		// running.
		instructionsText.GetComponent<Localize>().SetTerm(CurrentBoost == null ? "Dialogs/Jeritron/Instructions" : "Dialogs/Jeritron/Instructions2");
		var tooltipParams = instructionsText.GetComponent<LocalizationParamsManager>();
		tooltipParams.SetParameterValue("BONUS", (GetCurrentBonus() + 1).ToString());
		// The interval is in seconds, so integer division by 3600 gives whole hours. For example,
		// 7200 becomes 2.
		tooltipParams.SetParameterValue("AMOUNT", ((int)Singleton<ConfigManager>.instance.JeritronInterval / 3600).ToString());
		Singleton<SpriteManager>.instance.ReplaceTextWithIcons(instructionsText);
		instructionsText.imageOffset = new Vector2(0, -5);

		var label = upgradeDialogButton.GetComponentInChildren<LocalizationParamsManager>();
		label.SetParameterValue("AMOUNT", string.Format("{0}x", GetCurrentBonus() + 2));
		// Hides the upgrade entry once owned upgrades reach the configured maximum.
		upgradeDialogButton.gameObject.SetActive(GetNumUpgrades() < Singleton<ConfigManager>.instance.JeritronMaxUpgrades);

		var adLabel = watchAdButton.GetComponentInChildren<LocalizationParamsManager>();
		adLabel.SetParameterValue("AMOUNT", string.Format("{0}x", GetCurrentBonus() + 1));

		currentUpgradeText.text = string.Format("{0}x", GetCurrentBonus() + 1);
		nextUpgradeText.text = string.Format("{0}x", GetCurrentBonus() + 2);

		Package package = GetPackage();
		if(package.IsIAP())
        {
			upgradeButtonText.text = Singleton<IAPManager>.instance.PriceForPackage(package);
		}
		else
        {
			// Revenue is treated as hundredths, so 499 is formatted as 4.99 in the current
			// culture's currency format.
			upgradeButtonText.text = string.Format("{0:C}", package.Revenue / 100f);
		}
	}

	void SetJeritronActive(bool active)
    {
		tvBgImage.gameObject.SetActive(active);
		timeRemainingContainer.SetActive(active);

		inactiveText.gameObject.SetActive(!active);
		staticImage.gameObject.SetActive(!active);
	}

	Package GetPackage()
    {
		return Singleton<InventoryManager>.instance.packages["jeritron_upgrade"];
	}

	public int GetCurrentBonus()
    {
		return Singleton<ConfigManager>.instance.JeritronBaseMultiplier + GetNumUpgrades();
	}

	/// <summary>
	/// Counts lifetime quantities of two items, so an upgrade keeps counting after the item is
	/// spent.
	/// </summary>
	public int GetNumUpgrades()
    {
		var jeritron = (int)Singleton<InventoryManager>.instance.LifetimeInventoryOfItem("item-jeritron_upgrade");
		var spinner = (int)Singleton<InventoryManager>.instance.LifetimeInventoryOfItem("item_spinner_upgrade");
		return jeritron + spinner;
	}

	/// <summary>
	/// Ads left is the number of whole intervals that fit between the remaining boost time and the
	/// maximum duration. With a max of 14400, an interval of 3600 and 5000 seconds left, it gives
	/// floor(9400 / 3600) = 2.
	/// </summary>
	int GetAdsLeft()
    {
		double boostDuration = 0d;
		if (CurrentBoost != null)
        {
			boostDuration = CurrentBoost.Duration - CurrentBoost.TimeElapsed;
		}

		return Mathf.FloorToInt(((float)Singleton<ConfigManager>.instance.JeritronMaxDuration - (float)boostDuration)
			/ (float)Singleton<ConfigManager>.instance.JeritronInterval);
	}

	public void AdButtonClicked()
    {
		watchingAd = true;
		watchAdButton.RequestAd();
	}

	public void UpgradeButtonClicked()
    {
		// Both handlers are subscribed before the purchase starts. Each handler removes both, so
		// only one outcome is handled per click. The button stays disabled until then.
		InventoryManager.instance.OnPackagePurchased += PackagePurchased;
		InventoryManager.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;

		upgradeButton.interactable = false;
		Singleton<InventoryManager>.instance.PurchasePackage(GetPackage(), 1);
	}

	void PackagePurchased(Package package, int count)
    {
		InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
		InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;

		upgradeButton.interactable = true;
		upgradeDialog.SetDialogVisible(false);

		if(CurrentBoost != null)
        {
			// Raises a running boost to the new bonus at once, without waiting for it to be
			// recreated.
			CurrentBoost.Amount = GetCurrentBonus();
		}
		if(OnBoostUpdated != null)
        {
			OnBoostUpdated();
		}

		StartCoroutine(UpgradeAnimation());
	}

	IEnumerator UpgradeAnimation()
    {
		yield return new WaitForSeconds(0.25f);

		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.jeritronUpgrade);

		// Clones the bonus label onto the dialog canvas at the same world position, set to 20
		// times scale. The flow shrinks it to scale 1 over 0.25 seconds.
		var newBonusText = Instantiate(currentBonusText);
		newBonusText.transform.SetParent(GameController.instance.dialogCanvas.transform, false);
		newBonusText.transform.localScale = new Vector3(20f, 20f);
		newBonusText.text = string.Format("{0}x", GetCurrentBonus() + 1);
		newBonusText.transform.localPosition = GameController.instance.dialogCanvas.transform.InverseTransformPoint(
			currentBonusText.transform.TransformPoint(Vector3.zero));

		GoTweenFlow flow = new GoTweenFlow();

		flow.insert(0, new GoTween(currentBonusText.GetComponent<CanvasRenderer>(), 0.05f, new GoTweenConfig()
			.floatProp("alpha", 1f)));

		flow.insert(0, new GoTween(newBonusText.transform, 0.25f, new GoTweenConfig()
			.scale(1.0f)));

		flow.setOnCompleteHandler(
			(tween) =>
			{
				// When the flow completes, it removes the clone, restores the original label,
				// refreshes the texts to the new bonus and turns on the upgrade effect.
				Destroy(newBonusText.gameObject);
				currentBonusText.GetComponent<CanvasRenderer>().SetAlpha(1f);
				RefreshUI();
				upgradeFX.SetActive(true);
			}
			);
		flow.autoRemoveOnComplete = true;
		flow.play();
	}

	/// <summary>
	/// Only re-enables the button. The upgrade dialog stays open so the player can try again.
	/// </summary>
	void PackagePurchaseFailed(Package package, bool userCanceled = false)
    {
		InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
		InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;

		upgradeButton.interactable = true;
	}
}
