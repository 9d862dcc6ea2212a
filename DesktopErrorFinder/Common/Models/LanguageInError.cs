namespace DesktopErrorFinder.Common.Models
{
    /// <summary>
    /// The language detected for the Error instance for the Check where the Error is found.
    /// </summary>
    public class LanguageInError
    {
        /// <summary>
        /// Language code, kept as a string; nothing here checks its format.
        /// </summary>
        public string code { get; set; }

        /**
         * The name of the language detected in human-readable format.
         */
        public string name { get; set; }
    }
}
