/*
 * Shows or hides a badge for one BadgeManager location according to its item count, optionally
 * printing the count, and clears that count when an enclosing tab button is clicked. Start
 * subscribes and immediately syncs with the current count, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

public class Badge : MonoBehaviour {
	[SerializeField] BadgeManager.BadgeLocation location;
	[SerializeField] bool showItemCount;

	Text text;
	Animator animator;

	void Awake() {
		text = GetComponentInChildren<Text>();
		animator = GetComponent<Animator>();
	}

	private void Start() {
		BadgeManager.instance.OnBadgeChanged += OnBadgeChanged;
		OnBadgeChanged(location, BadgeManager.instance.GetItemCount(location));
		var tabButton = GetComponentInParent<TabButton>();
		if(tabButton != null) {
			tabButton.OnTabClicked += RemoveBadge;
		}
	}

	void OnDestroy() {
		BadgeManager.instance.OnBadgeChanged -= OnBadgeChanged;
	}

	public void OnBadgeChanged(BadgeManager.BadgeLocation location, int itemCount) {
        // Until the guide is finished, every badge is hidden, whatever location the notification
        // names.
        if (!GuideManager.instance.HasGuideFinished()) {
            gameObject.SetActive(false);
            return;
        }

		if(location == this.location) {
			gameObject.SetActive(itemCount > 0);
			if (showItemCount) {
				text.text = itemCount.ToString();
			}

			
			if(animator != null) {
				AnimatorStateInfo animState = animator.GetCurrentAnimatorStateInfo(0);
				// Restarts the current clip at a phase taken from global time, e.g. time 7.3 with
				// a 2-second clip gives 1.3 / 2 = 0.65, so all badges pulse in step.
				animator.Play(animState.fullPathHash, -1, Time.time % animState.length / animState.length);

			}
		}
    }

	public void RemoveBadge() {
		BadgeManager.instance.ClearItemCount(location);
	}
}
