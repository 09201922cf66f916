/*
 * Builds the card list for one teammate section inside a scroll view and keeps it in sync with
 * teammate changes, sorting and hire selection. Setup takes every teammate, sorted by the current
 * order, and keeps only those that belong here: unlocked ones for the owned section, locked ones
 * whose sprite is downloaded for the other, and never hired ones. It reuses existing child cells,
 * creates new ones and destroys extras. Each cell fills its TeammatePanel only when it enters the
 * screen, reading the shared swap mode and speculative state at that moment. teammatesInSection
 * records the display order that the navigation helpers at the end rely on.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class CardCollectionContainer : MonoBehaviour
{
    /// <summary>
    /// Hidden in the unowned section, so only the owned section can change its sort.
    /// </summary>
    [SerializeField] private Button sortButton;
    [SerializeField] private TeammatePanel teammatePanelPrefab;
    /// <summary>
    /// Moved after all teammate cells on each Setup, including cells appended during that run.
    /// </summary>
    [SerializeField] private RectTransform findCardsCard;

    /// <summary>
    /// Set only to a panel whose teammate is listed in teammatesInSection, so panels from another
    /// section are never held here.
    /// </summary>
    private TeammatePanel selectedTeammate = null;
    private ScrollRect parentScrollRect = null;
    /// <summary>
    /// Raised by ScrollIntoView just before it moves the view, so the onValueChanged call that move
    /// triggers does not clear the selection; Scrolled lowers it on every call.
    /// </summary>
    private bool ignoreNextScroll = false;
    private bool swapSelectMode = false;
    /// <summary>
    /// Non-null only between SelectCardForHireMode and EndSelectCardForHireMode; panels then
    /// preview the teammate as if placed in the chosen slot.
    /// </summary>
    private AlliedCombatantPanel.AlliedCombatantState speculativeState = null;

    /// <summary>
    /// Teammates in the order their cells appear; cleared and refilled by each Setup.
    /// </summary>
    private List<Teammate> teammatesInSection = new List<Teammate>();

    /// <summary>
    /// Gets a different suffix for owned and unowned sections, so each section registers the prefab
    /// under its own key.
    /// </summary>
    private string reuseKey;
    private const string ReuseKeyBase = "TeammatePanel-TmtCard";

    /// <summary>
    /// SortButtonClicked steps through the values in declaration order.
    /// </summary>
    public SortOrder currentSort = SortOrder.GradeDesc;

    public enum SortOrder
    {
        AtoZ,
        GradeDesc,
        CombatantType
    }

    public bool ownedSection { get; private set; }

    /// <summary>
    /// Suffixes appended to "Panels/Superstars/" to form the sort button's localization term.
    /// </summary>
    private static Dictionary<SortOrder, string> sortText = new Dictionary<SortOrder, string>
    {
        { SortOrder.AtoZ, "AZ" },
        { SortOrder.GradeDesc, "Grade" },
        { SortOrder.CombatantType, "Type" }
    };

    void Awake()
    {
        // Any scroll of the parent view, whether by the user or by code, reaches Scrolled.
        GetComponentInParent<ScrollRect>().onValueChanged.AddListener(Scrolled);
    }

    void OnEnable()
    {
        CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;

        // CardCollectionSection reports owned when it is the first sibling, so this depends on the
        // sections' order in the hierarchy.
        ownedSection = GetComponentInParent<CardCollectionSection>().IsDisplayingOwnedCards();

        reuseKey = ReuseKeyBase + (ownedSection ? "-owned" : "-unowned");

        if (!ownedSection)
        {
            sortButton.gameObject.SetActive(false);
        }

        // Registers only on the first enable for this key; later enables reuse the registration.
        if (!ReusablePrefabContainer.HasRegisteredPrefab(reuseKey))
        {
            ReusablePrefabContainer.RegisterPrefab(reuseKey, teammatePanelPrefab.gameObject);
        }

        parentScrollRect = GetComponentInParent<ScrollRect>();
        if (parentScrollRect != null)
        {
            // A vertical normalized position of 1 is the top, so each enable starts scrolled to
            // the top.
            parentScrollRect.verticalNormalizedPosition = 1;
        }

        StartCoroutine(Setup(GetSortedTeammates(currentSort)));
    }

    void OnDisable()
    {
        CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;

        // Clears hire mode and any selection; clearing the selection puts the scroll movement back
        // to Elastic if a panel was selected.
        EndSelectCardForHireMode();
        TeammateSelected(null);
    }

    /// <summary>
    /// Rank of each combatant type for the type sort; an id missing from this table makes
    /// SortByType throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, int> combatantTypeOrder = new Dictionary<string, int>()
    {
        { "brawler", 0 },
        { "high_flyer", 1 },
        { "showboat", 2 },
        { "technician", 3 },
        { "powerhouse", 4 }
    };

    /// <summary>
    /// Walks two cursors, one over the existing cells and one over the sorted teammates. Example: 3
    /// cells and 4 qualifying teammates reuse cells 0 to 2 and create one more; 3 cells and 2
    /// qualifying teammates destroy the third cell.
    /// </summary>
    private IEnumerator Setup(List<Teammate> teammates)
    {
        var containerCells = GetComponentsInChildren<ReusablePrefabContainer>();
        // No cells yet means nothing is destroyed in this run, so the frame wait below can be
        // skipped.
        var firstSetup = containerCells.Length == 0;

        var cellIdx = 0;
        var tmtIdx = 0;

        var owned = ownedSection;
        var hiredTeammates = CombatManager.instance.GetTeammates();

        teammatesInSection.Clear();

        // Setup the prefabs one by one, reusing the old ones
        while (cellIdx < containerCells.Length || tmtIdx < teammates.Count)
        {
            // We have too many cached cells, delete them
            if (tmtIdx >= teammates.Count)
            {
                // Destroy takes effect at the end of the frame, so this cell still counts as a
                // child until then.
                Destroy(containerCells[cellIdx].gameObject);
                cellIdx++;
                continue;
            }

            // Skip teammates that don't belong in this section
            if (teammates[tmtIdx].IsUnlocked() != owned
                || hiredTeammates.Contains(teammates[tmtIdx])
                || (owned == false && !BackendManager.instance.IsAssetDownloaded(teammates[tmtIdx].SpriteName, true)))
            {
                tmtIdx++;
                continue;
            }

            // If we don't have any cache slots left, create some
            if (cellIdx >= containerCells.Length)
            {
                var newContainer = ReusablePrefabContainer.GetContainerForPrefabID(reuseKey);
                newContainer.transform.SetParent(transform, false);

                // Only newly created containers are registered with the detector here.
                OnScreenDetector.BecomeObserver(newContainer.transform as RectTransform);
                SetReusableContainerWithTeammate(newContainer, teammates[tmtIdx]);

                teammatesInSection.Add(teammates[tmtIdx]);
                tmtIdx++;
                continue;
            }

            // We have a prepared cell, set it up
            SetReusableContainerWithTeammate(containerCells[cellIdx], teammates[tmtIdx]);
            teammatesInSection.Add(teammates[tmtIdx]);

            // The entered-screen callback is called directly so a cell that is already visible
            // shows its new teammate without waiting for a scroll.
            if (PanelOnScreen(containerCells[cellIdx].transform as RectTransform))
            {
                // If it's already on screen, manually call the method
                OnScreenObserver obs = containerCells[cellIdx].gameObject.GetComponent<OnScreenObserver>();
                obs.EnteredScreen();
            }

            cellIdx++;
            tmtIdx++;
        }

        if (findCardsCard != null)
        {
            findCardsCard.SetAsLastSibling();
        }

        // Make sure we updated, unless we never did to begin with
        if (!firstSetup)
        {
            // Waits one frame so the cells destroyed above are gone before they are counted.
            yield return null;
        }

        // Get the list for the part of us that doesn't have exactly reusable prefabs
        var numerator = GetComponentsInChildren<ReusablePrefabContainer>().Length;
        if (ownedSection)
        {
            numerator += hiredTeammates.Count;
        }

        // Set the header text
        GetComponentInParent<CardCollectionSection>().SetHeaderText(numerator, teammates.Count);
    }

    /// <summary>
    /// Initializes the container with a Teammate and starts observing it for movement onto the screen.
    /// </summary>
    /// <param name="rContainer">The container to set up.</param>
    /// <param name="tmt">The teammate to display.</param>
    private void SetReusableContainerWithTeammate(ReusablePrefabContainer rContainer, Teammate tmt)
    {
        // Setting each callback to null before adding a new one stops a reused cell from also
        // running the handler for its previous teammate.
        var containerObs = rContainer.gameObject.GetComponent<OnScreenObserver>();

        if (containerObs != null)
        {
            containerObs.OnEnteredScreen = null;
            containerObs.OnEnteredScreen += () =>
            {
                // When it enters the screen, do a setup
                rContainer.Activate();
                var panel = rContainer.prefabInstance.GetComponent<TeammatePanel>();
                panel.location = ownedSection ? AlliedCombatantPanel.Location.TeammatesTabOwned
                    : AlliedCombatantPanel.Location.TeammatesTabOtherDisplayed;
                panel.gameObject.SetActive(true);
                // speculativeState is read when the cell enters the screen, not when the callback
                // is built. Example: slot minimum level 20 and teammate level 12 show level 20,
                // with the teammate's own grade and fragments.
                panel.SetTeammate(tmt, speculativeState == null ? null :
                    new AlliedCombatantPanel.AlliedCombatantState(tmt.Grade,
                                                                  Math.Max(tmt.Level, speculativeState.Level),
                                                                  tmt.Fragments,
                                                                  speculativeState.RelativePower,
                                                                  speculativeState.RelativeSlot));
                panel.SetSwapSelectionMode(swapSelectMode, true, true);
            };

            containerObs.OnExitedScreen = null;
            containerObs.OnExitedScreen += () =>
            {
                // When it's done, clear it
                var panel = rContainer.prefabInstance.GetComponent<TeammatePanel>();
                // Hides the panel before handing the instance back through Deactivate.
                panel.gameObject.SetActive(false);
                rContainer.Deactivate();
            };
        }
    }

    /// <summary>
    /// Makes it so the delegate method will be called after all containers are setup after one frame
    /// </summary>
    /// <returns>The coroutine enumerator.</returns>
    /// <param name="delayedAction">The action to call after one frame.</param>
    public IEnumerator WaitASec(Action delayedAction)
    {
        // Waits one frame, so the action runs after containers set up in this frame.
        yield return null;
        delayedAction();
    }

    /// <summary>
    /// Returns if the given panel is on the screen.
    /// </summary>
    /// <returns><c>true</c>, if the panel overlaps the scroll viewport, <c>false</c> otherwise.</returns>
    /// <param name="panelRectTrans">The panel's RectTransform.</param>
    public bool PanelOnScreen(RectTransform panelRectTrans)
    {
        // Get the coordinates of the panel on screen
        var panelCorners = new Vector3[4];
        // World corners come in the order bottom-left, top-left, top-right, bottom-right, so
        // indices 0 and 2 give the rectangle's origin and opposite corner.
        panelRectTrans.GetWorldCorners(panelCorners);
        var panelCoord = new Rect(panelCorners[0].x, panelCorners[0].y, panelCorners[2].x - panelCorners[0].x,
            panelCorners[2].y - panelCorners[0].y);

        // Get the coordinates of the container on screen
        parentScrollRect.viewport.GetWorldCorners(panelCorners);
        // Reuses the corner array and needs parentScrollRect to be set, which OnEnable does.
        var containerCoord = new Rect(panelCorners[0].x, panelCorners[0].y, panelCorners[2].x - panelCorners[0].x,
            panelCorners[2].y - panelCorners[0].y);

        // Check for overlap
        return panelCoord.Overlaps(containerCoord);
    }

    /// <summary>
    /// Lets the card collection container track which TeammatePanel was last selected in the hierarchy.
    /// </summary>
    /// <param name="teammatePanel">The TeammatePanel that was selected. TeammatesTab uses this to scroll to the selected panel.
    /// Null indicates no TeammatePanel was selected.</param>
    public void TeammateSelected(TeammatePanel teammatePanel)
    {
        // Deselect the old panel
        if (selectedTeammate != null)
        {
            selectedTeammate.Deselected();
            selectedTeammate = null;

            // Scroll unlock in case we locked it when scrolling to the selected panel
            if (teammatePanel == null || teammatePanel.location == AlliedCombatantPanel.Location.TeammatesTabHired)
            {
                if (parentScrollRect != null)
                {
                    parentScrollRect.movementType = ScrollRect.MovementType.Elastic;
                }
            }
        }

        // A panel whose teammate is not a Teammate, or is in another section, clears the selection
        // without selecting anything.
        if (teammatePanel != null && teammatesInSection.Contains(teammatePanel.teammate as Teammate))
        {
            selectedTeammate = teammatePanel;
            ScrollIntoView(teammatePanel);
        }
    }

    /// <summary>
    /// Reapplies the current speculative state to cells that currently hold a panel instance; the
    /// others pick it up from their entered-screen callback.
    /// </summary>
    private void RefreshTeammateState()
    {
        var containers = GetComponentsInChildren<ReusablePrefabContainer>();
        for (var i = 0; i < containers.Length; i++)
        {
            if (containers[i].prefabInstance != null)
            {
                var teammatePanel = containers[i].prefabInstance.GetComponent<TeammatePanel>();
                if (teammatePanel != null && teammatePanel.teammate != null)
                {
                    teammatePanel.SetTeammate(teammatePanel.teammate, speculativeState == null ? null :
                        new AlliedCombatantPanel.AlliedCombatantState(teammatePanel.teammate.Grade,
                                                                      Math.Max(teammatePanel.teammate.Level, speculativeState.Level),
                                                                      (teammatePanel.teammate as Teammate).Fragments,
                                                                      speculativeState.RelativePower,
                                                                      speculativeState.RelativeSlot));
                }
            }
        }
    }

    /// <summary>
    /// Scrolls to the bottom of the selected TeammatePanel, while locking scrolling so the user cannot
    /// remove the TeammatePanel from view.
    /// </summary>
    /// <param name="teammatePanel">The TeammatePanel to scroll down to view.</param>
    private void ScrollIntoView(TeammatePanel teammatePanel)
    {
        if (teammatePanel != null && parentScrollRect != null)
        {
            // Measures the panel's selected glow, not the whole panel, when deciding how far to
            // scroll.
            var selectedRect = teammatePanel.selectedGlow.transform as RectTransform;
            var scrollRect = parentScrollRect;

            var scrollMaxY = parentScrollRect.viewport.TransformPoint(new Vector3(0, scrollRect.viewport.rect.yMax)).y;
            var tmtMaxY = selectedRect.TransformPoint(new Vector3(0, selectedRect.rect.yMax)).y;
            var scrollMinY = parentScrollRect.viewport.TransformPoint(new Vector3(0, scrollRect.viewport.rect.yMin)).y;
            var tmtMinY = selectedRect.TransformPoint(new Vector3(0, selectedRect.rect.yMin)).y;

            // The scrollable distance in world units, which is the content height minus the
            // viewport height. Example: content 2000 and viewport 500 at unit scale give 1500, so
            // a glow that sticks out 150 above the top raises the position by 0.1.
            var adjustedPosition = scrollRect.content.TransformVector(new Vector3(0, scrollRect.content.rect.height - scrollRect.viewport.rect.height)).y;
            var topAmount = tmtMaxY - scrollMaxY;
            var bottomAmount = scrollMinY - tmtMinY;

            if (topAmount > 0)
            {
                // Clamped movement stops the user dragging the selected panel out of view;
                // TeammateSelected or Scrolled puts Elastic back.
                ignoreNextScroll = true;
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
                scrollRect.verticalNormalizedPosition = scrollRect.verticalNormalizedPosition + topAmount / adjustedPosition;
            }
            else if (bottomAmount > 0)
            {
                ignoreNextScroll = true;
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
                scrollRect.verticalNormalizedPosition = scrollRect.verticalNormalizedPosition - bottomAmount / adjustedPosition;
            }
        }
    }

    void Scrolled(Vector2 vec)
    {
        // A scroll not caused by ScrollIntoView clears the selection and cancels any pending swap
        // on the tab.
        if (!ignoreNextScroll && selectedTeammate != null)
        {
            TeammateSelected(null);
            GetComponentInParent<TeammatesTab>().CancelSwap();
            if (parentScrollRect != null)
            {
                parentScrollRect.movementType = ScrollRect.MovementType.Elastic;
            }
        }

        ignoreNextScroll = false;
    }

    public void SelectCardForHireMode(TeammatePanel slotPanel)
    {
        SetSwapSelectionMode(true);
        // An empty slot gives a relative power of 1 and a relative slot of -1; otherwise the
        // slot's current teammate supplies the power and the slot itself is kept.
        speculativeState = new AlliedCombatantPanel.AlliedCombatantState(0,
                                                                         CombatManager.instance.MinLevelForSlot(slotPanel.slot),
                                                                         0,
                                                                         slotPanel.teammate == null ? 1 : slotPanel.teammate.CalculatePower(),
                                                                         slotPanel.teammate == null ? -1 : slotPanel.slot);
        RefreshTeammateState();
    }

    public void EndSelectCardForHireMode()
    {
        SetSwapSelectionMode(false);
        if (speculativeState != null)
        {
            speculativeState = null;
            RefreshTeammateState();
        }
    }

    private void SetSwapSelectionMode(bool enabled)
    {
        swapSelectMode = enabled;
        var teammatePanels = GetComponentsInChildren<TeammatePanel>();
        for (var i = 0; i < teammatePanels.Length; i++)
        {
            teammatePanels[i].SetSwapSelectionMode(swapSelectMode, true, true);
        }
    }

    public void CardSelectedForSwap(TeammatePanel teammatePanel)
    {
        // Leaves hire mode first, so the cards drop their speculative preview before the swap is
        // handed on.
        EndSelectCardForHireMode();

        ReusablePrefabContainer panelContainer = null;
        var containers = GetComponentsInChildren<ReusablePrefabContainer>();
        for (var i = 0; i < containers.Length; i++)
        {
            // If no container holds this panel, SetCardForSwap receives null.
            if (containers[i].prefabInstance == teammatePanel.gameObject)
            {
                panelContainer = containers[i];
            }
        }
        GetComponentInParent<TeammatesTab>().SetCardForSwap(panelContainer);
    }

    public void OnTeammatesChanged(IList<Teammate> teammates)
    {
        // Ignores the passed list and rebuilds from every teammate, sorted in the current order.
        StartCoroutine(Setup(GetSortedTeammates(currentSort)));
    }

    public void SortButtonClicked()
    {
        var sorts = Enum.GetValues(typeof(SortOrder));
        // The index wraps around: from GradeDesc (1) it goes to CombatantType (2), and from
        // CombatantType it goes back to AtoZ (0).
        var indexOfSort = (Array.IndexOf(sorts, currentSort) + 1) % sorts.Length;
        currentSort = (SortOrder)sorts.GetValue(indexOfSort);

        sortButton.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().SetTerm("Panels/Superstars/" + sortText[currentSort]);

        StartCoroutine(Setup(GetSortedTeammates(currentSort)));
    }

    private List<Teammate> GetSortedTeammates(SortOrder sortOrder)
    {
        var teammates = TeammateManager.instance.GetAllTeammates();

        // The power cache is cleared on every sort so each comparison uses current levels; within
        // one sort each teammate's power is calculated once.
        cachedPower = new Dictionary<string, double>();

        switch (sortOrder)
        {
            case SortOrder.AtoZ:
                teammates.Sort(SortByAtoZ);
              
                break;
            case SortOrder.GradeDesc:
                teammates.Sort(SortByGrade);
                break;
            case SortOrder.CombatantType:
                teammates.Sort(SortByType);
                break;
        }

        return teammates;
    }

    private int SortByAtoZ(Teammate a, Teammate b)
    {
        // Compares localized names, so the A to Z order changes with the current language.
        return I2.Loc.LocalizationManager.GetTermTranslation(a.GetNameTerm()).CompareTo(I2.Loc.LocalizationManager.GetTermTranslation(b.GetNameTerm()));
    }

    private int SortByGrade(Teammate a, Teammate b)
    {
        // Uses the higher of the minimum grade and the current grade, highest first; ties fall
        // back to power, then to name.
        var aGrade = Math.Max(a.MinimumGrade, a.Grade);
        var bGrade = Math.Max(b.MinimumGrade, b.Grade);
        if (aGrade == bGrade)
        {
            return SortByPower(a, b);
        }
        return bGrade.CompareTo(aGrade);
    }

    private int SortByType(Teammate a, Teammate b)
    {
        if (a.CombatantTypeId.Equals(b.CombatantTypeId))
        {
            return SortByGrade(a, b);
        }
        // Different types are ordered by their rank in combatantTypeOrder; the same type falls
        // back to grade order.
        return combatantTypeOrder[a.CombatantTypeId].CompareTo(combatantTypeOrder[b.CombatantTypeId]);
    }

    private static Dictionary<string, double> cachedPower;
    private int SortByPower(Teammate a, Teammate b)
    {
        double aPower;
        if (!cachedPower.TryGetValue(a.Identifier, out aPower))
        {
            cachedPower[a.Identifier] = aPower = a.CalculatePower(a.Level, a.Grade, a.Fragments);
        }
        double bPower;
        if (!cachedPower.TryGetValue(b.Identifier, out bPower))
        {
            cachedPower[b.Identifier] = bPower = b.CalculatePower(b.Level, b.Grade, b.Fragments);
        }
        if (aPower == bPower)
        {
            return SortByAtoZ(a, b);
        }
        // Highest power first; equal power falls back to name.
        return bPower.CompareTo(aPower);
    }

    public Teammate GetTeammateAfter(int teammateIndex)
    {
        // Wraps from the last index to 0; needs at least one teammate in the section.
        return teammatesInSection[(teammateIndex + 1) % teammatesInSection.Count];
    }

    public Teammate GetTeammateBefore(int teammateIndex)
    {
        if (teammateIndex == 0)
        {
            // Index 0 wraps to the last teammate.
            return GetLastTeammate();
        }

        return teammatesInSection[teammateIndex - 1];
    }

    public Teammate GetFirstTeammate()
    {
        return teammatesInSection[0];
    }

    public Teammate GetLastTeammate()
    {
        return teammatesInSection[teammatesInSection.Count - 1];
    }

    public int IndexOfTeammate(Teammate teammate)
    {
        return teammatesInSection.IndexOf(teammate);
    }

    public int TeammateCount()
    {
        return teammatesInSection.Count;
    }
}
