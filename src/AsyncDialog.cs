/*
 * Shows a content prefab inside the scene's shared generic dialog, loading and instantiating the
 * prefab asynchronously on first use and reusing that instance afterwards; a second component
 * returns finished particle effects to the object pool. LoadAndShow runs the coroutine on the
 * DialogManager so it can yield. The coroutine lays out the dialog, clears content that belongs to
 * anything else, loads if needed, fires the one-shot load callback, then activates the content.
 * isLoading stays true for that whole span, so isShowing reports true even before the content
 * exists.
 */
using System.Collections;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

[System.Serializable]
public class AsyncDialog {
	public GameObject gameObject { get; private set; }

	[SerializeField] Vector2 _anchorMin;
	[SerializeField] Vector2 _anchorMax;
	[SerializeField] Vector2 _sizeDelta;
	[SerializeField] Vector2 _anchoredPosition;

	[SerializeField] string _resourcePath;

	[TermsPopup]
	[SerializeField] string _titleTerm;

	[SerializeField] bool _showHeader = true;

	/// <summary>
	/// Invoked with the content instance when the next show completes, after which every subscriber
	/// is dropped, so listeners must re-subscribe for each show.
	/// </summary>
	public event System.Action<GameObject> OnLoadComplete;

	public bool isLoading { get; private set; }
	public bool isLoaded { get { return gameObject != null; } }
	public bool isShowing { get { return isLoading || (isLoaded && gameObject.activeInHierarchy); } }

	public void SetInstance(GameObject gameObject) {
		this.gameObject = gameObject;
	}

	public void LoadAndShow(string titleOverride=null) {
		SceneSingleton<DialogManager>.instance.StartCoroutine(LoadAndShowCoroutine(titleOverride));
	}

	private IEnumerator LoadAndShowCoroutine(string titleOverride=null) {
		isLoading = true;

		var dialog = SceneSingleton<DialogManager>.instance.genericDialog;
		dialog.Setup(_anchorMin, _anchorMax, _sizeDelta, _anchoredPosition, titleOverride ?? _titleTerm, _showHeader);

		// The shared dialog's content is kept when it is already this dialog's instance; any other
		// content is cleared first.
		if (gameObject != dialog.content) {
			dialog.ClearContent();
		}

		dialog.SetDialogVisible(true);

		if (gameObject == null) {
			var asset = Singleton<BackendManager>.instance.LoadAssetAsync<GameObject>(_resourcePath);
			yield return asset;
			// The source asset is deactivated before cloning, so the clone starts inactive and
			// only becomes active at the end, after OnLoadComplete has run.
			asset.asset.SetActive(false);
			gameObject = GameObject.Instantiate(asset.asset);
			dialog.SetContent(gameObject);

		}

		if (OnLoadComplete != null) {
			OnLoadComplete(gameObject);
			OnLoadComplete = null;
		}

		gameObject.SetActive(true);

		isLoading = false;
	}
}

public class AutoRecycleParticles : MonoBehaviour {

	private ParticleSystem _particles;
	void Awake() {
		_particles = GetComponent<ParticleSystem>();
	}

	void OnEnable() {
		StartCoroutine(CheckIfAlive());
	}

	IEnumerator CheckIfAlive() {
		while(true) {
			// The loop itself never ends; Unity stops it only when this object is disabled or
			// destroyed, and each OnEnable starts a fresh poll.
			yield return new WaitForSeconds(0.5f);
			// Passing true includes child particle systems, so the object is recycled only when
			// none of them has live particles.
			if (!_particles.IsAlive(true)) {
				Singleton<ObjectPool>.instance.Recycle(gameObject);
			}
		}
    }
}
