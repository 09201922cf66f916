using System;
using System.Collections.Generic;

namespace IdleEngine.Models
{
    /// <summary>
    /// A tunable value: its default plus the amounts of the boosts running on it, kept within
    /// MinValue and MaxValue.
    /// </summary>
    public class Constant
    {
        public string Identifier { get; protected set; }
        public string Description { get; protected set; }
        public double DefaultValue { get; protected set; }
        public string DisplayDescription { get; protected set; }
        public double MinValue { get; set; } = double.MinValue;
        public double MaxValue { get; set; } = double.MaxValue;
        public string Sprite { get; set; }
        public string SubSprite { get; set; }
        public List<Boost> Boosts { get; } = new List<Boost>();

        public Constant(string identifier, string description, double defaultValue, string displayDescription)
        {
            Identifier = identifier;
            Description = description;
            DefaultValue = defaultValue;
            DisplayDescription = displayDescription;
        }

        /// <summary>
        /// A boost scoped to a category or identifier counts only when asked for that category or
        /// identifier. Without applyFinite the timed boosts are left out.
        /// </summary>
        public double GetCurrentValue(string category, string identifier, bool applyFinite)
        {
            double value = DefaultValue;
            for (int i = 0; i < Boosts.Count; i++)
            {
                Boost boost = Boosts[i];
                if (!applyFinite && boost.Duration > 0)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(boost.ScopeCategory) && boost.ScopeCategory != category)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(boost.ScopeIdentifier) && boost.ScopeIdentifier != identifier)
                {
                    continue;
                }
                value += boost.Amount;
            }
            return Math.Max(MinValue, Math.Min(MaxValue, value));
        }

        /// <summary>
        /// Advances the timed boosts and drops those that have run their duration.
        /// </summary>
        public void UpdateFiniteBoosts(float elapsed)
        {
            for (int i = Boosts.Count - 1; i >= 0; i--)
            {
                Boost boost = Boosts[i];
                if (boost.Duration <= 0)
                {
                    continue;
                }
                boost.TimeElapsed += elapsed;
                if (boost.TimeElapsed >= boost.Duration)
                {
                    Boosts.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes the boosts cleared on prestige; with includePersistentBoosts, all of them.
        /// </summary>
        public void ClearBoosts(bool includePersistentBoosts)
        {
            Boosts.RemoveAll(boost => includePersistentBoosts || boost.ClearOnPrestige);
        }
    }
}
