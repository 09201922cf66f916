/*
 * Shows today's daily reward in the collect panel and forwards the collect button to the parent
 * daily reward dialog. Start finds that dialog, wires the button and fills the panel from today's
 * rewards.
 */
using IdleEngine.Modules;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CollectDailyRewardCell : MonoBehaviour
{
	[SerializeField]
	private Text todaysRewardLabel = null;
	[SerializeField]
	private Image todaysRewardIcon = null;
	[SerializeField]
	private Button collectRewardButton = null;

	DailyRewardDialog _rewardDialog;
	List<DailyReward> _rewards;

	void Start () {
		_rewardDialog = GetComponentInParent<DailyRewardDialog>();
		collectRewardButton.onClick.AddListener(CollectReward);
		SetReward(DailyRewardManager.instance.RewardsForToday());
	}

	public void SetReward(List<DailyReward> rewards) {
		_rewards = rewards;
		// An empty list leaves the icon unchanged and writes an error text instead.
		if (_rewards.Count == 0) {
			todaysRewardLabel.text = "ERROR: NO REWARDS";
			return;
		}
		string rewardText;
		// When one day has several rewards, they are shown as a mystery box instead of being
		// listed.
		if (_rewards.Count > 1) {
			// mystery box
			rewardText = "MYSTERY";
			todaysRewardIcon.sprite = SpriteManager.instance.mysteryBoxLargeSprite;
		} else {
			DailyReward reward = _rewards [0];
			rewardText = reward.DisplayText ();
			// The icon is chosen by the gold and coin constants first, then by the card and shard
			// categories; anything else keeps the current icon and is logged.
			if (reward.boost.Constant == "gold") {
				todaysRewardIcon.sprite = SpriteManager.instance.goldLargeSprite;
			} else if (reward.boost.Constant == "coin") {
				todaysRewardIcon.sprite = SpriteManager.instance.cashLargeSprite;
			} else if (reward.boost.Category == DailyRewardCell.CARD_CATEGORY) {
				todaysRewardIcon.sprite = SpriteManager.instance.cardLargeSprite;
			} else if (reward.boost.Category == DailyRewardCell.SHARD_CATEGORY) {
				todaysRewardIcon.sprite = SpriteManager.instance.shardLargeSprite;
			} else {
				TLDebug.Log ("NO Reward Icon for: " + reward.boost.Constant);
			}
		}

		todaysRewardLabel.text = rewardText;
	}

	public void CollectReward() {
		_rewardDialog.CollectButtonPressed ();
	}
}
