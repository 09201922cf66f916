/*
 * Holds one logged item spend and turns it into a string-keyed dictionary for JSON and back; time
 * is written in round-trip "O" form with invariant culture and parsed with RoundtripKind, so its
 * DateTime kind survives the trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One spend of an item whose use is logged: how much and when.
/// </summary>
public class ItemUseLog
{
    public string itemID;
    public double amount;
    public DateTime time;

    public ItemUseLog(string itemID, double amount, DateTime time)
    {
        this.itemID = itemID;
        this.amount = amount;
        this.time = time;
    }

    public Dictionary<string, object> ToJsonDict()
    {
        return new Dictionary<string, object>
        {
            { "item_id", itemID },
            { "amount", amount },
            { "time", time.ToString("O", CultureInfo.InvariantCulture) },
        };
    }

    public static ItemUseLog FromJsonDict(IDictionary<string, object> dict)
    {
        return new ItemUseLog((string)dict["item_id"],
            Convert.ToDouble(dict["amount"], CultureInfo.InvariantCulture),
            DateTime.Parse((string)dict["time"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
    }
}
