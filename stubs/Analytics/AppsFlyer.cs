// Stand-in for the AppsFlyer attribution SDK: nothing is sent.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setAppID(string appleAppId)
    {
    }

    public static void setGCMProjectNumber(string googleGCMNumber)
    {
    }

    public static void setCustomerUserID(string id)
    {
    }

    /// <summary>
    /// The name and values are dropped; the SDK would send them as an in-app event.
    /// </summary>
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
    }
}

namespace AppsFlyerSDK
{
    public static class AFInAppEvents
    {
        public const string PURCHASE = "af_purchase";
        public const string CONTENT_VIEW = "af_content_view";
        public const string CONTENT_TYPE = "af_content_type";
        public const string CONTENT_ID = "af_content_id";
    }
}
