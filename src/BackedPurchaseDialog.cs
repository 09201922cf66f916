/*
 * Offers up to two packages for a purchase and reports whether the purchase went through. The
 * caller sets the package fields and PurchaseCallback, then calls UpdatePackages. While enabled,
 * the dialog listens to the inventory purchase events and closes itself on either outcome.
 */
using UnityEngine;

public class BackedPurchaseDialog : MonoBehaviour
{
    public void UpdatePackages()
    {
        if (ClosestPackage != null)
        {
            ClosestPackageButton.transform.parent.gameObject.SetActive(true);
            ClosestPackageButton.SetPack(ClosestPackage);
            ClosestPackageButton.SetSash("just_enough");

        }
        else
        {
            ClosestPackageButton.transform.parent.gameObject.SetActive(false);
        }

        // The recommended offer is hidden when it is the same package as the closest one, so one
        // pack is never shown twice.
        if (RecommendedPackage != null && RecommendedPackage != ClosestPackage)
        {
            RecommendedPackageButton.transform.parent.gameObject.SetActive(true);
            RecommendedPackageButton.SetPack(RecommendedPackage);
            RecommendedPackageButton.SetSash("recommended");
        }
        else
        {
            RecommendedPackageButton.transform.parent.gameObject.SetActive(false);
        }
    }
    public void PackagePurchaseSucceeded(Package package, int count)
    {
        // The package and count are not checked, so any purchase event while the dialog is enabled
        // closes it; deactivating first runs OnDisable, which removes the handlers before the
        // callback runs.
        this.gameObject.SetActive(false);
        PurchaseCallback(true);
    }

    public void PackagePurchaseFailed(Package package, bool userCanceled)
    {
        this.gameObject.SetActive(false);
        PurchaseCallback(false);
    }

    private void OnEnable()
    {
        InventoryManager.instance.OnPackagePurchased += PackagePurchaseSucceeded;
        InventoryManager.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
    }

    private void OnDisable()
    {
        InventoryManager.instance.OnPackagePurchased -= PackagePurchaseSucceeded;
        InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
    }

    public PackageButton ClosestPackageButton;
    public PackageButton RecommendedPackageButton;
    public Package ClosestPackage;
    public Package RecommendedPackage;
    public InventoryManager.BackedPurchaseCallback PurchaseCallback;
}
