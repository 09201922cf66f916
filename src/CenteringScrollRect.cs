/*
 * A scroll rect that, once a drag is released and the speed drops below a cutoff, eases its
 * content so the child under the viewport's center lines up with that center. Each Update finds
 * the child whose world rect contains the viewport center. On the first frame centering can begin,
 * it records the start time and content position. While isCentering holds, velocity is zeroed and
 * the content is interpolated along the chosen ease curve over centeringTime. Dragging, disabling,
 * or having no child under the center resets the start time to float.MinValue, which makes
 * isCentering false. Nothing happens while a parent CanvasGroup is non-interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CenteringScrollRect : ScrollRect, IBeginDragHandler, IEndDragHandler {
    public float centeringTime = 0.5f;
    public GoEaseType easeType = GoEaseType.CubicInOut;
    [Tooltip("Velocity at which centering effect begins")]
    public float velocityCutoff = 50f;

    bool _isDragging;
    /// <summary>
    /// float.MinValue means no centering is scheduled: the derived end time is still far in the
    /// past, so isCentering is false.
    /// </summary>
    float _centerStartTime = float.MinValue;
    Vector2 _centerStartPosition;
    CanvasGroup _owningCanvasGroup;

    public RectTransform centeringTarget { get; private set; }

    /// <summary>
    /// Comparing squared magnitudes avoids a square root; e.g. a cutoff of 50 compares against
    /// 2500.
    /// </summary>
    public bool isCentering { get { return Time.time < _centerEndTime && !_isDragging && velocity.sqrMagnitude < velocityCutoff * velocityCutoff; } }

    float _centerEndTime { get { return _centerStartTime + centeringTime; } }

    protected override void Awake() {
        base.Awake();

        OnCanvasGroupChanged();
    }

    protected override void OnCanvasGroupChanged() {
        base.OnCanvasGroupChanged();

        _owningCanvasGroup = GetComponentInParent<CanvasGroup>();
    }

    public override void OnBeginDrag(PointerEventData data) {
        _isDragging = true;
        // Cancels any centering in progress; a new one can only begin after the drag ends.
        _centerStartTime = float.MinValue;
        base.OnBeginDrag(data);
    }

    public override void OnEndDrag(PointerEventData data) {
        _isDragging = false;
        base.OnEndDrag(data);
    }

    protected override void OnDisable() {
        base.OnDisable();
        _centerStartTime = float.MinValue;
    }

    void Update() {
        if(_owningCanvasGroup != null && !_owningCanvasGroup.interactable) {
            return;
        }

        var centerTarget = FindCenteringTarget();

        if(isCentering) {
            velocity = Vector2.zero;
            MoveTowardsCenteringTarget(centerTarget);
        }
    }

    /// <summary>
    /// Jumps the content straight to the centered position instead of easing, and does so only
    /// while a centering window is active.
    /// </summary>
    public void SnapToCenteringTarget() {
        var centerTarget = FindCenteringTarget();

        if (isCentering) {
            velocity = Vector2.zero;
            Vector2 contentTarget = GetContentTarget(centerTarget);
            content.position = contentTarget;

        }
    }

    Vector2 FindCenteringTarget() {
        var viewportCenter = WorldRect(viewport).center;
        for (int i = 0; i < content.childCount; ++i) {
            var child = (RectTransform)content.GetChild(i);
            var rect = WorldRect(child);
            if (rect.Contains(viewportCenter)) {
                // While the content still moves faster than the cutoff, this restarts on every
                // frame, so the easing window effectively begins when the scroll slows below it;
                // once centering, the start state stays fixed and gives the lerp a constant
                // origin.
                if (!isCentering) {
                    centeringTarget = child;
                    _centerStartPosition = content.position;
                    _centerStartTime = Time.time;
                }
                return rect.center;
            }
        }

        // No child covers the center, e.g. over a gap left by spacing, so any centering is
        // cancelled and the returned zero is not used.
        StopCentering();
        return Vector2.zero;
    }

    // Jank that shouldn't be necessary: https://stackoverflow.com/questions/33513777/how-do-you-get-the-unity-recttransform-world-corners-of-a-ui-element-as-a-rect/33514175#33514175
    static readonly Vector3[] _corners = new Vector3[4];

    /// <summary>
    /// Builds an axis-aligned world rect from the four corners, so rotated or scaled children still
    /// give a usable bounding box; the corner buffer is static and shared by every instance.
    /// </summary>
    Rect WorldRect(RectTransform xfm) {
        xfm.GetWorldCorners(_corners);

        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        for(int i = 0; i < _corners.Length; ++i) {
            minX = Mathf.Min(minX, _corners[i].x);
            minY = Mathf.Min(minY, _corners[i].y);
            maxX = Mathf.Max(maxX, _corners[i].x);
            maxY = Mathf.Max(maxY, _corners[i].y);
        }

        return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Shifts the content by the world offset between the viewport center and the target, e.g. a
    /// center at x 100 and a target at x 130 moves the content by -30. Axes this scroll rect cannot
    /// move keep their current position.
    /// </summary>
    Vector2 GetContentTarget(Vector2 worldTarget) {
        var rect = WorldRect(viewport);
        var worldCenter = rect.center;
        var offsetFromTarget = worldCenter - worldTarget;
        var contentTarget = (Vector2)content.position + offsetFromTarget;
        if(!horizontal) {
            contentTarget.x = content.position.x;
        }
        if (!vertical) {
            contentTarget.y = content.position.y;
        }

        return contentTarget;
    }

    void MoveTowardsCenteringTarget(Vector2 worldTarget) {
        Vector2 contentTarget = GetContentTarget(worldTarget);
        // InverseLerp clamps progress to 0..1 over the window, and the ease curve then shapes it
        // into the lerp factor.
        float y = Mathf.InverseLerp(_centerStartTime, _centerEndTime, Time.time);
        var easeFunc = GoTweenUtils.easeFunctionForType(easeType, null);
        float fade = easeFunc(y, 0f, 1f, 1f);
        content.position = Vector2.Lerp(_centerStartPosition, contentTarget, fade);
        // Keeps ScrollRect's cached bounds consistent after the position was set directly.
        UpdateBounds();

        if (Time.time > _centerEndTime) {
            StopCentering();
        }
    }

    void StopCentering() {
        centeringTarget = null;
        _centerStartTime = float.MinValue;
    }
}
