/*
 * Tests the analytics layer. It checks the static lookup from action name to category, the console
 * analyzer's line format, and that the log and analytics analyzers write to NLog. It also checks
 * that the analytics upload runs without blocking the caller and that the event fields reach the
 * request query intact. A last test checks that WorkerThread runs queued actions in order on its
 * own named thread with the requested apartment state.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.Analysis.Constants;
using LanguageTool.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace DesktopErrorFinder.CommonTest;

public class AnalyzerTest
{
    [Fact]
    public void ActionNamesMapToTheirCategory()
    {
        Assert.Equal(ACTION_CATEGORIES.APPLICATION, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_APP_STARTED));
        // A literal name rather than a constant, so the category follows from the text of the name
        // alone.
        Assert.Equal(ACTION_CATEGORIES.ONBOARDING, AbstractAnalyzer.FindActionCategory("step_one:open_notepad"));
        Assert.Equal(ACTION_CATEGORIES.ONBOARDING_V2, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_ONBOARDINGV2_FINISH));
        Assert.Equal(ACTION_CATEGORIES.MENU_POPOVER, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_CLICK_FEEDBACK));
        Assert.Equal(ACTION_CATEGORIES.ERROR, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_FAILED_TO_CORRECT));
        Assert.Equal(ACTION_CATEGORIES.ERROR_CARD, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_APPLY_SUGGESTION));
        Assert.Equal(ACTION_CATEGORIES.USER, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_NUMBER_OF_SCREENS));
        Assert.Equal(ACTION_CATEGORIES.PACKAGING, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_FORCED_RESTART));
        Assert.Equal(ACTION_CATEGORIES.EDITOR, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_HOTKEY_USED));
        Assert.Equal(ACTION_CATEGORIES.SETTINGS, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_ENABLE_HOTKEY));
        Assert.Equal(ACTION_CATEGORIES.INSIGHTS, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_SENTRY_NOT_LOADED));
        Assert.Equal(ACTION_CATEGORIES.LOGIN_SIGNUP, AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_SIGNUP));
        Assert.Equal("unknown", AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_ENABLE_FOR_APPLICATION));
        // A known action name with a suffix maps to "unknown", so the lookup matches whole names,
        // not prefixes.
        Assert.Equal("unknown", AbstractAnalyzer.FindActionCategory(ACTIONS.ACTION_ENABLE_HOTKEY + "_ctrl"));
    }

    [Fact]
    public void ConsoleAnalyzerPrintsTheEvent()
    {
        // The real console writer is kept and restored in finally, so a failing assert cannot
        // leave later tests writing into the StringWriter.
        var output = Console.Out;
        var written = new StringWriter();
        Console.SetOut(written);
        try
        {
            IAnalyzer analyzer = new ConsoleAnalyzer();
            analyzer.TrackEvent(ACTIONS.ACTION_APP_STARTED, "NOTEPAD", "p", "1", ACTION_CATEGORIES.USER);
            // The assert below expects exactly one line, which also shows the mute analyzer writes
            // nothing.
            new MuteAnalyzer().TrackEvent(ACTIONS.ACTION_APP_STARTED);
        }
        finally
        {
            Console.SetOut(output);
        }
        // The category passed to TrackEvent does not appear in the printed line; only action, app,
        // parameter and value do.
        Assert.Equal("Track app_started from app [NOTEPAD] - parameter [p] and value [1]" + Environment.NewLine, written.ToString());
    }

    [Fact]
    public void LogAndMatomoAnalyzersWriteToTheLog()
    {
        // Captures every level as "level|message" in memory; the configuration is reset to null in
        // finally so other tests log normally again.
        var target = new MemoryTarget { Layout = "${level}|${message}" };
        var config = new LoggingConfiguration();
        config.AddRuleForAllLevels(target);
        LogManager.Configuration = config;
        try
        {
            new LogAnalyzer().TrackEvent(ACTIONS.ACTION_LOGOUT, "WINWORD");
            // Omitted parameter and value print as empty brackets.
            Assert.Contains("Info|Track logout from app [WINWORD] - parameter [] and value []", target.Logs);

            var matomo = new MatomoAnalyzer { SystemInformation = new SystemInformation("0123456789ABCDEF", "1.0") };
            var watch = Stopwatch.StartNew();
            matomo.TrackEvent(ACTIONS.ACTION_ENABLE_HOTKEY, "OUTLOOK", "ctrl");
            // TrackEvent returns well under a second even though the upload later fails, so the
            // upload does not block the caller.
            Assert.True(watch.ElapsedMilliseconds < 1000);
            // The logged name joins action and parameter with an underscore: enable_hotkey plus
            // ctrl gives enable_hotkey_ctrl.
            Assert.Contains("Info|Log something to matomo (enable_hotkey_ctrl)", target.Logs);
            // The analytics host cannot be reached from here: the upload's failure is only logged.
            while (!target.Logs.Any(l => l.StartsWith("Trace|HttpConnection error")) && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                // Polls for up to 20 seconds for the background upload to log its connection
                // failure.
                Thread.Sleep(50);
            }
            Assert.Contains(target.Logs, l => l.StartsWith("Trace|HttpConnection error"));

            // The event's fields reach the analytics server as they were given.
            var sent = new TaskCompletionSource<Uri>();
            var recorded = new MatomoAnalyzer { SystemInformation = new SystemInformation("0123456789ABCDEF", "1.0") };
            // Swaps the private _httpClient by reflection for a client whose handler records the
            // request, so no network is used; the null-forgiving operator makes a missing field
            // fail the test with an exception.
            typeof(MatomoAnalyzer).GetField("_httpClient", BindingFlags.Instance | BindingFlags.NonPublic)!
                .SetValue(recorded, new HttpClient(new RecordingHandler(sent)) { BaseAddress = new Uri("http://127.0.0.1/matomo/piwik.php") });
            // The app name and value hold &, #, = and spaces to check that they are escaped in the
            // query.
            recorded.TrackEvent(ACTIONS.ACTION_ENABLE_HOTKEY, "Word & Co #1", "ctrl+l", "a=b c");
            Assert.True(sent.Task.Wait(5000));
            // Splits the query into key and value pairs and URL-decodes each value; a pair without
            // "=" gets an empty value.
            var query = sent.Task.Result.Query.TrimStart('?').Split('&').Select(p => p.Split('='))
                .ToDictionary(p => p[0], p => WebUtility.UrlDecode(p.Length == 2 ? p[1] : ""));
            // e_a is the action joined to the parameter, e_c is the category looked up from the
            // action, e_n is the app and e_v is the value.
            Assert.Equal(new[] { "enable_hotkey_ctrl+l", "settings", "Word & Co #1", "a=b c" },
                new[] { query["e_a"], query["e_c"], query["e_n"], query["e_v"] });
        }
        finally
        {
            LogManager.Configuration = null;
        }
    }

    /// <summary>
    /// Answers every request with 200 OK; TrySetResult keeps only the first request's URI.
    /// </summary>
    private class RecordingHandler(TaskCompletionSource<Uri> sent) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            sent.TrySetResult(request.RequestUri);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }
    }

    [Fact]
    public void WorkerThreadRunsActionsInOrderOnItsOwnThread()
    {
        var ran = new List<string>();
        var done = new ManualResetEventSlim();
        var worker = new WorkerThread("TestWorker", ApartmentState.STA);
        worker.Run(() => ran.Add("1 " + Thread.CurrentThread.Name + " " + Thread.CurrentThread.GetApartmentState()));
        worker.Run(() => ran.Add("2 " + Thread.CurrentThread.Name));
        // Queued last, so when done is set the two earlier actions have already run, given
        // in-order execution.
        worker.Run(done.Set);
        Assert.True(done.Wait(5000));
        // The list is written only on the worker thread and read after the wait, so the test needs
        // no lock.
        Assert.Equal(new[] { "1 TestWorker STA", "2 TestWorker" }, ran);
    }
}
