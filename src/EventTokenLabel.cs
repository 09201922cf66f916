/*
 * Shows the player's event_point balance in the attached text, refreshing on enable and whenever
 * the inventory reports a change to that item. Pressing the token hides the superstar preview
 * while an informational popup is open, and the popup's callback shows it again.
 */
using UnityEngine;
using UnityEngine.UI;

using IdleEngine.Helpers;

public class EventTokenLabel : MonoBehaviour {

	private Text text;
	void OnEnable () {
		text = this.GetComponent<Text>();
		InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
		// Calls the handler directly once, so the label is current before any change event
		// arrives.
		this.OnInventoryChanged("event_point", 0);
	}

	void OnDisable() {
		InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
	}

	public void OnInventoryChanged(string itemID, double delta) {
		if (itemID != "event_point") {
			return;
		}

		text.text = StringFormatter.FormatValueString(InventoryManager.instance.InventoryOfItem("event_point", false));
	}

	public void EventTokenPressed() {
		this.GetComponentInParent<EditSuperstarDialog>().preview.gameObject.SetActive(false);
		GameController.instance.GetGenericPopup().ShowDialog(
			I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/EditSuperstar/EventTokenPopupDetails"),
			I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/EditSuperstar/EventTokenPopupHeader"),
			false,
			(okay) => {
				this.GetComponentInParent<EditSuperstarDialog>().preview.gameObject.SetActive(true);
			});
	}
}
