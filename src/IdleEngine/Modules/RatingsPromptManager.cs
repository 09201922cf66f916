/*
 * Shows a ratings dialog on opponent knockouts once the stage passes each entry of
 * ConfigManager.RatingsPromptStages in turn. The prompt count and a never-again flag are
 * AchievementManager records. Once the flag is set, the knockout handler is removed and Start
 * won't attach it again. Rating or emailing feedback also sets the flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using IdleEngine.Models;

namespace IdleEngine.Modules
{
	public class RatingsPromptManager : SceneSingleton<RatingsPromptManager>
	{
		private const string TIMES_PROMPTED_KEY = "times_prompted_for_ratings";
		private const string NEVER_PROMPT_AGAIN_KEY = "squelch_ratings_prompt";

		[SerializeField] private AsyncDialog _ratingsDialog  = null;
		
		public bool ShouldListen = true;
		
		private void Start()
		{
			if(AchievementManager.instance.GetRecord(NEVER_PROMPT_AGAIN_KEY) == 0)
			{
				OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
			}
		}
		
		public void OnOpponentKnockedOut(Opponent opponent, double reward)
		{
			if(!ShouldListen)
			{
				return;
			}
			
			List<int> stagesToPromptAt = ConfigManager.instance.RatingsPromptStages;
			
			// The prompt count indexes the stage list: with stages [10, 50] and one prompt shown,
			// the next prompt waits for a stage above 50.
			int timesPrompted = (int)AchievementManager.instance.GetRecord(TIMES_PROMPTED_KEY);
			if(timesPrompted >= stagesToPromptAt.Count)
			{
				NeverPromptAgain();
				return;
			}
			
			int stageToPromptAt = stagesToPromptAt[timesPrompted];
			// Strictly greater, so reaching stage 10 itself doesn't prompt.
			if(OpponentManager.instance.Stage > stageToPromptAt)
			{
                _ratingsDialog.LoadAndShow();
				AchievementManager.instance.SetRecord(TIMES_PROMPTED_KEY, ++timesPrompted);
				
				// Using the last listed stage unsubscribes right away instead of on the next
				// knockout.
				if(timesPrompted >= stagesToPromptAt.Count)
				{
					NeverPromptAgain();
				}
			}
		}
		
		private void NeverPromptAgain()
		{
			AchievementManager.instance.SetRecord(NEVER_PROMPT_AGAIN_KEY, 1);
			OpponentManager.instance.OnOpponentKnockedOut -= OnOpponentKnockedOut;
		}
		
		public void SendToSystemRating()
		{
            Application.OpenURL("market://details?id=com.example.tapmania");
			NeverPromptAgain();
		}
		
		public void EmailSupportFeedback()
		{
			EmailSupport("DORTEDEX Tap Mania Feedback");
			NeverPromptAgain();
		}

		private string EscapeURL(string url)
		{
			// Form escaping writes spaces as '+'. Swapping in %20 gives percent-encoding for the
			// mailto URI, and a literal '+' is unaffected because it was already escaped.
			return WWW.EscapeURL(url).Replace("+", "%20");
		}

		public void EmailSupport(string subject)
		{
			string email = "help@support.example";
			subject = EscapeURL(subject);
			string body = EscapeURL ("DORTEDEX Tap Mania Version: " + BackendManager.instance.GetVersion() + "\r\n" +
				"Date: " + DateTime.Now + "\r\n" + 
				"Player ID: " + BackendManager.instance.playfabID + "\r\n" +
				"Device: " + SystemInfo.deviceModel + "\r\n" +
				"OS: " + SystemInfo.operatingSystem + "\r\n" + "\r\n" +
				"Please add feedback below:\r\n" + "\r\n" + "\r\n" + "\r\n");
            Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
		}
	}
}
