using System;
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Base of the objectives met when a value has grown by a target amount since the objective
	/// was given: start and target are fixed when it is new and saved with it.
	/// </summary>
	public abstract class DeltaObjective : Objective
	{
		private const string START_KEY = "start";
		private const string TARGET_KEY = "target";

		protected double _startValue;
		protected double _targetValue;

		protected DeltaObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved != null)
			{
				ObjectiveManager.Deserialize(saved, START_KEY, out _startValue);
				ObjectiveManager.Deserialize(saved, TARGET_KEY, out _targetValue);
			}
		}

		/// <summary>
		/// For a new objective: the target is the current value plus the template's random delta,
		/// rounded (times scale, for values that grow with progress).
		/// </summary>
		protected void SetTarget(double scale = 1, double max = double.MaxValue)
		{
			_startValue = CurrentValue();
			_targetValue = Math.Min(max, _startValue + Math.Round(template.RandomDelta(out _difficulty) * scale));
		}

		/// <summary>
		/// Subclasses subscribe to their game event here; it also checks at once, so a target
		/// already met completes. Completed objectives listen to nothing.
		/// </summary>
		protected void Listen()
		{
			if (completed)
			{
				return;
			}
			Subscribe(true);
			Check();
		}

		protected abstract double CurrentValue();

		protected abstract void Subscribe(bool subscribe);

		protected void Check()
		{
			if (!completed && CurrentValue() >= _targetValue)
			{
				Complete();
			}
		}

		protected override void Complete()
		{
			base.Complete();
			Subscribe(false);
		}

		public override Dictionary<string, object> Save()
		{
			var dict = base.Save();
			dict.Add(START_KEY, _startValue);
			dict.Add(TARGET_KEY, _targetValue);
			return dict;
		}

		public override double GetCurrentAmount()
		{
			return Math.Min(CurrentValue(), _targetValue) - _startValue;
		}

		public override double GetAmount()
		{
			return _targetValue - _startValue;
		}
	}

	/// <summary>
	/// A DeltaObjective counting events itself from zero; the count is saved with it.
	/// </summary>
	public abstract class CountObjective : DeltaObjective
	{
		private const string COUNT_KEY = "count";

		protected double _count;

		protected CountObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved != null)
			{
				ObjectiveManager.Deserialize(saved, COUNT_KEY, out _count);
			}
		}

		protected override double CurrentValue()
		{
			return _count;
		}

		protected void Count(double amount)
		{
			_count += amount;
			Check();
		}

		public override Dictionary<string, object> Save()
		{
			var dict = base.Save();
			dict.Add(COUNT_KEY, _count);
			return dict;
		}
	}
}
