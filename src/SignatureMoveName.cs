/*
 * Displays the player's signature move name in a Text and, if present, an InputField, updating on
 * PlayerManager's change event. Edits pass through ChangeName, which rejects empty or profane
 * names.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

[RequireComponent(typeof(Text))]
public class SignatureMoveName : MonoBehaviour
{
	Text text;
	InputField inputField;

	void Awake()
	{
		text = GetComponent<Text>();
		inputField = GetComponent<InputField>();
    }

	void Start()
	{
		PlayerManager.instance.OnPlayerSignatureMoveChanged += OnSignatureMoveChanged;
        OnSignatureMoveChanged(PlayerManager.instance.Player.SignatureMoveName);

        if (inputField != null)
        {
            inputField.characterLimit = ConfigManager.instance.MaxPlayerNameLength;
        }
	}

	void OnDestroy()
	{
		PlayerManager.instance.OnPlayerSignatureMoveChanged -= OnSignatureMoveChanged;
	}

	public void OnSignatureMoveChanged(string name)
	{
		text.text = name;

		//sometimes inputfield will be updated as well
		if(inputField != null)
		{
			inputField.text = name;
		}
	}

	public void ChangeName(string newName)
	{
		if(string.IsNullOrEmpty(newName) || ProfanityManager.instance.ContainsProfanity(newName))
        {
            // A rejected name is not stored; rewriting the current stored name puts the edited
            // field back to it.
            OnSignatureMoveChanged(PlayerManager.instance.Player.SignatureMoveName);
        } else
        {
            PlayerManager.instance.SetSignatureMoveName(newName);
        }
	}

    public void RandomSignatureMove()
    {
        // The generated name goes through the same empty and profanity checks as typed input.
        ChangeName(RandomNameGenerator.instance.GetRandomSigMoveName());
    }
}
