using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cards a pack may give, shown as preview cards in this panel's container.
/// </summary>
public class PurchasePackPossibleCardsPanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform cardContainer;

    public void SetPossibleCards(List<Loot> possibleItems)
    {
        for (int i = cardContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(cardContainer.GetChild(i).gameObject);
        }
        foreach (Loot loot in possibleItems)
        {
            CardPanel card = CardManager.instance.CardForLoot(loot);
            if (card != null)
            {
                card.transform.SetParent(cardContainer, false);
            }
        }
    }
}
