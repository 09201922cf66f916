/*
 * Shows one live event with its localized name, description and image, plus a countdown whose
 * wording and colour depend on whether the event is upcoming, running, joined or over.
 * SetLiveEvent binds the event and draws it; Update redraws once per whole second of unscaled
 * time, and a loaded asset bundle rebinds it so the sprite lookup runs again. The action button
 * checks, in order, backend readiness, start time, unlock state and downloaded resources before
 * opening the event dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;

public class EventPanel : MonoBehaviour
{
	[SerializeField] private Text nameLabel;
	[SerializeField] private Text timeDescLabel;
	[SerializeField] private Text timeLabel;
	[SerializeField] private Text descriptionLabel;
	[SerializeField] private Image eventImage;
	[SerializeField] private Image timerBackground;
	[SerializeField] private Button actionButton;
	[SerializeField] private Sprite timerBackgroundBlue;
	[SerializeField] private Sprite timerBackgroundRed;
	
	public IdleEngine.Models.LiveEvent liveEvent;
	private int lastTime;
	private int newTime;

	private void Start()
	{
		Singleton<BackendManager>.instance.OnAssetBundleLoaded += OnAssetBundleLoaded;
	}
	
	private void OnDestroy()
	{
		Singleton<BackendManager>.instance.OnAssetBundleLoaded -= OnAssetBundleLoaded;
	}
	
	/// <summary>
	/// Rebinding reruns the sprite lookup, which may now find art from the newly loaded bundle.
	/// </summary>
	public void OnAssetBundleLoaded( string bundle )
	{
		if ( liveEvent != null )
		{
			SetLiveEvent( liveEvent );
		}
	}

	private void Update()
	{
		newTime = (int) Time.unscaledTime;
		// Update label (things can become active as time goes on)
		if ( newTime != lastTime )
		{
			UpdateLiveEvent();
			lastTime = newTime;
		}
	}
	
	public void SetLiveEvent ( IdleEngine.Models.LiveEvent liveEvent )
	{
		this.liveEvent = liveEvent;
		
		nameLabel.GetComponent<Localize>().SetTerm( liveEvent.config.GetNameTerm() );
		descriptionLabel.GetComponent<Localize>().SetTerm( liveEvent.config.GetDescriptionTerm() );
		eventImage.sprite = Singleton<SpriteManager>.instance.GetSprite( liveEvent.config.cellIcon );

		UpdateLiveEvent();
	}

	/// <summary>
	/// An upcoming event counts down to its start; a joined event counts down its own TimeLeft
	/// until it shows as ended; an unjoined event stays clickable only while active and then counts
	/// down to its end.
	/// </summary>
	private void UpdateLiveEvent()
	{
		DateTime now = Singleton<BackendManager>.instance.GetTime();
		if ( liveEvent.start > now )
		{
			actionButton.interactable = true;
			timeDescLabel.GetComponent<Localize>().SetTerm( "Cells/LiveEvent/StartsIn" );
			timeLabel.gameObject.SetActive ( true );
			timeLabel.text = StringFormatter.TimeStringForSeconds( (int) liveEvent.start.Subtract( now ).TotalSeconds );
			
			SetBackgroundSprite ( liveEvent.start.Subtract( now ).TotalSeconds );
		}
		else if ( liveEvent.HasJoined() && liveEvent.TimeLeft() > 0 )
		{
			actionButton.interactable = true;
			timeDescLabel.GetComponent<Localize>().SetTerm( "Cells/LiveEvent/EndsIn" );
			timeLabel.gameObject.SetActive ( true );
			timeLabel.text = StringFormatter.TimeStringForSeconds( (int) liveEvent.TimeLeft() );
			
			SetBackgroundSprite ( liveEvent.TimeLeft() );
		}
		else if ( liveEvent.HasJoined() )
		{
			// Joined events stay clickable after ending, unlike unjoined ones, which turn gray.
			actionButton.interactable = true;
			timeDescLabel.GetComponent<Localize>().SetTerm( "Dialogs/LiveEvent/EventEnded" );
			timeLabel.gameObject.SetActive ( false );
			
			timerBackground.sprite = timerBackgroundRed;
		}
		else 
		{
			// Gray out until active
			actionButton.interactable = liveEvent.IsActive();
			if(actionButton.interactable)
			{
				timeDescLabel.GetComponent<Localize>().SetTerm("Cells/LiveEvent/EndsIn");
				timeLabel.gameObject.SetActive ( true );
				timeLabel.text = StringFormatter.TimeStringForSeconds ( (int) liveEvent.end.Subtract( now ).TotalSeconds );
				SetBackgroundSprite ( liveEvent.end.Subtract( now ).TotalSeconds );
			}
			else
			{
				timeDescLabel.GetComponent<Localize>().SetTerm("Dialogs/LiveEvent/EventEnded");
				timeLabel.gameObject.SetActive ( false );
				
				timerBackground.sprite = timerBackgroundRed;
			}
		}
	}
	
	/// <summary>
	/// Blue while more than the almost-over threshold in seconds remains, red otherwise; with a
	/// threshold of 600, 601 seconds is blue and 600 is red.
	/// </summary>
	private void SetBackgroundSprite( double timeLeft )
	{
		if ( timeLeft > ConfigManager.instance.EventAlmostOver )
		{
			timerBackground.sprite = timerBackgroundBlue;
		}
		else
		{
			timerBackground.sprite = timerBackgroundRed;
		}
	}

	public void ActionButtonPressed ()
	{
		if ( !Singleton<LiveEventsManager>.instance.initialized )
		{
			// Without initialized live events the player is offered a relaunch, which happens only
			// if the popup returns true.
			Singleton<GameController>.instance.GetGenericPopup().ShowDialog( LocalizationManager.GetTermTranslation( "Dialogs/Offline/Description" ), true, result =>
				{
					if ( result )
					{
						Singleton<GameManager>.instance.Relaunch();
					}
				} );
			return;
		}
		
		DateTime now = Singleton<BackendManager>.instance.GetTime();
		// If the selected event has not started, show notification
		if(liveEvent.start > now)
		{
			// Replace amount with the time until the event starts
			string message = LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/HasNotStarted").Replace("{[AMOUNT]}", StringFormatter.TimeStringForSeconds ( (int) liveEvent.start.Subtract( now ).TotalSeconds ));
			Singleton<GameController>.instance.GetGenericPopup().ShowDialog (message, false);
		}
		else if (!Singleton<LiveEventsManager>.instance.LiveEventsUnlocked())
		{
			Singleton<GameController>.instance.GetGenericPopup().ShowDialog( LocalizationManager.GetTermTranslation( "Dialogs/LiveEvent/NeedToPrestige" ) );
		}
		else if (!Singleton<OpponentManager>.instance.HasRequiredResourcesForEvent(liveEvent))
		{
			Singleton<GameController>.instance.GetGenericPopup().ShowDialog( LocalizationManager.GetTermTranslation( "Dialogs/LiveEvent/NeedToDownload" ) );
		}
		else
		{
			// The event dialog is filled first, then the parent events list closes through its tab
			// close button, if this panel sits inside one, and the launch carousel is hidden.
			Singleton<GameController>.instance.liveEventsDialog.SetLiveEvent (liveEvent);
			EventsPanel panel = GetComponentInParent<EventsPanel>();
			if ( panel != null )
			{
				panel.CloseButtonClicked();
			}
			Singleton<GameController>.instance.launchCarouselDialog.GetComponent<GenericDialog>().SetDialogVisible(false);			
		}
	}
}
