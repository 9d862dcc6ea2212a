/*
 * Drives UIAutomationImplementation against a form the test owns: a RichTextBox of 300 lines and a
 * button used to move focus away. TrackBox starts a new automation instance while the button has
 * focus, then focuses the box so the focus change is seen. Pump and WaitFor run the message loop
 * on the test thread, because form layout and the automation's events need it. The tests cover
 * which element is tracked, reading the text, locating phrases on screen, replacing text and the
 * change listeners.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.UIAccess;
using Interop.UIAutomationClient;
using Xunit;

namespace DesktopErrorFinder.CommonTest;

/// <summary>
/// A form of the test's own plays the supported editor; the window manager maximizes it, so the box holds more
/// lines than it shows.
/// </summary>
public class UIAutomationTest : IDisposable
{
    /// <summary>
    /// The test process itself plays the supported app; TrackBox passes the name upper-cased, and
    /// the name is reported back in its own case.
    /// </summary>
    private static readonly string ProcessName = Process.GetCurrentProcess().ProcessName;
    private readonly Form _form = new() { Text = "Test editor" };
    private readonly Button _button = new() { Dock = DockStyle.Top };
    /// <summary>
    /// Every line holds "Ths", the phrase that the position and replace tests look for.
    /// </summary>
    private readonly RichTextBox _box = new()
    {
        Name = "Editor",
        Dock = DockStyle.Fill,
        Text = string.Join("\n", Enumerable.Range(1, 300).Select(i => $"Line {i}: Ths is a test"))
    };

    public UIAutomationTest()
    {
        _form.Controls.Add(_box);
        _form.Controls.Add(_button);
        _form.Show();
        // Focus starts on the button, so TrackBox's later focus on the box is a change.
        _button.Focus();
        Pump(TimeSpan.FromMilliseconds(300));
    }

    public void Dispose()
    {
        _form.Dispose();
    }

    /// <summary>
    /// Processes window messages for the whole interval, sleeping 10 ms between passes.
    /// </summary>
    private static void Pump(TimeSpan time)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < time)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Polls for up to five seconds and evaluates the condition once more at the end, so the result
    /// reflects the final state.
    /// </summary>
    private static bool WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(5))
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return condition();
    }

    /// <summary>
    /// Each call builds and starts a new instance on the current dispatcher; focus moves from the
    /// button to the box after Start so that WindowChanged fires.
    /// </summary>
    private UIAutomationImplementation TrackBox(string supported, List<(string, string)>? changes = null)
    {
        _button.Focus();
        Pump(TimeSpan.FromMilliseconds(100));
        var automation = new UIAutomationImplementation(Dispatcher.CurrentDispatcher) { SupportedApplication = { supported } };
        automation.WindowChanged += (application, name) => changes?.Add((application, name));
        automation.Start();
        _box.Focus();
        Pump(TimeSpan.FromMilliseconds(100));
        return automation;
    }

    /// <summary>
    /// Screen rectangle from the start of index to the start of index + length, one font height
    /// tall; it holds only while both positions are on the same line.
    /// </summary>
    private Rectangle CharacterOnScreen(int index, int length)
    {
        var left = _box.PointToScreen(_box.GetPositionFromCharIndex(index));
        var right = _box.PointToScreen(_box.GetPositionFromCharIndex(index + length));
        return new Rectangle(left.X, left.Y, right.X - left.X, _box.Font.Height);
    }

    [Fact]
    public void FocusOnASupportedBoxIsTracked()
    {
        var changes = new List<(string, string)>();
        var automation = TrackBox(ProcessName.ToUpper(), changes);
        // Exactly one change, reported with the process name in its original case and the box's
        // name.
        Assert.Equal(new[] { (ProcessName, "Editor") }, changes);
        Assert.Equal("Editor", automation.SupportedElement.CurrentName);
        Assert.Equal("Editor", automation.CurrentElement.CurrentName);
        Assert.Equal(ProcessName, automation.GetCurrentApplicationName());
        Assert.Equal(ProcessName, automation.GetBeforeLtApplicationName());
        Assert.False(automation.IsOutlook());
        Assert.False(automation.IsNotSupported(automation.SupportedElement));

        // A process name that is not the test's leaves nothing tracked, and so does a read-only
        // box below.
        Assert.Null(TrackBox("NOTEPAD", changes).SupportedElement);
        _box.ReadOnly = true;
        Assert.Null(TrackBox(ProcessName.ToUpper(), changes).SupportedElement);
        // WindowChanged is raised for an untracked field too.
        Assert.Equal(3, changes.Count);
    }

    [Fact]
    public void TextOfTheTrackedBoxIsRead()
    {
        var automation = TrackBox(ProcessName.ToUpper());
        Assert.Equal(_box.Text, automation.GetText());
        var visible = automation.GetTexts().Single();
        Assert.Equal(0, visible.position);
        Assert.StartsWith("Line 1: Ths is a test\nLine 2:", visible.textRange.GetText(-1));
        Assert.DoesNotContain("Line 300:", visible.textRange.GetText(-1));
        Assert.Equal(visible.textRange.GetText(-1), automation.GetVisibleRanges().GetElement(0).GetText(-1));
        Assert.Equal(visible.textRange.GetText(-1), automation.GetTextRange().GetText(-1));
        var pattern = (IUIAutomationTextPattern)automation.SupportedElement.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId);
        // Through the pattern the box returns its whole text.
        Assert.Equal(_box.Text, automation.GetVisibleRangesOnly(pattern).GetText(-1));
        Assert.False(automation.GetIsReadOnlyAttribute(automation.SupportedElement));
        _box.ReadOnly = true;
        Assert.True(automation.GetIsReadOnlyAttribute(automation.SupportedElement));
        // A null element counts as read-only.
        Assert.True(automation.GetIsReadOnlyAttribute(null));
    }

    [Fact]
    public void PhrasesAreLocatedWhereTheBoxDrawsThem()
    {
        var automation = TrackBox(ProcessName.ToUpper());
        automation.GetText();
        // "Line 1: Ths" puts the phrase at 8; line 2 starts at 22.
        Assert.Equal(new[] { CharacterOnScreen(8, 3) }, automation.GetPositionInVisibleRange(8, 11, 0, "Ths"));
        // A same-length mismatch is shifted right until the phrase is found.
        Assert.Equal(new[] { CharacterOnScreen(8, 3) }, automation.GetPositionInVisibleRange(6, 9, 0, "Ths"));

        automation.ResetDocumentRange();
        Assert.Equal(new[] { CharacterOnScreen(8, 3) }, automation.GetPositionInVisibleRange("Ths"));
        Assert.Equal(new[] { CharacterOnScreen(30, 3) }, automation.GetPositionInVisibleRange("Ths"));
        Assert.Empty(automation.GetPositionInVisibleRange("missing"));

        // GetRangePosition returns x, y, width and height as doubles; after ResetCurrentTextRange
        // the occurrence at 8 is found again.
        automation.ResetCurrentTextRange();
        var first = CharacterOnScreen(8, 3);
        Assert.Equal(new double[] { first.X, first.Y, first.Width, first.Height }, automation.GetRangePosition(8, 11, "Ths"));
        var second = CharacterOnScreen(30, 3);
        Assert.Equal(new double[] { second.X, second.Y, second.Width, second.Height }, automation.GetRangePosition(30, 33, "Ths"));
        automation.ResetCurrentTextRange();
        Assert.Equal(new double[] { first.X, first.Y, first.Width, first.Height }, automation.GetRangePosition(8, 11, "Ths"));

        var bounds = _box.RectangleToScreen(_box.ClientRectangle);
        // The element's bounds contain the box's client area on screen, and GetPositionRectangle
        // gives the same rectangle.
        Assert.True(automation.GetPosition().FromLTRB().Contains(bounds));
        Assert.Equal(automation.GetPosition().FromLTRB(), automation.GetPositionRectangle());
    }

    [Fact]
    public void ReplaceTypesTheCorrection()
    {
        var automation = TrackBox(ProcessName.ToUpper());
        automation.GetText();
        // Returns false and leaves the text alone when the range does not hold the expected
        // phrase.
        Assert.False(automation.Replace(8, 11, 0, "Thus", "This"));
        Assert.StartsWith("Line 1: Ths is", _box.Text);
        Assert.True(automation.Replace(8, 11, 0, "Ths", "This"));
        // The text is polled because the typed correction reaches the box through the message
        // loop.
        Assert.True(WaitFor(() => _box.Text.StartsWith("Line 1: This is a test\nLine 2: Ths is")));
        // A range that picked up leading characters is narrowed to the phrase at its tail.
        var second = _box.Text.IndexOf("Ths", StringComparison.Ordinal);
        Assert.True(automation.Replace(second - 2, second + 3, 0, "Ths", "This"));
        Assert.True(WaitFor(() => _box.Text.StartsWith("Line 1: This is a test\nLine 2: This is a test\nLine 3: Ths")));
    }

    [Fact]
    public void ListenersReportChangesUntilUnregistered()
    {
        var automation = TrackBox(ProcessName.ToUpper());
        var events = new List<string>();
        // Handlers are attached before RegisterListener, and the pump gives the hooks time to take
        // effect.
        automation.TextChanged += _ => events.Add("text");
        automation.Scrolled += () => events.Add("scrolled");
        automation.PositionChanged += () => events.Add("position");
        automation.RegisterListener();
        Pump(TimeSpan.FromMilliseconds(600));

        _box.AppendText("!");
        // Checked without waiting, right after AppendText.
        Assert.Contains("text", events);
        _box.Select(0, 0);
        _box.ScrollToCaret();
        Assert.True(WaitFor(() => events.Contains("scrolled")));
        events.Clear();
        automation.GetText();
        automation.Replace(8, 11, 0, "Ths", "This");
        WaitFor(() => _box.Text.Contains("This"));
        // The automation's own Replace does not raise TextChanged.
        Assert.DoesNotContain("text", events);
        _form.Size = new Size(_form.Width - 50, _form.Height - 50);
        // Resizing the form raises PositionChanged.
        Assert.True(WaitFor(() => events.Contains("position")));

        automation.UnRegisterListener();
        // After UnRegisterListener, none of the three events is raised by text, scroll or size
        // changes.
        Pump(TimeSpan.FromMilliseconds(600));
        events.Clear();
        _box.AppendText("!");
        _box.Select(0, 0);
        _box.ScrollToCaret();
        _form.Size = new Size(_form.Width + 50, _form.Height + 50);
        Pump(TimeSpan.FromMilliseconds(300));
        Assert.Empty(events);
    }
}
