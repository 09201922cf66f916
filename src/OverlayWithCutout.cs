/*
 * Draws a full-screen overlay image whose material cuts up to two holes: a primary target and an
 * optional secondary one. Pointer events inside the primary hole are passed through to the object
 * under it. Each SetTarget or SetSecondaryTarget overload records either a RectTransform or a raw
 * Rect, plus an optional alpha texture, and refreshes immediately. Update converts both targets to
 * screen-fraction corners every frame and writes them to the shader. ClearTargets removes both
 * holes and hides the overlay. Clicks also feed a guide dialog and the HasBeenClicked flag.
 */
using System;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class OverlayWithCutout : SceneSingleton<OverlayWithCutout>, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {

    /// <summary>
    /// One scratch buffer for GetWorldCorners, shared by all calls and instances so that no array
    /// is allocated per frame.
    /// </summary>
    private static readonly Vector3[] _worldCorners = new Vector3[4];

    /// <summary>
    /// Shader property IDs are looked up once for the whole class, on the first Awake.
    /// </summary>
    private static bool _shaderPropertiesInitialized;
    private static int _minPointAID;
    private static int _maxPointAID;
    private static int _alphaMapAID;
    private static int _minPointBID;
    private static int _maxPointBID;
    private static int _alphaMapBID;


    private Image _image;

    private RectTransform _targetTransform;
    /// <summary>
    /// A target is either a transform or a rect. Each setter nulls the other so GetMinMaxPoints
    /// takes the intended branch.
    /// </summary>
    private Rect? _targetRect;
    private Texture2D _targetTex;

    private RectTransform _secondaryTransform;
    private Rect? _secondaryRect;
    private Texture2D _secondaryTex;



    /// <summary>
    /// Set by callers. A click sets HasBeenClicked only when more than 0.6 seconds have passed
    /// since this time.
    /// </summary>
    public DateTime TimeAdded;
    public bool HasBeenClicked;

    private Material _material { get { return _image.material; } }

    protected override void Awake() {
        base.Awake();

        if (!_shaderPropertiesInitialized) {
            _minPointAID = Shader.PropertyToID("_MinPointA");
            _maxPointAID = Shader.PropertyToID("_MaxPointA");
            _alphaMapAID = Shader.PropertyToID("_AlphaMapA");

            _minPointBID = Shader.PropertyToID("_MinPointB");
            _maxPointBID = Shader.PropertyToID("_MaxPointB");
            _alphaMapBID = Shader.PropertyToID("_AlphaMapB");

            _shaderPropertiesInitialized = true;
        }

        _image = GetComponent<Image>();
    }

    void Update() {
        Vector2 minPoint;
        Vector2 maxPoint;

        GetMinMaxPoints(_targetTransform, _targetRect, out minPoint, out maxPoint);
        _material.SetVector(_minPointAID, ScreenToUV(minPoint));
        _material.SetVector(_maxPointAID, ScreenToUV(maxPoint));
        // Without an alpha map the white texture is used, so the hole covers the whole rectangle.
        _material.SetTexture(_alphaMapAID, _targetTex ?? Texture2D.whiteTexture);


        GetMinMaxPoints(_secondaryTransform, _secondaryRect, out minPoint, out maxPoint);
        _material.SetVector(_minPointBID, ScreenToUV(minPoint));
        _material.SetVector(_maxPointBID, ScreenToUV(maxPoint));
        _material.SetTexture(_alphaMapBID, _secondaryTex ?? Texture2D.whiteTexture);
    }

    // This makes the thing you pass in visible through the cutout. for example: a sprite with text in it by passing tex2d and
    // if the target is an image pass the sprite texture so the cutout is the same as the image
    public void SetTarget(RectTransform target) {
        _targetTransform = target;
        _targetRect = null;
        _targetTex = null;

        gameObject.SetActive(true);
        // Calling Update directly moves the hole now instead of one frame later.
        Update();
    }

    public void SetTarget(RectTransform target, Texture2D tex) {
        _targetTransform = target;
        _targetRect = null;
        _targetTex = tex;

        gameObject.SetActive(true);
        Update();
    }

    public void SetTarget(Rect rect) {
        _targetRect = rect;
        _targetTransform = null;
        _targetTex = null;

        gameObject.SetActive(true);
        Update();
    }

    public void SetTarget(Image image) {
        _targetTransform = image.transform as RectTransform;
        _targetRect = null;
        _targetTex = image.sprite.texture;

        Update();
    }

    // These are optional, they just extend the cutout for spotlight effect! 
    public void SetSecondaryTarget(RectTransform target) {
        _secondaryTransform = target;
        _secondaryRect = null;
        _secondaryTex = null;

        Update();
    }

    public void SetSecondaryTarget(RectTransform target, Texture2D tex) {
        _secondaryTransform = target;
        _secondaryRect = null;
        _secondaryTex = tex;

        Update();
    }

    public void SetSecondaryTarget(Rect rect) {
        _secondaryRect = rect;
        _secondaryTransform = null;
        _secondaryTex = null;

        Update();
    }

    public void SetSecondaryTarget(Image image) {
        _secondaryTransform = image.transform as RectTransform;
        _secondaryRect = null;
        _secondaryTex = image.sprite.texture;

        Update();
    }

    // For clearling out the cutout
    public void ClearTargets() {
        _targetTransform = null;
        _targetRect = null;
        _targetTex = null;

        _secondaryTransform = null;
        _secondaryRect = null;
        _secondaryTex = null;

        gameObject.SetActive(false);
    }


    // HELPER METHODS
    private void GetMinMaxPoints(RectTransform xfm, Rect? rect, out Vector2 minPoint, out Vector2 maxPoint) {
        if (xfm != null) {
            // Unity returns world corners as bottom-left, top-left, top-right, bottom-right, so
            // corners 0 and 2 give the min and max points.
            xfm.GetWorldCorners(_worldCorners);
            minPoint = _worldCorners[0];
            maxPoint = _worldCorners[2];
        } else if (rect.HasValue) {
            // A raw Rect is treated as world coordinates, since it passes through
            // WorldToScreenPoint below.
            minPoint = rect.Value.min;
            maxPoint = rect.Value.max;
        } else {
            // With no target both points are zero, which gives an empty hole. The early return
            // skips the camera projection.
            minPoint = Vector2.zero;
            maxPoint = Vector2.zero;
            return;
        }

        // This is robust to canvas renderer changes in the main camera, but does NOT deal with 3D camera changes.
        minPoint = Camera.main.WorldToScreenPoint(minPoint);
        maxPoint = Camera.main.WorldToScreenPoint(maxPoint);
    }

    private Vector2 ScreenToUV(Vector2 screen) {
        // Maps pixels to the 0..1 range; for example, (540, 480) on a 1080x1920 screen becomes
        // (0.5, 0.25).
        return new Vector2(screen.x / Screen.width, screen.y / Screen.height);
    }

    private bool IsOverCutout(PointerEventData eventData) {
        // Uses the position where the press started, not the current pointer position.
        Vector2 click = eventData.pressPosition;
        return IsOverCutout(click);
    }

    private bool IsOverCutout(Vector2 clickPos) {
        Vector2 minPoint;
        Vector2 maxPoint;

        GetMinMaxPoints(_targetTransform, _targetRect, out minPoint, out maxPoint);

        // Only the primary target's rectangle is tested, so the secondary hole does not pass
        // events through.
        return Rect.MinMaxRect(minPoint.x, minPoint.y, maxPoint.x, maxPoint.y).Contains(clickPos);
    }

    public void OnPointerClick(PointerEventData eventData) {
        if (IsOverCutout(eventData) && _targetTransform != null) {
            // Forwarding needs a transform target; a Rect target shows a hole but forwards
            // nothing. ExecuteHierarchy delivers the event to the first object up the target's
            // parent chain that handles it.
            ExecuteEvents.ExecuteHierarchy(_targetTransform.gameObject, eventData, ExecuteEvents.pointerClickHandler);
        }

        var dialog = GuideManager.instance.GetActiveCharacterDialog();
        // If a guide dialog is still typing, the click cancels its typewriter effect instead of
        // marking the overlay as clicked.
        if (dialog == null || dialog.CanContinue()) {


            if (DateTime.Now - TimeAdded > TimeSpan.FromSeconds(0.6)) {
                HasBeenClicked = true;
            }

        } else if (dialog != null) {
            dialog.CancelTypewriter();
        }
    }

    public void OnPointerDown(PointerEventData eventData) {

        if (IsOverCutout(eventData) && _targetTransform != null) {
            ExecuteEvents.ExecuteHierarchy(_targetTransform.gameObject, eventData, ExecuteEvents.pointerDownHandler);
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (IsOverCutout(eventData) && _targetTransform != null) {
						ExecuteEvents.ExecuteHierarchy(_targetTransform.gameObject, eventData, ExecuteEvents.pointerUpHandler);
				}
    }
}
