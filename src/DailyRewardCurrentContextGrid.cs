/*
 * Grid variant that shows only a window of days around today, and builds today's cell from a
 * separate prefab when one is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyRewardCurrentContextGrid : DailyRewardGrid
{
	[SerializeField]
	protected int before = 0;
	[SerializeField]
	protected int after = 0;
	[SerializeField]
	protected DailyRewardCell currentDayCell = null;

	protected override void PopulateCells() {
		int today = DailyRewardManager.instance.DaysCheckedIn() + 1;
		// For example, four days checked in makes today day 5; with before 2 and after 2, days 3
		// to 7 are shown.
		dayStart = today - before;
		dayEnd = today + after;

		base.PopulateCells();
	}

	protected override DailyRewardCell CellForRewards(List<DailyReward> rewards) {
		int today = DailyRewardManager.instance.DaysCheckedIn() + 1;

		DailyRewardCell rewardCell;
		DailyReward reward = rewards[0];
		if (reward.day == today && currentDayCell != null)
		{
			rewardCell = Instantiate(currentDayCell.gameObject).GetComponent<DailyRewardCell>();
			rewardCell.SetReward(rewards);
		} else {
			rewardCell = base.CellForRewards(rewards);
		}
		return rewardCell;
	}
}
