/*
 * Drives an icon that shows whether a cash-knockout bonus boost is running. Start subscribes to
 * the dialog's boost-updated event, converts a boost whose identifier starts with "spinner-boost"
 * into a fresh jeritron boost, and recentres the pivot. OnBoostUpdated and the CurrentBoost getter
 * switch between two looks: the active one (shine, multiplier, countdown) and the inactive one
 * (cash icon, flickering static, localized label). Update refreshes the countdown once per second;
 * while no boost runs, it also wiggles the icon and plays a sheen on the cash icon every five
 * seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using IdleEngine.Models;

// --------------------------------------------------------------------------
public class JeritronIcon : MonoBehaviour
{
    [SerializeField]
    private Text bonusText;
    [SerializeField]
    private Text timerText;
    [SerializeField]
    private Image cashIcon;
    [SerializeField]
    private Image staticImage;
    [SerializeField]
    private Image shineImage;
    [SerializeField]
    private List<Sprite> staticSprites;

    private const float WiggleInterval = 5f;
    private const float SpinInterval = 5f;

    private int lastTime;
    private int newTime;
    private float wiggleElapsed;
    private GoTweenConfig wiggleAnim;

    private bool active;
    private Boost boost;

    /// <summary>
    /// Starts at half of SpinInterval, so the first sheen comes after 2.5 seconds, offset from the
    /// first wiggle at 5 seconds.
    /// </summary>
    private float spinElapsed = 2.5f;

    /// <summary>
    /// Reading this property also expires the boost: once TimeElapsed reaches Duration, the boost
    /// is removed from saved boosts, cleared, and the inactive look is applied. Any read can
    /// therefore change the display.
    /// </summary>
    Boost CurrentBoost
    {
        get
        {
            if (boost != null && boost.TimeElapsed >= boost.Duration)
            {
                GameManager.instance.SafeRemoveSavableBoost(boost);
                boost = null;
                SetBoostInactive();
            }

            return boost;
        }
        set
        {
            boost = value;
        }
    }

    // --------------------------------------------------------------------------
    void Start()
    {
		GameController.instance.jeritronDialog.OnBoostUpdated += OnBoostUpdated; 
        OnBoostUpdated();

        CheckLegacyBoost();

        // Moves the pivot to the centre and shifts localPosition so the icon stays put on screen,
        // which makes the wiggle scale about the centre. For example, a 100 by 40 rect with pivot
        // (0, 0) is moved by (50, 20).
        RectTransform rectTransform = transform as RectTransform;
        Vector2 originPivot = rectTransform.pivot;
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.localPosition += new Vector3(rectTransform.rect.size.x * (rectTransform.pivot.x - originPivot.x), rectTransform.rect.size.y * (rectTransform.pivot.y - originPivot.y));
    }

    // --------------------------------------------------------------------------
    private void SetBoostActive()
    {
        var pulse = bonusText.GetComponent<PulsatingObject>();

        timerText.color = Color.white;
        if(timerText.GetComponent<UnityEngine.UI.Gradient>() != null)
        {
            timerText.GetComponent<UnityEngine.UI.Gradient>().enabled = false;
        }
        timerText.resizeTextMaxSize = 24;
        timerText.fontSize = 24;
        cashIcon.gameObject.SetActive(false);
        staticImage.gameObject.SetActive(false);
        shineImage.gameObject.SetActive(true);
        bonusText.gameObject.SetActive(true);

        if (pulse != null)
        {
            if (!pulse.Pulsing)
                pulse.StartPulsing();
        }
    }

    // --------------------------------------------------------------------------
    private void SetBoostInactive()
    {
        var pulse = bonusText.GetComponent<PulsatingObject>();

        timerText.GetComponent<I2.Loc.Localize>().SetTerm("Canvas/Jeritron/Inactive");
        if (timerText.GetComponent<UnityEngine.UI.Gradient>() != null)
        {
            timerText.GetComponent<UnityEngine.UI.Gradient>().enabled = true;
        }
        timerText.resizeTextMaxSize = 30;
        timerText.fontSize = 30;
        cashIcon.gameObject.SetActive(true);
        staticImage.gameObject.SetActive(true);
        shineImage.gameObject.SetActive(false);
        bonusText.gameObject.SetActive(false);

        if (pulse != null)
        {
            if (pulse.Pulsing)
                pulse.StopPulsing();
        }
    }

    // --------------------------------------------------------------------------
    void Update()
    {
        gameObject.SetActive(GuideManager.instance.HasGuideFinished());

        // Uses whole seconds of unscaled time, so the countdown text changes at most once per
        // second and keeps ticking even when the time scale is zero.
        newTime = (int)Time.unscaledTime;
        if (newTime != lastTime)
        {
            if (CurrentBoost != null)
            {
                // Remaining seconds, truncated toward zero before formatting.
                timerText.text = StringFormatter.TimeStringForSeconds((int)(CurrentBoost.Duration - CurrentBoost.TimeElapsed));
            }

            lastTime = newTime;
        }

        if (CurrentBoost == null)
        {
            // Switches to the next frame every 0.1 seconds of scaled time; with four sprites at
            // time 0.35, the index is 3 % 4 = 3. staticSprites must not be empty.
            staticImage.sprite = staticSprites[(int)(Time.time / 0.1f) % staticSprites.Count];

            wiggleElapsed += Time.deltaTime;
            if (wiggleElapsed >= WiggleInterval)
            {
                Wiggle();
                wiggleElapsed = 0f;
            }

            spinElapsed += Time.deltaTime;
            if (spinElapsed > SpinInterval)
            {
                if (cashIcon.GetComponent<ImageSheen>() != null)
                {
                    cashIcon.GetComponent<ImageSheen>().PerformSheen();
                }
                spinElapsed = 0f;
            }
        }
        else
        {
            (shineImage.transform as RectTransform).Rotate(new Vector3(0f, 0f, Time.deltaTime * 36f));
        }
    }

    // --------------------------------------------------------------------------
    private void Wiggle()
    {
        RectTransform targetTransform = transform as RectTransform;

        // Only one wiggle runs at a time, because the config stays non-null until its tween
        // completes.
        if (wiggleAnim == null)
        {
            wiggleAnim = new GoTweenConfig();
            wiggleAnim.scale(new Vector3(0.93f, 1.12f, 1f));
            // Six ping-pong iterations of 0.08 seconds squash and stretch the icon for about 0.48
            // seconds, after which onComplete resets the scale to one.
            wiggleAnim.iterations = 6;
            wiggleAnim.loopType = GoLoopType.PingPong;
            wiggleAnim.onComplete(delegate (AbstractGoTween x)
            {
                wiggleAnim = null;
                targetTransform.localScale = Vector3.one;
            });

            Go.to(targetTransform, 0.08f, wiggleAnim);
        }
    }

    // --------------------------------------------------------------------------
    private IEnumerator SpinCash()
    {
        // Turns the cash icon through one full revolution. It runs at 600 degrees per second for
        // the first half, then eases along a sine curve down to 30 percent of that speed (180
        // degrees per second) as rotation nears 360.
        float velocity = 600f;
        float rotation = 0f;
        float elapsed = 0f;
        Vector3 eulerRotation = cashIcon.transform.localRotation.eulerAngles;

        while (rotation < 360f)
        {
            if (rotation > 180f)
            {
                float lerpT = (rotation - 180f) / 180f;
                lerpT = Mathf.Sin(lerpT * (float)System.Math.PI * 0.5f);
                velocity = Mathf.Lerp(1f, 0.3f, lerpT) * 600f;
            }

            float delta = velocity * Time.deltaTime;

            rotation += delta;

            eulerRotation.Set(0f, 0f, rotation);
            cashIcon.transform.localRotation = Quaternion.Euler(eulerRotation);

            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    // --------------------------------------------------------------------------
    void OnBoostUpdated()
    {
		CurrentBoost = BoostManager.instance.GetRunningBoost("jeritron", "jeritron", "bonus_knockout_cash");
        // Shows the dialog's bonus plus one, so a bonus of 2 displays "3x".
        bonusText.text = string.Format("{0}x", GameController.instance.jeritronDialog.GetCurrentBonus() + 1);

		if (CurrentBoost != null)
        {
            SetBoostActive();
        }
        else if (CurrentBoost == null)
        {
            SetBoostInactive();
        }
    }

    // --------------------------------------------------------------------------
    private void CheckLegacyBoost()
    {
        // This local hides the boost field; only the CurrentBoost property below reads or writes
        // the field.
        Boost boost = null;

		Constant constant = BoostManager.instance.GetConstant("bonus_knockout_cash");
        if (constant == null || constant.Boosts == null)
        {
            return;
        }

        // Takes the first boost whose identifier starts with "spinner-boost" and leaves any later
        // matches in place.
        for (int i = 0; i < constant.Boosts.Count; i++)
        {
             Boost c = constant.Boosts[i];
             if (c.Identifier.StartsWith("spinner-boost"))
             {
                 boost = constant.Boosts[i];
                 break;
             }
        }

        if (boost == null)
        {
            return;
        }

        // The matched boost is cancelled and removed from saved boosts even if it has already run
        // out.
        BoostManager.instance.CancelBoost(boost);
        GameManager.instance.SafeRemoveSavableBoost(boost);

        // Remaining time carries over only when no boost is running: a new jeritron boost receives
        // the old Duration and TimeElapsed.
        if (CurrentBoost == null && boost.TimeElapsed < boost.Duration)
        {
            CurrentBoost = GameController.instance.jeritronDialog.CreateJeritronBoost();
            CurrentBoost.Duration = boost.Duration;
            CurrentBoost.TimeElapsed = boost.TimeElapsed;
        }
    }
}
