/*
 * Shows a "new" marker for one object, identified by a category and an identifier; identifiers are
 * resolved only for attire, through the parent AttirePanel. The identifier is cached on first
 * resolve, or replaced when the panel reports a new attire. Each time the badge is enabled it
 * syncs with BadgeManager, then locks itself and clears the object's new flag, so it stays visible
 * for this showing while the object is marked as seen. Disabling unlocks it again.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

public class NewBadge : MonoBehaviour {
	[SerializeField] BadgeManager.NewObjectCategory category;

	string identifier;
	Text text;
	Animator animator;

	/// <summary>
	/// While true, change notifications are ignored, so clearing the new flag cannot hide the badge
	/// during this showing.
	/// </summary>
	bool lockState = false;

	void Awake() {
		text = GetComponentInChildren<Text>();
		animator = GetComponent<Animator>();

		if(category == BadgeManager.NewObjectCategory.Attire) {
			var attirePanel = GetComponentInParent<AttirePanel>();
			if (attirePanel != null) {
				attirePanel.OnAttireSet += OnAttireSet;
			}
		}
	}

	private void Start() {
		BadgeManager.instance.OnNewObjectChanged += OnNewObjectChanged;
	}

	void OnEnable() {
		// Without a resolvable identifier, enabling neither syncs nor clears anything.
		if (GetIdentifier() != null) {
			OnNewObjectChanged(category, GetIdentifier());
			// Locks this badge so it won't be removed while things are animating
			lockState = true;
			RemoveBadge();
		}
	}

	void OnDisable() {
		// Unlocks it
		lockState = false;
	}

	void OnDestroy() {
		BadgeManager.instance.OnNewObjectChanged -= OnNewObjectChanged;
	}

	/// <summary>
	/// Only the Attire category resolves here; other categories stay null unless OnAttireSet
	/// supplied an identifier.
	/// </summary>
	string GetIdentifier() {
		if(identifier != null) {
			return identifier;
		}
		if (category == BadgeManager.NewObjectCategory.Attire) {
			var attirePanel = GetComponentInParent<AttirePanel>();
			if (attirePanel != null) {
				Attire attire = attirePanel.Model() as Attire;
				if(attire != null) {
					identifier = attire.identifier;
					return identifier;
				}
			}
		}
		return null;
	}

	public void OnAttireSet(Attire attire) {
		// Replaces the cached identifier, so a reused panel's badge follows its new attire.
		identifier = attire.identifier;
		OnNewObjectChanged(category, identifier);
	}

	public void OnNewObjectChanged(BadgeManager.NewObjectCategory cat, string identifier) {
		if (lockState) {
			return;
		}
		// Only a notification for this exact category and identifier changes visibility.
		if (cat == category && GetIdentifier() == identifier) {
			gameObject.SetActive(BadgeManager.instance.IsNewObject(cat, identifier));

			if (animator != null) {
				AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo(0);
				// Uses the same time-based phase as Badge, so all badges pulse in step.
				animator.Play(animState.fullPathHash, -1, Time.time % animState.length / animState.length);

			}
		}
    }

	public void RemoveBadge() {
		// Nothing is cleared while the identifier is unknown.
		if(GetIdentifier() != null) {
			BadgeManager.instance.ClearNewObject(category, GetIdentifier());
		}
	}
}
