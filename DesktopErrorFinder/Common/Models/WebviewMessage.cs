using System.Collections.Generic;

namespace DesktopErrorFinder.Common.Models
{
    /// <summary>
    /// A message passed between the app and its embedded web view; most fields are filled only for
    /// some commands and stay null otherwise.
    /// </summary>
    public class WebviewMessage
    {
        /// <summary>
        /// The command it is running.
        /// </summary>
        public string command { get; set; }

        /// <summary>
        /// Settings of the current user sent with the message.
        /// </summary>
        public CoreUser user { get; set; }

        /// <summary>
        /// Identifier matching a reply to the request that caused it.
        /// </summary>
        public string callbackId { get; set; }

        public bool isPremium { get; set; }

        /// <summary>
        /// The text being processed.
        /// </summary>
        public string text { get; set; }

        public string instanceId { get; set; }

        /// <summary>
        /// An array of user language settings.
        /// </summary>
        public string[] preferredLanguages { get; set; }

        /// <summary>
        /// The mother tongue language setting selected by the user.
        /// </summary>
        public string motherTongue { get; set; }

        /// <summary>
        /// Check level kept as free text, not validated here.
        /// </summary>
        public string checkLevel { get; set; }

        public string textVersionId { get; set; }

        public string apiServerUrl { get; set; }

        /// <summary>
        /// Starts as an empty object, so it is not null even when a message leaves it out.
        /// </summary>
        public CoreLanguageVariants languageVariants { get; set; } = new CoreLanguageVariants();

        /// <summary>
        /// Starts empty rather than null, so words can be added without a null check.
        /// </summary>
        public List<string> dictionary { get; set; } = new List<string>();

        /// <summary>
        /// No default, so it may be null when a message carries no matches.
        /// </summary>
        public List<Error> allMatches { get; set; }

        public IgnoreRule ignoreRule { get; set; }

        public bool showSettings { get; set; }

        /// <summary>
        /// Necessary data to import from a JavaScript Error object.
        /// </summary>
        public JavaScriptError Error { get; set; }
    }
}
