using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Raise an achievement record (the template's specifier) by the target amount. Records move
	/// with knockouts and item changes, so those are when it looks again.
	/// </summary>
	public class RecordObjective : DeltaObjective
	{
		public RecordObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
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
				OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
				InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
			}
			else
			{
				OpponentManager.instance.OnOpponentKnockedOut -= OnOpponentKnockedOut;
				InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
			}
		}

		protected override string GetLocalizationIdentifier()
		{
			return template.specifier;
		}

		private void OnOpponentKnockedOut(Opponent opponent, double reward)
		{
			Check();
		}

		private void OnInventoryChanged(string id, double delta)
		{
			Check();
		}
	}
}
