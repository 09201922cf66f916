/*
 * Sweeps a sheen sprite across the masked owner image, either on request or on a timer. Awake
 * builds a hidden, inactive template as a child, and Start loads the template's sprite and fires a
 * first sheen if autoSheen is set. After that, Update fires one every interval seconds. Each sheen
 * is a clone of the template that is tweened across and past the owner, then destroyed when its
 * tween completes. activeSheens holds the clones still moving, so enabling or disabling the
 * component can kill and destroy them all.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Mask))]
public class ImageSheen : MonoBehaviour
{
	/// <summary>
	/// Clones whose tweens are still running. Each one is removed either by its own onComplete or,
	/// all together, by ResetSheen.
	/// </summary>
	private List<GameObject>	activeSheens = new List<GameObject>();

	private GameObject			sheenObject;
	private Image				sheenImage;

	public float				yScale       = 1.0f;
	public float                zRotation    = 0.0f;

	public bool                 autoSheen    = true;
	
	[Range(1, 10)]
	public float                interval     = 4.0f;
	
	[Range(20, 1000)]
	public float                speed        = 250f;
	
	private float				t;
	
	// --------------------------------------------------------------------------
	public Image OwnerImage
	{
		get;
		protected set;
	}

	// --------------------------------------------------------------------------
	public Mask OwnerMask
	{
		get;
		protected set;
	}

	// --------------------------------------------------------------------------
	private void Awake()
	{
		OwnerImage = GetComponent<Image>();
		OwnerMask = GetComponent<Mask>();

		// Only a template: it stays inactive and is never animated itself, and SheenAnimation
		// instantiates copies of it.
		sheenObject = new GameObject();
		sheenObject.hideFlags = HideFlags.HideInHierarchy;

		sheenImage = sheenObject.AddComponent<Image>();
		sheenObject.transform.SetParent(transform, false);

		sheenObject.SetActive(false);
	}

	// --------------------------------------------------------------------------
	private void Start()
	{
		sheenImage.sprite = SpriteManager.instance.GetSprite("sheen");

		if(autoSheen)
		{
			PerformSheen();
		}
	}

	// --------------------------------------------------------------------------
	private void OnEnable()
	{
		ResetSheen();
	}

	// --------------------------------------------------------------------------
	private void OnDisable()
	{
         ResetSheen();
    }

    // --------------------------------------------------------------------------
    private void Update()
	{
		t += Time.deltaTime;

		if(t > interval)
		{
			t = 0f;

			if(autoSheen)
			{
				PerformSheen();
			}
		}
	}

	// --------------------------------------------------------------------------
	private void ResetSheen()
	{
		for(int i = 0, iMax = activeSheens.Count; i < iMax; ++i)
		{
			Go.killAllTweensWithTarget(activeSheens[i].transform);
			Destroy(activeSheens[i]);
		}

		activeSheens.Clear();
	}

	// --------------------------------------------------------------------------
	private void SheenAnimation()
	{
		RectTransform newSheen = Instantiate(sheenObject).GetComponent<RectTransform>();
		newSheen.SetParent(transform, false);
		newSheen.name = "SHEEN";

		newSheen.localScale = new Vector3(1f, yScale, 1f);
        newSheen.localRotation = Quaternion.Euler(new Vector3(0f, 0f, zRotation));

		// Instantiate copies the inactive template, so the clone has to be switched on before it
		// renders.
		newSheen.gameObject.SetActive(true);

		bool vertical = true;
		// Travel direction comes from zRotation, and then the larger component is snapped to ±1.
		// For example, zRotation 30 gives (0.5, -0.866); since |x| < |y|, it becomes (0.5, -1) and
		// vertical stays true, so the strip is sized from the owner's width.
		Vector2 dir2 = new Vector2(Mathf.Sin(Mathf.Deg2Rad * zRotation), -Mathf.Cos(Mathf.Deg2Rad * zRotation));

		if (Mathf.Abs(dir2.x) >= 1.0f || Mathf.Abs(dir2.y) >= 1.0f)
		{
			vertical = Mathf.Abs(dir2.y) >= 1.0f;
		}
		else
		{
			if (Mathf.Abs(dir2.x) < Mathf.Abs(dir2.y))
			{
				dir2.Set(dir2.x, dir2.y < 0.0f ? -1 : 1);
			}
			else
			{
				dir2.Set(dir2.x < 0.0f ? -1 : 1, dir2.y);
				vertical = false;
			}
		}

		Rect ownerRect = OwnerImage.rectTransform.rect;

		newSheen.anchorMin = new Vector2(0.5f, 1);
		newSheen.anchorMax = new Vector2(0.5f, 1);
		newSheen.pivot = new Vector2(0.5f, 1);

		if (vertical)
		{
			newSheen.offsetMin = new Vector2(-ownerRect.width * 1.5f, 0);
			newSheen.offsetMax = new Vector2(ownerRect.width * 1.5f, 60);
		}
		else
		{
			newSheen.offsetMin = new Vector2(-ownerRect.height * 1.5f, 0);
			newSheen.offsetMax = new Vector2(ownerRect.height * 1.5f, 60);
		}

		// Start point: shifted sideways by dir2.x and placed below the owner. For example,
		// zRotation 0 with a 100 by 100 owner gives x 0 and y = min(60, -1.5 × 100) = -150.
		Vector2 localPosition = new Vector2(dir2.x * ownerRect.size.x * 1.0f, Mathf.Min(newSheen.rect.height, (-0.5f + dir2.y) * ownerRect.size.y * 1.0f));
		newSheen.anchoredPosition = localPosition;

		// Twice the owner's longer side, rotated to match the sheen, which gives (0, 200) for a
		// 100 by 100 owner at zRotation 0. GetSheenDuration measures the same vector.
		Vector2 offscreenDest = new Vector2(0, Mathf.Max(ownerRect.size.x, ownerRect.size.y) * 2.0f);
		offscreenDest = newSheen.localRotation * offscreenDest;

		float distance = offscreenDest.magnitude;
		if (distance == 0)
		{
			Destroy(newSheen.gameObject);
			return;
		}

		activeSheens.Add(newSheen.gameObject);

		GoTweenConfig tweenConfig = new GoTweenConfig();
		// The true flag makes the tween move the sheen by offscreenDest from its start point,
		// rather than to that point.
		tweenConfig.anchoredPosition(offscreenDest, true);
		tweenConfig.onComplete((x) =>
		{
			activeSheens.Remove(newSheen.gameObject);
			Destroy(newSheen.gameObject);
		});

		Go.to(newSheen.transform, GetSheenDuration(), tweenConfig);
	}

	// --------------------------------------------------------------------------
	public void PerformSheen()
	{
		if(isActiveAndEnabled == false)
		{
			return;
		}

		// With no sprite assigned yet, the coroutine polls every frame and animates once a sprite
		// appears.
		if(sheenImage.sprite == null)
		{
			StartCoroutine(_PerformSheen());
		}
		else
		{
			SheenAnimation();
		}
	}

	// --------------------------------------------------------------------------
	private IEnumerator _PerformSheen()
	{
		while(sheenImage.sprite == null)
		{
			yield return null;
		}

		SheenAnimation();
	}

	// --------------------------------------------------------------------------
	public float GetSheenDuration()
	{
		Rect ownerRect = OwnerImage.rectTransform.rect;

		Vector2 offscreenDest = new Vector2(0, Mathf.Max(ownerRect.size.x, ownerRect.size.y) * 2.0f);
		Quaternion rotation = Quaternion.Euler(new Vector3(0f, 0f, zRotation));
		offscreenDest = rotation * offscreenDest;

		var distance = offscreenDest.magnitude;
		// For example, a 100 by 150 owner gives distance 300, and at the default speed of 250 the
		// sheen takes 1.2 seconds. Rotation does not change the length.
		var duration = distance / speed;

		return duration;
	}
}
