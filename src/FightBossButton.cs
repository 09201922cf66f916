/*
 * Hides the button until the guide has finished. Once a second, it turns on a sheen when the
 * damage of the team plus the player within the boss time limit would reach the boss's health.
 * Team DPS and boss health are each scaled by a difficulty multiplier. Clicking the button
 * challenges the boss.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button), typeof(ImageSheen))]
public class FightBossButton : MonoBehaviour
{
	ImageSheen _imageSheen;

	const float DPS_CHECK_INTERVAL = 1;
	float _lastDpsCheck = 0;

	void Awake()
	{
		_imageSheen = GetComponent<ImageSheen>();
	}

	void Update()
	{
		if (!GuideManager.instance.HasGuideFinished()) {
			gameObject.SetActive(false);
			return;
		}

		if (Time.time >= _lastDpsCheck + DPS_CHECK_INTERVAL)
		{
			_lastDpsCheck = Time.time;
			double adjustedTeamDps = CombatManager.instance.GetTeamDPS(true, true) * ConfigManager.instance.BossDifficultyTeammateDPSMultiplier;
			double adjustedPlayerDps = CombatManager.instance.GetPlayerEstimatedDPS(true, true);
			// For example, 30 seconds at 150 combined DPS gives 4500, which is enough against 4000
			// scaled boss health.
			double playerDamageInTimeout = CombatManager.instance.TimeToDefeatBoss() * (adjustedTeamDps + adjustedPlayerDps);

			double totalBossHealth = OpponentManager.instance.CurrentBoss.TotalHealth;

			totalBossHealth *= ConfigManager.instance.BossDifficultyBossHPMultipler;

			bool bossDpsTest = playerDamageInTimeout >= totalBossHealth;

			_imageSheen.enabled = bossDpsTest;
		}
	}

	public void OnClick()
	{
		OpponentManager.instance.ChallengeBoss();
	}
}
