/*
 * Grid variant that lists only major rewards, making one cell per entry in order, with no day
 * window and no spacer cells.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyRewardMajorGrid : DailyRewardGrid
{
	protected override void Start()
	{
		dailyRewardList = DailyRewardManager.instance.MajorRewards();
		PopulateCells();
	}

	protected override void PopulateCells()
	{
		for (int i = 0; i < dailyRewardList.Count; i++)
		{
			List<DailyReward> rewards = dailyRewardList[i];
			DailyRewardCell cell = CellForRewards(rewards);
			cell.transform.SetParent(this.transform, false);
		}
	}
}
