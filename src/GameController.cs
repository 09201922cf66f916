/*
 * Drives the main game screen: it chooses the tutorial or the returning-player path at startup and
 * runs the welcome popups (idle earnings, daily reward, launch carousel, clicked notification). It
 * also runs the full-screen ad blocker, the prestige animation and the floating currency bursts.
 * It reacts to manager events, such as knockouts, specials, opponent changes and purchase
 * failures, with effects and dialogs. Much of the flow is coroutines that poll dialog visibility
 * each frame. Shared state is limited to the suspend timestamp, the running welcome-popup routine,
 * the cached cash container, and event subscriptions added in Start or by Prestige.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class GameController : Singleton<GameController>
{
	public IdleCurrencyDialog idleCurrencyDialog;
	public DailyRewardDialog dailyRewardDialog;
	public RevealCardDialog revealCardDialog;
	public LaunchCarousel launchCarouselDialog;
	public JeritronDialog jeritronDialog;
	public SpinnerDialog spinnerDialog;
	public PurchasePackDialog purchasePackDialog;
	public GenericPopup genericPopupPrefab;
	public LiveEventDialog liveEventsDialog;
	public PostPrestigeDialog postPrestigeDialog;
	public BackedPurchaseDialog backedPurchaseDialog;
	public UpgradeCardDialog upgradeCardDialog;
	public AddFriendDialog addFriendDialog;
	public WrestlerTypeOverviewContent wrestlerTypeContent;
	public DetailedStatsDialog detailedStatsDialog;
	public AsyncDialog prestigeDialog;
	public AsyncDialog superstarDetailDialog;
	public AsyncDialog prestigeCardDetailDialog;
	public AsyncDialog editSuperStarDialog;
	public AsyncDialog chooseTypeDialog;
	public AsyncDialog notifPromptDialog;

	public ClickIcon clickIconPrefab;
	
	/// <summary>
	/// Set elsewhere; nothing in this class reads or writes it.
	/// </summary>
	public Boost acceptedDailyReward;

	public Canvas rootCanvas;
	public Canvas hudCanvas;
	public Canvas dialogCanvas;
	public Transform iconLayerCanvas;

	public Text cashLabel;
	public Text opponentHPLabel;

	public GameObject teammatePanel;

	public CurrencyToast perkPointDisplay;
	
	/// <summary>
	/// Non-null while EnteredGamePopupsRoutine is running, so a resume does not start a second
	/// copy; the routine clears it when it reaches its end.
	/// </summary>
	private Coroutine enteringGameRoutine = null;

	/// <summary>
	/// Looked up once in Start from the HUD canvas and used as the default target for floating
	/// currency, so currency animations need Start to have run first.
	/// </summary>
	private CashContainer mainCashContainer = null;
	
	[SerializeField]
	private List<CanvasGroup> hideableUIElementsOnPrestige = null;

	public List<CanvasGroup> hideableTutorialUIElements;

	public const float PRESTIGE_FADE_OUT_UI_DURATION = 0.2f;
	public const float PRESTIGE_WAIT_DURATION = 2f;
	public const float PRESTIGE_FADE_TO_WHITE_DURATION = 1f;
	public const float PRESTIGE_WAIT_WHITE_SCREEN_DURATION = 0.5f;
	/// <summary>
	/// Sums to 3.7 seconds (0.2 + 2 + 1 + 0.5), which covers the fade-out, the pause, the white
	/// fade and the white hold. It does not include the dialogs and fades that follow.
	/// </summary>
	public const float PRESTIGE_TOTAL_DURATION = PRESTIGE_FADE_OUT_UI_DURATION + PRESTIGE_WAIT_DURATION + PRESTIGE_FADE_TO_WHITE_DURATION + PRESTIGE_WAIT_WHITE_SCREEN_DURATION;
	public Action OnPrestigeAnimationBegin;
	public Action OnPrestigeAnimationEnd;
	
	// Ads 
	public SpriteRenderer screenBlocker;
	
	/// <summary>
	/// Used by both directions of the black ad-blocker fade.
	/// </summary>
	public const float AD_BLOCKER_FADE_TIME = 0.2f;

	/// <summary>
	/// Backend time captured when the app is paused. EnteredGamePopupsRoutine prefers it over the
	/// save timestamp when computing idle time.
	/// </summary>
	private DateTime? suspendTime;

	/// <summary>
	/// A teammate or player identifier is appended to this prefix to form the localization term for
	/// its signature move banner.
	/// </summary>
	private const string SIGNATURE_MOVE_TERM_PREFIX = "Config/Teammates/SignatureMove/";

	
	private void Start()
	{
		// Back button handler
		BackButtonManager.instance.OnEmptyStackBackButtonPressed += OnEmptyStackBackButtonPressed;
		
		OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
		AdManager.instance.adClosedCallback += AdClosed;

		List<Teammate> teammates = CombatManager.instance.GetTeammates();
		// Any hired teammate, a stage past 1 or a match of 5 or more counts as a returning player,
		// so the tutorial is marked finished instead of started.
		if (teammates.Count > 0
		|| OpponentManager.instance.Stage > 1
		|| OpponentManager.instance.Match >= 5) {
			GuideManager.instance.GuideFinish();
			// When exactly one teammate is hired and it matches this identifier, a second fixed
			// teammate is unlocked at grade 1 if still at grade 0, then hired.
			if (teammates.Count == 1) {
				var firstTeammate = teammates[0];
				if (firstTeammate.Identifier.Equals("john_cena")) {
					var enzo = TeammateManager.instance.TeammateForIdentifier("enzo_amore");
					if (enzo.Grade == 0) {
						enzo.Unlock(1);
					}
					CombatManager.instance.HireTeammate(enzo, 0, true);
				}
			}
		}
		else {
			GuideManager.instance.GuideStart();
		}
		mainCashContainer = hudCanvas.GetComponentInChildren<CashContainer>();
		InventoryManager.instance.ShowBackedPurchasePrompt += this.ShowBackedPurchasePrompt;
		CombatManager.instance.OnPlayerUsedSpecial += this.PlayerUsedSpecial;
		CombatManager.instance.OnTeammateUsedSpecial += this.TeammateUsedSpecial;
		OpponentManager.instance.OnOpponentChanged += this.OpponentChanged;
		InventoryManager.instance.OnPackagePurchaseFailed += OnPackagePurchaseFailed;
		
		// The rest of startup waits for prewarming to finish, so it runs as a coroutine.
		StartCoroutine(PostStart());
	}

	private IEnumerator PostStart()
	{
		// A do-while, so at least one end-of-frame wait happens even if prewarming is already
		// complete.
		do
		{
			yield return new WaitForEndOfFrame();
		} while (Prewarmer.instance.progress < 1);

		if(LiveEventsGuide.instance.CanGuideStart())
		{
			LiveEventsGuide.instance.GuideStart();
		}
		
		GuideManager.instance.AttachGuideListeners();
		// Welcome popups and the start voice-over only run once no tutorial guide is active.
		if (GuideManager.instance.HasGuideFinished() && GuideManager.instance.ActiveGuide == null)
		{
			enteringGameRoutine = StartCoroutine(EnteredGamePopupsRoutine());
			AudioManager.instance.PlayVoiceOver("game_start");
		}

		int attempts = 0;
		// Waits up to 10 frames for an EventSystem to exist before setting the drag threshold.
		while (attempts++ < 10 && UnityEngine.EventSystems.EventSystem.current == null) {
			yield return null;
		}

		// Drag threshold is 2.5% of screen DPI rounded up, with a minimum of 5 pixels. For
		// example, 326 dpi gives ceil(8.15) = 9, and 160 dpi gives 4, which is raised to 5.
		UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = Mathf.Max (5, Mathf.CeilToInt (Screen.dpi * 0.025f));
	}

	private void OnApplicationPause(bool paused)
	{
		// On pause, the time is recorded for idle earnings. A boss fight in progress past stage 0
		// is resolved with OpponentVictory.
		if (paused) {
			suspendTime = BackendManager.instance.GetTime();
			if (OpponentManager.instance.CurrentOpponent != null && OpponentManager.instance.CurrentOpponent.IsBoss && OpponentManager.instance.Stage > 0) {
				OpponentManager.instance.OpponentVictory();
			}
			Debug.Log("APP SUSPEND");
		}
		else {
			Debug.Log("UNPAUSE");
			if(LiveEventsGuide.instance.CanGuideStart())
			{
				LiveEventsGuide.instance.GuideStart();
			}
			// Welcome popups reopen on resume only when no guide is active, no ad blocker is
			// showing, no purchase is in progress, and the routine is not already running.
			if (GuideManager.instance.HasGuideFinished() && GuideManager.instance.ActiveGuide == null && !screenBlocker.gameObject.activeInHierarchy && !IAPManager.instance.InIAPProcess && enteringGameRoutine == null)
			{
				enteringGameRoutine = StartCoroutine(EnteredGamePopupsRoutine());
			}
		}
	}

	private IEnumerator EnteredGamePopupsRoutine()
	{
		// Skipped entirely while a purchase is in progress.
		if(IAPManager.instance.InIAPProcess)
		{
			yield break;
		}
		
		bool showingCurrency = false;
		DateTime now = BackendManager.instance.GetTime();
		// Idle time comes from the recorded suspend time when the app resumed after loading
		// finished. Otherwise it comes from the saved timestamp. For example, a suspend 3600
		// seconds ago passes 3600 to IdleTimePassed.
		if (suspendTime.HasValue 
		&& SaveManager.instance.LoadingFinished) {
			double elapsedTime = now.Subtract(suspendTime.Value).TotalSeconds;
			GameManager.instance.IdleTimePassed(elapsedTime);
			showingCurrency = true;
		}
		else if (SaveManager.instance.SaveState != null) {
			DateTime? time = SaveManager.instance.SaveState.GetTimeStamp();
			if (time != null) {
				double elapsedTime = now.Subtract((DateTime)time).TotalSeconds;
				GameManager.instance.IdleTimePassed(elapsedTime);
			}

			// Set even when the save has no timestamp, so the wait on the idle currency dialog
			// still runs.
			showingCurrency = true;
		}

		// Polls each frame until the idle currency dialog closes, so popups never stack on it.
		while (showingCurrency && idleCurrencyDialog.isActiveAndEnabled)
		{
			yield return null;
		}

		if (showingCurrency)
		{
			yield return new WaitForSeconds(0.3f);//pause before showing dailies after closing idle currency
		}
		
		bool showDailyRewards = false;
		// The handler is attached before AcceptDailyReward so the acceptance callback is caught,
		// including one raised during that call.
		if(DailyRewardManager.instance.CanShowDailyRewards() && DailyRewardManager.instance.CanAcceptReward())
		{
			DailyRewardManager.instance.OnAcceptBoost += this.DailyRewardAccepted;
			DailyRewardManager.instance.AcceptDailyReward();

			// The dialog is shown through GenericDialog when it has one, otherwise by activating
			// the object directly.
			if(dailyRewardDialog.GetComponent<GenericDialog>() != null)
			{
				dailyRewardDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
			}
			else
			{
				dailyRewardDialog.gameObject.SetActive(true);
			}
			showDailyRewards = true;
		}

		// Loops only while both the daily reward dialog and the reveal card dialog are active.
		while (showDailyRewards && (dailyRewardDialog.isActiveAndEnabled && revealCardDialog.isActiveAndEnabled))
		{
			yield return null;
		}
		
		bool showLaunchCarousel = false;
		// The launch count must be strictly greater than the configured minimum. For example, with
		// a minimum of 3 the carousel first appears on launch 4.
		if(AchievementManager.instance.launchCount > ConfigManager.instance.MinLaunchesForCarousel
		&& launchCarouselDialog.HasContentToShow()
		&& !launchCarouselDialog.isActiveAndEnabled)
		{
			launchCarouselDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
			showLaunchCarousel = true;
		}
		
		while (showLaunchCarousel && launchCarouselDialog.isActiveAndEnabled)
		{
			yield return null;
		}
		
		// Blocks until the notification manager reports the clicked-notification state as known,
		// so the check below is reliable.
		while(!NotificationManager.instance.isClickedNotificationIdValid)
		{
			yield return null;
		}
		
		NotificationManager.NotificationId? notifId = NotificationManager.instance.GetClickedNotification();
		if(notifId != null)
		{
			// Each clicked notification opens its matching dialog or tab. Ids not listed here do
			// nothing.
			switch((NotificationManager.NotificationId)notifId)
			{
				case NotificationManager.NotificationId.Spinner:
				{
					jeritronDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
					break;
				}
				case NotificationManager.NotificationId.StarterPack:
				case NotificationManager.NotificationId.StarterPackEnding:
				{
					BottomMenu.instance.ActivateTab(BottomMenu.Tab.Shop);	
					break;
				}
				case NotificationManager.NotificationId.LiveEventStarting:
				case NotificationManager.NotificationId.LiveEventSignupClosing:
				case NotificationManager.NotificationId.LiveEventEnding:
				case NotificationManager.NotificationId.LiveEventEnded:
				{
					BottomMenu.instance.ActivateTab(BottomMenu.Tab.Events);
					break;
				}
				case NotificationManager.NotificationId.FreePacksAvailable:
				case NotificationManager.NotificationId.BundleAvailable:
				case NotificationManager.NotificationId.BundleExpiring:
				case NotificationManager.NotificationId.PerkPointsFull:
				{
					BottomMenu.instance.ActivateTab(BottomMenu.Tab.Shop);
					break;
				}
			}
		}
		else
		{
			// The interstitial is shown only when the launch did not come from a notification.
			AdManager.instance.ShowTapDaqInterstitial();
		}
		
		// Cleared here so a later resume can start the routine again.
		enteringGameRoutine = null;
	}

	private void DailyRewardAccepted(Boost rewardBoost, bool result)
	{
		StartCoroutine(_DailyRewardAccepted(rewardBoost, result));
	}

	private IEnumerator _DailyRewardAccepted(Boost rewardBoost, bool result)
	{
		// Waits for the daily reward dialog to close before unsubscribing and granting, so any
		// grant popup appears after it.
		while(dailyRewardDialog.isActiveAndEnabled)
		{
			yield return null;
		}
		
		DailyRewardManager.instance.OnAcceptBoost -= this.DailyRewardAccepted;
		if (result) {
			CurrencyGrant grant = null;

			// Only coin and gold rewards get a currency grant popup. Every accepted reward still
			// runs its boost.
			if (rewardBoost.Category == "coin") {
				grant = new CurrencyGrant("coin", rewardBoost.Amount);
			} else if (rewardBoost.Category == "gold") {
				grant = new CurrencyGrant("gold", rewardBoost.Amount);
			}

			if (grant != null) {
				BoostManager.instance.RunBoost(rewardBoost);
				this.PresentCurrencyGrants(new CurrencyGrant[] { grant });
			} else {
				BoostManager.instance.RunBoost(rewardBoost);
			}
			
		}
		else {
			// Reached when the manager reports failure; nothing is granted.
			Debug.LogWarning("Unable to grant daily reward");
		}
	}
	
	public void PresentCurrencyGrants(CurrencyGrant[] grants) 
	{	
		// Both overrides are set before OnLootRolled is called, so they are in place when the loot
		// roll with null loot and table is handled.
		GameManager.instance.LootGrantOverrideImageID = "card_pack-free_pack";
		GameManager.instance.AdditionalGrantsForNextLootRoll = grants;
		GameManager.instance.OnLootRolled(null, null);
	}

	public void PrestigeRewardLootRolled(Loot[] gainedLoot, string tableID) 
	{
		// No-op without a reveal dialog; in that case the handler stays subscribed.
		if(revealCardDialog == null) 
		{
			return;
		}
		
		revealCardDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
		revealCardDialog.PresentLoot(gainedLoot, tableID, null, null);
		
		// Unsubscribes after the first roll, so only one prestige loot roll is shown per
		// subscription.
		LootTableManager.instance.OnLootRolled -= this.PrestigeRewardLootRolled;
	}

	public void ShowEditSuperstarDialog()
	{
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
		editSuperStarDialog.LoadAndShow(null);
	}
	
	/// <summary>
	/// Each call instantiates a new popup. Placing it last in the dialog canvas draws it over
	/// existing dialogs.
	/// </summary>
	public GenericPopup GetGenericPopup()
	{
		GenericPopup popup = Instantiate(genericPopupPrefab);
		popup.transform.SetParent(this.dialogCanvas.transform, false);	//sort in the dialog canvas so it appears above all else
		popup.transform.SetAsLastSibling();
		return popup;
	}

	private void SetUIElementAlpha(float alpha)
	{
		for (int i = 0; i < hideableUIElementsOnPrestige.Count; i++)
		{
			var element = hideableUIElementsOnPrestige[i];
			element.alpha = alpha;
			// Elements stay interactive only above 0.2 alpha. During the prestige fade from 1 to 0
			// they stop taking clicks and raycasts once alpha drops to 0.2 or below.
			bool nonZeroAlpha = alpha > 0.2f;
			element.interactable = nonZeroAlpha;
			element.blocksRaycasts = nonZeroAlpha;
		}
	}

	#region Ad Management
	public void ShowAd()
	{
		StartCoroutine("_ShowAd");
	}

	public void SimulateAdView()
	{
		StartCoroutine(_SimulateAdView());
	}

	/// <summary>
	/// A test path that plays the blocker fade, then fires the watched and closed callbacks as a
	/// real ad would.
	/// </summary>
	public IEnumerator _SimulateAdView() {
		yield return StartCoroutine("_ShowAd");

		var prev = DateTime.Now;
		// Uses wall-clock time because _ShowAd has set Time.timeScale to 0, so scaled timers would
		// not advance during the 3-second wait.
		while (DateTime.Now.Subtract(prev).TotalSeconds < 3) {
			yield return null;
		}
		AdManager.instance.adWatchedCallback("ok", "ok", 1);
		yield return null;
		AdManager.instance.adClosedCallback();
	}
	
	/// <summary>
	/// Fades a black blocker in over 0.2 seconds and disables clicks. It then freezes time and
	/// disables UI raycasting and scaling before asking for a video ad.
	/// </summary>
	public IEnumerator _ShowAd()
	{
		
		float duration = AD_BLOCKER_FADE_TIME;
		float elapsed = 0f;
		
		Color noColor = new Color(0f,0f,0f,0f);
		Color blackColor = new Color(0f,0f,0f,1f);
		float t = 0f;
		screenBlocker.color = noColor;
		screenBlocker.gameObject.SetActive(true);
		ClickReceiver.instance.disable = true;
		
		// This fade must finish before timeScale is set to 0, because Time.deltaTime would
		// otherwise stay 0 and the loop would never end.
		while(elapsed < duration)
		{
			t = elapsed / duration;
			screenBlocker.color = Color.Lerp (noColor, blackColor, t);
			elapsed += Time.deltaTime;
			yield return null;
		}
		screenBlocker.color = blackColor;
		
		Resources.UnloadUnusedAssets();
		Time.timeScale = 0f;
		
		hudCanvas.GetComponent<GraphicRaycaster>().enabled = false;
		dialogCanvas.GetComponent<GraphicRaycaster>().enabled = false;
		rootCanvas.GetComponent<CanvasScaler>().enabled = false;
		bool showingAd = AdManager.instance.showVideoAd();
		
		// When no ad can be shown, the closed callback fires directly so AdClosed (subscribed in
		// Start) restores the UI.
		if(!showingAd && AdManager.instance.adClosedCallback != null) {
			AdManager.instance.adClosedCallback();
		}
	}
	
	public void AdClosed() 
	{
		StartCoroutine("_AdClosed");
	}

	/// <summary>
	/// Restores input, scaling and normal time first. The reverse fade below depends on
	/// Time.deltaTime, which is 0 while timeScale is 0.
	/// </summary>
	public IEnumerator _AdClosed()
	{
		hudCanvas.GetComponent<GraphicRaycaster>().enabled = true;
		dialogCanvas.GetComponent<GraphicRaycaster>().enabled = true;
		rootCanvas.GetComponent<CanvasScaler>().enabled = true;
		ClickReceiver.instance.disable = false;
		Time.timeScale = 1;

		// The fade runs only if the blocker is showing, so a close without a prior _ShowAd does
		// nothing visible.
		if(screenBlocker.gameObject.activeSelf)
		{
			float duration = AD_BLOCKER_FADE_TIME;
			float elapsed = 0f;
		
			Color noColor = new Color(0f,0f,0f,0f);
			Color blackColor = new Color(0f,0f,0f,1f);
			float t = 0f;
		
			while(elapsed < duration)
			{
				t = elapsed / duration;
				screenBlocker.color = Color.Lerp (blackColor, noColor, t);
				elapsed += Time.deltaTime;
				yield return null;
			}
		
			screenBlocker.color = noColor;
			screenBlocker.gameObject.SetActive(false);
		}
	}
	#endregion
	
	public void Prestige()
	{
		// The subscription catches the reward loot rolled during prestige. It is removed either in
		// PrestigeRewardLootRolled or later in PrestigeRoutine, and removing a handler that is not
		// attached is harmless.
		LootTableManager.instance.OnLootRolled += this.PrestigeRewardLootRolled;
		StartCoroutine(PrestigeRoutine());
	}

	public void PrestigeActions()
	{
		PlayerManager.instance.Prestige(true);
		InventoryManager.instance.pendingInventoryDictionary.Clear();
	}
	
	private IEnumerator PrestigeRoutine()
	{
		// Waits until no dialog is showing, then locks combat, clicks, intermittent ads and the
		// bottom tabs for the animation.
		while(DialogManager.instance.IsAnyDialogShowing(true))
		{
			yield return null;
		}
		if (OnPrestigeAnimationBegin != null)
		{
			OnPrestigeAnimationBegin();
		}
		CombatManager.instance.CombatPaused = true;
		ClickReceiver.instance.disable = true;
		IntermittentAdManager.instance.SetEnabled(false);
		BottomMenu.instance.SetTabsEnabled(false);
		
		float elapsed = 0f;
		float duration = PRESTIGE_FADE_OUT_UI_DURATION;
		
		float t = 0f;	
		while(elapsed < duration)
		{
			t = elapsed / duration;
			SetUIElementAlpha(1-t);
			elapsed += Time.deltaTime;
			yield return null;
		}
		SetUIElementAlpha(0f);
		// elapsed is reset after every timed loop because the same variable drives each phase.
		elapsed = 0;

		yield return new WaitForSeconds(PRESTIGE_WAIT_DURATION);

		//Fade to full white
		GameObject whiteFade = new GameObject();
		Image whiteFadeImg = whiteFade.AddComponent<Image>();
		RectTransform whiteFadeRect = whiteFade.GetComponent<RectTransform>();
		CanvasGroup whiteFadeGroup = whiteFade.AddComponent<CanvasGroup>();
		// The full-screen overlay is stretched over the whole dialog canvas by zero offsets on
		// 0..1 anchors.
		whiteFadeRect.SetParent(this.dialogCanvas.transform, false);
		whiteFadeRect.anchorMin = Vector2.zero;
		whiteFadeRect.anchorMax = Vector2.one;
		whiteFadeRect.offsetMin = whiteFadeRect.offsetMax = Vector2.zero;
		whiteFadeImg.color = Color.white;//full white

		duration = PRESTIGE_FADE_TO_WHITE_DURATION;
		while(elapsed < duration)
		{
			float alpha = elapsed / duration;
			whiteFadeGroup.alpha = alpha;
			elapsed += Time.deltaTime;
			yield return null;
		}
		whiteFadeGroup.alpha = 1f;
		elapsed = 0;
		
		yield return new WaitForSeconds(PRESTIGE_WAIT_WHITE_SCREEN_DURATION);//short pause at full white

		if(this.OnPrestigeAnimationEnd != null)
		{
			this.OnPrestigeAnimationEnd();
		}
		
		// Stages completed are captured before PrestigeActions, so the post-prestige dialog gets
		// the value from before the prestige call.
		postPrestigeDialog.cachedStagesCompleted = PlayerManager.instance.GetStagesCompleted();
		EnvironmentManager.instance.OnPrestige();
		PrestigeActions();

		// The same overlay is reused as an 80% black dimmer. It is moved to the sibling index
		// after the bottom menu, then the type chooser is shown.
		whiteFadeImg.color = Color.black;
		whiteFadeImg.transform.SetSiblingIndex(BottomMenu.instance.transform.GetSiblingIndex()+1);
		float postPrestigeAlpha = 0.8f;
		whiteFadeGroup.alpha = postPrestigeAlpha;
		
		chooseTypeDialog.LoadAndShow(null);
		SetUIElementAlpha(1f);
		
		LootTableManager.instance.OnLootRolled -= this.PrestigeRewardLootRolled;
		// Waits until both the reward reveal and the type chooser are closed before the
		// post-prestige summary is shown.
		while(revealCardDialog.isActiveAndEnabled || chooseTypeDialog.isShowing)
		{
			yield return null;
		}
		postPrestigeDialog.gameObject.SetActive(true);
		
		yield return postPrestigeDialog.PresentAnimationRoutine();

		CanvasGroup postPrestigeGroup = postPrestigeDialog.GetComponent<CanvasGroup>();

		whiteFadeGroup.alpha = postPrestigeAlpha;
		
		// Over 0.5 seconds the dimmer fades from 0.8 to 0 and the summary dialog from 1 to 0. At t
		// = 0.5, for example, they are 0.4 and 0.5.
		duration = 0.5f;
		while(elapsed < duration)
		{
			t = elapsed / duration;
			whiteFadeGroup.alpha = postPrestigeAlpha * (1 - t);
			postPrestigeGroup.alpha = 1 - t;
			elapsed += Time.deltaTime;
			yield return null;
		}
		
		Destroy(whiteFade);
		postPrestigeDialog.gameObject.SetActive(false);

		// Alpha is reset to 1 after hiding the summary, so its next presentation starts opaque.
		postPrestigeGroup.alpha = 1f;
		
		CombatManager.instance.CombatPaused = false;
		ClickReceiver.instance.disable = false;
		IntermittentAdManager.instance.SetEnabled(true);
		BottomMenu.instance.SetTabsEnabled(true);
		
		liveEventsDialog.PlayerPrestigeFinished();
		
		// The panel effect and post-prestige guide run only when the live events dialog is not
		// open after PlayerPrestigeFinished.
		if(!liveEventsDialog.gameObject.activeInHierarchy)
		{
			StartCoroutine(PrestigeTeammatePanelAnimation());
			if (PostPrestigeGuide.instance.CanGuideStart()) { 
				PostPrestigeGuide.instance.GuideStart();
			}
		}

		EncounterManager.instance.OnPrestige();
	}

	private IEnumerator PrestigeTeammatePanelAnimation() {
		AudioManager.instance.PlaySound(AudioManager.instance.prestigeCharge);

		// Original positions are recorded for every panel, but only occupied panels shake and emit
		// particles.
		AlliedCombatantPanel[] acPanels = teammatePanel.GetComponentsInChildren<AlliedCombatantPanel>();
		int numberOfSteps = 25;

		var vibrateObj = new GoTweenFlow();
		Vector2[] origPos = new Vector2[acPanels.Length];
		for (int i = 0; i < acPanels.Length; i++) {
			origPos[i] = acPanels[i].transform.localPosition;
			if (acPanels[i].state != AlliedCombatantPanel.State.Occupied) {
				continue;
			}

			var vibrateConfig = new GoTweenConfig();
			vibrateConfig.shake(new Vector3(3, 5), GoShakeType.Position, 1, true);
			vibrateConfig.setIterations(numberOfSteps, GoLoopType.PingPong);
			vibrateObj.insert(0, new GoTween(acPanels[i].rectTransform, 0.1f, vibrateConfig));
		}
		vibrateObj.play();

		AudioManager.instance.PlaySound(AudioManager.instance.prestigeCharge);

		// Over 25 frames, each occupied panel gets one upgrade particle per frame at a random
		// point inside its rect.
		for (int i = 0; i < numberOfSteps; i++) {
			for (int panelIndex = 0; panelIndex < acPanels.Length; panelIndex++) {
				if (acPanels[panelIndex].state != AlliedCombatantPanel.State.Occupied) {
					continue;
				}

				var trailParticleObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/FX/FXCardUpgrade2")) as GameObject;
				trailParticleObj.transform.SetParent(acPanels[panelIndex].transform);

				Rect rect = acPanels[panelIndex].rectTransform.rect;
				trailParticleObj.transform.localPosition = new Vector2(
					UnityEngine.Random.Range(rect.width * -0.5f, rect.width * 0.5f),
					UnityEngine.Random.Range(rect.height * -0.5f, rect.height * 0.5f)
				);

				ParticleSystemRenderer[] particles = trailParticleObj.GetComponentsInChildren<ParticleSystemRenderer>();
				for (int j = 0; j < particles.Length; j++) {
					// Particle sorting is offset into the HUD canvas's layer and order so the
					// particles draw with the HUD.
					particles[j].sortingOrder += hudCanvas.sortingOrder;
					particles[j].sortingLayerID = hudCanvas.sortingLayerID;
				}
			}
			yield return null;
		}

		// After the shake completes, all panels are put back at their recorded positions.
		vibrateObj.complete();

		for (int i = 0; i < acPanels.Length; i++) {
			acPanels[i].transform.localPosition = origPos[i];
		}
	}

	public void PresentCurrencyAnimation(Vector3 startingWorldPosition, FloatingCurrency.FloatingCurrencyType type, System.Action callback = null, float desiredZ = 8, float relativeStrength = 1, Vector3? overrideDestination = null, List<Vector3> overrideBezierPoints = null) 
	{
		// Event tokens get no animation, but the callback still runs immediately so the caller's
		// follow-up is not lost.
		if(type == FloatingCurrency.FloatingCurrencyType.EventToken) 
		{	//we don't need floating currency for event tokens since we have the progress bar at the top
			if(callback != null)
			{
				callback();
			}
			
			return;
		}	
		
		Vector3 destination = Vector3.zero;
		if(overrideDestination != null) 
		{
			destination = (Vector3)overrideDestination;
		}
		else
		{
			destination = DefaultFloatingCurrencyDestination(type);
		}
		
		// The z of the destination, explicit or default, is overwritten with desiredZ, so start
		// and end share one depth.
		destination.z = desiredZ;
		FloatingCurrencyConfig currencyConfig = new FloatingCurrencyConfig();
		currencyConfig.type = type;
		currencyConfig.startPosition = new Vector3(startingWorldPosition.x, startingWorldPosition.y, desiredZ);
		currencyConfig.destination = destination;
		currencyConfig.desiredZ = desiredZ;
		currencyConfig.relativeStrength = relativeStrength;
		currencyConfig.overrideBezierPoints = overrideBezierPoints;
		currencyConfig.callback = callback;
		currencyConfig.burstParent = this.iconLayerCanvas;
		
		StartCoroutine(CurrencyAnimation(currencyConfig));
	}

	public void PresentCurrencyAnimation(FloatingCurrencyConfig currencyConfig) 
	{
		// Of these types, only gold plays an earned sound here. Other sounds come from
		// CurrencyAnimation.
		switch (currencyConfig.type) 
		{
			case FloatingCurrency.FloatingCurrencyType.Cash:
				break;
			case FloatingCurrency.FloatingCurrencyType.Gold:
				AudioManager.instance.PlaySound(AudioManager.instance.goldEarned);
				break;
			case FloatingCurrency.FloatingCurrencyType.EventToken:
				break;
		}

		// Unset destination and burst parent fall back to the default target and the icon layer.
		if(currencyConfig.destination == null)
		{
			currencyConfig.destination = DefaultFloatingCurrencyDestination(currencyConfig.type);
		}
		
		if(currencyConfig.burstParent == null)
		{
			currencyConfig.burstParent = this.iconLayerCanvas;	//default to icon layer
		}
		
		StartCoroutine(CurrencyAnimation(currencyConfig));
	}
	
	public IEnumerator CurrencyAnimation(FloatingCurrencyConfig currencyConfig) 
	{
		int batchCount = currencyConfig.batchSize;
		// The perk point display is activated only when perk points fly to their default target.
		if(currencyConfig.type == FloatingCurrency.FloatingCurrencyType.PerkPoint
		&& currencyConfig.destination.GetValueOrDefault() == DefaultFloatingCurrencyDestination(currencyConfig.type)) {
			perkPointDisplay.gameObject.SetActive(true);
		}
		
		currencyConfig.GenerateFloatingCurrency();

		for(int i = 0; i < currencyConfig.currencyBurst.Count; i++)
		{
			FloatingCurrency currFab = currencyConfig.currencyBurst[i];
			currFab.transform.position = currencyConfig.startPosition.GetValueOrDefault();
			currFab.Animate((Vector3)currencyConfig.destination);
			
			// A tick sound plays on every second batch. With batchSize 5, it plays at items 0, 10
			// and 20, and the routine yields after items 4, 9 and 14.
			if(i % (batchCount * 2) == 0) {
				if(currFab.currencyType == FloatingCurrency.FloatingCurrencyType.EventToken) {
					AudioManager.instance.PlaySound(AudioManager.instance.eventPointEarned);
				}
				else if(currFab.currencyType == FloatingCurrency.FloatingCurrencyType.Shard) {
					AudioManager.instance.PlaySound(AudioManager.instance.shardTick);
				}
				else if(currFab.currencyType == FloatingCurrency.FloatingCurrencyType.PerkPoint) {
					AudioManager.instance.PlaySound(AudioManager.instance.perkPointEarned);
				}
			}
			
			if(i % batchCount == batchCount - 1) 
			{
				yield return null;	//spread animation across 2 frames to smooth out
			}
		}
	}
	
	
	public Vector3 DefaultFloatingCurrencyDestination(FloatingCurrency.FloatingCurrencyType type) 
	{
		// Perk points fly to the perk display. Every other type goes to the main cash icon, or to
		// the cash container itself when it has no icon.
		Vector3 destination = Vector3.zero;
		switch (type) 
		{
			case FloatingCurrency.FloatingCurrencyType.PerkPoint:
				destination = perkPointDisplay.currencyDestination;
				break;
			case FloatingCurrency.FloatingCurrencyType.Shard:
			case FloatingCurrency.FloatingCurrencyType.EventToken:
			case FloatingCurrency.FloatingCurrencyType.Cash:
			case FloatingCurrency.FloatingCurrencyType.Gold:
			default:
				Image img = mainCashContainer.CurrencyIcon;
				
				if(img == null) 
				{
					destination = mainCashContainer.transform.position;
				}
				else
				{
					destination = img.transform.position;
				}
				break;
		}
		return destination;
	}


	public void OnEmptyStackBackButtonPressed()
	{
		TLDebug.Log ("Back button hit on canvas -- Attempt to exit");

		// Only on Android: after confirmation, the app's activity is moved to the background
		// rather than the process being ended.
		if(Application.platform == RuntimePlatform.Android) {

			GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/ConfirmExit"), true, (bool dialogResult) => {
				if (dialogResult) {
					AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
					activity.Call<bool>("moveTaskToBack", true);
				}
			});
		}

	}

	public void OnOpponentKnockedOut(Opponent opp, double reward)
	{
		FloatingCurrencyConfig currencyConfig = new FloatingCurrencyConfig();
		currencyConfig.type = FloatingCurrency.FloatingCurrencyType.Cash;
		currencyConfig.startPosition = new Vector3(0, 4.2f);
		// The coin reward is passed as the animation callback instead of being redeemed
		// immediately.
		currencyConfig.callback = delegate {
			InventoryManager.instance.RedeemPendingCurrency("coin", reward);
		};
		
		currencyConfig.desiredZ = 15;
		// Bosses get a full-strength burst and other opponents half strength.
		currencyConfig.relativeStrength = opp.IsBoss ? 1 : 0.5f;
		currencyConfig.burstRadius = 2.6f;
		
		PresentCurrencyAnimation(currencyConfig);
		// After a boss knockout, at most one guide starts, and the perk guide is checked before
		// the objectives guide.
		if (opp.IsBoss 
		&& PerkGuide.instance.CanGuideStart()) {
			PerkGuide.instance.GuideStart();
		}
		else if (opp.IsBoss 
		&& ObjectivesGuide.instance.CanGuideStart()) {
			ObjectivesGuide.instance.GuideStart();
		}
 	}

	public void ShowBackedPurchasePrompt(Package closestPackage, Package recommendedPackage, InventoryManager.BackedPurchaseCallback callback)
    {
        // Ignored while the dialog is already open, so the first prompt's packages and callback
        // are kept.
        if (backedPurchaseDialog.gameObject.activeInHierarchy)
        {
            return;
        }

		backedPurchaseDialog.gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
        backedPurchaseDialog.ClosestPackage = closestPackage;
        backedPurchaseDialog.RecommendedPackage = recommendedPackage;
        backedPurchaseDialog.PurchaseCallback = callback;

        // The packages and callback are assigned before UpdatePackages reads them.
        backedPurchaseDialog.UpdatePackages();
    }

	private void OnPackagePurchaseFailed(Package package, bool userCancelled) 
	{
		// A user cancellation shows nothing. Any other failure shows a localized error popup.
		if (!userCancelled) 
		{
			GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("General/PurchaseError"), false, null);
		}
	}
	
	#region SuperMoveText
	public void PlayerUsedSpecial(double damage) {
		var player = PlayerManager.instance.Player;
		string signatureMoveText = LocalizationManager.GetTermTranslation(SIGNATURE_MOVE_TERM_PREFIX + player.Identifier);
		// The localized move line has its placeholder replaced with the upper-cased signature move
		// name.
		signatureMoveText = signatureMoveText.Replace("{[MOVE_NAME]}", player.SignatureMoveName.ToUpper());
		var element = BigTextManager.instance.EnqueueText(signatureMoveText, player.GetCombatantType().Color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp, 0) as SigMoveEpicElement;
		element.SetSigMoveType(player.GetCombatantType());

		// The ticker line, enqueued with offset 44, appears only once the tutorial is finished.
		if(GuideManager.instance.HasGuideFinished())
		{
			var element2 = BigTextManager.instance.EnqueueText(player.GetSignatureMoveTickerText(), player.GetCombatantType().Color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp, 44) as SigMoveEpicElement;
			element2.SetSigMoveType(player.GetCombatantType());
		}
	}
	
	private void TeammateUsedSpecial(Teammate teammate, double damage) {
		var color = teammate.GetCombatantType().Color;
		string identifier = SIGNATURE_MOVE_TERM_PREFIX + teammate.Identifier;
		// Teammate banners upper-case the whole localized line and do no placeholder replacement.
		string signatureMoveText = LocalizationManager.GetTermTranslation(identifier).ToUpper();
		var element = BigTextManager.instance.EnqueueText(signatureMoveText, color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp,0) as SigMoveEpicElement;
		element.SetSigMoveType(teammate.GetCombatantType());

		if(GuideManager.instance.HasGuideFinished())
		{
			var element2 = BigTextManager.instance.EnqueueText(teammate.GetSignatureMoveTickerText(), color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp,44) as SigMoveEpicElement;
			element2.SetSigMoveType(teammate.GetCombatantType());
		}
	}
	
	private void OpponentChanged(Opponent opponent)
	{
		// After the tutorial, a miniboss gets an untitled main-event banner and a boss gets its
		// name term. Other opponent types get nothing.
		switch (opponent.OppType)
		{
			case Opponent.OpponentType.Miniboss:
				if (GuideManager.instance.HasGuideFinished())
				{
					BigTextManager.instance.EnqueueText(null, opponent.GetCombatantType().Color, BigTextManager.EpicStyle.MainEvent, false, false, 0.5f, EpicElement.EndAnimation.FadeOutAndSlideUp, 0);
				}
				break;
			case Opponent.OpponentType.Boss:
				if (GuideManager.instance.HasGuideFinished())
				{
					BigTextManager.instance.EnqueueTerm(opponent.GetNameTerm(), opponent.GetCombatantType().Color, BigTextManager.EpicStyle.MainEvent, false, false, 0.5f, EpicElement.EndAnimation.FadeOutAndSlideUp);
				}
				break;
			default:
				break;
		}
	}
	#endregion
}
