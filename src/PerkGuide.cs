/*
 * Defines the seven-step perk tutorial. It starts once the stage reaches PerkTutorialStage with no
 * bottom-menu tab open and no dialog showing or queued. It also needs tutorials and this guide
 * enabled and no other guide active. Unlike the prestige and passive-skill guides, it never marks
 * itself finished from CanGuideStart. GuideStart and CheckIfFinished set and clear
 * GuideManager.ActiveGuide, holding the other guides back meanwhile.
 */
using UnityEngine;
using System.Collections.Generic;

using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PerkGuide : GuidedGameplay<PerkGuide>
{
	protected override void Awake()
	{
		base.Awake();
		LoadSteps();
	}
	
	private void LoadSteps()
	{
		AddSteps(new List<GuideStep>() {
			new GuideSteps.Perks.ExplainCollect(),
			new GuideSteps.Perks.CollectPerkPoints(),
			new GuideSteps.Perks.ExplainSpendingPoints(),
			new GuideSteps.Perks.SelectTeammate(),
			new GuideSteps.Perks.TeammateDetails(),
			new GuideSteps.Perks.UpgradePerk(),
			new GuideSteps.Perks.WrapUp()
		});
	}
	
	public override bool CanGuideStart()
	{
		if(!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.PerkTutorialEnabled)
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
		
		if(DialogManager.instance.IsAnyDialogShowingOrQueued()) //another dialog is up, either showing or in the queue
		{
			return false;
		}
		
		if(OpponentManager.instance.Stage >= ConfigManager.instance.PerkTutorialStage && BottomMenu.instance.ActiveTab() == BottomMenu.Tab.None)
		{
			return true;
		}
		
		return false;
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
		// Reloads the same steps that Awake adds, after the base reset.
		LoadSteps();
	}
}
