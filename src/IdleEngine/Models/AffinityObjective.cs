/*
 * A DeltaObjective measured by how many affinities are active across all teammates. A new
 * objective passes 1 and the total number of affinities to SetTarget. Each teammate unlock runs
 * Check again.
 */
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Activate more affinities (own both cards of a pair); the target never exceeds the number of
	/// affinities.
	/// </summary>
	public class AffinityObjective : DeltaObjective
	{
		public AffinityObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved == null)
			{
				SetTarget(1, CountAffinities(false));
			}
			Listen();
		}

		/// <summary>
		/// Walks every teammate's Affinities list and counts each entry once. With activeOnly set,
		/// it counts only entries whose source and target cards are both unlocked.
		/// </summary>
		private static int CountAffinities(bool activeOnly)
		{
			int count = 0;
			List<Teammate> teammates = TeammateManager.instance.GetAllTeammates();
			for (int i = 0; i < teammates.Count; i++)
			{
				IList<Affinity> affinities = teammates[i].Affinities;
				for (int j = 0; j < affinities.Count; j++)
				{
					if (!activeOnly || affinities[j].IsActive) count++;
				}
			}
			return count;
		}

		protected override double CurrentValue()
		{
			return CountAffinities(true);
		}

		/// <summary>
		/// Only unlocks trigger a recheck here; upgrades and save loads do not.
		/// </summary>
		protected override void Subscribe(bool subscribe)
		{
			if (subscribe)
			{
				TeammateManager.instance.OnTeammateUnlocked += OnTeammateUnlocked;
			}
			else
			{
				TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUnlocked;
			}
		}

		private void OnTeammateUnlocked(IAlliedCombatant teammate)
		{
			Check();
		}
	}
}
