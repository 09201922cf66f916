/*
 * Shows the attached Image only while a bottom menu tab is open, by listening to the menu's
 * tab-change event and hiding the image when the tab is None.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HUDBlocker : MonoBehaviour
{
    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    private void Start()
    {
        // Until the first tab change arrives, the image keeps whatever enabled state it started
        // with.
        SceneSingleton<BottomMenu>.instance.OnTabChanged += OnTabChanged;
    }

    private void OnDestroy()
    {
        if (SceneSingleton<BottomMenu>.instance != null)
        {
            SceneSingleton<BottomMenu>.instance.OnTabChanged -= OnTabChanged;
        }
    }

    private void OnTabChanged(BottomMenu.Tab tab)
    {
        image.enabled = tab != BottomMenu.Tab.None;
    }
}
