/*
 * Tracks beating one encounter's boss. The template is built from the encounter, using its stage
 * as both amounts, its opponent id as the target, and shard loot worth ShardsForKnockout as the
 * reward. The objective completes when a boss is knocked out while this encounter is current, and
 * Complete then drops the knockout subscription.
 */
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// The standing goal of beating the next challenger (the encounter's boss) at its stage; the
	/// reward shown is the challenger's shards, which the win itself grants.
	/// </summary>
	public class ChallengerObjective : Objective
	{
		private const string TYPE = "challenger";

		public readonly Encounter encounter;

		public ChallengerObjective(Encounter encounter)
			: base(TemplateFor(encounter), null, RANDOM_OBJECTIVE_STORY_INDEX)
		{
			this.encounter = encounter;
			// This subscription stays in place until Complete removes it.
			OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
		}

		private static ObjectiveTemplate TemplateFor(Encounter encounter)
		{
			Opponent opponent;
			// Shards stays 0 when the opponent id is not known to OpponentManager.
			int shards = 0;
			if (OpponentManager.instance.OpponentsById.TryGetValue(encounter.OpponentId, out opponent))
			{
				shards = OpponentManager.instance.ShardsForKnockout(opponent, false);
			}
			return new ObjectiveTemplate(TYPE, encounter.EncounterStage, encounter.EncounterStage, encounter.OpponentId,
				LootType.Shard.ToString(), encounter.OpponentId, shards);
		}

		protected override void Complete()
		{
			base.Complete();
			OpponentManager.instance.OnOpponentKnockedOut -= OnOpponentKnockedOut;
		}

		public override double GetCurrentAmount()
		{
			// At stage 4 against an encounter at stage 6 this shows 4. After completion it shows 6
			// even if the stage has moved on.
			return completed ? encounter.EncounterStage : System.Math.Min(OpponentManager.instance.Stage, encounter.EncounterStage);
		}

		public override double GetAmount()
		{
			return encounter.EncounterStage;
		}

		public override string GetTarget()
		{
			Opponent opponent;
			if (OpponentManager.instance.OpponentsById.TryGetValue(encounter.OpponentId, out opponent))
			{
				return LocalizationManager.GetTermTranslation(opponent.GetNameTerm());
			}
			// An unknown opponent gives an empty target name.
			return string.Empty;
		}

		private void OnOpponentKnockedOut(Opponent opponent, double reward)
		{
			// Compares encounters by reference, so a boss knocked out while another encounter is
			// current does not count.
			if (opponent.IsBoss && OpponentManager.instance.GetCurrentEncounter() == encounter)
			{
				Complete();
			}
		}
	}
}
