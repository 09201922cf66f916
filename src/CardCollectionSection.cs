using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;

public class CardCollectionSection : MonoBehaviour
{
    [SerializeField] private Text headerText;
    [SerializeField] private GameObject starBonusTextContainer;

    void Start()
    {
        starBonusTextContainer.GetComponentInChildren<Button>().onClick.AddListener(() => {
            var parentContainer = GetComponentInParent<TeammatesTab>();

            parentContainer.TeammateSelected(null);
            parentContainer.CancelSwap();

            GameController.instance.GetGenericPopup().ShowDialog(
                I2.Loc.LocalizationManager.GetTermTranslation("Panels/Teammates/StarBonusPopupDetails"),
                I2.Loc.LocalizationManager.GetTermTranslation("Panels/Teammates/StarBonusPopupHeader"),
                false);
        });

        // Star bonus only applies to owned cards, so the locked section hides it.
        starBonusTextContainer.SetActive(IsDisplayingOwnedCards());
    }

    void OnEnable()
    {
        TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgraded;
        // Unlocks change the star total as well, so both events refresh the bonus text.
        TeammateManager.instance.OnTeammateUnlocked += OnTeammateUpgraded;

        SetBonusText();
    }

    void OnDisable()
    {
        TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgraded;
        TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUpgraded;
    }

    public void OnTeammateUpgraded(IAlliedCombatant combatant)
    {
        SetBonusText();
    }

    /// <summary>
    /// The owned section is the first one in TeammatesTab
    /// </summary>
    public bool IsDisplayingOwnedCards()
    {
        // Depends on hierarchy order: the owned section must be the first child of its parent.
        return transform.GetSiblingIndex() == 0;
     }

    //The star bonus text helps the player visualize the bonus they earn for gaining stars
    public void SetBonusText()
    {
        var text = starBonusTextContainer.GetComponentInChildren<TextWithIcons>();

        //Get so we can format the percentage for the current language to change "," into "." for multiplication or vice versa
        var percentFormat = "+#,0%";
        // Formats the boost as a signed percentage using the game's culture, so 0.25 shows as
        // "+25%" with that culture's separators.
        var boost = TeammateManager.instance.GetBoostForStars().ToString(percentFormat, InventoryManager.instance.GetCultureInfo());

        // The bonus number is placed into the translated text before tinting, so the color covers
        // the whole sentence.
        var bonusString = I2.Loc.LocalizationManager.GetTermTranslation("Panels/Teammates/StarBonusDmg").Replace("{[BONUS]}", boost);

        var tintedBonus = string.Format("<color=#00DEFFFF>{0}</color>", bonusString);

        text.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("BONUS_TEXT", tintedBonus);
        // Icon replacement runs after the parameter is set, so icon tags inside the bonus text are
        // replaced as well.
        SpriteManager.instance.ReplaceTextWithIcons(text);

        //Need to adjust where the icons are in each section
        text.imageOffset = new Vector2(0, -5);
    }

    /// <summary>
    /// Sets the header text, includes the number of cards, and total possible cards in this section.
    /// </summary>
    /// <param name="numCards">The number of cards shown in this section.</param>
    /// <param name="total">The total number of cards.</param>
    public void SetHeaderText(int numCards, int total)
    {
        headerText.GetComponent<I2.Loc.Localize>().SetTerm(IsDisplayingOwnedCards()
                                                           ? "Panels/Superstars/UnlockedCards" : "Panels/Superstars/LockedCards");
        var args = headerText.GetComponent<I2.Loc.LocalizationParamsManager>();
        args.SetParameterValue("AMOUNT", InventoryManager.instance.FormatValueString(numCards));
        args.SetParameterValue("TOTAL", InventoryManager.instance.FormatValueString(total));
    }
}
