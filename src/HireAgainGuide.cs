/*
 * Second hire guide: it walks the player through buying and opening a premium pack and hiring into
 * team slot 2. It starts once the intro tutorial is over and the opponent stage reaches that
 * slot's minimum. When the guide need not run, its start check hires or finishes directly.
 */
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class HireAgainGuide : GuidedGameplay<HireAgainGuide> {

	protected override void Awake() {
		base.Awake();
		LoadSteps();
	}

	void LoadSteps() {
		AddSteps(new List<GuideStep> {
			new GuideSteps.HireAgain.HireAnother(),
			new GuideSteps.HireAgain.TryPremiumPack(),
			new GuideSteps.HireAgain.TapPremiumPack(),
			new GuideSteps.HireAgain.BuyPremiumPack(),
			new GuideSteps.HireAgain.OpenPremiumPack(),
			new GuideSteps.HireAgain.Awesome(),
			new GuideSteps.HireAgain.TapSlot(),
			new GuideSteps.HireAgain.TapTeammate(),
			new GuideSteps.HireAgain.TapHire()
		});
	}

	public override bool CanGuideStart() {
		if (!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.HireTutorial2Enabled) {
			return false;
		}

		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) {
			return false;
		}

		if (HasGuideFinished()) {
			return false;
		}

		// Progress saved past the second step (index 2 or more) is not replayed. The fixed
		// teammate is unlocked if locked, hired into slot 2, and the guide is finished.
		if (!HasGuideFinished() && _currentStepIndex > 1) {
			Teammate bayley = TeammateManager.instance.TeammateForIdentifier("bayley");
			if (bayley.Grade == Teammate.Grades.Locked) { // Technically we want them unlocked, but we only hire if removed
				bayley.Unlock(1);
			}
			CombatManager.instance.HireTeammate(bayley, 2, true, false);
			GuideFinish();
			return false;
		}

		// Three or more teammates means slot 2 is already filled, so the guide is marked finished
		// without running.
		if (CombatManager.instance.GetTeammates().Count >= 3) {
			GuideFinish();
			return false;
		}

		return GuideManager.instance.HasGuideFinished() && OpponentManager.instance.Stage >= ConfigManager.instance.GetMinStageForSlot(2);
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
