/*
 * Keeps a name label, and an optional InputField on the same object, in step with the combatant of
 * the enclosing AlliedCombatantPanel. It re-reads the name at Start, when the combatant changes
 * and when the player name changes.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantName : MonoBehaviour {
    Text text;
    InputField inputField;
    AlliedCombatantPanel owner;

    void Awake() {
        text = GetComponent<Text>();
        inputField = GetComponent<InputField>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    void Start() {
        PlayerManager.instance.OnPlayerNameChanged += OnPlayerNameChanged;
        owner.OnTeammateChanged += OnTeammateChanged;
        SetName();
    }

    void OnDestroy() {
        PlayerManager.instance.OnPlayerNameChanged -= OnPlayerNameChanged;
        owner.OnTeammateChanged -= OnTeammateChanged;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate) {
        SetName();
    }

    public void OnPlayerNameChanged(string name) {
        SetName();
    }

    void SetName() {
        if (owner.teammate == null) {
            // With no combatant the label is blanked and the input field keeps its current text.
            text.text = string.Empty;   
        } else {
            string newText = owner.teammate.GetNameTerm();
            // The label text comes from the term of a Localize component on the same object, not
            // from Name; only the input field shows the raw Name.
            text.GetComponent<Localize>().SetTerm(newText);
            if (inputField != null) {
                inputField.text = owner.teammate.Name;
            }
        }
    }

    public void ChangeName(string newName) {
        // Only forwards the name; the label refreshes when OnPlayerNameChanged fires.
        PlayerManager.instance.SetPlayerName(newName);
    }
}
