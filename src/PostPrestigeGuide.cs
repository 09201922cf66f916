/*
 * Defines the one-step tutorial shown after a prestige, gated by the same PrestigeTutorialEnabled
 * flag as PrestigeGuide. It runs only for players who have prestiged. GuideStart and
 * CheckIfFinished set and clear GuideManager.ActiveGuide.
 */
using UnityEngine;
using System.Collections.Generic;

using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PostPrestigeGuide : GuidedGameplay<PostPrestigeGuide>
{
	protected override void Awake()
	{
		base.Awake();
		LoadSteps();
	}
	
	private void LoadSteps()
	{
		AddSteps(new List<GuideStep>() {
			new GuideSteps.PostPrestige.PostPrestige()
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

		if(!PlayerManager.instance.HasPrestiged())
		{
			return false;
		}

		// More than one recorded prestige means the first one is past, so the guide is marked
		// finished instead of starting.
		if(AchievementManager.instance.GetRecord("num_prestiges") > 1)
		{
			GuideFinish();
			return false;
		}
		
		return true;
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
