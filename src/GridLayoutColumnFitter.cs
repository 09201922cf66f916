/*
 * Resizes the grid's cells so that constraintCount columns exactly fill the rect's width after
 * padding and spacing, and optionally derives the cell height from an aspect ratio. It runs on
 * Awake and whenever the rect's size changes, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteInEditMode]
public class GridLayoutColumnFitter : MonoBehaviour {

    private GridLayoutGroup _gridLayoutGroup;

    [Tooltip("Set to 0 to disable automatic setting of aspect ratio")]
    [SerializeField] float _aspectRatio;

    void Awake() {
        OnRectTransformDimensionsChange();
    }

    void OnRectTransformDimensionsChange() {
        if (!enabled) {
            return;
        }

        // Cached on first use, since this runs from Awake and from every dimension change.
        if (_gridLayoutGroup == null) {
            _gridLayoutGroup = GetComponent<GridLayoutGroup>();
        }
        float width = ((RectTransform)transform).rect.width;
        float totalSpacingX = (_gridLayoutGroup.constraintCount - 1) * _gridLayoutGroup.spacing.x;
        // E.g. width 500, horizontal padding 20, 3 columns with spacing 10: (500 - 20 - 20) / 3 ≈
        // 153.3 per cell.
        float cellDimension = (width - _gridLayoutGroup.padding.horizontal - totalSpacingX) / _gridLayoutGroup.constraintCount;
        // A zero ratio keeps the existing cell height; otherwise height is width times ratio, e.g.
        // 153.3 × 1.5 ≈ 230.
        float height = _aspectRatio == 0 ? _gridLayoutGroup.cellSize.y : cellDimension * _aspectRatio;
        _gridLayoutGroup.cellSize = new Vector2(cellDimension, height);
    }
}
