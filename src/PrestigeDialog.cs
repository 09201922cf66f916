/*
 * Drives the prestige confirmation dialog. Present picks event or normal wording and button style,
 * then UpdateUI fills the title and bonus breakdown from the player, inventory and perk managers,
 * refreshing again on each opponent change while enabled. Confirming hides the dialog, dismisses
 * the bottom-menu tab, calls GameController.Prestige and reports true through OnUserResponse; the
 * parent dialog's close button reports false. The component must sit under a GenericDialog, which
 * is looked up each time it is needed.
 */
using System;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PrestigeDialog : MonoBehaviour
{
    /// <summary>
    /// true selects the events description, events button label and eventStyle; false selects the
    /// standard set. Both branches fill the STAGE parameter with the same translated term.
    /// </summary>
    public void Present(bool hasEnteredFromEvents)
    {
        if (hasEnteredFromEvents)
        {
            this.descriptionText.GetComponent<Localize>().SetTerm("Dialogs/Prestige/DescriptionEventsNew", null);
            this.descriptionText.GetComponent<LocalizationParamsManager>().SetParameterValue("STAGE", LocalizationManager.GetTermTranslation("Dialogs/Prestige/DescriptionStage"), true);
            this.prestigeButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Prestige/Button/PrestigeEvents", null);
            this.prestigeButton.SetButtonStyle(this.eventStyle, true);
        }
        else
        {
            this.descriptionText.GetComponent<Localize>().SetTerm("Dialogs/Prestige/DescriptionNew", null);
            this.descriptionText.GetComponent<LocalizationParamsManager>().SetParameterValue("STAGE", LocalizationManager.GetTermTranslation("Dialogs/Prestige/DescriptionStage"), true);
            this.prestigeButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/Prestige/Button/Prestige", null);
            this.prestigeButton.SetButtonStyle(this.prestigeStyle, true);
        }
        this.UpdateUI();
    }

    private void UpdateUI()
    {
        // The title shows the number of the coming prestige: with 2 prestiges done, {[AMOUNT]}
        // becomes 3.
        base.GetComponentInParent<GenericDialog>().SetTitleText(LocalizationManager.GetTermTranslation("Dialogs/Prestige/PrestigeNo").Replace("{[AMOUNT]}", StringFormatter.FormatValueString(Singleton<PlayerManager>.instance.NumPrestiges() + 1)));
        double currentBonus = Singleton<InventoryManager>.instance.InventoryOfItem("prestige", true);
        double stagesBonus = Singleton<PlayerManager>.instance.BasePrestigeBonus(Singleton<PlayerManager>.instance.GetStagesCompleted());
        int totalStars = Singleton<PlayerManager>.instance.GetTotalStars();
        // The star bonus is derived from the stage bonus and the total star count, so stagesBonus
        // is computed first.
        double starBonus = Singleton<PlayerManager>.instance.StarPrestigeBonus(stagesBonus, totalStars);
        // The new total adds the stage-based prestige currency to the held amount; stagesBonus and
        // starBonus are only displayed, not added here.
        double newBonus = currentBonus + Singleton<PlayerManager>.instance.PrestigeCurrencyForStages(Singleton<PlayerManager>.instance.GetStagesCompleted());
        double newPerkPoints = Singleton<PerkManager>.instance.PerkPointsForPrestige(Singleton<PlayerManager>.instance.GetStagesCompleted());
        // P0 prints the fraction as a whole percentage in the inventory culture, e.g. 0.25 shows
        // as about "25%", with spacing and sign placement set by the culture.
        this.currentBonusText.text = currentBonus.ToString("P0", Singleton<InventoryManager>.instance.GetCultureInfo(false));
        this.stagesCompletedBonusText.text = "+" + stagesBonus.ToString("P0", Singleton<InventoryManager>.instance.GetCultureInfo(false));
        this.starBonusText.text = "+" + starBonus.ToString("P0", Singleton<InventoryManager>.instance.GetCultureInfo(false));
        this.newBonusText.text = newBonus.ToString("P0", Singleton<InventoryManager>.instance.GetCultureInfo(false));
        this.perkPointText.text = "{[PERK_ICON]} +" + StringFormatter.FormatValueString(newPerkPoints);
        // The sprite manager swaps {[PERK_ICON]} for an inline icon, and the offset set next
        // shifts that image down 5 units.
        Singleton<SpriteManager>.instance.ReplaceTextWithIcons(this.perkPointText);
        this.perkPointText.imageOffset = new Vector2(0f, -5f);
        this.stagesCompletedText.GetComponent<LocalizationParamsManager>().SetParameterValue("STAGES", StringFormatter.FormatValueString(Singleton<PlayerManager>.instance.GetStagesCompleted()), true);
        this.starText.GetComponent<LocalizationParamsManager>().SetParameterValue("STARS", StringFormatter.FormatValueString(totalStars), true);
        Singleton<SpriteManager>.instance.ReplaceTextWithIcons(this.starText);
        this.starText.imageOffset = new Vector2(0f, -4f);
    }

    private void Start()
    {
        // Listeners are added once in Start, not in OnEnable, so re-enabling the dialog does not
        // stack duplicate handlers.
        this.prestigeButton.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this.Prestige));
        base.GetComponentInParent<GenericDialog>().closeButton.onClick.AddListener(delegate ()
        {
            if (this.OnUserResponse != null)
            {
                this.OnUserResponse(false);
            }
        });
    }

    private void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so a disabled dialog neither
        // refreshes nor leaves a handler on the manager.
        Singleton<OpponentManager>.instance.OnOpponentChanged += this.OnOpponentChanged;
    }

    private void OnDisable()
    {
        Singleton<OpponentManager>.instance.OnOpponentChanged -= this.OnOpponentChanged;
    }

    public void OnOpponentChanged(Opponent opp)
    {
        this.UpdateUI();
    }

    private void Prestige()
    {
        // If the current opponent is a boss, PlayerTappedOut is called before the dialog closes
        // and the prestige runs.
        if (Singleton<OpponentManager>.instance.CurrentOpponent.IsBoss)
        {
            Singleton<OpponentManager>.instance.PlayerTappedOut();
        }
        base.GetComponentInParent<GenericDialog>().SetDialogVisible(false);
        SceneSingleton<BottomMenu>.instance.DismissTab(true);
        Singleton<GameController>.instance.Prestige();
        if (this.OnUserResponse != null)
        {
            this.OnUserResponse(true);
        }
    }

    [SerializeField]
    private RectTransform packsTransform;

    [SerializeField]
    private Text descriptionText;

    [SerializeField]
    private Text currentBonusText;

    [SerializeField]
    private Text stagesCompletedText;

    [SerializeField]
    private Text stagesCompletedBonusText;

    [SerializeField]
    private TextWithIcons starText;

    [SerializeField]
    private Text starBonusText;

    [SerializeField]
    private Text newBonusText;

    [SerializeField]
    private TextWithIcons perkPointText;

    [SerializeField]
    private StandardButton prestigeButton;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private ButtonStyle eventStyle;

    [SerializeField]
    private ButtonStyle prestigeStyle;

    /// <summary>
    /// Called with true after a prestige and with false on close; it may be null, which both call
    /// sites check.
    /// </summary>
    public Action<bool> OnUserResponse;
}
