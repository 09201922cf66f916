/*
 * Once the guide has finished, a click plays the menu tap sound and loads and shows the assigned
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class AsyncDialogButton : MonoBehaviour
{
	[SerializeField]
	private AsyncDialog _dialog = null;

	public void OnClick()
	{
		if(!GuideManager.instance.HasGuideFinished()) {
			// noob
			return;
		}
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
		_dialog.LoadAndShow();
	}
}
