using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A currency counter on screen; floating currency flies to its icon.
/// </summary>
public class CurrencyContainer : MonoBehaviour
{
    [SerializeField]
    private Image currencyIcon;

    public Image CurrencyIcon
    {
        get { return currencyIcon; }
    }
}
