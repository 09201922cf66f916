using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Earn cash worth the target number of knockouts (at the knockout reward when given); spent
	/// cash still counts, since it goes by the lifetime total.
	/// </summary>
	public class CollectCashObjective : DeltaObjective
	{
		private const string CASH = "coin";

		public CollectCashObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved == null)
			{
				SetTarget(OpponentManager.instance.RewardForKnockout(null));
			}
			Listen();
		}

		protected override double CurrentValue()
		{
			return InventoryManager.instance.LifetimeInventoryOfItem(CASH);
		}

		protected override void Subscribe(bool subscribe)
		{
			if (subscribe)
			{
				InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
			}
			else
			{
				InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
			}
		}

		private void OnInventoryChanged(string id, double delta)
		{
			if (id == CASH)
			{
				Check();
			}
		}
	}
}
