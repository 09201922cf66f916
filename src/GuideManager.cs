/*
 * Runs the first-time tutorial as a guide and gives the other guides a shared overlay toolbox, a
 * component registry and a start lock. Its steps load in Awake and again on Reset, and its
 * position is kept in PlayerPrefs. Guide steps call the Add and Remove methods to show or hide a
 * tap blocker, a spotlight cutout, character dialogs, tap fingers, an arrow and big text. All of
 * these except big text are built once from Resources prefabs and afterwards only reactivated, and
 * each Add re-runs the layering pass. After the tutorial ends, game events drive
 * AttemptOtherGuides to start follow-up guides.
 */
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine;
using I2.Loc;
using System;

public class GuideManager : GuidedGameplay<GuideManager> {

	/// <summary>
	/// Key-to-object registry that lets guides and steps reach scene objects without direct
	/// references; LiveEventsGuide reads its "TimedCanvasIcon" entry. It is created in Awake and
	/// emptied by Reset.
	/// </summary>
	Dictionary<string, object> _components;

	public string ActiveGuide; // if this is set, no other guides can start.

	public TapBlocker Blocker;
	public OverlayWithCutout Spotlight;
	public CharacterDialog LeftCharacterDialog;
	public CharacterDialog RightCharacterDialog;
	public TapFinger[] Fingers;
	public TapArrow Arrow;
	public EpicElement BigText;

	protected override void Awake() {
		base.Awake();
		_components = new Dictionary<string, object>();
		LoadSteps();
	}

	/// <summary>
	/// Steps are added in play order, and a step's list position is the index that LogCurrentStep
	/// reports and SaveCurrentStep stores. Inserting or reordering entries therefore changes which
	/// step an already saved index points to.
	/// </summary>
	void LoadSteps() {
		AddSteps(new List<GuideStep> {
			// Intro tutorial
			new GuideSteps.Tutorial.TryAndBeat(),
			new GuideSteps.Tutorial.FightTripleH(),
			new GuideSteps.Tutorial.TapToAttack(),
			new GuideSteps.Tutorial.DontHaveAChance(),
			new GuideSteps.Tutorial.TripleHAttacks(),
			new GuideSteps.Tutorial.CenaArrives(),
			new GuideSteps.Tutorial.CenaAddresses(),
			new GuideSteps.Tutorial.CenaAttacks(),
			new GuideSteps.Tutorial.TripleHLeaves(),
			new GuideSteps.Tutorial.CenaAdvice(),
			new GuideSteps.Tutorial.Stage1(),
			new GuideSteps.Tutorial.TapToBeat(),
			new GuideSteps.Tutorial.LevelPlayer(),
			new GuideSteps.Tutorial.WaitSomeStages(),
			new GuideSteps.Tutorial.FreePack(),
			new GuideSteps.Tutorial.OpenFreePack(),
			new GuideSteps.Tutorial.AutoHire(),
			new GuideSteps.Tutorial.ExplainTeammate(),
			new GuideSteps.Tutorial.KeepTapping(),
			new GuideSteps.Tutorial.YoureReady(),
			new GuideSteps.Tutorial.MainEvent(),
			new GuideSteps.Tutorial.WaitSignature(),
			new GuideSteps.Tutorial.DoSignature(),
			new GuideSteps.Tutorial.WaitLevelTeammates(),
			new GuideSteps.Tutorial.LevelTeammates(),
			new GuideSteps.Tutorial.ExplainIdle(),
			new GuideSteps.Tutorial.PromptNotifs()

		});
	}

	/// <summary>
	/// Always true, because whether the intro tutorial still has work is judged by its saved step.
	/// The other guides instead check config, stage and the ActiveGuide lock.
	/// </summary>
	public override bool CanGuideStart() {
		return true;
	}

	public override bool GuideStart() {
		if (!base.GuideStart()) {
			return false;
		}
		// Takes the shared lock with the type name "GuideManager". The other guides' CanGuideStart
		// return false while ActiveGuide is non-null and they are unfinished.
		ActiveGuide = GetType().Name;
		return true;
	}
	
	public override bool CheckIfFinished() {
		if (!base.CheckIfFinished()) {
			return false;
		}
		// The lock is released only once the base class reports the guide finished.
		ActiveGuide = null;
		return true;
	}

	public override void LogCurrentStep() {
		// Nothing is sent when the index is at or past the end of the step list.
		if (_currentStepIndex >= _steps.Count) {
			return;
		}

		GuideStep step = _steps[_currentStepIndex];

		// Step numbers are one-based: index 0 is sent as "Tutorial Step 1" with Step Number 1 and
		// a class name such as TryAndBeat. A null entry is reported as "Finished".
		Dictionary<string, object> eventParameters = new Dictionary<string, object>() {
				{"Guide Name", "Initial Tutorial"},
				{"Step Number", _currentStepIndex + 1},
				{"Step Name", step == null ? "Finished" : step.GetType().Name}
		};
		AnalyticsManager.instance.TagEvent("Tutorial Step " + (_currentStepIndex + 1), eventParameters);

		// The completion event fires when the index points at the last entry of _steps, so it is
		// sent as that step is logged, not after it ends.
		if (_currentStepIndex == _steps.Count - 1){
			var wtf = new Dictionary<string, string>(){
				{"af_content_id","tutorial"}
			};
			AppsFlyerManager.instance.TrackEvent("af_tutorial_completion", wtf);
		}		
	}

	public override void LoadCurrentStep() {
		// PlayerPrefs.GetInt returns 0 for a missing key, so a fresh install starts at the first
		// step.
		_currentStepIndex = PlayerPrefs.GetInt("TutorialStep");
	}

	public override void SaveCurrentStep() {
		PlayerPrefs.SetInt("TutorialStep", _currentStepIndex);
		PlayerPrefs.Save(); // force writes the file to disk
	}

	public override void Reset() {
		base.Reset();
		// base.Reset runs first; then the registry is emptied, fresh step objects are loaded and
		// the lock is dropped.
		_components.Clear();
		LoadSteps();
		ActiveGuide = null;
	}

	public bool SetComponentForKey(string key, object component, bool force = false) {
		// Without force, an existing non-null value wins and false is returned. A key mapped to
		// null counts as empty and is overwritten, and force always replaces the old value.
		if (!force && ComponentForKey(key) != null) {
			return false;
		}
		_components[key] = component;
		return true;
	}

	public object ComponentForKey(string key) {
		object component = null;
		// TryGetValue leaves component null for an unknown key, so callers get null rather than an
		// exception; a null key still throws ArgumentNullException.
		_components.TryGetValue(key, out component);
		return component;
	}

	public void RemoveComponentForKey(string key) {
		_components.Remove(key);
	}

	public TapBlocker AddBlocker(GameObject blockerParent) {
		// The first call instantiates the prefab and keeps it. Later calls reactivate that
		// instance and clear HasBeenClicked, so a click from an earlier step is not seen again.
		if (Blocker == null) {
			GameObject blockerObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/TapBlocker"));
			Blocker = blockerObject.GetComponent<TapBlocker>();
		} else {
			Blocker.gameObject.SetActive(true);
			Blocker.HasBeenClicked = false;
		}

		Blocker.TimeAdded = System.DateTime.Now;
		// worldPositionStays false keeps the prefab's local layout under the new parent.
		Blocker.transform.SetParent(blockerParent.transform, false);
		Blocker.GetComponent<CanvasGroup>().alpha = 0.0f;
		// Layering runs after reparenting, because the sibling index it reads for the blocker
		// belongs to the new parent.
		EnsureProperLayering();

		// The back button stays off until RemoveBlocker or RemoveSpotlight re-enables it. Either
		// call turns it back on even while the other overlay is still shown.
		BackButtonManager.instance.backButtonEnabled = false;

		return Blocker;
	}

	public void RemoveBlocker() {
		if (Blocker != null) {
			// The blocker is only hidden, not destroyed, so the next AddBlocker reuses it.
			Blocker.gameObject.SetActive(false);
			BackButtonManager.instance.backButtonEnabled = true;
		}
	}

	public OverlayWithCutout AddSpotlight(GameObject spotlightParent, GameObject targetObject, Texture2D alphaMask = null) {
		// The spotlight is not reactivated here, because RemoveSpotlight only clears its targets
		// and leaves it active.
		if(Spotlight == null) {
			GameObject spotlightObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/SpotlightOverlay"));
			Spotlight = spotlightObject.GetComponent<OverlayWithCutout>();
		}

		Spotlight.HasBeenClicked = false;
		Spotlight.TimeAdded = System.DateTime.Now;
		Spotlight.transform.SetParent(spotlightParent.transform, false);
		// The cast requires targetObject to carry a RectTransform; any other Transform throws
		// InvalidCastException.
		Spotlight.SetTarget((RectTransform)targetObject.transform, alphaMask);
		EnsureProperLayering();

		BackButtonManager.instance.backButtonEnabled = false;

		return Spotlight;
	}

	public void RemoveSpotlight() {
		if (Spotlight != null) {
			// The spotlight GameObject stays active, so EnsureProperLayering can still pick it as
			// the anchor when no blocker is active.
			Spotlight.ClearTargets();
			BackButtonManager.instance.backButtonEnabled = true;
		}
	}

	public EpicElement AddBigText(string text, string textColorHex = null, EpicElement.EndAnimation endAnim = EpicElement.EndAnimation.None, int fontSize = 0, BigTextManager.EpicStyle style = BigTextManager.EpicStyle.Default) {
		Color textColor = Color.white;
		// With no hex string the text is white; a given string is parsed as an HTML color such as
		// "#FF0000".
		if (textColorHex != null) {
			ColorUtility.TryParseHtmlString(textColorHex, out textColor);
		}
		// The new element replaces BigText without removing the earlier one, so RemoveBigText
		// destroys only the most recent text.
		BigText = SceneSingleton<BigTextManager>.instance.EnqueueText(text, textColor, style, true, true, 0.1f, endAnim, fontSize);
		EnsureProperLayering();
		return BigText;
	}

	public EpicElement AddBigTextLocalized(string term, string textColorHex = null, EpicElement.EndAnimation endAnim = EpicElement.EndAnimation.None, int fontSize = 0, BigTextManager.EpicStyle style = BigTextManager.EpicStyle.Default) {
		// The "{[BR]}" token in the translation becomes a line break.
		string text = LocalizationManager.GetTermTranslation(term).Replace("{[BR]}", "\n");
		return AddBigText(text, textColorHex, endAnim, fontSize, style);
	}

	public void RemoveBigText() {
		if (BigText != null) {
			// Big text is destroyed rather than hidden, and the field is cleared even when nothing
			// was destroyed. Each AddBigText therefore gets a new element from BigTextManager.
			GameObject.Destroy(BigText.gameObject);
		}
		BigText = null;
	}

	public CharacterDialog AddCharacterDialog(bool leftCharacter, GameObject characterParent, Vector3 nudge) {
		CharacterDialog characterDialog;
		// The left and right dialogs come from separate prefabs, each created on first use;
		// showing one does not hide the other.
		if (leftCharacter) {
			if (LeftCharacterDialog == null) {
				GameObject leftDialogObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/LeftCharacterDialog"));
				LeftCharacterDialog = leftDialogObj.GetComponent<CharacterDialog>();
			} else {
				LeftCharacterDialog.gameObject.SetActive(true);
			}
			characterDialog = LeftCharacterDialog;
		} else {
			if (RightCharacterDialog == null) {
				GameObject rightDialogObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/RightCharacterDialog"));
				RightCharacterDialog = rightDialogObj.GetComponent<CharacterDialog>();
			} else {
				RightCharacterDialog.gameObject.SetActive(true);
			}
			characterDialog = RightCharacterDialog;
		}

		characterDialog.ContinueText.enabled = true;
		// The image resets to the first entry of possibleSprites on every call, so possibleSprites
		// must not be empty.
		characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[0];

		characterDialog.transform.SetParent(characterParent.transform, false);
		// The nudge is set after reparenting, so it is an offset in the new parent's local space.
		characterDialog.transform.localPosition = nudge;
		characterDialog.GetComponent<CanvasGroup>().alpha = 0.0f;
		characterDialog.SetLargeCharacterImage(characterDialog.possibleSprites[0]);
		EnsureProperLayering();

		return characterDialog;
	}

	public CharacterDialog GetActiveCharacterDialog() {
		// The left dialog wins when both dialogs are active; null means neither is shown.
		if (LeftCharacterDialog != null && LeftCharacterDialog.gameObject.activeSelf) {
			return LeftCharacterDialog;
		} else if (RightCharacterDialog != null && RightCharacterDialog.gameObject.activeSelf) {
			return RightCharacterDialog;
		}
		return null;
	}

	public void RemoveCharacterDialog() {
		if (LeftCharacterDialog != null) {
			LeftCharacterDialog.gameObject.SetActive(false);
		}
		if (RightCharacterDialog != null) {
			RightCharacterDialog.gameObject.SetActive(false);
		}
	}

	public TapFinger[] AddFingers(GameObject fingerParent) {
		// Two fingers are created once (the serialized array starts empty); later calls reuse them.
		int howMany = 2;
		if (Fingers == null || Fingers.Length == 0) {
			Fingers = new TapFinger[howMany];
			for (int i = 0; i < howMany; i++) {
				GameObject arrowObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/TapFinger"));
				Fingers[i] = arrowObject.GetComponent<TapFinger>();
			}
		}

		// Every call rewinds each finger's animation, shows it and moves it under the new parent,
		// so reused fingers start like new ones.
		for (int i = 0; i < Fingers.Length; i++) {
			Fingers[i].animationProgress = 0;
			Fingers[i].gameObject.SetActive(true);
			Fingers[i].transform.SetParent(fingerParent.transform, false);
			Fingers[i].GetComponent<CanvasGroup>().alpha = 0.0f;
		}
		
		EnsureProperLayering();

		return Fingers;
	}
	public void RemoveFingers() {
		if (Fingers != null && Fingers.Length > 0) {
			for (int i = 0; i < Fingers.Length; i++) {
				Fingers[i].gameObject.SetActive(false);
			}
		}
	}

	public TapArrow AddTapArrow(GameObject arrowParent, GameObject arrowTarget, Vector3 nudge) {
		if (Arrow == null) {
			GameObject arrowObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/FTUE/TapArrow"));
			Arrow = arrowObject.GetComponent<TapArrow>();
		} else {
			Arrow.gameObject.SetActive(true);
		}
		// The arrow first goes under the target with worldPositionStays false, so the nudge is
		// measured in the target's local space; for example (0, 80, 0) is 80 units above the
		// target's pivot. The second SetParent, with worldPositionStays true, moves it under
		// arrowParent while keeping that on-screen spot.
		Arrow.transform.SetParent(arrowTarget.transform, false);
		Arrow.transform.localPosition = nudge;
		Arrow.transform.SetParent(arrowParent.transform, true);
		Arrow.GetComponent<CanvasGroup>().alpha = 0.0f;
		EnsureProperLayering();

		return Arrow;
	}
	public void RemoveTapArrow() {
		if (Arrow != null) {
			Arrow.gameObject.SetActive(false);
		}
	}

	private void EnsureProperLayering() {
		// EpicElements need to be after blockers, and arrows always need to be after elements
		GameObject theBeat = null;
		// The anchor is the active blocker, or else the active spotlight; with neither active,
		// nothing is reordered.
		if (Blocker != null && Blocker.gameObject.activeSelf) {
			theBeat = Blocker.gameObject;
		} else if (Spotlight != null && Spotlight.gameObject.activeSelf) {
			theBeat = Spotlight.gameObject;
		}

		if (theBeat != null) {
			// Each overlay is moved to the same index just past the anchor. Within one parent,
			// each later move lands at that index and pushes earlier-moved ones one place up, so
			// the arrow, moved first, ends up drawn over the rest.
			int nextIndex = theBeat.gameObject.transform.GetSiblingIndex() + 1;
			if (Arrow && Arrow.gameObject.activeSelf) {
				Arrow.gameObject.transform.SetSiblingIndex(nextIndex);
			}
			// Big text is moved whenever it exists, without the activeSelf check the other
			// overlays get.
			if (BigText) {
				BigText.gameObject.transform.SetSiblingIndex(nextIndex);
			}
			if (LeftCharacterDialog && LeftCharacterDialog.gameObject.activeSelf) {
				LeftCharacterDialog.gameObject.transform.SetSiblingIndex(nextIndex);
			}
			if (RightCharacterDialog && RightCharacterDialog.gameObject.activeSelf) {
				RightCharacterDialog.gameObject.transform.SetSiblingIndex(nextIndex);
			}
			// Only the first finger's state is checked, since AddFingers and RemoveFingers always
			// toggle all fingers together.
			if (Fingers != null && Fingers.Length > 0 && Fingers[0].gameObject.activeSelf) {
				for (int i = 0; i < Fingers.Length; i++) {
					Fingers[i].gameObject.transform.SetSiblingIndex(nextIndex);
				}
			}
		}
	}

	/// <summary>
	/// Always true; every other guide checks this first, together with its own config flag.
	/// </summary>
	public bool IsTutorialEnabled() {
		return true;
	}

	// GuideListeners

	public void AttachGuideListeners() {
		// Attach new listeners
		OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
		SceneSingleton<BottomMenu>.instance.OnTabChanged += OnTabChanged;
		PlayerManager.instance.OnPlayerLeveledUp += OnPlayerLevelUp;

		// One immediate attempt lets a guide start without waiting for an event. The handlers are
		// never removed here, so calling this method twice makes each event run AttemptOtherGuides
		// twice.
		AttemptOtherGuides();
	}

	/// <summary>
	/// The three handlers ignore their arguments and only re-check which guide may start.
	/// </summary>
	public void OnOpponentChanged(Opponent opponent) {
		AttemptOtherGuides();
	}

	public void OnTabChanged(BottomMenu.Tab tab) {
		AttemptOtherGuides();
	}

	public void OnPlayerLevelUp(IAlliedCombatant combatant) {
		AttemptOtherGuides();
	}

	// Trigger other possible guides that can occour based on events
	public void AttemptOtherGuides() {
		if (!HasGuideFinished()) {
			return; // Wait until the regular tutorial is over
		}

		// At most one guide starts per call, in this fixed priority order. The chain stops at the
		// first CanGuideStart that returns true, so a later guide's CanGuideStart, which for hire
		// guides can hire a teammate and finish, runs only after every earlier one returned false.
		if (HireGuide.instance.CanGuideStart()) {
			HireGuide.instance.GuideStart();
		} else if (HireAgainGuide.instance.CanGuideStart()) {
			HireAgainGuide.instance.GuideStart();
		} else if (HireFinalGuide.instance.CanGuideStart()) {
			HireFinalGuide.instance.GuideStart();
		} else if (PrestigeGuide.instance.CanGuideStart()) {
			PrestigeGuide.instance.GuideStart();
		} else if (PassiveSkillsGuide.instance.CanGuideStart()) {
			PassiveSkillsGuide.instance.GuideStart();
		}
	}
}
