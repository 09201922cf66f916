using UnityEngine;

namespace IdleEngine.Guides
{
    /// <summary>
    /// Arrow pointing down at what a guide wants tapped: fades in and bobs above the spot
    /// GuideManager placed it.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class TapArrow : MonoBehaviour
    {
        public float bobHeight = 20f;
        public float bobsPerSecond = 1.5f;
        public float fadeSeconds = 0.25f;

        CanvasGroup _group;
        Vector3 _restPosition;
        float _time;

        void Awake()
        {
            _group = GetComponent<CanvasGroup>();
        }

        void Update()
        {
            // GuideManager hides the arrow (alpha 0) each time it places it: take the new spot.
            if (_group.alpha <= 0f)
            {
                _restPosition = transform.localPosition;
                _time = 0f;
            }
            _time += Time.unscaledDeltaTime;
            _group.alpha = Mathf.Min(1f, _group.alpha + Time.unscaledDeltaTime / fadeSeconds);
            float bob = Mathf.Abs(Mathf.Sin(_time * bobsPerSecond * Mathf.PI));
            transform.localPosition = _restPosition + Vector3.up * bob * bobHeight;
        }
    }
}
