using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class PrestigeBonusPanel : MonoBehaviour
{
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

    private void OnInventoryChanged(string currency, double amount)
    {
        if (currency == "fake_stages")
        {
            UpdateProgress();
        }
    }

    private void OnPrestige(bool b)
    {
        UpdateProgress();
    }

    private void UpdateProgress()
    {
        if (PlayerManager.instance.PrestigeUnlocked())
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
            return;
        }

        //get total prestige
        var bonus = InventoryManager.instance.InventoryOfItem("prestige");

        var possibleBonus = PlayerManager.instance.PrestigeCurrencyForStages(PlayerManager.instance.GetStagesCompleted());

        var text = GetComponentInChildren<Text>();

        text.text = LocalizationManager.GetTermTranslation("Panels/Wrestler/Tabs/Prestige/DamageBonus")
            .Replace("{[BONUS]}", string.Format("<color=#00DBF0>{0}</color>", bonus.ToString("P0", InventoryManager.instance.GetCultureInfo())));

        if (possibleBonus >= 0.01)
        {
            text.text += string.Format("<color=#00FF00> (+{0})</color>",
                LocalizationManager.GetTermTranslation("Panels/Wrestler/Tabs/Prestige/AfterPrestige")
                .Replace("{[BONUS]}", possibleBonus.ToString("P0", InventoryManager.instance.GetCultureInfo())));
        }
    }
}
