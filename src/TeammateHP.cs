/*
 * Draws a health bar for the teammate or player character above this object, using two images. One
 * image snaps to current health, and the other trails it, holding half a second after damage and
 * then easing down over half a second. The bar shows only while its owner is damaged but below
 * total health. Update shows the bar at once, and fades it out a second after that stops being
 * true. The isAnimating flag keeps UpdateFill from moving the trailing image while AnimateFill
 * owns it.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;

[RequireComponent(typeof(Image))]
public class TeammateHP : MonoBehaviour {
	const float FILL_CHANGE_HOLD_TIME = 0.5f;
	const float FILL_CHANGE_TIME = 0.5f;

	[SerializeField] Image animateDownImage;
	[SerializeField] Image snapToCurrentImage;

	TeammateAnimation ownerTmt;
	PlayerCharacterAnimation ownerPlayer;
	bool isAnimating = false;
	Coroutine fillRoutine;

	CanvasGroup canvasGroup;

	float elapsed = 0;

	void Awake () {
		ownerTmt = GetComponentInParent<TeammateAnimation>();
		ownerPlayer = GetComponentInParent<PlayerCharacterAnimation>();

		// The CanvasGroup is added at runtime so Update can fade the bar, and it never blocks
		// input.
		canvasGroup = gameObject.AddComponent<CanvasGroup>();
		canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
	}

	void Start () {
		CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
		CombatManager.instance.OnTeammateDamaged += OnTeammateDamaged;
		CombatManager.instance.OnTeammatesHealed += OnTeammatesHealed;
		CombatManager.instance.OnTeammateRevived += OnTeammateRevived;
		CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;
		OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;

		// Passes null because OnTeammatesChanged ignores its list; the call only sets the initial
		// alpha and fill.
		OnTeammatesChanged(null);
	}

	void OnDisable()
	{
		// Coroutines stop when the object is deactivated, so the flag is cleared here; otherwise
		// UpdateFill would stop syncing the trailing image.
		isAnimating = false;
	}

	void OnDestroy()
	{
		CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
		CombatManager.instance.OnTeammateDamaged -= OnTeammateDamaged;
		CombatManager.instance.OnTeammatesHealed -= OnTeammatesHealed;
		CombatManager.instance.OnTeammateRevived -= OnTeammateRevived;
		CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOut;
		OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
	}

	IAlliedCombatant GetCombatant()
	{
		if (ownerTmt != null)
			return ownerTmt.Teammate;
		else if (ownerPlayer != null)
			return PlayerManager.instance.Player;
		return null;
	}

	void Update()
	{
		var shouldShow = IsActive();
		var currentAlpha = canvasGroup.alpha;

		if (shouldShow && currentAlpha < 1)
		{
			canvasGroup.alpha = 1;
			elapsed = 0;
		}
		else if (!shouldShow && currentAlpha > 0)
		{
			// After one second in the hidden state, the bar fades over FILL_CHANGE_TIME; at 60
			// frames per second, alpha drops about 0.033 per frame.
			if (elapsed >= 1)
				canvasGroup.alpha = currentAlpha - Time.deltaTime / FILL_CHANGE_TIME;
			else
				elapsed += Time.deltaTime;
		}
		else
			elapsed = 0;
	}

	public void OnTeammatesChanged(IList<Teammate> teammates) {
		canvasGroup.alpha = IsActive() ? 1 : 0;

		if (GetCombatant() != null) {
			UpdateFill();
		}
	}

	public void OnTeammateDamaged(IAlliedCombatant teammate, double damage) {
		if (teammate == GetCombatant()) {
			// Restarts the animation from the trailing image's current fill, so repeated hits do
			// not run overlapping animations.
			if (fillRoutine != null)
				StopCoroutine(fillRoutine);
			fillRoutine = StartCoroutine(AnimateFill());
		}
	}

	public void OnOpponentChanged(Opponent opponent) {
	}

	public void OnTeammatesHealed() {
		if (GetCombatant() != null) {
			UpdateFill();
		}
	}

	public void OnTeammateKnockedOut(IAlliedCombatant teammate) {
		if (teammate == GetCombatant()) {
			if (fillRoutine != null)
				StopCoroutine(fillRoutine);
			fillRoutine = StartCoroutine(AnimateFill());
		}
	}

	void UpdateFill() {
		var maxHealth = GetCombatant().TotalHealth(true, true);
		// Health is shown as a fraction: 800 total health with 200 damage gives 0.75.
		snapToCurrentImage.fillAmount = (float)((maxHealth - GetCombatant().SustainedDamage) / maxHealth);
		if (!isAnimating)
			animateDownImage.fillAmount = snapToCurrentImage.fillAmount;
	}

	IEnumerator AnimateFill() {
		isAnimating = true;
		var maxHealth = GetCombatant().TotalHealth(true, true);
		// Starts from wherever the trailing image is, which may be partway through an earlier
		// animation.
		var startingFill = animateDownImage.fillAmount;
		snapToCurrentImage.fillAmount = (float)((maxHealth - GetCombatant().SustainedDamage) / maxHealth);

		yield return new WaitForSeconds(FILL_CHANGE_HOLD_TIME);

		var startingTime = Time.time;
		var endingTime = Time.time + FILL_CHANGE_TIME;

		while (Time.time < endingTime) {
			var progress = Mathf.InverseLerp(startingTime, endingTime, Time.time);
			// Reads the snap image every frame, so a heal during the animation changes the target.
			animateDownImage.fillAmount = Mathf.Lerp(startingFill, snapToCurrentImage.fillAmount, progress);
			yield return null;
		}

		animateDownImage.fillAmount = snapToCurrentImage.fillAmount;
		canvasGroup.alpha = IsActive() ? 1 : 0;
		isAnimating = false;
	}

	bool IsActive()
	{
		var combatant = GetCombatant();
		return combatant != null && combatant.SustainedDamage < combatant.TotalHealth(true, true) && combatant.SustainedDamage > 0;
	}

	public void OnTeammateRevived(IAlliedCombatant teammate) {
		if (teammate == GetCombatant()) {
			// A revival can change visibility at once, without waiting for the fade in Update.
			canvasGroup.alpha = IsActive() ? 1 : 0;
			UpdateFill();
		}
	}
}
