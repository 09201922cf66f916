/*
 * Shows the current opponent's remaining health as localized text and as bar fill. The display is
 * refreshed on each damage event and each opponent change. While it exists, the component is also
 * registered with the guide under the key OpponentHP.
 */
using I2.Loc;

using IdleEngine.Models;
using IdleEngine.Modules;

using System;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class OpponentHP : MonoBehaviour {
	[SerializeField]
	Text text;
	Image image;

	void Awake () {
		image = GetComponent<Image>();
	}

	void Start () {
		CombatManager.instance.OnOpponentDamaged += Refresh;
		OpponentManager.instance.OnOpponentChanged += Refresh;

		Refresh(OpponentManager.instance.CurrentOpponent);
		GuideManager.instance.SetComponentForKey("OpponentHP", this, true);
	}

	void OnDestroy()
	{
		CombatManager.instance.OnOpponentDamaged -= Refresh;
		OpponentManager.instance.OnOpponentChanged -= Refresh;
		GuideManager.instance.RemoveComponentForKey("OpponentHP");
	}

	public void Refresh(double damage, bool wasSpecial)
	{
		Refresh(OpponentManager.instance.CurrentOpponent);
	}

	public void Refresh(Opponent opponent)
	{
		// The amount is clamped at zero, so overkill shows 0 rather than a negative amount; 1000
		// health with 250 damage gives 750 and a fill of 0.75.
		var remaining = Math.Max(0, opponent.TotalHealth - opponent.SustainedDamage);
		text.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", InventoryManager.instance.FormatValueString(remaining), true);
		image.fillAmount = (float)(remaining / opponent.TotalHealth);
	}
}
