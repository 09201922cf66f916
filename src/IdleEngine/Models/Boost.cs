/*
 * Holds one boost's data and its conversions. FromCSVDict builds a boost from a config sheet row,
 * ToJsonDict and FromJsonDict round-trip it through save data, and the copy constructor duplicates
 * every field. EffectiveAmount scales instant boosts through BoostManager's per-constant
 * multiplier providers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    /// <summary>
    /// A change to one constant. Duration 0 is instant (paid once into the inventory item named by
    /// Constant), above 0 it lasts that many seconds, below 0 it lasts until cancelled.
    /// </summary>
    public class Boost
    {
        public string Constant { get; set; }
        public double Amount { get; set; }
        public double Duration { get; set; }
        /// <summary>
        /// Only the copy constructor and FromJsonDict set this here; time is counted elsewhere.
        /// </summary>
        public double TimeElapsed { get; set; }
        public string Category { get; set; }
        public string Identifier { get; set; }
        public string ScopeCategory { get; set; }
        public string ScopeIdentifier { get; set; }
        /// <summary>
        /// Defaults to true, and both the CSV reader and the JSON reader override it only when a
        /// value is present.
        /// </summary>
        public bool ClearOnPrestige { get; set; } = true;
        public bool DoNotSave { get; set; }

        /// <summary>
        /// The default duration of -1 makes the boost last until cancelled.
        /// </summary>
        public Boost(double amount, string constant, double duration = -1)
        {
            Amount = amount;
            Constant = constant;
            Duration = duration;
        }

        /// <summary>
        /// TimeElapsed is copied too, so the copy keeps the original's progress through its
        /// duration.
        /// </summary>
        public Boost(Boost other)
        {
            Constant = other.Constant;
            Amount = other.Amount;
            Duration = other.Duration;
            TimeElapsed = other.TimeElapsed;
            Category = other.Category;
            Identifier = other.Identifier;
            ScopeCategory = other.ScopeCategory;
            ScopeIdentifier = other.ScopeIdentifier;
            ClearOnPrestige = other.ClearOnPrestige;
            DoNotSave = other.DoNotSave;
        }

        /// <summary>
        /// An instant boost whose constant has a multiplier provider (e.g. "coin": the reward for
        /// one knockout) is worth Amount times that; any other boost is worth Amount.
        /// </summary>
        public double EffectiveAmount()
        {
            Func<double> provider;
            // Only an exactly zero duration counts as instant, and a null Constant skips the
            // provider lookup. Amount 3 with a provider returning 50 is worth 150.
            if (Duration == 0d && Constant != null
                && BoostManager.instance.InstantBoostMultiplierProviders.TryGetValue(Constant, out provider))
            {
                return Amount * provider();
            }
            return Amount;
        }

        public void UpdateAmount(double amount)
        {
            Amount = amount;
        }

        public double TimeRemaining()
        {
            // Duration 30 with 12 elapsed leaves 18. For instant or until-cancelled boosts the
            // result is 0 or negative and has no countdown meaning.
            return Duration - TimeElapsed;
        }

        /// <summary>
        /// Reads the columns prefix + constant, amount, duration, category, identifier,
        /// scope_category, scope_identifier, clear_on_prestige. Only constant and amount are
        /// required; an empty duration makes the boost last until cancelled.
        /// </summary>
        public static Boost FromCSVDict(Dictionary<string, string> lineDict, string prefix = "")
        {
            // A missing column and an empty cell are treated alike and both give null.
            Func<string, string> col = name =>
            {
                string value;
                return lineDict.TryGetValue(prefix + name, out value) && !string.IsNullOrEmpty(value) ? value : null;
            };

            string duration = col("duration");
            // Invariant culture makes "1.5" parse the same under any device locale. A row with no
            // amount makes double.Parse throw, while a missing constant simply stays null.
            Boost boost = new Boost(double.Parse(col("amount"), CultureInfo.InvariantCulture), col("constant"),
                duration != null ? double.Parse(duration, CultureInfo.InvariantCulture) : -1);
            boost.Category = col("category");
            boost.Identifier = col("identifier");
            boost.ScopeCategory = col("scope_category");
            boost.ScopeIdentifier = col("scope_identifier");
            if (col("clear_on_prestige") != null)
            {
                // bool.Parse accepts "true" or "false" in any case; any other text throws.
                boost.ClearOnPrestige = bool.Parse(col("clear_on_prestige"));
            }
            return boost;
        }

        public Dictionary<string, object> ToJsonDict()
        {
            // The six core keys are always written. The optional strings are written only when
            // non-null, and FromJsonDict reads them back as null when absent.
            var dict = new Dictionary<string, object>
            {
                { "constant", Constant },
                { "amount", Amount },
                { "duration", Duration },
                { "time_elapsed", TimeElapsed },
                { "clear_on_prestige", ClearOnPrestige },
                { "do_not_save", DoNotSave },
            };
            if (Category != null) dict["category"] = Category;
            if (Identifier != null) dict["identifier"] = Identifier;
            if (ScopeCategory != null) dict["scope_category"] = ScopeCategory;
            if (ScopeIdentifier != null) dict["scope_identifier"] = ScopeIdentifier;
            return dict;
        }

        public static Boost FromJsonDict(IDictionary<string, object> dict)
        {
            Func<string, object> get = key =>
            {
                object value;
                return dict.TryGetValue(key, out value) ? value : null;
            };

            // Values arrive as objects, so integer or floating numbers from the JSON parser both
            // convert. A missing duration becomes -1, and a missing amount becomes 0.
            Boost boost = new Boost(Convert.ToDouble(get("amount"), CultureInfo.InvariantCulture), get("constant") as string,
                Convert.ToDouble(get("duration") ?? -1d, CultureInfo.InvariantCulture));
            boost.TimeElapsed = Convert.ToDouble(get("time_elapsed") ?? 0d, CultureInfo.InvariantCulture);
            boost.Category = get("category") as string;
            boost.Identifier = get("identifier") as string;
            boost.ScopeCategory = get("scope_category") as string;
            boost.ScopeIdentifier = get("scope_identifier") as string;
            // Missing flags take the same defaults as a freshly built boost.
            boost.ClearOnPrestige = Convert.ToBoolean(get("clear_on_prestige") ?? true);
            boost.DoNotSave = Convert.ToBoolean(get("do_not_save") ?? false);
            return boost;
        }
    }
}
