/*
 * Tracks open dialogs, and when the first one opens it shows a half-resolution screenshot from a
 * dedicated camera as a backdrop and disables the HUD raycaster so the HUD beneath ignores input.
 * ShowDialog and HideDialog are called around each dialog's display; they also set whether the
 * ratings prompt listens and raise the show and hide events. Dialogs register through TrackDialog
 * and RemoveDialog, and certain game controller dialogs, guide dialogs and bottom menu tabs also
 * count as showing.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

using IdleEngine.Modules;

[ExecuteInEditMode]
public class DialogManager : SceneSingleton<DialogManager>
{
    [SerializeField]
    GenericDialog _emptyGenericDialog;

    public GenericDialog genericDialog
    {
        get
        {
            return _emptyGenericDialog;
        }
    }

    Texture2D _screenshotTexture;
    Sprite _screenshotSprite;

    List<GenericDialog> _dialogs = new List<GenericDialog>();

    public event Action OnWillTakeScreenshot;

    [SerializeField]
    Image _screenshotImage;
    [SerializeField]
    Image _screenshotBackground;

    [SerializeField]
    Camera _screenshotCamera;

    [SerializeField]
    GraphicRaycaster _hudRaycaster;

    public event Action<GameObject> OnShowDialog;
    public event Action<GameObject> OnHideDialog;

    protected override void Awake() {
        base.Awake();

        int widthRescale = 2;
        // Each dimension is halved, e.g. a 1920x1080 screen gives a 960x540 texture; the sprite
        // covers the whole texture with its pivot at the centre.
        _screenshotTexture = new Texture2D(Screen.width / widthRescale, Screen.height / widthRescale);
        _screenshotSprite = Sprite.Create(
            _screenshotTexture,
            new Rect(0, 0, Screen.width / widthRescale, Screen.height / widthRescale),
            new Vector2(0.5f, 0.5f));

        _screenshotImage.sprite = _screenshotSprite;
        _screenshotImage.gameObject.SetActive(false);

        _screenshotBackground.gameObject.SetActive(false);
    }

    /// <summary>
    /// The texture and sprite are created at runtime in Awake, so they are destroyed explicitly
    /// along with the manager.
    /// </summary>
    void OnDestroy() {
        Destroy(_screenshotSprite);
        Destroy(_screenshotTexture);
    }

    public void TrackDialog(GenericDialog dialog) {
        _dialogs.Add(dialog);
    }

    public void RemoveDialog(GenericDialog dialog) {
        _dialogs.Remove(dialog);
    }
    
    /// <summary>
    /// Only dialogs flagged closeAfterIdle are deactivated and except stays open; the bottom menu
    /// tab is dismissed in every case.
    /// </summary>
    public void CloseAllDialogs(GenericDialog except = null) {
        for (int i = 0; i < _dialogs.Count; i++) {
            if (_dialogs[i] != except && _dialogs[i].closeAfterIdle) {
                _dialogs[i].gameObject.SetActive(false);
            }
        }

        BottomMenu.instance.DismissTab();
    }

    /// <summary>
    /// True if any tracked dialog is active, or the idle currency, daily reward or post-prestige
    /// dialog, or a guide character dialog when includeGuides is set, or any bottom menu tab.
    /// </summary>
    public bool IsAnyDialogShowing(bool includeGuides = true) {
        for (int i = 0; i < _dialogs.Count; i++) {
            if (_dialogs[i].gameObject.activeInHierarchy) {
                return true;
            }
        }

        if(GameController.instance.idleCurrencyDialog.isActiveAndEnabled) {
            return true;
        }

        if (GameController.instance.dailyRewardDialog.isActiveAndEnabled)
        {
            return true;
        } 

        if (GameController.instance.postPrestigeDialog.isActiveAndEnabled) {
            return true;
        }   

        if(includeGuides && GuideManager.instance.GetActiveCharacterDialog() != null) {
            return true;
        }

        return BottomMenu.instance.ActiveTab() != BottomMenu.Tab.None;
    }

    public bool IsAnyDialogShowingOrQueued() {
        return IsAnyDialogShowing() || EncounterManager.instance.HasQueuedDialogs();
    }

    /// <summary>
    /// The backdrop is captured only when nothing else is showing, so this must run before the new
    /// dialog becomes active, or the check sees it and skips the screenshot. Guides are left out of
    /// this check, so an open guide does not stop the capture.
    /// </summary>
    public void ShowDialog(GameObject dialog) {
        if (!IsAnyDialogShowing(false)) {
            // Listeners are notified before the capture so they can adjust the scene first.
            if (OnWillTakeScreenshot != null) {
                OnWillTakeScreenshot();
            }

            TakeScreenshot();
            _screenshotImage.gameObject.SetActive(true);
            _screenshotBackground.gameObject.SetActive(true);

            _hudRaycaster.enabled = false;
        }

        RatingsPromptManager.instance.ShouldListen = !IsAnyDialogShowing();

        if (OnShowDialog != null) {
            OnShowDialog(dialog);
        }
    }

    /// <summary>
    /// Counterpart of ShowDialog: call it once the dialog is inactive, so that when nothing else is
    /// showing the backdrop is removed and HUD input is restored.
    /// </summary>
    public void HideDialog(GameObject dialog) {
        if (!IsAnyDialogShowing(false)) {
            _screenshotImage.gameObject.SetActive(false);
            _screenshotBackground.gameObject.SetActive(false);

            _hudRaycaster.enabled = true;
        }

        RatingsPromptManager.instance.ShouldListen = !IsAnyDialogShowing();

        if (OnHideDialog != null) {
            OnHideDialog(dialog);
        }
    }

    /// <summary>
    /// Renders the screenshot camera into a temporary render texture of the screenshot's size and
    /// reads the pixels back through RenderTexture.active. It then restores the previously active
    /// texture, clears the camera's target and releases the temporary texture.
    /// </summary>
    public void TakeScreenshot() {
        RenderTexture rt = RenderTexture.GetTemporary(_screenshotTexture.width, _screenshotTexture.height, 0);

        _screenshotCamera.targetTexture = rt;
        _screenshotCamera.Render();

        RenderTexture prevRT = RenderTexture.active;
        RenderTexture.active = rt;
        _screenshotTexture.ReadPixels(new Rect(0, 0, _screenshotTexture.width, _screenshotTexture.height), 0, 0);
        _screenshotTexture.Apply();

        RenderTexture.active = prevRT;

        _screenshotCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(rt);
    }
}
