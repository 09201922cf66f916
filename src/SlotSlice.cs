using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One slice of the spinner wheel: its object, image and label, the bonus it pays and its place
/// on the wheel.
/// </summary>
public class SlotSlice
{
    public RectTransform slot;
    public Image slotImage;
    public Text text;
    public int value;
    public int index;
}
