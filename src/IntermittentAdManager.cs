/*
 * Spawns one ad object at a time during Jobber battles, offering a reward picked by weight from
 * the intermittent_ads CSV. Update holds it back while a guide is unfinished or active, and on
 * other opponent types. It also waits while an instance is live and until the cooldown since the
 * last deactivation has passed. The instance is created once and reused. Callers restart the
 * cooldown through SetDeactivateTime and open the reward dialog with ShowIntermittentAdDialog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using IdleEngine.Models;
using IdleEngine.Modules;
using System.Globalization;

public class IntermittentAdManager : SceneSingleton<IntermittentAdManager>
{
	[SerializeField] private AsyncDialog _adDialog;
	[SerializeField] private GameObject _intermittentAdPrefab;

	private IntermittentAd _intermittentAd;
	private float _lastAdDeactivateTime;

	private List<IntermittentAdReward> _rewards = new List<IntermittentAdReward>();

	private bool isEnabled = true;
	
	protected override void Awake() 
	{
		base.Awake();
		
		// Starting the clock at load makes the first ad wait a full cooldown.
		_lastAdDeactivateTime = Time.time;

		CSVLoader.ReadCSVFromFile("intermittent_ads", lineDict => {
			if(bool.Parse(lineDict["enabled"]))
			{
				float weight = float.Parse(lineDict["weight"], CultureInfo.InvariantCulture);

				if(_rewards.Count != 0)
				{
					// Weights are stored as running totals: rows weighted 2, 3 and 5 get 2, 5 and
					// 10.
					weight += _rewards.Last().accumulatedWeight;
				}

				_rewards.Add(new IntermittentAdReward(bool.Parse(lineDict["require_ad"]), Boost.FromCSVDict(lineDict), weight));
			}
		});
	}
	
	private void Update()
	{
		if(GuideManager.instance.HasGuideFinished() == false || GuideManager.instance.ActiveGuide != null)
		{
			if(_intermittentAd != null)
			{
				// Hidden without touching the cooldown clock, so it can come back as soon as the
				// guide is over.
				_intermittentAd.gameObject.SetActive(false);
			}
			return;
		}

		//intermittent ads become enabled only in normal opponent battles
		if(OpponentManager.instance.CurrentOpponent.OppType != Opponent.OpponentType.Jobber)
		{
			if(_intermittentAd != null && _intermittentAd.gameObject.activeInHierarchy)
			{
				_intermittentAd.AnimateHide();
			}
			
			return;
		}

		//only one can active at a time
		if(_intermittentAd != null && _intermittentAd.gameObject.activeInHierarchy)
		{
			return;
		}

		if(isEnabled && Time.time > _lastAdDeactivateTime + GetCooldown())
		{
			//pick reward
			IntermittentAdReward rewardToUse = _rewards[0];
			// With totals 2, 5 and 10, a draw of 4.2 passes 2 and stops at 5, picking the second
			// reward.
			float randNum = UnityEngine.Random.Range(0, _rewards.Last().accumulatedWeight);
			for(int i=0; i<_rewards.Count; i++)
			{
				if(randNum <= _rewards[i].accumulatedWeight)
				{
					rewardToUse = _rewards[i];
					break;
				}
			}

			//make sure we will be able to show an ad if we need to
			if(rewardToUse.requiresAd && !AdManager.instance.canShowVideoAd())
			{
				// No spawn this frame. The next frame draws again, so a reward that needs no ad
				// may come up.
				return;
			}

			//instantiate and reset the briefcase
			if(_intermittentAd == null)
			{
				_intermittentAd = (Instantiate(_intermittentAdPrefab.gameObject) as GameObject).GetComponent<IntermittentAd>();
				_intermittentAd.transform.SetParent(transform);
			}

			_intermittentAd.gameObject.SetActive(true);
			_intermittentAd.SetReward(rewardToUse);
		}
	}

	private double GetCooldown()
	{
		// The config cooldown is scaled by one plus the boost value: 60 with a boost of 0.5 gives
		// 90 seconds.
		return ConfigManager.instance.IntermittentAdCooldown * (1 + BoostManager.instance.GetConstantValue("lower_briefcase_time"));
	}
	
	public void SetDeactivateTime()
	{
		_lastAdDeactivateTime = Time.time;
	}

	public void ShowIntermittentAdDialog(IntermittentAdReward reward)
	{
		_adDialog.OnLoadComplete += (go) => {
			go.GetComponent<IntermittentAdDialog>().Setup(reward);
		};

		_adDialog.LoadAndShow();
	}
	
	public void SetEnabled(bool enabled) {
		isEnabled = enabled;
		if(!enabled && _intermittentAd != null) {
			_intermittentAd.gameObject.SetActive(false);
		}
	}
}
