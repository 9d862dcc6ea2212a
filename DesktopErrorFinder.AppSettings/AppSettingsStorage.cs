/*
 * Keeps the application's user settings in Windows local application data and serves them from
 * in-memory fields. The constructor makes sure every sub-container exists, then ReadAllSettings
 * loads each value once through the private Read methods. Getters return the cached fields only.
 * Setters write to storage and then either assign the field directly or call the matching Read
 * method again, so the cache keeps the same fallbacks used at startup. On the first start no uid
 * is stored yet, so reading it also writes default mother tongue and preferred languages.
 * DeleteLoginUser clears the login data and raises LogoutEvent.
 */
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.Models;
using DesktopErrorFinder.Database.ClassModels;
using DesktopErrorFinder.LanguageToolApi;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Windows.Storage;

namespace DesktopErrorFinder.AppSettings
{
    /// <summary>
    /// Storage is split into five named sub-containers: AppSettings, LoginUser, UserLanguages,
    /// EnabledApps and UserExperienceEnhancementNotified. Every read and write goes through one of
    /// them by name.
    /// </summary>
    public class AppSettingsStorage : IAppSettings
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ApplicationDataContainer _localSettings;
        /// <summary>
        /// App names already told about the user experience feature. The list mirrors the keys of
        /// the UserExperienceEnhancementNotified container and is replaced by the stored keys in
        /// ReadAllSettings.
        /// </summary>
        private List<string> _userExperienceNotifiedApp = new List<string>();

        // cached values from storage
        private List<Language> _preferredLanguages;
        private Language _motherTongue;
        private LanguageVairant _languageVariantPortuguese;
        private LanguageVairant _languageVariantCatalan;
        private LanguageVairant _languageVariantGerman;
        private LanguageVairant _languageVariantEnglish;
        private List<SupportedProcess> _enabledApps;
        private bool _pickyModeEnabled;
        private LoginUser _loginUser;
        private bool _premiumState;
        private string _uid;
        private Guid _trayIconGuid;
        private HotKey _hotKey;
        private bool _hotkeyEnabled;
        private bool _insiderModeEnabled;
        private bool _betaHintShown;
        private int _individualNumber;
        private int _onboardingStepTracked;
        /// <summary>
        /// Installed UI culture. Its two-letter language code picks the default mother tongue and
        /// the OS language added on the first start.
        /// </summary>
        private readonly CultureInfo _ci;

        public AppSettingsStorage(ApplicationDataContainer localSettings)
        {
            _localSettings = localSettings;

            // ApplicationDataCreateDisposition.Always opens an existing container or creates it.
            // Every Containers["..."] lookup below therefore finds its key; on a first start the
            // indexer would otherwise throw KeyNotFoundException.
            _localSettings.CreateContainer("AppSettings", ApplicationDataCreateDisposition.Always);
            _ci = CultureInfo.InstalledUICulture;

            _localSettings.CreateContainer("LoginUser", ApplicationDataCreateDisposition.Always);
            _localSettings.CreateContainer("UserLanguages", ApplicationDataCreateDisposition.Always);
            _localSettings.CreateContainer("EnabledApps", ApplicationDataCreateDisposition.Always);
            _localSettings.CreateContainer("UserExperienceEnhancementNotified", ApplicationDataCreateDisposition.Always);

            // Runs last, because every Read method indexes the containers created above.
            ReadAllSettings();
        }

        private void ReadAllSettings()
        {
            _preferredLanguages = ReadPreferredLanguages();
            _languageVariantPortuguese = ReadLanguageVariantPortuguese();
            _languageVariantCatalan = ReadLanguageVariantCatalan();
            _languageVariantGerman = ReadLanguageVariantGerman();
            _languageVariantEnglish = ReadLanguageVariantEnglish();
            _motherTongue = ReadMotherTongue();
            _enabledApps = ReadEnabledApps();
            _pickyModeEnabled = ReadPickyMode();
            // The premium state has to be read before the login user. ReadLoginUser copies
            // _premiumState through GetIsPremium, so reversing the two lines would leave IsPremium
            // false.
            _premiumState = ReadPremiumState();
            _loginUser = ReadLoginUser();
            // On a first start ReadUid runs MakeUid and GenerateDefaults. Those go through
            // SetMotherTongue and SetPreferredLanguages, which overwrite the _motherTongue and
            // _preferredLanguages values loaded a few lines above.
            _uid = ReadUid();
            _trayIconGuid = ReadTrayIconGuid();
            _hotkeyEnabled = ReadHotKeyEnabled();
            _hotKey = ReadHotKey();
            _insiderModeEnabled = ReadInsiderMode();
            _betaHintShown = ReadBetaHintShown();
            _individualNumber = ReadIndividualNumber();
            _userExperienceNotifiedApp = ReadUserExperienceNotifiedApps();
            _onboardingStepTracked = ReadOnBoardingStepTracked();
        }

        #region getting data from storage

        private List<Language> ReadPreferredLanguages()
        {
            Logger.Trace("GetAllPreferredLanguages");
            var languages = new List<Language>();

            // If nothing has been stored yet, the result is an empty list and no cast is
            // attempted.
            if (!_localSettings.Containers["UserLanguages"].Values.ContainsKey("preferredLanguages"))
            {
                return languages;
            }

            try
            {
                var preferredLanguages = (ApplicationDataCompositeValue) _localSettings
                    .Containers["UserLanguages"].Values["preferredLanguages"];

                // Keeps only those composite keys that equal a LanguageID in
                // Constants.DefaultLanguages, and maps each one to its Language object. With
                // stored keys "de" and an id that has no entry, only the German Language is
                // returned.
                languages.AddRange(preferredLanguages.Keys
                    .Where(key => Constants.DefaultLanguages.Any(element => key.Equals(element.LanguageID)))
                    .Select(key => Constants.DefaultLanguages.Find(element => key.Equals(element.LanguageID))));
            }
            catch (Exception ex)
            {
                // A stored value that is not a composite value fails the cast. The exception is
                // logged and the list stays empty.
                Logger.Debug(ex, "AppSettings-GetAllPreferredLanguages Exception:");
            }

            return languages;
        }

        private Language ReadMotherTongue()
        {
            string osLanguage = _ci.TwoLetterISOLanguageName;
            // This is null when the OS language has no entry in DefaultLanguages.
            var defaultLang = Constants.DefaultLanguages.Find(x => x.LanguageID == osLanguage);

            const string basePathForLanguageVariant = "UserLanguages";
            // Three-step fallback: the stored motherTongue, then the OS language if it is known,
            // then de. If nothing is stored and the OS language is unknown, the result is "de".
            var langStr = (_localSettings.Containers[basePathForLanguageVariant].Values
                .ContainsKey("motherTongue")
                ? _localSettings.Containers[basePathForLanguageVariant].Values["motherTongue"]?.ToString()
                : null) ?? defaultLang?.LanguageID ?? Constants.LanguagesIDForVariants.de.ToString();

            Logger.Trace($"ReadMotherTongue: {langStr}");

            // Returns null when langStr itself has no entry, for example when an unknown id was
            // stored through SetMotherTongue.
            return Constants.DefaultLanguages.FirstOrDefault(x => x.LanguageID == langStr);
        }

        private LanguageVairant ReadLanguageVariantPortuguese()
        {
            Logger.Trace("ReadLanguageVariantPortuguese");
            // object.Equals compares each variant id with the stored object, or with "pt_pt" when
            // nothing is stored. If no variant matches, FirstOrDefault gives null.
            return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
                x.LanguageVairantId.Equals(
                    _localSettings.Containers["UserLanguages"].Values
                        .ContainsKey("dialectPortuguese")
                        ? _localSettings.Containers["UserLanguages"].Values[
                            "dialectPortuguese"]
                        : "pt_pt"));
        }

        private LanguageVairant ReadLanguageVariantCatalan()
        {
            Logger.Trace("ReadLanguageVariantCatalan");
            // Same lookup as for Portuguese, on the dialectCatalan key with the default "ca_es".
            return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
                x.LanguageVairantId.Equals(
                    _localSettings.Containers["UserLanguages"].Values
                        .ContainsKey("dialectCatalan")
                        ? _localSettings.Containers["UserLanguages"].Values[
                            "dialectCatalan"]
                        : "ca_es"));
        }

        private LanguageVairant ReadLanguageVariantGerman()
        {
            Logger.Trace("ReadLanguageVariantGerman");
            // Same lookup as for Portuguese, on the dialectGerman key with the default "de_de".
            return Constants.DefaultLanguageVariants.FirstOrDefault(x =>
                x.LanguageVairantId.Equals(
                    _localSettings.Containers["UserLanguages"].Values
                        .ContainsKey("dialectGerman")
                        ? _localSettings.Containers["UserLanguages"].Values[
                            "dialectGerman"]
                        : "de_de"));
        }

        private LanguageVairant ReadLanguageVariantEnglish()
        {
            Logger.Trace("ReadLanguageVariantEnglish");
            string eng = "en_us";
            if (_localSettings.Containers["UserLanguages"].Values.ContainsKey("dialectEnglish"))
            {
                // The stored object is turned into a string first, so the comparison below uses
                // string equality.
                eng = _localSettings.Containers["UserLanguages"].Values["dialectEnglish"].ToString();
            }
            return Constants.DefaultLanguageVariants.FirstOrDefault(x => x.LanguageVairantId == eng);
        }

        private List<SupportedProcess> ReadEnabledApps()
        {
            Logger.Trace("ReadEnabledApps");
            // This is the Constants.SupportedApps list itself. The flags below are written onto
            // those shared objects, and that same list becomes _enabledApps.
            var enabledApps = Constants.SupportedApps;


            foreach (var app in enabledApps)
            {
                // An app counts as enabled only if its process name exists as a key in
                // EnabledApps. The stored value is never read.
                app.IsAllowToCheck = _localSettings.Containers["EnabledApps"].Values
                    .ContainsKey(app.ProcessName);
            }

            return enabledApps;
        }

        private bool ReadPickyMode()
        {
            // A missing key gives false. Otherwise the stored value's string form is parsed
            // case-insensitively ("True" gives true); a non-boolean string makes bool.Parse throw
            // FormatException out of the constructor.
            return _localSettings.Containers["AppSettings"].Values.ContainsKey("pickyMode") && bool.Parse(_localSettings.Containers["AppSettings"].Values["pickyMode"].ToString() ?? "false");
        }

        private LoginUser ReadLoginUser()
        {
            // Missing keys become empty strings. IsPremium comes from the cached _premiumState,
            // not from this container, so ReadPremiumState must already have run.
            var loginUser = new LoginUser
            {
                UserName = _localSettings.Containers["LoginUser"].Values.ContainsKey("username")
                    ? _localSettings.Containers["LoginUser"].Values["username"].ToString()
                    : string.Empty,
                UserId = _localSettings.Containers["LoginUser"].Values.ContainsKey("userId")
                    ? _localSettings.Containers["LoginUser"].Values["userId"].ToString()
                    : string.Empty,
                UserToken = _localSettings.Containers["LoginUser"].Values.ContainsKey("token")
                    ? _localSettings.Containers["LoginUser"].Values["token"].ToString()
                    : string.Empty,
                IsPremium = GetIsPremium()
            };

            Logger.Trace($"ReadLoginUser: UserName:{loginUser.UserName} / UID:{loginUser.UserId} / IsPremium:{loginUser.IsPremium}");
            return loginUser;
        }

        private bool ReadPremiumState()
        {
            var isPremium = false;
            if (_localSettings.Containers["LoginUser"].Values.ContainsKey("isPremium"))
            {
                // A stored bool true becomes the string "True", which Convert.ToBoolean turns back
                // into true.
                isPremium = Convert.ToBoolean(_localSettings.Containers["LoginUser"].Values["isPremium"].ToString());
            }
            Logger.Trace($"ReadPremium: {isPremium}");

            return isPremium;
        }

        private string ReadUid()
        {
            if (!_localSettings.Containers["AppSettings"].Values.ContainsKey("uid"))
            {
                // A missing uid marks the first start. MakeUid stores a new uid and also writes
                // the first-run defaults.
                return MakeUid();
            }
            return _localSettings.Containers["AppSettings"].Values["uid"].ToString();
        }

        private Guid ReadTrayIconGuid()
        {
            if (!_localSettings.Containers["AppSettings"].Values.ContainsKey("trayIconGuid"))
            {
                // Generated only once and stored, so the tray icon keeps the same Guid across
                // starts.
                _localSettings.Containers["AppSettings"].Values["trayIconGuid"] = Guid.NewGuid();
            }
            var guid = _localSettings.Containers["AppSettings"].Values["trayIconGuid"].ToString();
            // If the stored string does not parse, the result is Guid.Empty.
            return !Guid.TryParse(guid, out var result) ? Guid.Empty : result;
        }

        private HotKey ReadHotKey()
        {
            HotKey key;
            // by default, ctrl + l mapped to editor
            if (_localSettings.Containers["AppSettings"].Values.ContainsKey("customShortcut"))
            {
                try
                {
                    string json = _localSettings.Containers["AppSettings"].Values["customShortcut"].ToString();
                    // The value is the JSON string written by SetEditorShortcut.
                    key = JsonConvert.DeserializeObject<HotKey>(json);
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Failed to deserialize hotkey from settings, using fallback  (CTRL + L):");
                    // Malformed JSON falls back to the same Ctrl+L used when no shortcut is
                    // stored.
                    key = new HotKey(KeyModifier.Ctrl, System.Windows.Input.Key.L);
                }
            }
            else
            {
                Logger.Trace("No hotkey defined in settings -> using default CTRL + L");
                return new HotKey(KeyModifier.Ctrl, System.Windows.Input.Key.L);
            }

            return key;
        }

        private bool ReadHotKeyEnabled()
        {
            var enabled = true;
            if (_localSettings.Containers["AppSettings"].Values.ContainsKey("customShortcutEnabled"))
            {
                // A direct cast: the shortcut is enabled by default, and a stored value that is
                // not a bool throws InvalidCastException.
                enabled = (bool)_localSettings.Containers["AppSettings"].Values["customShortcutEnabled"];
            }
            Logger.Trace($"ReadEditorShortcutEnabled: {enabled}");
            return enabled;
        }

        private bool ReadInsiderMode()
        {
            // reads the current insider value from the application settings and returns it. 
            // If the requested key is not present in the settings returns false as default value.
            if (_localSettings.Containers["AppSettings"].Values.ContainsKey("insiderModeEnabled"))
            {
                var insiderModeEnabled = _localSettings.Containers["AppSettings"].Values["insiderModeEnabled"];
                return insiderModeEnabled is bool enabled && enabled;
            }
            return false;

        }

        private bool ReadBetaHintShown()
        {
            // True only when the key exists and holds a bool true. A missing key or any other type
            // reads as false.
            var isHintShown = (_localSettings.Containers["AppSettings"].Values.ContainsKey("betaHintShown") &&
                _localSettings.Containers["AppSettings"].Values["betaHintShown"] is bool hintShown &&
                hintShown);
            Logger.Trace($"BetaHintShown: {isHintShown}");
            return isHintShown;
        }

        private int ReadIndividualNumber()
        {
            if (_localSettings.Containers["AppSettings"].Values.ContainsKey("individualNumber")
                && _localSettings.Containers["AppSettings"].Values["individualNumber"] is int number)
            {
                return number;
            }
            else
            {
                // The upper bound of Random.Next is exclusive, so the number is between 1 and 9.
                // It is stored right away, so later starts return the same value.
                var individualNumber = new Random().Next(1, 10);
                _localSettings.Containers["AppSettings"].Values["individualNumber"] = individualNumber;
                return individualNumber;
            }
        }

        private List<string> ReadUserExperienceNotifiedApps()
        {
            // Only the key names are read. Each key is an app name recorded by
            // UserExperienceNotifiedPerApp.
            return _localSettings.Containers["UserExperienceEnhancementNotified"]
                .Values.Select(element => element.Key)
                .ToList();
        }

        private int ReadOnBoardingStepTracked()
        {
            if (!_localSettings.Containers["AppSettings"].Values.ContainsKey("onBoardingStepTracked"))
            {
                return 0;
            }
            // NumberStyles.None accepts digits only. A stored 3 reads as 3, but a sign or
            // whitespace in the stored text makes int.Parse throw FormatException.
            return int.Parse(_localSettings.Containers["AppSettings"].Values["onBoardingStepTracked"].ToString() ?? string.Empty, NumberStyles.None);
        }

        #endregion

        #region eventhandler

        /// <summary>
        /// Raised by DeleteLoginUser after the cleared login user has been rebuilt.
        /// </summary>
        public event IAppSettings.EventHandler LogoutEvent;

        #endregion

        #region setter and getter

        public List<Language> GetAllPreferredLanguages()
        {
            return _preferredLanguages;
        }

        public void SetPreferredLanguages(string[] ids)
        {
            Logger.Trace("SetPreferredLanguages: " + string.Join(",", ids));

            const string basePathForLanguageVariant = "UserLanguages";
            // Each id becomes a key with the value true; ReadPreferredLanguages reads only the
            // keys. The new composite replaces the old one whole, so the ids passed in replace the
            // earlier list rather than being merged with it.
            var languages = new ApplicationDataCompositeValue();
            foreach (var id in ids)
            {
                languages.Add(id, true);
            }

            _localSettings.Containers[basePathForLanguageVariant].Values["preferredLanguages"] = languages;
            // Reading back means the cache holds only ids that have a DefaultLanguages entry.
            _preferredLanguages = ReadPreferredLanguages();
        }

        public Language GetMotherTongue()
        {
            Logger.Trace($"GetMotherTongue {_motherTongue?.LanguageID} / {_motherTongue?.LanguageName}");
            return _motherTongue;
        }

        public void SetMotherTongue(string str)
        {
            Logger.Trace("SetMotherTongue: " + str);
            const string basePathForLanguageVariant = "UserLanguages";
            _localSettings.Containers[basePathForLanguageVariant].Values["motherTongue"] = str;
            // The read applies the fallback chain again. An id with no DefaultLanguages entry
            // leaves _motherTongue null.
            _motherTongue = ReadMotherTongue();
        }

        public LanguageVairant GetLanguageVariantPortuguese()
        {
            return _languageVariantPortuguese;
        }

        public void SetLanguageVariantPortuguese(string str)
        {
            Logger.Trace("SetLanguageVariantPortuguese: " + str);
            const string basePathForLanguageVariant = "UserLanguages";
            _localSettings.Containers[basePathForLanguageVariant].Values["dialectPortuguese"] = str;
            // Reads back through the variant lookup, so an unknown variant id caches null.
            _languageVariantPortuguese = ReadLanguageVariantPortuguese();
        }

        public LanguageVairant GetLanguageVariantCatalan()
        {
            return _languageVariantCatalan;
        }

        public void SetLanguageVariantCatalan(string str)
        {
            Logger.Trace("SetLanguageVariantCatalan: " + str);
            const string basePathForLanguageVariant = "UserLanguages";
            _localSettings.Containers[basePathForLanguageVariant].Values["dialectCatalan"] = str;
            _languageVariantCatalan = ReadLanguageVariantCatalan();
        }

        public LanguageVairant GetLanguageVariantGerman()
        {
            return _languageVariantGerman;
        }

        public void SetLanguageVariantGerman(string str)
        {
            Logger.Trace("SetLanguageVariantGerman: " + str);
            const string basePathForLanguageVariant = "UserLanguages";

            _localSettings.Containers[basePathForLanguageVariant].Values["dialectGerman"] = str;
            _languageVariantGerman = ReadLanguageVariantGerman();
        }

        public LanguageVairant GetLanguageVariantEnglish()
        {
            return _languageVariantEnglish;
        }

        public void SetLanguageVariantEnglish(string str)
        {
            Logger.Trace("SetLanguageVariantEnglish: " + str);
            const string basePathForLanguageVariant = "UserLanguages";
            _localSettings.Containers[basePathForLanguageVariant].Values["dialectEnglish"] = str;
            _languageVariantEnglish = ReadLanguageVariantEnglish();
        }

        public List<SupportedProcess> GetEnabledApps()
        {
            Logger.Trace("GetEnabledApps");
            return _enabledApps;
        }

        public void SetAppEnabledState(string appName, bool isEnabled)
        {
            Logger.Trace($"SetAppEnabledState: {appName}=>{isEnabled}");
            // The cached entry is matched against the upper-cased appName. If no entry matches,
            // Find returns null and this line throws NullReferenceException before storage is
            // touched.
            _enabledApps.Find(e => e.ProcessName.Equals(appName.ToUpper())).IsAllowToCheck = isEnabled;
            // Enabling adds the app name as a key and disabling removes it, because
            // ReadEnabledApps treats the key's presence as the flag.
            if (isEnabled)
            {
                if (!_localSettings.Containers["EnabledApps"].Values.ContainsKey(appName))
                {
                    _localSettings.Containers["EnabledApps"].Values[appName] = true;
                }
            }
            else if (_localSettings.Containers["EnabledApps"].Values.ContainsKey(appName))
            {
                _localSettings.Containers["EnabledApps"].Values.Remove(appName);
            }
        }

        public bool GetPickyMode()
        {
            Logger.Trace($"GetPickyMode: {_pickyModeEnabled}");
            return _pickyModeEnabled;
        }

        public void SetPickyMode(bool isPickyMode)
        {
            Logger.Trace($"SetPickyMode: {isPickyMode}");
            _pickyModeEnabled = isPickyMode;
            // The cache and storage are both written, so the value survives a restart without
            // being read again.
            _localSettings.Containers["AppSettings"].Values["pickyMode"] = isPickyMode;
        }

        public LoginUser GetLoginUser()
        {
            Logger.Trace($"GetLoginUser: {_loginUser?.UserId} | premium: {_loginUser?.IsPremium}");
            return _loginUser;
        }

        public bool IsUserLoggedIn()
        {
            Logger.Trace("IsUserLoggedIn");
            // Logged in means only that a non-empty user name is cached. The token and user id are
            // not checked.
            return !string.IsNullOrEmpty(_loginUser?.UserName);
        }

        /// <summary>
        /// Rebuild empty loginUser
        /// </summary>
        public void DeleteLoginUser()
        {
            Logger.Trace("DeleteLoginUser");
            _loginUser = null;
            if (_localSettings.Containers.ContainsKey("LoginUser"))
            {
                // Deleting and recreating the container clears username, userId, token and
                // isPremium in one step.
                _localSettings.DeleteContainer("LoginUser");
                _localSettings.CreateContainer("LoginUser", ApplicationDataCreateDisposition.Always);
            }
            // The rebuilt user has empty strings. Its IsPremium still comes from the cached
            // _premiumState, which this method does not change.
            _loginUser = ReadLoginUser();
            // Subscribers are called only after the cache already holds the cleared user.
            LogoutEvent?.Invoke();
        }

        public void UpdateLoginUser(string username, string userid, string token)
        {
            Logger.Trace($"UpdateLoginUser: UserName:" + username + " / UID:" + userid);
            // Opens the existing container, or recreates it if it was deleted, before the three
            // keys are written.
            _localSettings.CreateContainer("LoginUser", ApplicationDataCreateDisposition.Always);
            _localSettings.Containers["LoginUser"].Values["username"] = username;
            _localSettings.Containers["LoginUser"].Values["userId"] = userid;
            _localSettings.Containers["LoginUser"].Values["token"] = token;
            // Reading back combines the new strings with the cached premium state.
            _loginUser = ReadLoginUser();
        }

        public void UpdateIsPremium(bool isPremium)
        {
            Logger.Trace($"UpdateIsPremium: {isPremium}");
            _premiumState = isPremium;
            // _loginUser is set in the constructor and again by every rebuild, so it is not null
            // here. The value is written to the field, the login user and storage so that all
            // three agree.
            _loginUser.IsPremium = isPremium;
            _localSettings.Containers["LoginUser"].Values["isPremium"] = isPremium;
        }

        public string GetUid()
        {
            Logger.Trace($"GetUid: " + _uid);
            return _uid;
        }

        private bool GetIsPremium()
        {
            Logger.Trace($"GetIsPremium: {_premiumState}");
            return _premiumState;
        }

        public Guid GetTrayIconGuid()
        {
            Logger.Trace($"GetTrayIconGuid: {_trayIconGuid}");
            return _trayIconGuid;
        }

        private string MakeUid()
        {
            var rnd = new Random();

            var bytes = new byte[8];
            rnd.NextBytes(bytes);
            // Each byte becomes two upper-case hex digits, so 8 bytes give 16 characters; bytes
            // 0x0A, 0xFF start the uid with "0AFF".
            var uid = string.Concat(Array.ConvertAll(bytes, x => x.ToString("X2")));

            // The uid is stored before the defaults are written, so later starts skip
            // GenerateDefaults.
            _localSettings.Containers["AppSettings"].Values["uid"] = uid;

            // if first create uid, also generate default fallback setting
            GenerateDefaults();


            return uid;
        }

        private void GenerateDefaults()
        {
            Logger.Trace("GenerateDefaults");
            // German is always the first preferred language in the defaults.
            var preferredLangList = new List<string> { Constants.LanguagesIDForVariants.de.ToString() };

            string osLanguage = _ci.TwoLetterISOLanguageName;
            var defaultLang = Constants.DefaultLanguages.Find(x => x.LanguageID == osLanguage);
            // The setter both stores the value and refreshes _motherTongue. An OS language with no
            // DefaultLanguages entry gives de.
            SetMotherTongue(defaultLang?.LanguageID ?? Constants.LanguagesIDForVariants.de.ToString());
            // This is a substring test. With the OS language "de", the list already contains it,
            // so it is not added twice.
            bool isContained = preferredLangList.Any(x => x.Contains(osLanguage));
            // The result may be null. Its entries are compared with LanguageIDs below.
            var geoIpList = GeoIpApi.GetGeoIp();
            // The OS language is added only if it is a known language that is not listed yet.
            if (defaultLang != null && !isContained)
            {
                preferredLangList.Add(osLanguage);
            }

            // Geo entries are added only when at least one of them is a known LanguageID. Then
            // every entry not yet listed is appended, unknown ones included, and
            // ReadPreferredLanguages drops those later. With OS "fr" and geo entries "fr" and
            // "it", both known, the list becomes de, fr, it.
            if (geoIpList != null && Constants.DefaultLanguages.Any(x => geoIpList.Contains(x.LanguageID)))
            {
                var elementsUsedForPreferredLanguages =
                    geoIpList.Where(x => !preferredLangList.Contains(x)).ToList();

                preferredLangList.AddRange(elementsUsedForPreferredLanguages);
            }

            if (preferredLangList.Count > 0)
            {
                // Stores the list and refreshes _preferredLanguages through the setter.
                SetPreferredLanguages(preferredLangList.ToArray());
            }
        }

        public void SetOnBoardingTracked(int step)
        {
            _onboardingStepTracked = step;
            // The step is overwritten, not maximised, so passing a smaller step lowers the tracked
            // value.
            _localSettings.Containers["AppSettings"].Values["onBoardingStepTracked"] = step;
            Logger.Trace($"SetOnBoardingTracked: {step}");
        }

        public bool GetOnBoardingTracked(int step)
        {
            Logger.Trace($"GetOnBoardingTracked: {step}");
            // Steps count as done cumulatively. With 3 tracked, asking for step 2 returns true and
            // asking for step 4 returns false.
            return _onboardingStepTracked >= step;
        }

        #region hotkey

        public HotKey GetEditorShortcutKey()
        {
            Logger.Trace("GetEditorShortcutKey");
            return _hotKey;
        }

        public void SetEditorShortcut(HotKey key)
        {
            Logger.Trace("SetEditorShortcut :" + key.Description);
            _hotKey = key;
            // Serialized as JSON so that ReadHotKey can restore the same key combination on the
            // next start.
            _localSettings.Containers["AppSettings"].Values["customShortcut"] = JsonConvert.SerializeObject(key);
        }

        public bool GetEditorShortcutEnabled()
        {
            return _hotkeyEnabled;
        }

        public void SetEditorShortcutEnabled(bool value)
        {
            Logger.Trace($"SetEditorShortcutEnabled: {value}");
            _hotkeyEnabled = value;
            // Stored as a bool, because ReadHotKeyEnabled casts the value straight to bool.
            _localSettings.Containers["AppSettings"].Values["customShortcutEnabled"] = value;
        }

        public bool GetInsiderMode()
        {
            return _insiderModeEnabled;
        }

        public void SetInsiderMode(bool value)
        {
            _insiderModeEnabled = value;
            // Stored as a bool, because ReadInsiderMode accepts only a bool value.
            _localSettings.Containers["AppSettings"].Values["insiderModeEnabled"] = value;
        }

        public bool BetaHintShown()
        {
            Logger.Trace($"BetaHintShown: {_betaHintShown}");
            return _betaHintShown;
        }

        public void SetBetaHintShown()
        {
            Logger.Trace("SetBetaHintShown");
            _betaHintShown = true;
            // A one-way flag: nothing in this class sets it back to false.
            _localSettings.Containers["AppSettings"].Values["betaHintShown"] = true;
        }

        #endregion

        #region advertising

        public int GetIndividualNumber()
        {
            Logger.Trace($"GetIndividualNumber: {_individualNumber}");
            // The same stored number from 1 to 9 is returned for the whole lifetime of the
            // installation.
            return _individualNumber;
        }

        #endregion

        #region general   

        public bool UserExperienceNotifiedPerApp(string appName)
        {
            Logger.Trace("UserExperienceNotifiedPerApp: " + appName);
            // The first call for an app returns false and records the app both in memory and in
            // storage. Later calls, including after a restart, return true.
            if (_userExperienceNotifiedApp.Contains(appName))
            {
                return true;
            }
            else
            {
                _userExperienceNotifiedApp.Add(appName);
                // The value 1 is never read; only the key's presence matters.
                _localSettings.Containers["UserExperienceEnhancementNotified"].Values[appName] = 1;
                return false;
            }
        }

        public bool NeedToShowOnbordingScreen() // true : will show onboardingpage
        {
            // True when no app is enabled, which includes an empty app list.
            var res = !_enabledApps.Any(e => e.IsAllowToCheck);
            Logger.Trace($"NeedToShowOnbordingScreen: {res} | {_enabledApps.Count}");
            return res;
        }
        #endregion
        #endregion
    }
}
