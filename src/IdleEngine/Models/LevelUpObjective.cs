/*
 * Tracks a goal of getting one teammate to a target level a random number of levels above the
 * teammate's current level. A new objective picks a random teammate, preferring unlocked ones. A
 * loaded objective resolves its teammate from a saved identifier. It listens for level-up events
 * and stops listening once it completes.
 */
using System.Collections.Generic;
using System;
using IdleEngine.Modules;
using UnityEngine;
using I2.Loc;
#pragma warning disable 168
namespace IdleEngine.Models
{
	public class LevelUpObjective : Objective
	{
		// DATA
		private Teammate _teammate;
		private int _startLevel;
		private int _targetLevel;
		
		// SAVE KEYS
		private const string TEAMMATE_KEY = "teammate";
		private const string START_KEY = "start";
		private const string TARGET_KEY = "target";

		public LevelUpObjective (ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex) : base(template, saved, storyIndex)
		{ 
			if (saved == null)
			{
				// Pick a new teammate
				var teammates = TeammateManager.instance.GetAllTeammates();
				// Only unlocked teammates can be picked; if none are unlocked, any teammate
				// may be picked instead.
				teammates.RemoveAll((Teammate t) => { return !t.IsUnlocked(); } );
				// RemoveAll filtered the list in place, so an empty result is replaced with a
				// fresh list of all teammates.
				if (teammates.Count == 0)
					teammates = TeammateManager.instance.GetAllTeammates();
				// The integer overload of Random.Range excludes its maximum, so the index runs
				// from 0 to Count - 1.
				_teammate = teammates[UnityEngine.Random.Range(0, teammates.Count)];
				_startLevel = _teammate.Level;
				// For example, level 5 with a delta of 3.4 gives a target of 8.
				_targetLevel = _startLevel + Mathf.RoundToInt((float)template.RandomDelta(out _difficulty));
			}
			else
			{
				// Load the teammate
				string identifier;
				Modules.ObjectiveManager.Deserialize<string>(saved, TEAMMATE_KEY, out identifier);
				// The teammate is looked up by the identifier that Save stored, not restored as an
				// object.
				_teammate = TeammateManager.instance.TeammateForIdentifier(identifier);

				Modules.ObjectiveManager.Deserialize<int>(saved, START_KEY, out _startLevel);
				Modules.ObjectiveManager.Deserialize<int>(saved, TARGET_KEY, out _targetLevel);
			}

            TeammateManager.instance.OnTeammateLeveledUp += OnTeammateLeveledUp;
		}

		protected override void Complete()
		{
			base.Complete();
		    TeammateManager.instance.OnTeammateLeveledUp -= OnTeammateLeveledUp;
		}

		public override Dictionary<string, object> Save ()
		{
			var dict = base.Save();
			dict.Add(TEAMMATE_KEY, _teammate.Identifier);
			dict.Add(START_KEY, _startLevel);
			dict.Add(TARGET_KEY, _targetLevel);
			return dict;
		}

		public override double GetCurrentAmount ()
		{
			return _teammate.Level;
		}
		
		public override double GetAmount ()
		{
			return _targetLevel;
		}

		public override string GetTarget ()
		{
			// The target text is the teammate's name, translated through its localization term.
			return LocalizationManager.GetTermTranslation(_teammate.GetNameTerm());
		}

		public void OnTeammateLeveledUp(IAlliedCombatant teammate)
		{
			// Any teammate's level-up triggers this check, but only the chosen teammate's level is
			// compared with the target.
			if (_teammate.Level < _targetLevel)
			    return;

			Complete();
		}
	}
}
