using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;

using Spine;
using Spine.Unity;

// misc
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

/// <summary>
/// Class TeammateAnimation.
/// Implements the <see cref="CharacterAnimation{SkeletonAnimation}" />
/// </summary>
/// <seealso cref="CharacterAnimation{SkeletonAnimation}" />
public class TeammateAnimation : CharacterAnimation<SkeletonAnimation>
{

	/// <summary>
	/// The listed valid interruptions
	/// </summary>
	private static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>(){
		{CharacterAnimationState.Attacking, new CharacterAnimationState[]{ CharacterAnimationState.Special } },
		{CharacterAnimationState.Hit, new CharacterAnimationState[]{ CharacterAnimationState.Attacking, CharacterAnimationState.Special } },
		{CharacterAnimationState.Defeated, new CharacterAnimationState[]{ CharacterAnimationState.Attacking, CharacterAnimationState.Hit, CharacterAnimationState.Special } }
	};

	/// <summary>
	/// Selects which CombatManager teammate slot this character shows.
	/// </summary>
	[SerializeField]
	[Range(0, 3)]
	private int teammateIndex = 0;

	/// <summary>
	/// The initial scale
	/// </summary>
	protected Vector3 _initialScale;

	/// <summary>
	/// Gets the type.
	/// </summary>
	/// <value>The type.</value>
	public override CharacterAnimationDataType type { get { return CharacterAnimationDataType.Teammate; } }
	/// <summary>
	/// Gets the valid interruptions.
	/// </summary>
	/// <value>The valid interruptions.</value>
	protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions
	{
		get
		{
			return VALID_INTERRUPTIONS;
		}
	}

	/// <summary>
	/// The default state
	/// </summary>
	protected override CharacterAnimationState defaultState { get { return Teammate != null && Teammate.IsKnockedOut() ? CharacterAnimationState.Defeated : CharacterAnimationState.Idle; } }

	/// <summary>
	/// Gets the minimum graphics level for animation.
	/// </summary>
	/// <value>The minimum graphics level for animation.</value>
	protected override int minGraphicsLevelForAnimation { get { return 0; } }

	/// <summary>
	/// Gets the teammate.
	/// </summary>
	/// <value>The teammate.</value>
	public Teammate Teammate
	{
		get
		{
			return CombatManager.instance.GetTeammate(teammateIndex);
		}
	}

	#region Monobehaviour Impl

	/// <summary>
	/// Awakes this instance.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this._initialScale = transform.localScale;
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

		flashColor = Color.red;
		CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
		CombatManager.instance.OnTeammateAttack += OnAttack;
		CombatManager.instance.OnTeammateDamaged += OnTeammateDamaged;
		CombatManager.instance.OnTeammateUsedSpecial += OnSpecial;
		CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;

		BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleDownloaded;

		OnTeammatesChanged(null);

		StartCoroutine(AttachListeners());
	}

	private IEnumerator AttachListeners()
	{
		bool readyToGo = false;

		while (!readyToGo)
		{
			Scene UIScene = SceneManager.GetSceneByName("MainGUI");
			// Prestige events are subscribed only once the MainGUI scene is loaded; it is checked
			// every half second.
			if (UIScene.IsValid() && UIScene.isLoaded)
			{
				break;
			}
			yield return new WaitForSeconds(0.5f);
		}

		GameController.instance.OnPrestigeAnimationBegin += OnPrestigeAnimationBegan;
		GameController.instance.OnPrestigeAnimationEnd += OnPrestigeAnimationEnded;
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
		CombatManager.instance.OnTeammateAttack -= OnAttack;
		CombatManager.instance.OnTeammateDamaged -= OnTeammateDamaged;
		CombatManager.instance.OnTeammateUsedSpecial -= OnSpecial;
		CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOut;

		BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleDownloaded;

		GameController.instance.OnPrestigeAnimationBegin -= OnPrestigeAnimationBegan;
		GameController.instance.OnPrestigeAnimationEnd -= OnPrestigeAnimationEnded;
	}
	#endregion

	#region CombatManager
	/// <summary>
	/// Raises the teammates changed event.
	/// </summary>
	public void OnTeammatesChanged(IList<Teammate> teammates)
	{
		// Runs again for every team change, so a slot that changed gets its new skeleton.
		StartCoroutine(SetSkeleton());
	}

	private IEnumerator SetSkeleton()
	{
		if (Teammate == null)
		{
			// An empty slot clears the skeleton.
			yield return SetSkeleton(null, null, true, false);
		}
		else
		{
			if (BackendManager.instance.IsAssetDownloaded(Teammate.SkeletonName, true))
			{
				yield return SetSkeleton(Teammate.SkeletonName, Teammate.SkeletonSkin, Teammate.Flippable, false);
			}
			else
			{
				// The name must be in the fallback map; the lookup throws for one that is not
				// listed. The skin is the fallback file name with "_SkeletonData" removed.
				string fallbackAsset = BackendManager.instance.fileToFallbacksMap[Path.GetFileNameWithoutExtension(Teammate.SkeletonName)];
				string defaultSkin = Path.GetFileNameWithoutExtension(fallbackAsset).Replace("_SkeletonData", string.Empty);
				yield return SetSkeleton(Teammate.SkeletonName, defaultSkin, true, false);
			}
			// Scale is multiplied from the scale read in Awake, so repeated loads do not compound.
			transform.localScale = new Vector3(_initialScale.x * Teammate.SkeletonScale.x, _initialScale.y * Teammate.SkeletonScale.y, _initialScale.z * Teammate.SkeletonScale.z);
		}
	}
	#endregion

	#region Hit Animation Event impl

	/// <summary>
	/// Called on hit animation event.
	/// </summary>
	protected override void OnHitAnimationEvent()
	{
		base.OnHitAnimationEvent();

		CombatManager.instance.ApplyDamageToOpponent(Teammate);
		AudioManager.instance.PlaySound(wasCrit ? AudioManager.instance.teammateCritSounds :
			AudioManager.instance.teammateAttackSounds, 254, false, false);

		if (wasCrit)
		{
			AudioManager.instance.PlayVoiceOver("critical_hit", "teammate");
		}

		if (state == CharacterAnimationState.Special)
		{
			SceneSingleton<CameraShaker>.instance.BigShake();
		}
		else if (wasCrit)
		{
			SceneSingleton<CameraShaker>.instance.SmallShake();
		}
		wasCrit = false;
	}
	#endregion


	#region Combat Manager Events

	/// <summary>
	/// Combat Manager teammate damaged callback. Transitions teammate's state to hit and
	/// starts flashing.
	/// </summary>
	public void OnTeammateDamaged(IAlliedCombatant teammate, double damage)
	{
		if (teammate == Teammate)
		{
			if (RequestTransition(CharacterAnimationState.Hit, false))
			{
				AudioManager.instance.PlaySound(teammate.IsFemale ? AudioManager.instance.femaleHitSounds :
					AudioManager.instance.maleHitSounds, 254, false, false);
			}
			StartFlashing();
		}
	}

	/// <summary>
	/// Combat Manager teammate attack callback. Called prior to applying damage. queue up the
	/// attack animation.
	/// </summary>
	public void OnAttack(Teammate teammate, double damage, bool wasCrit)
	{
		if (teammate == Teammate)
		{
			this.wasCrit = this.wasCrit || wasCrit;

			RequestTransition(CharacterAnimationState.Attacking, false);
		}
	}

	/// <summary>
	/// Combat Manager teammate special callback. Transitions teammate's state to special.
	/// </summary>
	public void OnSpecial(Teammate teammate, double damage)
	{
		if (teammate == Teammate)
		{
			RequestTransition(CharacterAnimationState.Special, false);
		}
	}

	/// <summary>
	/// Called when the teammate got knocked out
	/// </summary>
	public void OnTeammateKnockedOut(IAlliedCombatant teammate)
	{
		OnTeammateDamaged(teammate, 0);
	}
	#endregion

	private void OnPrestigeAnimationBegan()
	{
		// The object is hidden for the whole prestige; this only works because the events are
		// subscribed by this script, not by an inactive child.
		gameObject.SetActive(false);
	}

	private void OnPrestigeAnimationEnded()
	{
		gameObject.SetActive(true);
	}

	private void OnAssetBundleDownloaded(string bundle)
	{
		if (Teammate == null)
			return;

		string downloadedSkel = Path.GetFileNameWithoutExtension(Teammate.SkeletonName);

		string downloadedBundle;
		// Only the bundle holding this teammate's skeleton triggers a reload, which replaces the
		// fallback art.
		if (BackendManager.instance.fileToBundleMap.TryGetValue(downloadedSkel, out downloadedBundle) && bundle == downloadedBundle)
		{
			StartCoroutine(SetSkeleton());
		}
	}
}
