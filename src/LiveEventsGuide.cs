/*
 * Three-step guide introducing live events to a player who has finished the intro tutorial and can
 * join a running event. CanGuideStart checks the config flag, the shared ActiveGuide lock and the
 * event shown by the icon registered with GuideManager.
 */
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class LiveEventsGuide : GuidedGameplay<LiveEventsGuide> {

	protected override void Awake() {
		base.Awake();
		LoadSteps();
	}

	void LoadSteps() {
		AddSteps(new List<GuideStep> {
			new GuideSteps.LiveEvents.LiveEventsUnlocked(),
			new GuideSteps.LiveEvents.JoinLiveEvent(),
			new GuideSteps.LiveEvents.PrestigeToJoin()
		});
	}

	public override bool CanGuideStart() {
		if (!GuideManager.instance.IsTutorialEnabled() || !ConfigManager.instance.LiveEventsTutorialEnabled) {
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

		// A player who has already joined an event never sees the guide; it is marked finished.
		if (AchievementManager.instance.GetRecord("events_joined") > 0) {
			GuideFinish();
			return false;
		}

		// The icon must be registered under "TimedCanvasIcon"; the cast throws if another type is
		// stored there. The event must be joinable and end at least 3600 s after backend time, so
		// an event ending in 45 minutes (2700 s) blocks the start.
		TimedCanvasButton eventButton = (TimedCanvasButton)GuideManager.instance.ComponentForKey("TimedCanvasIcon");
		if (eventButton == null || eventButton.currentEvent == null || !LiveEventsManager.instance.initialized || !LiveEventsManager.instance.LiveEventsUnlocked() ||
				!OpponentManager.instance.HasRequiredResourcesForEvent(eventButton.currentEvent) ||
				eventButton.currentEvent.end.Subtract(BackendManager.instance.GetTime(true, true)).TotalSeconds < 60 * 60) {
			return false;
		}

		return true;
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
