/*
 * Displays one day's daily reward: its icon, day number and amount, and whether the day is today,
 * past or future. Only the first reward in the list is shown, and state activators in the children
 * receive the day so they can react to it.
 */
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardCell : MonoBehaviour
{
	[SerializeField]
	private Text debugText = null;
	[SerializeField]
	private Text dayLabel = null;
	[SerializeField]
	private Text amountLabel = null;
	[SerializeField]
	private Image rewardIcon = null;
	[SerializeField]
	private Image highlightedDayImage = null;

	public const string CARD_CATEGORY = "card";
	public const string SHARD_CATEGORY = "shard";

	void Start ()
	{
		
	}

	public virtual void SetReward (List<DailyReward> dailyRewards)
	{
		if (dailyRewards.Count == 0) {
			return;
		}

		DailyReward reward = dailyRewards [0];
		// Gold and coin use fixed sprites; card and shard rewards look up an item sprite through
		// the loot table.
		if (reward.boost.Constant == "gold") {
			rewardIcon.sprite = SpriteManager.instance.goldLargeSprite;
		} else if (reward.boost.Constant == "coin") {
			rewardIcon.sprite = SpriteManager.instance.cashLargeSprite;
		} else if (reward.boost.Category == CARD_CATEGORY || reward.boost.Category == SHARD_CATEGORY) {
			// This assumes the constant begins with the loot_drop- prefix, which is cut off to get
			// the loot table name; if no sprite is found, the card icon is used.
			string spriteName = reward.boost.Constant.Substring("loot_drop-".Length);
			string spriteKey = "item-" + LootTableManager.instance.GetSpriteName(spriteName);
			Sprite sprite = SpriteManager.instance.GetSprite (spriteKey);
			rewardIcon.sprite = sprite != null ? sprite : SpriteManager.instance.cardLargeSprite;

		} else {
			Debug.Log( "Missing daily reward icon: " + reward.boost.Constant);
		}

		// Day numbers are 1-based: with 3 days checked in, today is day 4.
		int todayIndex = DailyRewardManager.instance.DaysCheckedIn () + 1;

		if (this.dayLabel != null) {
			LocalizationParamsManager dayParams = this.dayLabel.GetComponent<LocalizationParamsManager> ();
			if (dayParams != null) {
				dayParams.SetParameterValue ("DAY", reward.day.ToString (), true);
			} else {
				this.dayLabel.text = reward.day.ToString ();
			}
		}
		if (highlightedDayImage != null) {
			highlightedDayImage.gameObject.SetActive (reward.day == todayIndex);
		}
		if (amountLabel != null) {
			amountLabel.text = "x" + StringFormatter.FormatValueString (reward.boost.EffectiveAmount ());
		}

		// Days after today are tinted grey; today and earlier days keep their full color.
		if (reward.day > todayIndex) {
			rewardIcon.color = new Color (0.5019608f, 0.5019608f, 0.5019608f);
		} else {
			rewardIcon.color = Color.white;
		}
		DailyRewardStateActivator [] stateActivators = gameObject.GetComponentsInChildren<DailyRewardStateActivator> ();
		for (int i = 0; i < stateActivators.Length; i++) {
			stateActivators [i].SetDay (reward.day);
		}
	}
}
