/*
 * Builds the achievements screen and opens the platform achievements view. On start it picks the
 * platform icon, destroys any panels left in the list area and fills the area with one prefab
 * panel per achievement of type "normal". The button handler opens the native view when the local
 * user is signed in. Otherwise it tries native sign-in once and falls back to a localized error
 * popup.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementDialog : MonoBehaviour {
	[SerializeField]
	private Image _achievementPlatformIcon;
    [SerializeField]
    private Sprite _gcSprite;
    [SerializeField]
    private Sprite _gpSprite;

    [SerializeField]
    private GameObject _achievementPanelPrefab;
    [SerializeField]
    private RectTransform _achievementPanelArea;
	
	/// <summary>
	/// On iPhone the icon uses _gcSprite and on Android it uses _gpSprite; on any other platform
	/// the icon object is hidden.
	/// </summary>
	void Start() {
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            _achievementPlatformIcon.sprite = _gcSprite;
        } else if (Application.platform == RuntimePlatform.Android) {
            _achievementPlatformIcon.sprite = _gpSprite;
        } else {
            _achievementPlatformIcon.gameObject.SetActive(false);
        }

        //clear out anything left
        for(int i = _achievementPanelArea.childCount - 1; i >= 0; i--) {
            Destroy(_achievementPanelArea.GetChild(i).gameObject);
        }

        List<Achievement> normals = AchievementManager.instance.GetAchievementsByType("normal");

        for(int i = 0; i < normals.Count; i++) {
            GameObject panelObj = Instantiate(_achievementPanelPrefab);
            // Passing false keeps the prefab's local layout values instead of its world position,
            // so the panel area can lay out the new panel.
            panelObj.transform.SetParent(_achievementPanelArea, false);

            AchievementPanel panel = panelObj.GetComponent<AchievementPanel>();
            panel.SetAchievement(normals[i]);
        }
	}
	
	public void AchievementButtonClicked() {
        if (Social.localUser.authenticated) {
            AchievementManager.instance.ReportAllPlatformAchievements();
            Social.ShowAchievementsUI();
        } else {
            // If native sign-in was already attempted, the error popup is shown instead of
            // prompting again.
            if (BackendManager.attemptedNativePlatformAuth) {
                ShowPlatformError();
            } else {
                //First try to authenticate
                BackendManager.instance.AuthWithNativePlatform(delegate(bool result) {
                    if (result) {
                        //try to claim unclaimed device id
                        if (BackendManager.instance.loggedIn && BackendManager.instance.LinkedNativePlatformId() == null) {
                            BackendManager.instance.LinkGamePlatform(null, false);
                        }
                        AchievementManager.instance.ReportAllPlatformAchievements();
                        Social.ShowAchievementsUI();
                    } else {
                        ShowPlatformError();
                    }
                });
            }
        }
    }

    private void ShowPlatformError() {
        // Any platform other than iPhone gets the Google Play term. The translated name replaces
        // the {[PLATFORM]} placeholder in the locked message, and the popup's callback does
        // nothing.
        string platform = Application.platform == RuntimePlatform.IPhonePlayer ? "General/GameCenter" : "General/GooglePlay";
        string localizedPlatform = LocalizationManager.GetTermTranslation(platform);
        GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/Achievements/Locked").Replace("{[PLATFORM]}", localizedPlatform), false, delegate(bool result) {

        });
    }
}
