/*
 * Sets the label's localization term to the current opponent's name term, at Start and on each
 * opponent change, and unsubscribes when destroyed.
 */
using I2.Loc;

using IdleEngine.Models;
using IdleEngine.Modules;



using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class OpponentName : MonoBehaviour {
	Text text;

	void Awake () {
		text = GetComponent<Text>();
	}

	void Start() {
		OpponentManager.instance.OnOpponentChanged += SetText;
		SetText(OpponentManager.instance.CurrentOpponent);
	}

	void OnDestroy() {
		OpponentManager.instance.OnOpponentChanged -= SetText;
	}

	void SetText(Opponent opponent) {
		text.GetComponent<Localize> ().SetTerm (opponent.GetNameTerm (), null);
	}
}
