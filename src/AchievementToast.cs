/*
 * Shows a queued toast, one at a time, for each attained achievement and each completed objective.
 * The two event handlers only build a ToastData and enqueue it. Update starts the animation
 * coroutine only while the animator's object is inactive. The coroutine turns that object on,
 * waits out the current animator state, then turns it off, which lets Update take the next item.
 * Handlers are attached in Start and detached in OnDestroy through both managers' instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class AchievementToast : MonoBehaviour {
	const string ACHIEVEMENT_TITLE_TERM = "UI/Toasts/Achievement/Title";
	const string OBJECTIVE_TITLE_TERM = "UI/Toasts/Objective/Title";

	/// <summary>
	/// Holds what one toast shows: a title localization term, description text that is already
	/// resolved, and the icon.
	/// </summary>
	struct ToastData {
		public string titleTerm;
		public string description;
		public Sprite icon;
		public ToastData(string titleTerm, string description, Sprite icon) {
			this.titleTerm = titleTerm;
			this.description = description;
			this.icon = icon;
		}
	}

	[SerializeField] private Animator _toastAnimator = null;
	[SerializeField] private Localize _toastTitle = null;
	[SerializeField] private Text _toastText = null;
	[SerializeField] private Image _icon = null;
	[SerializeField] private Sprite[] _iconSprites = null;

	private Queue<ToastData> _pendingAchievements = new Queue<ToastData>();

	private void Start() {
		AchievementManager.instance.OnAchievementAttained += OnAchievementAttained;
		ObjectiveManager.instance.OnObjectiveCompleted += OnObjectiveCompleted;
	}

	private void OnDestroy() {
		AchievementManager.instance.OnAchievementAttained -= OnAchievementAttained;
		ObjectiveManager.instance.OnObjectiveCompleted -= OnObjectiveCompleted;
	}

	public void OnAchievementAttained(Achievement achievement) {
		string description = achievement.AttainedDescription();
		// Both handlers take the first sprite, so _iconSprites needs at least one element.
		Sprite icon = _iconSprites[0];
		_pendingAchievements.Enqueue(new ToastData(ACHIEVEMENT_TITLE_TERM, description, icon));
	}

	public void OnObjectiveCompleted(Objective objective) {
		string nameTerm = objective.GetNameTerm();
		string description = LocalizationManager.GetTermTranslation(nameTerm);
		// The translated objective name carries a "{[TARGET]}" placeholder, which is replaced by
		// the objective's target string.
		description = description.Replace("{[TARGET]}", objective.GetTarget());
		Sprite icon = _iconSprites[0];
		_pendingAchievements.Enqueue(new ToastData(OBJECTIVE_TITLE_TERM, description, icon));
	}

	private void Update() {
		// While a toast is showing, the animator's object is active, so queued items wait; at most
		// one item is dequeued per frame.
		if (_pendingAchievements.Count > 0 && !_toastAnimator.gameObject.activeInHierarchy) {
			StartCoroutine(AnimateToast(_pendingAchievements.Dequeue()));
		}
	}

	IEnumerator AnimateToast(ToastData data) {
		_toastTitle.SetTerm(data.titleTerm);
		_toastText.text = data.description;
		_icon.sprite = data.icon;

		_toastAnimator.gameObject.SetActive(true);

		// The wait is the length of the layer-0 state, read just after activation.
		yield return new WaitForSeconds(_toastAnimator.GetCurrentAnimatorStateInfo(0).length);
		_toastAnimator.gameObject.SetActive(false);
	}
}
