namespace EvvoDex.Services.Session_Related_Services
{
    // Stand-in: sign-in is not rebuilt; the user is never logged in (ID 0).
    public static class Global
    {
        /// <summary>
        /// Both fields are static and writable, so any page can change them.
        /// </summary>
        public static int loggedInUserID = 0;
        public static bool loadNewInForeground = false;
    }
}
