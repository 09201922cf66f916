using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The signature-move banner: an EpicElement that also shows the move's wrestler type, its icon
/// and its colour.
/// </summary>
public class SigMoveEpicElement : EpicElement
{
    private const string TYPE_ICON_PREFIX = "button-sig_move-icon-";

    [SerializeField]
    private Image typeIcon;

    [SerializeField]
    private Image tintedBackground;

    public void SetSigMoveType(CombatantType type)
    {
        if (typeIcon != null)
        {
            typeIcon.sprite = SpriteManager.instance.GetSprite(TYPE_ICON_PREFIX + type.Identifier);
        }
        if (tintedBackground != null)
        {
            tintedBackground.color = type.Color;
        }
    }
}
