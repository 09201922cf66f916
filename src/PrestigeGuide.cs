/*
 * Defines the two-step prestige tutorial. It marks itself finished for players who have already
 * prestiged. Otherwise it starts once the stage reaches PrestigeTutorialStage, or earlier if
 * prestige is unlocked while no bottom-menu tab is open. GuideStart and CheckIfFinished set and
 * clear GuideManager.ActiveGuide.
 */
using UnityEngine;
using System.Collections.Generic;

using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PrestigeGuide : GuidedGameplay<PrestigeGuide>
{
	protected override void Awake()
	{
		base.Awake();
		LoadSteps();
	}
	
	private void LoadSteps()
	{
		AddSteps(new List<GuideStep>() {
			new GuideSteps.Prestige.PrestigeUnlocked(),
			new GuideSteps.Prestige.PrestigeNow()
		});
	}
	
	public override bool CanGuideStart()
	{
		if(!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.PrestigeTutorialEnabled)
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
		
		if(PlayerManager.instance.HasPrestiged())
		{			
			GuideFinish();
			return false;
		}

		// The stage rule starts the guide whatever tab is open; only the unlock path below
		// requires no tab.
		if(OpponentManager.instance.Stage >= ConfigManager.instance.PrestigeTutorialStage)
		{
			return true;
		}

		if(PlayerManager.instance.PrestigeUnlocked() && SceneSingleton<BottomMenu>.instance.ActiveTab() == BottomMenu.Tab.None)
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
		LoadSteps();
	}
}
