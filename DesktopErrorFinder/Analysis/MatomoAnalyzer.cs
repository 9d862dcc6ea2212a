using System.Collections.Immutable;
using System.Net;
using System.Text.Json;
using DesktopErrorFinder.Analysis.Model;
using DesktopErrorFinder.Common;
using LanguageTool.Threading;
using NLog;

namespace DesktopErrorFinder.Analysis;

/// <summary>
/// Analyzer class for tracking and uploading an event to matomo app.
/// </summary>
public class MatomoAnalyzer : AbstractAnalyzer
{
    /// <summary>
    /// Sent as apiv in each request.
    /// </summary>
    private const int ApiVersion = 1;

    /// <summary>
    /// Sent as idsite, selecting which site on the analytics server receives the events.
    /// </summary>
    private const int SiteId = 25;

    private const string BaseUrl = "https://analytics.example/matomo/piwik.php";

    /// <summary>
    /// Requests pass only a query string, so BaseAddress holds the full endpoint path and each
    /// request becomes that path plus the query.
    /// </summary>
    private readonly HttpClient _httpClient =
        new() { BaseAddress = new Uri(BaseUrl) };

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Built once per instance; its platformVersion is read from the OS at construction and not
    /// refreshed.
    /// </summary>
    private readonly UserAgent _userAgent =
        new()
        {
            fullVersionList = new List<FullVersion>(),
            mobile = false,
            model = "unknown",
            platform = "Windows",
            platformVersion = OsDetector.GetPlatformVersion(),
        };

    /// <summary>
    /// All sends are queued on this one dedicated thread instead of the caller's thread.
    /// </summary>
    private readonly IWorkerThread _analyzerThread =
        new WorkerThread("AnalyzerThread", ApartmentState.STA);

    public override void TrackEvent(
        string actionName,
        string appName = "",
        string parameter = "",
        string value = "",
        string category = ""
    )
    {
        // A non-empty parameter is appended to the name, e.g. "enable_hotkey" with "ctrl" becomes
        // "enable_hotkey_ctrl".
        var name = parameter != "" ? actionName + "_" + parameter : actionName;
        // An explicit category wins; otherwise it is looked up from the bare action name before
        // the parameter suffix.
        var actionCategory = category != "" ? category : FindActionCategory(actionName);
        Track(name, actionCategory, appName, value);
    }

    /*
     * Logging a specific action.
     *
     * actionName     the name of the action
     * actionCategory the action's category
     * appName        optionally add the app name to the matomo log
     * value          optionally add the value of the action to the matomo log
     */
    private void Track(
        string actionName,
        string actionCategory,
        string appName = "",
        string value = ""
    )
    {
        Logger.Info($"Log something to matomo ({actionName})");
        // The action, category, app name, value and user-agent JSON are URL-encoded, so characters
        // like '&' or spaces in them keep to their own field.
        var url =
            $"idsite={SiteId}&rec=1"
            + $"&_id={this.SystemInformation?.Uid}"
            + $"&action_name={WebUtility.UrlEncode(actionName)}"
            + $"&apiv={ApiVersion}"
            + $"&uadata={WebUtility.UrlEncode(JsonSerializer.Serialize(_userAgent))}"
            + $"&res={CommonMethods.GetScreenResolutionX()}"
            + $"x{CommonMethods.GetScreenResolutionY()}"
            + $"&rand={DateTimeOffset.Now.ToUnixTimeSeconds()}"
            + $"&e_c={WebUtility.UrlEncode(actionCategory)}"
            + $"&e_a={WebUtility.UrlEncode(actionName)}";
        // Optional fields are omitted entirely when empty rather than sent blank.
        if (!string.IsNullOrEmpty(appName))
        {
            url += "&e_n=" + WebUtility.UrlEncode(appName);
        }

        if (!string.IsNullOrEmpty(value))
        {
            url += "&e_v=" + WebUtility.UrlEncode(value);
        }

        // With no SystemInformation set, _id and dimension1 are sent with empty values.
        url += "&dimension1=" + this.SystemInformation?.ApplicationVersion;
        // Fire-and-forget: the caller never waits for or learns the outcome of the upload.
        _analyzerThread.Run(() => PostActionAsync(url));
    }

    /// <summary>
    /// async void, so any exception escaping the catch below would reach the worker thread
    /// unobserved by the caller.
    /// </summary>
    private async void PostActionAsync(string url)
    {
        try
        {
            // The continuation inspects the faulted task, so network failures are logged at trace
            // level instead of being rethrown by the await.
            await _httpClient
                .PostAsync("?" + url, null)
                .ContinueWith(
                    t =>
                    {
                        var exc = t.Exception?.InnerException;
                        if (exc != null)
                        {
                            Logger.Trace($"HttpConnection error: {exc.GetType()} - {exc.Message}");
                        }
                    },
                    TaskContinuationOptions.RunContinuationsAsynchronously
                );
        }
        catch (Exception e)
        {
            // Only the inner exception message is logged, which is empty when the exception has no
            // inner one.
            Logger.Error("Analyzer HTTP Client Exception: " + e.InnerException?.Message);
        }
    }
}
