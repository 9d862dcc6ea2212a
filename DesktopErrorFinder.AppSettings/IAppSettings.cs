/*
 * Declares the settings contract the program reads and changes: preferred languages and mother
 * tongue, one variant each for Portuguese, Catalan, German and English, the enabled applications,
 * the login user, the editor hotkey, several flags and onboarding progress. AppSettingsStorage
 * implements it over a settings container, and a new instance on the same container reads back
 * what an earlier one stored. Most values come as a getter and setter pair.
 */
using System;
using System.Collections.Generic;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.Models;
using DesktopErrorFinder.Database.ClassModels;

namespace DesktopErrorFinder.AppSettings
{
    /// <summary>
    /// The user's settings as the program reads and changes them.
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// Parameterless signature used by LogoutEvent.
        /// </summary>
        delegate void EventHandler();

        /// <summary>
        /// Raised after the login user was deleted.
        /// </summary>
        event EventHandler LogoutEvent;

        List<Language> GetAllPreferredLanguages();
        /// <summary>
        /// In AppSettingsStorage, ids that are not known languages are dropped and the rest keep
        /// their order, so { "fr", "xx", "en" } reads back as fr, en.
        /// </summary>
        void SetPreferredLanguages(string[] ids);
        Language GetMotherTongue();
        void SetMotherTongue(string str);
        LanguageVairant GetLanguageVariantPortuguese();
        void SetLanguageVariantPortuguese(string str);
        LanguageVairant GetLanguageVariantCatalan();
        void SetLanguageVariantCatalan(string str);
        LanguageVairant GetLanguageVariantGerman();
        void SetLanguageVariantGerman(string str);
        LanguageVairant GetLanguageVariantEnglish();
        void SetLanguageVariantEnglish(string str);
        List<SupportedProcess> GetEnabledApps();
        void SetAppEnabledState(string appName, bool isEnabled);
        bool GetPickyMode();
        void SetPickyMode(bool isPickyMode);
        LoginUser GetLoginUser();
        bool IsUserLoggedIn();
        void DeleteLoginUser();
        void UpdateLoginUser(string username, string userid, string token);
        void UpdateIsPremium(bool isPremium);
        string GetUid();
        Guid GetTrayIconGuid();
        void SetOnBoardingTracked(int step);
        /// <summary>
        /// In AppSettingsStorage, after SetOnBoardingTracked(3) steps 2 and 3 read as tracked but
        /// step 4 does not.
        /// </summary>
        bool GetOnBoardingTracked(int step);
        HotKey GetEditorShortcutKey();
        void SetEditorShortcut(HotKey key);
        bool GetEditorShortcutEnabled();
        void SetEditorShortcutEnabled(bool value);
        bool GetInsiderMode();
        void SetInsiderMode(bool value);
        bool BetaHintShown();
        void SetBetaHintShown();
        int GetIndividualNumber();
        /// <summary>
        /// In AppSettingsStorage, the first call for an app returns false and records it, and later
        /// calls return true, also on a new instance.
        /// </summary>
        bool UserExperienceNotifiedPerApp(string appName);
        /// <summary>
        /// In AppSettingsStorage, true while no app is enabled, false once one is enabled, and true
        /// again after that app is disabled.
        /// </summary>
        bool NeedToShowOnbordingScreen();
    }
}
