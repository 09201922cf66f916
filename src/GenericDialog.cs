/*
 * Wraps a panel with a title, header, close button and swappable content, and animates it in or
 * out while keeping DialogManager and BackButtonManager informed. Showing registers AnimateClose
 * as a back-button action, and hiding or disabling removes it; the dialog is tracked on Start and
 * removed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericDialog : MonoBehaviour {
	[SerializeField] private GameObject dialog;
	[SerializeField] private I2.Loc.Localize title;
	[SerializeField] private Button _closeButton;
	[SerializeField] private GameObject header;

	public Button closeButton { get { return _closeButton; } }

	private void Start() {
		SceneSingleton<DialogManager>.instance.TrackDialog(this);
	}

	private void OnEnable() {
		closeAfterIdle = true;
	}

	private void OnDisable() {
		Singleton<BackButtonManager>.instance.PopAction(AnimateClose);

		if (SceneSingleton<DialogManager>.instance != null) {
			SceneSingleton<DialogManager>.instance.HideDialog(gameObject);
		}
	}

	private void OnDestroy() {
		if (SceneSingleton<DialogManager>.instance != null) {
			SceneSingleton<DialogManager>.instance.RemoveDialog(this);
		}
	}

	public void SetDialogVisible(bool visible) {
		CanvasGroup cg = dialog.GetComponent<CanvasGroup>();
		AnimateObject(gameObject, dialog.transform, cg, visible);

		if (visible) {
			Singleton<BackButtonManager>.instance.PushAction(AnimateClose);
		} else {
			Singleton<BackButtonManager>.instance.PopAction(AnimateClose);
		}
	}

	private void AnimateClose() {
		SetDialogVisible(false);
	}

	public void Setup(Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta, Vector2 anchoredPosition, string titleTerm, bool showHeader) {
		RectTransform rt = (RectTransform)dialog.transform;
		rt.anchorMin = anchorMin;
		rt.anchorMax = anchorMax;
		rt.sizeDelta = sizeDelta;
		rt.anchoredPosition = anchoredPosition;

		header.SetActive(showHeader);
		closeButton.gameObject.SetActive(showHeader);

		if (showHeader) {
			SetTitle(titleTerm);
		}
	}

	public void SetTitle(string term) {
		title.SetTerm(term, null);
	}

	public void SetTitleText(string text) {
		// Text is upper-cased, unlike SetTitle, which takes a localization term.
		title.GetComponent<Text>().text = text.ToUpper();
	}

	public void ClearContent() {
		if (content != null) {
			Destroy(content);
			content = null;
			// Close-button listeners belong to the current content, so they are cleared with it;
			// with no content, nothing is removed.
			closeButton.onClick.RemoveAllListeners();
		}
	}

	public GameObject content { get; private set; }

	public void SetContent(GameObject content) {
		// Destroys any previous content before adopting the new object as a child of the panel.
		ClearContent();

		this.content = content;
		content.transform.SetParent(dialog.transform, false);
	}

	public bool closeAfterIdle { get; set; }

	/// <summary>
	/// Show: fades alpha from 0 to 1 and scales to 1.1 over 0.1 s, then back to 1 over the next 0.1
	/// s, enabling input only after the 0.2 s flow completes. Hide: blocks input, fades to 0 and
	/// shrinks to 0.9 over 0.1 s, then deactivates the object and resets alpha, interactable and
	/// scale so the next show starts from the normal state.
	/// </summary>
	public static void AnimateObject(GameObject gameObj, Transform trans, CanvasGroup cg, bool visible) {
		if (visible) {
			SceneSingleton<DialogManager>.instance.ShowDialog(gameObj);
			gameObj.SetActive(true);
			cg.alpha = 0;
			cg.interactable = false;
			var seq = new GoTweenFlow();
			seq.insert(0f, new GoTween(cg, 0.1f, new GoTweenConfig().floatProp("alpha", 1)));
			seq.insert(0f, new GoTween(trans, 0.1f, new GoTweenConfig().scale(1.1f)));
			seq.insert(0.1f, new GoTween(trans, 0.1f, new GoTweenConfig().scale(1f)));
			seq.setOnCompleteHandler((tween) => {
				cg.interactable = true;
			});
			seq.autoRemoveOnComplete = true;
			seq.play();
		} else {
			cg.interactable = false;
			var seq = new GoTweenFlow();
			seq.insert(0f, new GoTween(cg, 0.1f, new GoTweenConfig().floatProp("alpha", 0)));
			seq.insert(0f, new GoTween(trans, 0.1f, new GoTweenConfig().scale(0.9f)));
			seq.setOnCompleteHandler((tween) => {
				gameObj.SetActive(false);
				cg.interactable = true;
				cg.alpha = 1;
				trans.localScale = Vector3.one;
				SceneSingleton<DialogManager>.instance.HideDialog(gameObj);
			});
			seq.autoRemoveOnComplete = true;
			seq.play();
		}
	}
}
