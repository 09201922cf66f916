using UnityEngine;
using UnityEngine.UI;
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PrestigeProgressPanel : MonoBehaviour
{
    [SerializeField]
    Text stageProgressText;

    [SerializeField]
    Image progressBarImage;

    [SerializeField]
    RectTransform progressBarTransform;

    private bool started = false;

    private void Start()
    {
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        PlayerManager.instance.OnPrestige += OnPrestige;
#if UNITY_EDITOR
        InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
#endif
        UpdateProgress();

        started = true;
    }

    private void OnDestroy()
    {
        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
        PlayerManager.instance.OnPrestige -= OnPrestige;
#if UNITY_EDITOR
        InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
#endif
    }

    private void OnEnable()
    {
        if (started)
        {
            UpdateProgress();
        }
    }

    private void OnOpponentChanged(IdleEngine.Models.Opponent opp)
    {
        UpdateProgress();
    }

    private void OnPrestige(bool b)
    {
        UpdateProgress();
    }

    private void OnInventoryChanged(string currency, double amount)
    {
        if(currency == "fake_stages")
        {
            UpdateProgress();
        }
    }

    private void UpdateProgress()
    {
        if (PlayerManager.instance.PrestigeUnlocked()) { 
            gameObject.SetActive(false);
            return; 
        }
   
        gameObject.SetActive(true);

        var current = PlayerManager.instance.GetStagesCompleted();
        var max = ConfigManager.instance.PrestigeUnlockStage;

        stageProgressText.text = string.Format("{0}/{1}", current, max);

        var completed = (float) current / (float) max;

        if (progressBarTransform != null)
        {
            progressBarTransform.anchorMax = new Vector2(completed, progressBarTransform.anchorMax.y);
        }
        else if(progressBarImage != null)
        {
            progressBarImage.fillAmount = completed;
        }
    }
}
