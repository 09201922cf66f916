/*
 * Shows a card subtitle: teammates get a colored combatant-type name set directly, and other
 * models get a localized term. Awake registers OnCardLocalize as the Localize callback, so each
 * localization pass notifies the current card.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;

public class CardSubtitle : MonoBehaviour
{
    private void Awake()
    {
        this._label = base.GetComponent<Text>();
        this._label.text = string.Empty;
        Localize component = this._label.GetComponent<Localize>();
        // The callback is found by method name, so renaming OnCardLocalize breaks this link
        // without any compile error.
        component.LocalizeCallBack.Target = this;
        component.LocalizeCallBack.MethodName = "OnCardLocalize";
    }

    public void SetCard(CardPanel card)
    {
        this._card = card;
        if (card == null)
        {
            this._label.text = string.Empty;
            return;
        }
        IdleEngine.Models.Teammate teammate = card.Model() as IdleEngine.Models.Teammate;
        if (teammate != null)
        {
            this._label.text = CombatantTypeLabel.ColoredCombatantNameString(teammate.GetCombatantType());
        }
        else {
            this._label.GetComponent<Localize>().SetTerm(this._card.CardSubtitleTerm(), null);
        }
    }

    public void OnCardLocalize()
    {
        // Null before the first SetCard or after SetCard(null).
        if (this._card != null)
        {
            this._card.OnLocalizeCardSubtitle();
        }
    }

    private Text _label;

    private CardPanel _card;
}
