/*
 * A purchasable passive skill for a teammate or the player, with grade and level requirements, a
 * base cost scaled by a boost, and the boosts it grants. Description merges optional translated
 * text with BoostManager's wording for each reward.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Modules;

namespace IdleEngine.Models
{

	public class PassiveSkill 
	{
		private double _cost;
		private List<Boost> rewards = new List<Boost>();
		private const string DESCRIPTION_TERM = "Config/PassiveSkills/Description/{0}-{1}";
	
		public PassiveSkill(string teammateId , string localizationId, int gradeRequired , int levelRequired , double cost, List<Boost> rewards)
		{
			TeammateId = teammateId;
			LocalizationId = localizationId;
			GradeRequired = gradeRequired;
			LevelRequired = levelRequired;
			Cost = cost;
			this.rewards = rewards;
		}
		
		public string TeammateId{get;protected set;}

		public string LocalizationId{get;protected set;}
		
		public int GradeRequired{get;protected set;}
		
		public int LevelRequired{get;protected set;}
		
		public double Cost 
		{
			// Base cost times 1 plus the player or teammate skill-cost constant, chosen by
			// TeammateId: 100 with a constant of -0.2 gives 80.
			get { return _cost * (1 + BoostManager.instance.GetConstantValue(TeammateId == "player" ? "player_skill_cost" : "teammate_skill_cost", 0)); }
			protected set { _cost = value; }
		}
		
		public bool Owned{get;set;}

		public List<Boost> GetRewards()
		{
			// A new list, so adding or removing entries doesn't change the skill's own list.
			return new List<Boost>(rewards);
		}

		public string Description(string trans = null)
		{
			List<Boost> serverRewards = GetRewards();
			List<String> localizedDescriptions = new List<String>();
			if(!string.IsNullOrEmpty(trans))
			{
				// The translated text is split on newlines or the {[BR]} marker into one line per
				// reward, in order; empty pieces are dropped.
				localizedDescriptions.AddRange(trans.Split(new String[] {Environment.NewLine, "{[BR]}"}, StringSplitOptions.RemoveEmptyEntries));
			}
			// Missing lines are padded with empty strings; extra translated lines beyond the
			// reward count are kept unchanged.
			for(int i = 0; i < serverRewards.Count; i++)
			{
				if(i >= localizedDescriptions.Count)
				{
					localizedDescriptions.Add(string.Empty);
				}
				localizedDescriptions[i] = BoostManager.instance.GetBoostDescription(serverRewards[i], localizedDescriptions[i]);
			}
			return string.Join(Environment.NewLine, localizedDescriptions.ToArray());
		}
	}
}
