/*
 * A perk grants a boost that grows linearly with its level, has a level-up cost curve, and holds a
 * separate card grade that is raised by spending fragments. Unlocking and level caps depend on the
 * category: the player, all-teammates and combatant-type categories follow the prestige count,
 * while teammate perks follow that teammate's grade and this perk's slot.
 */
using System;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Models
{
	public class Perk
	{
		public enum PerkCategory
		{
			Player,
			AllTeammates,
			CombatantType,
			Teammate
		}

		public string Identifier{get;protected set;}

		public PerkCategory Category{get;protected set;}

		public string CategoryId{get;protected set;}

		public int UnlockThreshold{get;protected set;}

		public int Slot{get;protected set;}

		public int MaxLevel{get;protected set;}

		public double CostBase{get;protected set;}

		public double CostExp{get;protected set;}

		public string SpriteName{get;protected set;}

		public int Level{get;set;}

		// Card grade (stars) and the fragments held toward the next one, as with teammates.
		public int Grade{get;set;}

		public int Fragments{get;set;}

		private Boost baseBoost;

		public Perk(string identifier, PerkCategory category , string categoryId , int unlockThreshold , int slot , int maxLevel , double costBase , double costExp , string spriteName , Boost baseBoost)
		{
			Identifier = identifier;
			Category = category;
			CategoryId = categoryId;
			UnlockThreshold = unlockThreshold;
			Slot = slot;
			MaxLevel = maxLevel;
			CostBase = costBase;
			CostExp = costExp;
			this.baseBoost = baseBoost;
			SpriteName = spriteName;

			// A new perk starts at level 1 and grade 1, so the level-based unlock in IsUnlocked
			// needs a level above that.
			Level = 1;
			Grade = 1;
		}

		public int FragmentsForNextGrade()
		{
			// The cost of the grade above the current one, truncated to int.
			return (int)ConfigManager.instance.GetFragmentCostForGrade(Grade + 1);
		}

		// What the last upgrade cost (the current grade's price); nothing below grade 1.
		public int FragmentsForPreviousGrade()
		{
			return Grade < 1 ? 0 : (int)ConfigManager.instance.GetFragmentCostForGrade(Grade);
		}

		// Spends the next grade's fragments and raises the grade, up to the top grade.
		public void Upgrade()
		{
			// Fragments are clamped at 0 and the grade stops at MaxGrade.
			Fragments = Math.Max(0, Fragments - FragmentsForNextGrade());
			Grade = Math.Min(Grade + 1, ConfigManager.instance.MaxGrade());
		}

		public double LevelUpgradeCost()
		{
			// Cost of the next level is floor(CostBase × (Level+1)^CostExp): base 10, exponent 2,
			// level 3 gives 160.
			return Math.Floor(CostBase * Math.Pow(Level + 1 , CostExp));
		}

		public bool IsUnlocked()
		{
			// A perk already levelled past 1 stays unlocked whatever the current thresholds are.
			if(Level > 1)
			{
				return true;
			}

			switch(Category)
			{
			case PerkCategory.Player:
			case PerkCategory.AllTeammates:
			case PerkCategory.CombatantType:
				return UnlockThreshold <= PlayerManager.instance.NumPrestiges(); 
			case PerkCategory.Teammate:
				Teammate teammate = TeammateManager.instance.TeammateForIdentifier(CategoryId);
				// The teammate's grade must reach the requirement stored for this perk's slot.
				return teammate.Grade >= ConfigManager.instance.PerkSlotUnlocksByGrade[Slot];
			default:
				return false;
			}
		}

		public int CurrentLevelCap()
		{
			switch(Category)
			{
			case PerkCategory.Player:
			case PerkCategory.AllTeammates:
			case PerkCategory.CombatantType:
				return ConfigManager.instance.GetPerkLevelCapForPrestige(PlayerManager.instance.NumPrestiges());
			case PerkCategory.Teammate:
				Teammate teammate = TeammateManager.instance.TeammateForIdentifier(CategoryId);
				// The cap is indexed by the teammate's current grade.
				return ConfigManager.instance.PerkLevelCapByGrade[teammate.Grade];
			default:
				return 0;
			}
		}

		public double CurrentBoostAmount()
		{
			return BoostAmountForLevel(Level);
		}

		private double BoostAmountForLevel(int level)
		{
			// Linear: a base amount of 0.05 at level 3 gives 0.15.
			return baseBoost.Amount * level;
		}

		public Boost GetCurrentBoost()
		{
			// Copies the base boost and sets Amount on the copy, so baseBoost keeps its level-1
			// amount.
			return new Boost(baseBoost) {Amount = CurrentBoostAmount()};
		}

		public string Description(string trans = null)
		{
			return Description(Level, trans);
		}

		/// <summary>
		/// Lets callers describe a level other than the current one.
		/// </summary>
		public string Description(int level, string trans = null)
		{
			Boost upgraded = new Boost(baseBoost);
			upgraded.Amount = BoostAmountForLevel(level);
			return BoostManager.instance.GetBoostDescription(upgraded, trans);
		}

		public string CategoryAsString()
		{
			// Returns "None" only when Category holds a value outside the enum.
			string ret = "None";
			switch(Category)
			{
			case PerkCategory.Player:
				ret = "Player";
				break;
			case PerkCategory.AllTeammates:
				ret = "AllTeammates";
				break;
			case PerkCategory.CombatantType:
				ret = "CombatantType";
				break;
			case PerkCategory.Teammate:
				ret = "Teammate";
				break;
			}
			return ret;
		}
	}
}
