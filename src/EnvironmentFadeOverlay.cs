/*
 * Fades a full-screen sprite to black and back when a boss falls on certain stages or the player
 * prestiges. It raises OnFadedOut while the screen is fully black, so listeners can swap scenery
 * out of sight. The object stays inactive between fades: StartFadeInOut activates it, since Unity
 * runs coroutines only on active objects, and the coroutine deactivates it at the end.
 */
using UnityEngine;
using System.Collections;
using System;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(SpriteRenderer))]
public class EnvironmentFadeOverlay : SceneSingleton<EnvironmentFadeOverlay> {
	private SpriteRenderer _spriteRenderer;

	private const float FADE_OUT_TIME = 0.25f;
	private const float FADED_WAIT = 0.1f;
	private const float FADE_IN_TIME = 0.25f;

	public event Action OnFadedOut;

	protected override void Awake() {
		base.Awake();
		_spriteRenderer = GetComponent<SpriteRenderer>();
	}

	void Start() {
		Singleton<OpponentManager>.instance.OnOpponentKnockedOut += OnOpponentDefeated;
		Singleton<PlayerManager>.instance.OnPrestige += OnPrestige;
		// Deactivated after subscribing; the handlers still receive events while it is inactive.
		gameObject.SetActive(false);
	}

	void OnDestroy() {
		Singleton<OpponentManager>.instance.OnOpponentKnockedOut -= OnOpponentDefeated;
		Singleton<PlayerManager>.instance.OnPrestige -= OnPrestige;
	}

	public void OnOpponentDefeated(Opponent opponent, double reward) {
		// Example: with EnvironmentBatchCount 5, beating the boss at stage 6 or 11 leaves a
		// remainder of 1 and starts a fade.
		if (opponent.IsBoss && Singleton<OpponentManager>.instance.Stage % Singleton<ConfigManager>.instance.EnvironmentBatchCount == 1) {
			StartFadeInOut();
		}
	}

	public void OnPrestige(bool reset) {
		StartFadeInOut();
	}

	public void StartFadeInOut() {
		gameObject.SetActive(true);
		StartCoroutine(FadeInOut());
	}

	/// <summary>
	/// Timeline: 0.25 s to black, OnFadedOut, a 0.1 s hold, then 0.25 s back to clear. Colours are
	/// set exactly after each loop because frame times rarely land on the boundaries.
	/// </summary>
	IEnumerator FadeInOut() {
		float startTime = Time.time;
		float blackStartTime = startTime + FADE_OUT_TIME;
		float blackEndTime = blackStartTime + FADED_WAIT;
		float endTime = blackEndTime + FADE_IN_TIME;

		while (Time.time <= blackStartTime) {
			float lerp = Mathf.InverseLerp(startTime, blackStartTime, Time.time);
			_spriteRenderer.color = Color.Lerp(Color.clear, Color.black, lerp);
			yield return null;
		}
		_spriteRenderer.color = Color.black;

		if (OnFadedOut != null) {
			OnFadedOut();
		}

		while (Time.time <= blackEndTime) {
			yield return null;
		}

		while (Time.time <= endTime) {
			float lerp = Mathf.InverseLerp(blackEndTime, endTime, Time.time);
			_spriteRenderer.color = Color.Lerp(Color.black, Color.clear, lerp);
			yield return null;
		}
		_spriteRenderer.color = Color.clear;

		gameObject.SetActive(false);
	}
}
