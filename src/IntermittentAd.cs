/*
 * Runs a timed pickup: enabling it shows the closed sprite, plays spawn and loop sounds, and
 * starts a timer that hides it after ConfigManager's IntermittentAdDuration. A click uses the
 * reward given through SetReward. A coin boost that needs no ad pays out at once with a currency
 * animation and a floating label; any other reward goes to IntermittentAdManager's dialog. Either
 * way the object plays its exit animation through the "end" animator bool and deactivates itself.
 * Disabling reports the deactivate time to the manager and stops the loop sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;
using Vector2 = UnityEngine.Vector2;

[RequireComponent(typeof(Animator))]
public class IntermittentAd : MonoBehaviour
{
	private const float OPEN_TIME	= 0.25f;
	private const string END_TRIGGER = "end";

	[SerializeField] private Sprite _closedSprite;
	[SerializeField] private Sprite _openSprite;

	private AudioSource adSound;

	private SpriteRenderer _renderer;
	private Animator _animator;
	
	/// <summary>
	/// The trigger hash is cached in statics, so it is computed once for all instances.
	/// </summary>
	private static int _endPropertyId;
	private static bool _endPropertyIdSet;
	/// <summary>
	/// The reward is nullable, so a click with no reward, or a second click, does nothing.
	/// </summary>
	private IntermittentAdReward? _reward;

	private void Awake()
	{
		_renderer = GetComponentInChildren<SpriteRenderer>();
		_animator = GetComponent<Animator>();
		
		if (!_endPropertyIdSet)
		{
			_endPropertyId = Animator.StringToHash(END_TRIGGER);
			_endPropertyIdSet = true;
		}
	}

    void Start()
    {
        LootTableManager.instance.OnLootRolled += OnLootDrop;
    }

    private void OnDestroy()
    {
        LootTableManager.instance.OnLootRolled -= OnLootDrop;
    }

    private void OnLootDrop(Loot[] loot, string tableID)
    {
        // A loot roll stops the looping sound, but only while this object is active and enabled.
        if(isActiveAndEnabled)
        {
            if(adSound != null)
            {
                adSound.Stop();
                adSound = null;
            }
        }
    }

    private void OnEnable()
    {
        _renderer.sprite = _closedSprite;

        AudioManager.instance.PlaySound( AudioManager.instance.briefcaseSpawn, 
                                         AudioManager.NormalPriority,
                                         false,
                                         false, 1.0f);

        // The loop sound is kept so that OnLootDrop or OnDisable can stop it.
        adSound = AudioManager.instance.PlaySound( AudioManager.instance.briefcaseLoop, 
                                                   AudioManager.NormalPriority,
                                                   true,
                                                   false, 1.0f);

        // Unity stops this coroutine if the object is deactivated first.
        StartCoroutine(WaitThenHide());
    }

    private void OnDisable()
    {
        SceneSingleton<IntermittentAdManager>.instance.SetDeactivateTime();

        if (adSound != null)
        {
            adSound.Stop();
            adSound = null;
        }
    }

	private IEnumerator WaitThenHide()
	{
		// The end flag is cleared on each appearance so that Hide can run again.
		_animator.SetBool(_endPropertyId, false);
		yield return new WaitForSeconds((float)ConfigManager.instance.IntermittentAdDuration);
        yield return Hide();
    }

	private IEnumerator Hide()
	{
		// If the end flag is already set, Hide does nothing, so the timer, AnimateHide and a click
		// never start the exit twice.
		if (_animator.GetBool(_endPropertyId)) yield break;
		
		_animator.SetBool(_endPropertyId, true);
		// Waiting one frame lets the animator register the flag before the next state's length is
		// read.
		yield return null;
		yield return new WaitForSeconds(_animator.GetNextAnimatorStateInfo(0).length);
		gameObject.SetActive(false);
	}

	public void AnimateHide()
	{
		StartCoroutine(Hide());
	}

	public void OnClick()
	{
		if (_reward.HasValue)
		{
			StartCoroutine(OnClickCoroutine(_reward.Value));
			// The reward is cleared right after the coroutine starts, so later clicks are ignored.
			_reward = null;
		}
	}
	public IEnumerator OnClickCoroutine(IntermittentAdReward reward)
	{
		if (!reward.requiresAd)
		{
			AudioManager.instance.PlaySound(AudioManager.instance.briefcaseOpen, AudioManager.NormalPriority, 
                                                    false,
                                                    false, 1.0f);
		}
		
		AchievementManager.instance.UpdateRecord("drones_collected", 1);

		// Only a coin boost that needs no ad pays out here; anything else goes to the dialog
		// branch.
		if (!reward.requiresAd && reward.boost.Constant == "coin")
		{
			_renderer.sprite = _openSprite;

			Boost boostedReward = reward.GetCurrentBoost();
			Singleton<BoostManager>.instance.RunBoost(boostedReward);

			// The currency is not redeemed here but through the config's callback, with animated
			// set to false.
			FloatingCurrencyConfig config = new FloatingCurrencyConfig
			{
				startPosition = _renderer.transform.position + new Vector3(0, 1f, 0),
				type = FloatingCurrency.FloatingCurrencyType.Cash,
				callback = () => { InventoryManager.instance.RedeemPendingCurrency( boostedReward.Constant, boostedReward.EffectiveAmount(), animated: false ); },
				burstRadius = 1f,
			    desiredZ = -0.5f
			};

			GameController.instance.PresentCurrencyAnimation(config);
			
			yield return new WaitForSeconds(0.125f);

			const float DIALOG_SPAWN_WIDTH = 1f; 
			// The label rises from 1.7 units below the sprite to 0.5 above it, shifted left by
			// half of DIALOG_SPAWN_WIDTH (0.5).
			Vector2 start = _renderer.transform.position + new Vector3(-DIALOG_SPAWN_WIDTH / 2, -1.7f, 0);
			Vector2 end = _renderer.transform.position + new Vector3(-DIALOG_SPAWN_WIDTH/2, 0.5f, 0);

			ClickIcon _clickIcon = ClickIcon.CreateAtPosition(start, 
                                                              end,
                                                              text: InventoryManager.instance.FormatValueStringShort(boostedReward.EffectiveAmount()),
                                                              icon: SpriteManager.instance.cashSprite, 
                                                              parentTrans: GameController.instance.dialogCanvas.transform, 
                                                              worldpos: true);

            // The label is held until the exit has started and OPEN_TIME has passed.
            _clickIcon.pause = true;
			
			yield return new WaitForSeconds(0.125f);
			// Hide is started on its own rather than awaited, so the label can be released after
			// OPEN_TIME.
			StartCoroutine(Hide());
			yield return new WaitForSeconds(OPEN_TIME);

            _clickIcon.pause = false;
        }
        else
        {
            // The dialog is shown first, and then this waits for the exit animation.
            SceneSingleton<IntermittentAdManager>.instance.ShowIntermittentAdDialog(reward);
            yield return Hide();
        }
		
	}

	public void SetReward(IntermittentAdReward reward)
	{
		_reward = reward;
	}
}
