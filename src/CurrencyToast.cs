/*
 * Slides a currency panel left by its own width whenever the tracked currency's amount or pending
 * amount changes. It holds there for two seconds, slides back and deactivates itself. Start
 * measures the resting X and the slide speed, then deactivates the object. Each later enable
 * subscribes to inventory events, and each disable unsubscribes and snaps the panel back.
 */
using System;
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyToast : MonoBehaviour
{
	const float timeToSlideOut = 0.5f;
	const float holdInterval = 2;

	public string currency;

	[SerializeField]
	Transform destTrans;
	double holdTime = 0;

	RectTransform trans;
	bool started = false;
	float baseX;
	float speed;

	public Vector3 currencyDestination {
		get;
		protected set;
	}

	void Awake()
	{
		trans = transform as RectTransform;
	}

	void Start()
	{
		currencyDestination = destTrans.parent.TransformPoint(new Vector3(destTrans.localPosition.x - trans.rect.width, destTrans.localPosition.y));
		currencyDestination = new Vector3(currencyDestination.x, currencyDestination.y, -0.5f);
		baseX = trans.anchoredPosition.x;
		// The panel covers its own width in timeToSlideOut; a width of 200 gives 400 units per
		// second.
		speed = trans.rect.width / timeToSlideOut;
		started = true;
		gameObject.SetActive(false);
	}

	void Update()
	{
		// A hold time of zero means the panel is returning, so it moves right until it reaches
		// baseX.
		if (holdTime == 0 && trans.anchoredPosition.x != baseX)
		{
			trans.anchoredPosition = new Vector2(Math.Min(baseX, trans.anchoredPosition.x + Time.deltaTime * speed), trans.anchoredPosition.y);
		}
		else if (holdTime > 0 && trans.anchoredPosition.x != baseX - trans.rect.width)
		{
			trans.anchoredPosition = new Vector2(Math.Max(baseX - trans.rect.width, trans.anchoredPosition.x - Time.deltaTime * speed), trans.anchoredPosition.y);
		}
		else if (holdTime > 0)
		{
			// The hold only counts down once the panel is fully out, so the two seconds start
			// after it arrives.
			holdTime = Math.Max(0, holdTime - Time.deltaTime);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void OnEnable()
	{
		// Skips the first enable, which comes before Start has measured baseX.
		if (!started)
			return;

		InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
		InventoryManager.instance.OnPendingInventoryChanged += OnPendingInventoryChanged;

		// Shows the current amount at once and starts the hold on each enable.
		OnInventoryChanged(currency, 0);
	}

	void OnDisable()
	{
		InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
		InventoryManager.instance.OnPendingInventoryChanged -= OnPendingInventoryChanged;
		holdTime = 0;

		if (started)
		{
			trans.anchoredPosition = new Vector2(baseX, trans.anchoredPosition.y);
			gameObject.SetActive(false);
		}
	}

	public void OnInventoryChanged(string itemID, double delta)
	{
		if (itemID != currency)
			return;

		holdTime = holdInterval;
		GetComponentInChildren<Text>().text = StringFormatter.FormatValueString(InventoryManager.instance.InventoryOfItem(currency, false));
	}

	public void OnPendingInventoryChanged(string itemID, double delta)
	{
		OnInventoryChanged(itemID, delta);
	}
}
