using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IdleEngine.Models;
using IdleEngine.Modules;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// A fighter's Spine skeleton and its state machine (idle, attacking, hit, special, defeated,
/// celebrating). Animation names come from CharacterAnimationDataManager; when a main animation
/// completes the character returns to its default state. The skeleton's "hit" event during an
/// attack or special calls OnHitAnimationEvent, where subclasses apply the damage.
/// </summary>
public abstract class CharacterAnimation<T> : MonoBehaviour, ICharacterAnimation
    where T : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
{
    private const float SINGLE_FLASH_DURATION = 0.25f;
    private const float FLASH_GROUP_DURATION = 1f;
    private const int EFFECT_TRACK = 1;
    protected const string SKELETON_PATH = "Animations/";

    private static int flashAmountProperty = -1;
    private static int flashColorProperty = -1;

    [SerializeField]
    protected bool flipX;

    [SerializeField]
    private T emptySkeleton = null;

    private T loadingSkeleton;
    private float flashStartTime = float.MinValue;
    private float flashEndTime = float.MinValue;
    private bool attackPending;

    protected bool wasCrit;

    protected T skeleton { get; private set; }
    protected MeshRenderer meshRenderer { get; private set; }
    protected CharacterAnimationState state { get; private set; }
    protected Color flashColor { get; set; }

    public abstract CharacterAnimationDataType type { get; }
    protected abstract Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions { get; }
    protected abstract int minGraphicsLevelForAnimation { get; }

    protected virtual CharacterAnimationState defaultState
    {
        get { return CharacterAnimationState.Idle; }
    }

    protected virtual void Awake()
    {
        if (flashAmountProperty < 0)
        {
            flashAmountProperty = Shader.PropertyToID("_FlashAmount");
            flashColorProperty = Shader.PropertyToID("_FlashColor");
        }
        flashColor = Color.white;
    }

    protected virtual IEnumerator Start()
    {
        yield break;
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void Update()
    {
        if (Time.time < flashEndTime)
        {
            // A triangle wave: each 0.25 s flash ramps up for its first half and down for the second.
            float flashTime = ((Time.time - flashStartTime) % SINGLE_FLASH_DURATION) / SINGLE_FLASH_DURATION;
            SetFlashAmount(flashTime <= 0.5f ? Mathf.InverseLerp(0f, 0.5f, flashTime) : Mathf.InverseLerp(1f, 0.5f, flashTime));
        }
        else if (Time.time - Time.deltaTime <= flashEndTime)
        {
            SetFlashAmount(0f);
        }
    }

    /// <summary>
    /// Replaces the skeleton with the named one (none for a null name) from Animations/. A skin
    /// ending "-left" turns to "-right" when the character faces left and may not be mirrored.
    /// </summary>
    protected IEnumerator SetSkeleton(string skeletonName, string skinName, bool flippable = true, bool unloadBundle = false)
    {
        if (loadingSkeleton != null)
        {
            Destroy(loadingSkeleton.gameObject);
            loadingSkeleton = null;
        }
        if (skeleton != null)
        {
            skeleton.AnimationState.Complete -= OnAnimationComplete;
            skeleton.AnimationState.Event -= OnAnimationEvent;
            Destroy(skeleton.gameObject);
            skeleton = null;
            meshRenderer = null;
        }
        if (string.IsNullOrEmpty(skeletonName))
        {
            yield break;
        }

        T newSkeleton = emptySkeleton != null ? Instantiate(emptySkeleton.gameObject).GetComponent<T>() : new GameObject(skeletonName).AddComponent<T>();
        newSkeleton.transform.SetParent(transform, false);
        loadingSkeleton = newSkeleton;
        if (!flippable && flipX && skinName != null)
        {
            skinName = skinName.Replace("-left", "-right");
        }
        var dataAsset = BackendManager.instance.LoadAsset<SkeletonDataAsset>(SKELETON_PATH + skeletonName, unloadBundle);
        var skeletonAnimation = newSkeleton as SkeletonAnimation;
        if (skeletonAnimation != null)
        {
            skeletonAnimation.initialSkinName = skinName;
            skeletonAnimation.skeletonDataAsset = dataAsset;
        }
        var skeletonGraphic = newSkeleton as SkeletonGraphic;
        if (skeletonGraphic != null)
        {
            skeletonGraphic.initialSkinName = skinName;
            skeletonGraphic.skeletonDataAsset = dataAsset;
            skeletonGraphic.Initialize(false);
        }

        yield return null;

        // A newer SetSkeleton call replaced this one while it loaded.
        if (loadingSkeleton != newSkeleton)
        {
            yield break;
        }
        loadingSkeleton = null;
        skeleton = newSkeleton;
        skeleton.Skeleton.FlipX = flipX && flippable;
        meshRenderer = skeleton.GetComponent<MeshRenderer>();
        SetFlashAmount(0f);
        skeleton.AnimationState.Complete += OnAnimationComplete;
        skeleton.AnimationState.Event += OnAnimationEvent;
        TransitionTo(defaultState);
    }

    /// <summary>
    /// Moves to the state if the current one allows it: Idle can always be left, Defeated always
    /// wins, force skips the rules. Nothing happens without a skeleton.
    /// </summary>
    protected bool RequestTransition(CharacterAnimationState newState, bool force = false)
    {
        if (skeleton == null)
        {
            return false;
        }
        CharacterAnimationState[] interruptions;
        bool canInterrupt = validInterruptions.TryGetValue(state, out interruptions) && interruptions.Contains(newState);
        if (force || canInterrupt || state == CharacterAnimationState.Idle || newState == CharacterAnimationState.Defeated)
        {
            TransitionTo(newState);
            return true;
        }
        return false;
    }

    private void TransitionTo(CharacterAnimationState newState)
    {
        state = newState;
        attackPending = newState == CharacterAnimationState.Attacking || newState == CharacterAnimationState.Special;
        string animationName = CharacterAnimationDataManager.instance.GetRandomAnimationName(this, newState);
        if (string.IsNullOrEmpty(animationName) || GraphicsSettingsManager.instance.GetQualityLevel() < minGraphicsLevelForAnimation)
        {
            return;
        }
        bool loop = newState == CharacterAnimationState.Idle || newState == CharacterAnimationState.Celebrating
            || (newState == CharacterAnimationState.Defeated && newState == defaultState);
        skeleton.AnimationState.SetAnimation(0, animationName, loop);
        string effectName = CharacterAnimationDataManager.instance.GetSpineEffectName(this, animationName);
        if (!string.IsNullOrEmpty(effectName))
        {
            skeleton.AnimationState.SetAnimation(EFFECT_TRACK, effectName, false);
        }
    }

    // Only the main track finishing returns the character to its default state.
    private void OnAnimationComplete(Spine.AnimationState animationState, int trackIndex, int loopCount)
    {
        if (trackIndex == 0 && state != defaultState)
        {
            TransitionTo(defaultState);
        }
    }

    private void OnAnimationEvent(Spine.AnimationState animationState, int trackIndex, Spine.Event e)
    {
        if (e.Data.Name.Equals("hit") && attackPending)
        {
            OnHitAnimationEvent();
        }
    }

    /// <summary>
    /// Once per attack or special, when the blow lands.
    /// </summary>
    protected virtual void OnHitAnimationEvent()
    {
        attackPending = false;
    }

    protected void SetFlashAmount(float flashAmount)
    {
        if (meshRenderer == null)
        {
            return;
        }
        Material[] materials = meshRenderer.materials;
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i].SetFloat(flashAmountProperty, flashAmount);
            materials[i].SetColor(flashColorProperty, flashColor);
        }
    }

    protected void StartFlashing()
    {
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

/// <summary>
/// The player's wrestler: the player skeleton wearing the selected outfit skin.
/// </summary>
public abstract class BasePlayerCharacterAnimation<T> : CharacterAnimation<T>
    where T : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
{
    [SerializeField]
    protected string playerSkeletonName = "player";

    [SerializeField]
    protected string playerSkinName = "default";

    public override CharacterAnimationDataType type
    {
        get { return CharacterAnimationDataType.Player; }
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();
        yield return SetSkeleton(playerSkeletonName, playerSkinName, true, false);
    }
}

/// <summary>
/// An opponent's skeleton; jobbers and bosses have their own animation sets. Hits interrupt hits,
/// but an attack plays out so its blow lands.
/// </summary>
public abstract class BaseOpponentAnimation<T> : CharacterAnimation<T>
    where T : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
{
    public const string SKELETON_RESOURCE_PREFIX = SKELETON_PATH;
    protected const float SCALE_START_FACTOR = 0.8f;

    private static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>()
    {
        { CharacterAnimationState.Hit, new[] { CharacterAnimationState.Hit, CharacterAnimationState.Attacking } }
    };

    protected Opponent opponent;
    protected Vector3 _initialScale = Vector3.one;

    public override CharacterAnimationDataType type
    {
        get { return opponent != null && opponent.IsBoss ? CharacterAnimationDataType.Boss : CharacterAnimationDataType.Jobber; }
    }

    protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions
    {
        get { return VALID_INTERRUPTIONS; }
    }

    /// <summary>
    /// Shows the opponent, mirrored as its flip setting says.
    /// </summary>
    protected IEnumerator SetOpponent(Opponent newOpponent)
    {
        opponent = newOpponent;
        if (newOpponent == null)
        {
            yield return SetSkeleton(null, null);
            yield break;
        }
        switch (newOpponent.flip)
        {
            case Opponent.Flip.Always:
                flipX = true;
                break;
            case Opponent.Flip.Never:
                flipX = false;
                break;
            default:
                flipX = Random.value > 0.5f;
                break;
        }
        yield return SetSkeleton(newOpponent.SkeletonName, newOpponent.SkeletonSkin, true, false);
    }
}
