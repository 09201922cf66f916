/*
 * Shows, hides or re-skins an object by comparing its assigned day with the next check-in day,
 * under comparison flags chosen in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;


public class DailyRewardStateActivator : MonoBehaviour {

	[System.Flags]
	public enum CompareMode {
		LessThan			= 0x01,
		EqualTo				= 0x02,
		GreaterThan			= 0x04,
	}

	int day;

	[SerializeField]
	[EnumFlags]
	CompareMode compareMode;

	[SerializeField]
	Sprite	overrideSprite;

	void Start () {
		if (day != 0) {
			EvaluateState();
		}
	}
	
	void Update () {
		
	}

	public void SetDay(int day) {
		this.day = day;
		EvaluateState();
	}

	public void EvaluateState() {
		int dayCompare = DailyRewardManager.instance.DaysCheckedIn() + 1;
		// The flag names read from the current day's side: LessThan matches a future day and
		// GreaterThan a past one. E.g. with 2 days checked in, dayCompare is 3, so day 5 activates
		// only when LessThan is set.
		bool activate = (day > dayCompare && (compareMode & CompareMode.LessThan) != 0) ||
			(dayCompare == day && (compareMode & CompareMode.EqualTo) != 0) ||
			(day < dayCompare && (compareMode & CompareMode.GreaterThan) != 0);
		Image image = this.GetComponent<Image>();

		if (overrideSprite != null && image != null) {
			image.overrideSprite = activate ? overrideSprite : null;
		} else {
			this.gameObject.SetActive(activate);
		}
	}
}
