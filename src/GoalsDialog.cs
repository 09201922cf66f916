/*
 * Drives the goals dialog's achievements button and its explanation popup. Start labels the button
 * for the running platform. A click reports all achievements and opens the platform achievements
 * UI, signing in first when needed. While enabled, the dialog is registered with the guide under
 * the key GoalsDialog.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class GoalsDialog : MonoBehaviour
{
	[SerializeField]
	private IconLabel _achievementPlatformIconLabel = null;
	[SerializeField]
	private Sprite _gcSprite = null;
	[SerializeField]
	private Sprite _gpSprite = null;
	[SerializeField]
	private HardCurrencyContainer _hardCurrencyContainer = null;

	/// <summary>
	/// Read-only access to the hard currency container set in the inspector.
	/// </summary>
	public HardCurrencyContainer hardCurrencyContainer
	{
		get
		{
			return _hardCurrencyContainer;
		}
	}

	void Start()
	{
		_achievementPlatformIconLabel.text.color = Color.white;
		// iPhone uses the Game Center icon and term, Android uses the Google Play ones, and other
		// platforms hide the icon and use a generic term.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			_achievementPlatformIconLabel.icon.gameObject.SetActive (true);
			_achievementPlatformIconLabel.icon.sprite = _gcSprite;
			_achievementPlatformIconLabel.text.GetComponent<I2.Loc.Localize> ().SetTerm ("General/GameCenter");
		} else if (Application.platform == RuntimePlatform.Android) {
			_achievementPlatformIconLabel.icon.gameObject.SetActive(true);
			_achievementPlatformIconLabel.icon.sprite = _gpSprite;
			_achievementPlatformIconLabel.text.GetComponent<I2.Loc.Localize>().SetTerm("General/GooglePlay");
		} else {
			_achievementPlatformIconLabel.icon.gameObject.SetActive(false);
			_achievementPlatformIconLabel.text.GetComponent<I2.Loc.Localize>().SetTerm("Dialogs/Achievements/PlatformButton");
		}
	}

	public void AchievementButtonClicked()
	{
		if (Social.localUser.authenticated) {
			AchievementManager.instance.ReportAllPlatformAchievements ();
			Social.ShowAchievementsUI();
		} else if (BackendManager.attemptedNativePlatformAuth) {
			ShowPlatformError();
		} else {
			// Attempt a login.
			BackendManager.instance.AuthWithNativePlatform(delegate(bool result) {
				if (result) {
					// After a successful sign-in, a backend session that has no linked native
					// platform id gets linked to this platform.
					if (BackendManager.instance.loggedIn && BackendManager.instance.LinkedNativePlatformId() == null) {
						// Link the account with the current platform's id.
						BackendManager.instance.LinkGamePlatform(null, false);
					}
					AchievementManager.instance.ReportAllPlatformAchievements ();
					Social.ShowAchievementsUI();
				} else {
					ShowPlatformError();
				}
			});
		}
	}

	void ShowPlatformError() {
		// Any platform other than iPhone is named Google Play in the error.
		string platformIdTerm = Application.platform == RuntimePlatform.IPhonePlayer ? "General/GameCenter" : "General/GooglePlay";
		string platformName = I2.Loc.LocalizationManager.GetTermTranslation(platformIdTerm);
		// The {[PLATFORM]} placeholder in the locked message is replaced with the translated
		// platform name.
		GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/Achievements/Locked").Replace("{[PLATFORM]}", platformName), false, delegate (bool obj) {});
	}

	void OnEnable () {
		GuideManager.instance.SetComponentForKey("GoalsDialog", this);
	}

	void OnDisable () {
		GuideManager.instance.RemoveComponentForKey("GoalsDialog");
	}

	public void ExplainObjectives()
	{
		GameController.instance.GetGenericPopup ().ShowDialog (I2.Loc.LocalizationManager.GetTermTranslation ("Dialogs/Achievements/RockExplanation"), I2.Loc.LocalizationManager.GetTermTranslation ("Dialogs/Achievements/RockExplanationHeader"), false);
	}
}
