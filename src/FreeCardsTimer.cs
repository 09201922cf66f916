/*
 * Shows the countdown to the next free pack and enables the open button once a pack is due.
 * SetNextTimes looks only at the first unlock time. If that time has passed, the labels switch to
 * a collect prompt. Otherwise a coroutine rewrites the timer text each whole second, and when time
 * runs out it asks the parent widget to refresh, which calls SetNextTimes again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System;

using IdleEngine.Modules;
using IdleEngine.Helpers;
using I2.Loc;

public class FreeCardsTimer : MonoBehaviour
{
	private List<System.DateTime> nextUnlockTimes;

	[SerializeField]
	private Text timeLeftLabel;

	[SerializeField]
	private Text timerLabel;

	[SerializeField]
	private Button openPackButton;

	private Coroutine _runningTimerRoutine;
	private FreeCardsCategoryWidget freeCardsWidget;

	private void Awake()
	{
		freeCardsWidget = GetComponentInParent<FreeCardsCategoryWidget>();
	}

	private void Start()
	{
		openPackButton.onClick.AddListener(OpenFreePackClicked);
	}

	public void SetNextTimes(List<System.DateTime> times)
    {
        nextUnlockTimes = times;

		var now = Singleton<BackendManager>.instance.GetTime(true, false);
        // Only index 0 is read, so the list must not be empty.
        TimeSpan timeUntilUnlock = nextUnlockTimes[0].Subtract(now);
		
		if (timeUntilUnlock.TotalSeconds <= 0)
		{
			string itemID = "item-free_pack";
			var term = StringFormatter.GetTermForPlural("Panels/Shop/FreePacks", Singleton<InventoryManager>.instance.InventoryOfItem(itemID, true));
			timeLeftLabel.GetComponent<Localize>().SetTerm(term);
			timerLabel.GetComponent<Localize>().SetTerm("Panels/Shop/TapToCollect");
			openPackButton.interactable = true;

			if (_runningTimerRoutine != null)
			{
				StopCoroutine(_runningTimerRoutine);
			}
			
		}
		else 
		{
			timeLeftLabel.GetComponent<Localize>().SetTerm("Panels/Shop/NextFreePack");
            timerLabel.gameObject.SetActive(true);
			openPackButton.interactable = false;

			_runningTimerRoutine = StartCoroutine(UpdateTimerRoutine(nextUnlockTimes[0]));
		}
	}

	public IEnumerator UpdateTimerRoutine(System.DateTime unlockTime)
	{
        var wait = new WaitForSeconds(0.1f);

		var now = Singleton<BackendManager>.instance.GetTime(true, false);
		TimeSpan timeUntilUnlock = unlockTime.Subtract(now);

		// The value is rounded up so the count stays above zero while any time remains; for
		// example, 4.2 s left becomes 5.
		int timeRemaining = (int)System.Math.Ceiling(timeUntilUnlock.TotalSeconds);
		int oldTimeRemaining = 0;

		bool update = true;

		while (timeRemaining > 0)
		{
			if (update)
			{
				timerLabel.text = StringFormatter.TimeStringForSeconds(timeRemaining);
			}
			
			yield return wait;

			now = Singleton<BackendManager>.instance.GetTime(true, true);
			timeUntilUnlock = unlockTime.Subtract(now);

			oldTimeRemaining = timeRemaining;
			timeRemaining = (int)System.Math.Ceiling(timeUntilUnlock.TotalSeconds);

			// The label is rebuilt only when the whole-second count changes, not on every 0.1 s
			// tick.
			update = timeRemaining != oldTimeRemaining;
		}

		// The widget refresh recomputes the unlock times and re-enters SetNextTimes, which
		// switches the labels to the collect state.
		freeCardsWidget.UpdateRedemptionTimes();
	}

	public void OpenFreePackClicked()
	{
		Singleton<RechargingCardManager>.instance.OpenRechargablePack();

		// The prompt appears once at most. It needs the hire guide to be finished, no active
		// guide, notifications off, no earlier nag, and more launches than the configured
		// threshold.
		if (Singleton<HireGuide>.instance.HasGuideFinished() 
		    && Singleton<GuideManager>.instance.ActiveGuide == null 
		    && !Singleton<NotificationManager>.instance.NotificationsEnabled()
		    && PlayerPrefs.GetInt("NumNotifNags", 0) == 0
		    && Singleton<AchievementManager>.instance.launchCount > Singleton<ConfigManager>.instance.LaunchesBeforeNotifNag)
		{
			StartCoroutine(NagForNotifs());
		}
	}

    private IEnumerator NagForNotifs()
    {

        // Polls each frame until the card reveal dialog closes, so the prompt does not open over
        // it.
        while (Singleton<GameController>.instance.revealCardDialog.gameObject.activeSelf)
        {
            yield return null;
        }

        Singleton<GameController>.instance.notifPromptDialog.LoadAndShow();

        // This counter is what the once-only check in OpenFreePackClicked reads.
        int numNags = PlayerPrefs.GetInt("NumNotifNags", 0);
        PlayerPrefs.SetInt("NumNotifNags", numNags + 1);
	}
}
