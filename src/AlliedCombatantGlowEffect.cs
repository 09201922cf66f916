/*
 * Plays a one-shot glow pulse. It clones the outerGlow image, tints the clone, layers it above the
 * parent canvas, grows and fades it over the duration, then destroys it. Each call runs its own
 * coroutine, so overlapping calls make separate clones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AlliedCombatantGlowEffect : MonoBehaviour
{
	[SerializeField]
	private Image outerGlow;

	public void ShowCardGlow(Color color, float duration = 0.2f, float growth = 0.1f, float start = 1f, float fadeOutStart = 0.5f)
	{
		StartCoroutine(_ShowCardGlow(color, duration, growth, start, fadeOutStart));
	}

	IEnumerator _ShowCardGlow(Color color, float duration, float growth = 0.1f, float start = 1f, float fadeOutStart = 0.5f)
	{
		if(outerGlow == null)
		{
			yield break;
		}

		float elapsed = 0.0f;

		var cardObj = Instantiate<GameObject>(outerGlow.gameObject);
		((Graphic)cardObj.GetComponent<Image>()).color = color;
		cardObj.SetActive(true); // disregard inspector
		yield return null;
		CanvasGroup cGroup = cardObj.AddComponent<CanvasGroup>();
		// The CanvasGroup stops the clone from catching raycasts or interaction, and its alpha
		// drives the fade.
		cGroup.blocksRaycasts = cGroup.interactable = false;


		Transform newParent = outerGlow.transform.parent;
		cardObj.transform.SetParent(newParent, false);
		// Slightly layer it on top
		var canvas = cardObj.GetComponent<Canvas>();
		if (canvas == null)
		{
			canvas = cardObj.gameObject.AddComponent<Canvas>();
		}
		Canvas parentCanvas = newParent.GetComponentInParent<Canvas>();
		canvas.overrideSorting = true;
		canvas.sortingLayerID = parentCanvas.sortingLayerID;
		// overrideSorting with the parent's sorting layer and order plus 2 draws the clone above
		// the parent canvas.
		canvas.sortingOrder = parentCanvas.sortingOrder + 2;
		cardObj.transform.localScale = Vector3.one * start;

		// Scale runs linearly from start to start + growth, and alpha stays 1 until time reaches
		// fadeOutStart. With the defaults (duration 0.2, growth 0.1, start 1, fadeOutStart 0.5),
		// at elapsed 0.15 time is 0.75, scale is 1.075 and alpha is 1 − 0.25/0.5 = 0.5.
		while(elapsed < duration)
		{
			float time = elapsed / duration;
			cardObj.transform.localScale = Vector3.one * (start + growth * time);
			if(time >= fadeOutStart)
			{
				cGroup.alpha = 1.0f - ((time - fadeOutStart) / (1.0f - fadeOutStart));
			}
			elapsed += Time.deltaTime;
			yield return null;
		}

		Destroy(cardObj);
	}
}
