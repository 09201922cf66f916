/*
 * Loads per-teammate passive skills from the "passive_skills" CSV into lists keyed by teammate
 * identifier, or "player" for the player, and tracks which skills are owned. Save and load shrink
 * each list to one level: saving records the LevelRequired of the last skill in the unbroken owned
 * run at the start of the list, and loading marks owned every leading skill whose LevelRequired is
 * at most that level. Lookups walk the same ordered lists and stop at the first skill that is not
 * yet passed. Unlocking charges coins, runs each reward boost through BoostManager and raises
 * OnPassiveSkillUnlocked. LoadData must run first, because it creates passiveSkills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Models;
using System;
using System.Text;
using System.Globalization;

namespace IdleEngine.Modules
{
	public class PassiveSkillManager : Singleton<PassiveSkillManager>, ICSVLoadingManager
	{
		/// <summary>
		/// Each list keeps CSV row order, and the prefix walks in save, load and FindPassiveSkill
		/// depend on that order.
		/// </summary>
		private Dictionary<string, List<PassiveSkill>> passiveSkills;

		public event Action<PassiveSkill> OnPassiveSkillUnlocked;

		protected override void Awake()
		{
			base.Awake();
		}

		public IEnumerator LoadData()
		{
			yield return LoadPassiveSkills();
		}

		private void Start()
		{
			//Check for invalid state
			if (Application.isEditor)
			{
				// Stays null until the first identifier with no matching teammate, so nothing is
				// logged when every key resolves.
				StringBuilder sb = null;
				// Reads passiveSkills directly, so LoadData must already have filled it before
				// Start runs.
				foreach (string identifier in passiveSkills.Keys)
				{
					if (identifier == "player")
					{
						continue;
					}
					else if (Singleton<TeammateManager>.instance.TeammateForIdentifier(identifier) == null)
					{
						if (sb == null)
						{
							sb = new StringBuilder();
							sb.AppendFormat("<size=18><color=red><b>INVALID PASSIVE SKILLS FOUND:</b></color></size>");
						}
						sb.AppendFormat("\tTeammate: {0}", identifier);
					}
				}

				if (sb != null)
				{
					TLDebug.LogWarning(sb.ToString());
				}
			}
		}

		//SAVE DATA 
		public void AttachSaveListeners()
		{
			Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
			Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;

		}

		public void LoadFromSaveState(ISaveState saveState)
		{
			// Maps each identifier to the highest LevelRequired reached in its owned prefix.
			Dictionary<string, double> subSkills = saveState.ValueOrDefault<Dictionary<string, double>>("passives", null, "teammate_data");
			if (subSkills == null || subSkills.Count == 0)
			{
				return;
			}

			List<string> sortedTeammates = new List<string>(passiveSkills.Keys);
			for (int i = 0; i < sortedTeammates.Count; i++)
			{
				string identifier = sortedTeammates[i];
				List<PassiveSkill> teammatePasses = passiveSkills[identifier];
				double level = 0;
				// Owned flags are only ever set here, never cleared, so a skill that is already
				// owned stays owned even if the save has no entry for it.
				if (!subSkills.TryGetValue(identifier, out level))
				{
					continue;
				}

				for (int j = 0; j < teammatePasses.Count; j++)
				{
					PassiveSkill pass = teammatePasses[j];

					// Stops at the first skill above the saved level. For example, with skills at
					// levels 10, 25 and 50 and a saved level of 25, the first two become owned.
					if (pass.LevelRequired > level)
					{
						break;
					}
					pass.Owned = true;
				}
			}
		}

		public void SaveToSaveState(ISaveState saveState)
		{
			Dictionary<string, int> subSkills = new Dictionary<string, int>();

			List<string> sortedTeammates = new List<string>(passiveSkills.Keys);
			for (int i = 0; i < sortedTeammates.Count; i++)
			{
				string identifier = sortedTeammates[i];
				List<PassiveSkill> teammatePasses = passiveSkills[identifier];
				int level = 0;

				for (int j = 0; j < teammatePasses.Count; j++)
				{
					PassiveSkill pass = teammatePasses[j];
					// Walks until the first unowned skill. With levels 10, 25, 50 and 75 where
					// only the third is unowned, it saves 25, and the owned skill at 75 is not
					// recorded.
					if (!pass.Owned)
					{
						break;
					}
					level = pass.LevelRequired;
				}
				// Teammates whose first skill is unowned are left out of the save.
				if (level > 0)
				{
					subSkills[identifier] = level;
				}
			}
            
			saveState.SetValue("passives", subSkills, "teammate_data");
		}

		/// <summary>
		/// Clears Owned on every skill but does not cancel any running boosts.
		/// </summary>
		public void Reset(bool full = false)
		{
			List<string> sortedTeammates = new List<string>(passiveSkills.Keys);
			for (int i = 0; i < sortedTeammates.Count; i++)
			{
				string identifier = sortedTeammates[i];
				List<PassiveSkill> teammatePasses = passiveSkills[identifier];
				for (int j = 0; j < teammatePasses.Count; j++)
				{
					PassiveSkill skill = teammatePasses[j];
					skill.Owned = false;
				}
			}
		}

		#region Loading

		private IEnumerator LoadPassiveSkills()
		{
			passiveSkills = new Dictionary<string, List<PassiveSkill>>();

			// The callback runs once per CSV row and appends the new skill to its teammate's list,
			// so list order follows row order.
			yield return CSVLoader.ReadCSVFromFileRoutine("passive_skills", (lineDict) =>
			{
				//Parse the boosts
				List<Boost> boosts = new List<Boost>();
				// Boost columns are read as boost0., boost1. and so on, stopping at the first
				// index whose constant column is missing or empty. If boost0 and boost1 are filled
				// and boost2.constant is empty, the skill gets two boosts, and any later columns
				// are ignored.
				for (int i = 0; lineDict.TryGetValue(string.Format("boost{0}.constant", i), out string value) && !string.IsNullOrEmpty(value); i++)
				{
					boosts.Add(Boost.FromCSVDict(lineDict, string.Format("boost{0}.", i)));
				}

				// int.Parse and double.Parse throw on malformed cells. Cost uses the invariant
				// culture, so "1.5" parses the same on every device locale.
				PassiveSkill skill = new PassiveSkill(lineDict["teammate_identifier"],
													  lineDict["localization_id"],
													  int.Parse(lineDict["grade_required"]),
													  int.Parse(lineDict["level_required"]),
													  double.Parse(lineDict["cost"], CultureInfo.InvariantCulture),
													  boosts);

				if (!passiveSkills.TryGetValue(skill.TeammateId, out List<PassiveSkill> teammatePasses))
				{
					teammatePasses = new List<PassiveSkill>();
					passiveSkills[skill.TeammateId] = teammatePasses;
				}
				teammatePasses.Add(skill);

			});
		}

		#endregion

		/// <summary>
		/// Nothing here checks the coin balance, ownership or requirements before deducting Cost
		/// and granting the boosts.
		/// </summary>
		public void UnlockPassiveSkill(PassiveSkill passiveSkill)
		{
			Singleton<InventoryManager>.instance.ChangeCoins(-passiveSkill.Cost, false);
			passiveSkill.Owned = true;

			//Grant Rewards
			List<Boost> boosts = passiveSkill.GetRewards();
			for (int i = 0; i < boosts.Count; i++)
			{
				Singleton<BoostManager>.instance.RunBoost(boosts[i]);
			}
            // Adds one to the achievement counter for each call.
            Singleton<AchievementManager>.instance.UpdateRecord("passive_skills_unlocked", 1);

            OnPassiveSkillUnlocked?.Invoke(passiveSkill);
		}

		/// <summary>
		/// The indexer throws for an unknown identifier. With the default forceLevel of -1, only
		/// owned skills match, unless a row has a negative requirement. With forceLevel 30, unowned
		/// skills with LevelRequired of 30 or less are included as well.
		/// </summary>
		public void SetPassiveSkillsFor(string identifier, bool enabled, int forceLevel = -1)
		{
			List<PassiveSkill> teammatePasses = passiveSkills[identifier];
			for (int j = 0; j < teammatePasses.Count; j++)
			{
				PassiveSkill skill = teammatePasses[j];
				if (skill.Owned || skill.LevelRequired <= forceLevel)
				{
					List<Boost> rewards = skill.GetRewards();
					for (int i = 0; i < rewards.Count; i++)
					{
						if (enabled)
						{
							Singleton<BoostManager>.instance.RunBoost(rewards[i]);
						}
						else
						{
							Singleton<BoostManager>.instance.CancelBoost(rewards[i]);
						}
					}
				}
			}
		}

		public PassiveSkill NextPassiveSkillForTeammate(Teammate teammate)
		{
			return FindPassiveSkill(teammate.Identifier, teammate.Level, teammate.Grade, true);
		}

		public PassiveSkill NextPassiveSkillForPlayer()
		{
			Player player = Singleton<PlayerManager>.instance.Player;
			return FindPassiveSkill("player", player.Level, 0, true);
		}

		public PassiveSkill MostRecentPassiveSkillForTeammate(Teammate teammate)
		{
			return FindPassiveSkill(teammate.Identifier, teammate.Level, teammate.Grade, false);
		}

		public PassiveSkill MostRecentPassiveSkillForPlayer()
		{
			Player player = Singleton<PlayerManager>.instance.Player;
			return FindPassiveSkill("player", player.Level, 0, false);
		}

		/// <summary>
		/// Throws for an unknown identifier. The result is a read-only view over the live list, not
		/// a copy.
		/// </summary>
		public IList<PassiveSkill> GetAllSkillsForTeammate(IAlliedCombatant teammate)
		{
			return passiveSkills[teammate.Identifier].AsReadOnly();
		}

		/// <summary>
		/// With next, returns the first skill that is unowned or whose grade or level requirement
		/// is unmet; otherwise it returns the skill just before that one. For levels 10, 25, 50
		/// with the first two owned and a teammate at level 30, next gives the 50 skill and most
		/// recent gives the 25 skill. When every skill passes, next gives null and most recent
		/// gives the last skill. The player path passes grade 0.
		/// </summary>
		private PassiveSkill FindPassiveSkill(string identifier, int level, int grade, bool next)
		{
			if (!passiveSkills.TryGetValue(identifier, out List<PassiveSkill> teammatePassives))
			{
				return null;
			}

			PassiveSkill lastOwnedPass = null;
			for (int i = 0; i < teammatePassives.Count; i++)
			{
				PassiveSkill pass = teammatePassives[i];
				if (!pass.Owned || grade < pass.GradeRequired || level < pass.LevelRequired)
				{
					if (next)
					{
						return pass;
					}

					return lastOwnedPass;
				}

				lastOwnedPass = pass;
			}

			return next ? null : lastOwnedPass;
		}

		/// <summary>
		/// Unlike FindPassiveSkill, this scans the whole list, so it can include skills that come
		/// after an unowned gap.
		/// </summary>
		private List<PassiveSkill> UnownedSkillsUpToLevel(Teammate teammate, int level)
		{
			List<PassiveSkill> unownedSkills = new List<PassiveSkill>();

			if (!passiveSkills.TryGetValue(teammate.Identifier, out List<PassiveSkill> teammatePassives))
			{
				return unownedSkills;
			}

			for (int i = 0; i < teammatePassives.Count; i++)
			{
				PassiveSkill pass = teammatePassives[i];
				if (!pass.Owned && teammate.Grade >= pass.GradeRequired && level >= pass.LevelRequired)
				{
					unownedSkills.Add(pass);
				}
			}

			return unownedSkills;
		}

		/// <summary>
		/// Returns 0 when nothing qualifies or the teammate has no skills.
		/// </summary>
		public double TotalCostUpToLevel(Teammate teammate, int level)
		{
			List<PassiveSkill> unownedSkills = UnownedSkillsUpToLevel(teammate, level);
			double totalCost = 0;
			for (int i = 0; i < unownedSkills.Count; i++)
			{
				PassiveSkill pass = unownedSkills[i];
				totalCost += pass.Cost;
			}
			return totalCost;
		}

		/// <summary>
		/// Sets Owned without charging coins, running boosts or raising OnPassiveSkillUnlocked.
		/// </summary>
		public void UnlockSkillsUpToCurrentLevel(Teammate teammate)
		{
			List<PassiveSkill> unownedSkills = UnownedSkillsUpToLevel(teammate, teammate.Level);
			for (int i = 0; i < unownedSkills.Count; i++)
			{
				PassiveSkill pass = unownedSkills[i];
				pass.Owned = true;
			}
		}
	}
}
