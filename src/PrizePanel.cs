/*
 * Fills one reward tier panel: its tier number, a single-rank or rank-range label, and a fixed set
 * of reward slots, each showing an icon and a formatted count. LiveEventDialog calls SetRewardTier
 * both for the panels in the prize list and for the collect panel.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class PrizePanel : MonoBehaviour
{
    public Text titleLabel;
    public Text rankLabel;
    public Image backgroundImage;

    /// <summary>
    /// Fixed reward slots; each slot needs a child Image and a child Text.
    /// </summary>
    [SerializeField]
    private List<GameObject> rewardLabels;

    public IdleEngine.Models.LiveEventRewardTier rewardTier;

    public void SetRewardTier(IdleEngine.Models.LiveEventRewardTier tier, int index)
    {
        rewardTier = tier;

        // The title and rank labels are filled only when both are assigned.
        if (titleLabel != null && rankLabel != null)
        {
            titleLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("TIER", index.ToString(InventoryManager.instance.GetCultureInfo(false)), true);

            // A tier covering a single rank uses the single-rank term, so ranks 1 to 1 set only
            // RANK0 to 1, while ranks 4 to 10 fill both RANK0 and RANK1.
            if (tier.minRank == tier.maxRank)
            {
                rankLabel.GetComponent<Localize>().SetTerm("Dialogs/LiveEvent/RankX");
                rankLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK0", tier.minRank.ToString(InventoryManager.instance.GetCultureInfo(false)), true);
            }
            else
            {
                rankLabel.GetComponent<Localize>().SetTerm("Dialogs/LiveEvent/RankXToY");
                rankLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK0", tier.minRank.ToString(InventoryManager.instance.GetCultureInfo(false)), true);
                rankLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK1", tier.maxRank.ToString(InventoryManager.instance.GetCultureInfo(false)), true);
            }
        }

        List<string> items = new List<string>(rewardTier.rewards.Keys);
        // Rewards fill the slots in dictionary key order. Rewards beyond the slot count are not
        // shown, and unused slots are hidden.
        for (int i = 0; i < rewardLabels.Count; ++i)
        {
            GameObject go = rewardLabels[i];
            if (i < items.Count)
            {
                go.gameObject.SetActive(true);

                string item = items[i];
                double count = rewardTier.rewards[item];
                
                Sprite overridesprite = SpriteManager.instance.SpriteForCurrency(item, SpriteManager.SpriteSize.Large, count);
                // Without a currency sprite, the slot keeps its existing image.
                if (overridesprite != null)
                {
                    go.GetComponentInChildren<Image>().sprite = overridesprite;
                }
                
                go.GetComponentInChildren<Text>().text = string.Format("x {0}", InventoryManager.instance.FormatValueString(count));
            }
            else
            {
                go.gameObject.SetActive(false);
            }
        }
    }
}
