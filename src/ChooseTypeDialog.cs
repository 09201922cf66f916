using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks the player's combatant type; typeButtons and combatantTypes are matched by index.
/// </summary>
public class ChooseTypeDialog : MonoBehaviour
{
	[SerializeField]
	private List<Button> typeButtons;
	[SerializeField]
	private List<string> combatantTypes;
	
	[SerializeField]
	private Text descriptionLabel;
	[SerializeField] 
	private Image typeIcon;

	private int currentIndex;
	private bool started = false;
	
	private void Start()
	{
		// Hook up all the button delegates
		for (int i = 0; i < typeButtons.Count; i++)
		{
			// A copy of the loop variable is taken for each button, so each listener gets its own
			// index.
			int idx = i;// lambda is capturing the variable, thus last value.
			typeButtons[idx % typeButtons.Count].onClick.AddListener(() =>
				{
					AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
					TypeButtonPressed(idx);
				});
		}
		
		//handle the latent case where OnEnable happens after start the first time (no gameobject).
		started = true;
		// Start runs ReInit itself because the first OnEnable comes before started is set.
		ReInit();
	}

	private void OnEnable()
	{
		// Handle the regular case where the OnEnable happens after the script is loaded/started.
		if (started)
		{
			ReInit();
		}
	}

	private void ReInit()
	{
		// initialize the dialog to show the currently selected CombatentType for the player
		TypeButtonPressed(this.combatantTypes.IndexOf(PlayerManager.instance.Player.CombatantTypeId));
	}
	
	private void TypeButtonPressed(int idx)
	{
		// unselect old button by turning off its border lit frame and stopping the pulse.
		typeButtons[currentIndex].transform.GetChild(0).GetComponent<Image>().enabled = false;
		typeButtons[currentIndex].GetComponent<PulsatingObject>().StopPulsing();

		// update to a new selected button by turning on border lit and starting the pulse.
		typeButtons[idx].transform.GetChild(0).GetComponent<Image>().enabled = true;
		typeButtons[idx].GetComponent<PulsatingObject>().StartPulsing();
		currentIndex = idx;

		CombatantType selectedType = ConfigManager.instance.GetCombatentTypeById(combatantTypes[currentIndex]);
		descriptionLabel.GetComponent<Localize>().SetTerm("General/CombatantTypes/SimpleDescription/" + selectedType.Identifier);
		typeIcon.sprite = SpriteManager.instance.GetSprite("button-sig_move-icon-" + selectedType.Identifier);
	}

	public void PlayButtonClicked()
	{
		// The selection is saved only when Play is pressed; closing any other way leaves the
		// player's type as it was.
		PlayerManager.instance.SetCombatantType(combatantTypes[currentIndex]);
		GameManager.instance.UpdatePublicInfo();
		this.GetComponentInParent<GenericDialog>().SetDialogVisible(false);
	}
}
