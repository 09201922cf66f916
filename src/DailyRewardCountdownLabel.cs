/*
 * Fills the label's localization parameters once at start with the days until the daily reward
 * reset, colored green above three days and red otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Modules;
using IdleEngine.Helpers;

public class DailyRewardCountdownLabel : MonoBehaviour
{

	private Text _label;

	void Awake()
	{
		_label = GetComponent<Text>();
	}

	void Start()
	{
		var daysLeft = DailyRewardManager.instance.DaysUntilReset();
		string timeColor = daysLeft > 3 ? "#00ff00ff" : "#ff0000ff";
		LocalizationParamsManager timeParams = _label.GetComponent<LocalizationParamsManager>();
		if (timeParams != null)
		{
			timeParams.SetParameterValue("COLOR", timeColor);
			timeParams.SetParameterValue("DAYS", daysLeft.ToString());
		}
	}
}
