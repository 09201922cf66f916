using UnityEngine;
using UnityEngine.UI;

// This button will close active panel of any provided feature
[RequireComponent(typeof(Button))]
public class CloseTabButton : MonoBehaviour
{
	[SerializeField] private BottomMenu.Tab tab;

	/// <summary>
	/// Registered while enabled so the device back button triggers the same close as a tap.
	/// </summary>
	private void OnEnable()
	{ Singleton<BackButtonManager>.instance.PushAction ( OnClick ); }

	private void OnDisable()
	{ Singleton<BackButtonManager>.instance.PopAction ( OnClick ); }
	
	// On click event
	public void OnClick()
	{
		Singleton<AudioManager>.instance.PlaySound ( Singleton<AudioManager>.instance.menuTap );
		// Activating this button's tab again closes it, since clicks close an active tab.
		SceneSingleton<BottomMenu>.instance.ActivateTab ( tab );
		// Popped here as well as in OnDisable so a tap does not leave this action on the back
		// stack.
		Singleton<BackButtonManager>.instance.PopAction ( OnClick );
	}
}
