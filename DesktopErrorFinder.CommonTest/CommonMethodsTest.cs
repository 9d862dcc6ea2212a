/*
 * Tests the static helpers in CommonMethods and its extension methods. It covers text filtering,
 * chunking and rounding, conversion of bounds to rectangles at the overlay DPI, localized language
 * names, lookups of supported apps, query strings, screen size, detecting installed apps through
 * the registry, and the restart through a protocol URL. The assembly attribute below runs all
 * tests of the assembly one at a time, because several of them change process-wide state: console
 * output, UI culture, the DPI statics, the shared language list and PATH.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.Common.Models;
using Interop.UIAutomationClient;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DesktopErrorFinder.CommonTest;

public class CommonMethodsTest
{
    [Fact]
    public void FilterTextKeepsLengthAndNeverGivesNull()
    {
        // \a and \f become U+2063, and the emoji, two UTF-16 units, becomes two, so the length is
        // kept.
        Assert.Equal("a\u2063b\u2063c\u2063\u2063", CommonMethods.FilterText("a\ab\fc\U0001F600"));
        // A lone surrogate is replaced as well.
        Assert.Equal("a\u2063", CommonMethods.FilterText("a\ud800"));
        Assert.Equal("", CommonMethods.FilterText(null));
    }

    [Fact]
    public void SplitDropsPartialChunkAndToIntRoundsToEven()
    {
        // Ten items in chunks of four give 0–3 and 4–7; the leftover 8 and 9 are dropped.
        var chunks = Enumerable.Range(0, 10).ToArray().Split(4).Select(c => c.ToArray()).ToList();
        Assert.Equal(new[] { new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 } }, chunks);
        // Halves round to even (2.5 → 2, 3.5 → 4, -2.5 → -2); NaN and 1e12, which is beyond the
        // int range, give 0.
        Assert.Equal(new[] { 2, 4, -2, 0, 0 }, new[] { 2.5, 3.5, -2.5, double.NaN, 1e12 }.Select(d => d.ToInt()));
    }

    [Fact]
    public void RectanglesAreScaledToTheOverlayDpi()
    {
        Assert.Equal(Rectangle.FromLTRB(1, 2, 30, 40), new tagRECT { left = 1, top = 2, right = 30, bottom = 40 }.FromLTRB());
        var bounds = new double[] { 30, 60, 30, 15, 300, 600, 90, 45, 7 };
        // Bounds are read four at a time as x, y, width, height; the trailing 7 does not make a
        // full group and is dropped.
        Assert.Equal(new[] { new Rectangle(30, 60, 30, 15), new Rectangle(300, 600, 90, 45) }, CommonMethods.ConvertToRectangles(bounds));
        // The height comes from the font size: ceil(1.368 * 12 + 5.848) = 23.
        Assert.Equal(new[] { new Rectangle(30, 60, 30, 23) }, CommonMethods.ConvertToRectangles(bounds.Take(4).ToArray(), 12));
        try
        {
            // At 144 DPI the overlay scales by 96/144, so 30, 60, 30, 15 becomes 20, 40, 20, 10;
            // the statics are reset to 96 in finally because other tests read them.
            ScreenHelper.OverlayPixelsPerInchX = ScreenHelper.OverlayPixelsPerInchY = 144;
            Assert.Equal(new Rectangle(20, 40, 20, 10), CommonMethods.ConvertToRectangles(bounds)[0]);
            // 23 * 1.5 = 34.5 rounds up to 35, which the overlay scaling turns into 23.
            Assert.Equal(new Rectangle(20, 40, 20, 23), CommonMethods.ConvertToRectangles(bounds, 12)[0]);
        }
        finally
        {
            ScreenHelper.OverlayPixelsPerInchX = ScreenHelper.OverlayPixelsPerInchY = 96;
        }
    }

    [Fact]
    public void LanguageNamesFollowTheUiCulture()
    {
        var culture = CultureInfo.CurrentUICulture;
        var unnamed = new Language { LanguageID = "xx", LanguageName = "Unnamed" };
        // Adds a language without a localized name to the shared list and removes it in finally.
        Constants.DefaultLanguages.Add(unnamed);
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            Assert.Equal("Deutsch", CommonMethods.GetDefaultLanguages().Single(l => l.LanguageID == "de").LanguageName);
            // With no translation, the name stays as it was given.
            Assert.Equal("Unnamed", CommonMethods.GetDefaultLanguages().Single(l => l.LanguageID == "xx").LanguageName);
            Assert.Contains(CommonMethods.GetAllDialects(), v => v.LanguageNameDescription == "Portugiesisch (Brasilien)");
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Assert.Equal("German", CommonMethods.GetDefaultLanguages().Single(l => l.LanguageID == "de").LanguageName);
            // Portuguese dialects come in a fixed order, with pt_pt first.
            Assert.Equal(new[] { "pt_pt", "pt_br", "pt_ao", "pt_mz" }, CommonMethods.GetLanguageDialects("pt").Select(v => v.LanguageVairantId));
            Assert.Equal("Portuguese (Brazil)", CommonMethods.GetLanguageDialects("pt")[1].LanguageNameDescription);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
            Constants.DefaultLanguages.Remove(unnamed);
        }
        // eo is offered as a language but not as a mother tongue.
        Assert.DoesNotContain(CommonMethods.GetMotherTongueLanguages(), l => l.LanguageID == "eo");
        Assert.Contains(CommonMethods.GetMotherTongueLanguages(), l => l.LanguageID == "de");
    }

    [Fact]
    public void SupportedAppsIgnoreCaseButHintsDoNot()
    {
        Assert.True(CommonMethods.IsSupportedApp("notepad"));
        Assert.False(CommonMethods.IsSupportedApp("gedit"));
        // IsSupportedApp ignores case, but the enhancement hint and link lookups need the exact
        // upper-case process name.
        Assert.True(CommonMethods.AppShowsForUserEnhancementHint("OUTLOOK"));
        Assert.False(CommonMethods.AppShowsForUserEnhancementHint("outlook"));
        Assert.Equal("WINWORD", CommonMethods.GetEnhanceUserExperienceLinksPerApp("WINWORD").ProcessName);
        Assert.Null(CommonMethods.GetEnhanceUserExperienceLinksPerApp("winword"));
        Assert.True("Word".EqualTo("WORD"));
        // AddIfNotExists returns the list, so calls chain, and an existing item is not added
        // twice.
        Assert.Equal(new List<int> { 1, 2 }, new List<int> { 1 }.AddIfNotExists(2).AddIfNotExists(1));
    }

    [Fact]
    public void QueryStringRepeatsKeysAndEscapes()
    {
        var nvc = new NameValueCollection { { "a", "1" }, { "a", "x y" }, { "b&c", "é" } };
        // Repeated keys are written once per value, a space becomes %20, & in a key is escaped and
        // é becomes its UTF-8 bytes %C3%A9.
        Assert.Equal("?a=1&a=x%20y&b%26c=%C3%A9", CommonMethods.ToQueryString(nvc));
        // An empty collection still gives the leading "?".
        Assert.Equal("?", CommonMethods.ToQueryString(new NameValueCollection()));
    }

    [Fact]
    public void ScreenResolutionIsThePrimaryScreens()
    {
        Assert.Equal(Screen.PrimaryScreen.Bounds.Size, new Size(CommonMethods.GetScreenResolutionX(), CommonMethods.GetScreenResolutionY()));
    }

    [Fact]
    public void InstalledAppsAreFoundInTheRegistryOrThePackageLists()
    {
        // Written under HKLM's Uninstall key, so the test needs rights to write there.
        const string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DesktopErrorFinderTest";
        using (var entry = Registry.LocalMachine.CreateSubKey(key))
        {
            entry.SetValue("DisplayName", "Proofreading Test App 1.0");
        }
        try
        {
            // Matches a lower-case part of "Proofreading Test App 1.0", so the lookup ignores case
            // and the version suffix.
            Assert.True(CommonMethods.IsAppInstalled("proofreading test app"));
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(key);
        }
        Assert.False(CommonMethods.IsAppInstalled("proofreading test app"));
        // The PowerShell stand-in lists this machine's Debian packages.
        Assert.True(CommonMethods.IsAppInstalled("mono-devel"));
    }

    [Fact]
    public void RestartRunsTheBatchFileThatOpensTheProtocolUrl()
    {
        // A shell script named explorer.exe is put first on PATH, with ':' as the separator, to
        // record the argument it is started with; it writes a .part file and renames it, so the
        // test never reads a half-written file.
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        var opened = Path.Combine(dir, "opened");
        File.WriteAllText(Path.Combine(dir, "explorer.exe"), $"#!/bin/sh\necho \"$1\" > {opened}.part && mv {opened}.part {opened}\n");
        Process.Start("chmod", $"+x {dir}/explorer.exe").WaitForExit();
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try
        {
            CommonMethods.RestartApplicationViaUrl();
            var started = DateTime.Now;
            while (!File.Exists(opened) && DateTime.Now - started < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(100);
            }
            // The batch line waits two seconds first.
            Assert.True(DateTime.Now - started >= TimeSpan.FromSeconds(2));
            // The argument is the protocol URL; echo adds the newline.
            Assert.Equal("proofkit://forced-restart\n", File.ReadAllText(opened));
        }
        finally
        {
            // PATH is restored and the directory deleted even if an assert fails.
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(dir, true);
        }
    }
}
