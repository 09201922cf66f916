/*
 * Drives the free-card section. It gathers the child card panels in cardIndex order along with the
 * timer. On start, on re-enable, or when a free pack is opened, it pulls unlock times from the
 * recharging card manager and hands the whole list to the timer. Panel i gets the time at index i.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using I2.Loc;

public class FreeCardsCategoryWidget : MonoBehaviour
{
	private const string FREE_PACK_ITEM_ID = "item-free_pack";
	private FreeCardsTimer cardsTimer;
	
	private List<FreeCardPanel> cardPanels;
    
	private List<System.DateTime> _lastRedemptions;

	private bool _started;

	private void Awake()
	{
		cardsTimer = GetComponentInChildren<FreeCardsTimer>();
		cardPanels = new List<FreeCardPanel>(GetComponentsInChildren<FreeCardPanel>());

        // After sorting, cardPanels[0] has the lowest cardIndex; it is the panel registered with
        // the guide and the one given the first unlock time.
        cardPanels.Sort(delegate(FreeCardPanel x, FreeCardPanel y) { return x.cardIndex.CompareTo(y.cardIndex); });

		Singleton<GuideManager>.instance.SetComponentForKey("FreeCardSection", this);
		Singleton<GuideManager>.instance.SetComponentForKey("FreeCardPanel", cardPanels[0]);

		Singleton<RechargingCardManager>.instance.OnRechargablePackOpened += (itemID) =>
		{
			if (itemID == FREE_PACK_ITEM_ID)
			{
				UpdateRedemptionTimes();
			}
		};
	}

	void Start()
	{
		UpdateRedemptionTimes();
		_started = true;
	}
	private void OnEnable()
	{
		if (_started)
		{
			UpdateRedemptionTimes();
		}
	}


	public void UpdateRedemptionTimes()
	{
        // Skipped while the widget is inactive; OnEnable calls this again once the widget is
        // shown.
        if (!isActiveAndEnabled)
        {
            return;
        }

		var freePackTimeSeconds = Singleton<ConfigManager>.instance.FreePackRechargeInterval;

	    var unlockTimes = Singleton<RechargingCardManager>.instance.UnlockTimes();

        cardsTimer.SetNextTimes(unlockTimes);
		Singleton<RechargingCardManager>.instance.UpdatePackCount();
		for (int i = 0; i < cardPanels.Count; i++)
		{
			var cardPanel = cardPanels[i];
			// unlockTimes needs at least one entry per panel, or this indexing throws.
			cardPanel.SetNextUnlock(unlockTimes[i]);
		}
	}
}
