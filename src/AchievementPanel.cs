using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One achievement in the achievements list: what it asks, how far along it is, and a mark once
/// attained.
/// </summary>
public class AchievementPanel : MonoBehaviour
{
    [SerializeField]
    private Text descriptionText;

    [SerializeField]
    private Image progressFill;

    [SerializeField]
    private GameObject attainedMark;

    public void SetAchievement(Achievement achievement)
    {
        descriptionText.text = achievement.AttainedDescription();
        progressFill.fillAmount = (float)achievement.Progress();
        attainedMark.SetActive(achievement.Attained);
    }
}
