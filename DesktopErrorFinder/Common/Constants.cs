/*
 * Holds the fixed values the program shares: two control-character strings, a scheme and route
 * name, two Windows process names, the geo-IP address, and default lists of languages, language
 * variants and supported editors. The editor lists take their names from EligibleProcessEnum, so
 * each ProcessName is an upper-case process name such as "WINWORD", and every SupportedApps entry
 * starts with IsAllowToCheck false. Each variant points to its language through LanguageID. The
 * lists are public static fields that are not readonly, so a change any caller makes to one is
 * seen by every other.
 */
using System.Collections.Generic;
using System.Configuration;
using DesktopErrorFinder.Common.Models;

namespace DesktopErrorFinder.Common
{
    public static class Constants
    {
        /// <summary>
        /// A one-character string holding the BEL control character, U+0007.
        /// </summary>
        public const string AlertEscapeChar = "\a";
        /// <summary>
        /// A one-character string holding the form-feed control character, U+000C.
        /// </summary>
        public const string FormFeedCharacter = "\f";

        /// <summary>
        /// A scheme name and a route name, both lower-case strings with no separator such as a
        /// colon or slash.
        /// </summary>
        public const string LtProtocol = "proofkit";
        public const string ForcedRestartRoute = "forced-restart";

        /// <summary>
        /// Windows process names in their usual mixed or lower case, unlike the upper-case names
        /// that EligibleProcessEnum gives.
        /// </summary>
        public const string IgnoreMailNotification = "ShellExperienceHost";
        public const string IgnoreWinExplorerName = "explorer";

        /// <summary>
        /// The product's geo-IP service, unless the running program's config file sets the appSettings key
        /// GeoIpCountryUrl.
        /// </summary>
        public static readonly string GeoIpCountryUrl =
            ConfigurationManager.AppSettings["GeoIpCountryUrl"] ?? "https://proofkit.example/api/geoip";

        /// <summary>
        /// Each member name is an editor's process name in upper case, and ToString turns it into
        /// the ProcessName used by SupportedApps and EnhanceUserExperienceLinks; a member added
        /// here appears in neither list until an entry is written there.
        /// </summary>
        public enum EligibleProcessEnum
        {
            OUTLOOK,
            WINWORD,
            NOTEPAD,
            WORDPAD
        }

        /// <summary>
        /// Exactly the language IDs that have entries in DefaultLanguageVariants, each also a
        /// LanguageID in DefaultLanguages.
        /// </summary>
        public enum LanguagesIDForVariants
        {
            en,
            de,
            pt,
            ca
        }

        /// <summary>
        /// Thirteen languages keyed by two-letter code; all but Esperanto have UsedForMotherTongue
        /// set.
        /// </summary>
        public static List<Language> DefaultLanguages = new List<Language>
        {
            new Language { LanguageID = "en", LanguageName = "English", UsedForMotherTongue = true },
            new Language { LanguageID = "de", LanguageName = "German", UsedForMotherTongue = true },
            new Language { LanguageID = "fr", LanguageName = "French", UsedForMotherTongue = true },
            new Language { LanguageID = "es", LanguageName = "Spanish", UsedForMotherTongue = true },
            new Language { LanguageID = "it", LanguageName = "Italian", UsedForMotherTongue = true },
            new Language { LanguageID = "nl", LanguageName = "Dutch", UsedForMotherTongue = true },
            new Language { LanguageID = "pt", LanguageName = "Portuguese", UsedForMotherTongue = true },
            new Language { LanguageID = "pl", LanguageName = "Polish", UsedForMotherTongue = true },
            new Language { LanguageID = "ca", LanguageName = "Catalan", UsedForMotherTongue = true },
            new Language { LanguageID = "uk", LanguageName = "Ukrainian", UsedForMotherTongue = true },
            new Language { LanguageID = "sv", LanguageName = "Swedish", UsedForMotherTongue = true },
            new Language { LanguageID = "da", LanguageName = "Danish", UsedForMotherTongue = true },
            new Language { LanguageID = "eo", LanguageName = "Esperanto", UsedForMotherTongue = false }
        };

        /// <summary>
        /// Fifteen variants with lower-case ids made of language code, underscore and region, plus
        /// the three-part ca_es_valencia; LanguageID ties each to DefaultLanguages, so pt_br leads
        /// to pt, Portuguese. English has six, Portuguese four, German three, Catalan two.
        /// </summary>
        public static List<LanguageVairant> DefaultLanguageVariants = new List<LanguageVairant>
        {
            new LanguageVairant { LanguageVairantId = "pt_pt", LanguageID = "pt", LanguageNameDescription = "Portuguese (Portugal)" },
            new LanguageVairant { LanguageVairantId = "pt_br", LanguageID = "pt", LanguageNameDescription = "Portuguese (Brazil)" },
            new LanguageVairant { LanguageVairantId = "pt_ao", LanguageID = "pt", LanguageNameDescription = "Portuguese (Angola)" },
            new LanguageVairant { LanguageVairantId = "pt_mz", LanguageID = "pt", LanguageNameDescription = "Portuguese (Mozambique)" },
            new LanguageVairant { LanguageVairantId = "ca_es", LanguageID = "ca", LanguageNameDescription = "Catalan" },
            new LanguageVairant { LanguageVairantId = "ca_es_valencia", LanguageID = "ca", LanguageNameDescription = "Catalan (Valencian)" },
            new LanguageVairant { LanguageVairantId = "de_de", LanguageID = "de", LanguageNameDescription = "German (Germany)" },
            new LanguageVairant { LanguageVairantId = "de_at", LanguageID = "de", LanguageNameDescription = "German (Austria)" },
            new LanguageVairant { LanguageVairantId = "de_ch", LanguageID = "de", LanguageNameDescription = "German (Switzerland)" },
            new LanguageVairant { LanguageVairantId = "en_us", LanguageID = "en", LanguageNameDescription = "English (US)" },
            new LanguageVairant { LanguageVairantId = "en_gb", LanguageID = "en", LanguageNameDescription = "English (UK)" },
            new LanguageVairant { LanguageVairantId = "en_ca", LanguageID = "en", LanguageNameDescription = "English (Canada)" },
            new LanguageVairant { LanguageVairantId = "en_au", LanguageID = "en", LanguageNameDescription = "English (Australia)" },
            new LanguageVairant { LanguageVairantId = "en_nz", LanguageID = "en", LanguageNameDescription = "English (New Zealand)" },
            new LanguageVairant { LanguageVairantId = "en_za", LanguageID = "en", LanguageNameDescription = "English (South Africa)" }
        };

        /// <summary>
        /// Process names in upper case, as UIAutomationImplementation compares them.
        /// </summary>
        public static List<SupportedProcess> SupportedApps = new List<SupportedProcess>
        {
            new SupportedProcess { ProcessName = EligibleProcessEnum.OUTLOOK.ToString() },
            new SupportedProcess { ProcessName = EligibleProcessEnum.WINWORD.ToString() },
            new SupportedProcess { ProcessName = EligibleProcessEnum.NOTEPAD.ToString() },
            new SupportedProcess { ProcessName = EligibleProcessEnum.WORDPAD.ToString() }
        };

        /// <summary>
        /// Only two of the four supported editors, OUTLOOK and WINWORD, are listed here.
        /// </summary>
        public static List<EnhanceUserExperienceLinks> EnhanceUserExperienceLinks = new List<EnhanceUserExperienceLinks>
        {
            new EnhanceUserExperienceLinks { ProcessName = EligibleProcessEnum.OUTLOOK.ToString() },
            new EnhanceUserExperienceLinks { ProcessName = EligibleProcessEnum.WINWORD.ToString() }
        };
    }
}
