/*
 * Drives a Spine skeleton animation by requesting the Attacking state at most once per second
 * after the base update; the interruption table lists only Special as able to interrupt Attacking.
 */
using System.Collections.Generic;
using UnityEngine;

public class PreviewAnimation : BasePlayerCharacterAnimation<Spine.Unity.SkeletonAnimation> {
	protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions {
		get {
			return VALID_INTERRUPTIONS;
		}
	}

	protected override int minGraphicsLevelForAnimation { get { return 1; } }

	private float _lastAttackTime;
	private const float ATTACK_COOLDOWN = 1f;

	private static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS = 
		new Dictionary<CharacterAnimationState, CharacterAnimationState[]> {
		{
			CharacterAnimationState.Attacking,
			new[] {
				CharacterAnimationState.Special
			}
		}
	};

	protected override void Update() {
		base.Update();

		// _lastAttackTime starts at 0, so the first request comes once Time.time passes 1 second.
		if (Time.time > _lastAttackTime + ATTACK_COOLDOWN) {
			RequestTransition(CharacterAnimationState.Attacking, false);
			_lastAttackTime = Time.time;
		}
	}
}
