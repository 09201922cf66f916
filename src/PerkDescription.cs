/*
 * Shows a perk card's subtitle, which is visible only while the owning PerkPanel is in the Normal
 * state. It reloads the subtitle term when the panel's perk changes, or when PerkManager reports
 * an upgrade or new fragments for that same perk. It also forwards the localizer's callback to the
 * panel.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PerkDescription : MonoBehaviour {
	private Text text;
	private PerkPanel owner;
    [SerializeField]
    private Image gradientImage;

	private void Awake() {
		this.text = GetComponent<Text>();
		this.owner = GetComponentInParent<PerkPanel>();

        // The localizer calls OnPerkLocalize by name after translating, so renaming that method
        // silently breaks the hook.
        Localize loc = text.GetComponent<Localize>();
        loc.LocalizeCallBack.Target = this;
        loc.LocalizeCallBack.MethodName = "OnPerkLocalize";
    }

    private void Start() {
        PerkManager.instance.OnPerkUpgraded += OnPerkUpgraded;
        PerkManager.instance.OnPerkAddedFragments += OnPerkAddedFragments;
        owner.OnPerkChanged += OnPerkChanged;
        UpdateText();
    }

    private void OnDestroy() {
        PerkManager.instance.OnPerkUpgraded -= OnPerkUpgraded;
        PerkManager.instance.OnPerkAddedFragments -= OnPerkAddedFragments;
        owner.OnPerkChanged -= OnPerkChanged;
    }
    public void OnPerkUpgraded(Perk perk) {
        if (owner.Perk == perk) {
            UpdateText();
        }
    }

    public void OnPerkAddedFragments(Perk perk, int amount) {
        if (owner.Perk == perk) {
            UpdateText();
        }
    }

    public void OnPerkChanged(Perk perk) {
        UpdateText();
    }

    private void UpdateText() {
        // In other states this only disables the Text and gradient components; the term is still
        // set below whenever a perk is present.
        text.enabled = owner.State == PerkPanel.PerkState.Normal;
        if(gradientImage != null) {
            gradientImage.enabled = owner.State == PerkPanel.PerkState.Normal;
        }

        if (owner.Perk != null) {
            text.GetComponent<Localize>().SetTerm(owner.CardSubtitleTerm());
        }
    }

    //callback from localizer
    public void OnPerkLocalize() {
        owner.OnLocalizeCardSubtitle();
    }
}
