/*
 * Animates the current opponent's Spine skeleton. After the base Start it loads that opponent,
 * then reacts to combat events with hit and attack states. On each opponent change it fades the
 * old skeleton out, swaps in the new one and scales it up. It also manages the SpineAsyncLoader
 * cache, preloading the current, next and boss skeletons and clearing the cache on fade-out or
 * after enough changes. Prestige handlers and the first preloads wait for the MainGUI scene to
 * load, and the object hides itself during prestige animations.
 */
using System.Collections;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;

using Color = UnityEngine.Color;

public class OpponentAnimation : BaseOpponentAnimation<SkeletonAnimation>
{
    private static readonly Color FADE_OUT_COLOR =  Color.white;
    private static readonly Color HIT_COLOR =  Color.red;

	protected override int minGraphicsLevelForAnimation
	{
		get { return 0; }
	}

    protected override void Awake()
    {
        base.Awake();
        // The scale is recorded once, so each pop-in in AnimateOpponentChange ends at this value.
        _initialScale = transform.localScale;
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();
        
        // Combat, change and fade handlers are attached only after the first SetOpponent finishes.
        yield return SetOpponent( Singleton<OpponentManager>.instance.CurrentOpponent );

        CombatManager.instance.OnOpponentDamaged += OnHit;
        CombatManager.instance.OnOpponentAttack += OnAttack;
        
		OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut += OnFadedOut;
        StartCoroutine( AttachListeners() );
        
        GuideManager.instance.SetComponentForKey( "OpponentAnimation", this );
    }

    IEnumerator AttachListeners()
    {
        bool readyToGo = false;

        while(!readyToGo)
        {
            // The MainGUI scene is polled every 0.5 s until it is valid and loaded.
            Scene UIScene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainGUI");

            if( UIScene.IsValid() && UIScene.isLoaded)
            {
                readyToGo = true;
                break;
            }

            yield return new WaitForSeconds(0.5f);
        }

        GameController.instance.OnPrestigeAnimationBegin += OnPrestigeAnimationBegan;
        GameController.instance.OnPrestigeAnimationEnd += OnPrestigeAnimationEnded;
        SpineAsyncLoader.instance.Preload( SKELETON_RESOURCE_PREFIX + OpponentManager.instance.NextOpponent.SkeletonName );
        SpineAsyncLoader.instance.Preload( SKELETON_RESOURCE_PREFIX + OpponentManager.instance.CurrentBoss.SkeletonName );
    }

    private void OnDestroy()
    {
        CombatManager.instance.OnOpponentDamaged -= OnHit;
        CombatManager.instance.OnOpponentAttack -= OnAttack;

        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;

        GameController.instance.OnPrestigeAnimationBegin -= OnPrestigeAnimationBegan;
        GameController.instance.OnPrestigeAnimationEnd -= OnPrestigeAnimationEnded;

        // Destroying this object clears every preloaded asset.
        SpineAsyncLoader.instance.ClearPreloadedAssets();

        GuideManager.instance.RemoveComponentForKey( "OpponentAnimation" );
    }
    
    /// <summary>
    /// Counts opponent changes since the last cache clear.
    /// </summary>
    int _clearDataIndex = 0;
	const int MAX_OPPONENTS_BEFORE_CLEAR = 51;
	
	public void OnOpponentChanged( Opponent opponent )
	{
		string currentOpponent = OpponentAnimation.SKELETON_RESOURCE_PREFIX + opponent.SkeletonName;
		SpineAsyncLoader.instance.Preload(currentOpponent);
		StartCoroutine( AnimateOpponentChange( opponent ) );
		
		
		string nextOpponent = OpponentAnimation.SKELETON_RESOURCE_PREFIX + Singleton<OpponentManager>.instance.NextOpponent.SkeletonName;
		SpineAsyncLoader.instance.Preload(nextOpponent);
		
		// The post-increment compares the old value, so calls 1 to 52 see 0 to 51 and pass, and
		// the clear happens on the 53rd change.
		if (_clearDataIndex++ > MAX_OPPONENTS_BEFORE_CLEAR)
		{
			SpineAsyncLoader.instance.ClearPreloadedAssets(currentOpponent, nextOpponent);
			Resources.UnloadUnusedAssets();
			_clearDataIndex = 0;
        }
	}
	
	public void OnFadedOut()
	{
		// On each fade-out the next opponent's preload is cleared, unused assets are unloaded and
		// a collection is forced, then the boss is preloaded and the change counter restarts.
		SpineAsyncLoader.instance.ClearPreloadedAssets( SKELETON_RESOURCE_PREFIX + Singleton<OpponentManager>.instance.NextOpponent.SkeletonName );
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		SpineAsyncLoader.instance.Preload( SKELETON_RESOURCE_PREFIX + Singleton<OpponentManager>.instance.CurrentBoss.SkeletonName );

		_clearDataIndex = 0;
	}
	

	protected override void OnHitAnimationEvent()
    {
        base.OnHitAnimationEvent();
        CombatManager.instance.ApplyDamageToTeammates();
        
	    SceneSingleton<CameraShaker>.instance.BigShake();

        // Only a hit frame during the "roar-01" animation on track 0 plays the female or male boss
        // roar.
        Spine.TrackEntry current = skeleton.AnimationState.GetCurrent( 0 );
        if ( current.Animation.Name.Equals( "roar-01" ) )
        {
            AudioManager.instance.PlaySound( Singleton<OpponentManager>.instance.CurrentOpponent.IsFemale ? AudioManager.instance.bossRoarFemale : AudioManager.instance.bossRoarMale, 
                                                            128, false, false, 1.0f );
        }
    }
    public void OnAttack(System.Collections.Generic.List<IdleEngine.Models.IAlliedCombatant> teammates, System.Collections.Generic.List<double> damage)
    {
        // Request transition to attack state
        if ( RequestTransition( CharacterAnimationState.Attacking ) )
        {
            // The attack sound is skipped while track 0 is playing "roar-01".
            if (! skeleton.AnimationState.GetCurrent( 0 ).Animation.Name.Equals( "roar-01" ) )
            {
                AudioManager.instance.PlaySound( AudioManager.instance.bossAttack, AudioManager.NormalPriority, false, false );
            }
        }
    }

    public void OnHit(double damage, bool wasSpecial)
    {
        RequestTransition( CharacterAnimationState.Hit );

        // The red flash appears only for special hits, and not once the opponent is defeated.
        if(wasSpecial && state != CharacterAnimationState.Defeated)
        {
            flashColor = HIT_COLOR;
            StartFlashing();
        }
    }

    private IEnumerator AnimateOpponentChange( Opponent nextOpponent )
    {
		// The second argument forces the Defeated state before the fade begins.
		RequestTransition( CharacterAnimationState.Defeated, true );
		
		StopFlashing();
		
		float fadeStartTime = Time.time;
		float fadeEndTime = Time.time + 0.1f;
		
		while ( Time.time < fadeEndTime )
		{
			// Passing the end time first makes alpha run from 1 down to 0; halfway through the 0.1
			// s it is 0.5, while the white flash rises to 0.5.
			float alpha = Mathf.InverseLerp( fadeEndTime, fadeStartTime, Time.time );
			
			if ( skeleton != null )
			{
				skeleton.Skeleton.A = alpha;
				flashColor = FADE_OUT_COLOR;
				SetFlashAmount( 1 - alpha );
			}
			
			yield return null;
		}

		// The loop can stop short of the end, so alpha 0 and full flash are set explicitly.
		if ( skeleton != null )
		{
			skeleton.Skeleton.A = 0;
			flashColor = FADE_OUT_COLOR;
		    SetFlashAmount( 1 );
		}

		const float DELAY_BETWEEN_FADE_OUT_AND_NEXT_OPPONENT = 0.1f;
		yield return new WaitForSeconds(DELAY_BETWEEN_FADE_OUT_AND_NEXT_OPPONENT);

		yield return SetOpponent( nextOpponent );
		
		if ( skeleton != null )
		{
			// The new skeleton starts fully opaque with no flash.
			skeleton.Skeleton.A = 1;
			flashColor = FADE_OUT_COLOR;
		    SetFlashAmount( 0 );
        }
		
		float scaleStartTime = Time.time;
		float scaleEndTime = Time.time + 0.1f;
		
		while ( Time.time < scaleEndTime )
		{
			float lerp = Mathf.InverseLerp( scaleStartTime, scaleEndTime, Time.time );
			// Scale grows from SCALE_START_FACTOR to 1 over 0.1 s, then snaps exactly to
			// _initialScale.
			float scaleFactor = Mathf.Lerp( SCALE_START_FACTOR, 1, lerp );
			transform.localScale = _initialScale * scaleFactor;

			yield return null;
		}

		transform.localScale = _initialScale;
    }

    private void OnPrestigeAnimationBegan()
    {
        // Deactivating the object also stops any of its running coroutines.
        gameObject.SetActive( false );
    }

    private void OnPrestigeAnimationEnded()
    {
        gameObject.SetActive( true );
    }
}
