using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

[RequireComponent(typeof(Button))]
public class PerkUpgradeButton : MonoBehaviour {
	private PerkPanel _owner;
	private Button _button;
	
	private void Awake() {
		_owner = GetComponentInParent<PerkPanel>();
		_button = GetComponent<Button>();
	}

    void Start() {
        _owner.OnPerkChanged += Refresh;
        Refresh(_owner.Perk);
    }

    private void OnEnable() {
        Refresh(_owner.Perk);
    }

    private void OnDestroy() {
        _owner.OnPerkChanged -= Refresh;
    }

    public void Refresh(Perk perk) {
        // Enabled only for an unlocked perk holding at least the fragments the next grade needs;
        // disabled when no perk is assigned.
        _button.interactable = perk != null && perk.IsUnlocked() && perk.Fragments >= perk.FragmentsForNextGrade();
    }
	
	public void OnClick() {
        PerkManager.instance.UpgradePerk(_owner.Perk);
        // Refreshes right away because the upgrade may not raise OnPerkChanged on the owning
        // panel.
        Refresh(_owner.Perk);
	}
}
