/*
 * A count objective that adds one for each upgrade event TeammateManager raises, whichever card
 * was upgraded; Subscribe hooks or unhooks that handler.
 */
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Rank up owned cards the target number of times.
	/// </summary>
	public class UpgradeWrestlerObjective : CountObjective
	{
		public UpgradeWrestlerObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			// Only a new objective sets its target; a restored one skips this.
			if (saved == null)
			{
				SetTarget();
			}
			Listen();
		}

		protected override void Subscribe(bool subscribe)
		{
			if (subscribe)
			{
				TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgrade;
			}
			else
			{
				TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgrade;
			}
		}

		private void OnTeammateUpgrade(IAlliedCombatant teammate)
		{
			Count(1);
		}
	}
}
