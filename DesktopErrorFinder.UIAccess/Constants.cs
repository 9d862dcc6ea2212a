/*
 * Holds process names that force a recheck on every focus change, and the Outlook edit-field names
 * accepted for checking.
 */
namespace DesktopErrorFinder.UIAccess
{
    internal class Constants
    {
        public const string ApplicationName = "Languagetool for Desktop";
        public static List<string> EveryChangeNeedCheck = new List<string>
        {
            "OUTLOOK", "NOTEPAD", "WINWORD", "HXOUTLOOK"
        };

        public static List<string> AllowedElements = new List<string>
        {
            "Betreff", "Subject"
        };
    }
}
