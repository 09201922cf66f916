using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// The names from the root down to this transform, e.g. "Canvas/Panel/Button".
    /// </summary>
    public static string GetPath(this Transform transform)
    {
        if (transform == null)
        {
            return "null";
        }
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// Copies the layout of source (anchors, pivot, position, size, rotation and scale).
    /// </summary>
    public static void CloneRectTransform(this RectTransform rectTransform, RectTransform source)
    {
        rectTransform.anchorMin = source.anchorMin;
        rectTransform.anchorMax = source.anchorMax;
        rectTransform.pivot = source.pivot;
        rectTransform.anchoredPosition = source.anchoredPosition;
        rectTransform.sizeDelta = source.sizeDelta;
        rectTransform.localRotation = source.localRotation;
        rectTransform.localScale = source.localScale;
    }

    /// <summary>
    /// Destroys every child object (at the end of the frame, as Destroy does).
    /// </summary>
    public static void DestroyAllChildren(this Transform transform)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(transform.GetChild(i).gameObject);
        }
    }

    public static void ResetRotation(this Transform transform)
    {
        transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// The point at pivot (0..1 across the rect, e.g. (0.5, 0.5) for the centre) in the parent's
    /// local space, the space of localPosition.
    /// </summary>
    public static Vector3 GetPivotedLocalPosition(this RectTransform rectTransform, Vector2 pivot)
    {
        Rect rect = rectTransform.rect;
        Vector3 scale = rectTransform.localScale;
        Vector3 offset = new Vector3((pivot.x - rectTransform.pivot.x) * rect.width * scale.x, (pivot.y - rectTransform.pivot.y) * rect.height * scale.y, 0f);
        return rectTransform.localPosition + rectTransform.localRotation * offset;
    }
}
