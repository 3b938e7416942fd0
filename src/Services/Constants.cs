namespace EvvoDex.Services
{
    public static class Constants
    {
        // analytics are not rebuilt: no key
        public const string AnalyticsKey = "";
    }
}
