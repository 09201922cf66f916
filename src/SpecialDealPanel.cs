/*
 * Keeps one PromoPackagePanel child per package, in list order, and rebuilds them only when the
 * list changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class SpecialDealPanel : MonoBehaviour {

    protected List<Package> packs;

    [SerializeField]
    private PromoPackagePanel promoPrefab;

    public void SetPacks(List<Package> packs) {
        // A rebuild happens on a first call, a count change, or any identifier mismatch at the
        // same index. For example, [a,b] then [b,a] rebuilds, while [a,b] again keeps the old list
        // and panels.
        var handleUpdate = this.packs == null || this.packs.Count != packs.Count;

        if(!handleUpdate) {
            for(var i = 0; i < packs.Count; i++) {
                if(!this.packs[i].Identifier.Equals(packs[i].Identifier)) {
                    handleUpdate = true;
                    break;
                }
            }
        }

        if(handleUpdate) {
            this.packs = packs;
            UpdatePacks();
        }
    }

    private void UpdatePacks() {

        // Drops every existing panel before creating one new panel per package.
        transform.DestroyAllChildren();

        for(int i = 0; i < packs.Count; i++) {
            var pack = packs[i];

            var packObj = (PromoPackagePanel)Instantiate(promoPrefab);
            packObj.transform.SetParent(transform, false);
            packObj.SetPack(pack);
        }
    }

}
