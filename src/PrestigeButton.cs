/*
 * Opens the prestige dialog from a button, and registers the button and its parent panel with the
 * guide system under fixed keys. Whether the button is interactable, and which label term it
 * shows, follow whether prestige is unlocked; this is checked each time the object is enabled.
 */
using IdleEngine;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class PrestigeButton : MonoBehaviour
{
    Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        GuideManager.instance.SetComponentForKey("PrestigeButton", this);
        GuideManager.instance.SetComponentForKey("PrestigePanel", transform.parent.gameObject);
    }

    private void Start()
    {
        // Awake normally caches the button; Start fetches it again if that failed.
        if (button == null)
        {
            button = GetComponent<Button>();
        }

        button.onClick.AddListener(() =>
        {
            var prestigeDialog = GameController.instance.prestigeDialog;
            // A handler is added on every click; the dialog drops its handlers once a load has
            // called them, so each load calls Present once.
            prestigeDialog.OnLoadComplete += (prestigeDialogObj) =>
            {
                prestigeDialogObj.GetComponent<PrestigeDialog>().Present(false);
            };
            prestigeDialog.LoadAndShow("Dialogs/Prestige/Title");
        });
    }

    private void OnEnable()
    {
        // This is checked only in OnEnable, so the button state stays as it was until the object
        // is disabled and enabled again.
        if (PlayerManager.instance.PrestigeUnlocked())
        {
            button.interactable = true;
            button.GetComponentInChildren<I2.Loc.Localize>().SetTerm("Panels/Wrestler/Tabs/Prestige/Button");
        }
        else
        {
            button.interactable = false;
            button.GetComponentInChildren<I2.Loc.Localize>().SetTerm("Panels/Wrestler/Tabs/Prestige/Locked");
        }
    }
}
