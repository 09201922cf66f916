/*
 * An objective to raise the total of all perk levels by a random amount beyond the total at
 * assignment. A new one records the current total and adds a rounded RandomDelta, which also sets
 * its difficulty; a restored one reads both numbers back. It listens to PerkManager's level-up
 * event and completes once the total reaches the target.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	public class PerkObjective : Objective
	{
		private const string START_KEY = "start";
		private const string TARGET_KEY = "target";

		private int _startValue;
		private int _targetValue;

		public PerkObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved == null)
			{
				_startValue = PerkManager.instance.GetTotalPerkLevels();
				// A total of 12 and a delta of 4.6 (rounded to 5) give a target of 17 and an
				// amount of 5.
				_targetValue = _startValue + (int)Math.Round(template.RandomDelta(out _difficulty));
			}
			else
			{
				ObjectiveManager.Deserialize(saved, START_KEY, out _startValue);
				ObjectiveManager.Deserialize(saved, TARGET_KEY, out _targetValue);
			}

			// Subscribes before checking, so when an already-met target completes here, Complete
			// takes the handler off again.
			PerkManager.instance.OnPerkLeveledUp += OnPerkLeveledUp;

			// The handler ignores its argument, so null is passed for this check.
			OnPerkLeveledUp(null);
		}

		protected override void Complete()
		{
			base.Complete();

			// Detaching here stops later level-ups from running the check again.
			PerkManager.instance.OnPerkLeveledUp -= OnPerkLeveledUp;
		}

		public override Dictionary<string, object> Save()
		{
			Dictionary<string, object> serialized = base.Save();
			serialized.Add(START_KEY, _startValue);
			serialized.Add(TARGET_KEY, _targetValue);
			return serialized;
		}

		protected override string GetLocalizationIdentifier()
		{
			return "perks_upgraded";
		}
		
		public override double GetCurrentAmount ()
		{
			// Counted from the start total, so levels gained before assignment don't count.
			return PerkManager.instance.GetTotalPerkLevels() - _startValue;
		}
		
		public override double GetAmount ()
		{
			return _targetValue - _startValue;
		}

		public virtual void OnPerkLeveledUp(Perk perk)
		{
			// A restored objective that was already completed is not completed again.
			if (!completed && PerkManager.instance.GetTotalPerkLevels() >= _targetValue)
			{
				Complete();
			}
		}
	}
}
