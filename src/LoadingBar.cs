/*
 * Mirrors the progress of a parent LoadingScene as the fill amount of this Image and as a
 * percentage parameter in localized text.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

[RequireComponent(typeof(Image))]
public class LoadingBar : MonoBehaviour {
	private LoadingScene owner;
	
	private Image image;
	
	[SerializeField]
	private Text loadingText;

	// Use this for initialization
	void Awake () {
		owner = GetComponentInParent<LoadingScene>();
		
		image = GetComponent<Image>();
	}
	
	// Use this for initialization
	void Start () {
		owner.OnLoadProgressChanged += UpdateProgress;
		
		UpdateProgress(0.0f);
	}
	
	void OnDestroy() {
		owner.OnLoadProgressChanged -= UpdateProgress;
	}
	
	public void UpdateProgress(float loadProgress) {
		image.fillAmount = loadProgress;
		// P0 rounds to a whole percent, so 0.456 shows as 46 with the culture's percent sign.
		loadingText.GetComponent<LocalizationParamsManager>().SetParameterValue("PROGRESS", loadProgress.ToString("P0"));
	}
}
