/*
 * Shows fragment progress for the perk of the parent PerkPanel, depending on the panel's state.
 * This is either a fill bar with an owned / needed label or an xN count. Refresh reruns when the
 * panel's perk changes and when fragments are added to that perk. An upgrade of that perk instead
 * plays a short coroutine that drains the bar, then asks a parent PrestigeCardDetailDialog, if
 * there is one, to play its upgrade effect.
 */
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PerkFragments : MonoBehaviour
{
    [SerializeField]
    private Text fragmentText;
    [SerializeField]
    private Text fillText;
    [SerializeField]
    private Image fillImage;
    private PerkPanel owner;

    private void Awake() {
        if (owner == null) {
            owner = GetComponentInParent<PerkPanel>();
        }
    }

    void Start() {
        owner.OnPerkChanged += OnPerkChanged;
        PerkManager.instance.OnPerkAddedFragments += OnPerkAddedFragments;
        PerkManager.instance.OnPerkUpgraded += OnPerkUpgraded;
        OnPerkChanged(owner.Perk);
    }

    private void OnDestroy() {
        if (owner != null) {
            owner.OnPerkChanged -= OnPerkChanged;
        }
        PerkManager.instance.OnPerkAddedFragments -= OnPerkAddedFragments;
        PerkManager.instance.OnPerkUpgraded -= OnPerkUpgraded;
    }

    public void OnPerkChanged(Perk perk) {
        if(perk != null){
            Refresh();
        }
    }

    public void OnPerkAddedFragments(Perk perk, int amount) {
        if (owner.Perk == perk) {
            Refresh();
        }
    }

    public void OnPerkUpgraded(Perk perk) {
        // StartCoroutine needs an active, enabled component, so an upgrade that happens while this
        // object is hidden skips the animation.
        if (owner.Perk == perk && isActiveAndEnabled) {
            StartCoroutine(PerkUpgraded());
        }
    }

    public IEnumerator PerkUpgraded() {
        Perk prevDetailPerk = owner.Perk;
        int fragmentsOwned = (owner.Perk == null) ? prevDetailPerk.Fragments : owner.Perk.Fragments;

		if (prevDetailPerk.Grade == ConfigManager.instance.MaxGrade()) {
			fillText.text = string.Format("{0}", InventoryManager.instance.FormatValueString(fragmentsOwned));
            fillImage.fillAmount = 1;
        } else {		
            // Over 12 frames the bar falls from full to owned / next cost, and the label counts
            // down by one twelfth of the previous grade's cost per frame. Example: 30 owned, next
            // cost 60, previous cost 24. Here pciP is 0.5, so the bar drops about 0.042 per frame
            // to 0.5, and the label goes 54 / 60, 52 / 60, and so on down to 30 / 60.
            int curFkCost = prevDetailPerk.FragmentsForNextGrade();
            float fkOwned = fragmentsOwned;
			float fkInTick = 12f;

			float displayFkPer = prevDetailPerk.FragmentsForPreviousGrade()/fkInTick;
            float displayFkOwned = fkOwned + prevDetailPerk.FragmentsForPreviousGrade();
            float pciP = fkOwned / curFkCost;
			
            float tickPct = (1f - pciP) / fkInTick;
			float barPct = 1f;
			
			fillText.text = string.Format("{0} / {1}", StringFormatter.FormatValueString(displayFkOwned), StringFormatter.FormatValueString(curFkCost));
			
            for(int i = 0; i < fkInTick; i++) {
                yield return null;

				barPct -= tickPct;
				displayFkOwned -= displayFkPer;
				fillText.text = string.Format("{0} / {1}", StringFormatter.FormatValueString(displayFkOwned), StringFormatter.FormatValueString(curFkCost));
				fillImage.fillAmount = barPct;	
			}
            PrestigeCardDetailDialog cardDetail = GetComponentInParent<PrestigeCardDetailDialog>();
            if(cardDetail != null) {
                cardDetail.ShowEpicUpgrade();
            }
        }
    }

    public void Refresh() {
        Perk perk = owner.Perk;
        // Preview hides this whole object and stops. PreviewShards shows only the xN count, and
        // any other state shows only the fill bar.
        if(owner.State == PerkPanel.PerkState.Preview) {
            gameObject.SetActive(false);
            if (fragmentText != null) {
                fragmentText.gameObject.SetActive(false);
            }
            return;
		} else if (owner.State == PerkPanel.PerkState.PreviewShards) {
            fillImage.gameObject.SetActive(false);
			if (fragmentText != null) {
				fragmentText.gameObject.SetActive(true);
			}
		} else {
            fillImage.gameObject.SetActive(true);
			if (fragmentText != null) {
				fragmentText.gameObject.SetActive(false);
			}
		}

        // Overrides set on the panel take the place of the perk's own fragment count and grade;
        // without them, perk must be non-null.
        int fragmentCount = owner.FragmentOverride.HasValue ? owner.FragmentOverride.Value : perk.Fragments;
        if (fillImage.gameObject.activeSelf) {
            int grade = owner.GradeOverride.HasValue ? owner.GradeOverride.Value : perk.Grade;
            // At max grade the bar is full and the label shows the count alone. Otherwise the cost
            // of grade + 1 is the target; for example, 15 fragments against a cost of 30 shows 15
            // / 30 with a fill of 0.5.
            if (grade == ConfigManager.instance.MaxGrade()) {
                fillText.text = string.Format("{0}", fragmentCount);
                fillImage.fillAmount = 1;
            } else {
                int gradeCost = (int)ConfigManager.instance.GetFragmentCostForGrade(grade + 1);
                float gradeFill = (float)fragmentCount / (float)gradeCost;

                fillText.text = string.Format("{0} / {1}", fragmentCount, gradeCost);
                fillImage.fillAmount = gradeFill;
            }
		} else if(fragmentText != null && fragmentText.gameObject.activeInHierarchy) {
			fragmentText.text = string.Format("x{0}", StringFormatter.FormatValueString(fragmentCount));
		}
	}
}
