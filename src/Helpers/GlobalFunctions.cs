namespace Solmedex.Helpers
{
    public static class GlobalFunctions
    {
        /// <summary>
        /// The file types a message may carry.
        /// </summary>
        public static string[] AllowedMessageFileExtension = { ".jpg", ".jpeg", ".png", ".pdf", ".doc", ".docx", ".txt" };
    }
}
