/*
 * Counts down to the next available objective and writes the time into the TIME parameter as green
 * text.
 */
using System;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;

public class ObjectiveOnCooldownPanel : MonoBehaviour
{
	private const string TIME_LEFT_TERM = "Dialogs/Achievements/TimeToNextObjective";

	[SerializeField]
	private LocalizationParamsManager _timeLeft = null;
	private int _secondsLeft = -1;

	private void Update()
	{
		int newSecondsLeft = (int)(ObjectiveManager.instance.nextAvailableObjectiveTime - DateTime.Now).TotalSeconds;
		// The text is rebuilt only when the whole-second count changes, not on every frame; the
		// cast drops the fraction.
		if(newSecondsLeft != _secondsLeft) {
			_timeLeft.SetParameterValue("TIME", String.Format("<color=#00FF00>{0}</color>", StringFormatter.TimeStringForSeconds(newSecondsLeft)), true);
			_secondsLeft = newSecondsLeft;
		}
	}
}
