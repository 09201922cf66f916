/*
 * When the dialog closes, sends an analytics event that maps each attire category name to the
 * identifier of the selected attire, or None when the category has nothing selected.
 */
using UnityEngine;
using System.Collections.Generic;

using IdleEngine.Models;
using IdleEngine.Modules;

public class EditSuperstarDialog : MonoBehaviour {

    public PreviewAnimation preview;

    void OnDisable() {
        Dictionary<string, object> attireData = new Dictionary<string, object>();
        // Loop indices are cast to the category enum and also index ATTIRE_CATEGORY_NAMES, so both
        // must follow the same order.
        for (int i = 0; i < AttireManager.ATTIRE_CATEGORY_COUNT; i++) {
            Attire attire = AttireManager.instance.GetSelectedAttire((Attire.Category)i);
            string identifier = "None";
            if(attire != null && attire.identifier != null) {
                identifier = attire.identifier;
            }
            
            attireData.Add(AttireManager.ATTIRE_CATEGORY_NAMES[i], identifier);
        }

        AnalyticsManager.instance.TagEvent("Superstar Attire Changed", attireData);
    }
}
