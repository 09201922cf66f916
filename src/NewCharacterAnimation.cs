/*
 * Drives a Spine skeleton, either a SkeletonAnimation or a SkeletonGraphic, through a small state
 * machine and adds a timed material flash. SetSkeleton swaps in a new skeleton, hooks its Complete
 * and Event callbacks, then forces the default state, and every track 0 completion returns to that
 * state again. RequestTransition checks a change against subclass-supplied interruption tables,
 * and TransitionTo picks a random animation, plays any matching effect and records whether an
 * attack's "hit" event is still due. A "transition" event queues a follow-up animation that
 * replaces the random pick when the same state is entered again.
 */
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public abstract class NewCharacterAnimation<T> : MonoBehaviour
    where T: MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
{
    /// <summary>
    /// Holds a skeleton that has been instantiated but not yet promoted while SetSkeleton waits a
    /// frame; a newer SetSkeleton call destroys it, and that makes the older coroutine stop.
    /// </summary>
    private T tempSkeleton;
    /// <summary>
    /// float.MinValue on both times means no flash window is open, so Update's comparisons stay
    /// false.
    /// </summary>
    private float flashStartTime = float.MinValue;
    private float flashEndTime = float.MinValue;
    /// <summary>
    /// Static fields of a generic class exist once per closed type, so the shader IDs are looked up
    /// once for each T, not once per instance.
    /// </summary>
    private static bool flashPropertiesSet;
    protected static int flashAmountProperty;
    protected static int flashColorProperty;
    protected T skeleton { get; private set; }
    protected MeshRenderer meshRenderer { get; private set; }
    protected State state { get; private set; }
    protected Color flashColor { get; set; }
    /// <summary>
    /// Each group holds 1 / 0.25 = 4 pulses.
    /// </summary>
    private const float SINGLE_FLASH_DURATION = 0.25f;
    private const float FLASH_GROUP_DURATION = 1f;

    protected virtual State defaultState => State.Idle;

    protected abstract Dictionary<State, string[]> animationNames { get; }
    protected abstract Dictionary<string, string[]> animationEffects { get; }

    private string followupAnimation;
    protected bool wasCrit;
    protected bool attackPending { get; private set; }

    protected abstract Dictionary<State, State[]> validInterruptions { get; }

    protected enum State
    {
        Idle,
        Attacking,
        Hit,
        Special,
        Defeated,
        Celebrating
    }

    [SerializeField] protected bool flipX;

    /// <summary>
    /// Template that is cloned for every new skeleton.
    /// </summary>
    [SerializeField] private T emptySkeleton;
    protected abstract List<string> slotsToKeep { get; }
    protected abstract int minGraphicsLevelForAnimation { get; }

    protected virtual void Awake()
    {
        if (!flashPropertiesSet)
        {
            flashAmountProperty = Shader.PropertyToID("_FlashAmount");
            flashColorProperty = Shader.PropertyToID("_FlashColor");
            flashPropertiesSet = true;
        }
    }

    protected virtual IEnumerator Start()
    {
        // Start is a coroutine so that subclasses can override it and yield.
        GraphicsSettingsManager.instance.OnQualityChanged += OnGraphicsQualityChanged;
        yield break;
    }

    private void OnDestroy()
    {
        GraphicsSettingsManager.instance.OnQualityChanged -= OnGraphicsQualityChanged;
    }

    protected virtual void Update()
    {
        // Each pulse is a triangle wave over 0.25 s. With a start at t=10, at t=10.3 the phase is
        // (0.3 % 0.25) / 0.25 = 0.2, giving InverseLerp(0, 0.5, 0.2) = 0.4. At t=10.45 the phase
        // is 0.8, giving InverseLerp(1, 0.5, 0.8) = 0.4.
        if (Time.time < flashEndTime)
        {
            float flashGroupTime = (Time.time - flashStartTime);
            float flashTime = (flashGroupTime % SINGLE_FLASH_DURATION) / SINGLE_FLASH_DURATION;

            if (flashTime <= 0.5f)
            {
                SetFlashAmount(Mathf.InverseLerp(0f, 0.5f, flashTime));
            }
            else
            {
                SetFlashAmount(Mathf.InverseLerp(1f, 0.5f, flashTime));
            }
        }
        else if (Time.time - Time.deltaTime <= flashEndTime)
        {
            SetFlashAmount(0f);
        }
    }

    protected void SetFlashAmount(float flashAmount)
    {
        if (meshRenderer == null)
        {
            return;
        }

        Material[] materials = meshRenderer.materials;
        foreach (Material material in materials)
        {
            material.SetFloat(flashAmountProperty, flashAmount);
            material.SetColor(flashColorProperty, flashColor);
        }
    }

    /// <summary>
    /// Re-enters the current state with force, so animations are played or skipped to match the new
    /// quality level.
    /// </summary>
    private void OnGraphicsQualityChanged(int quality)
    {
        RequestTransition(state, true);
    }

    protected IEnumerator SetSkeleton(string skeletonName, string skinName, bool flippable = true, bool unloadBundle = false)
    {
        if (tempSkeleton != null)
        {
            Destroy(tempSkeleton.gameObject);
            tempSkeleton = null;
        }

        // The handlers are detached before the skeleton is destroyed so the old AnimationState no
        // longer calls into this component.
        if (skeleton != null)
        {
            skeleton.AnimationState.Complete -= ForceDefaultState;
            skeleton.AnimationState.Event -= OnAnimationEvent;

            Destroy(skeleton.gameObject);
            skeleton = null;
            meshRenderer = null;
        }

        if (!string.IsNullOrEmpty(skeletonName))
        {
            T newSkeleton = null;
            GameObject tempSkeletonObject = Instantiate(emptySkeleton.gameObject);
            tempSkeletonObject.transform.SetParent(transform, false);
            tempSkeleton = tempSkeletonObject.GetComponent<T>();

            // Skins that can't be mirrored are swapped from their "-left" name to their "-right"
            // name when the skeleton is flipped.
            if (!flippable && flipX)
            {
                skinName = skinName.Replace("-left", "-right");
            }

            // Any component that is not a SkeletonAnimation is treated as a SkeletonGraphic.
            if (tempSkeleton is SkeletonAnimation)
            {
                (tempSkeleton as SkeletonAnimation).initialSkinName = skinName;
                (tempSkeleton as SkeletonAnimation).skeletonDataAsset = BackendManager.instance.LoadAsset<SkeletonDataAsset>("Animations/" + skeletonName, unloadBundle);
            }
            else
            {
                (tempSkeleton as SkeletonGraphic).initialSkinName = skinName;
                (tempSkeleton as SkeletonGraphic).skeletonDataAsset = BackendManager.instance.LoadAsset<SkeletonDataAsset>("Animations/" + skeletonName, unloadBundle);
                (tempSkeleton as SkeletonGraphic).Initialize(false);
            }

            tempSkeleton.Skeleton.FlipX = flipX;
            newSkeleton = tempSkeleton;

            if (tempSkeleton == null)
            {
                Debug.LogError("Unable to find skeleton named " + skeletonName);
                yield break;
            }

            // Waits one frame before the new skeleton is used.
            yield return null;

            // If another SetSkeleton call replaced tempSkeleton during the wait, this call stops
            // and leaves the newer one to finish.
            if (newSkeleton != tempSkeleton) yield break;

            skeleton = tempSkeleton;
            meshRenderer = skeleton.GetComponent<MeshRenderer>();
            SetFlashAmount(0f);
            tempSkeleton = null;

            skeleton.AnimationState.Complete += ForceDefaultState;
            skeleton.AnimationState.Event += OnAnimationEvent;

            ForceDefaultState();
        }
    }

    /// <summary>
    /// The signature matches the Complete delegate, and the defaults let it be called directly.
    /// Only track 0 resets the state, so effects played on higher tracks don't trigger it.
    /// </summary>
    private void ForceDefaultState(Spine.AnimationState state = null, int trackIndex = 0, int loopCount = 0)
    {
        if (trackIndex == 0)
        {
            RequestTransition(defaultState, true);
        }
    }

    /// <summary>
    /// Allowed when forced, when the current state lists newState among its interruptions, when the
    /// current state is Idle, or when newState is Defeated. For example, Hit to Attacking passes
    /// only if validInterruptions[Hit] contains Attacking. Without a skeleton this always returns
    /// false.
    /// </summary>
    protected bool RequestTransition(State newState, bool force = false)
    {
        bool canInterrupt = validInterruptions.TryGetValue(state, out State[] interruptions) && interruptions.Contains(newState);
        bool isFirstState = state == State.Idle;
        bool preventsHit = newState == State.Defeated;
        if (skeleton != null)
        {
            if (force || canInterrupt || (isFirstState || preventsHit))
            {
                TransitionTo(newState);
                return true;
            }
        }

        return false;
    }

    protected void TransitionTo(State newState)
    {
        // A queued follow-up is used only when the same state is entered again, such as a forced
        // re-entry, and it replaces the random pick.
        if (state == newState && !string.IsNullOrEmpty(followupAnimation))
        {
            // Below the quality threshold the skeleton animation is skipped, while the state still
            // changes.
            if (GraphicsSettingsManager.instance.GetQualityLevel() >= minGraphicsLevelForAnimation)
            {
                skeleton.ResetAndStartAnimation(followupAnimation, false, slotsToKeep);
            }

            PlayEffect(followupAnimation);
        }
        else if (animationNames.TryGetValue(newState, out string[] possibleAnimationNames))
        {
            string animationName = possibleAnimationNames.Random();
            if (GraphicsSettingsManager.instance.GetQualityLevel() >= minGraphicsLevelForAnimation)
            {
                skeleton.ResetAndStartAnimation(animationName, false, slotsToKeep);
            }

            PlayEffect(animationName);
        }
        else
        {
            // A state with no animation list just resets track 0.
            skeleton.ResetAnimation(0, slotsToKeep);
        }

        state = newState;
        // A follow-up is used once and then cleared.
        followupAnimation = null;

        // Only Attacking and Special expect a later "hit" event.
        if (state == State.Attacking || state == State.Special)
        {
            attackPending = true;
        }
        else
        {
            attackPending = false;
        }
    }

    protected void PlayEffect(string mainAnimationName)
    {
        // Effects are keyed by the main animation's name and played on the first open track from
        // index 1, so track 0 stays free for the main animation. A null entry means the random
        // pick plays no effect.
        if (animationEffects.TryGetValue(mainAnimationName, out string[] possibleEffectNames)
            && skeleton != null
            && GraphicsSettingsManager.instance.GetQualityLevel() >= minGraphicsLevelForAnimation)
        {
            string effectName = possibleEffectNames.Random();
            if (effectName != null)
            {
                skeleton.PlayOnFirstOpenTrack(effectName, false, 1);
            }
        }
    }

    /// <summary>
    /// Adapts the Spine Event delegate to the overridable single-argument handler.
    /// </summary>
    private void OnAnimationEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        OnAnimationEvent(e);
    }

    protected virtual void OnAnimationEvent(Spine.Event e)
    {
        if (e.Data.Name.Equals("hit"))
        {
            if (attackPending)
            {
                OnHitAnimationEvent();
            }
            else
            {
                Debug.LogWarningFormat(this, "{0} received a hit animation event when an attack was not pending. Are there two hit events? Animation name: {1}",
                    this, skeleton.AnimationState.Tracks.Items[0].Animation.Name);
            }
        }
        else if (e.Data.Name.Equals("transition"))
        {
            if (string.IsNullOrEmpty(e.String))
            {
                followupAnimation = null;
            }
            else
            {
                // The event string is a comma-separated list, so "a, b" picks "a" or "b" with the
                // spaces trimmed.
                followupAnimation = e.String.Split(',').Random().Trim();
            }
        }
    }

    protected virtual void OnHitAnimationEvent()
    {
        // Clearing the flag makes a second "hit" in the same animation log a warning.
        attackPending = false;
    }

    protected void StartFlashing()
    {
        // The start time is reset only when no flash is running, so a repeated call extends the
        // window without restarting the pulse phase.
        if (Time.time > flashEndTime)
        {
            flashStartTime = Time.time;
        }
        flashEndTime = Time.time + FLASH_GROUP_DURATION;
    }

    protected void StopFlashing()
    {
        flashStartTime = float.MinValue;
        flashEndTime = float.MinValue;
        SetFlashAmount(0f);
    }
}
