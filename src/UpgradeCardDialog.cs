using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spends an owned teammate card's shards on its next grade. The upgrade button works while the
/// card holds the shards that grade costs and is below the top grade.
/// </summary>
public class UpgradeCardDialog : MonoBehaviour
{
    [SerializeField]
    private TeammatePanel card;

    [SerializeField]
    private Button upgradeButton;

    private Teammate teammate;

    public void SetTeammate(Teammate teammate)
    {
        this.teammate = teammate;
        card.SetTeammate(teammate);
        upgradeButton.interactable = CanUpgrade();
    }

    public bool CanUpgrade()
    {
        return teammate != null && teammate.IsUnlocked() && teammate.Grade < ConfigManager.instance.MaxGrade()
            && teammate.Fragments >= teammate.FragmentsForNextGrade();
    }

    public void UpgradeButtonClicked()
    {
        if (!CanUpgrade())
        {
            return;
        }
        TeammateManager.instance.UpgradeTeammate(teammate);
        AudioManager.instance.PlaySound(AudioManager.instance.cardUpgrade);
        SetTeammate(teammate);
    }
}
