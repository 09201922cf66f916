using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// A bond between two cards from the affinities sheet: while both the source and the target
	/// are owned, the target gets the affinity's boost.
	/// </summary>
	public class Affinity
	{
		public Teammate SourceTeammate { get; private set; }
		public Teammate TargetTeammate { get; private set; }
		public Boost Boost { get; private set; }

		public Affinity(Teammate source, Teammate target, Boost boost)
		{
			SourceTeammate = source;
			TargetTeammate = target;
			Boost = boost;

			// Cards are owned through unlocks, upgrades and a loaded save.
			Singleton<TeammateManager>.instance.OnTeammateUnlocked += combatant => Refresh();
			Singleton<TeammateManager>.instance.OnTeammateUpgrade += combatant => Refresh();
			Singleton<SaveManager>.instance.OnSaveStateLoadFinished += saveState => Refresh();
		}

		public bool IsActive
		{
			get { return SourceTeammate.IsUnlocked() && TargetTeammate.IsUnlocked(); }
		}

		/// <summary>
		/// Runs the boost while the affinity is active (running it again only keeps it) and takes
		/// it off when it is not.
		/// </summary>
		public void Refresh()
		{
			if (IsActive)
			{
				Singleton<BoostManager>.instance.RunBoost(Boost);
			}
			else
			{
				Singleton<BoostManager>.instance.CancelBoost(Boost);
			}
		}
	}
}
