/*
 * Sets a label's localization term to the card's name term, and clears the text before any card is
 * set or when SetCard gets null.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CardName : MonoBehaviour
{
    private void Awake()
    {
        this._label = base.GetComponent<Text>();
        this._label.text = string.Empty;
    }

    public void SetCard(CardPanel card)
    {
        this._card = card;
        if (card == null)
        {
            this._label.text = string.Empty;
        }
        else
        {
            this._label.GetComponent<Localize>().SetTerm(this._card.CardNameTerm(), null);
        }
    }

    private Text _label;

    private CardPanel _card;
}
