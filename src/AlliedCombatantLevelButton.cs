/*
 * Turns presses on a combatant card into purchases of its next level or passive skill, with
 * hold-to-repeat buying that speeds up over time, and plays the matching floating-text, flash and
 * glow effects. OnPointerDown buys once and records the press time. Update then turns the elapsed
 * hold time into a running buy count and buys the difference each frame, until release, pointer
 * exit or nothing is left to buy. Buy picks the action from CanBuy and passes the result to
 * LevelUpUIEffect. LevelUpUIEffect shares passiveSkillIconsShowing with FadeOutNewSkill so the
 * new-skill banner stays open while its icons fly.
 */
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AlliedCombatantLevelButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {
    [SerializeField]
    AlliedCombatantPanel owner = null;
    [SerializeField]
    Image outerGlow = null;
    [SerializeField]
    ImageSheen sheen = null;
    [SerializeField]
    Animator levelUpIcon = null;
    [SerializeField]
    Image newSkillBlocker = null;
    [SerializeField]
    Text newSkillText = null;

    /// <summary>
    /// Hold timing: the first repeat waits INITIAL_BUY_DELAY, and the next
    /// BUY_DELAY_RAMP_DOWN_COUNT steps shorten linearly toward MINIMUM_BUY_DELAY. After
    /// MINIMUM_BUY_DELAY_COUNT steps at the minimum delay, each further step buys GROUP_BUY_COUNT
    /// at once.
    /// </summary>
    const float INITIAL_BUY_DELAY = 0.3f;
    const float MINIMUM_BUY_DELAY = 0.1f;
    const int BUY_DELAY_RAMP_DOWN_COUNT = 5;
    const int MINIMUM_BUY_DELAY_COUNT = 10;
    const int GROUP_BUY_COUNT = 5;

    /// <summary>
    /// Effect colours: gold for plain level-ups and the Level Up label, purple for passive skills,
    /// blue for damage-threshold text.
    /// </summary>
    static readonly Color GOLD = new Color32(255, 217, 7, 255);
    static readonly Color PURPLE = new Color32(218, 0, 255, 255);
    static readonly Color BLUE = new Color32(46, 235, 243, 255);

    Button button = null;
    /// <summary>
    /// Time.time of the current press; zero means no hold is in progress.
    /// </summary>
    float pointerDownTime = 0;
    /// <summary>
    /// Total buys already made during the current hold, including the one made on press.
    /// </summary>
    int buyDelaysElapsed = 0;
    /// <summary>
    /// The single live Level Up label, reused while it is still flying and cleared when it arrives.
    /// </summary>
    ClickIcon levelUpClickIcon = null;

    /// <summary>
    /// Number of skill or threshold icons still in flight; the new-skill banner only fades once
    /// this returns to zero.
    /// </summary>
    int passiveSkillIconsShowing = 0;
    CanvasGroup newSkillBlockerGroup = null;
    CanvasGroup newSkillTextGroup = null;

    void Awake() {
        // Without a serialized owner, the panel is found among the parents and the component runs
        // only on HUD panels. No Button is fetched in that case, so interactable is never set.
        if (owner == null) {
            owner = GetComponentInParent<AlliedCombatantPanel>();
            enabled = owner.location == AlliedCombatantPanel.Location.HUD;
        } else {
            button = GetComponent<Button>();
        }

        if (button != null) {
            button.interactable = IsClickable();
        }

        if (newSkillBlocker != null) {
            newSkillBlocker.gameObject.SetActive(false);
            newSkillBlockerGroup = newSkillBlocker.GetComponent<CanvasGroup>();
        }

        if (newSkillText != null) {
            newSkillText.gameObject.SetActive(false);
            newSkillTextGroup = newSkillText.GetComponent<CanvasGroup>();
        }
    }

    void Update() {
        // Check if we're continuing buying.
        if (pointerDownTime != 0) {
            // The buys due this frame are the growth in the running count since the last frame.
            // The new total is stored first, so buys skipped after a failed check are not retried.
            int newBuyDelaysElapsed = BuyDelaysElapsed();
            int buyCount = newBuyDelaysElapsed - buyDelaysElapsed;
            buyDelaysElapsed = newBuyDelaysElapsed;
            for (int i = 0; i < buyCount; i++) {
                IAlliedCombatantExtensions.Buyable buyable = CanBuy();
                // Running out of things to buy ends the hold as if the pointer had been released.
                if (buyable == IAlliedCombatantExtensions.Buyable.Nothing) {
                    OnPointerUp(null);
                    break;
                }
                // Stops the batch if the hold was cleared during an earlier purchase in this loop.
                if (pointerDownTime == 0f) {
                    break;
                }
                // Fetched for each purchase so every Buy works on the current next skill.
                PassiveSkill passiveSkill = owner.teammate.NextPassiveSkill();
                Buy(buyable, ref passiveSkill);
            }
        }

        // Set clickable
        bool clickable = IsClickable();
        if (button != null) {
            button.interactable = clickable;
        }
        if (levelUpIcon != null) {
            bool currentlyActive = levelUpIcon.gameObject.activeSelf;
            // The icon shows only when a purchase is possible and no guide spotlight is active in
            // the hierarchy.
            levelUpIcon.gameObject.SetActive(clickable && (Singleton<GuideManager>.instance.Spotlight == null || !Singleton<GuideManager>.instance.Spotlight.gameObject.activeInHierarchy));
            if (!currentlyActive && clickable && !CombatManager.instance.CombatPaused) {
                // Animator.Play cycles the current animation to the beginning on activate;
                // we want the animation to begin in the same place in the loop always though.
                AnimatorStateInfo info = levelUpIcon.GetCurrentAnimatorStateInfo(0);
                // The normalized start is Time.time modulo the clip length. With a 2 s clip at
                // Time.time 5.5, playback starts at 0.75 of the loop.
                levelUpIcon.Play(info.fullPathHash, -1, Time.time % info.length / info.length);
            }
        }
    }

    /// <summary>
    /// Returns how many buys a hold lasting since pointerDownTime should have produced in total.
    /// The five ramp delays are 0.3, 0.26, 0.22, 0.18 and 0.14 s, which add up to 1.1 s. A 0.35 s
    /// hold returns 2, and a hold just past 1.1 s returns 6. About 0.5 s more adds five single buys
    /// for a total of 11. About 2 s past the ramp gives 6 + 10 + 10 times 5 = 66.
    /// </summary>
    int BuyDelaysElapsed() {
        // Starts at one to count the buy already made in OnPointerDown.
        int buyDelaysElapsed = 1;
        float totalDelay = Time.time - pointerDownTime;
        for (int i = 0; i < BUY_DELAY_RAMP_DOWN_COUNT; i++) {
            float delay = Mathf.Lerp(INITIAL_BUY_DELAY, MINIMUM_BUY_DELAY, i/(float)BUY_DELAY_RAMP_DOWN_COUNT);
            totalDelay -= delay;
            // Allow finishing the ramp down earlier
            if (totalDelay <= 0f) {
                return buyDelaysElapsed;
            }
            buyDelaysElapsed += 1;
        }

        // Allow catching up to the total delay elapsed with a higher rate
        int buysLeftToTotalDelay = Mathf.FloorToInt(totalDelay/MINIMUM_BUY_DELAY);
        if (buysLeftToTotalDelay <= MINIMUM_BUY_DELAY_COUNT) {
            buyDelaysElapsed += buysLeftToTotalDelay;
            return buyDelaysElapsed;
        }

        // Steps beyond that add GROUP_BUY_COUNT buys each, so long holds buy five times faster.
        buyDelaysElapsed += MINIMUM_BUY_DELAY_COUNT;
        int groupsLeftToTotalDelay = buysLeftToTotalDelay - MINIMUM_BUY_DELAY_COUNT;
        buyDelaysElapsed += groupsLeftToTotalDelay*GROUP_BUY_COUNT;
        return buyDelaysElapsed;
    }

    IAlliedCombatantExtensions.Buyable CanBuy() {
        IAlliedCombatant teammate = owner.teammate;
        return IAlliedCombatantExtensions.CanBuy(teammate);
    }

    void Buy(IAlliedCombatantExtensions.Buyable buyable, ref PassiveSkill passiveSkill) {
        // Power is sampled before the purchase so a level-up can show the gain.
        double previousPower = owner.teammate.CalculatePower(true, true);
        switch (buyable) {
            case IAlliedCombatantExtensions.Buyable.PassiveSkill: {
                PassiveSkillManager.instance.UnlockPassiveSkill(passiveSkill);
                // The refreshed next skill is written back to the caller through the ref
                // parameter.
                passiveSkill = owner.teammate.NextPassiveSkill();
                LevelUpUIEffect(true, false);
            } break;
            case IAlliedCombatantExtensions.Buyable.Level: {
                owner.teammate.LevelUp();
                AudioManager.instance.PlaySound(AudioManager.instance.levelUp, AudioManager.NormalPriority, false, false, 1.0f);
                // Teammates and the player use separate threshold tables, and the Key is compared
                // with the new level.
                int currentDamageDisplay = owner.teammate is Teammate ?
                    ConfigManager.instance.CurrentDamageDisplayThreshold(owner.teammate.Level).Key :
                    ConfigManager.instance.CurrentPlayerDamageDisplayThreshold(owner.teammate.Level).Key;
                // True only on the exact level that a damage threshold's key names, which switches
                // the effect to the threshold banner.
                bool damageThreshold = currentDamageDisplay == owner.teammate.Level;
                // The amount is the power gain: a power of 1250 before and 1400 after shows 150,
                // formatted short.
                LevelUpUIEffect(false, damageThreshold, owner.teammate.CalculatePower(true, true) - previousPower);
            } break;
            default: {
                Debug.LogError("Cannot buy " + buyable);
            } break;
        }
    }

    void LevelUpUIEffect(bool passiveSkill, bool damageThreshold, double amount = 0) {
        if (owner == null) {
            throw new System.NullReferenceException($"owner of {TransformExtensions.GetPath(transform)}");
        }
        // Effects exist only for HUD panels; elsewhere purchases happen without visuals.
        if (owner.location != AlliedCombatantPanel.Location.HUD) {
            return;
        }

        AlliedCombatantImage alliedCombatantImage = GetComponentInParent<AlliedCombatantImage>();
        if (alliedCombatantImage == null) {
            throw new System.NullReferenceException($"AlliedCombatantImage in parent of {TransformExtensions.GetPath(transform)}");
        }
        alliedCombatantImage.Flash();

        RectTransform rectTransform = transform as RectTransform;
        // Icons rise to 1.33 button heights above the button. They then arrive a further 1.0
        // height up for skills and thresholds, or 0.55 for plain level-ups. With a 60-unit-tall
        // button that is 79.8, then 139.8 or 112.8.
        Vector3 movingEffectTarget = new Vector3(0f, rectTransform.rect.size.y*1.33f);
        Vector3 arrivalDestinationOffset;
        Color arrivalGlowColor = Color.white;
        string text;
        if (passiveSkill) {
            arrivalDestinationOffset = movingEffectTarget + rectTransform.rect.size.y*1.0f*Vector3.up;
            text = LocalizationManager.GetTermTranslation("UI/Canvas/NewSkill");
            arrivalGlowColor = PURPLE;
        } else if(damageThreshold) {
            arrivalDestinationOffset = movingEffectTarget + rectTransform.rect.size.y*1.0f*Vector3.up;
            if (owner.teammate is Player) {
                text = LocalizationManager.GetTermTranslation("UI/Canvas/TapDamageUp");
            } else {
                text = LocalizationManager.GetTermTranslation("UI/Canvas/DPSUp");
            }
            arrivalGlowColor = BLUE;
        }  else {
            arrivalDestinationOffset = movingEffectTarget + rectTransform.rect.size.y*0.55f*Vector3.up;
            text = InventoryManager.instance.FormatValueStringShort(amount);   
        }

        if (SpriteManager.instance == null) {
            throw new System.NullReferenceException($"SpriteManager.instance from {TransformExtensions.GetPath(transform)}");
        }
        if (GameController.instance == null) {
            throw new System.NullReferenceException($"GameController.instance from {TransformExtensions.GetPath(transform)}");
        }
        if (GameController.instance.hudCanvas == null) {
            throw new System.NullReferenceException($"GameController.instance.hudCanvas from {TransformExtensions.GetPath(transform)}");
        }

        // Plain level-ups show the power gain with the power sprite and fade out. Skill and
        // threshold messages have no sprite and use the glow colour for their text.
        ClickIcon click = ClickIcon.CreateAtPosition(
            transform.TransformPoint(movingEffectTarget),
            transform.TransformPoint(arrivalDestinationOffset),
            text,
            (passiveSkill || damageThreshold) ? null : SpriteManager.instance.powerSprite,
            GameController.instance.hudCanvas.transform,
            fade: !(passiveSkill || damageThreshold),
            spriteHeight: (passiveSkill || damageThreshold) ? 32 : 36,
            spriteScale: 72/48f,
            red: 1.0f,
            green: 1.0f,
            blue: 1.0f,
            textColor: (passiveSkill || damageThreshold) ? arrivalGlowColor : Color.white,
            spriteColor: Color.white,
            vacuumColor: Color.white);
        if (click == null) {
            throw new System.NullReferenceException($"click from {TransformExtensions.GetPath(transform)}");
        }

        if (damageThreshold) {
            // Each threshold or skill icon increments the counter and reopens the banner at full
            // alpha. A fade already running then stops, because it checks the counter each frame.
            ++passiveSkillIconsShowing;

            if (newSkillBlockerGroup == null) {
                throw new System.NullReferenceException($"newSkillBlockerGroup of {TransformExtensions.GetPath(transform)}");
            }
            newSkillBlockerGroup.alpha = 1;

            if (newSkillBlocker == null) {
                throw new System.NullReferenceException($"newSkillBlocker of {TransformExtensions.GetPath(transform)}");
            }
            newSkillBlocker.gameObject.SetActive(true);

            if (newSkillTextGroup == null) {
                throw new System.NullReferenceException($"newSkillTextGroup of {TransformExtensions.GetPath(transform)}");
            }
            newSkillTextGroup.alpha = 1;

            if (newSkillText == null) {
                throw new System.NullReferenceException($"newSkillText of {TransformExtensions.GetPath(transform)}");
            }
            newSkillText.gameObject.SetActive(true);

            if (owner.teammate == null) {
                throw new System.NullReferenceException($"owner.teammate of {TransformExtensions.GetPath(transform)}");
            }
            string skillText;
            // The banner shows the threshold's Value, rounded down, in place of {[AMOUNT]} in a
            // template chosen by combatant type.
            double damage = owner.teammate is Teammate ?
                ConfigManager.instance.CurrentDamageDisplayThreshold(owner.teammate.Level).Value :
                ConfigManager.instance.CurrentPlayerDamageDisplayThreshold(owner.teammate.Level).Value;
            if (owner.teammate is Teammate) {
                skillText = LocalizationManager.GetTermTranslation("Panels/Wrestler/DPSUp");
            } else {
                skillText = LocalizationManager.GetTermTranslation("Panels/Wrestler/TapDamageUp");
            }
            damage = System.Math.Floor(damage);
            skillText = skillText.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(damage));
            newSkillText.text = skillText;

            // When this icon arrives, the last icon still out starts the banner fade.
            click.OnIconDestinationReached += delegate() { 
                --passiveSkillIconsShowing;
                if (passiveSkillIconsShowing == 0) {
                    StartCoroutine(FadeOutNewSkill());
                }
            };
        }
        if (passiveSkill) {
            ++passiveSkillIconsShowing;

            if (newSkillBlockerGroup == null) {
                throw new System.NullReferenceException($"newSkillBlockerGroup of {TransformExtensions.GetPath(transform)}");
            }
            newSkillBlockerGroup.alpha = 1;

            if (newSkillBlocker == null) {
                throw new System.NullReferenceException($"newSkillBlocker of {TransformExtensions.GetPath(transform)}");
            }
            newSkillBlocker.gameObject.SetActive(true);

            if (newSkillTextGroup == null) {
                throw new System.NullReferenceException($"newSkillTextGroup of {TransformExtensions.GetPath(transform)}");
            }
            newSkillTextGroup.alpha = 1;

            if (newSkillText == null) {
                throw new System.NullReferenceException($"newSkillText of {TransformExtensions.GetPath(transform)}");
            }
            newSkillText.gameObject.SetActive(true);

            if (owner.teammate == null) {
                throw new System.NullReferenceException($"owner.teammate of {TransformExtensions.GetPath(transform)}");
            }
            if (owner.teammate.MostRecentPassiveSkill() == null) {
                throw new System.NullReferenceException($"owner.teammate.MostRecentPassiveSkill() of {TransformExtensions.GetPath(transform)}");
            }
            // The banner text is the description of the skill just unlocked.
            newSkillText.text = owner.teammate.MostRecentPassiveSkill().Description();

            click.OnIconDestinationReached += delegate() { 
                --passiveSkillIconsShowing;
                if (passiveSkillIconsShowing == 0) {
                    StartCoroutine(FadeOutNewSkill());
                }
            };
        }
        if (!passiveSkill && !damageThreshold) {
            // Only one Level Up label exists at a time. A new one is placed on the root canvas, 36
            // units above the power-gain icon, and rapid repeat buys just extend its life with
            // RefreshFadeOutTime.
            if (levelUpClickIcon == null) {
                if (GameController.instance.rootCanvas == null) {
                    throw new System.NullReferenceException($"GameController.instance.rootCanvas from {TransformExtensions.GetPath(transform)}");
                }
                Vector3 movingEffectTargetLabel = movingEffectTarget + (36f/*levelUpIcon position*/)*Vector3.up;
                Vector3 arrivalDestinationOffsetLabel = arrivalDestinationOffset + (36f/*levelUpIcon position*/)*Vector3.up;
                levelUpClickIcon = ClickIcon.CreateAtPosition(
                    transform.TransformPoint(movingEffectTargetLabel),
                    transform.TransformPoint(arrivalDestinationOffsetLabel),
                    LocalizationManager.GetTermTranslation("UI/Canvas/LevelUp"),
                    null,
                    GameController.instance.rootCanvas.transform,
                    fade: false,
                    spriteHeight: 32,
                    spriteScale: 72/48f,
                    red: 1.0f,
                    green: 1.0f,
                    blue: 1.0f,
                    textColor: GOLD,
                    vacuumColor: GOLD,
                    spriteColor: GOLD);

                // Clearing the field on arrival lets the next level-up create a fresh label.
                levelUpClickIcon.OnIconDestinationReached += delegate() { 
                    levelUpClickIcon = null;
                };
            } else {
                levelUpClickIcon.RefreshFadeOutTime();
            }
        }

        AlliedCombatantGlowEffect glowEffect = GetComponentInParent<AlliedCombatantGlowEffect>();
        if (glowEffect == null) {
            throw new System.NullReferenceException($"GetComponentInParent<AlliedCombatantGlowEffect>() of {TransformExtensions.GetPath(transform)}");
        }
        // Purple card glow for skills and gold otherwise, lasting one MINIMUM_BUY_DELAY, the same
        // as the shortest repeat interval.
        glowEffect.ShowCardGlow(
            passiveSkill ? PURPLE : GOLD,
            duration: MINIMUM_BUY_DELAY,
            start: 1.0f,
            fadeOutStart: 0.5f);
    }

    bool IsClickable() {
        bool clickable = CanBuy() != IAlliedCombatantExtensions.Buyable.Nothing;
        return clickable;
    }

    IEnumerator FadeOutNewSkill() {
        float startTime = Time.time;
        // Fades both banner groups from 1 to 0 over 0.5 s. InverseLerp with its ends swapped gives
        // 1 at the start, 0.5 at 0.25 s and 0 at the end.
        float endTime = Time.time + 0.5f;
        while(Time.time < endTime) {
            // A new skill or threshold icon launched mid-fade stops the fade and leaves its
            // full-alpha banner visible.
            if (passiveSkillIconsShowing > 0) {
                yield break;
            }
            float alpha = newSkillTextGroup.alpha = newSkillBlockerGroup.alpha = Mathf.InverseLerp(endTime, startTime, Time.time);
            yield return null;
        }
        // Only reached when the fade ran to completion without being stopped.
        newSkillBlocker.gameObject.SetActive(false);
        newSkillText.gameObject.SetActive(false);
    }

    public void OnPointerDown(PointerEventData data) {
        if (!IsClickable()) {
            return;
        }

        PassiveSkill passiveSkill = owner.teammate.NextPassiveSkill();
        IAlliedCombatantExtensions.Buyable buyable = CanBuy();
        if (buyable == IAlliedCombatantExtensions.Buyable.Nothing) {
            return;
        }
        // The press time is recorded before buying, and buyDelaysElapsed is set to one afterwards.
        // Update therefore makes no repeat buy until INITIAL_BUY_DELAY has passed.
        pointerDownTime = Time.time;
        Buy(buyable, ref passiveSkill);
        buyDelaysElapsed = 1;
    }

    public void OnPointerUp(PointerEventData data) {
        pointerDownTime = 0f;
    }

    public void OnPointerExit(PointerEventData data) {
        // Dragging off the button ends the hold just like a release.
        OnPointerUp(data);
    }
}
