/*
 * Shows or hides its object to match an EnvironmentManager feature, refreshing at start and each
 * time the fade overlay reaches black.
 */
using UnityEngine;
using IdleEngine.Modules;

public class EnvironmentFeature : MonoBehaviour {
	[SerializeField]
	private bool _showWhenFeatureDisabled;
	[SerializeField]
	private EnvironmentManager.Feature _feature = EnvironmentManager.Feature.Cage;

	void Start() {
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut += OnFadedOut;
		OnFadedOut();
	}

	void OnDestroy() {
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut -= OnFadedOut;
	}

	public void OnFadedOut() {
		// XOR flips the result when _showWhenFeatureDisabled is set: the object shows when the
		// feature is on and the flag is off, or when the feature is off and the flag is on.
		gameObject.SetActive(Singleton<EnvironmentManager>.instance.GetFeatureActive(_feature) ^ _showWhenFeatureDisabled);
	}
}
