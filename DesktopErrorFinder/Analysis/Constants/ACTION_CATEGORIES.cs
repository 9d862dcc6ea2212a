/*
 * Category strings for tracked events. MatomoAnalyzer sends the chosen category URL-encoded as its
 * e_c field.
 */
namespace DesktopErrorFinder.Analysis.Constants;

public static class ACTION_CATEGORIES
{
    public const string ONBOARDING = "onboarding";
    public const string ONBOARDING_V2 = "onboardingv2";
    public const string ERROR = "error";
    public const string MENU_POPOVER = "menu_popover";
    public const string USER = "user";
    public const string ERROR_CARD = "error_card";
    /// <summary>
    /// The string sent is "app", not the constant's name.
    /// </summary>
    public const string APPLICATION = "app";
    public const string SETTINGS = "settings";
    public const string PACKAGING = "packaging";
    public const string EDITOR = "editor";
    public const string INSIGHTS = "insights";
    public const string LOGIN_SIGNUP = "login";
}
