/*
 * Coin card: SetAmount stores a "coin" CurrencyGrant and localizes the assigned amount label with
 * CardSubtitleTerm.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoftCurrencyPanel : CurrencyPanel
{

    public void SetAmount(double amount) {
        currencyGrant = new CurrencyGrant("coin", amount);

        if(_amountLabel != null) {
            _amountLabel.GetComponent<I2.Loc.Localize>().SetTerm(CardSubtitleTerm());
        }
    }
}
