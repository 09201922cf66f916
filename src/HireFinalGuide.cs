/*
 * Third hire guide: it walks the player through another premium pack and hiring into team slot 3.
 * It starts once the intro tutorial is over and the opponent stage reaches that slot's minimum.
 * When the guide need not run, its start check hires or finishes directly.
 */
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class HireFinalGuide : GuidedGameplay<HireFinalGuide> {

	protected override void Awake() {
		base.Awake();
		LoadSteps();
	}

	void LoadSteps() {
		AddSteps(new List<GuideStep> {
			new GuideSteps.HireFinal.HireAnother(),
			new GuideSteps.HireFinal.AnotherPremiumPack(),
			new GuideSteps.HireFinal.TapPremiumPack(),
			new GuideSteps.HireFinal.BuyPremiumPack(),
			new GuideSteps.HireFinal.OpenPremiumPack(),
			new GuideSteps.HireFinal.MuchStronger(),
			new GuideSteps.HireFinal.TapSlot(),
			new GuideSteps.HireFinal.TapTeammate(),
			new GuideSteps.HireFinal.TapHire()
		});
	}

	public override bool CanGuideStart() {
		if (!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.HireTutorial3Enabled) {
			return false;
		}

		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) {
			return false;
		}

		if (HasGuideFinished()) {
			return false;
		}

		// Progress saved past the second step (index 2 or more) is not replayed. The fixed
		// teammate is unlocked if locked, hired into slot 3, and the guide is finished.
		if (!HasGuideFinished() && _currentStepIndex > 1) {
			Teammate kofi = TeammateManager.instance.TeammateForIdentifier("kofi_kingston");
			if (kofi.Grade == Teammate.Grades.Locked) { // Technically we want them unlocked, but we only hire if removed
				kofi.Unlock(1);
			}
			CombatManager.instance.HireTeammate(kofi, 3, true, false);
			GuideFinish();
			return false;
		}

		// Four or more teammates means slot 3 is already filled, so the guide is marked finished
		// without running.
		if (CombatManager.instance.GetTeammates().Count >= 4) {
			GuideFinish();
			return false;
		}

		return GuideManager.instance.HasGuideFinished() && OpponentManager.instance.Stage >= ConfigManager.instance.GetMinStageForSlot(3);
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
