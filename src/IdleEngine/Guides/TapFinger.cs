using UnityEngine;

namespace IdleEngine.Guides
{
    /// <summary>
    /// A finger tapping where the guide wants the player to tap: fades in, then loops a press
    /// (shrinks and dims) and release. animationProgress is where it is in the loop (0 to 1).
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class TapFinger : MonoBehaviour
    {
        public float tapsPerSecond = 2f;
        public float pressedScale = 0.8f;
        public float fadeSeconds = 0.25f;

        [HideInInspector]
        public float animationProgress;

        CanvasGroup _group;
        float _fade;

        void Awake()
        {
            _group = GetComponent<CanvasGroup>();
        }

        void Update()
        {
            // GuideManager sets alpha 0 each time it shows the finger: fade in again from there.
            if (_group.alpha <= 0f)
            {
                _fade = 0f;
            }
            _fade = Mathf.Min(1f, _fade + Time.unscaledDeltaTime / fadeSeconds);
            animationProgress = (animationProgress + Time.unscaledDeltaTime * tapsPerSecond) % 1f;
            // Pressed in the middle of the loop: 0 → 0.5 goes down, 0.5 → 1 comes back up.
            float press = 1f - Mathf.Abs(animationProgress * 2f - 1f);
            transform.localScale = Vector3.one * Mathf.Lerp(1f, pressedScale, press);
            _group.alpha = _fade * Mathf.Lerp(1f, 0.7f, press);
        }
    }
}
