using System;
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;
using Object = UnityEngine.Object;

// Displays and hides a panel. Toggles between showing and closing if tapped while active. Clicking other buttons while
// active will just close the panel.
public class BottomMenuButton : TabButton
{
	// Time over which the buttons will animate in once active
	private const float BUTTON_ANIMATION_DURATION_SEC = .25f;

	// Time over which the panels will slide up and down
	private const float PANEL_ANIMATION_DURATION_SEC = .25f;

	protected override bool _clickClosesTab { get { return true; } }

	// Overrides the default active icon, defining an icon to show when this button is active
	[SerializeField] private Image _activeIcon;
	// Overrides the default non-active icon, defining an icon to show when this button is inactive
	[SerializeField] private Image _icon;

	// Action that occurs right before a menu closes or opens
	public static Action<bool> OnMenuWillAnimate;
	// Action that occurs right after a menu closes or opens
	public static Action<bool> OnMenuDidAnimate;

	// Reference to this panel's rect component
	private RectTransform _rect;
	// Original location of this panel's rect component (assumed to have equal anchor min and anchor max)
	private Vector2 _origAnchorMin;
	// Original location of this panel's rect component (assumed to have equal anchor min and anchor max)
	private Vector2 _origAnchorMax;

	public override void Awake ()
	{
		base.Awake ();
			
		// Start hidden so the first AnimatePanelIn is what shows the panel; Awake runs before any
		// tab is activated.
		_panel.SetActive (false);
		
		// The active icon fades in over the normal icon, so it starts fully transparent.
		_activeIcon.color = Color.clear;
			
		// Capture the resting anchors before any animation moves them; every open and close
		// restores exactly these values.
		_rect = _panel.transform as RectTransform;
		_origAnchorMin = _rect.anchorMin;
		_origAnchorMax = _rect.anchorMax;
	}

	// Animates the button's active state
	protected override IEnumerator AnimateButtonIn ()
	{
		float startTime = Time.time;
		float endTime = Time.time + BUTTON_ANIMATION_DURATION_SEC;
		while ( Time.time < endTime )
		{
			if ( _buttonAnimationState != AnimationState.AnimatingIn )
			{ yield break; }
			
			float alpha = ( Time.time - startTime ) / BUTTON_ANIMATION_DURATION_SEC;
			_activeIcon.color = new Color ( 1, 1, 1, alpha ); // Alpha is the only color we will be lerping
			yield return null;
		}
		// Enforce end color
		_activeIcon.color = Color.white;
	}
	
	// Animates the button's active state
	protected override IEnumerator AnimateButtonOut ()
	{
		float startTime = Time.time;
		float endTime = Time.time + BUTTON_ANIMATION_DURATION_SEC;
		while ( Time.time < endTime )
		{
			if ( _buttonAnimationState != AnimationState.AnimatingOut )
			{ yield break; }

			float progress = ( Time.time - startTime ) / BUTTON_ANIMATION_DURATION_SEC;
			_activeIcon.color = new Color ( 1, 1, 1, 1f - progress );
			yield return null;
		}
		CloseButtonImmediately ();
	}

	// Close button without animating it at all
	private void CloseButtonImmediately ()
	{
		_activeIcon.color = Color.clear;
	}
	
	protected override IEnumerator AnimatePanelIn ()
	{
		SceneSingleton<DialogManager>.instance.ShowDialog ( gameObject );
		_panel.SetActive ( true );
		
		// When another panel is already showing, this one just swaps in with no slide and no
		// OnMenuWillAnimate/OnMenuDidAnimate, so listeners only hear about the menu opening from
		// empty.
		if ( IsOtherPanelActive () )
		{ yield break; }
		
		if ( OnMenuWillAnimate != null )
		{ OnMenuWillAnimate ( true ); }

		float startTime = Time.time;
		float endTime = Time.time + PANEL_ANIMATION_DURATION_SEC;

		// Collapse the panel below the screen edge: anchorMax.y 0 and anchorMin.y at minus the
		// original height, keeping its height constant while it slides.
		_rect.anchorMax = new Vector2 ( _origAnchorMax.x, 0 ); // Hide panel
		_rect.anchorMin = new Vector2 ( _rect.anchorMin.x, -_origAnchorMax.y );
		while ( Time.time < endTime )
		{
			// Bail out if the state changed mid-slide, so a close request is not overwritten by
			// this loop.
			if ( _panelAnimationState != AnimationState.AnimatingIn )
			{ yield break; }
			
			// Progress runs 0 to 1; with an original anchorMax.y of 0.8, at progress 0.5 the panel
			// spans -0.4 to 0.4.
			float progress = ( Time.time - startTime ) / PANEL_ANIMATION_DURATION_SEC;
			_rect.anchorMax = new Vector2 ( _rect.anchorMax.x, progress * _origAnchorMax.y );
			_rect.anchorMin = new Vector2 ( _rect.anchorMin.x, ( 1 - progress ) * -_origAnchorMax.y );
			yield return null;
		}
		// Snap to the stored anchors because the last frame's progress is usually just under 1.
		_rect.anchorMax = _origAnchorMax;
		_rect.anchorMin = _origAnchorMin;
		if ( OnMenuDidAnimate != null )
		{ OnMenuDidAnimate ( true ); }
	}

	// Animates this panel out of the scene once opened
	protected override IEnumerator AnimatePanelOut ()
	{
		// Switching straight to another panel skips the slide so the two panels do not animate
		// over each other.
		if ( IsOtherPanelActive () )
		{
			ClosePanelImmediately ();
			yield break;
		}
		
		if ( OnMenuWillAnimate != null )
		{ OnMenuWillAnimate ( false ); }

		float startTime = Time.time;
		float endTime = Time.time + PANEL_ANIMATION_DURATION_SEC;

		while ( Time.time < endTime )
		{
			if ( _panelAnimationState != AnimationState.AnimatingOut ) yield break;
			float progress = ( Time.time - startTime ) / PANEL_ANIMATION_DURATION_SEC;
			_rect.anchorMax = new Vector2 ( _rect.anchorMax.x, ( 1 - progress ) * _origAnchorMax.y );
			_rect.anchorMin = new Vector2 ( _rect.anchorMin.x, progress * -_origAnchorMax.y );
			yield return null;
		}
		// Restores the anchors while inactive, so the next open starts from the true resting
		// position.
		ClosePanelImmediately ();
		if ( OnMenuDidAnimate != null )
		{ OnMenuDidAnimate ( false ); }
	}
	
	// Close panel without animating it
	private void ClosePanelImmediately()
	{
		_panel.SetActive ( false );
		_rect.anchorMax = _origAnchorMax;
		_rect.anchorMin = _origAnchorMin;
		// Pairs with ShowDialog in AnimatePanelIn; every close path goes through here so the
		// dialog is always released.
		SceneSingleton<DialogManager>.instance.HideDialog( gameObject );
	}

	// Closes the tab immediately, ignoring animation
	public void CloseImmediately ()
	{
		if ( OnMenuWillAnimate != null )
		{ OnMenuWillAnimate ( false ); }
		
		CloseButtonImmediately ();
		ClosePanelImmediately ();
		
		if ( OnMenuDidAnimate != null )
		{ OnMenuDidAnimate ( false ); }
	}

	/// <summary>
	/// Static events outlive scenes; clearing them drops handlers from destroyed objects.
	/// </summary>
	public static void ClearStatic()
	{
		OnMenuWillAnimate = null;
		OnMenuDidAnimate = null;
	}
}
