/*
 * Builds a layout grid of daily reward cells, one for each day from dayStart to dayEnd, using the
 * major or the regular cell prefab. Start loads the reward list and populates the grid; subclasses
 * override the range, the list or the cell choice.
 */
using IdleEngine.Modules;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardGrid : MonoBehaviour
{
	[SerializeField]
	public DailyRewardCell dailyRewardCell = null;
	[SerializeField]
	private DailyRewardCell majorRewardCell = null;
	/// <summary>
	/// A value of -1 means unset; PopulateCells then uses 1 and the total day count.
	/// </summary>
	[HideInInspector]
	public int dayStart = -1;
	[HideInInspector]
	public int dayEnd = -1;
	protected GridLayoutGroup _gridLayout;
	protected DailyRewardInformation dailyRewardList;

	/// <summary>
	/// Clears any children already under the grid before cells are added.
	/// </summary>
	void Awake() {
		transform.DestroyAllChildren();
	}
	
	protected virtual void Start ()
	{
		dailyRewardList = DailyRewardManager.instance.Rewards();
		PopulateCells();
	}

	protected virtual void PopulateCells() {
		if (dayStart == -1) {
			dayStart = 1;
		}
		if (dayEnd == -1) {
			dayEnd = dailyRewardList.Days();
		}

		for (int day = dayStart; day <= dayEnd; day++) {
			AddCell(day);
		}
	}

	protected virtual void AddCell(int day) {
		//This is a hack to fix an iOS crash
		if (day < 1 || day > dailyRewardList.Count) {
			// Days outside the list get an empty placeholder sized like the regular cell, so the
			// grid keeps that slot.
			GameObject emptyCell = new GameObject ();
			RectTransform emptyRect = emptyCell.AddComponent<RectTransform> ();
			emptyRect.CloneRectTransform (this.dailyRewardCell.transform as RectTransform);
			emptyCell.transform.SetParent (this.transform, false);
		} else {
			// Days are 1-based, so day 1 reads index 0.
			DailyRewardCell cell = CellForRewards (dailyRewardList [day - 1]);
			cell.transform.SetParent (this.transform, false);
		}
	}
	
	protected virtual DailyRewardCell CellForRewards(List<DailyReward> rewards) {
		DailyReward reward = rewards [0];
		DailyRewardCell rewardCell;
		if(majorRewardCell != null && reward.majorReward) {
			rewardCell = Instantiate<DailyRewardCell>(this.majorRewardCell);
		}
		else 
		{
			rewardCell = Instantiate<DailyRewardCell>(this.dailyRewardCell);
		}
		rewardCell.SetReward (rewards);
		return rewardCell;
	}
}
