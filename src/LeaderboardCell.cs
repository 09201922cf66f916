/*
 * Renders one leaderboard row: rank and name, a stage value, and a background that depends on
 * whether the row is the local player's. SetEntryData fills the row once, and Update re-renders
 * the stage only for the local player's row when its score changes.
 */
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardCell : MonoBehaviour
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text stageText;
    [SerializeField]
    private Image backgroundImage;
    [SerializeField]
    private Sprite youBg;
    [SerializeField]
    private Sprite darkBg;
    [SerializeField]
    private Sprite lightBg;

    public IdleEngine.Models.LiveEventEntry entryData;
    /// <summary>
    /// Last score written to the stage label, so Update can skip re-rendering when nothing changed.
    /// </summary>
    private double prevScore;
    
    private void Start()
    {
    }

    private void Update()
    {
        if (entryData != null && entryData.playerId == BackendManager.instance.playfabID)
        {
            if (entryData.score != prevScore)
            {
                SetScore();
            }
        }
    }

    private void SetScore()
    {
        prevScore = entryData.score;
        // The stage shown is one more than the stored score, wrapped in a white color tag; a score
        // of 4 displays as 5.
        stageText.GetComponent<LocalizationParamsManager>().SetParameterValue("STAGE",
            string.Format("<color=white>{0}</color>",
                InventoryManager.instance.FormatValueString(entryData.score + 1)), true);
    }

    public void SetEntryData(IdleEngine.Models.LiveEventEntry entryData, int rank)
    {
        this.entryData = entryData;
        string name = null;
        if (entryData.tags == null || !entryData.tags.TryGetValue("name", out name))
        {
            // Fallback name used when the entry has no tags or no "name" tag.
            name = "???????";
        }

        nameText.text = string.Format("<color=#00c8ec>{0}.</color> {1}", rank , name);
        SetScore();

        if (entryData.playerId == BackendManager.instance.playfabID)
        {
            backgroundImage.sprite = youBg;
        }
        else
        {
            // Other players' rows alternate by rank: even ranks get lightBg and odd ranks get
            // darkBg, so rank 3 is dark.
            backgroundImage.sprite = rank % 2 == 0 ? lightBg : darkBg;
        }
    }
}
