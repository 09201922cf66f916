/*
 * Presents an intermittent boost reward. Setup fills the description, sprite and amount from an
 * IntermittentAdReward and picks a claim button or a watch-ad button based on requiresAd. On each
 * enable, the reward visuals are hidden and a coroutine waits for the Spine skeleton and an
 * interactable parent CanvasGroup before playing the case opening. When that animation completes,
 * the reward, particles and a fading amount appear. A successful ad view turns the button into a
 * claim; OnClick runs the boost, launches a floating-currency burst and hides the dialog.
 * OnDisable logs analytics.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using IdleEngine.Models;
using Spine.Unity;
using Spine;
using UnityEngine;
using UnityEngine.UI;

public class IntermittentAdDialog : MonoBehaviour {

  private const string WATCH_AD_TERM = "Dialogs/IntermittentAdReward/WatchAdButton";
  private const string CLAIM_TERM = "Dialogs/IntermittentAdReward/ClaimButton";

  private const string DESCRIPTION_TEXT_AD_TERM = "Dialogs/IntermittentAdReward/DescriptionAd";
  private const string DESCRIPTION_TEXT_NO_AD_TERM = "Dialogs/IntermittentAdReward/DescriptionNoAd";
  private const string DESCRIPTION_TERM_PREFIX = "Config/IntermittentAd/Description/";

  private const string AMOUNT_TEXT_TERM = "Dialogs/IntermittentAdReward/Amount";

  /// <summary>
  /// Rich-text color tag wrapped around the formatted description.
  /// </summary>
  private const string HIGHLIGHT = "<color=#00c8f0>{0}</color>";

  private const string CURRENCY_PREFIX = "General/Currency/";

  private const float AMOUNT_FADE_IN_TIME = 0.5f;

  private const string CASE_ANIMATION_NAME = "case-opening";

  [SerializeField]
  private RequestAdViewButton _button;
  [SerializeField]
  private Text _buttonText;
  [SerializeField]
  private Image _buttonImage;
  [SerializeField]
  private Text _descriptionText;
  [SerializeField]
  private Image _rewardImage;
  [SerializeField]
  private Text _amountText;
  [SerializeField]
  private SkeletonGraphic _caseSkeleton;
  [SerializeField]
  private UnityEngine.ParticleSystem _caseGlow;
  [SerializeField]
  private UnityEngine.ParticleSystem _rewardExplosion;

  /// <summary>
  /// The parent group whose interactable flag gates the start of the case animation.
  /// </summary>
  private CanvasGroup _canvasGroup;
  private IntermittentAdReward _reward;
  /// <summary>
  /// Reset on every enable and set by OnAdViewed. OnClick checks it whenever the reward requires an
  /// ad.
  /// </summary>
  private bool _adWatched;

  private void Awake() {
    _button = GetComponentInChildren<RequestAdViewButton>();
    _buttonText = _button.GetComponentInChildren<Text>();
    _canvasGroup = GetComponentInParent<CanvasGroup>();
  }

  private void Start() {
    _button.AdViewComplete += OnAdViewed;
    // The handler ignores its arguments, so any completed animation on this skeleton reveals the
    // reward.
    _caseSkeleton.AnimationState.Complete += OnAnimationComplete;
  }

  private void OnEnable() {
    _adWatched = false;

    _rewardImage.gameObject.SetActive(false);
    _caseGlow.gameObject.SetActive(false);
    _rewardExplosion.gameObject.SetActive(false);
    _amountText.gameObject.SetActive(false);

    StartCoroutine(WaitStartAnimation());
  }

  private void OnDisable() {
    if (_adWatched) {
      Singleton<AppsFlyerManager>.instance.TrackEvent ("af_content_view", new Dictionary<string, string> {
        {"af_content_type", "intermittent-ad-tapped"}
      });
    }

    // Reads _reward, so Setup must have run before the dialog is disabled.
    AnalyticsManager.instance.TagEvent(
      "Intermittent Ad Tapped",
      new Dictionary<string, object> {
        {"Watched Ad", _adWatched},
        {"Identifier", _reward.boost.Identifier},
        {"Amount", _reward.GetCurrentBoost().EffectiveAmount()}
      }
    );
  }

  private IEnumerator WaitStartAnimation() {
    // AnimationState can be null until the SkeletonGraphic initializes, so this polls every frame.
    while (_caseSkeleton.AnimationState == null) {
      yield return null;
    }

    // Clears track 0 and resets to the setup pose, so reopening starts from a closed case.
    _caseSkeleton.AnimationState.ClearTrack(0);
    _caseSkeleton.Skeleton.SetToSetupPose();

    yield return null;

    // Wait for being active
    while (!_canvasGroup.interactable) {
      yield return null;
    }
    yield return null;

    AudioManager.instance.PlaySound(AudioManager.instance.briefcaseGlow);
    // Plays once; its completion triggers OnAnimationComplete.
    _caseSkeleton.AnimationState.SetAnimation(0, CASE_ANIMATION_NAME, false);
  }

  public void OnAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount) {
    _rewardImage.gameObject.SetActive(true);
    _caseGlow.gameObject.SetActive(true);
    _rewardExplosion.gameObject.SetActive(true);
    _amountText.gameObject.SetActive(true);

    StartCoroutine(FadeInAmount());
  }

  private IEnumerator FadeInAmount() {
    var startTime = Time.time;
    var endTime = Time.time + AMOUNT_FADE_IN_TIME;
    // Alpha ramps from 0 to 1 over 0.5 s while the RGB stays black. The final assignment
    // guarantees full opacity once the loop exits.
    while (Time.time < endTime) {
      var progress = Mathf.InverseLerp(startTime, endTime, Time.time);
      _amountText.color = new Color(0, 0, 0, progress);
      yield return null;
    }
    _amountText.color = Color.black;
  }

  public void Setup(IntermittentAdReward reward) {
    _reward = reward;

    var currentBoost = _reward.GetCurrentBoost();
    var effectiveAmount = currentBoost.EffectiveAmount();
    var formattedAmount = StringFormatter.FormatValueString(effectiveAmount);

    // The config term for this boost is a format string that takes the formatted amount. The
    // result is highlighted and then inserted into the ad or no-ad sentence.
    string descriptionTerm = string.Format(LocalizationManager.GetTermTranslation(DESCRIPTION_TERM_PREFIX + reward.boost.Identifier), formattedAmount);
    var description = string.Format(HIGHLIGHT, descriptionTerm);

    string actionTerm = _reward.requiresAd ? DESCRIPTION_TEXT_AD_TERM : DESCRIPTION_TEXT_NO_AD_TERM;
    string actionText = LocalizationManager.GetTermTranslation(actionTerm);

    _descriptionText.text = string.Format(actionText, description);
    // The sprite is chosen from the currency constant, a large size and the amount.
    _rewardImage.sprite = Singleton<SpriteManager>.instance.SpriteForCurrency(reward.boost.Constant, SpriteManager.SpriteSize.Large, effectiveAmount);
    _amountText.text = string.Format(LocalizationManager.GetTermTranslation(AMOUNT_TEXT_TERM), formattedAmount);

    if (_reward.requiresAd) {
      SetupWatchAdButton();
    }
    else {
      SetupClaimButton();
    }
  }

  private void SetupClaimButton() {
    _buttonText.GetComponent<Localize>().SetTerm(CLAIM_TERM);

    // Hides the ad icon and disables the ad-request component, so a click no longer requests an
    // ad. The Button is made interactable one frame later.
    _buttonImage.gameObject.SetActive(false);
    _button.enabled = false;
    StartCoroutine(WaitEnableClaimButton());
  }

  private IEnumerator WaitEnableClaimButton() {
    yield return null;
    _button.GetComponent<Button>().interactable = true;
  }

  private void SetupWatchAdButton() {
    _buttonText.GetComponent<Localize>().SetTerm(WATCH_AD_TERM);
    string currency = LocalizationManager.GetTermTranslation(CURRENCY_PREFIX + _reward.boost.Constant);
    _buttonText.GetComponent<LocalizationParamsManager>().SetParameterValue("CURRENCY", currency);

    _buttonImage.gameObject.SetActive(true);
    // Interactable only if an ad can be shown at this moment; this class has no subscription to
    // availability changes.
    _button.GetComponent<Button>().interactable = AdManager.instance.canShowVideoAd();
    _button.enabled = true;
  }

  public void OnAdViewed(bool adWatched) {
    _adWatched = adWatched;
    // A failed or skipped view restores the watch-ad button.
    if (_adWatched) {
      SetupClaimButton();
    }
    else {
      SetupWatchAdButton();
    }
  }

  public void OnClick() {
    // An ad-required reward cannot be claimed until a view has succeeded.
    if (_reward.requiresAd && !_adWatched) {
      return;
    }

    var boost = _reward.GetCurrentBoost();
    BoostManager.instance.RunBoost(boost);
    FloatingCurrency.FloatingCurrencyType type;
    // Gold uses the gold burst; every other constant falls back to cash.
    switch (_reward.boost.Constant) {
      case "coin":
        type = FloatingCurrency.FloatingCurrencyType.Cash;
        break;
      case "gold":
        type = FloatingCurrency.FloatingCurrencyType.Gold;
        break;
      default:
        type = FloatingCurrency.FloatingCurrencyType.Cash;
        break;
    }
    var startPosition = _rewardImage.transform.position;
    var config = new FloatingCurrencyConfig(); 
    config.startPosition = startPosition;
    config.type = type;
    // Redeems the boost's effective amount under the reward's currency constant.
    config.callback = () => {
        InventoryManager.instance.RedeemPendingCurrency(_reward.boost.Constant, boost.EffectiveAmount(), true, tag: AnalyticsTag.Ads);
    };
    config.desiredZ = -0.5f;
    config.burstRadius = 2f;
    GameController.instance.PresentCurrencyAnimation(config);

    gameObject.GetComponentInParent<GenericDialog>().SetDialogVisible(false);
  }
}
