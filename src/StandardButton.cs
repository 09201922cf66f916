/*
 * Keeps a button's background sprite, label colour and label shadows in line with its state by
 * polling. Each frame, Update compares the current state with the one last applied and restyles
 * only when they differ. The pressed flag comes from the pointer handlers and the disabled state
 * from the Button's interactable. SetButtonStyle can swap the style and, if asked, apply it
 * straight away.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button drawn from a ButtonStyle: the background sprite, label colour and label shadow follow
/// the button's state (normal, pressed = highlighted, not interactable = disabled).
/// </summary>
[RequireComponent(typeof(Button))]
public class StandardButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private enum ButtonState
    {
        Normal,
        Highlighted,
        Disabled
    }

    [SerializeField]
    private ButtonStyle buttonStyle;

    // Read each time: a style can be set while the button is still inactive, before Awake.
    private Button button => GetComponent<Button>();
    private bool pressed;
    /// <summary>
    /// This is set at the top of ApplyButtonStyle even when no style is assigned, so a missing
    /// style does not make Update retry every frame.
    /// </summary>
    private ButtonState appliedState;

    private void Start()
    {
        ApplyButtonStyle();
    }

    private void Update()
    {
        if (CurrentState() != appliedState)
        {
            ApplyButtonStyle();
        }
    }

    public void SetButtonStyle(ButtonStyle style, bool apply = false)
    {
        buttonStyle = style;
        if (apply)
        {
            ApplyButtonStyle();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pressed = false;
    }

    private ButtonState CurrentState()
    {
        // Disabled wins over pressed, so a button held down when it becomes non-interactable shows
        // as disabled.
        if (!button.interactable)
        {
            return ButtonState.Disabled;
        }
        return pressed ? ButtonState.Highlighted : ButtonState.Normal;
    }

    public void ApplyButtonStyle()
    {
        appliedState = CurrentState();
        if (buttonStyle == null)
        {
            return;
        }

        Image background = GetComponent<Image>();
        if (background != null)
        {
            // A state with no sprite of its own falls back to the normal sprite.
            background.sprite = Pick(buttonStyle.sprites.normal, buttonStyle.sprites.highlighted, buttonStyle.sprites.disabled) ?? buttonStyle.sprites.normal;
        }

        Text label = GetComponentInChildren<Text>();
        if (label == null)
        {
            return;
        }
        ButtonStyle.TextStyle flag = Flag(appliedState);
        ButtonStyle.TextStyle textStyle = buttonStyle.textStyle;
        // A state not in textStyle falls back to Normal; with no flags the colour is left alone.
        if ((textStyle & flag) != 0)
        {
            label.color = Pick(buttonStyle.textColors);
        }
        else if ((textStyle & ButtonStyle.TextStyle.Normal) != 0)
        {
            label.color = buttonStyle.textColors.normal;
        }

        // Only plain Shadow components follow shadowStyle. Outline derives from Shadow in Unity UI
        // and is skipped, so outlines keep their own settings.
        foreach (Shadow shadow in label.GetComponents<Shadow>())
        {
            if (!(shadow is Outline))
            {
                shadow.enabled = (buttonStyle.shadowStyle & flag) != 0;
            }
        }
    }

    private static ButtonStyle.TextStyle Flag(ButtonState state)
    {
        switch (state)
        {
            case ButtonState.Highlighted:
                return ButtonStyle.TextStyle.Highlight;
            case ButtonState.Disabled:
                return ButtonStyle.TextStyle.Disabled;
            default:
                return ButtonStyle.TextStyle.Normal;
        }
    }

    /// <summary>
    /// The choice depends on appliedState, so calls must come after ApplyButtonStyle has updated
    /// it.
    /// </summary>
    private T Pick<T>(T normal, T highlighted, T disabled)
    {
        return appliedState == ButtonState.Highlighted ? highlighted : appliedState == ButtonState.Disabled ? disabled : normal;
    }

    private Color Pick(ButtonStyle.ButtonStyleColors colors)
    {
        return Pick(colors.normal, colors.highlighted, colors.disabled);
    }
}
