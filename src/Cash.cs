/*
 * Shows the player's coin count, and reformats the label only when the rounded count changes
 * between frames.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class Cash : MonoBehaviour {
	Text text;
	float nextUpdateTime;
	const float UPDATE_INTERVAL_SEC = 0.2f;
	double _lastCash;

	void Awake () {
		text = GetComponent<Text>();
		UpdateText();
	}

	void Update() {
		double cash = InventoryManager.instance.InventoryOfItem("coin", false);
		// A change from 10.4 to 10.6 coins rounds 10 to 11 and redraws the label.
		if (Math.Round(cash) != Math.Round(_lastCash))
			UpdateText();
		_lastCash = cash;
	}

	void UpdateText() {
		text.text = InventoryManager.instance.FormatValueString(InventoryManager.instance.InventoryOfItem("coin", false));
	}
}
