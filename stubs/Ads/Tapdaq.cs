// Stand-in for the Tapdaq interstitial ads SDK: its config never loads (no network), so no interstitial is ever ready.
using System;

namespace Tapdaq
{
    public static class TDCallbacks
    {
        public static event Action TapdaqConfigLoaded;
    }

    public static class AdManager
    {
        public static void Init()
        {
        }

        public static void LoadInterstitialWithTag(string tag)
        {
        }

        public static bool IsInterstitialReadyWithTag(string tag)
        {
            return false;
        }

        public static void ShowInterstitial(string tag)
        {
        }
    }
}
