/*
 * Draws a teammate card's fragment count and progress bar from the AlliedCombatantPanel found
 * above it. Start subscribes to the card's teammate change and to the manager's fragment and
 * upgrade events; the manager events redraw only for this card's teammate. OnDestroy drops the
 * same three subscriptions. Refresh does all the drawing and leaves the bar untouched when the
 * card has no teammate.
 */
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fragment bar on a teammate card: fragments held (the state's when the card has one)
/// against what the next grade costs; full with the count alone at the top grade.
/// </summary>
public class TeammateFragments : MonoBehaviour
{
    [SerializeField]
    private Text fillText;
    [SerializeField]
    private Image fillImage;

    private AlliedCombatantPanel owner;

    private void Awake()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {
        owner.OnTeammateChanged += OnTeammateChanged;
        TeammateManager.instance.OnTeammateAddedFragments += OnTeammateAddedFragments;
        TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgraded;
        Refresh();
    }

    private void OnDestroy()
    {
        owner.OnTeammateChanged -= OnTeammateChanged;
        TeammateManager.instance.OnTeammateAddedFragments -= OnTeammateAddedFragments;
        TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgraded;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        Refresh();
    }

    public void OnTeammateAddedFragments(IAlliedCombatant teammate, int amount)
    {
        if (owner.teammate == teammate)
        {
            Refresh();
        }
    }

    public void OnTeammateUpgraded(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        IAlliedCombatant teammate = owner.teammate;
        if (teammate == null)
        {
            return;
        }
        int fragments = owner.teammateState != null ? owner.teammateState.Fragments : teammate.Fragments;
        int grade = owner.CardGrade();
        ConfigManager config = ConfigManager.instance;
        if (grade >= config.MaxGrade())
        {
            fillText.text = StringFormatter.FormatValueString(fragments);
            fillImage.fillAmount = 1f;
            return;
        }
        // A card without a grade is working toward its first one.
        int cost = (int)config.GetFragmentCostForGrade(grade > 0 ? grade + 1 : Mathf.Max(1, teammate.MinimumGrade));
        fillText.text = string.Format("{0}/{1}", StringFormatter.FormatValueString(fragments), StringFormatter.FormatValueString(cost));
        // The fill is capped at 1: 30 of 20 fills fully and 5 of 20 fills a quarter. A cost of
        // zero or less shows as full rather than being divided by.
        fillImage.fillAmount = cost > 0 ? Mathf.Min(1f, (float)fragments / cost) : 1f;
    }
}
