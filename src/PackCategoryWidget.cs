/*
 * Shows one titled category of packs and hides itself when the list is empty. Promo categories go
 * to the special deal panel and the rest go to the grid panel. The grid's spacing and column count
 * are set from the pack count beforehand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine;
using IdleEngine.Modules;
using I2.Loc;

/// <summary>
/// Container for a set of packs.
/// </summary>
public class PackCategoryWidget : MonoBehaviour
{
	protected List<Package> packs;
	protected PackCategoryContentPanel packPanel;
	protected SpecialDealPanel specialPanel;
	protected Text packTitle;

	private void Awake()
	{
		packPanel = GetComponentInChildren<PackCategoryContentPanel>();
		specialPanel = GetComponentInChildren<SpecialDealPanel>();
		packTitle = GetComponentInChildren<Text>();
	}

	public void SetContent(string term, List<Package> packs, bool promo = false)
	{
		this.packs = packs;
		gameObject.SetActive(packs.Count > 0);
		if(packs.Count == 0)
		{
			return;
		}
		packPanel.gameObject.SetActive(!promo);
		specialPanel.gameObject.SetActive(promo);

		GridLayoutGroup group = packPanel.GetComponent<GridLayoutGroup>();
		if(this.packs.Count == 2)
		{
			// With two packs, the leftover parent width is split into three gaps; for example, a
			// 600-wide parent with 150-wide cells gives spacing of 100.
			group.spacing = new Vector2((((RectTransform)transform.parent).rect.width - 2 * group.cellSize.x) / 3, 5);
			group.constraintCount = 2; 
		}
		else
		{
			group.spacing = new Vector2(5, 5);
			group.constraintCount = 3;
		}
		// Top padding depends only on the first pack, and is set only when that pack has no
		// expiration.
		if(packs.Count > 0  && !packs[0].HasExpiration())
		{
			if(packs[0].IsIAP())
			{
				group.padding.top = -8;
			}
			else
			{
				group.padding.top = -20;
			}
		}

		if (promo)
        {
            specialPanel.SetPacks(packs);
        }
        else
        {
            packPanel.SetPacks(packs);
        }
	
		packTitle.GetComponent<Localize>().SetTerm(term);
	}
}
