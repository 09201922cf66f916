/*
 * Fills a bar as the current opponent's attack cooldown runs down, and hides it while the opponent
 * is paused.
 */
using UnityEngine;
using UnityEngine.UI;

using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(Image))]
public class BossAttackBar : MonoBehaviour
{
	Image _image;
	CanvasGroup _cg;

	void Awake()
	{
		_image = GetComponent<Image>();
		_cg = GetComponentInParent<CanvasGroup>();
	}

	void Update()
	{
		_cg.alpha = CombatManager.instance.OpponentPaused ? 0 : 1;

		Opponent opp = OpponentManager.instance.CurrentOpponent;

		float max = (float)opp.Cooldown(true, true);
		float remaining = (float)opp.CooldownRemaining();

		// With 3 seconds remaining of a 4-second maximum, the fill is 0.25.
		_image.fillAmount = Mathf.InverseLerp(max, 0, remaining);
	}
}
