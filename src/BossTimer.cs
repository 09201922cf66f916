/*
 * Shows the boss time remaining, rounded up to whole seconds, and slides the panel in when a boss
 * opponent arrives and out when a non-boss replaces it. The resting Y recorded in Awake is the
 * target of each slide-in, and it is restored after each slide-out.
 */
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BossTimer : MonoBehaviour
{
	public const float animationTime = 0.2f;

	[SerializeField] Text _text;

	float _anchoredY;

	void Awake()
	{
		_anchoredY = (transform as RectTransform).anchoredPosition.y;
	}

	void Start()
	{
		OpponentManager.instance.OnOpponentChanged += OnStateChanged;

		gameObject.SetActive(OpponentManager.instance.CurrentOpponent.IsBoss);
	}

	void OnDestroy()
	{
		OpponentManager.instance.OnOpponentChanged -= OnStateChanged;
	}

	void Update()
	{
		// A time of 4.2 seconds shows as 5.
		_text.text = StringFormatter.TimeStringForSeconds((int)Math.Ceiling(CombatManager.instance.GetBossTimeRemaining()), false);
	}

	void OnStateChanged(Opponent opp)
	{
		RectTransform rect = transform as RectTransform;

		if (opp.IsBoss)
		{
			// Starts the panel one panel-height up, so the delayed tween slides it down to the
			// resting Y.
			rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.rect.height);

			gameObject.SetActive(true);
			Go.to(rect, animationTime, new GoTweenConfig().setDelay(animationTime).anchoredPosition(new Vector2(rect.anchoredPosition.x, _anchoredY), false));
		}
		else if (gameObject.activeInHierarchy)
		{
			Go.to(rect, animationTime, new GoTweenConfig().anchoredPosition(new Vector2(rect.anchoredPosition.x, rect.rect.height), false).onComplete((tween) => {
				rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, _anchoredY);
				gameObject.SetActive(false);
			}));
		}
	}
}
