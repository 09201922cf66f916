// Stand-in for the Unity engine's UI controls (UnityEngine.UI): Selectable, Button, InputField, ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;

        // Interactable unless switched off here or by a CanvasGroup above it (up to one that ignores its parents).
        public virtual bool IsInteractable()
        {
            if (!interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                    if (group.enabled && group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// These pointer handlers are empty here; in Unity, pressing selects the control, and
        /// entering, leaving, pressing and releasing change its highlight and pressed states.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }

        public virtual void OnPointerUp(PointerEventData eventData) { }

        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Unity first ignores any pointer button but the left one; this PointerEventData has no
        /// button, so every click counts.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        private string _text = string.Empty;

        public int characterLimit { get; set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        // As in the engine: cut to the character limit, and a change is reported to onValueChanged.
        public string text
        {
            get { return _text; }
            set
            {
                string next = value ?? string.Empty;
                if (characterLimit > 0 && next.Length > characterLimit)
                {
                    next = next.Substring(0, characterLimit);
                }
                if (next == _text)
                {
                    return;
                }
                _text = next;
                onValueChanged.Invoke(_text);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 _normalizedPosition = Vector2.one;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        // Held only: there is no drag inertia to apply it.
        public Vector2 velocity { get; set; }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        // 1 is the top, 0 the bottom. Setting it moves a top-anchored content within the viewport and reports the change.
        public float verticalNormalizedPosition
        {
            // Unity reads the position back from the content's bounds and raises onValueChanged in
            // its late update; here the stored value is returned and the event is raised in the
            // setter.
            get { return _normalizedPosition.y; }
            set
            {
                if (movementType == MovementType.Clamped)
                {
                    value = Mathf.Clamp01(value);
                }
                if (value == _normalizedPosition.y)
                {
                    return;
                }
                _normalizedPosition.y = value;
                if (content != null && viewport != null)
                {
                    float hidden = Mathf.Max(0f, content.rect.height - viewport.rect.height);
                    content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * hidden);
                }
                onValueChanged.Invoke(_normalizedPosition);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnEndDrag(PointerEventData eventData) { }

        // No layout runs here, so content bounds need no refresh.
        protected void UpdateBounds() { }
    }
}
