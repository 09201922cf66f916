using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Deal damage worth the target number of opponents' health (the opponent's when given), from
	/// every hit on opponents.
	/// </summary>
	public class DealDamageObjective : CountObjective
	{
		public DealDamageObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved == null)
			{
				SetTarget(OpponentManager.instance.CurrentOpponent.TotalHealth);
			}
			Listen();
		}

		protected override void Subscribe(bool subscribe)
		{
			if (subscribe)
			{
				CombatManager.instance.OnOpponentDamaged += OnOpponentDamaged;
			}
			else
			{
				CombatManager.instance.OnOpponentDamaged -= OnOpponentDamaged;
			}
		}

		private void OnOpponentDamaged(double damage, bool wasSpecial)
		{
			Count(damage);
		}
	}
}
