/*
 * Shows the price of a teammate's next purchase and, on the HUD, marks whether it is affordable.
 * The price is the next passive skill's cost when its grade and level requirements are met,
 * otherwise the level upgrade cost. The text is rebuilt on manager events and panel teammate
 * changes, while affordability is polled every frame against current coins. Text goes to a parent
 * IconLabel when one exists, else to the Text on this object.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(Text))]
public class AlliedCombatantCost : MonoBehaviour {
	[SerializeField]
	private Image borderImage;

	[SerializeField]
	private Sprite goldBorder;

	[SerializeField]
	private Material greyscale;

	[SerializeField]
	private Color greyColor;

	[SerializeField]
	private Color greenColor;

	private IconLabel iconLabel;
	private Text text;
	private AlliedCombatantPanel owner;

	void Awake() {
		iconLabel = GetComponentInParent<IconLabel>();
		// Text is fetched only when no IconLabel is found, and UpdateText writes to whichever of
		// the two was set.
		if (iconLabel == null) {
			text = GetComponent<Text>();
		}
		owner = GetComponentInParent<AlliedCombatantPanel>();
	}

	void Start() {
		TeammateManager.instance.OnTeammateLeveledUp += OnTeammateLeveledUp;
		// Player level-ups reuse the teammate handler, which still filters on the panel's own
		// teammate.
		PlayerManager.instance.OnPlayerLeveledUp += OnTeammateLeveledUp;
		PlayerManager.instance.OnPrestige += OnPrestige;
		owner.OnTeammateChanged += OnTeammateChanged;
		PassiveSkillManager.instance.OnPassiveSkillUnlocked += OnPassiveSkillUnlocked;
		PerkManager.instance.OnPerkUnlocked += OnPerk;
		PerkManager.instance.OnPerkLeveledUp += OnPerk;
		UpdateText();
	}

	void Update()
	{
		if (owner != null && owner.teammate != null && owner.location == AlliedCombatantPanel.Location.HUD)
		{
			// A knocked-out teammate counts as unable to afford, whatever the coin count.
			bool canAfford = !owner.teammate.IsKnockedOut() && InventoryManager.instance.CurrentCoins() >= CostOfNextThing();
			// The HUD path uses iconLabel directly, and the greyscale material on its icon marks
			// the unaffordable state.
			if(canAfford && iconLabel.icon.material == greyscale)
			{
				iconLabel.icon.material = null;
				iconLabel.text.color = greenColor;
			}
			else if(!canAfford && iconLabel.icon.material != greyscale)
			{
				iconLabel.icon.material = greyscale;
				iconLabel.text.color = greyColor;
				borderImage.overrideSprite = null;
			} 
			// The border is checked apart from the icon, so the gold border follows affordability
			// even when the icon is already in the matching state.
			if(canAfford && borderImage.overrideSprite != goldBorder)
			{
				borderImage.overrideSprite = goldBorder;
			}
			else if(!canAfford && borderImage.overrideSprite != null)
			{
				borderImage.overrideSprite = null;
			}
		}
	}

	void OnDestroy() {
		TeammateManager.instance.OnTeammateLeveledUp -= OnTeammateLeveledUp;
		PlayerManager.instance.OnPlayerLeveledUp -= OnTeammateLeveledUp;
		PlayerManager.instance.OnPrestige -= OnPrestige;
		owner.OnTeammateChanged -= OnTeammateChanged;
		PassiveSkillManager.instance.OnPassiveSkillUnlocked -= OnPassiveSkillUnlocked;
		PerkManager.instance.OnPerkUnlocked -= OnPerk;
		PerkManager.instance.OnPerkLeveledUp -= OnPerk;
	}

	public void OnTeammateLeveledUp(IAlliedCombatant teammate) {
		if (owner.teammate == teammate) {
			UpdateText();
		}
	}

	public void OnPerk(Perk perk)
	{
		UpdateText();
	}

	public void OnTeammateChanged(IAlliedCombatant teammate) {
		UpdateText();
	}

	/// <summary>
	/// Only a prestige with reset true refreshes the text.
	/// </summary>
	public void OnPrestige(bool reset) {
		if (reset) {
			UpdateText();
		}
	}

	public void OnPassiveSkillUnlocked(PassiveSkill skill) {
		if (owner.teammate != null && skill.TeammateId.Equals(owner.teammate.Identifier)) {
			UpdateText();
		}
	}

	void UpdateText() {
		if (owner.teammate != null) {
			string text = InventoryManager.instance.FormatValueString(CostOfNextThing());
			if (iconLabel != null) {
				iconLabel.SetText(text, true);
			} else {
				this.text.text = text;
			}
		}
	}

	/// <summary>
	/// With no next passive, the level upgrade cost is used. Example: a passive needing grade 2 and
	/// level 10 is priced for a grade-2, level-12 teammate, but at level 9 the level upgrade cost
	/// is returned.
	/// </summary>
	double CostOfNextThing() {
		var nextPassive = owner.teammate.NextPassiveSkill();
		if (nextPassive != null && owner.teammate.Grade >= nextPassive.GradeRequired && owner.teammate.Level >= nextPassive.LevelRequired) {
			return nextPassive.Cost;
		}
		return owner.teammate.LevelUpgradeCost();
	}
}
