/*
 * Builds schedule settings from parsed key/value dictionaries. A SchedulerCycle reads a base date,
 * a cycle length, an optional validity window and a list of item dictionaries, and turns each one
 * into a SchedulerCycleItem. Each cycle item and each SchedulerItem builds its own
 * SchedulerItemConstraints from that same dictionary, so constraint keys sit beside the item's
 * other keys. Required keys are read with the indexer, which throws KeyNotFoundException when a
 * key is missing. Optional keys leave their defaults in place. Each parsed date is converted to
 * UTC.
 */
using System;
using System.Collections.Generic;

namespace IdleEngine.Helpers
{
    public class SchedulerItemConstraints
    {
        #region Fields

        public int maxItems;
        /// <summary>
        /// When a key is absent, its default stays: maxItems 0, priority 99 and duplicates allowed.
        /// </summary>
        public int priority = 99;
        public bool duplicateAllowed = true;

        #endregion

        #region Constructors

        public SchedulerItemConstraints(IDictionary<string, object> dict)
        {
            object value;

            if (dict.TryGetValue("max_items", out value))
            {
                // Convert.ToInt32 rounds a fractional number to the nearest even integer, so 2.5
                // becomes 2 and 3.5 becomes 4.
                maxItems = Convert.ToInt32(value);
            }

            if (dict.TryGetValue("priority", out value))
            {
                priority = Convert.ToInt32(value);
            }

            if (dict.TryGetValue("duplicates_allowed", out value))
            {
                duplicateAllowed = Convert.ToBoolean(value);
            }
        }

        #endregion
    }

    public class SchedulerCycleItem
    {
        #region Fields

        public List<string> identifiers = new List<string>();
        public List<double> startDeltas = new List<double>();
        public List<double> durations = new List<double>();
        public bool retryOnFail;
        public bool noWrap;

        public SchedulerItemConstraints constraints;

        #endregion

        #region Constructors

        public SchedulerCycleItem(IDictionary<string, object> dict)
        {
            object value;

            if (dict.TryGetValue("retry_on_fail", out value))
            {
                this.retryOnFail = Convert.ToBoolean(value);
            }

            if (dict.TryGetValue("no_wrap", out value))
            {
                this.noWrap = Convert.ToBoolean(value);
            }

            if (this.retryOnFail && !this.noWrap)
            {
                // This only logs a warning; the item is still built.
                TLDebug.Log("WARNING: retryOnFail=true without noWrap will cause issues with indices being repeated");
            }

            // Start deltas are in days by default, at 86400 seconds per day. A delta_unit of
            // "seconds" sets the multiplier to 1. For example, a start delta of 2 is stored as
            // 172800 seconds.
            double deltaMultiplier = 86400.0;
            if (dict.TryGetValue("delta_unit", out value) && (value as string).Equals("seconds"))
            {
                // seconds
                deltaMultiplier = 1.0;
            }
            
            // load identifiers
            IList<object> identifierObj = dict["identifiers"] as IList<object>;
            for (int i = 0; i < identifierObj.Count; i++)
            {
                this.identifiers.Add(identifierObj[i] as string);
            }

            // load start deltas and apply multiplier to move us to seconds
            IList<object> startDeltaObjs = dict["start_deltas"] as IList<object>;
            for (int i = 0; i < startDeltaObjs.Count; i++)
            {
                this.startDeltas.Add(Convert.ToDouble(startDeltaObjs[i]) * deltaMultiplier);
            }

            // load durations
            IList<object> durationObjs = dict["durations"] as IList<object>;
            for (int i = 0; i < durationObjs.Count; i++)
            {
                // Durations get no multiplier, so they stay in whatever unit the configuration
                // uses.
                this.durations.Add(Convert.ToDouble(durationObjs[i]));
            }

            this.constraints = new SchedulerItemConstraints(dict);
        }

        #endregion
    }

    public class SchedulerItem
    {
        #region Fields

        public string identifier;

        public DateTime start;
        public DateTime end;

        public SchedulerItemConstraints constraints;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor leaves constraints null and the dates at DateTime.MinValue.
        /// </summary>
        public SchedulerItem()
        {
        }

        public SchedulerItem(IDictionary<string, object> dict)
        {
            this.identifier = dict["identifier"] as string;
            // If the string has no offset, Parse treats it as local time, and ToUniversalTime then
            // shifts it by the machine's UTC offset. Strings with Z or an explicit offset convert
            // to the same instant on any machine.
            this.start = DateTime.Parse(dict["start"] as string).ToUniversalTime();
            this.end = DateTime.Parse(dict["end"] as string).ToUniversalTime();
            this.constraints = new SchedulerItemConstraints(dict);
        }

        #endregion
    }

    public class SchedulerCycle
    {
        #region Fields

        public List<SchedulerCycleItem> cycleItems = new List<SchedulerCycleItem>();

        public DateTime baseDate;
        /// <summary>
        /// This stays null when the key is absent or its value is not a dictionary.
        /// </summary>
        public IDictionary<string, object> customBaseDate;

        public double cycleDays;
        /// <summary>
        /// Null means the configuration gave no bound on this side.
        /// </summary>
        public DateTime? validStart;
        public DateTime? validEnd;

        #endregion

        #region Constructors

        public SchedulerCycle(IDictionary<string, object> dict)
        {
            string stringDate = dict["base_date"] as string;
            this.baseDate = DateTime.Parse(stringDate).ToUniversalTime();
            this.cycleDays = Convert.ToDouble(dict["cycle_days"]);

            object obj;
            if (dict.TryGetValue("custom_base_date", out obj))
            {
                this.customBaseDate = obj as IDictionary<string, object>;
            }

            if (dict.TryGetValue("valid_start", out obj))
            {
                this.validStart = DateTime.Parse(obj as string).ToUniversalTime();
            }

            if (dict.TryGetValue("valid_end", out obj))
            {
                this.validEnd = DateTime.Parse(obj as string).ToUniversalTime();
            }

            IList<object> cycleItemObj = dict["items"] as IList<object>;
            for (int i = 0; i < cycleItemObj.Count; i++)
            {
                // Each list element is expected to be a dictionary. For any other element, the as
                // cast yields null, and the item constructor then fails on it.
                IDictionary<string, object> cur = cycleItemObj[i] as IDictionary<string, object>;
                this.cycleItems.Add(new SchedulerCycleItem(cur));
            }
        }

        #endregion
    }
}
