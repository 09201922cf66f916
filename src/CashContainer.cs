/*
 * Finds the child coin label on Start and points any attached currency wiggler at coins.
 */
using UnityEngine;

public class CashContainer : CurrencyContainer {
	public Cash CashLabel
	{
		get;
		protected set;
	}

	void Start()
	{
		CashLabel = GetComponentInChildren<Cash>();
		CurrencyContainerWiggler wiggler = GetComponent<CurrencyContainerWiggler>();

		if (wiggler != null)
			wiggler.currencyID = "coin";
	}
}
