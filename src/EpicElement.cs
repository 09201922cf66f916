using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A big banner (text or any UI element) that flies in: slides in from the right and zooms down
/// to its size while fading in, holds, then plays its end animation. The element needs a
/// CanvasGroup for the fades.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class EpicElement : MonoBehaviour
{
    public enum EndAnimation
    {
        None,
        FadeOutAndSlideUp
    }

    private const float IN_DURATION = 0.2f;
    private const float OUT_DURATION = 0.3f;
    private const float SLIDE_DISTANCE = 600f;
    private const float ZOOM_START = 2f;
    private const float SLIDE_UP_DISTANCE = 100f;

    public bool performSlideIn = true;
    public bool performZoomOut = true;
    public EndAnimation endAnimation = EndAnimation.None;
    public float holdTime = 0.1f;

    // Raised when the hold ends, as the end animation starts (right away with None).
    public event Action OnEndAnimationStart;
    // Raised once the end animation is over; a FadeOutAndSlideUp element then destroys itself.
    public Action OnDoneBeingEpic;

    private CanvasGroup _group;
    private RectTransform _rect;
    private Vector2 _restPosition;
    private Vector3 _restScale;
    private bool _initialized;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        _group = GetComponent<CanvasGroup>();
        if (_group == null)
        {
            _group = gameObject.AddComponent<CanvasGroup>();
        }
        _rect = transform as RectTransform;
        _restPosition = _rect != null ? _rect.anchoredPosition : (Vector2)transform.localPosition;
        _restScale = transform.localScale;
    }

    public Text BigText()
    {
        Text text = GetComponent<Text>();
        return text != null ? text : GetComponentInChildren<Text>(true);
    }

    public void BeEpic()
    {
        Init();
        StopAllCoroutines();
        StartCoroutine(EpicRoutine());
    }

    /// <summary>
    /// Stops any animation and puts the element back at rest, hidden until the next BeEpic.
    /// </summary>
    public void ResetStatus()
    {
        Init();
        StopAllCoroutines();
        SetPosition(_restPosition);
        transform.localScale = _restScale;
        _group.alpha = 0f;
    }

    private void SetPosition(Vector2 position)
    {
        if (_rect != null)
        {
            _rect.anchoredPosition = position;
        }
        else
        {
            transform.localPosition = position;
        }
    }

    private IEnumerator EpicRoutine()
    {
        Vector2 startPosition = _restPosition + (performSlideIn ? new Vector2(SLIDE_DISTANCE, 0f) : Vector2.zero);
        Vector3 startScale = _restScale * (performZoomOut ? ZOOM_START : 1f);
        for (float t = 0f; t < IN_DURATION; t += Time.deltaTime)
        {
            // Ease out: fast at first, settling at rest.
            float k = 1f - (1f - t / IN_DURATION) * (1f - t / IN_DURATION);
            SetPosition(Vector2.Lerp(startPosition, _restPosition, k));
            transform.localScale = Vector3.Lerp(startScale, _restScale, k);
            _group.alpha = k;
            yield return null;
        }
        SetPosition(_restPosition);
        transform.localScale = _restScale;
        _group.alpha = 1f;

        yield return new WaitForSeconds(holdTime);

        if (OnEndAnimationStart != null)
        {
            OnEndAnimationStart();
        }

        if (endAnimation == EndAnimation.FadeOutAndSlideUp)
        {
            Vector2 endPosition = _restPosition + new Vector2(0f, SLIDE_UP_DISTANCE);
            for (float t = 0f; t < OUT_DURATION; t += Time.deltaTime)
            {
                float k = t / OUT_DURATION;
                SetPosition(Vector2.Lerp(_restPosition, endPosition, k));
                _group.alpha = 1f - k;
                yield return null;
            }
            _group.alpha = 0f;
        }

        if (OnDoneBeingEpic != null)
        {
            OnDoneBeingEpic();
        }

        if (endAnimation == EndAnimation.FadeOutAndSlideUp)
        {
            Destroy(gameObject);
        }
    }
}
