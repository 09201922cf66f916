using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple script to make sure prestige sroll is displaying the top of content
/// To make sure 'Current Bonus' text is seen properly.
/// </summary>
public class PrestigeScroll : MonoBehaviour
{
    ScrollRect _scrollView;

    void Awake()
    {
        _scrollView = GetComponentInChildren<ScrollRect>();
    }

    void OnEnable()
    {
        // 1 is the top of a vertical ScrollRect, so each opening starts at the top of the content.
        _scrollView.verticalNormalizedPosition = 1;
    }
}
