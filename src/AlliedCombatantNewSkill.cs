/*
 * On HUD panels, shows this Text in place of the power icon label when the combatant's next
 * passive skill can be bought now. That means its grade and level requirements are met and current
 * coins cover its cost. The check runs every frame in Update, as well as at Start, on a combatant
 * change and on an unlock matching this combatant's identifier.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantNewSkill : MonoBehaviour {
    Text text;
    AlliedCombatantPanel owner;

    [SerializeField]
    IconLabel powerIconLabel;

    void Awake() {
        text = GetComponent<Text>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    void Start() {
        PassiveSkillManager.instance.OnPassiveSkillUnlocked += OnPassiveSkillUnlocked;
        owner.OnTeammateChanged += OnTeammateChanged;
        UpdateText();
    }

    void OnDestroy() {
        PassiveSkillManager.instance.OnPassiveSkillUnlocked -= OnPassiveSkillUnlocked;
        owner.OnTeammateChanged -= OnTeammateChanged;
    }

    void Update() {
        UpdateText();
    }

    public void OnPassiveSkillUnlocked(PassiveSkill skill) {
        if (owner != null && owner.teammate != null && skill.TeammateId.Equals(owner.teammate.Identifier)) {
            UpdateText();
        }
    }

    public void OnTeammateChanged(IAlliedCombatant teammate) {
        UpdateText();
    }

    void UpdateText() {
        // Outside the HUD, or with no combatant, nothing is changed, so the text and icon keep
        // whatever state they already had.
        if (owner != null && owner.teammate != null && owner.location == AlliedCombatantPanel.Location.HUD) {
            PassiveSkill skill = owner.teammate.NextPassiveSkill();
            if (skill != null &&
                owner.teammate.Grade >= skill.GradeRequired && 
                owner.teammate.Level >= skill.LevelRequired &&
                InventoryManager.instance.CurrentCoins(true) >= skill.Cost) {
                    text.enabled = true;
                    powerIconLabel.gameObject.SetActive(false);
            } else {
                text.enabled = false;
                powerIconLabel.gameObject.SetActive(true);
            }
        }
    }
}
