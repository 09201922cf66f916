/*
 * Shows the level of the combatant bound to the enclosing AlliedCombatantPanel in a Text on the
 * same object, and hides the label when that level is zero or below. It refreshes at Start and
 * when the panel switches combatant. It also refreshes when a level-up event names the shown
 * combatant, or when a prestige reports a reset.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantLevel : MonoBehaviour {
    Text text;
    AlliedCombatantPanel owner;

    void Awake() {
        text = GetComponent<Text>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    void Start() {
        TeammateManager.instance.OnTeammateLeveledUp += OnTeammateLeveledUp;
        PlayerManager.instance.OnPlayerLeveledUp += OnTeammateLeveledUp;
        PlayerManager.instance.OnPrestige += OnPrestige;
        owner.OnTeammateChanged += OnTeammateChanged;

        UpdateText();
    }

    void OnDestroy() {
        TeammateManager.instance.OnTeammateLeveledUp -= OnTeammateLeveledUp;
        PlayerManager.instance.OnPlayerLeveledUp -= OnTeammateLeveledUp;
        PlayerManager.instance.OnPrestige -= OnPrestige;
        owner.OnTeammateChanged -= OnTeammateChanged;
    }

    /// <summary>
    /// This handler receives both teammate and player level-up events, and the reference check
    /// ignores level-ups of other combatants.
    /// </summary>
    public void OnTeammateLeveledUp(IAlliedCombatant teammate) {
        if (owner.teammate == teammate) {
            UpdateText();
        }
    }

    public void OnTeammateChanged(IAlliedCombatant teammate) {
        UpdateText();
    }

    public void OnPrestige(bool reset) {
        if (reset) {
            UpdateText();
        }
    }

    void UpdateText() {
        if (owner.teammate == null) {
            return;
        }

        // Takes the level from the panel's teammateState, or from the combatant's own Level when
        // that state is null.
        int level = owner.teammateState != null ? owner.teammateState.Level : owner.teammate.Level;
        text.enabled = level > 0;
        if (text.enabled) {
            text.text = InventoryManager.instance.FormatValueString(level);
        }
    }
}
