using System.Collections;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The teammates tab: the hired row (slot cards) above the owned and locked card sections. Hiring
/// goes: tap a slot (or open the tab from an empty HUD slot), tap an owned card, tap Hire.
/// </summary>
public class TeammatesTab : MonoBehaviour
{
    [SerializeField]
    private Button hireButton;

    private TeammatePanel slotForHire;
    private Teammate cardForHire;

    private void OnEnable()
    {
        hireButton.gameObject.SetActive(false);
        if (BottomMenu.instance.CurrentOpenContext == BottomMenu.OpenContext.HireTeammate)
        {
            BottomMenu.instance.ClearOpenContext();
            StartCoroutine(SelectFirstEmptySlot());
        }
    }

    private void OnDisable()
    {
        CancelSwap();
    }

    // Waits a frame so the card sections have laid out their cards.
    private IEnumerator SelectFirstEmptySlot()
    {
        yield return null;
        foreach (TeammatePanel panel in GetComponentsInChildren<TeammatePanel>())
        {
            if (panel.location == AlliedCombatantPanel.Location.TeammatesTabHired && panel.state == AlliedCombatantPanel.State.Empty)
            {
                SlotSelected(panel);
                break;
            }
        }
    }

    /// <summary>
    /// Starts choosing a card for the slot: the sections show which cards can go in it.
    /// </summary>
    public void SlotSelected(TeammatePanel slotPanel)
    {
        CancelSwap();
        slotForHire = slotPanel;
        if (slotPanel.selectedGlow != null)
        {
            slotPanel.selectedGlow.gameObject.SetActive(true);
        }
        foreach (CardCollectionContainer container in GetComponentsInChildren<CardCollectionContainer>())
        {
            container.SelectCardForHireMode(slotPanel);
        }
    }

    public void TeammateSelected(TeammatePanel teammatePanel)
    {
        foreach (CardCollectionContainer container in GetComponentsInChildren<CardCollectionContainer>())
        {
            container.TeammateSelected(teammatePanel);
        }
    }

    /// <summary>
    /// The card picked for the chosen slot; Hire puts it there. A null container (card not found)
    /// cancels.
    /// </summary>
    public void SetCardForSwap(ReusablePrefabContainer panelContainer)
    {
        foreach (CardCollectionContainer container in GetComponentsInChildren<CardCollectionContainer>())
        {
            container.EndSelectCardForHireMode();
        }
        TeammatePanel card = panelContainer != null && panelContainer.prefabInstance != null ? panelContainer.prefabInstance.GetComponent<TeammatePanel>() : null;
        cardForHire = card != null ? card.teammate as Teammate : null;
        if (slotForHire == null || cardForHire == null)
        {
            CancelSwap();
            return;
        }

        hireButton.gameObject.SetActive(true);
        hireButton.interactable = CanAfford(cardForHire, slotForHire.slot);
    }

    // Moving a teammate that is already on the team costs nothing; sending an occupant off costs
    // the swap's gold on top of the hire.
    private static bool CanAfford(Teammate teammate, int slot)
    {
        if (CombatManager.instance.GetTeammates().Contains(teammate))
        {
            return true;
        }
        if (CombatManager.instance.GetTeammate(slot) != null && InventoryManager.instance.InventoryOfItem("gold") < ConfigManager.instance.TeammateSwapGoldCost)
        {
            return false;
        }
        int level = Mathf.Max(1, Mathf.Max(teammate.Level, CombatManager.instance.MinLevelForSlot(slot)));
        return InventoryManager.instance.CurrentCoins() >= teammate.HireCost(level);
    }

    public void HireButtonClicked()
    {
        if (slotForHire != null && cardForHire != null && CanAfford(cardForHire, slotForHire.slot))
        {
            CombatManager.instance.HireTeammate(cardForHire, slotForHire.slot);
        }
        CancelSwap();
    }

    public void CancelSwap()
    {
        if (slotForHire != null)
        {
            slotForHire.Deselected();
        }
        slotForHire = null;
        cardForHire = null;
        hireButton.gameObject.SetActive(false);
        foreach (CardCollectionContainer container in GetComponentsInChildren<CardCollectionContainer>())
        {
            container.EndSelectCardForHireMode();
        }
    }
}
