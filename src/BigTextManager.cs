/*
 * Shows big text elements one at a time. EnqueueText instantiates an EpicElement from the prefab
 * for the style and fills in its text. It then either starts the element at once when nothing is
 * current, or hides and queues it. Each element raises OnEndAnimationStart, which shows and starts
 * the next queued one, so the next element begins when the previous one starts its ending
 * animation.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class BigTextManager : SceneSingleton<BigTextManager>
{
	public enum EpicStyle
	{
		Default,
		SigMove,
		MainEvent
	}

	[SerializeField]
	private EpicElement _epicElementPrefab;

	[SerializeField]
	private EpicElement _sigMoveElementPrefab;

	[SerializeField]
	private EpicElement _electricElementPrefab;

	private EpicElement current;

	private Queue<EpicElement> queue = new Queue<EpicElement>();

	public EpicElement EnqueueText(string text, Color color, EpicStyle style = EpicStyle.Default, 
		bool slideIn = true, bool zoomOut = true, float holdTime = 0.1f,
		EpicElement.EndAnimation endAnim = EpicElement.EndAnimation.FadeOutAndSlideUp, int fontSize = 0)
	{
		EpicElement newElement;
		// SigMove and MainEvent fall back to the default prefab when their prefab is unset. Only
		// the default-prefab branch applies slideIn, zoomOut and endAnim, and only
		// EpicStyle.Default applies color.
		if (style == EpicStyle.SigMove && _sigMoveElementPrefab != null)
		{
			newElement = Instantiate(_sigMoveElementPrefab, transform, false);
		}
		else if (style == EpicStyle.MainEvent && _electricElementPrefab != null)
		{
			newElement = Instantiate(_electricElementPrefab, transform, false);
		}
		else
		{
			newElement = Instantiate(prefab: _epicElementPrefab, parent: transform, instantiateInWorldSpace: false);
			newElement.performSlideIn = slideIn;
			newElement.performZoomOut = zoomOut;
			newElement.endAnimation = endAnim;
		}
		newElement.holdTime = holdTime;
		newElement.OnEndAnimationStart += OnEndAnimationStart;
		Text bigText = newElement.BigText();
		// Null text hides the text object, but the element still plays.
		if (text == null)
		{
			bigText.gameObject.SetActive(false);
		}
		else
		{
			bigText.text = text;
		}

		if (style == EpicStyle.Default)
		{
			bigText.color = color;
		}

		// A fontSize of 0 keeps the prefab's size; a positive value sets both fontSize and
		// resizeTextMaxSize.
		if (fontSize > 0)
		{
			bigText.fontSize = bigText.resizeTextMaxSize = fontSize;
		}

		if(current == null)
		{
			current = newElement;
			current.BeEpic();
		}
		else
		{            
			newElement.gameObject.SetActive(false);
			queue.Enqueue(newElement);
		}

		return newElement;
	}

	public EpicElement EnqueueTerm(string term, Color color, EpicStyle style = EpicStyle.Default,
	bool slideIn = true, bool zoomOut = true, float holdTime = 0.1f,
	EpicElement.EndAnimation endAnim = EpicElement.EndAnimation.FadeOutAndSlideUp)
	{
		// fontSize is not passed on, so terms use the prefab's size.
		return EnqueueText(LocalizationManager.GetTermTranslation(term), color, style, slideIn, zoomOut, holdTime, endAnim);
	}

	void OnEndAnimationStart()
	{
		if(queue.Count > 0)
		{
			current = queue.Dequeue();
			current.gameObject.SetActive(true);
			current.BeEpic();
		}
		else
		{
			current = null;
		}
	}
}
