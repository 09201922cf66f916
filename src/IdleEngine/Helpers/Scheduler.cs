using System;
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Helpers
{
    /// <summary>
    /// What a Scheduler places in time (InventoryManager for timed packages).
    /// </summary>
    public interface ISchedulable
    {
        bool CanBeScheduled(string identifier, DateTime start, DateTime end);

        /// <summary>
        /// The date a cycle with a "custom_base_date" config counts from, in place of its
        /// base_date.
        /// </summary>
        DateTime CustomBaseDate(IDictionary<string, object> config, DateTime defaultDate);
    }

    /// <summary>
    /// Turns a schedule config into the time slots live now or starting soon. The config has
    /// "items" (fixed slots: identifier, start, end) and "cycles" (see SchedulerCycle): a cycle
    /// repeats every cycle_days from its base date; in each repeat, slot j of a cycle item starts
    /// start_deltas[j] after the repeat's start and lasts durations[j] seconds (the last duration
    /// serves any further slots). Slots take the item's identifiers in turn across repeats,
    /// wrapping around unless no_wrap is set (then the item ends when they run out); a slot whose
    /// identifier can't be scheduled stays empty, or with retry_on_fail takes the next one.
    /// </summary>
    public class Scheduler
    {
        private const double kSecondsPerDay = 86400.0;

        private readonly ISchedulable _schedulable;
        private readonly List<SchedulerCycle> _cycles = new List<SchedulerCycle>();
        private readonly List<SchedulerItem> _fixedItems = new List<SchedulerItem>();
        private List<SchedulerItem> _schedule = new List<SchedulerItem>();

        public Scheduler(ISchedulable schedulable, IDictionary<string, object> config)
        {
            _schedulable = schedulable;
            object value;
            if (config == null)
            {
                return;
            }
            if (config.TryGetValue("cycles", out value) && value is IList<object>)
            {
                foreach (object cycle in (IList<object>)value)
                {
                    _cycles.Add(new SchedulerCycle((IDictionary<string, object>)cycle));
                }
            }
            if (config.TryGetValue("items", out value) && value is IList<object>)
            {
                foreach (object item in (IList<object>)value)
                {
                    _fixedItems.Add(new SchedulerItem((IDictionary<string, object>)item));
                }
            }
        }

        /// <summary>
        /// Drops the fraction of a second, so times read back from a save compare equal to the
        /// whole-second times of the schedule.
        /// </summary>
        public static DateTime Round(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }

        /// <summary>
        /// The slots not yet ended at the backend's time, in order of start.
        /// </summary>
        public List<SchedulerItem> Schedule()
        {
            DateTime now = Singleton<BackendManager>.instance.GetTime();
            _schedule = new List<SchedulerItem>();
            for (int i = 0; i < _fixedItems.Count; i++)
            {
                SchedulerItem item = _fixedItems[i];
                if (item.end > now && CanAdd(item.identifier, item.start, item.end, item.constraints))
                {
                    _schedule.Add(item);
                }
            }
            for (int i = 0; i < _cycles.Count; i++)
            {
                ScheduleCycle(_cycles[i], now);
            }
            _schedule.Sort((a, b) => a.start.CompareTo(b.start));
            return _schedule;
        }

        public void PrintSchedule()
        {
            TLDebug.Log("Schedule: " + _schedule.Count + " items");
            for (int i = 0; i < _schedule.Count; i++)
            {
                SchedulerItem item = _schedule[i];
                TLDebug.Log(string.Format("  {0}: {1:O} - {2:O} (priority {3})", item.identifier, item.start, item.end, item.constraints.priority));
            }
        }

        private void ScheduleCycle(SchedulerCycle cycle, DateTime now)
        {
            DateTime baseDate = cycle.customBaseDate != null ? _schedulable.CustomBaseDate(cycle.customBaseDate, cycle.baseDate) : cycle.baseDate;
            double cycleSeconds = cycle.cycleDays * kSecondsPerDay;
            if (cycleSeconds <= 0)
            {
                return;
            }
            long current = (long)Math.Floor((now - baseDate).TotalSeconds / cycleSeconds);
            // The previous repeat may still have slots running and the next one slots starting
            // soon; nothing is scheduled before the base date.
            for (long repeat = Math.Max(0, current - 1); repeat <= current + 1; repeat++)
            {
                DateTime repeatStart = baseDate.AddSeconds(repeat * cycleSeconds);
                for (int i = 0; i < cycle.cycleItems.Count; i++)
                {
                    ScheduleCycleItem(cycle, cycle.cycleItems[i], repeat, repeatStart, now);
                }
            }
        }

        private void ScheduleCycleItem(SchedulerCycle cycle, SchedulerCycleItem item, long repeat, DateTime repeatStart, DateTime now)
        {
            int slots = item.startDeltas.Count;
            int count = item.identifiers.Count;
            if (count == 0 || item.durations.Count == 0)
            {
                return;
            }
            for (int j = 0; j < slots; j++)
            {
                DateTime start = repeatStart.AddSeconds(item.startDeltas[j]);
                DateTime end = start.AddSeconds(item.durations[Math.Min(j, item.durations.Count - 1)]);
                if (end <= now || (cycle.validStart.HasValue && start < cycle.validStart.Value) || (cycle.validEnd.HasValue && start >= cycle.validEnd.Value))
                {
                    continue;
                }
                long slot = repeat * slots + j;
                int attempts = item.retryOnFail ? count : 1;
                for (int attempt = 0; attempt < attempts; attempt++)
                {
                    long index = slot + attempt;
                    if (item.noWrap && index >= count)
                    {
                        break;
                    }
                    string identifier = item.identifiers[(int)(index % count)];
                    if (CanAdd(identifier, start, end, item.constraints))
                    {
                        _schedule.Add(new SchedulerItem { identifier = identifier, start = start, end = end, constraints = item.constraints });
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A slot is added when the schedulable allows it, when no slot of the same identifier
        /// overlaps it (unless duplicates are allowed), and when fewer than max_items slots of the
        /// same config (0: no limit) overlap it.
        /// </summary>
        private bool CanAdd(string identifier, DateTime start, DateTime end, SchedulerItemConstraints constraints)
        {
            int overlapping = 0;
            for (int i = 0; i < _schedule.Count; i++)
            {
                SchedulerItem other = _schedule[i];
                if (other.start >= end || start >= other.end)
                {
                    continue;
                }
                if (!constraints.duplicateAllowed && other.identifier == identifier)
                {
                    return false;
                }
                if (other.constraints == constraints)
                {
                    overlapping++;
                }
            }
            if (constraints.maxItems > 0 && overlapping >= constraints.maxItems)
            {
                return false;
            }
            return _schedulable.CanBeScheduled(identifier, start, end);
        }
    }
}
