using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;

using Spine;
using Spine.Unity;

// misc
using UnityEngine;

/// <summary>
/// Class PlayerCharacterAnimation.
/// Implements the <see cref="BasePlayerCharacterAnimation{TAnimation}" />
/// </summary>
/// <seealso cref="BasePlayerCharacterAnimation{TAnimation}" />
public class PlayerCharacterAnimation : BasePlayerCharacterAnimation<SkeletonAnimation>
{

    /// <summary>
    /// The valid interruptions for when an attack is pending.
    /// </summary>
    private static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS_ATTACK_PENDING = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>(){
        { CharacterAnimationState.Attacking, new CharacterAnimationState[]{
            CharacterAnimationState.Special, CharacterAnimationState.Celebrating} }
    };

    /// <summary>
    /// The valid interruptions if no attack is pending.
    /// </summary>
    private static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>(){
        { CharacterAnimationState.Attacking, new CharacterAnimationState[]{
            CharacterAnimationState.Special, CharacterAnimationState.Attacking, CharacterAnimationState.Celebrating} },
        { CharacterAnimationState.Hit, new CharacterAnimationState[]{
            CharacterAnimationState.Attacking, CharacterAnimationState.Special, CharacterAnimationState.Celebrating } },
        { CharacterAnimationState.Defeated, new CharacterAnimationState[]{
            CharacterAnimationState.Attacking, CharacterAnimationState.Hit, CharacterAnimationState.Special, CharacterAnimationState.Celebrating} }
    };

    /// <summary>
    /// True if we are expecting an attack at some time in the near future.
    /// </summary>
    private bool _attackPending = false;

    /// <summary>
    /// The default state, unless the player has been knocked out.
    /// </summary>
    private CharacterAnimationState _defaultState = CharacterAnimationState.Idle;

    #region Animation Impl

    /// <summary>
    /// Gets the valid interruptions.
    /// </summary>
    /// <value>The valid interruptions.</value>
    protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions
    {
        get
        {
            // While an attack is pending only Special and Celebrating may cut into Attacking, so a
            // queued attack is not replaced by another attack or by a hit reaction before its hit
            // event fires.
            return _attackPending ? VALID_INTERRUPTIONS_ATTACK_PENDING : VALID_INTERRUPTIONS;
        }
    }

    /// <summary>
    /// Gets the minimum graphics level for animation.
    /// </summary>
    /// <value>The minimum graphics level for animation.</value>
    protected override int minGraphicsLevelForAnimation { get { return 0; } }


    /// <summary>
    /// Gets the default state.
    /// </summary>
    /// <value>The default state.</value>
    protected override CharacterAnimationState defaultState
    {
        get
        {
            // Celebrating wins over everything during prestige, so a knocked-out player still
            // celebrates; otherwise a knocked-out player rests in Defeated instead of Idle.
            return _defaultState == CharacterAnimationState.Celebrating ? 
                _defaultState : (PlayerManager.instance.Player.IsKnockedOut() ? CharacterAnimationState.Defeated : CharacterAnimationState.Idle);
        }
    }

    /// <summary>
    /// Start this instance.
    /// 
    /// Implemented as a coroutine that:
    /// - hooks up to any events we need
    /// </summary>
    /// <returns>The coroutine.</returns>
    protected override IEnumerator Start()
    {
        // wait for the base class to do its thing
        yield return base.Start();

        CombatManager.instance.OnPlayerAttack += OnAttack;
        CombatManager.instance.OnPlayerUsedSpecial += OnSpecial;
        GameController.instance.OnPrestigeAnimationBegin += OnPrestigeBegin;
        GameController.instance.OnPrestigeAnimationEnd += OnPrestigeEnd;

        // Teammate events are shared with the other allies; OnTeammateDamaged filters them down to
        // the player.
        CombatManager.instance.OnTeammateDamaged += OnTeammateDamaged;
        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;

        SetUpTrailHooks();
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Every handler added in Start is removed here, so the managers keep no reference to this
        // object after it is destroyed.
        CombatManager.instance.OnPlayerAttack -= OnAttack;
        CombatManager.instance.OnPlayerUsedSpecial -= OnSpecial;
        GameController.instance.OnPrestigeAnimationBegin -= OnPrestigeBegin;
        GameController.instance.OnPrestigeAnimationEnd -= OnPrestigeEnd;

        CombatManager.instance.OnTeammateDamaged -= OnTeammateDamaged;
        CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOut;
    }
    #endregion

    #region CombatManager callbacks

    /// <summary>
    /// Called when the player attacks.
    ///
    /// Responsibilities:
    /// - respond to an attack
    /// </summary>
    public void OnAttack(double damge, bool wasCrit)
    {
        // Crit is OR-ed in so a crit from an earlier, not yet resolved attack is kept until the
        // hit event plays its sound and shake.
        this.wasCrit = this.wasCrit || wasCrit;

        RequestTransition(CharacterAnimationState.Attacking, false);
        // Set after the request, so the transition is checked against the normal table and only
        // later attacks see the pending table.
        _attackPending = true;
    }

    /// <summary>
    /// Called when the player uses a special
    /// 
    /// Responsibilities:
    /// - respond to an attack
    /// </summary>
    public void OnSpecial(double damage)
    {
        RequestTransition(CharacterAnimationState.Special, false);
    }
    #endregion

    #region Hit Animation Event impl

    /// <summary>
    /// Called on hit animation event.
    /// </summary>
    protected override void OnHitAnimationEvent()
    {
        base.OnHitAnimationEvent();

        // Damage is applied on the animation's hit event, not when the attack was announced, so
        // the number lands with the swing.
        CombatManager.instance.ApplyDamageToOpponent(PlayerManager.instance.Player);
        // Cleared here so the next attack can be interrupted by the normal rules again.
        _attackPending = false;

        // play the attack sound
        AudioManager.instance.PlaySound(wasCrit ? AudioManager.instance.teammateCritSounds :
            AudioManager.instance.teammateAttackSounds, 255, false, false);

        if (state == CharacterAnimationState.Special)
        {
            SceneSingleton<CameraShaker>.instance.BigShake();
        }
        else if (wasCrit)
        {
            SceneSingleton<CameraShaker>.instance.SmallShake();
        }
        // Reset after the sound and shake so the next attack starts as a normal hit unless a crit
        // is reported.
        wasCrit = false;
    }
    #endregion

    #region GameController callbacks

    /// <summary>
    /// Called when prestige animation begins.
    /// </summary>
    protected void OnPrestigeBegin()
    {
        RequestTransition(CharacterAnimationState.Celebrating, false);
        // Set after the request; the celebrating default keeps the character celebrating when
        // other animations finish, until OnPrestigeEnd.
        _defaultState = CharacterAnimationState.Celebrating;

        // hide the HP meter
        TeammateHP hp = GetComponentInChildren<TeammateHP>(true);
        // Inactive children are searched too, so the meter can be found again to show it when the
        // prestige ends.
        if(hp != null)
        {
            hp.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called when the prestige animation ends.
    /// </summary>
    protected void OnPrestigeEnd()
    {
        // The default is reset before the request so that the move to Idle settles on Idle, not on
        // the celebrating default.
        _defaultState = CharacterAnimationState.Idle;
        RequestTransition(CharacterAnimationState.Idle, false);

        TeammateHP hp = GetComponentInChildren<TeammateHP>(true);
        if (hp != null)
        {
            hp.gameObject.SetActive(true);
        }
    }
    #endregion

    #region Combat Manager Events

    /// <summary>
    /// Raises the teammate damaged event.
    /// </summary>
    /// <param name="teammate">Teammate.</param>
    /// <param name="damage">Damage.</param>
    public void OnTeammateDamaged(IAlliedCombatant teammate, double damage)
    {
        if(teammate == PlayerManager.instance.Player)
        {
            // The hit sound plays only if the transition was accepted, but flashing happens on
            // every hit.
            if (RequestTransition(CharacterAnimationState.Hit, false))
            {
                AudioManager.instance.PlaySound(teammate.IsFemale ? AudioManager.instance.femaleHitSounds :
                    AudioManager.instance.maleHitSounds, 254, false, false);
            }
            StartFlashing();
        }
    }

    /// <summary>
    /// Raises the teammate knocked out event.
    /// </summary>
    /// <param name="teammate">Teammate.</param>
    public void OnTeammateKnockedOut(IAlliedCombatant teammate)
    {
        // A knockout is shown as a zero-damage hit; the knocked-out default state then shows
        // Defeated.
        OnTeammateDamaged(teammate, 0);
    }
    #endregion

    #region Trail Hooks
    /// <summary>
    /// Sets up the trail hooks.
    /// </summary>
    protected void SetUpTrailHooks()
    {
    }
    #endregion
}
