namespace Solmedex.Helpers
{
    /// <summary>
    /// The signed-in user's settings; the host sets them at start.
    /// </summary>
    public static class Settings
    {
        public static string Company_ID { get; set; }
        public static string User_ID { get; set; }
        public static string RoleKind { get; set; }
        public static string AccessToken { get; set; }
        /// <summary>
        /// The web API's address, e.g. http://127.0.0.1:5080/
        /// </summary>
        public static string ApiUrl { get; set; }
    }
}
