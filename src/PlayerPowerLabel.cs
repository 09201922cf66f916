/*
 * Shows the player's power as formatted text. It is written once in Start, and again whenever the
 * player levels up or a prestige with a reset occurs.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

public class PlayerPowerLabel : MonoBehaviour
{
	Text _label;
	
	void Awake()
	{
		_label = GetComponent<Text>();
	}

	void Start()
	{
		UpdateUI();
		PlayerManager.instance.OnPlayerLeveledUp += PlayerLeveledUp;
		PlayerManager.instance.OnPrestige += OnPrestige;
	}

	void OnDestroy()
	{
		PlayerManager.instance.OnPlayerLeveledUp -= PlayerLeveledUp;
		PlayerManager.instance.OnPrestige -= OnPrestige;
	}

	void UpdateUI()
	{
		var plrPower = PlayerManager.instance.Player.CalculatePower(true);
		var pwrString = StringFormatter.FormatValueString(plrPower);

		// The Text component may be missing from this object; in that case the update is skipped.
		if(_label != null)
		{
			_label.text = pwrString;
		}
	}

	void PlayerLeveledUp(IAlliedCombatant combatant)
	{
		UpdateUI();
	}
	
	public void OnPrestige(bool reset)
	{
		if (reset)
		{
			UpdateUI();
		}
	}
}
