/*
 * One-step guide explaining objectives. It starts once after the intro tutorial, when the opponent
 * stage reaches the configured ObjectivesTutorialStage. Unlike the hire guides, its CanGuideStart
 * never finishes the guide and only waits for its conditions.
 */
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class ObjectivesGuide : GuidedGameplay<ObjectivesGuide> {

	protected override void Awake() {
		base.Awake();
		LoadSteps();
	}

	void LoadSteps() {
		AddSteps(new List<GuideStep> {
			new GuideSteps.Objectives.ExplainObjectives()
		});
	}

	public override bool CanGuideStart() {
		if (!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.ObjectivesTutorialEnabled) {
			return false;
		}

		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) {
			return false;
		}

		if (HasGuideFinished()) {
			return false;
		}

		if (!GuideManager.instance.HasGuideFinished()) {
			return false;
		}

		if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued()) {
			return false;
		}

		// It also waits while any dialog is showing or queued and while the bottom menu reports a
		// tab other than None.
		if (OpponentManager.instance.Stage >= ConfigManager.instance.ObjectivesTutorialStage && SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) == BottomMenu.Tab.None) {
			return true;
		}

		return false;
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
