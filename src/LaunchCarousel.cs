/*
 * Fills a scrolling list with panels for the admin message, messages of the day, an active event
 * not yet joined, and timed packages that are new since the last view. Once per second, and on
 * each enable, it compares the expected list with the panels shown and rebuilds them all if they
 * differ. The last view times are kept in PlayerPrefs. They are read on every check but written
 * only when the carousel is disabled. The admin message is also cleared then.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class LaunchCarousel : MonoBehaviour
{
	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private EventPanel eventPanelPrefab;

	[SerializeField]
	private PromoPackagePanel eventPackagePrefab;

	[SerializeField]
	private AnnouncementPanel announcementPanelPrefab;

	private int lastTime;

	private int newTime;

	private bool started = false;

	void Start()
	{
		started = true;

		UpdateComposition();
	}

	void Update()
	{
		newTime = (int)Time.unscaledTime;

		if(newTime != lastTime)
		{
			UpdateComposition();
			lastTime = newTime;
		}
	}

	void OnEnable()
	{
		if(started)
		{
			UpdateComposition();
		}

		if (scrollRect != null)
			scrollRect.verticalNormalizedPosition = 1.0f;

		if (!IAPManager.instance.IsInitialized())
		{
			IAPManager.instance.InitializePurchasing();
		}
	}

	void OnDisable()
	{
		// Update timestamp
		GetExpectedComposition(true);
	}

	void UpdateComposition()
	{
		var composition = GetExpectedComposition();
		var needsRebuild = false;

		// Composition
		var activeNum = scrollRect.content.transform.childCount;
		// A change in count forces a rebuild. Otherwise each event and package panel is matched by
		// index against the expected item.
		if(activeNum != composition.Count)
		{
			needsRebuild = true;
		}

		if(!needsRebuild)
		{
			for(var i = 0; !needsRebuild && i < activeNum; i++)
			{
				var iitem = composition[i];
				var child = scrollRect.content.transform.GetChild(i);
				var ievent = child.GetComponent<EventPanel>();
				var ipromo = child.GetComponent<PromoPackagePanel>();

				// Announcement panels have neither component, so only the count is checked for
				// them.
				if(ievent != null)
				{
					if(!(iitem is LiveEvent) || ievent.liveEvent != (iitem as LiveEvent))
					{
						needsRebuild = true;
					}
				}
				else if(ipromo != null)
				{
					if(!(iitem is Package) || ipromo.pack != (iitem as Package))
					{
						needsRebuild = true;
					}
				}
			}
		}

		if(needsRebuild)
		{
			BuildComposition(composition);
		}
	}

	void BuildComposition(List<object> expectedComposition)
	{
		scrollRect.content.DestroyAllChildren();

		for(int i = 0; i < expectedComposition.Count; i++)
		{
			if(expectedComposition[i] is string)
			{
				var announcementPanel = Instantiate(announcementPanelPrefab);
				announcementPanel.transform.SetParent(scrollRect.content, false);
				announcementPanel.announcement.text = expectedComposition[i] as string;
			}
			else if(expectedComposition[i] is LiveEvent)
			{
				var eventPanel = Instantiate(eventPanelPrefab);
				eventPanel.transform.SetParent(scrollRect.content, false);
				eventPanel.SetLiveEvent(expectedComposition[i] as LiveEvent);
			}
			else
			{
				var packagePanel = Instantiate(eventPackagePrefab);
				packagePanel.transform.SetParent(scrollRect.content, false);
				packagePanel.SetPack(expectedComposition[i] as Package);
			}
		}
	}

	public bool HasContentToShow()
    {
		return GetExpectedComposition().Count > 0;
	}

	/// <summary>
	/// A missing or unparsable timestamp becomes DateTime.MinValue, so everything counts as unseen.
	/// The stored strings end in "Z", so TryParse yields local time, and ToUniversalTime converts
	/// it back to UTC for comparison.
	/// </summary>
	List<object> GetExpectedComposition(bool saveTimestamps=false)
	{
		DateTime lastViewDateTime;
		var lastViewStr = PlayerPrefs.GetString("lastViewedCarousel");
		if (string.IsNullOrEmpty(lastViewStr) || !DateTime.TryParse (lastViewStr, out lastViewDateTime)) {
			lastViewDateTime = DateTime.MinValue;
		} else {
			lastViewDateTime = lastViewDateTime.ToUniversalTime ();
		}

		DateTime lastViewEventDateTime;
		var lastViewEventStr = PlayerPrefs.GetString("lastViewedCarouselEvents");
		if (string.IsNullOrEmpty(lastViewEventStr) || !DateTime.TryParse (lastViewEventStr, out lastViewEventDateTime)) {
			lastViewEventDateTime = DateTime.MinValue;
		} else {
			lastViewEventDateTime = lastViewEventDateTime.ToUniversalTime ();
		}

		var result = new List<object>();

		var packages = InventoryManager.instance.GetTimedPackages(lastViewDateTime);
		for(int i = 0; i < packages.Count; i++)
		{
			result.Add(packages[i]);
		}

		var ev = LiveEventsManager.instance.FindActiveEvent();
		// An event shows only if it started after the last time an event was shown, and the event
		// timestamp is saved only when an event is in the list.
		if(ev != null && !ev.HasJoined() && lastViewEventDateTime < ev.start)
		{
			result.Add(ev);
			if(saveTimestamps)
			{
				PlayerPrefs.SetString("lastViewedCarouselEvents", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
			}
		}

		var motds = BackendManager.instance.GetMessagesOfTheDay(lastViewDateTime);
		for(int i = 0; i < motds.Count; i++)
		{
			result.Add(motds[i]);
		}

		// We want to sort event promo packages to the end, but keep other packages order as is
		result.Sort((object x, object y) => {
			if(x == y) { return 0; } // shouldn't be the case, but fail safe

			// X before Y only if
			if(x is String) { return -1; }
			if(y is String) { return 1; }

			if(x is LiveEvent) { return -1; }
			if(y is LiveEvent) { return 1; }

			if(x is Package && (x as Package).Identifier.StartsWith("starter_pack")) { return -1; }
			if(y is Package && (y as Package).Identifier.StartsWith("starter_pack")) { return 1; }
			
			if (x is Package && y is Package) { return 0; } // in-order

			if (x is Package) { return -1; }
			
			return 1;
		});

		// The admin message trumps everything else, insert into the front
		if(!string.IsNullOrEmpty(SaveManager.instance.AdminMessage))
		{
			// Inserted after sorting so it always comes first.
			result.Insert(0, SaveManager.instance.AdminMessage);
		}

		if (saveTimestamps)
		{
			SaveManager.instance.AdminMessage = null;

			// Update timestamp
			PlayerPrefs.SetString("lastViewedCarousel", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
			PlayerPrefs.Save();
		}

		return result;
	}
}
