// Stand-in for the app store (App Store / Google Play billing): no store is reachable here, so a purchase is never paid unless a test's own hook says so.
using System;

namespace AppStore
{
    public static class StoreService
    {
        /// <summary>
        /// Set only by a test: return true for a product id to let its purchase succeed.
        /// </summary>
        public static Func<string, bool> TestPurchaseHook;

        /// <summary>
        /// The store answers at once; it lists products but takes no payment.
        /// </summary>
        public static void Initialize(Action<bool> onDone)
        {
            onDone(true);
        }

        /// <summary>
        /// onDone(paid, userCanceled): unpaid unless the test hook pays.
        /// </summary>
        public static void Purchase(string productId, Action<bool, bool> onDone)
        {
            bool paid = TestPurchaseHook != null && TestPurchaseHook(productId);
            onDone(paid, false);
        }
    }
}
