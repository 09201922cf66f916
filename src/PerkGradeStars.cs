/*
 * Shows a perk's grade as a row of stars by fading full and empty star images, using the parent
 * PerkPanel's grade override when one is present. It refreshes on panel perk changes and on
 * upgrades of that perk, and hides itself in the PreviewShards state.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PerkGradeStars : MonoBehaviour
{
    [SerializeField]
	private List<Image> fullStars;
    [SerializeField]
    private List<Image> emptyStars;

    private PerkPanel owner;
    
    private void Awake() {
        owner = GetComponentInParent<PerkPanel>();
	}

    private void Start() {
        PerkManager.instance.OnPerkUpgraded += OnPerkUpgraded;
        owner.OnPerkChanged += OnPerkChanged;
        UpdateStars();
    }

    private void OnDestroy() {
        PerkManager.instance.OnPerkUpgraded -= OnPerkUpgraded;
        if (owner != null) {
            owner.OnPerkChanged -= OnPerkChanged;
        }
    }

    public void OnPerkUpgraded(Perk perk) {
        if (owner.Perk == perk) {
            UpdateStars();
        }
    }

    public void OnPerkChanged(Perk perk) {
        if (owner.State == PerkPanel.PerkState.PreviewShards) {
            // Deactivating leaves the event subscriptions in place; only OnDestroy removes them.
            gameObject.SetActive(false);
            return;
        }
        UpdateStars();
    }

    private void UpdateStars() {
        if (owner.Perk != null) {
            int grade = (owner.GradeOverride.HasValue) ? owner.GradeOverride.Value : owner.Perk.Grade;
			// Star i is full when i is below the grade, so grade 3 with five stars gives three
			// full and two empty. emptyStars needs at least as many entries as fullStars, and
			// every star needs a CanvasGroup.
			for (int i = 0; i < fullStars.Count; i++) {
				if (i < grade) {
					fullStars[i].GetComponent<CanvasGroup>().alpha = 1f;
					emptyStars[i].GetComponent<CanvasGroup>().alpha = 0f;
				} else {
					fullStars[i].GetComponent<CanvasGroup>().alpha = 0f;
					emptyStars[i].GetComponent<CanvasGroup>().alpha = 1f;
				}
			}
		}
	}
}
