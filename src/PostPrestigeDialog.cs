/*
 * Fills the post-prestige summary and then plays its reveal animation. It shows the prestige count
 * as a roman numeral, the permanent damage bonus, the player's new combatant type, and the perks
 * unlocked at exactly this prestige. It also shows a changed perk level cap and the perk points
 * earned for cachedStagesCompleted. Then it resets every epic element and reveals the active ones
 * one after another.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PostPrestigeDialog : MonoBehaviour
{
	[SerializeField]
	private Text prestigeAmountLabel;

	[SerializeField]
	private Text prestigeBonusAmountLabel;

	[SerializeField]
	private Text perkCapLabel;

	[SerializeField]
	private Text perkUnlockLabel;

	[SerializeField]
	private TextWithIcons perkPointLabel;

	[SerializeField]
	private Image wrestlerTypeIcon;

	[SerializeField]
	private CombatantTypeLabel playerTypeLabel;

	[SerializeField]
	private List<EpicElement> epicElements;

	/// <summary>
	/// Public and read when the dialog is presented, so it must be set before PresentAnimation is
	/// called.
	/// </summary>
	public int cachedStagesCompleted;

	public void PresentAnimation()
    {
		StartCoroutine(PresentAnimationRoutine());
    }

	// Get the prestige count and show it as a roman numeral
	public IEnumerator PresentAnimationRoutine()
    {
		int numberOfPrestiges = (int)Singleton<AchievementManager>.instance.GetRecord("num_prestiges");
		string prestigeNumber = StringFormatter.ToRomanNumeral(numberOfPrestiges);
		prestigeAmountLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", prestigeNumber);

		// Get value of perm damage boost
		double globalDmg = Singleton<BoostManager>.instance.GetConstantValue("global_damage");
		// Formats the fraction as a signed percentage, so 0.25 becomes "+25%".
		prestigeBonusAmountLabel.text = globalDmg.ToString("+#0%", Singleton<InventoryManager>.instance.GetCultureInfo(false));

		// Pretty label showing new wrestler's "type"
		CombatantType type = Singleton<PlayerManager>.instance.Player.GetCombatantType();
		wrestlerTypeIcon.sprite = Singleton<SpriteManager>.instance.GetSprite(string.Format("icon-type-{0}-large", type.Identifier));
		playerTypeLabel.SetCombatantType(type);

		// Perk cap
		int numPrestiges = Singleton<PlayerManager>.instance.NumPrestiges();
		var allPerks = Singleton<PerkManager>.instance.GetAllPerks();
		int numUnlocked = 0;
		for(int i = 0; i < allPerks.Count; i++)
        {
			// Counts perks whose threshold equals the current prestige count, skipping threshold
			// 0. With 3 prestiges and thresholds {0, 3, 3, 5}, the count is 2.
			if(allPerks[i].UnlockThreshold > 0 && numPrestiges == allPerks[i].UnlockThreshold) {
				numUnlocked++;
			}
		}

		var paramsMgr = perkUnlockLabel.GetComponent<LocalizationParamsManager>();
		paramsMgr.SetParameterValue("AMOUNT", string.Format("<color=#00FF00>{0}</color>", StringFormatter.FormatValueString(numUnlocked)));
		paramsMgr.SetParameterValue("PERKS", LocalizationManager.GetTermTranslation(StringFormatter.GetTermForPlural("General/Perk", numUnlocked)));
		perkUnlockLabel.gameObject.SetActive(numUnlocked > 0);

		int levelCap = Singleton<ConfigManager>.instance.GetPerkLevelCapForPrestige(numPrestiges);
        perkCapLabel.GetComponent<LocalizationParamsManager>().SetParameterValue(
			"AMOUNT", 
			string.Format("<color=#00FF00>{0}</color>", StringFormatter.FormatValueString(levelCap))
		);
		// Shown only after the first prestige, and only when the cap differs from the previous
		// prestige's cap.
		perkCapLabel.gameObject.SetActive(
			numPrestiges > 1
			&& levelCap != Singleton<ConfigManager>.instance.GetPerkLevelCapForPrestige(numPrestiges-1)
		);

		// Perk points
		perkPointLabel.GetComponent<LocalizationParamsManager>().SetParameterValue(
			"AMOUNT",
			 StringFormatter.FormatValueString(Singleton<PerkManager>.instance.PerkPointsForPrestige(cachedStagesCompleted))
		);
		Singleton<SpriteManager>.instance.ReplaceTextWithIcons(perkPointLabel);
		perkPointLabel.imageOffset = new Vector2(0, -5);

		// Animate everything
		for(int i = 0; i < epicElements.Count; i++)
        {
			// All elements are reset before any plays, so an element left over from an earlier
			// showing starts fresh.
			if(epicElements[i] != null)
			{
				epicElements[i].ResetStatus();
			}
		}

		for(int i = 0; i < epicElements.Count; i++)
        {
			var element = epicElements[i];
			// Null or inactive elements are skipped without the 0.6 second wait.
			if(element == null || !element.isActiveAndEnabled)
            {
				continue;
            }

			element.BeEpic();
			yield return new WaitForSeconds(0.6f);
        }
		// A final 0.5 second pause after the last reveal before the coroutine ends.
		yield return new WaitForSeconds(0.5f);
    }
}
