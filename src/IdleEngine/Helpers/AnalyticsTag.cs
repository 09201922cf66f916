namespace IdleEngine.Helpers
{
    /// <summary>
    /// Where a currency grant came from, for analytics.
    /// </summary>
    public enum AnalyticsTag
    {
        None,
        Ads
    }
}
