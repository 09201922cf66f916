/*
 * Tracks whether the pointer is pressing the button and whether it is over it. A change is flagged
 * on press, on release, or when the pointer crosses the edge while pressed, and Update clears that
 * flag on the next frame. None of these overrides call the Button base handlers, so the Selectable
 * press and highlight handling that those handlers perform does not run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public class StageOverviewButton : Button, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	//---------------------------------------------------------------------
	private bool      isPressed;
	private	bool	  isDirty;
	private bool      isOver;

	//-------------------------------------------------------------------------
	public override void OnPointerDown(PointerEventData data)
	{
        isPressed = true;
        isDirty = true;
	}

	//-------------------------------------------------------------------------
	public override void OnPointerUp(PointerEventData data)
	{
        isPressed = false;
        isDirty = true;
	}

	//-------------------------------------------------------------------------
	public override void OnPointerEnter(PointerEventData data)
	{
        isOver = true;

        if(isPressed)
        {
            isDirty = true;
        }
	}

	//-------------------------------------------------------------------------
	public override void OnPointerExit(PointerEventData data)
	{
        isOver = false;

        if(isPressed)
        {
            isDirty = true;
        }
	}

	//-------------------------------------------------------------------------
	private void Update()
	{
		if(isDirty)
		{
			isDirty = false;
		}
	}
}
