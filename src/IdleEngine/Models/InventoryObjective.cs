/*
 * Tracks a goal of raising the lifetime count of one inventory item, the one named by the
 * template's specifier, by a random amount. A new objective takes the current lifetime count as
 * its start and sets the target above it. A loaded objective reads both values back from saved
 * data. It subscribes to inventory changes when built, checks each change against its own item,
 * and unsubscribes once it completes.
 */
using System.Collections.Generic;
using System;
using I2.Loc;

namespace IdleEngine.Models
{
	public class InventoryObjective : Objective
	{
		protected double _startValue;
		protected double _targetValue;

		private const string START_KEY = "start";
		private const string TARGET_KEY = "target";
		
		public InventoryObjective (ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex) : base(template, saved, storyIndex)
		{ 
			if (saved == null)
			{
				_startValue = InventoryManager.instance.LifetimeInventoryOfItem(template.specifier);
				// The target is the start plus the rounded random delta: a start of 40 and a delta
				// of 12.6 give 53. RandomDelta also fills in _difficulty.
				_targetValue = _startValue + Math.Round(template.RandomDelta(out _difficulty));
			}
			else
			{
				Modules.ObjectiveManager.Deserialize<double>(saved, START_KEY, out _startValue);
				Modules.ObjectiveManager.Deserialize<double>(saved, TARGET_KEY, out _targetValue);
			}

			InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
		}

		protected override void Complete()
		{
			base.Complete();
			// Unsubscribing here stops later inventory changes from reaching the handler, which
			// would otherwise call Complete again while the count stays at or above the target.
			InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
		}

		public override Dictionary<string, object> Save()
		{
			var dict = base.Save();
			// These keys must match the ones the constructor reads when it loads saved data.
			dict.Add(START_KEY, _startValue);
			dict.Add(TARGET_KEY, _targetValue);
			return dict;
		}

		protected override string GetLocalizationIdentifier()
		{
			return template.specifier;
		}

		public override double GetCurrentAmount ()
		{
			return InventoryManager.instance.LifetimeInventoryOfItem(template.specifier);
		}
		
		public override double GetAmount ()
		{
			return _targetValue;
		}

		public void OnInventoryChanged(string id, double value)
		{
			if (id != template.specifier)
				return;

			// The handler ignores the passed value and re-reads the lifetime count, so the check
			// is the same one GetCurrentAmount reports.
			if (InventoryManager.instance.LifetimeInventoryOfItem(template.specifier) >= _targetValue)
				Complete();
		}
	}
}
