/*
 * Reads and writes the user's preferences through two settings objects: one holds the apps allowed
 * for checking, picky mode, login data, the uid, a timestamp and UI flags, and the other holds the
 * language choices. Every setter changes the in-memory value and then persists it at once through
 * a Save-then-Reload helper, so the stored file and the object never drift apart. Language getters
 * resolve stored ids against the lists in Constants, so ids missing from those lists are dropped
 * or give null. An empty stored uid marks a first run: GetUid then creates a uid and seeds
 * defaults from the OS culture and a geo-IP lookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using DesktopErrorFinder.AppSettings.SettingsFile;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.Models;
using DesktopErrorFinder.Database.ClassModels;
using DesktopErrorFinder.LanguageToolApi;
using NLog;
using Constants = DesktopErrorFinder.Common.Constants;

namespace DesktopErrorFinder.AppSettings
{
    public class AppSettingsImpl : IAppSettings
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// InstalledUICulture is the language the operating system was installed with, not the
        /// current thread culture, so the defaults below don't follow a per-process culture change.
        /// </summary>
        private readonly CultureInfo ci = CultureInfo.InstalledUICulture;

        //Application setting file
        private readonly Application _settings = Application.Default;

        //UserLanguages setting file
        private readonly UserLanguages _userLanguages = UserLanguages.Default;

        public AppSettingsImpl()
        {
            // Upgrade carries values over from an earlier version's user config before anything
            // reads them, only while this version has no user config of its own, so later changes
            // are kept. Reload and Save then write that merged state out at once.
            if (!ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).HasFile)
            {
                _settings.Upgrade();
                _settings.Reload();
                _settings.Save();
            }
        }

        public event IAppSettings.EventHandler LogoutEvent;

        //****** Part of UserLanguages config
        public List<Language> GetAllPreferredLanguages()
        {
            // A null stored collection gives an empty list rather than null.
            var preferredLanguages = new List<Language>();
            // The result keeps the order of Constants.DefaultLanguages, not the stored order, and
            // skips stored ids with no matching entry. For example, stored ["fr","en"] comes back
            // in whatever order those two hold in DefaultLanguages.
            if (_userLanguages.PreferredLanguages != null)
                preferredLanguages = Constants.DefaultLanguages
                    .Where(x => _userLanguages.PreferredLanguages.Contains(x.LanguageID)).ToList();
            return preferredLanguages;
        }

        public void SetPreferredLanguages(string[] ids)
        {
            // ids must not be null, because ids.Length is read without a check; an empty array
            // stores ["en"] so the preferred list is never left empty.
            _userLanguages.PreferredLanguages?.Clear();
            _userLanguages.PreferredLanguages = new StringCollection();
            if (ids.Length > 0)
                _userLanguages.PreferredLanguages.AddRange(ids);
            else
                _userLanguages.PreferredLanguages.Add("en");

            SaveAndReloadUserLanguages();
        }

        public Language GetMotherTongue()
        {
            // An unset or unknown stored id falls back to the "en" entry.
            var language = Constants.DefaultLanguages.Find(x => x.LanguageID == _userLanguages.MotherTounge);
            if (language == null)
                language = Constants.DefaultLanguages.Find(x =>
                    x.LanguageID == "en");
            return language;
        }

        public void SetMotherTongue(string str)
        {
            _userLanguages.MotherTounge = str;
            SaveAndReloadUserLanguages();
        }

        public LanguageVairant GetLanguageVariantPortuguese()
        {
            // Returns null when the stored variant id is unset or not in DefaultLanguageVariants;
            // the three getters below work the same way for their languages.
            return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
                x.LanguageVairantId == _userLanguages.LanguageVariantPortuguese);
        }

        public void SetLanguageVariantPortuguese(string str)
        {
            _userLanguages.LanguageVariantPortuguese = str;
            SaveAndReloadUserLanguages();
        }

        public LanguageVairant GetLanguageVariantCatalan()
        {
            return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
                x.LanguageVairantId == _userLanguages.LanguageVariantCatalan);
        }

        public void SetLanguageVariantCatalan(string str)
        {
            _userLanguages.LanguageVariantCatalan = str;
            SaveAndReloadUserLanguages();
        }

        public LanguageVairant GetLanguageVariantGerman()
        {
            return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
                x.LanguageVairantId == _userLanguages.LanguageVariantGerman);
        }

        public void SetLanguageVariantGerman(string str)
        {
            _userLanguages.LanguageVariantGerman = str;
            SaveAndReloadUserLanguages();
        }

        public LanguageVairant GetLanguageVariantEnglish()
        {
            return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
                x.LanguageVairantId == _userLanguages.LanguageVariantEnglish);
        }

        public void SetLanguageVariantEnglish(string str)
        {
            _userLanguages.LanguageVariantEnglish = str;
            SaveAndReloadUserLanguages();
        }


        /*
         *********************
         * Enable and Disable non-supported apps
         *********************
        **/
        public List<SupportedProcess> GetEnabledApps()
        {
            // This is the shared Constants list itself, so setting IsAllowToCheck changes those
            // objects for every other reader of SupportedApps.
            var enabledApps = Constants.SupportedApps;
            if (_settings.AllowedProcess != null)
                enabledApps.ForEach(x =>
                {
                    // An app counts as enabled when any stored name matches its process name
                    // through CommonMethods.EqualTo. Names are stored upper-cased by the methods
                    // below.
                    x.IsAllowToCheck = _settings.AllowedProcess.Cast<string>()
                        .Any(y => CommonMethods.EqualTo(y, x.ProcessName));
                });

            return enabledApps;
        }

        public SupportedProcess ToggleIsAllowToCheck(string processName)
        {
            var ap = Constants.SupportedApps.FirstOrDefault(x => CommonMethods.EqualTo(x.ProcessName, processName));
            // Assumes the toggle turns checking on; the branch below reverses that when the name
            // was already allowed, so the returned object reflects the new state.
            ap.IsAllowToCheck = true;

            if (_settings.AllowedProcess.Cast<string>().Any(x => CommonMethods.EqualTo(x, processName)))
            {
                _settings.AllowedProcess.Remove(processName.ToUpper());
                ap.IsAllowToCheck = false;
            }
            else
            {
                _settings.AllowedProcess.Add(processName.ToUpper());
            }

            SaveAndReloadApplication();

            return ap;
        }

        public void SetAppEnabledState(string appName, bool isEnabled)
        {
            // Adds only when absent and removes only when present, so repeated calls with the same
            // flag leave one entry or none. The settings are saved even when nothing changed.
            if (isEnabled && !_settings.AllowedProcess.Cast<string>()
                    .Any(x => CommonMethods.EqualTo(x, appName)))
            {
                _settings.AllowedProcess.Add(appName.ToUpper());
            }
            else if (!isEnabled && _settings.AllowedProcess.Cast<string>()
                         .Any(x => CommonMethods.EqualTo(x, appName)))
            {
                _settings.AllowedProcess.Remove(appName.ToUpper());
            }
            SaveAndReloadApplication();
        }


        /*
         *********************
         * PickyMode
         *********************
        **/
        public void SetPickyMode(bool isPickyMode)
        {
            _settings.IsPickyMode = isPickyMode;
            SaveAndReloadApplication();
        }

        public bool GetPickyMode()
        {
            return _settings.IsPickyMode;
        }


        /*
         *********************
         * User State
         *********************
        **/
        public bool NeedToShowOnbordingScreen()
        {
            // True when the allowed list is null or empty, which is also the state SetDefaultValue
            // and ResetAllSupportedApps leave behind.
            return !(_settings.AllowedProcess != null && _settings.AllowedProcess.Count > 0);
        }

        public void ResetAllSupportedApps()
        {
            _settings.AllowedProcess.Clear();
            SaveAndReloadApplication();
        }

        public void DeleteLoginUser()
        {
            // Clears the identity fields and the pending success-popup flag, so IsUserLoggedIn
            // returns false afterwards.
            _settings.LoginUserId = string.Empty;
            _settings.LoginUserName = string.Empty;
            _settings.LoginIsPremium = false;
            _settings.LoginUserToken = string.Empty;
            _settings.NeedToShowLoginSuccessPopup = false;
            SaveAndReloadApplication();
        }

        public bool IsUserLoggedIn()
        {
            return !string.IsNullOrEmpty(_settings.LoginUserId);
        }

        public LoginUser GetLoginUser()
        {
            // Reload rereads the stored values first, discarding any unsaved in-memory changes, so
            // the returned user matches what was last persisted.
            _settings.Reload();
            return new LoginUser
            {
                UserId = _settings.LoginUserId, UserName = _settings.LoginUserName,
                UserToken = _settings.LoginUserToken, IsPremium = _settings.LoginIsPremium
            };
        }

        public void UpdateLoginUser(string username, string userid, string token)
        {
            // The same non-empty username only refreshes the token and id and keeps the pending
            // popup flag. A different username replaces all three fields and clears that flag.
            // LoginIsPremium is left as it was in both branches.
            if (!string.IsNullOrEmpty(_settings.LoginUserName) && _settings.LoginUserName == username)
            {
                _settings.LoginUserToken = token;
                _settings.LoginUserId = userid;
            }
            else
            {
                _settings.LoginUserName = username;
                _settings.LoginUserId = userid;
                _settings.LoginUserToken = token;
                _settings.NeedToShowLoginSuccessPopup = false;
            }

            SaveAndReloadApplication();
        }


        public string GetUid()
        {
            // A non-empty stored uid is returned as is; only an empty one triggers MakeUid and,
            // through it, the first-run defaults.
            var uid = _settings.Uid;

            if (string.IsNullOrEmpty(uid))
                uid = MakeUid();

            return uid;
        }

        public DateTime? ReadTimestamp()
        {
            if (string.IsNullOrEmpty(_settings.Timestamp))
                return null;

            // Parsed with the invariant culture to match how UpdateTimestamp wrote it, so the
            // value survives a change of the OS culture between runs.
            return Convert.ToDateTime(_settings.Timestamp, CultureInfo.InvariantCulture);
        }

        public void UpdateTimestamp()
        {
            // DateTime.Now is local time, and ReadTimestamp returns it as stored, without any
            // conversion.
            _settings.Timestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            SaveAndReloadApplication();
        }

        private string MakeUid()
        {
            var gen = new Random();
            var buffer = new byte[8];
            gen.NextBytes(buffer);
            // Each of the 8 random bytes becomes two upper-case hex digits, giving a 16-character
            // uid; bytes 0x0A and 0xFF, for instance, become "0AFF".
            var uid = string.Concat(Array.ConvertAll(buffer, x => x.ToString("X2")));
            _settings.Uid = uid;
            // The uid is persisted before the defaults are seeded, so a later GetUid finds it and
            // does not seed again.
            SaveAndReloadApplication();
            SetDefaultValue();

            return uid;
        }

        public void UpdateIsPremium(bool IsPremium)
        {
            _settings.LoginIsPremium = IsPremium;
            SaveAndReloadApplication();
        }

        public bool NeedToOpenSettingsScreen()
        {
            var needToOpen = false;
            // Reloads before testing, then clears the flag, so the flag answers true once per time
            // it was set.
            _settings.Reload();
            if (_settings.NeedToShowLoginSuccessPopup == true)
            {
                needToOpen = true;
                _settings.NeedToShowLoginSuccessPopup = false;
                SaveAndReloadApplication();
            }

            return needToOpen;
        }

        public Guid GetTrayIconGuid()
        {
            _logger.Error("NotImplemented Exception - AppSettingsImpl - GetTrayIconGuid()");
            throw new NotImplementedException();
        }

        public bool NeedToShowWebEditorScreen()
        {
            // Reload here and in the getters below reads the stored value rather than any unsaved
            // in-memory one.
            _settings.Reload();
            return _settings.NeedToShowWebEditor;
        }

        public void UpdateNeedToShowWebEditor(bool flag)
        {
            _settings.NeedToShowWebEditor = flag;
            SaveAndReloadApplication();
        }


        public bool GetEditorShortcutEnabled()
        {
            _settings.Reload();
            return _settings.IsUserEditorShortcut;
        }

        public bool BetaHintShown()
        {
            _logger.Error("NotImplemented Exception - AppSettingsImpl - BetaHintShown()");
            throw new NotImplementedException();
        }

        public void SetBetaHintShown()
        {
            _logger.Error("NotImplemented Exception - AppSettingsImpl - SetBetaHintShown()");
            throw new NotImplementedException();
        }

        public void SetEditorShortcutEnabled(bool flag)
        {
            _settings.IsUserEditorShortcut = flag;
            SaveAndReloadApplication();
        }

        public HotKey GetEditorShortcutKey()
        {
            _settings.Reload();
            return new HotKey(Key.L);
        }

        public void SetEditorShortcut(HotKey key)
        {
            _settings.UserEditorShortcutKey = 'a';
            SaveAndReloadApplication();
        }

        //Private method

        //Set Value for motherTouge with OS Language
        private string DefaultValueForMotherTounge()
        {
            // For example, an OS installed in German gives "de"; if "de" is in DefaultLanguages it
            // becomes the mother tongue, otherwise the name of the en enum value is used.
            var osLanguage = ci.TwoLetterISOLanguageName;
            var motherTouge =
                Constants.DefaultLanguages.Find(x => x.LanguageID == osLanguage)?.LanguageID ??
                Constants.LanguagesIDForVariants.en.ToString();
            return motherTouge;
        }

        /// <summary>
        /// First-run defaults: "en" always comes first, then the OS language if it is a known one,
        /// then geo-IP languages not already listed. Allowed apps end up empty.
        /// </summary>
        private void SetDefaultValue()
        {
            _userLanguages.MotherTounge = DefaultValueForMotherTounge();

            var preferredLangList = new List<string>
            {
                Constants.LanguagesIDForVariants.en.ToString()
            };

            var osLanguage = ci.TwoLetterISOLanguageName;
            var isOsLangExist = Constants.DefaultLanguages.Find(x => x.LanguageID == osLanguage);
            var isOsLangInPreferredLang =
                preferredLangList.Any(x => x.Contains(osLanguage));

            // The lookup runs before the checks below. Its result may be null, and the branch
            // below skips null.
            var geoIpListResult = GeoIpApi.GetGeoIp();

            if (isOsLangExist != null && !isOsLangInPreferredLang) preferredLangList.Add(osLanguage);

            // The geo-IP ids are merged only when at least one of them is a known language, but
            // then every returned id not yet listed is added, unknown ones included;
            // GetAllPreferredLanguages filters those out when reading. Example: list ["en","de"]
            // and geo-IP ["de","fr"] give ["en","de","fr"].
            if (geoIpListResult != null &&
                Constants.DefaultLanguages.Any(x => geoIpListResult.Contains(x.LanguageID)))
            {
                var list = geoIpListResult.Where(x => !preferredLangList.Contains(x)).ToList();
                preferredLangList.AddRange(list);
            }

            // The list always holds at least "en" here, so this branch always runs.
            if (preferredLangList.Count > 0)
            {
                _userLanguages.PreferredLanguages = new StringCollection();
                preferredLangList.ForEach(x => _userLanguages.PreferredLanguages.Add(x));
            }

            SaveAndReloadUserLanguages();
            // Allowed apps start empty, so NeedToShowOnbordingScreen returns true after a first
            // run.
            _settings.AllowedProcess = new StringCollection();
            SaveAndReloadApplication();
        }

        private void SaveAndReloadUserLanguages()
        {
            // Save writes the current values, and Reload then reads the stored state back so the
            // object matches the file; the Application helper below does the same.
            _userLanguages.Save();
            _userLanguages.Reload();
        }

        private void SaveAndReloadApplication()
        {
            _settings.Save();
            _settings.Reload();
        }

        public void SetOnBoardingTracked(int step)
        {
            _logger.Error("NotImplemented Exception - AppSettingsImpl - SetOnBoardingTracked()");
            throw new NotImplementedException();
        }

        public bool GetOnBoardingTracked(int step)
        {
            _logger.Error("NotImplemented Exception - AppSettingsImpl - GetOnBoardingTracked()");

            throw new NotImplementedException();
        }

        public int GetIndividualNumber()
        {
            throw new NotImplementedException();
        }

        public bool GetInsiderMode()
        {
            throw new NotImplementedException();
        }

        public void SetInsiderMode(bool value)
        {
            throw new NotImplementedException();
        }

        public bool UserExperienceNotifiedPerApp(string appName)
        {
            throw new NotImplementedException();
        }
    }
}
