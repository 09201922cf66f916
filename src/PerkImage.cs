/*
 * Sets a perk card's artwork and background from the parent PerkPanel's perk, redrawing whenever
 * the panel's perk changes.
 */
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class PerkImage : MonoBehaviour {
	private PerkPanel _owner;
	
	[SerializeField]
	private Image image;

    [SerializeField]
    private Image background;

    private void Awake() {
		_owner = GetComponentInParent<PerkPanel>();
	}

    void Start() {
        _owner.OnPerkChanged += OnPerkChanged;
        OnPerkChanged(_owner.Perk);
    }

    private void OnDestroy() {
        _owner.OnPerkChanged -= OnPerkChanged;
    }

    public void OnPerkChanged(Perk perk) {
        // Perks in the "prestige" category get the prestige card background. Every other perk, and
        // the no-perk case, get the perk card background, and a null perk also clears the artwork.
        if(perk != null && perk.CategoryId == "prestige") {
            background.sprite = SpriteManager.instance.GetSprite("card_background-prestige_cards");
        } else {
            background.sprite = SpriteManager.instance.GetSprite("card_background-perk_cards");
        }

        if (perk != null) {
            image.sprite = SpriteManager.instance.GetSprite(perk.SpriteName);
        } else {
            image.sprite = null;
        }
    }
}
