/*
 * Holds the string constants used as event names. Whatever string reaches IAnalyzer.TrackEvent as
 * actionName is what analyzers see. ConsoleAnalyzer and LogAnalyzer print it. MatomoAnalyzer
 * URL-encodes it into both action_name and e_a, and when no category is given it derives the
 * category from that same string. Several values differ from their constant names, so anything
 * matching events by string must use the value. No two constants here share a value.
 */
namespace DesktopErrorFinder.Analysis.Constants;

public static class ACTIONS
{
    public const string ACTION_ONBOARDING_START = "start_onboarding";

    /// <summary>
    /// Step values put a step prefix before a colon. In MatomoAnalyzer the colon is URL-encoded to
    /// "%3A", so the whole value stays inside its query field.
    /// </summary>
    public const string ACTION_ONBOARDING_STEP_ONE = "step_one:open_notepad";

    public const string ACTION_ONBOARDING_STEP_TWO = "step_two:enable_checking";

    public const string ACTION_ONBOARDING_STEP_THREE = "step_three:finish_onboarding";

    public const string ACTION_ONBOARDING_BULK_ENABLE = "finish_bulk_enable";

    // Onboardingv2 Actions
    public const string ACTION_ONBOARDINGV2_STEP_ONE = "step_one:terms";

    /// <summary>
    /// The V2 steps reuse the step_one/step_two/step_three prefixes of the first onboarding set but
    /// differ after the colon, so only the full string tells the two sets apart.
    /// </summary>
    public const string ACTION_ONBOARDINGV2_STEP_TWO = "step_two:enabled_apps";

    public const string ACTION_ONBOARDINGV2_STEP_THREE = "step_three:tutorial";

    public const string ACTION_ONBOARDINGV2_STEP_FOUR = "step_four:try_it";

    public const string ACTION_ONBOARDINGV2_APP_ENABLED = "app_enabled";

    public const string ACTION_ONBOARDINGV2_APP_DISABLED = "app_disabled";

    public const string ACTION_ONBOARDINGV2_APP_OPENED = "app_opened";

    public const string ACTION_ONBOARDINGV2_TERMS_LINK = "terms_link_clicked";

    public const string ACTION_ONBOARDINGV2_UNSUPPORTED_APPS_LINK = "unsupported_apps_click";

    public const string ACTION_ONBOARDINGV2_UNSUPPORTED_APPS_SURVEY_LINK =
        "unsupported_apps_survey_click";

    /// <summary>
    /// A short, generic value. With no category argument, MatomoAnalyzer's category lookup receives
    /// just "finish", so the onboarding context is not carried in the string.
    /// </summary>
    public const string ACTION_ONBOARDINGV2_FINISH = "finish";

    public const string ACTION_APP_STARTED = "app_started";

    public const string ACTION_APP_NOT_SUPPORTED = "app_not_supported";

    /// <summary>
    /// A generic value. MatomoAnalyzer appends a non-empty parameter after an underscore, e.g.
    /// parameter "notepad" gives the event name "enable_notepad", while the category lookup still
    /// gets plain "enable".
    /// </summary>
    public const string ACTION_ENABLE_FOR_APPLICATION = "enable";

    public const string ACTION_DISABLE_FOR_APPLICATION = "disable";

    public const string ACTION_CLICK_FEEDBACK = "click_feedback";

    public const string ACTION_HANDLE_FOCUS_CHANGED_FAILED = "handle_focus_changed_failed";

    /// <summary>
    /// The value is "active". Anything matching this event by string must use "active", not a name
    /// derived from the constant.
    /// </summary>
    public const string ACTION_FAILED_TO_PREOCESS_TEXT_ELEMENT = "failed_to_process_text_element";

    public const string ACTION_JSON_ENCODING_FAILED = "json_encoding_failed";

    public const string ACTION_FIX_PROTOCOL_HANDLER = "fix_protocol_handler";

    /// <summary>
    /// The tracked string describes a missing key and differs from the constant name, so analyzers
    /// record "protocol_handler_key_not_existing".
    /// </summary>
    public const string ACTION_FIX_PROTOCOL_HANDLER_FAILED = "protocol_handler_key_not_existing";

    public const string ACTION_WINDOW_MOVE_ERROR = "window_move_error";

    public const string ACTION_FAILED_TO_CORRECT = "failed_to_correct";

    public const string ACTION_FAILED_TO_OPEN_CLIPBOARD = "failed_to_open_clipboard";

    public const string ACTION_RTF_CONVERSION_FAILED = "rtf_conversion_failed";

    public const string ACTION_CLIPBOARD_ERROR = "clipboard_error";

    public const string ACTION_NO_COLOR_FOR_RULE = "no_color_for_rule";

    /// <summary>
    /// Mixes an underscore and a hyphen. The exact string, hyphen included, is what gets tracked.
    /// </summary>
    public const string ACTION_OPEN_ERROR_CARD = "open_error-card";

    public const string ACTION_CLOSE_ERROR_CARD = "close_error-card";

    public const string ACTION_APPLY_SUGGESTION = "apply_suggestion";

    public const string ACTION_IGNORE_SUGGESTION = "ignore_suggestion";

    public const string ACTION_ADD_TO_DICTIONARY = "add_to_dictionary";

    public const string ACTION_DAILY_PING = "active";

    public const string ACTION_FIRST_START = "first_app_start";

    public const string ACTION_STARTUP_DETECTED_DUPLICATE = "startup_detected_duplicate";

    public const string ACTION_SETTINGS_DETECTED_DUPLICATE = "settings_detected_duplicate";

    public const string ACTION_SETTINGS_UNINSTALL_DUPLICATE = "settings_uninstall_duplicate";

    public const string ACTION_ENABLED_STARTUP_TASK = "enabled_startup_task";

    public const string ACTION_DISABLED_STARTUP_TASK = "disabled_startup_task";

    public const string ACTION_ENABLED_STARTUP_TASK_FAILED = "enable_startup_task_failed";

    public const string ACTION_SEARCH_FOR_UPDATE = "search_for_update";

    public const string ACTION_APPLY_UPDATE = "apply_update";

    public const string ACTION_APPLY_UPDATE_NOTIFICATION = "apply_update_from_notification";

    public const string ACTION_LOGIN_NOTIFICATION = "login_from_notification";

    public const string ACTION_SHOW_UPDATE_NOTIFICATION = "show_update_from_notification";

    public const string ACTION_FORCED_RESTART = "forced_restart";

    public const string ACTION_RESTART_URL_DURING_RUNTIME =
        "received_forced_restart_during_runtime";

    public const string ACTION_OPEN_EDITOR_FROM_TRAY_WINDOW = "open_editor_from_tray_window";

    public const string ACTION_OPEN_EDITOR_FROM_ONBOARDING = "open_editor_from_onboarding";

    public const string ACTION_OPEN_EDITOR_BY_TRAY_ICON = "open_editor_by_tray_icon";

    public const string ACTION_HOTKEY_USED = "used_hotkey";

    public const string ACTION_ENABLE_HOTKEY = "enable_hotkey";

    public const string ACTION_DISABLE_HOTKEY = "disbled_hotkey";

    public const string ACTION_CHANGE_HOTKEY = "change_hotkey";

    public const string ACTION_FORWARD_TO_EDITOR_HTML = "forward_to_editor_html";

    public const string ACTION_FORWARD_TO_EDITOR_RTF = "forward_to_editor_rft";

    public const string ACTION_FORWARD_TO_EDITOR_PLAIN = "forward_to_editor_plain";

    public const string ACTION_OPEN_USER_EXPERIENCE_GUIDE_TRAY_WINDOW =
        "open_user_experience_guide_from_tray_window";

    public const string ACTION_OPEN_USER_EXPERIENCE_GUIDE_NOTIFICATION =
        "open_user_experience_guide_from_notification";

    public const string ACTION_LOGIN_SUCCESSFUL = "login_successful";

    public const string ACTION_LOGIN_FAILED = "login_failed";

    public const string ACTION_SIGNUP = "start_signup";

    public const string ACTION_LOGOUT = "logout";

    public const string ACTION_OPEN_ACCOUNT = "open_account";

    public const string ACTION_OPEN_DICTIONARY = "open_dictionary";

    public const string ACTION_URI = "uri";

    public const string ACTION_URI_ERROR = "uri_error";

    public const string ACTION_UNLOAD_SENTRY = "unload_sentry";

    public const string ACTION_SENTRY_NOT_LOADED = "sentry_not_loaded";

    /// <summary>
    /// Ends with an underscore, so text concatenated onto it follows directly, e.g. appending "2"
    /// gives "number_of_screens_2".
    /// </summary>
    public const string ACTION_NUMBER_OF_SCREENS = "number_of_screens_";
}
