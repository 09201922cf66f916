/*
 * Builds one attire panel per attire in the serialized category under this object when it starts,
 * and asks the save manager to save whenever the collection is disabled.
 */
#region Usings

using UnityEngine;
using System.Collections.Generic;

using IdleEngine.Models;
using IdleEngine.Modules;

#endregion

/// <summary>
/// Handles instantiating attire panels into the attire dialog view.
/// </summary>
public class AttireCollection : MonoBehaviour {
    [SerializeField]
    AttirePanel _attirePrefab;

    [SerializeField]
    Attire.Category _category;

	void Start () {
        IList<Attire> attires = AttireManager.instance.GetAllAttire(_category);
        for(int i = 0; i < attires.Count; i++) {
            AttirePanel attirePanel = GameObject.Instantiate(_attirePrefab.gameObject).GetComponent<AttirePanel>();
            // Passing false keeps the prefab's local layout under the new parent instead of
            // preserving its world position.
            attirePanel.transform.SetParent(transform, false);
            attirePanel.SetAttire(attires[i]);
        }
	}

    void OnDisable() {
        SaveManager.instance.Save(false);
    }
}
