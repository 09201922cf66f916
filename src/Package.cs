/*
 * A store offering: category, display text, price, platform purchase ids, yield items, purchase
 * limits and counters. Packages sort by their Sort value. Expiry is either an absolute date or a
 * number of seconds after install, and the absolute date wins when both are set. Purchase counts
 * are held in three places: AmountPurchased and GlobalPurchased, which callers set, and an
 * achievement record keyed "package-" plus the identifier.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;


public class Package : IComparable<Package>
{
    public const string TIMED_PACKAGE_CATEGORY = "timed_package";
    public const string GOLD_PACKAGE_CATEGORY = "gold";
    public const string CARD_PACK_PACKAGE_CATEGORY = "card_pack";
    public const string EVENT_PACKAGE_SUBCATEGORY = "event_pack";
    public const string SPECIAL_DEAL_PACKAGE_SUBCATEGORY = "special_deal";

    public string Category { get; protected set; }
    public string Subcategory { get; protected set; }
    public string Identifier { get; protected set; }
    public string DisplayName { get; protected set; }
    public string Details { get; protected set; }
    public string IconName { get; protected set; }
    public string CostCurrency { get; protected set; }
    public double CostAmount { get; protected set; }
    public int BuyLimit { get; protected set; }
    public int GlobalLimit { get; protected set; }
    public long Revenue { get; protected set; }

    public string iosIAPIdentifier { get; protected set; }
    public string iosTrackingIdentifier { get; protected set; }

    public string gpIAPIdentifier { get; protected set; }
    public string gpTrackingIdentifier { get; protected set; }

    public Dictionary<string, double> Yield { get; protected set; }
    public Dictionary<string, string> YieldImages { get; protected set; }
    public Dictionary<string, string> YieldDescriptions { get; protected set; }

    public int Sort { get; protected set; }

    public string SashText { get; protected set; }
    public string SpecialType { get; protected set; }

    public string BonusText { get; protected set; }

    public bool Recommended { get; protected set; }

    public bool Nonconsumable { get; protected set; }

    /// <summary>
    /// Set by callers; no value means never purchased, which CanBeScheduled treats as schedulable.
    /// </summary>
    public Nullable<DateTime> LastPurchased { get; set; }
    public int AmountPurchased { get; set; }
    public int GlobalPurchased { get; set; }

    /// <summary>
    /// Absolute expiry; when set, Expiration uses it instead of relativeExpiration.
    /// </summary>
    private Nullable<DateTime> expires;
    /// <summary>
    /// Seconds after the install date; HasExpiration treats 0 or less as no relative expiry.
    /// </summary>
    private double relativeExpiration;

	/// <summary>
	/// Leaves the three yield dictionaries null, unlike the full constructor.
	/// </summary>
	public Package() {}

	public Package(string category , string subcategory , string identifier , string displayName , string details , string iconName ,
	               string costCurrency , double costAmount ,
	               long revenue ,
	               string iosIAPIdentifier , string iosTrackingIdentifier ,
	               string gpIAPIdentifier , string gpTrackingIdentifier ,
                   int sort , string sashText , string specialType , string bonusText , bool recommended , bool nonconsumable, int buyLimit, int globalLimit)
    {
        Category       = category;
        Subcategory    = subcategory;
        Identifier     = identifier;
        DisplayName    = displayName;
        Details        = details;
        IconName       = iconName;
        CostCurrency   = costCurrency;
        CostAmount     = costAmount;
        Revenue        = revenue;
        this.iosIAPIdentifier = iosIAPIdentifier;
        this.iosTrackingIdentifier = iosTrackingIdentifier;
        this.gpIAPIdentifier = gpIAPIdentifier;
        this.gpTrackingIdentifier = gpTrackingIdentifier;
        Sort           = sort;
        SashText        = sashText;
        SpecialType     = specialType;
        Recommended    = recommended;
        BonusText      = bonusText;
        Nonconsumable  = nonconsumable;
        BuyLimit       = buyLimit;
        GlobalLimit    = globalLimit;

        Yield         = new Dictionary<string, double>();
        YieldImages   = new Dictionary<string, string>();
        YieldDescriptions = new Dictionary<string, string>();
    }

    public override string ToString()
    {
        string str = "Package: " + Identifier + ", Yield:{";
        foreach (KeyValuePair<string, double> entry in Yield)
        {
            str = str + entry.Key + ": " + entry.Value + ",";
        }
        str += "}";

        return str;
    }

    public int CompareTo(Package package)
    {
        // Orders ascending by Sort; comparing with a null package throws.
        return Sort.CompareTo(package.Sort);
    }

    public bool IsIAP()
	{
		// IAP only on iOS or macOS with a non-empty iOS id, or on Android with a non-empty Google
		// Play id; every other platform returns false.
		return ((Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) && iosIAPIdentifier != null && iosIAPIdentifier.Length > 0) ||
			(Application.platform == RuntimePlatform.Android && gpIAPIdentifier != null && gpIAPIdentifier.Length > 0);
	}

	public double GetTimesPurchased()
	{
		return AchievementManager.instance.GetRecord("package-" + Identifier);
	}

	public double UpdateTimesPurchased()
    {
		// Adds 1 to the achievement record and returns whatever UpdateRecord returns.
		return AchievementManager.instance.UpdateRecord("package-" + Identifier, 1);
    }

    public void SetExpiration(DateTime expiration)
    {
        expires = expiration;
    }

    public void SetExpiration(double expiration)
    {
        relativeExpiration = expiration;
    }

    public bool HasExpiration()
    {
        return expires.HasValue || relativeExpiration > 0;
    }

    public string GetNameTerm()
    {
        return string.Format("Config/Packages/Name/{0}", Identifier);
    }

    public string GetDescriptionTerm()
    {
        return string.Format("Config/Packages/Description/{0}", Identifier);
    }

    public string GetYieldTerm(int index)
    {
        return string.Format("Config/Packages/Yield{0}/{1}", index, Identifier);
    }

    public DateTime Expiration()
    {
        if(expires.HasValue)
        {
            return expires.Value;
        }
        else
        {
            // With neither expiry set, relativeExpiration is 0 and this returns the install date
            // itself.
            return AchievementManager.instance.installDate.AddSeconds(relativeExpiration);
        }
    }

    public bool GlobalPurchaseLimitExceeded()
    {
        // A limit of 0 or less means there is no limit.
        return GlobalLimit > 0 && GlobalPurchased >= GlobalLimit;
    }

    public bool PurchaseLimitExceeded()
    {
        return BuyLimit > 0 && AmountPurchased >= BuyLimit;
    }

    public bool CanBeScheduled(DateTime start, DateTime end)
    {
        // True if never bought, if the start is earlier than the rounded last purchase time, or if
        // the global limit hasn't been reached.
        return !LastPurchased.HasValue || start < Scheduler.Round(LastPurchased.Value) || !GlobalPurchaseLimitExceeded();
    }

    public bool ContainsLootDrop()
    {
        return !string.IsNullOrEmpty(GetLootDrop());
    }

    public string GetLootDrop()
    {
        // Returns the first Yield key starting with "loot_drop-"; Dictionary key order is not
        // defined, so with several such keys the one returned is unspecified.
        List<string> keys = new List<string>(Yield.Keys);
        for(int i = 0; i < keys.Count; i++)
        {
            if(keys[i].StartsWith("loot_drop-"))
            {
                return keys[i];
            }
        }
        return null;
    }
}
