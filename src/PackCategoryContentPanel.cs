/*
 * Builds one button per package in a grid. SetPacks rebuilds only when the list differs in length
 * or in the identifier at any position, so repeated calls with the same packs keep the existing
 * buttons. Packages with a loot drop get a card pack button wired to the purchase dialog; the
 * others get a package button.
 */
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Modules;

public class PackCategoryContentPanel : MonoBehaviour
{
	protected List<Package> packs;
	private List<GameObject> _packButtons;
	
	[SerializeField]
	private GameObject packButtonPrefab;

	[SerializeField]
	private GameObject packageButtonPrefab;

	public void SetPacks(List<Package> packs)
	{
		// The comparison is by position, so the same packs in a new order count as different and
		// trigger a rebuild.
		bool diff = this.packs == null || !(this.packs.Count == packs.Count);

		if (!diff)
		{
			for (int i=0; i<packs.Count; i++)
			{
				if (!this.packs[i].Identifier.Equals(packs[i].Identifier))
				{
					diff = true;
					break;
				}
			}
		}

        if (diff)
		{
            this.packs = packs;
            UpdatePacks();
        }
	}

	private void UpdatePacks()
	{
		transform.DestroyAllChildren();
		_packButtons = new List<GameObject>();

	    for (int i = 0; i < packs.Count; i++)
	    {
		    var pack = packs[i];

			if (pack.ContainsLootDrop())
		    {
				var packButton = Instantiate(packButtonPrefab);
				packButton.transform.SetParent(transform, false);

				var packButtonController = packButton.GetComponentInChildren<CardPackButton>();
				packButtonController.SetPack(pack);
				packButtonController.purchaseDialog = Singleton<GameController>.instance.purchasePackDialog;
			    if (pack.Category == "card_pack")
			    {
					// Card packs are registered with the guide under a key built from the pack
					// identifier.
					Singleton<GuideManager>.instance.SetComponentForKey("CardPackButton-"+pack.Identifier, packButtonController);
				}

				_packButtons.Add(packButton);
			}
			else
		    {
			    var packService = Instantiate(packageButtonPrefab);
			    packService.transform.SetParent(transform, false);

			    var packageButton = packService.GetComponentInChildren<PackageButton>();
			    packageButton.SetPack(pack);
			    _packButtons.Add(packageButton.gameObject);
			}
		}
	}
}
