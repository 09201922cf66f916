/*
 * Keeps a Text showing the formatted gold total from inventory. It listens to both inventory and
 * pending-inventory changes and ignores other items. On each gold change it re-reads the full
 * total rather than applying the delta.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Modules;

[RequireComponent(typeof(Text))]
public class HardCurrencyText : MonoBehaviour
{
	private Text text;
	
	private void Awake()
	{
		text = GetComponent<Text>();
	}

	private void Start()
	{
		// Subscribed from Start until OnDestroy, so the text keeps tracking changes while
		// disabled; OnEnable re-reads the total as well.
		Singleton<InventoryManager>.instance.OnInventoryChanged += OnInventoryChanged;
		Singleton<InventoryManager>.instance.OnPendingInventoryChanged += OnPendingInventoryChanged;

		OnInventoryChanged("gold", 0);
	}

	private void OnDestroy()
	{
		Singleton<InventoryManager>.instance.OnInventoryChanged -= OnInventoryChanged;
		Singleton<InventoryManager>.instance.OnPendingInventoryChanged -= OnPendingInventoryChanged;
	}

    private void OnEnable()
    {
        OnInventoryChanged("gold", 0);
    }

    public void OnInventoryChanged(string itemID, double delta)
	{
		if (itemID != "gold")
		{
			return;
		}

		text.text = StringFormatter.FormatValueString(Singleton<InventoryManager>.instance.InventoryOfItem("gold", false));
	}

	public void OnPendingInventoryChanged(string itemID, double delta)
	{
        OnInventoryChanged(itemID, delta);
    }
}
