/*
 * Wraps the type's name in rich-text colour markup built from the type's colour and puts it on
 * this object's Text.
 */
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A wrestler type's name in the type's colour.
/// </summary>
[RequireComponent(typeof(Text))]
public class CombatantTypeLabel : MonoBehaviour
{
    public static string ColoredCombatantNameString(CombatantType type)
    {
        Color32 c = type.Color;
        // Each channel prints as two hex digits, e.g. (255, 128, 0) gives "#FF8000".
        return string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", c.r, c.g, c.b, type.Name);
    }

    public void SetCombatantType(CombatantType type)
    {
        GetComponent<Text>().text = ColoredCombatantNameString(type);
    }
}
