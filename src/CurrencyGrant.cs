/// <summary>
/// An amount of one currency handed to the player, shown as a card.
/// </summary>
public class CurrencyGrant
{
    public string Currency { get; protected set; }
    public double Amount { get; protected set; }

    public CurrencyGrant(string currency, double amount)
    {
        Currency = currency;
        Amount = amount;
    }
}
