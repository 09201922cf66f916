using System.Collections;
using UnityEngine;

/// <summary>
/// Makes its currency container bounce each time some of its currency lands (pending currency
/// redeemed into the counter).
/// </summary>
public class CurrencyContainerWiggler : MonoBehaviour
{
    private const float WIGGLE_DURATION = 0.15f;
    private const float WIGGLE_SCALE = 1.15f;

    // The inventory item this container counts; set by the container.
    public string currencyID;

    private Vector3 restScale;
    private Coroutine wiggle;

    private void Awake()
    {
        restScale = transform.localScale;
    }

    private void OnEnable()
    {
        InventoryManager.instance.OnPendingInventoryChanged += OnPendingInventoryChanged;
    }

    private void OnDisable()
    {
        InventoryManager.instance.OnPendingInventoryChanged -= OnPendingInventoryChanged;
        if (wiggle != null)
        {
            StopCoroutine(wiggle);
            wiggle = null;
        }
        transform.localScale = restScale;
    }

    // Pending currency going down means it has arrived in the counter.
    public void OnPendingInventoryChanged(string itemID, double delta)
    {
        if (itemID != currencyID || delta >= 0 || !isActiveAndEnabled)
        {
            return;
        }
        if (wiggle != null)
        {
            StopCoroutine(wiggle);
        }
        wiggle = StartCoroutine(Wiggle());
    }

    private IEnumerator Wiggle()
    {
        for (float t = 0f; t < WIGGLE_DURATION; t += Time.deltaTime)
        {
            // Up to WIGGLE_SCALE halfway and back down.
            float k = Mathf.Sin(Mathf.PI * t / WIGGLE_DURATION);
            transform.localScale = restScale * Mathf.Lerp(1f, WIGGLE_SCALE, k);
            yield return null;
        }
        transform.localScale = restScale;
        wiggle = null;
    }
}
