/*
 * Scrolls the child ScrollRect back to its top each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollsToTop : MonoBehaviour {
	private ScrollRect _scrollView;

	void Awake()
	{
		_scrollView = GetComponentInChildren<ScrollRect>();
	}

	void OnEnable()
	{
		_scrollView.verticalNormalizedPosition = 1;
	}
}
