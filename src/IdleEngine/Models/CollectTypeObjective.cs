/*
 * Counts the unlocked teammates of the template's combatant type as a DeltaObjective. On creation
 * it records that count as the start and caps the random target by counting every teammate of the
 * type, locked or not. Each unlock event re-checks the count, and the displayed target is the
 * type's translated name.
 */
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Own more cards of one combatant type (the template's specifier); the target never exceeds
	/// the cards of that type.
	/// </summary>
	public class CollectTypeObjective : DeltaObjective
	{
		public CollectTypeObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved == null)
			{
				// Scale 1 leaves the random delta as it is. Example: 3 owned of 5 cards of the
				// type with a delta of 4 gives min(5, 3 + 4) = 5.
				SetTarget(1, CountOfType(false));
			}
			Listen();
		}

		private int CountOfType(bool ownedOnly)
		{
			int count = 0;
			List<Teammate> teammates = TeammateManager.instance.GetAllTeammates();
			for (int i = 0; i < teammates.Count; i++)
			{
				// With ownedOnly false every card of the type counts, so the cap includes cards
				// the player has not unlocked yet.
				if (teammates[i].CombatantTypeId == template.specifier && (!ownedOnly || teammates[i].IsUnlocked())) count++;
			}
			return count;
		}

		protected override double CurrentValue()
		{
			return CountOfType(true);
		}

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

		public override string GetTarget()
		{
			return LocalizationManager.GetTermTranslation(ConfigManager.instance.GetCombatentTypeById(template.specifier).GetNameTerm());
		}

		private void OnTeammateUnlocked(IAlliedCombatant teammate)
		{
			Check();
		}
	}
}
