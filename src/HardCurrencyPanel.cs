/*
 * A currency card fixed to gold. SetAmount builds a new gold grant and resets the subtitle term,
 * so the amount is localized again.
 */
using UnityEngine;
using I2.Loc;
using IdleEngine.Modules;
using IdleEngine.Helpers;

public class HardCurrencyPanel : CurrencyPanel
{
	public void SetAmount(double amount)
	{
        currencyGrant = new CurrencyGrant("gold", amount);

        if (_amountLabel != null)
        {
            _amountLabel.GetComponent<Localize>().SetTerm(CardSubtitleTerm());
        }
        
	}
}
