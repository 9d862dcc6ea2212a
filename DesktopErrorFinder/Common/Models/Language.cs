/*
 * A language's code, English name and mother-tongue flag, as Constants.DefaultLanguages fills
 * them.
 */
namespace DesktopErrorFinder.Common.Models
{
    public class Language
    {
        public string LanguageID { get; set; }
        public string LanguageName { get; set; }
        public bool UsedForMotherTongue { get; set; }
    }
}
