/*
 * Writes the grade number of the parent PerkPanel's perk into the attached Text. It refreshes when
 * the panel's perk changes or when PerkManager reports an upgrade of that perk.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PerkGrade : MonoBehaviour {
	private Text text;
	private PerkPanel owner;
	
	private void Awake() {
		this.text = GetComponent<Text>();
		this.owner = GetComponentInParent<PerkPanel>();
	}

    private void Start() {
        PerkManager.instance.OnPerkUpgraded += OnPerkUpgraded;
        owner.OnPerkChanged += OnPerkChanged;
        UpdateText();
    }

    private void OnDestroy() {
        PerkManager.instance.OnPerkUpgraded -= OnPerkUpgraded;
        if (owner != null) {
            owner.OnPerkChanged -= OnPerkChanged;
        }
    }

    public void OnPerkUpgraded(Perk perk) {
        if (owner.Perk == perk) {
            UpdateText();
        }
    }

    public void OnPerkChanged(Perk perk) {
        UpdateText();
    }

    private void UpdateText() {
        // It reads the perk's own Grade, not the panel's GradeOverride, and leaves the text
        // unchanged when no perk is set.
        if (owner.Perk != null) {
            text.text = owner.Perk.Grade.ToString();
        }
    }
}
