/*
 * Opens the assigned dialog on click once the guide has finished: it plays the tap sound, then
 * shows the dialog through GenericDialog when one is present, or activates the object directly.
 */
using UnityEngine;
using System.Collections;

public class DialogButton : MonoBehaviour {

	[SerializeField]
	GameObject	_dialog;

	private IEnumerator AnimateDialogIn() {
		GenericDialog dialog = _dialog.GetComponent<GenericDialog>();
		if (dialog != null) {
			dialog.SetDialogVisible(true);
		} else {
			_dialog.gameObject.SetActive(true);
		}
		
		yield break;
	}

	public void OnClick() {
        if (!Singleton<GuideManager>.instance.HasGuideFinished()) {
            return;
        }

		Singleton<AudioManager>.instance.PlaySound(
			Singleton<AudioManager>.instance.menuTap,
			128);


        StartCoroutine(AnimateDialogIn());
	}
}
