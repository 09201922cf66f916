/*
 * Defines the three-step passive-skill tutorial and when it may begin. CanGuideStart refuses while
 * tutorials or this one are disabled, while another guide is active, or while GuideManager's own
 * check fails. It marks itself finished for players who already own the first skill or have
 * prestiged. GuideStart claims GuideManager.ActiveGuide with the class name and CheckIfFinished
 * clears it, which is what the other guides' ActiveGuide checks rely on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PassiveSkillsGuide : GuidedGameplay<PassiveSkillsGuide>
{
	protected override void Awake()
	{
		base.Awake();
		LoadSteps();
	}
	
	private void LoadSteps()
	{
		AddSteps(new List<GuideStep>() {
			new GuideSteps.PassiveSkills.LevelUpPlayer(),
			new GuideSteps.PassiveSkills.BuySkill(),
			new GuideSteps.PassiveSkills.PostBuySkill()
		});
	}
	
	public override bool CanGuideStart()
	{
		if(!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.PassiveSkillTutorialEnabled)
		{
			return false;
		}
		
		if(!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) //not a guide I can start, but another guide is active
		{
			return false;
		}

		if(HasGuideFinished())
		{
			return false;
		}
		
		if(!GuideManager.instance.HasGuideFinished()) //another guide has finished
		{
			return false;
		}

		PassiveSkill firstSkill = FirstSkill();
		if(firstSkill.Owned || PlayerManager.instance.HasPrestiged())
		{
			GuideFinish();
			return false;
		}

		//Check to see if you just leveled up
		if(PlayerManager.instance.Player.Level == firstSkill.LevelRequired)
		{
			// Being exactly at the first skill's level starts the guide even below the configured
			// tutorial stage.
			return true;
		}
		
		if(OpponentManager.instance.Stage < ConfigManager.instance.PassiveSkillTutorialStage)
		{
			return false;
		}
		
		return true;
	}
	
	public PassiveSkill FirstSkill()
	{
		// Sorting a copy leaves the manager's list untouched, and the skill with the lowest
		// LevelRequired comes first.
		List<PassiveSkill> allSkillCopies = new List<PassiveSkill>(PassiveSkillManager.instance.GetAllSkillsForTeammate(PlayerManager.instance.Player));
		allSkillCopies.Sort( (PassiveSkill x, PassiveSkill y) => x.LevelRequired.CompareTo(y.LevelRequired));
		return allSkillCopies[0];
	}
	
	public override bool GuideStart()
	{
		if(!base.GuideStart())
		{
			return false;
		}
		
		GuideManager.instance.ActiveGuide = GetType().Name;
		return true;
	}

	public override bool CheckIfFinished()
	{
		if(!base.CheckIfFinished())
		{
			return false;
		}

		GuideManager.instance.ActiveGuide = null;
		return true;
	}

	public override void LoadCurrentStep()
	{
		base.LoadCurrentStep();
	}
	
	public override void Reset()
	{
		base.Reset();
		LoadSteps();
	}
}
