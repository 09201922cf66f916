/*
 * Tracks when each of ConfigManager.FreePackCount free packs becomes available, as a list of
 * unlock times saved as ISO-style strings in the save bucket. UpdatePackCount grants the free-pack
 * item for every slot whose time has passed. OpenRechargablePack spends one for a loot drop, and
 * FreePackOpened replaces the front slot with a new time at the back. _unlockTimes is built only
 * in LoadFromSaveState, so AttachSaveListeners and a save load must come before the other calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

using IdleEngine.Models;
using IdleEngine.Modules;

public class RechargingCardManager : Singleton<RechargingCardManager>
{
	private const string kCardUnlockTimes = "ut";
	private const string kBucket = "card_man";
	private const string ISO8601 = "yyyy-MM-ddTHH:mm:ssZ";

	public const string FREE_PACK_ITEM_ID = "item-free_pack";
	public const string FREE_PACK_LOOT_ITEM_ID = "loot_drop-free_pack";

	private List<DateTime> _unlockTimes;

	public Action<string> OnRechargablePackOpened;

	void Start()
	{
	}

	public void AttachSaveListeners()
	{
		SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
	}

	public void LoadFromSaveState(ISaveState saveState)
	{
		List<string> unlockTimesStr = saveState.ValueOrDefault(kCardUnlockTimes, (List<string>)null, kBucket);

		_unlockTimes = new List<DateTime>();
		if(unlockTimesStr != null)
		{
			for(int i=0; i<unlockTimesStr.Count; i++)
			{
				try
				{
					DateTime loadedDate = DateTime.ParseExact(unlockTimesStr[i], ISO8601, CultureInfo.InvariantCulture).ToUniversalTime();
					// Unparseable entries are dropped, and the padding below fills the gap.
					_unlockTimes.Add(loadedDate);
				}
				catch(FormatException)
				{
					//bad format; do nothing
					TLDebug.Log("BAD FORMAT on Recharge Card Load");
				}
			}
		}

		//make sure _unlockTimes is in line with the correct number of packs
		while(_unlockTimes.Count < ConfigManager.instance.FreePackCount)
		{
			// MinValue is always in the past, so padded slots count as available at once.
			_unlockTimes.Add(DateTime.MinValue);
		}
	}

	public void SaveToSaveState(ISaveState saveState)
	{
		List<string> unlockTimesStr = new List<string>();
		for(int i=0; i<_unlockTimes.Count; i++)
		{
			DateTime unlockTime = _unlockTimes[i];
			string unlockTimeStr = unlockTime.ToString(ISO8601, CultureInfo.InvariantCulture);
			unlockTimesStr.Add(unlockTimeStr);
		}

		saveState.SetValue(kCardUnlockTimes, unlockTimesStr, kBucket);
	}

	public void ResetUnlockTimes()
	{
		_unlockTimes.RemoveRange(0, _unlockTimes.Count);

		while(_unlockTimes.Count < ConfigManager.instance.FreePackCount)
		{
			_unlockTimes.Add(DateTime.MinValue);
		}
	}

	public bool OpenRechargablePack()
	{
		string itemToSpend = FREE_PACK_ITEM_ID;
		string lootDropItem = FREE_PACK_LOOT_ITEM_ID;
		// The rounded pack size becomes the quantity of the loot-drop item.
		double coinReward = Math.Round(ConfigManager.instance.FreePackSize);

		if(InventoryManager.instance.InventoryOfItem(itemToSpend) >= 1)
		{
			InventoryManager.instance.ChangeInventory(itemToSpend, -1);
			InventoryManager.instance.ChangeInventory(lootDropItem, coinReward);

			FreePackOpened();

			if(OnRechargablePackOpened != null)
			{
				OnRechargablePackOpened(itemToSpend);
			}
			return true;
		}
		return false;
	}

	public void FreePackOpened()
	{
		double rechargeTime = ConfigManager.instance.FreePackRechargeInterval;

		DateTime serverTimeShown = BackendManager.instance.GetTime();

		//pop off front
		_unlockTimes.Pop(0);

		DateTime last = _unlockTimes.GetLast();
		// New slots queue behind the latest one. With a 3600 s interval and the last slot due 1800
		// s from now, the new one is due 5400 s from now. If the last slot is already past, the
		// new one is due 3600 s from now.
		if(last.CompareTo(serverTimeShown) < 0)
		{
			_unlockTimes.Add(serverTimeShown.AddSeconds(rechargeTime));
		}
		else
		{
			_unlockTimes.Add(last.AddSeconds(rechargeTime));
		}
	}

	public List<DateTime> UnlockTimes()
	{
		return new List<DateTime>(_unlockTimes);
	}

	//returns number of available packs
	public double UpdatePackCount()
	{
		double freePacksShownTime = 0;
		DateTime serverTimeShown = BackendManager.instance.GetTime();
		for(int i=0; i<ConfigManager.instance.FreePackCount; i++)
		{

			bool cardHasBeenOpened = serverTimeShown.CompareTo(_unlockTimes[i]) > 0;

			if(cardHasBeenOpened)
			{
				freePacksShownTime++;
			}
		}

		double freePacksOwned = InventoryManager.instance.InventoryOfItem(FREE_PACK_ITEM_ID);

		// Only tops up; extra items already in inventory are never removed. With 3 slots, 2 passed
		// and 1 owned, one item is added and 2 is returned.
		if(freePacksOwned < freePacksShownTime)
		{
			InventoryManager.instance.ChangeInventory(FREE_PACK_ITEM_ID, freePacksShownTime - freePacksOwned);
		}

		return freePacksShownTime;
	}
}
