using System;
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// Open free packs. The nth free-pack objective given asks for n packs, kept within the
	/// template's min and max.
	/// </summary>
	public class FreePacksObjective : CountObjective
	{
		public FreePacksObjective(ObjectiveTemplate template, int objectiveCount, IDictionary<string, object> saved, int storyIndex)
			: base(template, saved, storyIndex)
		{
			if (saved == null)
			{
				_targetValue = Math.Max(template.min, Math.Min(template.max, objectiveCount));
			}
			Listen();
		}

		protected override void Subscribe(bool subscribe)
		{
			if (subscribe)
			{
				RechargingCardManager.instance.OnRechargablePackOpened += OnPackOpened;
			}
			else
			{
				RechargingCardManager.instance.OnRechargablePackOpened -= OnPackOpened;
			}
		}

		private void OnPackOpened(string itemId)
		{
			Count(1);
		}
	}
}
