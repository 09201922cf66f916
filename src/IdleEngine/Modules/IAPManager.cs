/*
 * Sells real-money packages through StoreService in two steps: InitializePurchasing once, then
 * BuyProductID, whose store callback ends in PurchaseFinished. The initialized flag is set only
 * when the store reports success, so a failed start can be tried again. InIAPProcess blocks a
 * second purchase from the moment one starts until the store answers. Paid purchases are granted,
 * recorded and saved; other answers go to InventoryManager's OnPackagePurchaseFailed;
 * OnIAPTransactionFinished fires for both.
 */
using System;
using System.Collections.Generic;
using AppStore;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Buys real-money packages through the app store and grants them once the store reports
    /// payment; any other answer goes through InventoryManager's purchase-failed listeners.
    /// </summary>
    public class IAPManager : Singleton<IAPManager>
    {
        public event Action OnIAPInitialized;
        public event Action OnIAPTransactionStarted;
        public event Action<bool> OnIAPTransactionFinished;

        public bool InIAPProcess { get; protected set; }

        private bool initialized;
        private bool initializing;

        public void InitializePurchasing()
        {
            // Blocks a second start while one is pending and any start after success.
            if (initialized || initializing)
            {
                return;
            }

            initializing = true;
            StoreService.Initialize(success =>
            {
                initializing = false;
                // A failed start clears both flags, so InitializePurchasing can run again.
                initialized = success;
                if (success && OnIAPInitialized != null)
                {
                    OnIAPInitialized();
                }
            });
        }

        public bool IsInitialized()
        {
            return initialized;
        }

        /// <summary>
        /// The package's price in the local currency; revenue is kept in cents.
        /// </summary>
        public string PriceForPackage(Package package)
        {
            // Revenue 499 gives 4.99, formatted with the current culture's currency format.
            return string.Format("{0:C}", package.Revenue / 100.0);
        }

        public void BuyProductID(string packageId)
        {
            Package package;
            Singleton<InventoryManager>.instance.packages.TryGetValue(packageId, out package);
            // Three reasons not to start: unknown package, store not ready, or a purchase already
            // running; an unknown package only logs, since the failure listeners need a package.
            if (package == null || !initialized || InIAPProcess)
            {
                Debug.LogWarning("IAP purchase of " + packageId + " could not start");
                if (package != null && Singleton<InventoryManager>.instance.OnPackagePurchaseFailed != null)
                {
                    // Reported as not canceled by the user.
                    Singleton<InventoryManager>.instance.OnPackagePurchaseFailed(package, false);
                }
                return;
            }

            // Set before the store call, so a second BuyProductID before the answer is refused.
            InIAPProcess = true;
            if (OnIAPTransactionStarted != null)
            {
                OnIAPTransactionStarted();
            }

            // Chooses the Google Play identifier on Android and the iOS one elsewhere, falling
            // back to the package's own Identifier when that is empty.
            string productId = Application.platform == RuntimePlatform.Android ? package.gpIAPIdentifier : package.iosIAPIdentifier;
            StoreService.Purchase(string.IsNullOrEmpty(productId) ? package.Identifier : productId,
                (paid, userCanceled) => PurchaseFinished(package, paid, userCanceled));
        }

        private void PurchaseFinished(Package package, bool paid, bool userCanceled)
        {
            // Cleared before the grant and the listeners run, so a listener may start another
            // purchase.
            InIAPProcess = false;
            InventoryManager inventory = Singleton<InventoryManager>.instance;
            if (paid)
            {
                inventory.GrantPackageYield(package);
                inventory.UpdatePackageRecord(package);
                // Recorded in whole currency units: revenue 499 adds 4.99.
                Singleton<AchievementManager>.instance.UpdateRecord("lifetime_spent", package.Revenue / 100.0);
                Singleton<AnalyticsManager>.instance.AddToProfileAttribute("Packs Purchased", 1);
                if (inventory.OnPackagePurchased != null)
                {
                    inventory.OnPackagePurchased(package, 1);
                }
                Singleton<SaveManager>.instance.Save(true);
            }
            else if (inventory.OnPackagePurchaseFailed != null)
            {
                inventory.OnPackagePurchaseFailed(package, userCanceled);
            }

            if (OnIAPTransactionFinished != null)
            {
                OnIAPTransactionFinished(paid);
            }
        }
    }
}
