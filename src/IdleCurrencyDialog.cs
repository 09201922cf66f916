/*
 * Runs the idle-income reward dialog. PresentIdleIncome stores the amount and elapsed seconds,
 * opens the dialog and either plays a count-up or just writes the amount. The count-up runs for 60
 * frames: time counts down, the amount counts up, a fill bar grows and pooled cash sprites fall. A
 * completed rewarded ad calls DoubleAmount, which doubles the stored amount and replays a shorter
 * count-up; if an ad starts mid-animation, ShortCircuitAnimation jumps to the final values first.
 * CollectClicked grants the amount and launches a floating-currency burst. Enabling pauses combat
 * and resets the collect button; disabling undoes that and sends analytics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using System;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Helpers;
using Spine.Unity;
using Spine;

public class IdleCurrencyDialog : MonoBehaviour
{
#region Fields

  [SerializeField]
  private Text amountText;
  [SerializeField]
  private Image rewardImage;
  [SerializeField]
  private RequestAdViewButton _doubleButton;
  [SerializeField]
  private Button collectButton;
  [SerializeField]
  private ButtonStyle normalCollectStyle;
  [SerializeField]
  private ButtonStyle doubledCollectStyle;
  /// <summary>
  /// The reward being shown. DoubleAmount multiplies it by 2, and CollectClicked grants whatever it
  /// holds at click time.
  /// </summary>
  private double amount;
  [SerializeField]
  private Text timeHeaderText;
  [SerializeField]
  private Text timeSubtitleText;
  [SerializeField]
  private Text timeText;
  [SerializeField]
  private RectTransform cashFallContainer;
  [SerializeField]
  private GameObject maxIncomeReachedObject;

  [SerializeField]
  private GameObject cashFallPrefab;
  [SerializeField]
  private CanvasGroup adLoadingObject;

  /// <summary>
  /// Pool key for the falling cash sprites. CashFallRoutine creates the pool under this name only
  /// if it does not exist yet.
  /// </summary>
  private static string POOL_NAME = "cash-fall";

  /// <summary>
  /// Whole seconds from PresentIdleIncome; the int cast drops fractions, so 3599.9 becomes 3599.
  /// </summary>
  private System.TimeSpan timespan;

  /// <summary>
  /// True only while AnimateIdleIncome is running. AdStarted reads it to decide whether to jump to
  /// the end state.
  /// </summary>
  private bool _presentingIdleIncome;
  private Coroutine _maxRoutine;

  private AudioSource _cashFallSound;

  private CashContainer _cashContainer;

  /// <summary>
  /// Reset on every enable and set by DoubleAmount. It drives the burst strength in CollectClicked
  /// and the analytics in OnDisable.
  /// </summary>
  private bool wasDoubled;

#endregion

#region Overrides

  private void Awake()
  {
    // Falls back to a child button when none is assigned; Start, OnEnable and OnDisable all
    // dereference it.
    if(_doubleButton == null) {
      _doubleButton = GetComponentInChildren<RequestAdViewButton>();
    }

    // Unparent the cash stack sprite and hide it so it's not visible on editor runtime
    cashFallPrefab.transform.SetParent(null);
    // The detached prefab becomes the template CashFallRoutine hands to CreatePool.
    cashFallPrefab.hideFlags = HideFlags.HideInHierarchy;
  }

  void Start()
  {
    // Subscribed once for the component's lifetime, unlike OnAdStarted, which is added in OnEnable
    // and removed in OnDisable.
    _doubleButton.AdViewComplete += AdViewComplete;
    AdManager.instance.availabilityChangedCallback += OnAdAvailabilityChanged;

    // Only layouts without a time label get a copy of the HUD CashContainer, parented here with
    // its local layout kept (worldPositionStays false).
    if (timeText == null) {
        _cashContainer = GameController.instance.hudCanvas.GetComponentInChildren<CashContainer> ();
        _cashContainer = Instantiate<CashContainer> (_cashContainer);
        _cashContainer.transform.SetParent (transform, false);
    }
  }

  void OnEnable()
  {
    wasDoubled = false;

    // Closes every other dialog except the GenericDialog that holds this one, then registers this
    // dialog.
    DialogManager.instance.CloseAllDialogs(GetComponentInParent<GenericDialog>());
    DialogManager.instance.ShowDialog(gameObject);

    // Both sides of combat stay paused while the dialog is enabled; OnDisable clears both flags.
    CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

    _doubleButton.GetComponent<Button>().interactable = true;
    _doubleButton.GetComponent<RequestAdViewButton>().OnAdStarted += AdStarted;

    // Restores the normal style and the DontDouble label, because DoubleAmount may have switched
    // them during the previous showing.
    if(collectButton != null && normalCollectStyle != null) {
      StandardButton button = collectButton.GetComponent<StandardButton>();
      button.SetButtonStyle(normalCollectStyle);
      button.ApplyButtonStyle();
    }

    if(collectButton != null) {
      collectButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Idle/DontDouble");
    }
  }

  void OnDisable()
  {
    CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;

    _doubleButton.GetComponent<RequestAdViewButton>().OnAdStarted -= AdStarted;
    // Coroutines stop when the object is disabled, so the stale handle is cleared here.
    _maxRoutine = null;

    if(_cashFallSound != null && _cashFallSound.isPlaying) {
      _cashFallSound.Stop();
      _cashFallSound = null;
    }

    // Walks from the last child down so the index stays valid even if Recycle detaches children.
    for(int i = cashFallContainer.childCount - 1; i >= 0; --i) {
      ObjectPool.instance.Recycle(cashFallContainer.GetChild(i).gameObject);
    }

    if (wasDoubled) {
        Singleton<AppsFlyerManager>.instance.TrackEvent ("af_content_view", new Dictionary<string, string> {
            {"af_content_type", "idle-double"}
        });
    }

    // Sent on every disable, with Watched Ad true or false.
    AnalyticsManager.instance.TagEvent("Idle Double", new Dictionary<string, object> {
      {"Watched Ad", wasDoubled}
    });

    DialogManager.instance.HideDialog(gameObject);
  }

#endregion

#region API

  public void SetAmountLabel(double amount)
  {
    amountText.text = string.Format("+ {0}", InventoryManager.instance.FormatValueString(amount));
  }

  public void SetTimeLabel(System.TimeSpan time)
  {
    // Anything under a minute, including negative values from the countdown, shows as 60 seconds;
    // 25 s reads as one minute.
    if(time.TotalSeconds < 60d) {
      time = new System.TimeSpan(0, 0, 60);
    }
    timeText.text = StringFormatter.LongTimeString(time);
  }

  public void PresentIdleIncome(double amount, double time = 0d)
  {
    if(GetComponent<GenericDialog>() != null) {
      gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
    } else {
      gameObject.SetActive(true);
    }

    this.amount = amount;
    // Time is given in seconds; the default of 0 still displays as one minute through
    // SetTimeLabel.
    timespan = new TimeSpan(0, 0, (int)time);
    Debug.Log("Time: " + timespan.TotalSeconds);

    // The full animation needs both labels; otherwise only the amount text is written.
    if(amountText != null && timeText != null) {
      StartCoroutine("AnimateIdleIncome");
    } else {
      amountText.text = string.Format("+ {0}", InventoryManager.instance.FormatValueString(amount));
    }

    // Applies the current ad availability right away. This must come after the activation above,
    // because OnAdAvailabilityChanged returns early while the dialog is inactive.
    OnAdAvailabilityChanged(AdManager.instance.canShowVideoAd());
  }

  public void ShortCircuitAnimation()
  {
    // Stops every coroutine on this component: the count-up, the cash falls, the double count-up
    // and the ad-loading pulse.
    StopAllCoroutines();
    _maxRoutine = null;
    if(_cashFallSound != null) {
      _cashFallSound.Stop();
      _cashFallSound = null;
    }
    for(int i = cashFallContainer.childCount - 1; i >= 0; --i) {
      ObjectPool.instance.Recycle(cashFallContainer.GetChild(i).gameObject);
    }

    SetAmountLabel(amount);
    amountText.gameObject.SetActive(true);

    SetTimeLabel(timespan);
    timeText.gameObject.SetActive(true);
    timeHeaderText.gameObject.SetActive(true);
    timeSubtitleText.gameObject.SetActive(true);

    // The bar fill is elapsed time over max time, clamped to [0.25, 1]. With an 8 h max, 2 h gives
    // 0.25 and 30 min gives 0.0625, raised to 0.25.
    rewardImage.fillAmount = Mathf.Clamp((float)(timespan.TotalSeconds / ConfigManager.instance.IdleIncomeMaxTime), 0.25f, 1f);

    _presentingIdleIncome = false;
  }

  public void CollectClicked()
  {
    // Grant the currency
    InventoryManager.instance.ChangeCoins(amount, true);
    AudioManager.instance.PlaySound(AudioManager.instance.idleCashCollect);

    // Hide the dialog
    if (GetComponent<GenericDialog>() != null) {
      gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
    }
    else {
      gameObject.SetActive (false);
    }

    // Shows the double button again, since DoubleAmount hid it.
    _doubleButton.gameObject.SetActive(true);

    // Animate currency moving
    Action callback = () =>
    {
        // The lambda reads the amount field when it runs, not when it is created.
        InventoryManager.instance.RedeemPendingCurrency("coin", amount, true, tag: AnalyticsTag.Ads);
    };
    var startPosition = transform.position;
    var config = new FloatingCurrencyConfig(); 
    config.startPosition = startPosition;
    config.type = FloatingCurrency.FloatingCurrencyType.Cash;
    config.burstRadius = 2f;
    config.callback = callback;
    // Doubled rewards burst at 2.5 times the normal strength.
    config.relativeStrength = wasDoubled ? 2.5f : 1f;
    config.burstParent = GameController.instance.iconLayerCanvas;
    GameController.instance.PresentCurrencyAnimation(config);
  }

  public void DoubleAmount()
  {
    wasDoubled = true;
    _doubleButton.gameObject.SetActive(false);

    if (collectButton != null && doubledCollectStyle != null) {
      StandardButton button = collectButton.GetComponent<StandardButton>();
      button.SetButtonStyle(doubledCollectStyle);
      button.ApplyButtonStyle();
    }

    if(collectButton != null) {
      collectButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Idle/Collect");
    }

    maxIncomeReachedObject.gameObject.SetActive(false);
    maxIncomeReachedObject.GetComponentInChildren<Localize>().SetTerm("Dialogs/Idle/Doubled");

    // The order matters. StartCoroutine runs DoubleAmountRoutine up to its first yield, so its
    // locals capture the undoubled amount before the next line doubles it. With 1000, the label
    // counts from 1000 to 2000.
    StartCoroutine(DoubleAmountRoutine());
    amount *= 2d;
  }

#endregion

#region Routines

  /// <summary>
  /// Timeline: 0.25 s plus one frame, then the header; 0.3 s, then the subtitle; 0.15 s, then the
  /// time; 0.6 s, then the amount from zero; then 60 frames of counting.
  /// </summary>
  public IEnumerator AnimateIdleIncome()
  {
    _presentingIdleIncome = true;
    // The amount label's parent IconLabel is hidden and shown as one unit.
    var reward = amountText.transform.parent.GetComponent<IconLabel>();

    maxIncomeReachedObject.SetActive(false);
    timeText.gameObject.SetActive(false);
    timeSubtitleText.gameObject.SetActive(false);
    timeHeaderText.gameObject.SetActive(false);
    reward.gameObject.SetActive(false);
    rewardImage.fillAmount = 0f;

    double maxTime = ConfigManager.instance.IdleIncomeMaxTime;
    TimeSpan maxTimespan = new System.TimeSpan(0, 0, (int)maxTime);

    yield return new WaitForSeconds(0.25f);
    yield return null;
    timeHeaderText.gameObject.SetActive(true);
    yield return new WaitForSeconds(0.3f);
    timeSubtitleText.gameObject.SetActive(true);
    yield return new WaitForSeconds(0.15f);

    System.TimeSpan presentedTime = new System.TimeSpan(timespan.Days, timespan.Hours, timespan.Minutes, timespan.Seconds);
    SetTimeLabel(presentedTime);
    timeText.gameObject.SetActive(true);

    yield return new WaitForSeconds(0.6f);
    SetAmountLabel(0d);
    reward.gameObject.SetActive(true);

    double grantedCurrency = 0d;
    double deductedTime = 0d;

    // Over 60 frames, each frame adds amount/60 and subtracts ceil(seconds/60). For 3 h (10800 s)
    // and 6000 coins, that is 180 s and 100 coins per frame. Because of the ceiling, 10801 s uses
    // 181 s per frame and overshoots below zero, which SetTimeLabel clamps to one minute.
    double currencyInterval = amount / 60d;
    int timeInterval = (int)System.Math.Ceiling(timespan.TotalSeconds / 60d);

    // The bar grows by an equal step each frame and reaches the clamped ratio after 60 frames.
    float barDestination = Mathf.Clamp((float)(timespan.TotalSeconds / maxTime), 0.25f, 1f);
    float barInterval = barDestination / 60;

    StartCoroutine(CashFallRoutine());

    for(int i = 0; i < 60; ++i)
    {
      presentedTime = presentedTime.Subtract(new System.TimeSpan(0, 0, timeInterval));
      SetTimeLabel(presentedTime);
      deductedTime += timeInterval;
      rewardImage.fillAmount += barInterval;

      // Fires once, on the first frame where deducted time exceeds the max. With an 8 h max (28800
      // s) and 36000 s at 600 s per frame, that is frame 49 (29400 s).
      if(deductedTime > maxTime
        && maxIncomeReachedObject != null
        && !maxIncomeReachedObject.activeSelf) {

        // Days and hours only. An 8 h max gives "8h", 24 h gives "1d0h" and 30 h gives "1d6h".
        string maxTimeLabel = string.Format("{0}{1}h", maxTimespan.Days > 0 ? maxTimespan.Days + "d" : string.Empty, maxTimespan.Hours);

        maxIncomeReachedObject.GetComponentInChildren<Localize>().SetTerm("Dialogs/Idle/MaxTime");
        maxIncomeReachedObject.GetComponentInChildren<LocalizationParamsManager>().SetParameterValue("TIME", maxTimeLabel, true);
        maxIncomeReachedObject.SetActive(true);
        AudioManager.instance.PlaySound(AudioManager.instance.idleCashMax);
      }

      grantedCurrency += currencyInterval;
      SetAmountLabel(grantedCurrency);

      yield return null;
    }

    // Snaps to the exact amount, because the summed intervals can drift through floating-point
    // rounding.
    SetAmountLabel(amount);
    // Blinks the time label, then restores the full original duration.
    timeText.gameObject.SetActive(false);
    yield return new WaitForSeconds(0.1f);

    timeText.gameObject.SetActive(true);
    SetTimeLabel(timespan);

    _presentingIdleIncome = false;
  }

  public IEnumerator MaxedTimeRoutine()
  {
    // Clears the handle and ends. While the handle is set, DoubleAmountRoutine will not start
    // another instance.
    _maxRoutine = null;
    yield break;
  }

  /// <summary>
  /// Spawns one bundle per frame. Every bundle except the last falls in its own coroutine; the last
  /// is awaited inline so the looped pile-up sound stops when it lands.
  /// </summary>
  public IEnumerator CashFallRoutine(int cashBundles = 40)
  {
    if(!ObjectPool.instance.PoolExists(POOL_NAME)) {
      ObjectPool.instance.CreatePool(cashFallPrefab, POOL_NAME, cashBundles);
    }

    _cashFallSound = AudioManager.instance.PlaySound(AudioManager.instance.idleCashPileup, loop: true);

    var spawnRectTrans = cashFallContainer.GetComponent<RectTransform>();
    for(int i = 0; i < cashBundles; ++i) {
      var cash = ObjectPool.instance.Spawn(POOL_NAME);
      cash.SetActive(true);
      var cashTransform = cash.transform as RectTransform;
      cashTransform.SetParent(spawnRectTrans, false);
      // Starts at a random x within half the container width either side, and at y equal to half
      // the container height plus the sprite's height.
      cashTransform.localPosition = new Vector2(UnityEngine.Random.Range(-0.5f * spawnRectTrans.rect.width, 0.5f * spawnRectTrans.rect.width), 0.5f * spawnRectTrans.rect.height + cashTransform.rect.height);

      if(i == cashBundles - 1) {
        yield return IndividualCashFallRoutine(cashTransform, spawnRectTrans);

        if (_cashFallSound != null) {
            _cashFallSound.Stop ();
        }

        _cashFallSound = null;
      }
      else {
        StartCoroutine(IndividualCashFallRoutine(cashTransform, spawnRectTrans));
      }
      yield return null;
    }
    yield return null;
  }

  public IEnumerator IndividualCashFallRoutine(RectTransform cash, RectTransform container)
  {
    // Random vertical flip for variety.
    if(UnityEngine.Random.value > 0.5f) {
      cash.localScale = Vector3.one;
    }
    else {
      cash.localScale = new Vector3(1, -1, 1);
    }

    // Moves 21 units down and rotates 3 degrees per frame, so fall speed depends on frame rate. It
    // stops below 40% of the container height under its origin.
    while(cash.localPosition.y > -0.4f * container.rect.height) {
      cash.localPosition += new Vector3(0, -21);
      cash.localRotation = Quaternion.Euler(cash.localRotation.eulerAngles + Vector3.back * 3);
      yield return null;
    }

    ObjectPool.instance.Recycle(cash.gameObject);
  }

  public IEnumerator DoubleAmountRoutine()
  {
    // Locals are captured before the first yield, so they come from the undoubled amount (see
    // DoubleAmount).
    double displayAmount = amount;
    double finalAmount = System.Math.Round(amount * 2d);
    double tickAmount = amount / 60d;

    // Waits until the screen blocker is gone before animating.
    while(GameController.instance.screenBlocker.gameObject.activeSelf) {
      yield return null;
    }

    if(maxIncomeReachedObject.activeSelf && _maxRoutine == null) {
      _maxRoutine = StartCoroutine("MaxedTimeRoutine");
    }

    yield return new WaitForSeconds(0.15f);

    StartCoroutine(CashFallRoutine());

    for(int i = 0; i < 60; ++i) {
      yield return null;
      displayAmount += tickAmount;
      SetAmountLabel(displayAmount);
    }

    // The label shows the rounded double, while the amount field itself keeps the unrounded
    // product.
    SetAmountLabel(finalAmount);
    maxIncomeReachedObject.gameObject.SetActive(true);
    AudioManager.instance.PlaySound(AudioManager.instance.idleCashDouble);
  }
#endregion

#region Callbacks

  private void AdViewComplete(bool watched) {
    if(watched) {
      DoubleAmount();
    }
  }

  private void AdStarted() {
    // Jumps to the end values so the doubling count starts from a finished display.
    if (_presentingIdleIncome) {
      ShortCircuitAnimation();
    }
  }

  private void OnAdAvailabilityChanged(bool newStatus) {
    if(!isActiveAndEnabled) {
      return;
    }

    if(adLoadingObject != null) {
      // The loading overlay is visible only while no ad is available. Each false status starts a
      // pulse coroutine, which ends once the overlay is hidden; true status resets alpha and
      // scale.
      adLoadingObject.gameObject.SetActive(!newStatus);
      if(adLoadingObject.gameObject.activeSelf) {
        StartCoroutine(WaitingForAdRoutine());
      }
      else {
        adLoadingObject.alpha = 1f;
        adLoadingObject.transform.localScale = Vector3.one;
      }
    }
  }

  private IEnumerator WaitingForAdRoutine() {
    float elapsed = 0;
    while(adLoadingObject.gameObject.activeSelf) {
      // The scale oscillates between 0.95 and 1.0, with a 2 s period from cos(πt).
      float scaling = 0.975f + Mathf.Cos(elapsed * Mathf.PI) * 0.025f;
      adLoadingObject.transform.localScale = Vector3.one * scaling;
      elapsed += Time.deltaTime;
      yield return null;
    }
  }

#endregion
}
