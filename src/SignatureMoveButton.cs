/*
 * Drives the player's signature move button. Clicking it fires the special through CombatManager,
 * shows the damage dealt, and then counts the cooldown down on the label until the move name
 * returns. Update enables the button only while no cooldown remains.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using IdleEngine.Models;
using IdleEngine.Modules;

[RequireComponent(typeof(Button))]
public class SignatureMoveButton : MonoBehaviour {
	private Button button;
	private Text text;
	
	private Player player { get { return PlayerManager.instance.Player; } }
	
	// Use this for initialization
	void Awake () {
		button = GetComponent<Button>();
		text = GetComponentInChildren<Text>();
	}

	void Start()
	{
		ResetText();
	}
	
	// Update is called once per frame
	void Update () {
		button.interactable = player.SpecialCooldownRemaining() <= 0;
	}
	
	public void OnClick()
	{
		double specialDamage = CombatManager.instance.UsePlayerSpecial();
		
		Debug.Log(BoostManager.instance.DebugDescription());
		
		text.text = string.Format("+{0} DAMAGE!", InventoryManager.instance.FormatValueString(specialDamage));
		
		StartCoroutine(SignatureCountdown());
	}
	
	IEnumerator SignatureCountdown()
	{
		// The damage text stays for two seconds; the countdown then refreshes five times a second
		// as hh:mm:ss, so 65.7 seconds left reads 00:01:05.
		yield return new WaitForSeconds(2.0f);
		
		while(player.SpecialCooldownRemaining() > 0)
		{
			text.text = new System.TimeSpan(0,0,(int)player.SpecialCooldownRemaining()).ToString();
			yield return new WaitForSeconds(0.2f);
		}
		
		ResetText();
	}
	
	void ResetText()
	{
		text.text = player.SignatureMoveName;
	}
}
