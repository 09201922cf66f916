using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

// Displays the panel of all live events and event packs sorted in some way
public class EventsPanel : MonoBehaviour
{
	[SerializeField] private ScrollRect scrollRect;
	[SerializeField] private EventPanel eventPanelPrefab;
	[SerializeField] private PromoPackagePanel eventPackagePrefab;
	[SerializeField] private RevealCardDialog revealCardDialog;
	[SerializeField] public PurchasePackDialog purchasePackDialog;

	private int lastTime;
	private int newTime;
	private bool started;

	// Start with scroll rect at the top so player can see all events initially
	private void Start ()
	{
		// Builds the list first so the scroll reset in SetScroll applies to populated content.
		UpdateComposition();
		StartCoroutine ( SetScroll() );
		started = true;
	}

	private void Update ()
	{
		newTime = (int) Time.unscaledTime;
		if ( newTime != lastTime )
		{
			UpdateComposition();
			lastTime = newTime;
		}
	}

	private void OnEnable ()
	{
		// Update composition
		if ( started )
		{
			UpdateComposition();
			StartCoroutine ( SetScroll() );
		}
		// Initialize IAP if it has not been initialized
		if (!Singleton<IAPManager>.instance.IsInitialized()) {
			Singleton<IAPManager>.instance.InitializePurchasing();
		}
	}
	
	// Used to wait one frame to assign scroll rect value so everything has a chance to be built
	private IEnumerator SetScroll()
	{
		// On first open, wait a frame for layout; on re-enable, started is already true and it
		// sets the position at once.
		if ( !started )
		{
			yield return null;
		}
		scrollRect.verticalNormalizedPosition = 1;
	}

	private PromoPackagePanel GetPanelForPackage ( Package package )
	{
		if ( package == null || scrollRect == null )
		{ return null; }	// No match
		
		// Only direct children of the scroll content are searched.
		int length = scrollRect.content.transform.childCount;
		for ( int i = 0; i < length; i++ )
		{
			Transform child = scrollRect.content.transform.GetChild ( i );
			PromoPackagePanel packagePanel = child.GetComponent<PromoPackagePanel>();

			if ( packagePanel != null && packagePanel.pack == package )
			{
				return packagePanel;
			}
		}
		return null; // No match
	}
	
	public void CloseButtonClicked()
	{
		// Get close button from our tab
		GetComponentInChildren<CloseTabButton>().OnClick();
	}
	
	/// <summary>
	/// Compares the current rows with the expected list and rebuilds everything on any count or
	/// identity mismatch, so an unchanged list keeps its panels.
	/// </summary>
	private void UpdateComposition()
	{
		List<object> expectedComposition = GetExpectedComposition();
		bool mismatch = false;
		int length = scrollRect.content.transform.childCount;
		
		// Only need to destroy if there is no match
		if ( length != expectedComposition.Count )
		{
			mismatch = true;
		}
		
		// Check like values
		if ( !mismatch )
		{
			for ( int i = 0; i < length; i++ )
			{
				object expected = expectedComposition[ i ];
				Transform child = scrollRect.content.transform.GetChild ( i );
				EventPanel eventPanel = child.GetComponent<EventPanel>();
				PromoPackagePanel promoPanel = child.GetComponent<PromoPackagePanel>();
				
				// Children with neither component are not checked, so they never trigger a rebuild
				// alone.
				if ( eventPanel != null )
				{
					// Check for event equality
					if ( !( expected is LiveEvent ) || eventPanel.liveEvent != expected as LiveEvent )
					{
						mismatch = true;
					}
				}
				else if ( promoPanel != null )
				{
					// Check for pack equality
					if ( !( expected is Package ) || promoPanel.pack != expected as Package)
					{
						mismatch = true;
					}
				}
			}
		}

		// Only destroy / recreate if we don't have a match
		if ( mismatch )
		{
			BuildComposition ( expectedComposition );
		}
	}

	private void BuildComposition(List<object> expectedComposition)
	{
		scrollRect.content.DestroyAllChildren();

		for ( int i = 0; i < expectedComposition.Count; i++ )
		{
			// Anything that is not a LiveEvent is built as a pack panel.
			if ( expectedComposition[ i ] is LiveEvent )
			{
				EventPanel eventPanel = Instantiate<EventPanel>( eventPanelPrefab );
				eventPanel.transform.SetParent( scrollRect.content, false);
				eventPanel.SetLiveEvent( expectedComposition[ i ] as LiveEvent );
			}
			else
			{
				PromoPackagePanel eventPanel = Instantiate<PromoPackagePanel>( eventPackagePrefab );
				eventPanel.transform.SetParent( scrollRect.content, false );
				eventPanel.SetPack( expectedComposition[ i ] as Package );
			}
		}
	}

	private List<object> GetExpectedComposition()
	{
		List<object> result = new List<object>();

		List<Package> timedPacks = Singleton<InventoryManager>.instance.GetTimedPackages("event_pack");
		for ( int i = 0; i < timedPacks.Count; i++ )
		{
			result.Add( timedPacks[ i ] );
		}
		
		// Only one event card
		List<LiveEvent> sortedEvents = Singleton<LiveEventsManager>.instance.GetSortedEvents();
		LiveEvent eventCard = null;
		// A joined event wins at once; otherwise the last active event in sorted order, or if none
		// the earliest upcoming one.
		for ( int i = 0; i < sortedEvents.Count; i++ )
		{
			LiveEvent option = sortedEvents[ i ];
			// An important event to always display
			if ( option.HasJoined() )
			{
				eventCard = option;
				break;
			}
			// If active, this option is nearest, or no other option has been selected yet, select this event
			if ( option.IsActive() )
			{
				eventCard = option;
				continue;
			}
			if ( option.start > Singleton<BackendManager>.instance.GetTime() )
			{
				if ( eventCard == null || option.start < eventCard.start )
				{
					eventCard = option;
				}
			}
		}
		if ( eventCard != null )
		{
			result.Add( eventCard );
		}

		// Sort events first, then timed packs in their existing order
		result.Sort( (x, y) =>
			{
				if ( x == y ) 
				{
					return 0;
				}
				
				// Joined event comes first, if there is one
				if ( x is LiveEvent && ( x as LiveEvent ).HasJoined() && ( x as LiveEvent ).TimeLeft() <= 0 ) return -1;
				if ( y is LiveEvent && ( y as LiveEvent ).HasJoined() && ( y as LiveEvent ).TimeLeft() <= 0 ) return 1;
				if ( x is LiveEvent )
				{
					if ( ( x as LiveEvent ).IsActive() || ( x as LiveEvent ).HasJoined() ) return -1;
				}
				if ( y is LiveEvent )
				{
					if ( ( y as LiveEvent ).IsActive() || ( y as LiveEvent ).HasJoined() ) return 1;
				}
				
				// Event comes next
				if ( x is LiveEvent ) return -1;
				if ( y is LiveEvent ) return 1;
				
				// Packages are sorted by expiration
				if ( x is Package && y is Package ) return 0; // Already sorted
				if ( x is Package ) return -1;
				return 1;
			});

		return result;
	}
}
