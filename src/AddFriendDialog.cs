/*
 * Collects a friend code and submits it to the friend manager, enabling submit only while text is
 * present and logging any non-empty error passed back to OnError.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

public class AddFriendDialog : MonoBehaviour {
	[SerializeField] private InputField _input;
	[SerializeField] private Button _submitButton;

	/// <summary>
	/// Clears the previous input each time the dialog opens.
	/// </summary>
	private void OnEnable() {
		_input.text = string.Empty;
		_submitButton.interactable = false;
	}

	public void OnTextChanged(string text) {
		_submitButton.interactable = !string.IsNullOrEmpty(text);
	}

	public void OnClickSubmit() {
		Singleton<FriendManager>.instance.AddFriendByFriendCode(_input.text, OnError);
	}

	public void OnError(string error) {
		if (!string.IsNullOrEmpty(error)) {
			Debug.LogWarning("Error adding friend: " + error);
		}
	}
}
