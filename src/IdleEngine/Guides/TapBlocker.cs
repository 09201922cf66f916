using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace IdleEngine.Guides
{
    /// <summary>
    /// Full-screen layer under a guide's dialog: it takes every tap so nothing behind it is hit,
    /// fades itself in, and records a tap once it has been up long enough that a tap meant for
    /// the previous screen does not dismiss it. A tap while the dialog is still typing finishes
    /// the text instead.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class TapBlocker : MonoBehaviour, IPointerClickHandler
    {
        const float FadeSeconds = 0.25f;
        const float IgnoreTapSeconds = 0.6f;

        public DateTime TimeAdded;
        public bool HasBeenClicked;

        CanvasGroup _group;
        DateTime _seenAdded;
        float _shownAt;

        void Awake()
        {
            _group = GetComponent<CanvasGroup>();
        }

        // Reused between dialogs: whatever TimeAdded holds when shown again counts as a new add.
        void OnEnable()
        {
            _seenAdded = default(DateTime);
        }

        void Update()
        {
            NoteAdded();
            _group.alpha = Mathf.Min(1f, _group.alpha + Time.unscaledDeltaTime / FadeSeconds);
        }

        // GuideManager stamps TimeAdded on every add; the wait is counted in game time from then.
        void NoteAdded()
        {
            if (TimeAdded != _seenAdded)
            {
                _seenAdded = TimeAdded;
                _shownAt = Time.unscaledTime;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            NoteAdded();
            CharacterDialog dialog = GuideManager.instance.GetActiveCharacterDialog();
            if (dialog != null && !dialog.CanContinue())
            {
                dialog.CancelTypewriter();
            }
            else if (Time.unscaledTime - _shownAt > IgnoreTapSeconds)
            {
                HasBeenClicked = true;
            }
        }
    }
}
