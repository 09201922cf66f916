/*
 * Card panel for a currency grant: the name term is built from the grant's currency, and the
 * subtitle is a localized "plus X currency" line. Assigning the grant sets the subtitle term on
 * the amount label. Awake pointed that label's Localize component at OnLocalizeCardSubtitle, which
 * fills the amount and currency placeholders into the translation.
 */
using UnityEngine;
using IdleEngine.Modules;
using I2.Loc;
using IdleEngine.Helpers;

using UnityEngine.UI;

public class CurrencyPanel : CardPanel
{
	public Image cardImage;

	protected CurrencyGrant currencyGrant;

	[SerializeField]
	protected Text _amountLabel;
	public CurrencyGrant CurrencyGrant
	{
		get
		{
			return currencyGrant;
		}
		set
		{
			currencyGrant = value;
			if (_amountLabel != null)
            {
                // Setting the term makes the label localize again, which runs
                // OnLocalizeCardSubtitle against the newly stored grant.
                _amountLabel.GetComponent<Localize>().SetTerm(CardSubtitleTerm());
            }
		}
	}

	public Text amountLabel
	{
		get
		{
			return _amountLabel;
		}
	}

    protected override void Awake()
    {
	    base.Awake();
	    var localize = _amountLabel.GetComponent<Localize>();
        localize.LocalizeCallBack.Target = this;
        // The callback is looked up by this method name, so renaming OnLocalizeCardSubtitle breaks
        // the link.
        localize.LocalizeCallBack.MethodName = "OnLocalizeCardSubtitle";

	    if (cardImage == null)
	    {
		    cardImage = GetComponent<Image>();
	    }
    }

	public double Amount()
	{
		return currencyGrant.Amount;
	}

    public override string CardNameTerm()
    {

		return "General/Currency/" + currencyGrant.Currency;
    }

	public override string CardSubtitleTerm()
	{

		return "General/PlusXCurrency";
	}

    public override void OnLocalizeCardSubtitle()
    {
        // Without a grant, the translation keeps its placeholders unchanged.
        if (currencyGrant == null)
        {
            return;
        }

        string amount = StringFormatter.FormatValueString(currencyGrant.Amount);
        // The currency word uses the plural-aware term for the amount, so an amount of 1 and an
        // amount of 5 can resolve to different terms.
        string currency = LocalizationManager.GetTermTranslation(StringFormatter.GetTermForPlural("General/Currency/" + currencyGrant.Currency, currencyGrant.Amount));

        Localize.MainTranslation = Localize.MainTranslation.Replace("{[AMOUNT]}", amount).Replace("{[CURRENCY]}", currency);
    }

	public override object Model()
	{
		return currencyGrant;
	}
}
