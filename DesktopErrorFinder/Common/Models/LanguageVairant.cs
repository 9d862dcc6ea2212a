/*
 * A regional variant of a language, linked to it by LanguageID.
 */
namespace DesktopErrorFinder.Common.Models
{
    public class LanguageVairant
    {
        public string LanguageVairantId { get; set; }
        public string LanguageID { get; set; }
        public string LanguageNameDescription { get; set; }
    }
}
