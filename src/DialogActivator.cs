/*
 * Hides its own GameObject while a dialog is shown and shows it again when the dialog closes.
 * Start waits frame by frame until the DialogManager exists and the Prewarmer reports a progress
 * of 1 before subscribing.
 */
using UnityEngine;
using System.Collections;

public class DialogActivator : MonoBehaviour {

    IEnumerator Start() {
        while (SceneSingleton<DialogManager>.instance == null || SceneSingleton<Prewarmer>.instance.progress < 1) {
            yield return null;
        }

        SceneSingleton<DialogManager>.instance.OnShowDialog += OnShowDialog;
        SceneSingleton<DialogManager>.instance.OnHideDialog += OnHideDialog;
    }

    void OnDestroy() {
        if (SceneSingleton<DialogManager>.instance != null) {
            SceneSingleton<DialogManager>.instance.OnShowDialog -= OnShowDialog;
            SceneSingleton<DialogManager>.instance.OnHideDialog -= OnHideDialog;
        }
    }

    public void OnShowDialog(GameObject dialog) {
        // The handlers stay subscribed while the object is inactive, so OnHideDialog can switch it
        // back on.
        gameObject.SetActive(false);
    }

    public void OnHideDialog(GameObject dialog) {
        gameObject.SetActive(true);
    }

}
