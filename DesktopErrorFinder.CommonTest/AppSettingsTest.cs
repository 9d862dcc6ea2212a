/*
 * Tests AppSettingsStorage against a real local settings container. Each test creates its own
 * container under a new GUID name and deletes it in Dispose, and a restart is simulated by
 * building a second AppSettingsStorage on the same container. First-start language defaults depend
 * on the OS install language and on whether a GeoIpService is listening on GeoIpPort while the
 * storage is built. The tests check defaults, what survives a restart and how unknown or malformed
 * input is handled.
 */
using System.Globalization;
using System.Windows.Input;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.LanguageToolApi;
using DesktopErrorFinder.Stubs;
using Windows.Storage;
using Xunit;

namespace DesktopErrorFinder.CommonTest;

/// <summary>
/// Each test works on a fresh container of the store; a restart is a new AppSettingsStorage on the same one.
/// </summary>
public class AppSettingsTest : IDisposable
{
    /// <summary>
    /// Port given to every GeoIpService in this class; tests in the assembly run one at a time, so
    /// two services never use it at once.
    /// </summary>
    private const int GeoIpPort = 47391;
    /// <summary>
    /// A fresh GUID per test instance, so containers of different tests never share values.
    /// </summary>
    private readonly string _name = Guid.NewGuid().ToString();
    private readonly ApplicationDataContainer _container;

    public AppSettingsTest()
    {
        _container = ApplicationData.Current.LocalSettings.CreateContainer(_name, ApplicationDataCreateDisposition.Always);
    }

    public void Dispose()
    {
        ApplicationData.Current.LocalSettings.DeleteContainer(_name);
    }

    /// <summary>
    /// The OS install language, not the current thread's UI culture, so tests that change
    /// CurrentUICulture do not affect it.
    /// </summary>
    private static string OsLanguage => CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

    private static bool IsKnown(string id) => Constants.DefaultLanguages.Any(l => l.LanguageID == id);

    [Fact]
    public void FirstStartMakesDefaultsThatAreKept()
    {
        IAppSettings settings;
        // The service is disposed right after construction, so only the first start consults it;
        // the restart below still reads the stored list.
        using (new GeoIpService("CH", GeoIpPort))
        {
            settings = new AppSettingsStorage(_container);
        }
        Assert.Matches("^[0-9A-F]{16}$", settings.GetUid());
        // German first, then the OS language, then the languages the service gives for CH, with
        // unknown ids removed and duplicates dropped. For example, an English OS gives de, en, fr,
        // it and a French OS gives de, fr, it.
        var expected = new[] { "de", OsLanguage, "fr", "it" }.Where(IsKnown).Distinct();
        Assert.Equal(expected, settings.GetAllPreferredLanguages().Select(l => l.LanguageID));
        // The mother tongue is the OS language when it is a known one, else de.
        Assert.Equal(IsKnown(OsLanguage) ? OsLanguage : "de", settings.GetMotherTongue().LanguageID);
        Assert.InRange(settings.GetIndividualNumber(), 1, 9);
        Assert.NotEqual(Guid.Empty, settings.GetTrayIconGuid());

        var restarted = new AppSettingsStorage(_container);
        Assert.Equal(settings.GetUid(), restarted.GetUid());
        Assert.Equal(settings.GetTrayIconGuid(), restarted.GetTrayIconGuid());
        Assert.Equal(settings.GetIndividualNumber(), restarted.GetIndividualNumber());
        Assert.Equal(expected, restarted.GetAllPreferredLanguages().Select(l => l.LanguageID));
    }

    [Fact]
    public void FirstStartWithoutGeoIpServiceKeepsGermanAndTheOsLanguage()
    {
        var settings = new AppSettingsStorage(_container);
        var expected = new[] { "de", OsLanguage }.Where(IsKnown).Distinct();
        Assert.Equal(expected, settings.GetAllPreferredLanguages().Select(l => l.LanguageID));
        // An OS language that is not a known one is not stored either.
        Assert.Equal(expected, ((ApplicationDataCompositeValue)_container.Containers["UserLanguages"].Values["preferredLanguages"]).Keys);
    }

    [Fact]
    public void GeoIpGivesTheServicesLanguagesOrNull()
    {
        using (new GeoIpService("BE", GeoIpPort))
        {
            // The service's languages come back in its order: nl, fr, de for BE.
            Assert.Equal(new[] { "nl", "fr", "de" }, GeoIpApi.GetGeoIp());
        }
        // With no service listening, the lookup yields null rather than throwing.
        Assert.Null(GeoIpApi.GetGeoIp());
    }

    [Fact]
    public void LanguagePreferencesAreKept()
    {
        var settings = new AppSettingsStorage(_container);
        Assert.Equal(new[] { "pt_pt", "ca_es", "de_de", "en_us" }, new[] { settings.GetLanguageVariantPortuguese(),
            settings.GetLanguageVariantCatalan(), settings.GetLanguageVariantGerman(), settings.GetLanguageVariantEnglish() }
            .Select(v => v.LanguageVairantId));
        // "xx" is not a known language and is dropped from the list.
        settings.SetPreferredLanguages(new[] { "fr", "xx", "en" });
        settings.SetMotherTongue("pt");
        settings.SetLanguageVariantPortuguese("pt_br");
        settings.SetLanguageVariantCatalan("ca_es_valencia");
        settings.SetLanguageVariantGerman("de_ch");
        settings.SetLanguageVariantEnglish("en_gb");
        Assert.Equal(new[] { "fr", "en" }, settings.GetAllPreferredLanguages().Select(l => l.LanguageID));

        var restarted = new AppSettingsStorage(_container);
        Assert.Equal(new[] { "fr", "en" }, restarted.GetAllPreferredLanguages().Select(l => l.LanguageID));
        Assert.Equal("pt", restarted.GetMotherTongue().LanguageID);
        Assert.Equal(new[] { "pt_br", "ca_es_valencia", "de_ch", "en_gb" }, new[] { restarted.GetLanguageVariantPortuguese(),
            restarted.GetLanguageVariantCatalan(), restarted.GetLanguageVariantGerman(), restarted.GetLanguageVariantEnglish() }
            .Select(v => v.LanguageVairantId));
        restarted.SetMotherTongue("xx");
        // An unknown mother tongue is accepted by the setter but reads back as null.
        Assert.Null(restarted.GetMotherTongue());
    }

    [Fact]
    public void EnabledAppsDecideWhetherOnboardingShows()
    {
        var settings = new AppSettingsStorage(_container);
        Assert.True(settings.NeedToShowOnbordingScreen());
        settings.SetAppEnabledState("NOTEPAD", true);
        settings.SetAppEnabledState("WINWORD", true);
        // The latest state for an app wins: WINWORD ends disabled.
        settings.SetAppEnabledState("WINWORD", false);
        // Filtering on IsAllowToCheck makes the assert independent of whether disabled apps are
        // listed.
        Assert.Equal(new[] { "NOTEPAD" }, settings.GetEnabledApps().Where(a => a.IsAllowToCheck).Select(a => a.ProcessName));

        var restarted = new AppSettingsStorage(_container);
        Assert.Equal(new[] { "NOTEPAD" }, restarted.GetEnabledApps().Where(a => a.IsAllowToCheck).Select(a => a.ProcessName));
        Assert.False(restarted.NeedToShowOnbordingScreen());
        restarted.SetAppEnabledState("NOTEPAD", false);
        // Disabling the only enabled app brings the onboarding screen back, also on a new
        // instance.
        Assert.True(new AppSettingsStorage(_container).NeedToShowOnbordingScreen());
    }

    [Fact]
    public void LoginUserIsKeptUntilLogout()
    {
        var settings = new AppSettingsStorage(_container);
        Assert.False(settings.IsUserLoggedIn());
        settings.UpdateLoginUser("anna", "42", "token");
        // Premium is set by a separate call and is kept together with the user fields.
        settings.UpdateIsPremium(true);

        var restarted = new AppSettingsStorage(_container);
        var user = restarted.GetLoginUser();
        Assert.True(restarted.IsUserLoggedIn());
        Assert.Equal(("anna", "42", "token", true), (user.UserName, user.UserId, user.UserToken, user.IsPremium));

        var loggedOut = 0;
        restarted.LogoutEvent += () => loggedOut++;
        restarted.DeleteLoginUser();
        // DeleteLoginUser raises LogoutEvent exactly once.
        Assert.Equal(1, loggedOut);
        Assert.False(restarted.IsUserLoggedIn());
        // After logout the user id reads as an empty string, not null, and the premium flag is
        // cleared on a new instance as well.
        Assert.Equal("", restarted.GetLoginUser().UserId);
        Assert.False(new AppSettingsStorage(_container).GetLoginUser().IsPremium);
    }

    [Fact]
    public void EditorHotkeyDefaultsToCtrlL()
    {
        var settings = new AppSettingsStorage(_container);
        Assert.Equal("Ctrl + L", settings.GetEditorShortcutKey().Description);
        Assert.True(settings.GetEditorShortcutEnabled());
        settings.SetEditorShortcut(new HotKey(KeyModifier.Alt | KeyModifier.Shift, Key.E));
        settings.SetEditorShortcutEnabled(false);

        var restarted = new AppSettingsStorage(_container);
        Assert.Equal((KeyModifier.Alt | KeyModifier.Shift, Key.E), (restarted.GetEditorShortcutKey().KeyModifiers, restarted.GetEditorShortcutKey().Key));
        // The description lists the modifiers before the key, as in "Alt + Shift + E".
        Assert.Equal("Alt + Shift + E", restarted.GetEditorShortcutKey().Description);
        Assert.False(restarted.GetEditorShortcutEnabled());

        // Unparsable JSON under "customShortcut" in the "AppSettings" container falls back to the
        // Ctrl + L default instead of throwing.
        _container.Containers["AppSettings"].Values["customShortcut"] = "{not json";
        Assert.Equal("Ctrl + L", new AppSettingsStorage(_container).GetEditorShortcutKey().Description);
    }

    [Fact]
    public void FlagsAreKept()
    {
        var settings = new AppSettingsStorage(_container);
        // Every flag starts false on a fresh container.
        Assert.False(settings.GetPickyMode() || settings.GetInsiderMode() || settings.BetaHintShown() || settings.GetOnBoardingTracked(1));
        settings.SetPickyMode(true);
        settings.SetInsiderMode(true);
        settings.SetBetaHintShown();
        settings.SetOnBoardingTracked(3);
        Assert.False(settings.UserExperienceNotifiedPerApp("OUTLOOK"));
        // The first query records the app, so the second one returns true.
        Assert.True(settings.UserExperienceNotifiedPerApp("OUTLOOK"));

        var restarted = new AppSettingsStorage(_container);
        Assert.True(restarted.GetPickyMode() && restarted.GetInsiderMode() && restarted.BetaHintShown());
        // Tracking step 3 makes step 2 read as tracked too, but not step 4.
        Assert.True(restarted.GetOnBoardingTracked(2) && restarted.GetOnBoardingTracked(3));
        Assert.False(restarted.GetOnBoardingTracked(4));
        Assert.True(restarted.UserExperienceNotifiedPerApp("OUTLOOK"));
        Assert.False(restarted.UserExperienceNotifiedPerApp("WINWORD"));
    }
}
