/*
 * Runs a bonus wheel dialog. A completed rewarded ad moves it to a ready state, and pressing the
 * action button then spins the wheel in a frame-driven coroutine. The slice that lands under the
 * pointer is handed to SpinnerManager as the running boost, and SpinnerManager stays the source of
 * truth for that boost and for owned upgrades. The private State value decides the action button's
 * label and whether it can be pressed; each slice shows its base value plus the owned upgrade
 * count. Opening the dialog pauses combat and saves, closing it resumes combat, and buying an
 * upgrade goes through InventoryManager purchase events before the slice labels are refreshed with
 * an animation.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using AppsFlyerSDK;

public class SpinnerDialog : MonoBehaviour
{
    /// <summary>
    /// Inactive and Active are the resting states, meaning no boost or a boost running. Ready is
    /// entered after a completed ad and lets the action button spin. Transitioning covers the whole
    /// spin. Any other value falls to the last branch of SetActionButtonStatus, which only disables
    /// the button.
    /// </summary>
    private enum State
    {
        None,
        Inactive,
        WatchingAd,
        Ready,
        Transitioning,
        Active,
    }

    /// <summary>
    /// The ticker follows the wheel for kTickSlice degrees after each tick index. The last
    /// buttonAngle degrees of that window swing it back to rest. kMaxTickAngle is its full
    /// deflection, and kMagicNumber is subtracted in TickIndex.
    /// </summary>
    private const float kTickSlice = 25f;
    private const float buttonAngle = 7f;
    private const float kMaxTickAngle = -42.5f;
    private const float kMagicNumber = 7.5f;

    public Text bonusText;
    public Text durationText;
    [SerializeField] Text durationHeader = null;
    public Button actionButton;
    public RequestAdViewButton requestAdComponent;
    public Image adImage;
    public Button closeButton;
    public Image tickerImage;
    public Color goldColor;
    public Color silverColor;
    public Color normalColor;

    public RectTransform rectTransform;
    public RectTransform slotMachineContainer;
    public GameObject slotSlice;
    public RectTransform sliceContainer;
    public RectTransform wheelContainer;

    public RectTransform upgradeDialog;
    public Button upgradeButton;
    public Button purchaseUpgradeButton;
    public Text upgradeCashLabel;
    public IconLabel upgradeGemLabel;
    public Text upgradeDescriptionLabel;
    double multiplierUpgradeGemCost;
    // for now multiplier upgrades do same as each other
    double multiplierUpgradeAmount = 1;
    public Image loadingIcon;

    [SerializeField] CanvasGroup glowContainerGroup = null;
    [SerializeField] Text noVideoAvailableLabel = null;

    /// <summary>
    /// Cached copy of SpinnerManager's boost. It is refreshed in Start, OnEnable and
    /// IncreaseRunningBoost, and cleared in SetInactive.
    /// </summary>
    Boost runningBoost;
    /// <summary>
    /// Base value per slice, in wheel order. UpdateSlots indexes this list by slot position, so it
    /// must keep the same length and order as slots.
    /// </summary>
    List<double> bonusValues;

    /// <summary>
    /// Kept current by the AdManager availability callback registered in Start. It decides whether
    /// the resting-state action button can be pressed.
    /// </summary>
    private bool adAvailable;
    /// <summary>
    /// Completed ads in the current opening; it is reset in OnEnable. A second or later completed
    /// ad spins straight away, and the count is reported as the reroll count when the dialog
    /// closes.
    /// </summary>
    private int adsWatched;

    private State state;
    private List<SlotSlice> slots;
    public List<Sprite> slotImages;
    public GameObject wheel;
    /// <summary>
    /// Set in LoadSlots to 360 / 8 = 45 degrees per slice.
    /// </summary>
    private float rotationSliceAngle;
    /// <summary>
    /// Clones of wheel used as fading copies during a spin. CreateMotionBlurWheels sizes the list
    /// from the graphics quality.
    /// </summary>
    List<GameObject> motionBlurWheels = new List<GameObject>();
    /// <summary>
    /// Unity calls OnEnable before Start on the first enable, so this flag keeps OnEnable from
    /// refreshing UI before Start has built the slots.
    /// </summary>
    private bool started;

    void Start()
    {
        // Removed again in OnDestroy, so a quality change can rebuild the blur wheels while this
        // dialog exists.
        GraphicsSettingsManager.instance.OnQualityChanged += OnGraphicsQualityChanged;
        adAvailable = AdManager.instance.canShowVideoAd();

        // This scales text icons to fix Android alignment issue 
        var allTextWithIcons = GetComponentsInChildren<TextWithIcons>();
        foreach (TextWithIcons twi in allTextWithIcons)
        {
            twi.ImageScalingFactor = 0.95f;
            twi.imageOffset = new Vector2(0, -6);
            SpriteManager.instance.ReplaceTextWithIcons(twi);
        }

        // Replaces whatever was assigned in the inspector with the component on actionButton
        // itself. AdCompleted is then driven by that component's ad result.
        requestAdComponent = actionButton.GetComponent<RequestAdViewButton>();
        requestAdComponent.AdViewComplete += AdCompleted;
        // Must come before LoadWinningSlot, which indexes into the slots list built here.
        LoadSlots();
        runningBoost = GetRunningBoost();
        UpdateUpgradeDialog();
        if (BoostRunning())
        {
            state = State.Active;
            LoadWinningSlot();
            SetActionButtonStatus();
            // Started by name so that OnDisable and SpinningWheelCoroutine can stop it with
            // StopCoroutine("ShowOffBoost").
            StartCoroutine("ShowOffBoost");
            glowContainerGroup.alpha = 1f;
        }
        else
        {
            SetInactive();
            // With no boost running, the ticker is placed from this dialog's own z rotation rather
            // than the wheel's.
            float rotation = transform.localRotation.eulerAngles.z;
            SetTickerRotation(rotation, TickIndex(rotation));
            glowContainerGroup.alpha = 0;
        }

        // Availability changes are reflected on the button immediately, even while the dialog is
        // open.
        AdManager.instance.availabilityChangedCallback += (bool available) => 
        {
            adAvailable = available;
            SetActionButtonStatus();
        };

        SetBlinkingLightStatus();

        // scale window so slots overlap
        Rect slotContainerRect = slotMachineContainer.rect;
        // Shrinks the slot container to fit the panel height but never enlarges it. For example, a
        // panel 800 high and a container 1000 high give a scale of 0.8, while a taller panel stays
        // at 1.
        float panelscale = rectTransform.rect.height / slotContainerRect.height;
        panelscale = Mathf.Min(panelscale, 1);
        slotMachineContainer.localScale = Vector3.one * panelscale;
        // The upgrade button shows only while owned upgrades are below the maximum.
        upgradeButton.gameObject.SetActive(SpinnerManager.instance.OwnedSpinnerUpgrades() < SpinnerManager.instance.MaxSpinnerUpgrades());
        started = true;
    }

    void OnDestroy()
    {
        GraphicsSettingsManager.instance.OnQualityChanged -= OnGraphicsQualityChanged;
    }

    void Update()
    {
        // When a boost expires while the dialog shows it, the dialog drops back to the no-boost
        // resting state.
        if (state == State.Active && !BoostRunning())
        {
            SetInactive();
        }
    }

    void OnEnable()
    {
        // Popped again in CloseButtonClicked. During a spin, CloseButtonClicked pushes it back.
        BackButtonManager.instance.PushAction(CloseButtonClicked);

        adsWatched = 0;

        // Only refreshes on re-openings. The first opening is set up by Start.
        if (started)
        {
            SetActionButtonStatus();
            SetBlinkingLightStatus();
            UpdateUpgradeDialog();
            UpdateSlots(false);
        }

        runningBoost = GetRunningBoost();
        if (runningBoost != null)
        {
            StartCoroutine("ShowOffBoost");
        }

        // Combat stays paused for as long as the dialog is active; OnDisable resumes it.
        CombatManager.instance.CombatPaused = true;
        SaveManager.instance.Save(true);
    }

    void OnDisable()
    {
        // unpause combat when the dialog is closed
        CombatManager.instance.CombatPaused = false;
        // This only stops instances started with the string name, which is how every ShowOffBoost
        // is started here.
        StopCoroutine("ShowOffBoost");
    }

    void SetInactive()
    {
        state = State.Inactive;
        runningBoost = null;
        // With null, the bonus label shows the "None" term and the button and lights are
        // re-evaluated.
        SetWinningSlotSlice(null);
    }

    public void SetBonusText(Text bonusText, double bonus)
    {
        int bonusInt = (int)bonus;
        // Maps the shown value back to its base value. Base 2 gives rank 0 (normal), 3 gives
        // silver and 4 gives gold. For example, with 1 upgrade owned, a value of 4 gives rank 1,
        // which is silver. Any other rank leaves the colour unchanged.
        int rank = bonusInt - SpinnerManager.instance.OwnedSpinnerUpgrades() - 2;
        // show count-boost-value to text
        bonusText.GetComponent<Localize>().SetTerm("Dialogs/Spinner/SliceX");
        bonusText.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", bonusInt.ToString (InventoryManager.instance.GetCultureInfo()));
        if (rank == 0)
        {
            bonusText.color = normalColor;
        }
        else if (rank == 1)
        {
            bonusText.color = silverColor;
        }
        else if (rank == 2)
        {
            bonusText.color = goldColor;
        }
    }

    void LoadSlots()
    {
        // Eight slices; the values 2, 3 and 4 also pick the sprite and text colour.
        bonusValues = new List<double> { 3, 2, 3, 2, 4, 2, 3, 2 };
        int ownedSpinnerUpgrades = SpinnerManager.instance.OwnedSpinnerUpgrades();
        slots = new List<SlotSlice>();
        rotationSliceAngle = 360f / bonusValues.Count;
        float offset = rotationSliceAngle / 2;
        float offsetAngle = offset;

        // Clears slices from any earlier call so they do not stack.
        sliceContainer.DestroyAllChildren();

        for (int i = 0; i < bonusValues.Count; i++)
        {
            int bonus = (int)bonusValues[i];
            var newSlice = Instantiate(slotSlice).transform as RectTransform;
            var slot = new SlotSlice();
            slot.slot = newSlice;
            slot.slotImage = newSlice.GetComponent<Image>();
            slot.text = newSlice.GetComponentInChildren<Text>();
            newSlice.gameObject.SetActive(true);

            // Base values 2 to 4 map to sprite index 0 to 2, so slotImages needs at least three
            // entries. The colour is chosen from the base value, before upgrades are added.
            int index = bonus - 2;
            slot.slotImage.sprite = slotImages[index];

            if (index == 1)
            {
                slot.text.color = silverColor;
            }
            else if (index == 2)
            {
                slot.text.color = goldColor;
            }
            else
            {
                slot.text.color = normalColor;
            }

            if (ownedSpinnerUpgrades > 0)
            {
                bonus = bonus + ownedSpinnerUpgrades;
            }

            slot.value = bonus;
            slot.text.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", bonus.ToString (InventoryManager.instance.GetCultureInfo()));
            // Slice i is rotated to 22.5 + 45 * i degrees: 22.5, 67.5 and so on up to 337.5. That
            // angle is each slice's centre, and both LoadWinningSlot and the spin's winner search
            // depend on it.
            newSlice.localRotation = Quaternion.Euler(new Vector3(0, 0, offsetAngle));
            offsetAngle += rotationSliceAngle;

            // Passing false keeps the local rotation just set instead of preserving the world
            // transform.
            newSlice.SetParent(sliceContainer, false);
            newSlice.localPosition = Vector3.zero;

            // The index is the slice's position on the wheel and is passed to SpinnerManager when
            // a boost is created.
            slot.index = i;
            slots.Add(slot);
        }
    }

    /// <summary>
    /// Recomputes each value as base plus owned upgrades. Sprites and colours are left as LoadSlots
    /// set them.
    /// </summary>
    void UpdateSlots(bool animated = true)
    {
        int ownedSpinnerUpgrades = SpinnerManager.instance.OwnedSpinnerUpgrades();
        for (int i = 0; i < slots.Count; i++)
        {
            var slot = slots[i];
            // We get a new bonus rather than just recalculating this
            //  just in case this is called dusring a spin. I'm not sure
            //  that it's possible do that, but I don't want to chance it.
            int bonus = (int)bonusValues[i];
            if (ownedSpinnerUpgrades > 0)
            {
                bonus = bonus + ownedSpinnerUpgrades;
            }
            slot.value = bonus;

            if (animated)
            {
                // Staggers the pops by 0.125 seconds per slot, so slot 7 starts after 0.875
                // seconds.
                StartCoroutine(SlotUpdateAnimation(slot, i * 0.125f));
            }
            else
            {
                slot.text.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", slot.value.ToString (InventoryManager.instance.GetCultureInfo()));
            }
        }
    }

    /// <summary>
    /// Grows the label from 1 to 1.5 over 0.15 seconds, swaps in the new value at full size, then
    /// shrinks it back over another 0.15 seconds.
    /// </summary>
    IEnumerator SlotUpdateAnimation(SlotSlice slice, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        float elapsed = 0f;
        while (elapsed < 0.15f)
        {
            float scale = 1f + elapsed / 0.15f * (1.5f - 1f);
            slice.text.transform.localScale =  Vector3.one * scale;
            elapsed += Time.deltaTime;
            yield return null;
        }

        slice.text.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", slice.value.ToString (InventoryManager.instance.GetCultureInfo()));

        elapsed = 0f;
        while (elapsed < 0.15f)
        {
            float scale = 1.5f - elapsed / 0.15f * (1.5f - 1f);
            slice.text.transform.localScale = Vector3.one * scale;
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The last frame can stop short of 1, so the scale is snapped exactly.
        slice.text.transform.localScale = Vector3.one;
    }

    private void LoadWinningSlot()
    {
        Boost winningBoost = GetRunningBoost();
        if (winningBoost != null)
        {

            // Reads the text between the first '<' and the first '>' of the boost identifier as a
            // slice index. For example, "<3>" gives slots[3], whose centre is 157.5, so the wheel
            // is turned to 180 - 157.5 = 22.5. The parsed number must lie within the eight slots
            // because it indexes the list directly.
            int startInd = winningBoost.Identifier.IndexOf("<") + 1;
            int endInd = winningBoost.Identifier.IndexOf(">");
            string boostBonus = endInd > startInd ? winningBoost.Identifier.Substring(startInd, endInd - startInd) : "None";
            int boostBonusInt = 0;
            float sliceRotation = 0f;

            if (int.TryParse(boostBonus, out boostBonusInt))
            {
                var slot = slots[boostBonusInt];
                Vector3 rotation = slot.slot.localRotation.eulerAngles;
                sliceRotation = 180 - rotation.z;
                rotation.Set(0f, 0f, sliceRotation);
                wheelContainer.localRotation = Quaternion.Euler(rotation);
                SetWinningSlotSlice(slot);
            }
            else
            {
                // With no readable index the wheel resets to zero and no slice is marked as the
                // winner.
                wheelContainer.localRotation = Quaternion.Euler(Vector3.zero);
                SetWinningSlotSlice(null);
            }

            SetTickerRotation(sliceRotation, TickIndex(sliceRotation));
        }
    }

    private void SetWinningSlotSlice(SlotSlice slotSlice)
    {
        if (slotSlice != null)
        {
            // Sets the rank colour first. The term is then switched to StaffBonus and the amount
            // is set again.
            SetBonusText(bonusText, slotSlice.value);
            bonusText.GetComponent<Localize>().SetTerm("Dialogs/Spinner/StaffBonus");
            bonusText.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", slotSlice.value.ToString (InventoryManager.instance.GetCultureInfo()));
            // Marks the dialog Active and re-enables closing, which AdCompleted turned off for the
            // spin.
            state = State.Active;
            closeButton.interactable = true;

            int ownedSpinnerUpgrades = SpinnerManager.instance.OwnedSpinnerUpgrades();
            // Same rank mapping as SetBonusText. The glow images in glowContainerGroup take the
            // same normal, silver or gold colour as the text.
            int rank = slotSlice.value - 2 - ownedSpinnerUpgrades;
            var c = normalColor;
            switch (rank)
            {
            case 0:
                c = normalColor;
                break;
            case 1:
                c = silverColor;
                break;
            case 2:
                c = goldColor;
                break;
            }
            var images = glowContainerGroup.GetComponentsInChildren<Image>();
            for (int i = 0; i < images.Length; i++)
            {
                images[i].color = c;
            }

            SetActionButtonStatus();
            SetBlinkingLightStatus();
        }
        else
        {
            bonusText.GetComponent<Localize>().SetTerm("Dialogs/Spinner/None");
            bonusText.color = Color.white;
            SetActionButtonStatus();
            SetBlinkingLightStatus();
        }
    }

    private void SetActionButtonStatus()
    {
        Text text = actionButton.GetComponentInChildren<Text>();
        // In the resting states the button starts the ad flow, and whether it can be pressed
        // follows adAvailable. If no ad is available, the "no video" label is shown instead.
        if (state == State.Active || state == State.Inactive)
        {
            adImage.gameObject.SetActive(true);
            // Set to true only in the resting states and to false in Ready and Transitioning.
            actionButton.GetComponent<RequestAdViewButton>().updateInteractabilityOnAvailabilityChanged = true;
            if (adAvailable)
            {
                actionButton.interactable = true;
                noVideoAvailableLabel.gameObject.SetActive(false);
                if (state == State.Active)
                {
                    text.GetComponent<Localize>().SetTerm("Dialogs/Spinner/WatchToRespin");
                }
                else
                {
                    text.GetComponent<Localize>().SetTerm("Dialogs/Spinner/WatchToSpin");
                }

            }
            else
            {
                actionButton.interactable = false;
                noVideoAvailableLabel.gameObject.SetActive(true);
            }
        }
        else if (state == State.Ready)
        {
            noVideoAvailableLabel.gameObject.SetActive(false);
            actionButton.GetComponent<RequestAdViewButton>().updateInteractabilityOnAvailabilityChanged = false;
            adImage.gameObject.SetActive(false);
            text.GetComponent<Localize>().SetTerm("Dialogs/Spinner/SpinIt");
        }
        else if (state == State.Transitioning)
        {
            noVideoAvailableLabel.gameObject.SetActive(false);
            actionButton.GetComponent<RequestAdViewButton>().updateInteractabilityOnAvailabilityChanged = false;
            actionButton.interactable = false;
            adImage.gameObject.SetActive(true);
            text.GetComponent<Localize>().SetTerm("Dialogs/Spinner/WatchToRespin");
        }
        else
        {
            actionButton.interactable = false;
        }
    }

    public void ActionButtonClicked()
    {
        // A press in Ready spins the wheel and resets the scale that PulseButton was animating. In
        // every other state an ad is requested, and its result arrives in AdCompleted.
        if (state == State.Ready)
        {
            SpinTheWheel();
            actionButton.transform.localScale = Vector3.one;
        }
        else
        {
            requestAdComponent.RequestAd();
        }
    }

    public void CloseButtonClicked()
    {
        // The close button is off while the wheel spins, so only the back button gets here then;
        // it has already taken this action off its stack, so it is put back for after the spin.
        if (state == State.Transitioning)
        {
            BackButtonManager.instance.PushAction(CloseButtonClicked);
            return;
        }
        // Takes this action off the back-button stack pushed in OnEnable.
        BackButtonManager.instance.PopAction(CloseButtonClicked);
        // Reported as zero when no boost is running.
        double outcome = 0;
        Boost winningBoost = SpinnerManager.instance.GetRunningBoost();
        if (winningBoost != null)
        {
            outcome = winningBoost.Amount;
        }

        if (adsWatched > 0)
        {
            AppsFlyerManager.instance.TrackEvent(AFInAppEvents.CONTENT_VIEW, new Dictionary<string, string>() { { AFInAppEvents.CONTENT_TYPE, "spinner-play" } });
        }
        AnalyticsManager.instance.TagEvent(
            AnalyticsManager.Event.SpinnerPlay,
            new Dictionary<string, object> {
                { AnalyticsManager.ParameterName.Outcome, outcome },
                { AnalyticsManager.ParameterName.RerollCount, adsWatched },
                { AnalyticsManager.ParameterName.Upgrades, SpinnerManager.instance.OwnedSpinnerUpgrades() },
            });

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        // Deactivating runs OnDisable, which resumes combat and stops ShowOffBoost.
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Scales both buttons with a smoothstep curve. For example, t of 0.25 gives 0.15625 and t of
    /// 0.5 gives 0.5. The values are snapped to the end scale afterwards.
    /// </summary>
    public IEnumerator ScaleButton(float scaleStart, float scaleEnd, float duration = 0.5f)
    {
        float elapsed = 0f;
        var vStart = scaleStart * Vector3.one;
        var vEnd = scaleEnd * Vector3.one;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            var t = elapsed / duration;
            t = t * t * (3f - 2f * t); // smoothstep()

            actionButton.transform.localScale = Vector3.Lerp(vStart, vEnd, t);
            if (upgradeButton.gameObject.activeSelf)
            {
                upgradeButton.transform.localScale = Vector3.Lerp(vStart, vEnd, t);
            }
            yield return null;
        }
        actionButton.transform.localScale = vEnd;
        if (upgradeButton.gameObject.activeSelf)
        {
            upgradeButton.transform.localScale = vEnd;
        }
    }

    /// <summary>
    /// The completed branch runs first, so the checks below already see Ready.
    /// </summary>
    private void AdCompleted(bool completed)
    {
        if (completed)
        {
            adsWatched++;
            state = State.Ready;
            actionButton.interactable = true;
            // Closing is disabled from here until the spin finishes; SetWinningSlotSlice enables
            // it again.
            closeButton.interactable = false;
            SetActionButtonStatus();
            SetBlinkingLightStatus();
            StartCoroutine("PulseButton");
        }
        // A failed or skipped ad while resting restores Active or Inactive from SpinnerManager and
        // re-enables the button.
        if (!(state == State.Ready || state == State.Transitioning))
        {
            actionButton.interactable = true;
            state = BoostRunning() ? State.Active : State.Inactive;
            SetActionButtonStatus();
            SetBlinkingLightStatus();
        }
        else if (state == State.Ready && adsWatched > 1)
        {
            actionButton.interactable = false;
            ActionButtonClicked();
        }
    }

    /// <summary>
    /// Scale follows sin(elapsed * pi) * 0.5 + 0.5, with a period of 2 seconds. At 0 seconds the
    /// scale is 1.04, at 0.5 it is 1.08 and at 1.5 it is 1. The loop never ends, so it runs until
    /// SpinTheWheel stops it by name.
    /// </summary>
    public IEnumerator PulseButton()
    {
        Vector3 start = Vector3.one;
        Vector3 end = Vector3.one * 1.08f;
        float elapsed = 0f;
        while (true)
        {
            // pingpong 0..1..0
            elapsed += Time.deltaTime;
            float pingPong = Mathf.Sin(elapsed * Mathf.PI) * 0.5f + 0.5f;
            actionButton.transform.localScale = Vector3.Lerp(start, end, pingPong);
            yield return null;
        }
    }

    public void SpinTheWheel()
    {
        // A respin replaces the running boost rather than stacking on it.
        if (BoostRunning())
        {
            CancelBoost();
        }

        // The state is set before SetActionButtonStatus so that the button is disabled for the
        // spin.
        state = State.Transitioning;
        bonusText.GetComponent<Localize>().SetTerm("Dialogs/Spinner/Spinning");
        bonusText.color = Color.white;
        durationHeader.gameObject.SetActive(false);
        upgradeButton.interactable = false;
        StartCoroutine(SpinningWheelCoroutine());
        StopCoroutine("PulseButton");

        SetActionButtonStatus();
        SetBlinkingLightStatus();
    }

    void SetBlinkingLightStatus()
    {
    }

    /// <summary>
    /// Alpha moves by 1 per 0.3 seconds from its current value and is clamped to 0 to 1. For
    /// example, fading out from 1 gives 0.5 at 0.15 seconds. The loop always runs the full 0.3
    /// seconds and then snaps to the end value.
    /// </summary>
    public IEnumerator FadeGlows(bool fadeout)
    {
        float fadeDuration = 0.3f;
        float elapsed = 0f;
        float startAlpha = glowContainerGroup.alpha;
        while (elapsed < fadeDuration)
        {
            float alpha;
            if (fadeout)
            {
                alpha = startAlpha - elapsed / fadeDuration;
            }
            else
            {
                alpha = elapsed / fadeDuration + startAlpha;
            }
            alpha = Mathf.Clamp(alpha, 0f, 1f);
            glowContainerGroup.alpha = alpha;

            elapsed += Time.deltaTime;
            yield return null;
        }
        glowContainerGroup.alpha = fadeout ? 0f : 1f;
    }

    /// <summary>
    /// Spins at full speed for half of a 5 to 6.5 second duration, then eases down. It then picks
    /// the slice under the pointer, slides the wheel onto that slice's centre over 1 second, and
    /// finally creates the boost.
    /// </summary>
    public IEnumerator SpinningWheelCoroutine()
    {
        // Spinny configuration
        float spinDuration = Random.Range(5f, 6.5f);
        // when should we slow down to land on our target
        float startSlowingThreshold = spinDuration * 0.5f;
        Quaternion slotsRotation = wheelContainer.localRotation;
        float elapsed = 0f;
        float rotation = slotsRotation.eulerAngles.z;
        Vector3 eulerRotation = new Vector3(0f, 0f, rotation);
        // The integer overload of Random.Range excludes its maximum, so the start speed is 620 to
        // 719 degrees per second.
        float initialVelocity = 620f + Random.Range(0, 100);
        // we'll lerp from the initial velocity to zero
        float velocity = initialVelocity;
        float tickIndex = TickIndex(rotation);
        bool ticking = false;
        Vector3 tickRotation = Vector3.zero;

        // start by fading out our fading out lights
        yield return StartCoroutine(FadeGlows(true));
        // we don't need to show off boosts any more
        StopCoroutine("ShowOffBoost");

        AudioClip spinLoopSFX = AudioManager.instance.spinLoop;
        AudioSource spinnerLoop = null;

        // When do we juice things up a little?
        bool motionBlurActive = false;
        bool motionBlurStarted = false;
        bool motionBlurEnded = false;

        CreateMotionBlurWheels();

        // Threhsolds for uncovering the motion blur wheels
        //  and hiding them once more
        float mbDeactivate = 0.8f;
        float mbStop = 0.6f;

        // Gives the blur clones and glows a moment to settle before the wheel moves.
        yield return new WaitForSeconds(0.5f);

        while (elapsed < spinDuration)
        {
            elapsed += Time.deltaTime;

            if (elapsed > startSlowingThreshold)
            {
                // Slowdown runs from 0 to 1 over the second half of the spin and is eased by a
                // quarter sine. The speed ends at 1.5% of the start speed, for example about 9.3
                // degrees per second from 620.
                float slowdown = (elapsed - startSlowingThreshold) / (spinDuration - startSlowingThreshold);
                slowdown = Mathf.Sin(slowdown * Mathf.PI * 0.5f);
                velocity = Mathf.Lerp(1f, 0.015f, slowdown) * initialVelocity;
                if (spinnerLoop != null)
                {
                    // The pitch stays capped at 1 until slowdown reaches 0.5, then falls toward
                    // 0.5. Before slowing starts, the pitch is not set here.
                    spinnerLoop.pitch = Mathf.Min(1f, Mathf.Lerp(1.5f, 0.5f, slowdown));
                }

                if (motionBlurActive && !motionBlurEnded && slowdown < mbDeactivate)
                {
                    // Mathf.Lerp clamps t. At a slowdown of 0.6 or less, the clones keep their
                    // starting alpha; at 0.7 they are halfway to transparent; at 0.8 they are
                    // fully faded, and this branch stops updating them.
                    float t = (slowdown - mbStop) / (mbDeactivate - mbStop);
                    for (int b = 0; b < motionBlurWheels.Count; b++)
                    {
                        float initialAlpha = InitialAlpha(b, motionBlurWheels.Count);
                        motionBlurWheels[b].GetComponent<CanvasGroup>().alpha = Mathf.Lerp(initialAlpha, 0f, t);
                    }
                }
                else if (motionBlurActive && !motionBlurEnded && slowdown < 0.4f)
                {
                    for (int b = 0; b < motionBlurWheels.Count; b++)
                    {
                        motionBlurWheels[b].SetActive(false);
                    }
                    motionBlurActive = false;
                    motionBlurEnded = true;
                }
            }

            float delta = velocity * Time.deltaTime;
            rotation += delta;
            eulerRotation.Set(0f, 0f, rotation);
            wheelContainer.localRotation = Quaternion.Euler(eulerRotation);

            // Inside the window from tickIndex to tickIndex + 25 the ticker follows the wheel.
            // Once the wheel passes it, the index moves on by one 45 degree slice.
            if (rotation > tickIndex && rotation < tickIndex + kTickSlice)
            {
                ticking = true;
                SetTickerRotation(rotation, tickIndex);
            }
            else if (ticking || rotation > tickIndex + kTickSlice)
            {
                tickIndex += 45f;
                ticking = false;
                SetTickerRotation(rotation, tickIndex);
            }
            if (spinnerLoop == null)
            {
                // Started on the first frame of motion as a looping sound; it is stopped after the
                // loop.
                spinnerLoop = AudioManager.instance.PlaySound(spinLoopSFX, AudioManager.NormalPriority, true);
            }

            // The blur clones are switched on once, 0.1 seconds into the spin.
            if (elapsed > 0.1f && !motionBlurActive && !motionBlurStarted)
            {
                for (int i = 0; i < motionBlurWheels.Count; i++)
                {
                    GameObject motionBlurWheel = motionBlurWheels[i];
                    if (!motionBlurWheel.activeInHierarchy)
                    {
                        motionBlurWheel.SetActive(true);
                    }
                }
                motionBlurActive = true;
                motionBlurStarted = true;
            }
            yield return null;
        }

        // Make sure real wheel is properly showing
        for (var i = 0; i < motionBlurWheels.Count; i++)
        {
            motionBlurWheels[i].SetActive(false);
        }

        if (spinnerLoop != null)
        {
            spinnerLoop.Stop();
        }

        // Converts the wheel angle to the slice angle under the pointer. For example, a rotation
        // of 3700 gives 3700 % 360 = 100, then 180 - 100 = 80.
        float finalRotation = rotation % 360;
        // so that our rotation starts at the top, and goes clockwise
        finalRotation = 180f - finalRotation;

        // make sure final rotation is normalised
        if (finalRotation < 0f)
            finalRotation += 360f;

        SlotSlice winningSlice = null;
        float finalRotationDelta = 0f;

        for (var i = 0; i < slots.Count; i++)
        {
            var slot = slots[i];
            float sliceStart = slot.slot.localRotation.eulerAngles.z;
            float minSlotAngle = sliceStart - 0.5f * rotationSliceAngle;
            float maxSlotAngle = sliceStart + 0.5f * rotationSliceAngle;
            // Each slice covers its centre plus or minus 22.5 degrees, with strict bounds. For 80,
            // slice 1 (centre 67.5, range 45 to 90) wins, with a delta of 12.5.
            if (finalRotation > minSlotAngle && finalRotation < maxSlotAngle)
            {
                winningSlice = slot;
                finalRotationDelta = -(sliceStart - finalRotation);
                break;
            }
        }

        yield return new WaitForSeconds(0.1f);

        // Adjust to to correct rotation
        elapsed = 0f;
        float adjustDuration = 1f;
        // Constant speed for one second, so the wheel moves about finalRotationDelta degrees. In
        // the example, 100 + 12.5 = 112.5, and 180 - 112.5 puts the pointer on 67.5.
        velocity = finalRotationDelta / adjustDuration;
        while (elapsed < adjustDuration)
        {
            float delta = velocity * Time.deltaTime;
            rotation += delta;
            eulerRotation.Set(0f, 0f, rotation);
            wheelContainer.localRotation = Quaternion.Euler(eulerRotation);

            // The ticker keeps following here, but tickIndex no longer advances.
            if (rotation > tickIndex && rotation < tickIndex + kTickSlice)
            {
                ticking = true;
                SetTickerRotation(rotation, tickIndex);
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Show off boosted boosts
        StartCoroutine(FadeGlows(false));
        StartCoroutine("ShowOffBoost");

        durationHeader.gameObject.SetActive(true);
        upgradeButton.interactable = true;

        // The boost gets the slice's value and index before the UI marks the dialog Active.
        CreateWinningBoost(winningSlice);
        SetWinningSlotSlice(winningSlice);

        upgradeButton.interactable = actionButton.interactable = true;
    }

    void OnGraphicsQualityChanged(int graphicsQuality)
    {
        CreateMotionBlurWheels();
    }

    void CreateMotionBlurWheels()
    {
        // Low uses no clones, Medium uses 2 and High uses 4. An unknown level is logged and
        // treated as 0.
        int wheelCount;
        switch (GraphicsSettingsManager.instance.GetQualityLevel())
        {
            case GraphicsSettingsManager.QualityLevel.Low:
                wheelCount = 0;
                break;
            case GraphicsSettingsManager.QualityLevel.Medium:
                wheelCount = 2;
                break;
            case GraphicsSettingsManager.QualityLevel.High:
                wheelCount = 4;
                break;
            default:
                Debug.LogError("Unknown graphics setting " + GraphicsSettingsManager.instance.GetQualityLevel());
                wheelCount = 0;
                break;
        }

        // Create motion blur wheels if necessary
        while (motionBlurWheels.Count < wheelCount)
        {
            GameObject newWheel = GameObject.Instantiate(wheel);
            newWheel.transform.SetParent(wheel.transform.parent, false);
            motionBlurWheels.Add(newWheel);
        }

        // Remove motion blur wheels if necessary
        while (motionBlurWheels.Count > wheelCount)
        {
            int lastIndex = motionBlurWheels.Count - 1;
            // Extra clones are removed from the end of the list.
            Destroy(motionBlurWheels[lastIndex]);
            motionBlurWheels.RemoveAt(lastIndex);
        }

        for (var i = 0; i < motionBlurWheels.Count; i++)
        {
            GameObject motionBlurWheel = motionBlurWheels[i];
            // Each clone lags the wheel by 5 + 20 * i / count degrees: 5, 10, 15 and 20 on High,
            // and 5 and 15 on Medium. A count of 0 skips the loop, so there is no division by
            // zero.
            Vector3 rotation = new Vector3(0f, 0f, 5f + 5f * i * 4f / wheelCount);
            motionBlurWheel.transform.localRotation = Quaternion.Euler(rotation);
            Outline[] outlines = motionBlurWheel.GetComponentsInChildren<Outline>();
            for (int j = outlines.Length - 1; j >= 0; j--)
            {
                outlines[j].enabled = false;
            }
            // Clones start hidden; SpinningWheelCoroutine shows them during a spin.
            motionBlurWheel.GetComponent<CanvasGroup>().alpha = InitialAlpha(i, wheelCount);
            motionBlurWheel.SetActive(false);
        }
    }

    float InitialAlpha(int blurWheelIndex, int blurWheelCount)
    {
        if (blurWheelCount <= 0)
        {
            return 0f;
        }

        // Alpha falls as 0.3 - 0.24 * i / count, which gives 0.3, 0.24, 0.18 and 0.12 on High.
        return 0.3f - 0.06f * blurWheelIndex * 4 / blurWheelCount;
    }

    float TickIndex(float wheelRotation)
    {
        // Adds the angle within the current 45 degree slice and subtracts kMagicNumber. For
        // example, 100 gives 100 + 10 - 7.5 = 102.5.
        float segmentRot = wheelRotation % 45f;
        return wheelRotation + segmentRot - kMagicNumber;
    }

    private void SetTickerRotation(float wheelRotation, float tickIndex)
    {
        float rotation;

        float tickerRotationFactor = 0f;
        // The window after tickIndex splits into an 18 degree wind-up and a 7 degree release.
        float tickSliceEnd = tickIndex + (kTickSlice - buttonAngle);

        if (wheelRotation < tickSliceEnd)
        {
            // During the wind-up the factor rises from 0 to 1. For example, with tickIndex 102.5
            // the end is 120.5, and a wheel at 111.5 gives 1 - 9 / 18 = 0.5, which is -21.25
            // degrees. A wheel below tickIndex gives a negative factor, which Mathf.Lerp clamps to
            // 0.
            float d = tickSliceEnd - wheelRotation;
            tickerRotationFactor = d / 18f;
            tickerRotationFactor = 1f - tickerRotationFactor;
        }
        else if (wheelRotation < tickSliceEnd + buttonAngle)
        {
            // In the release the factor falls from 1 to 0. For example, a wheel at 124 gives
            // (127.5 - 124) / 7 = 0.5.
            tickerRotationFactor = (tickIndex + kTickSlice - wheelRotation) / buttonAngle;
        }
        else
        {
            tickerRotationFactor = 0;
        }

        // interpolate rotation accordingly
        rotation = Mathf.Lerp(0, kMaxTickAngle, tickerRotationFactor);

        Vector3 rotationVector = new Vector3(0, 0, rotation);
        tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);
    }

    /// <summary>
    /// Swings the ticker to -46 degrees and back over 0.5 seconds divided by speedMod. A speedMod
    /// of 2 takes 0.25 seconds.
    /// </summary>
    public IEnumerator TickerTicked(float speedMod = 1f)
    {
        float elapsed = 0f;
        float duration = 0.5f;
        float maxRotation = -46f;
        Vector3 rotationVector = Vector3.zero;

        float durHalf = duration * 0.5f;

        // Ticking
        while (elapsed < durHalf)
        {
            float t = elapsed / durHalf;
            float rotation = Mathf.Lerp(0, maxRotation, t);
            rotationVector.Set(0, 0, rotation);
            tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);

            elapsed += Time.deltaTime * speedMod;
            yield return null;
        }
        rotationVector.Set(0, 0, maxRotation);
        tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);

        // Tocking
        elapsed = 0f;
        while (elapsed < durHalf)
        {
            float t = elapsed / durHalf;
            float rotation = Mathf.Lerp(maxRotation, 0, t);
            rotationVector.Set(0, 0, rotation);
            tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);

            elapsed += Time.deltaTime * speedMod;
            yield return null;
        }
        rotationVector.Set(0, 0, 0);
        tickerImage.transform.localRotation = Quaternion.Euler(rotationVector);
    }

    private IEnumerator ShowOffBoost()
    {
        glowContainerGroup.transform.ResetRotation();
        // wait a frame before starting to rotate lights
        yield return null;

        // Turns the glows at 10 degrees per second, one turn per 36 seconds, until stopped by
        // name.
        while (true)
        {
            glowContainerGroup.transform.Rotate(0f, 0f, -10f * Time.deltaTime);
            yield return null;
        }
    }

    // Some of the main functions we're using for the boost wheel are usefull for
    //  other parts of the game too, like the research boost
    // These just wrap those functions.

    public Boost GetRunningBoost()
    {
        return SpinnerManager.instance.GetRunningBoost();
    }

    bool BoostRunning()
    {
        return SpinnerManager.instance.BoostRunning();
    }

    void CancelBoost()
    {
        SpinnerManager.instance.CancelBoost();
    }

    void CreateWinningBoost(SlotSlice slotSlice)
    {
        SpinnerManager.instance.CreateWinningBoost(slotSlice.value, slotSlice.index);
    }

    void IncreaseRunningBoost(double increase)
    {
        // Does nothing when no boost is running.
        if (GetRunningBoost() == null)
        {
            return;
        }

        SpinnerManager.instance.IncreaseRunningBoost(increase);

        runningBoost = GetRunningBoost();

        // The label shows the boost amount plus one. For example, an amount of 4 shows "5".
        int newAmount = (int)runningBoost.Amount + 1;
        bonusText.GetComponent<Localize>().SetTerm("Dialogs/Spinner/StaffBonus");
        bonusText.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", newAmount.ToString (InventoryManager.instance.GetCultureInfo()));
    }

    public void UpgradePressed()
    {
        upgradeDialog.gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
        // Popped again in UpgradeClosePressed.
        BackButtonManager.instance.PushAction(UpgradeClosePressed);
    }

    public void UpdateUpgradeDialog()
    {
        
        double currentMultipliers = SpinnerManager.instance.OwnedSpinnerUpgrades();

		// hide the upgrade stuff
		if (currentMultipliers >= SpinnerManager.instance.MaxSpinnerUpgrades()) {
            upgradeButton.gameObject.SetActive (false);
            upgradeCashLabel.text = LocalizationManager.GetTermTranslation ("Dialogs/SpinnerUpgrade/MaxedOut");
            return;
		}

        upgradeDescriptionLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", multiplierUpgradeAmount.ToString("F0"));
        if (SpinnerManager.instance.spinnerIAPs != null && SpinnerManager.instance.spinnerIAPs.Count > 0)
        {
            // The offered package index equals the number of owned upgrades, so with 1 owned,
            // spinnerIAPs[1] is offered.
            int currentPackageIndex = SpinnerManager.instance.OwnedSpinnerUpgrades();
            if (currentPackageIndex >= SpinnerManager.instance.spinnerIAPs.Count)
            {
                purchaseUpgradeButton.interactable = false;
                upgradeCashLabel.text = LocalizationManager.GetTermTranslation ("Dialogs/InvestmentDetail/MaxedOut");
            }
            else
            {
                // Stored on SpinnerManager because UpgradePurchasePressed buys whatever this
                // method chose last.
                SpinnerManager.instance.relevantSpinnerIAP = SpinnerManager.instance.spinnerIAPs[SpinnerManager.instance.OwnedSpinnerUpgrades()];
                if (SpinnerManager.instance.relevantSpinnerIAP.IsIAP())
                {
                    upgradeCashLabel.text = IAPManager.instance.PriceForPackage(SpinnerManager.instance.relevantSpinnerIAP);
                }
                else
                {
                    // Revenue is divided by 100 and formatted as currency with the current
                    // culture, so 199 shows as 1.99.
                    upgradeCashLabel.text = string.Format("{0:C}", SpinnerManager.instance.relevantSpinnerIAP.Revenue / 100.0f);
                }
                purchaseUpgradeButton.interactable = true;
            }
        }
        else
        {
            // With no package list at all, the upgrade button is hidden.
            upgradeButton.gameObject.SetActive(false);
        }
    }

    public void UpgradeClosePressed()
    {
        BackButtonManager.instance.PopAction(UpgradeClosePressed);
        upgradeDialog.gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
    }

    public void UpgradePurchasePressed()
    {
        // Both events are subscribed before the purchase starts. Each handler unsubscribes both,
        // so only one outcome is handled per press.
        InventoryManager.instance.OnPackagePurchased += PackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
        // Disabled until one of the handlers runs, so the same purchase cannot be started twice.
        purchaseUpgradeButton.interactable = false;
        InventoryManager.instance.PurchasePackage(SpinnerManager.instance.relevantSpinnerIAP);
        loadingIcon.gameObject.SetActive(true);
        StartCoroutine("SpinnerRoutine");
    }

    /// <summary>
    /// Grows the running boost (a no-op with none running), refreshes the slices with the pop
    /// animation, and saves.
    /// </summary>
    public void UpgradePurchasedSuccessfully(double increase = 1)
    {
        IncreaseRunningBoost(increase);
        UpdateSlots();
        SaveManager.instance.Save(true);
    }

    void PackagePurchased(Package package, int count)
    {
        InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;

        purchaseUpgradeButton.interactable = true;
        loadingIcon.gameObject.SetActive(false);
        StopCoroutine("SpinnerRoutine");

        double yield;
        // The yield is taken from the package's "item_spinner_upgrade" entry and defaults to 1
        // when that entry is absent.
        if (!package.Yield.TryGetValue("item_spinner_upgrade", out yield))
        {
            yield = 1;
        }
        UpgradePurchasedSuccessfully(yield);
        AppsFlyerManager.instance.TrackEvent(AFInAppEvents.PURCHASE, new Dictionary<string, string>() { { AFInAppEvents.CONTENT_TYPE, "spinner-upgrade" }, { AFInAppEvents.CONTENT_ID, package.Identifier } });
        AnalyticsManager.instance.TagEvent(AnalyticsManager.Event.SpinnerUpgraded,
                                           new Dictionary<string, object> { { AnalyticsManager.ParameterName.Identifier, package.Identifier } },
                                           package.Revenue);
        // Closes the upgrade dialog, then refreshes it; at the maximum, that refresh hides the
        // upgrade button.
        UpgradeClosePressed();
        UpdateUpgradeDialog();
    }

    /// <summary>
    /// A failed or cancelled purchase only restores the button and hides the spinner.
    /// </summary>
    void PackagePurchaseFailed(Package package, bool userCanceled)
    {
        InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;

        purchaseUpgradeButton.interactable = true;
        loadingIcon.gameObject.SetActive(false);
        StopCoroutine("SpinnerRoutine");
    }

    IEnumerator SpinnerRoutine()
    {
        while (true)
        {
            // Turns the loading icon half a turn per second until a purchase handler stops it.
            loadingIcon.transform.Rotate(0f, 0f, -180f * Time.deltaTime);
            yield return null;
        }
    }
}
