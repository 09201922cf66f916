/*
 * An objective measured against an AchievementManager record: CurrentValue reads the record named
 * by the template's specifier, and the record-change handler re-checks progress only when that
 * record changes.
 */
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Raise an achievement record (the template's specifier) by the target amount; it looks again
	/// whenever that record changes.
	/// </summary>
	public class RecordObjective : DeltaObjective
	{
		public RecordObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			// Only a new objective with no saved data sets its target here; Listen runs either
			// way.
			if (saved == null)
			{
				SetTarget();
			}
			Listen();
		}

		protected override double CurrentValue()
		{
			return AchievementManager.instance.GetRecord(template.specifier);
		}

		protected override void Subscribe(bool subscribe)
		{
			if (subscribe)
			{
				AchievementManager.instance.OnRecordChanged += OnRecordChanged;
			}
			else
			{
				AchievementManager.instance.OnRecordChanged -= OnRecordChanged;
			}
		}

		protected override string GetLocalizationIdentifier()
		{
			return template.specifier;
		}

		private void OnRecordChanged(string recordId, double value)
		{
			if (recordId == template.specifier)
			{
				Check();
			}
		}
	}
}
