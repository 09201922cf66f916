/*
 * Caches the sibling ScrollRect in Awake and returns it to the top each time the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(ScrollRect))]
public class AttireScroll : MonoBehaviour {

    ScrollRect _scrollRect;

    void Awake() {
        _scrollRect = GetComponent<ScrollRect>();
    }
    void OnEnable() {
        //  Reset scrollrect to top
        _scrollRect.verticalNormalizedPosition = 1;
    }
}
