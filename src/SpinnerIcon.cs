/*
 * Shows the running spinner boost, or spins the wheel image while no boost runs. SpinnerManager
 * supplies the boost at start and through OnSpinnerBoostUpdated, and both go through
 * SetRunningBoost. That method stops the spin for a boost, starts it for none, and sets the status
 * sprite, colour and bonus label. Once a second, Update clears an expired boost, which restarts
 * the spin.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Models;
using System.Collections;
using System.Collections.Generic;

public class SpinnerIcon : MonoBehaviour
{
	[SerializeField]
	private Text timerText;
	[SerializeField]
	private Text bonusText;
	[SerializeField]
	private Button button;
	[SerializeField]
	private Image spinnerImage;
	[SerializeField]
	private Image statusImage;
	[SerializeField]
	private List<Sprite> statusSprites;
	[SerializeField]
	private Sprite noneSprite;
	[SerializeField]
	private List<Color> statusColors;
	
	private Boost runningBoost;
	
	private Coroutine spinningRoutine = null;
	private bool keepSpinning = false;
	
	private bool isSpinning = false;

	private float rateLimiter;
	
	// Use this for initialization
	void Start () {
		SetRunningBoost(SpinnerManager.instance.GetRunningBoost(), true);
		SpinnerManager.instance.OnSpinnerBoostUpdated += (Boost obj) => {
			SetRunningBoost(obj, true);
		};
	}
	
	// Update is called once per frame
	void Update () {
		if(Singleton<GuideManager>.instance.HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide == null)
		{
			// Time is accumulated so the expiry check below runs about once a second rather than
			// every frame.
			rateLimiter += Time.deltaTime;
			if(rateLimiter > 1.0f)
			{
				if(runningBoost != null && runningBoost.TimeRemaining() <= 0)
				{
					SetRunningBoost(null);
				}
				rateLimiter = 0;
			}
		}
		else
		{
			// The icon hides itself while the guide is unfinished or a guide is active.
			gameObject.SetActive(false);
		}
	}
	
	void OnDestroy()
	{
	}

	void OnEnable()
	{
		// OnDisable stops the coroutine but leaves isSpinning set, so the flag is cleared here
		// first; otherwise SetSpinning would refuse to restart.
		if (isSpinning && spinningRoutine == null)
		{
			isSpinning = false;
			SetSpinning();
		}
	}

	void OnDisable()
	{
		if (spinningRoutine != null)
		{
			StopCoroutine(spinningRoutine);
			spinningRoutine = null;
		}
	}

	public void SetSpinning()
	{
		if(!isSpinning)
		{
			spinningRoutine = StartCoroutine(SpinningRoutine());
		}
	}

	public bool IsSpinning()
	{
		return isSpinning;
	}
	
	private IEnumerator SpinningRoutine()
	{
		keepSpinning = true;
		isSpinning = true;
		// Each pass turns the image three full turns and then waits five seconds. StopSpinning
		// only ends the loop after the current pass and wait, and isSpinning stays true until
		// then.
		while(keepSpinning)
		{
			float initialVelocity = 500f;
			float velocity = initialVelocity;
			float rotation = 0.0f;
			float elapsed = 0f;
			const float totalSpin = 360.0f*3;
			const float slowThreshold = 360.0f*2;
			Vector3 eulerRotation = spinnerImage.transform.localRotation.eulerAngles;
			while (rotation < totalSpin)
			{
				if(rotation > slowThreshold)
				{
					// Past two turns the speed eases from 500 down to 150 degrees per second on a
					// sine curve; at 900 degrees normalized is 0.5, its sine about 0.71, giving
					// about 252 degrees per second.
					float normalized = (rotation - slowThreshold) / (totalSpin - slowThreshold);
					normalized = Mathf.Sin(normalized * Mathf.PI * 0.5f);
					velocity = Mathf.Lerp(1.0f, 0.3f, normalized) * initialVelocity;
				}
				float delta = velocity * Time.deltaTime;
				rotation = rotation + delta;
				eulerRotation.Set(0f, 0f, rotation);
				spinnerImage.transform.localRotation = Quaternion.Euler(eulerRotation);
				elapsed += Time.deltaTime;
				yield return null;
			}
			yield return new WaitForSeconds(5.0f);
		}
		isSpinning = false;
		spinningRoutine = null;
	}
	
	public void StopSpinning()
	{
		keepSpinning = false;
	}
	
	public void SetRunningBoost(Boost boost, bool force = false)
	{
		if(!force && boost == runningBoost)
		{
			return;
		}
		if(boost != null && isSpinning)
		{
			StopSpinning();
		}
		else if(boost == null && !isSpinning)
		{
			SetSpinning();
		}
		runningBoost = boost;
		if(runningBoost == null)
		{
			statusImage.sprite = noneSprite;
			bonusText.gameObject.SetActive(false);
		}
		else
		{
			int boostPercentPlus = (int)(boost.Amount+1);
			bonusText.gameObject.SetActive(true);
			bonusText.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", boostPercentPlus.ToString(InventoryManager.instance.GetCultureInfo()));
			int spinnerUpgrades = SpinnerManager.instance.OwnedSpinnerUpgrades();
			// The sprite and colour lists are indexed by the shown amount minus 2 minus owned
			// upgrades: Amount 2 shows 3, and with one upgrade that gives index 0.
			int statusIndex = boostPercentPlus - 2 - spinnerUpgrades;
			statusImage.sprite = statusSprites[statusIndex];
			bonusText.color = statusColors[statusIndex];
		}
	}
}
