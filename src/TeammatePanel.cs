using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A teammate's card. A card with a slot (on the HUD or in the teammates tab's hired row) shows
/// whoever holds that slot, or an empty or locked slot; the other cards are set from outside.
/// Tapping a card selects it, picks a slot to hire into, or picks the card to hire.
/// </summary>
public class TeammatePanel : AlliedCombatantPanel
{
    // The team slot this card shows; -1 for a card that is not a slot.
    public int slot = -1;

    public Image selectedGlow;

    [SerializeField]
    private GameObject swapSelectIndicator;
    [SerializeField]
    private GameObject powerUpIndicator;
    [SerializeField]
    private GameObject powerDownIndicator;

    private bool swapSelectMode;

    private bool IsSlot
    {
        get { return slot >= 0 && (location == Location.HUD || location == Location.TeammatesTabHired); }
    }

    protected override void Start()
    {
        if (IsSlot)
        {
            CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
            OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
            ShowSlot();
        }
    }

    private void OnDestroy()
    {
        if (IsSlot)
        {
            CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
            OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
        }
    }

    public void OnTeammatesChanged(System.Collections.Generic.IList<Teammate> teammates)
    {
        ShowSlot();
    }

    // A new stage may open the slot.
    public void OnOpponentChanged(Opponent opponent)
    {
        if (state == State.Locked)
        {
            ShowSlot();
        }
    }

    private void ShowSlot()
    {
        Teammate occupant = CombatManager.instance.GetTeammate(slot);
        if (occupant != teammate || teammate == null)
        {
            SetTeammate(occupant);
        }
    }

    protected override State EmptyState()
    {
        if (!IsSlot)
        {
            return State.Empty;
        }
        ConfigManager config = ConfigManager.instance;
        bool open = slot < config.NumSlots() && OpponentManager.instance.Stage >= config.GetMinStageForSlot(slot);
        return open ? State.Empty : State.Locked;
    }

    /// <summary>
    /// In swap selection mode an owned card can be picked to hire into the chosen slot; it then
    /// shows the select mark and whether it is stronger than the slot's current holder.
    /// </summary>
    public void SetSwapSelectionMode(bool enabled, bool showSelectIndicator, bool comparePower)
    {
        swapSelectMode = enabled && teammate != null && teammate.IsUnlocked()
            && (location == Location.TeammatesTabOwned || location == Location.TeammatesTabOtherDisplayed);
        if (swapSelectIndicator != null)
        {
            swapSelectIndicator.SetActive(swapSelectMode && showSelectIndicator);
        }

        bool compare = swapSelectMode && comparePower && teammateState != null;
        bool stronger = false;
        if (compare)
        {
            double power = teammate.CalculatePower(teammateState.Level, teammateState.Grade, teammateState.Fragments);
            stronger = power > teammateState.RelativePower;
        }
        if (powerUpIndicator != null)
        {
            powerUpIndicator.SetActive(compare && stronger);
        }
        if (powerDownIndicator != null)
        {
            powerDownIndicator.SetActive(compare && !stronger);
        }
    }

    public void Deselected()
    {
        if (selectedGlow != null)
        {
            selectedGlow.gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        switch (location)
        {
            case Location.HUD:
                if (state != State.Locked && BottomMenu.instance.ActiveTab() != BottomMenu.Tab.Teammates)
                {
                    BottomMenu.OpenContext context = state == State.Empty ? BottomMenu.OpenContext.HireTeammate : BottomMenu.OpenContext.None;
                    BottomMenu.instance.ActivateTab(BottomMenu.Tab.Teammates, context);
                }
                break;
            case Location.TeammatesTabHired:
                if (state != State.Locked)
                {
                    GetComponentInParent<TeammatesTab>().SlotSelected(this);
                }
                break;
            case Location.TeammatesTabOwned:
            case Location.TeammatesTabOtherDisplayed:
                if (swapSelectMode)
                {
                    GetComponentInParent<CardCollectionContainer>().CardSelectedForSwap(this);
                }
                else if (teammate != null)
                {
                    // The tab first deselects the previous card, which may be this one.
                    GetComponentInParent<TeammatesTab>().TeammateSelected(this);
                    if (selectedGlow != null)
                    {
                        selectedGlow.gameObject.SetActive(true);
                    }
                }
                break;
        }
    }
}
