/*
 * Points the attached Localize component at the long description term for the parent PerkPanel's
 * perk. The term is a fixed prefix plus the perk's Identifier, and it updates when the panel's
 * perk changes.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PerkLongDescription : MonoBehaviour {
	private const string LONG_DESCRIPTION_PREFIX = "Config/Perks/LongDescription/";
	
	private Localize text;
	private PerkPanel owner;
	
	private void Awake() {
		this.text = GetComponent<Localize>();
		this.owner = GetComponentInParent<PerkPanel>();
	}

    private void Start() {
        owner.OnPerkChanged += OnPerkChanged;
        UpdateText();
    }

    private void OnDestroy() {
        owner.OnPerkChanged -= OnPerkChanged;
    }

    public void OnPerkChanged(Perk perk) {
        UpdateText();
    }

    private void UpdateText() {
        // With no perk, the previous term stays in place.
        if (owner.Perk != null) {
            text.SetTerm(LONG_DESCRIPTION_PREFIX + owner.Perk.Identifier);
        }
    }
}
