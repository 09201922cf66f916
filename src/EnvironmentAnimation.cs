/*
 * Cycles a SpriteRenderer through _sprites so the whole list plays once every half second,
 * choosing the frame from global time.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class EnvironmentAnimation : MonoBehaviour {
	const float ANIMATION_LOOP_DURATION = 0.5f;

	private SpriteRenderer _spriteRenderer;

	[SerializeField]
	private Sprite[] _sprites;

	void Awake(){
		_spriteRenderer = GetComponent<SpriteRenderer>();
	}

	void Update() {

		float animationSpriteDuration = ANIMATION_LOOP_DURATION / _sprites.Length;
		// Example: with 4 sprites each frame lasts 0.125 s; at time 0.3, 0.3 / 0.125 = 2.4, so
		// frame 2 shows.
		int animIndex = Mathf.FloorToInt((Time.time / animationSpriteDuration) % _sprites.Length);

		_spriteRenderer.sprite = _sprites[animIndex];
	}
}
