/*
 * Keeps a label showing the player's perk-point count. Start subscribes to inventory and
 * pending-inventory changes and draws once, and OnEnable redraws after the label has been hidden.
 * OnDestroy drops the same two subscriptions. Both events share one handler, which redraws only
 * for the perk-point item.
 */
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the perk points owned, leaving out points still on their way in (pending).
/// </summary>
[RequireComponent(typeof(Text))]
public class PerkPointText : MonoBehaviour
{
    private const string PERK_POINT = "perk_point";

    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
    }

    private void Start()
    {
        InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
        // Pending changes go to the same handler, so perk points that arrive as pending also
        // redraw the label.
        InventoryManager.instance.OnPendingInventoryChanged += OnInventoryChanged;
        UpdateText();
    }

    private void OnEnable()
    {
        UpdateText();
    }

    private void OnDestroy()
    {
        InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
        InventoryManager.instance.OnPendingInventoryChanged -= OnInventoryChanged;
    }

    public void OnInventoryChanged(string itemID, double delta)
    {
        if (itemID == PERK_POINT)
        {
            UpdateText();
        }
    }

    private void UpdateText()
    {
        if (text != null)
        {
            text.text = StringFormatter.FormatValueString(InventoryManager.instance.InventoryOfItem(PERK_POINT, false));
        }
    }
}
