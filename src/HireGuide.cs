/*
 * First hire guide: it shows how to open a free pack and hire a teammate into slot 1. It starts
 * once the intro tutorial is over and the opponent stage reaches slot 1's minimum. GuideStart and
 * CheckIfFinished take and release the shared ActiveGuide lock on GuideManager.
 */
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class HireGuide : GuidedGameplay<HireGuide> {

	protected override void Awake() {
		base.Awake();
		LoadSteps();
	}

	void LoadSteps() {
		AddSteps(new List<GuideStep> {
			new GuideSteps.Hire.HireAnother(),
			new GuideSteps.Hire.AnotherFreePack(),
			new GuideSteps.Hire.TapFreePack(),
			new GuideSteps.Hire.OpenFreePack(),
			new GuideSteps.Hire.LetsHire(),
			new GuideSteps.Hire.TapSlot(),
			new GuideSteps.Hire.TapTeammate(),
			new GuideSteps.Hire.TapHire()
		});
	}

	public override bool CanGuideStart() {
		if (!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.HireTutorial1Enabled) {
			return false;
		}

		// The lock check comes first, so while this guide is running, its own name in ActiveGuide
		// also makes it report false.
		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) {
			return false;
		}

		if (HasGuideFinished()) {
			return false;
		}

		// Progress saved at index 2 or later is not replayed. The fixed teammate is unlocked if
		// locked, hired into slot 1, and the guide is finished.
		if (!HasGuideFinished() && _currentStepIndex > 1){
			Teammate bigCass = TeammateManager.instance.TeammateForIdentifier("big_cass");
			if (bigCass.Grade == Teammate.Grades.Locked) { // Technically we want them unlocked, but we only hire if removed
				bigCass.Unlock(1);
			}
			CombatManager.instance.HireTeammate(bigCass, 1, true, false);
			GuideFinish();
			return false;
		}

		// Two or more teammates means slot 1 is filled, so the guide finishes without running.
		if (CombatManager.instance.GetTeammates().Count >= 2) {
			GuideFinish();
			return false;
		}

		return GuideManager.instance.HasGuideFinished() && OpponentManager.instance.Stage >= ConfigManager.instance.GetMinStageForSlot(1);
	}

	public override bool GuideStart() {
		if (!base.GuideStart()) {
			return false;
		}
		GuideManager.instance.ActiveGuide = GetType().Name;
		return true;
	}

	public override bool CheckIfFinished() {
		if (!base.CheckIfFinished()) {
			return false;
		}
		GuideManager.instance.ActiveGuide = null;
		return true;
	}

	public override void LoadCurrentStep() {
		base.LoadCurrentStep();
	}
	
	public override void Reset() {
		base.Reset();
		LoadSteps();
	}
}
