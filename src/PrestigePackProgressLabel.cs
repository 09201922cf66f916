/*
 * Each time the label is enabled, shows how many prestige packs the player's prestige balance can
 * buy, or a general prestige description when it buys none. The pack count goes into a "PACK_TEXT"
 * localization parameter. The amount and a singular or plural pack name are substituted into a
 * translated template, which is then tinted.
 */
using IdleEngine.Modules;
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PrestigePackProgressLabel : MonoBehaviour
{
    Text packText;

    void Awake()
    {
        packText = GetComponent<Text>();
    }

    void Update()
    {
        
    }

    void OnEnable()
    {
        UpdateContent();
    }

    void UpdateContent()
    {
        double prestigeTotal = InventoryManager.instance.InventoryOfItem("prestige");
        // Truncating division: a balance of 7 against a cost of 3 gives 2 packs, and any balance
        // below the cost gives 0 and takes the description branch.
        int packsAvailable = (int)(prestigeTotal / ConfigManager.instance.PrestigePackCost);

        if(packsAvailable > 0)
        {
            packText.GetComponent<Localize>().SetTerm("Dialogs/Prestige/UnlockedPacksV2");
            
            string packsAvailableTerm = LocalizationManager.GetTermTranslation("Dialogs/Prestige/XPrestigePacks");
            string amount = StringFormatter.FormatValueString(packsAvailable);
            string packTerm = StringFormatter.GetTermForPlural("Dialogs/Prestige/PrestigePacks", packsAvailable);
            string packName = LocalizationManager.GetTermTranslation(packTerm);
            string translatedDescription = packsAvailableTerm.Replace("{[AMOUNT]}", amount);
            translatedDescription = translatedDescription.Replace("{[PACKS]}", packName);
            translatedDescription = string.Format("<color=#00c8ec>{0}</color>", translatedDescription);

            //apply packs available text
            packText.GetComponent<LocalizationParamsManager>().SetParameterValue("PACK_TEXT", translatedDescription);
        }
        else
        {
            packText.GetComponent<Localize>().SetTerm("Panels/Wrestler/Tabs/Prestige/Description");
        }
    }
}
