/*
 * Checks the values held by Constants. Some tests compare fixed strings such as the protocol and
 * the ignored process names, and others confirm that four process names appear in SupportedApps.
 * The remaining tests make live HTTP requests, so they need network access and fail whenever the
 * remote hosts are unreachable.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using DesktopErrorFinder.Common;
using Xunit;

namespace DesktopErrorFinder.CommonTest;

/// <summary>
/// xUnit runs tests that share a collection name one after another rather than in parallel.
/// </summary>
[Collection("Test project constants")]
public class ConstantsTest
{
    [Fact(DisplayName = "Test if the Updater download url is valid and similar to the one in the downloaded file")]
    [Trait("Category", "Unit")]
    public async Task TestAppUpdaterUrl()
    {
        // Any exception, whether from the download, the UTF-8 decoding or the XML parsing, is
        // caught and reported through Assert.Fail with its message.
        try
        {
            using var httpClient = new HttpClient();
            var bytes = await httpClient.GetByteArrayAsync("https://proofkit.example/download/windows-desktop/App.Packaging.appinstaller");
            // The downloaded bytes are decoded as UTF-8 before parsing, and a missing Uri
            // attribute on the root raises an exception that the catch block turns into a failure.
            var appInstaller = XDocument.Parse(System.Text.Encoding.UTF8.GetString(bytes));
            // support of the auto update mechanism only works when the URL is exactly the same as the one defined in the appinstaller file
            Assert.Equal("https://proofkit.example/download/windows-desktop/App.Packaging.appinstaller", appInstaller.Root.Attribute("Uri").Value);
        }
        catch (Exception e)
        {
            Assert.Fail(e.Message);
        }
    }

    [Fact(DisplayName = "Ensure the protocol is correctly declared")]
    [Trait("Category", "Unit")]
    public void TestProtocolName()
    {
        Assert.Equal("proofkit", Constants.LtProtocol);
    }

    [Fact(DisplayName = "Check that the Editor URL can be reached")]
    [Trait("Category", "Unit")]
    public async Task TestEditorUrl()
    {
        using var httpClient = new HttpClient();
        // Only HTTP 200 passes the next check, so a redirect that HttpClient does not follow, or
        // any other status, fails the test.
        var defaultResponse = await httpClient.GetAsync($"https://proofkit.example/editor");
        Assert.Equal(System.Net.HttpStatusCode.OK, defaultResponse.StatusCode);
    }

    [Fact(DisplayName = "Check that the explorer process name is correct")]
    [Trait("Category", "Unit")]
    public void TestExplorerName()
    {
        Assert.Equal("explorer", Constants.IgnoreWinExplorerName);
    }

    [Fact(DisplayName = "Check that the notification process name is correct")]
    [Trait("Category", "Unit")]
    public void TestNotificationHostName()
    {
        Assert.Equal("ShellExperienceHost", Constants.IgnoreMailNotification);
    }

    [Fact(DisplayName = "Ensure that all User Experience or Read more links are reachable")]
    [Trait("Category", "Unit")]
    public void TestUserExperienceArticlesAsync()
    {
        using var httpClient = new HttpClient();
        // Reflection picks every public static field whose name contains either substring, so a
        // newly added matching constant is tested automatically.
        var fields = typeof(Constants).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.Name.Contains("UserExperienceArticle") || f.Name.Contains("ReadMore")).ToList();
        var counter = 0;
        fields.ForEach(fieldInfo =>
        {
            // GetRawConstantValue works only on const fields. Each request blocks on Result, so
            // the links are checked one at a time.
            var response = httpClient.GetAsync(fieldInfo.GetRawConstantValue()?.ToString()).Result;
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Assert.Fail(null);
            }
            // The counter is reached only when Assert.Fail has not thrown. The final check
            // therefore passes only if every link returned 200.
            counter++;
        });
        Assert.Equal(fields.Count, counter);
    }

    [Fact(DisplayName = "Test that Outlook is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestOutlookSupported()
    {
        // ProcessName is compared with case-sensitive ordinal equality, so "outlook" would not
        // match.
        Assert.Contains(Constants.SupportedApps, e => e.ProcessName.Equals("OUTLOOK"));
    }

    [Fact(DisplayName = "Test that Word is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestWordSupported()
    {
        Assert.Contains(Constants.SupportedApps, e => e.ProcessName.Equals("WINWORD"));
    }

    [Fact(DisplayName = "Test that Notepad is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestNotepadSupported()
    {
        Assert.Contains(Constants.SupportedApps, e => e.ProcessName.Equals("NOTEPAD"));
    }

    [Fact(DisplayName = "Test that Wordpad is marked as supported")]
    [Trait("Category", "Unit")]
    public void TestWordpadpadSupported()
    {
        Assert.Contains(Constants.SupportedApps, e => e.ProcessName.Equals("WORDPAD"));
    }
}
