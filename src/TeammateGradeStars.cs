/*
 * Shows a teammate card's grade as stars. They redraw when the parent card changes teammate, or
 * when the manager reports an upgrade or unlock for this card's teammate; both manager events
 * share one handler. The subscriptions made in Start are undone in OnDestroy.
 */
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

/// <summary>
/// The grade stars on a teammate card: as many full stars as the card's grade (its state's grade
/// when it has one), empty ones after.
/// </summary>
public class TeammateGradeStars : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> fullStars;
    [SerializeField]
    private List<GameObject> emptyStars;

    private AlliedCombatantPanel owner;

    private void Awake()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {
        owner.OnTeammateChanged += OnTeammateChanged;
        TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgraded;
        TeammateManager.instance.OnTeammateUnlocked += OnTeammateUpgraded;
        UpdateStars();
    }

    private void OnDestroy()
    {
        owner.OnTeammateChanged -= OnTeammateChanged;
        TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgraded;
        TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUpgraded;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        UpdateStars();
    }

    public void OnTeammateUpgraded(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            UpdateStars();
        }
    }

    private void UpdateStars()
    {
        int grade = owner.CardGrade();
        // The loop runs over fullStars, so empty stars beyond that count are never touched. With
        // grade 2 and three stars of each kind, stars 0 and 1 show full and star 2 shows empty.
        for (int i = 0; i < fullStars.Count; i++)
        {
            fullStars[i].SetActive(i < grade);
            if (i < emptyStars.Count)
            {
                emptyStars[i].SetActive(i >= grade);
            }
        }
    }
}
