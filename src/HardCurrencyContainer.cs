/*
 * Finds the gold text child on start and, if a wiggler component is present, ties that wiggler to
 * the gold currency.
 */
using UnityEngine;
using UnityEngine.UI;

using IdleEngine;
using IdleEngine.Modules;

public class HardCurrencyContainer : CurrencyContainer
{
	public HardCurrencyText CurrencyText { get; protected set; }

	void Start () 
	{
		CurrencyText = GetComponentInChildren<HardCurrencyText>();
		var currencyBoounce = GetComponent<CurrencyContainerWiggler>();
		if (currencyBoounce != null)
		{
			currencyBoounce.currencyID = "gold";
		}
	}
}
