/*
 * Registers with the dialog manager and plays the intro sound when enabled, unregisters when
 * disabled, and closes itself when collect is pressed.
 */
using IdleEngine.Modules;
using UnityEngine;

public class DailyRewardDialog : MonoBehaviour
{
	void Start ()
	{
		
	}

	void OnEnable()
	{
		AudioManager.instance.PlaySound (AudioManager.instance.dailyRewardIntro);
		DialogManager.instance.ShowDialog(gameObject);
	}

	void OnDisable()
	{
		DialogManager.instance.HideDialog(gameObject);
	}

	public void CollectButtonPressed()
	{
		if(gameObject.GetComponent<GenericDialog>() != null)
		{
			gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
