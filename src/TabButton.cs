using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for tab buttons whose siblings under the same parent form one group; opening one tab
/// animates every other tab in the group out.
/// </summary>
[RequireComponent(typeof(Button))]
public abstract class TabButton : MonoBehaviour
{
    public event Action OnTabClicked;
    public event Action OnAnimateIn;
    public event Action OnAnimateOut;

    protected enum AnimationState
    {
        NotAnimating,
        AnimatingIn,
        AnimatingOut
    }

    protected TabButton()
    {
    }

    // This Button's animating panel
    [SerializeField]
    protected GameObject _panel;

    private List<TabButton> _otherButtons = new List<TabButton>();

    // Establish the other button panels
    public virtual void Awake()
    {
        // Every child of the parent is checked, so siblings with no TabButton add a null entry;
        // OnClick and IsOtherPanelActive would then throw on it.
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            var sibling = transform.parent.GetChild(i).GetComponent<TabButton>();
            if (sibling != this)
            {
                _otherButtons.Add(sibling);
            }
        }
    }

    protected abstract bool _clickClosesTab { get; }

    private Coroutine _panelAnimationCoroutine;
    protected AnimationState _panelAnimationState = AnimationState.NotAnimating;

    private Coroutine _buttonAnimationCoroutine;
    protected AnimationState _buttonAnimationState = AnimationState.NotAnimating;

    public void OnClick()
    {
        // If the panel is animating, we stop it right away
        if (_panelAnimationState != AnimationState.NotAnimating)
        {
            // Stopping the running animation first keeps two coroutines from driving the same
            // panel; the state flag is left as it was and the new coroutine overwrites it.
            StopCoroutine(_panelAnimationCoroutine);
            _panelAnimationCoroutine = null;
        }

        if (_buttonAnimationState != AnimationState.NotAnimating)
        {
            StopCoroutine(_buttonAnimationCoroutine);
            _buttonAnimationCoroutine = null;
        }

        if (OnAnimateIn != null)
        {
            OnAnimateIn();
        }

        // A click on an open tab closes it only when the subclass allows it; otherwise an open
        // panel that was still moving is animated in again, and a settled one keeps its state
        // while only the siblings are animated out.
        if (_panel.activeSelf && _clickClosesTab)
        {
            // Animate the panel out, closing it
            _panelAnimationCoroutine = StartCoroutine(BeginAnimatingPanelOut());
            
            // Animate the button out, shifting in towards center
            _buttonAnimationCoroutine = StartCoroutine(BeginAnimatingButtonOut());
        }
        else if (!_panel.activeSelf || _panelAnimationState != AnimationState.NotAnimating
            || _buttonAnimationState != AnimationState.NotAnimating)
        {
            // Activate the panel
            _panelAnimationCoroutine = StartCoroutine(BeginAnimatingPanelIn());

            // Shift the button outwards
            _buttonAnimationCoroutine = StartCoroutine(BeginAnimatingButtonIn());
        }

        // Animate all the other buttons out
        foreach (var button in _otherButtons)
        {
            // Each sibling returns at once if its panel is inactive, so only the open one actually
            // animates out.
            button.AnimateOut();
        }
        
        // Play sound
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioManager.NormalPriority, false, false, 1.0f);

        // Fire tab event
        if (OnTabClicked != null)
        {
            OnTabClicked();
        }
    }

    /// <summary>
    /// Starts the process of animating the panel out.
    /// </summary>
    public void AnimateOut()
    {
        if (!_panel.activeSelf)
        {
            return;
        }

        // The handle is nulled only when a coroutine finishes, so a non-null value means one may
        // still be running and must be stopped before starting another.
        if (_panelAnimationCoroutine != null)
        {
            StopCoroutine(_panelAnimationCoroutine);
        }

        if (_buttonAnimationCoroutine != null)
        {
            StopCoroutine(_buttonAnimationCoroutine);
        }

        _panelAnimationCoroutine = StartCoroutine(BeginAnimatingPanelOut());
        _buttonAnimationCoroutine = StartCoroutine(BeginAnimatingButtonOut());

        // Fire tab event
        if (OnAnimateOut != null)
        {
            OnAnimateOut();
        }
    }

    private IEnumerator BeginAnimatingPanelIn()
    {
        _panelAnimationState = AnimationState.AnimatingIn;

        yield return AnimatePanelIn();

        // Clearing the handle and state only after the animation completes lets callers tell a
        // finished panel from one still moving.
        _panelAnimationCoroutine = null;
        _panelAnimationState = AnimationState.NotAnimating;
    }

    private IEnumerator BeginAnimatingPanelOut()
    {
        _panelAnimationState = AnimationState.AnimatingOut;

        yield return AnimatePanelOut();

        _panelAnimationCoroutine = null;
        _panelAnimationState = AnimationState.NotAnimating;
    }

    private IEnumerator BeginAnimatingButtonIn()
    {
        _buttonAnimationState = AnimationState.AnimatingIn;

        yield return AnimateButtonIn();

        _buttonAnimationCoroutine = null;
        _buttonAnimationState = AnimationState.NotAnimating;
    }

    private IEnumerator BeginAnimatingButtonOut()
    {
        _buttonAnimationState = AnimationState.AnimatingOut;

        yield return AnimateButtonOut();

        _buttonAnimationCoroutine = null;
        _buttonAnimationState = AnimationState.NotAnimating;
    }

    /// <summary>
    /// Checks if this panel is displaying and/or moving
    /// </summary>
    /// <returns><c>true</c>, if the panel is active, <c>false</c> otherwise.</returns>
    /// <param name="includeIfAnimatingIn">If set to <c>true</c> include if animating in.</param>
    /// <param name="includeIfAnimatingOut">If set to <c>true</c> include if animating out.</param>
    public bool IsPanelActive(bool includeIfAnimatingIn = true, bool includeIfAnimatingOut = false)
    {
        // By default a panel that is fading out counts as closed and one fading in counts as open.
        return _panel.activeInHierarchy && (includeIfAnimatingOut || _panelAnimationState != AnimationState.AnimatingOut)
            && !(!includeIfAnimatingIn && _panelAnimationState == AnimationState.AnimatingIn);
    }

    /// <summary>
    /// If one of the other buttonPanels are active right now
    /// </summary>
    /// <returns><c>true</c>, if other panel was active, <c>false</c> otherwise.</returns>
    protected bool IsOtherPanelActive()
    {
        foreach (var sibling in _otherButtons)
        {
            if (sibling.IsPanelActive())
            {
                return true;
            }
        }

        return false;
    }

    protected abstract IEnumerator AnimatePanelIn();

    protected abstract IEnumerator AnimatePanelOut();

    protected abstract IEnumerator AnimateButtonIn();

    protected abstract IEnumerator AnimateButtonOut();
}
