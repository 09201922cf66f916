/*
 * Shows the event_point inventory as formatted text, rewriting it only when the rounded count
 * changes; 10.4 to 10.6 rounds from 10 to 11, so it updates. Needs a Text component on the same
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

public class EventTokenText : MonoBehaviour
{
	private double _lastTokenCount;
	private Text _text;

	private void Awake ()
	{
		_text = GetComponent<Text>();
		UpdateText();
	}

	private void Update ()
	{
		double tokenCount = Singleton<InventoryManager>.instance.InventoryOfItem("event_point");
		if ( Math.Round( tokenCount ) != Math.Round( _lastTokenCount ) )
		{
			UpdateText();
			_lastTokenCount = tokenCount;
		}
	}

	private void UpdateText()
	{
		_text.text = string.Format( "{0}", Singleton<InventoryManager>.instance.FormatValueString( Singleton<InventoryManager>.instance.InventoryOfItem( "event_point" ) ) );
	}
}
