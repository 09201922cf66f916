using System;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

/// <summary>
/// A fighter's card (the player or a teammate). Its parts (AlliedCombatantImage, …Name, …Level,
/// …Cost…) find the panel above them and redraw on OnTeammateChanged; location says where the card
/// sits, which changes how the parts behave. A plain panel on the HUD is the player's card.
/// </summary>
public class AlliedCombatantPanel : CardPanel
{
    public enum Location
    {
        HUD,
        TeammatesTabHired,
        TeammatesTabOwned,
        TeammatesTabOtherDisplayed,
        UnhireableGrid,
        TeammateDetailDialog,
        PackagePreview
    }

    public enum State
    {
        Empty,
        Locked,
        Occupied
    }

    /// <summary>
    /// What the card shows in place of the fighter's own grade, level and fragments (a pack
    /// preview, or the fighter as it would be in a slot), with the power and slot it is compared
    /// against (slot -1: none).
    /// </summary>
    public class AlliedCombatantState
    {
        public int Grade { get; private set; }
        public int Level { get; private set; }
        public int Fragments { get; private set; }
        public double RelativePower { get; private set; }
        public int RelativeSlot { get; private set; }

        public AlliedCombatantState(int grade, int level, int fragments, double relativePower, int relativeSlot)
        {
            Grade = grade;
            Level = level;
            Fragments = fragments;
            RelativePower = relativePower;
            RelativeSlot = relativeSlot;
        }
    }

    public Location location;

    [SerializeField]
    private GameObject occupiedContent;
    [SerializeField]
    private GameObject emptyContent;
    [SerializeField]
    private GameObject lockedContent;

    public event Action<IAlliedCombatant> OnTeammateChanged;

    public IAlliedCombatant teammate { get; private set; }
    public AlliedCombatantState teammateState { get; private set; }
    public State state { get; private set; }

    protected virtual void Start()
    {
        if (teammate == null && location == Location.HUD)
        {
            SetTeammate(PlayerManager.instance.Player);
        }
    }

    public virtual void SetTeammate(IAlliedCombatant combatant, AlliedCombatantState combatantState = null)
    {
        teammate = combatant;
        teammateState = combatantState;
        SetState(combatant != null ? State.Occupied : EmptyState());
        if (OnTeammateChanged != null)
        {
            OnTeammateChanged(combatant);
        }
    }

    protected virtual State EmptyState()
    {
        return State.Empty;
    }

    protected void SetState(State newState)
    {
        state = newState;
        if (occupiedContent != null)
        {
            occupiedContent.SetActive(newState == State.Occupied);
        }
        if (emptyContent != null)
        {
            emptyContent.SetActive(newState == State.Empty);
        }
        if (lockedContent != null)
        {
            lockedContent.SetActive(newState == State.Locked);
        }
    }

    public override string CardNameTerm()
    {
        return teammate == null ? base.CardNameTerm() : teammate.GetNameTerm();
    }

    public override int CardGrade()
    {
        if (teammate == null)
        {
            return 0;
        }
        return teammateState != null ? teammateState.Grade : teammate.Grade;
    }

    public override object Model()
    {
        return teammate;
    }
}
