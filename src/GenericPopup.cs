/*
 * Shows a message popup through the GenericDialog on the same object and reports OK or cancel to a
 * single callback. The back button is routed to OK or cancel depending on backButtonMeansAccept,
 * and after a user action the popup is either destroyed or hidden according to its flags.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

public class GenericPopup : MonoBehaviour {
	public delegate void GenericDialogResult(bool okay);

	public Text label;
	public Button okButton;
	public Button cancelButton;
	public Button closeButton;
  public Text headerLabel;

	public bool backButtonMeansAccept = true;
	public bool closeAfterUserAction = true;
	
	public bool destroyOnClose = true;

	private GenericDialogResult callback;

	private void OnDisable() {
		// A popup that is not destroyed on close only drops its back-button action when disabled.
		if (destroyOnClose) {
			Destroy(gameObject);
		} else {
			Singleton<BackButtonManager>.instance.PopAction(BackButtonPressed);
		}
	}

	private void OnDestroy() {
		Singleton<BackButtonManager>.instance.PopAction(BackButtonPressed);

		SceneSingleton<DialogManager>.instance.HideDialog(gameObject);		
	}

	public void BackButtonPressed() {
		if (backButtonMeansAccept) {		
			OkButtonClicked();
		} else {
			CancelButtonClicked();
		}
	}

	public void OkButtonClicked() {
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
		if (callback != null) {
			callback(true);
		}

		if (closeAfterUserAction) {
			// Cleared before closing so that a later click on a popup that was hidden rather than
			// destroyed cannot invoke the old callback.
			callback = null;

			if (destroyOnClose) {
				Destroy(gameObject);
			} else {
				gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
			}
		}
	}
	
	public void CancelButtonClicked() {
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
		if (callback != null) {
			callback(false);
		}

		if (closeAfterUserAction) {
			callback = null;

			if (destroyOnClose) {
				Destroy(gameObject);
			} else {
				gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
			}
		}
	}

	public void ShowDialog(string labelText, bool showCancel = false, GenericDialogResult callback = null) {
    ShowDialog( labelText, null, showCancel, callback);
  }

  public void ShowDialog(string labelText, string headerText, bool showCancel, GenericDialogResult callback = null) {
    this.callback = callback;

    // "{[BR]}" in the text becomes a line break; an empty or null header hides the header label.
    label.text = labelText.Replace("{[BR]}", "\n");
    if (!string.IsNullOrEmpty(headerText)) {
      headerLabel.gameObject.SetActive(true);
      headerLabel.text = headerText.ToUpper();
    }
    else {
      headerLabel.gameObject.SetActive(false);
    }
		cancelButton.gameObject.SetActive(showCancel);

		// With a cancel button shown, the back button cancels; nothing here sets the flag back to
		// true.
		if (showCancel) {
			backButtonMeansAccept = false;
		}

		gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
	Singleton<BackButtonManager>.instance.PushAction(BackButtonPressed);

	}
}
