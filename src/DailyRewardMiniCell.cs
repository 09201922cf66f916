/*
 * Draws a compact daily reward cell from the first reward in the list. Major card or shard rewards
 * show their loot item sprite, with a checkmark and dimming once the day is reached; other rewards
 * show the active or inactive sprite. The cell then writes the next check-in day into the
 * localized text.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class DailyRewardMiniCell : DailyRewardCell {

	Image	_image;
	Text	_text;

	[SerializeField]
	private Image checkmark;

	private bool majorReward;

	public Sprite	activeSprite;
	public Sprite	inactiveSprite;

	void Awake() {
		_image = this.gameObject.GetComponentInChildren<Image>();
		_text = this.gameObject.GetComponentInChildren<Text>();
	}

	void Start () {
		
	}

	public override void SetReward( List<DailyReward> dailyRewards )
	{
		if (dailyRewards.Count == 0) {
			return;
		}
			
		DailyReward reward = dailyRewards[0];
		_image.color = Color.white;
		majorReward = reward.majorReward;

		// Days are 1-based: with 3 days checked in, currentDay is 4, so rewards for days 1 to 4
		// count as reached.
		int currentDay = DailyRewardManager.instance.DaysCheckedIn() + 1;

		if (majorReward && (reward.boost.Category == CARD_CATEGORY || reward.boost.Category == SHARD_CATEGORY)) {
			// Drops the fixed prefix length from the boost constant to get the key for the loot
			// table sprite lookup.
			string wackname = reward.boost.Constant.Substring("loot_drop-".Length);
			string spriteName = "item-" + LootTableManager.instance.GetSpriteName(wackname);
			Sprite rewardSprite = SpriteManager.instance.GetSprite(spriteName);
			_image.sprite = rewardSprite;

			if(checkmark != null) {
				checkmark.gameObject.SetActive(reward.day <= currentDay);
			}

			if (reward.day <= currentDay) {
				// Reached major rewards are dimmed to half brightness; the colour is reset to
				// white above so that a reused cell does not stay grey.
				_image.color = new Color(0.5f, 0.5f, 0.5f);
			}
		} else {
			if (reward.day > currentDay) {
				_image.sprite = inactiveSprite;
			} else {
				_image.sprite = activeSprite;
			}
		}

		if (_text != null) {

			_text.GetComponent<I2.Loc.LocalizationParamsManager> ().SetParameterValue ("DAY", currentDay.ToString(), true);
		}
	}
}
