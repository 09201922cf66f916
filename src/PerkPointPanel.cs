/*
 * Perk-point card: SetAmount stores a "perk_point" CurrencyGrant and localizes the assigned amount
 * label with CardSubtitleTerm.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerkPointPanel : CurrencyPanel
{

    public void SetAmount(double amount) {
        currencyGrant = new CurrencyGrant("perk_point", amount);

        if(_amountLabel != null) {
            _amountLabel.GetComponent<I2.Loc.Localize>().SetTerm(CardSubtitleTerm());
        }
    }
}
