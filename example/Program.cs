// An example that joins the libraries the way their program does: the settings, an analyzer, and UI access on a
// window of its own that plays the supported editor. It corrects one misspelt word and ends.
using System.Windows.Forms;
using System.Windows.Threading;
using DesktopErrorFinder.Analysis;
using DesktopErrorFinder.Analysis.Constants;
using DesktopErrorFinder.AppSettings;
using DesktopErrorFinder.Common;
using DesktopErrorFinder.UIAccess;
using Windows.Storage;

namespace DesktopErrorFinder.Example;

public static class Program
{
    private const string Misspelt = "Ths";
    private const string Correction = "This";

    /// <summary>
    /// Windows Forms and the WPF Dispatcher used below both expect the main thread to be a
    /// single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        IAppSettings settings = new AppSettingsStorage(ApplicationData.Current.LocalSettings);
        Console.WriteLine($"uid: {settings.GetUid()}");
        Console.WriteLine($"mother tongue: {settings.GetMotherTongue().LanguageName}");
        Console.WriteLine($"preferred languages: {string.Join(", ", settings.GetAllPreferredLanguages().Select(l => l.LanguageName))}");

        IAnalyzer analyzer = new ConsoleAnalyzer { SystemInformation = new Analysis.SystemInformation(settings.GetUid(), CommonMethods.GetCurrentVersion()) };
        analyzer.TrackEvent(ACTIONS.ACTION_APP_STARTED);

        // Notepad must be enabled before the automation is built: SupportedApplication is a list
        // copied here from the enabled apps that have IsAllowToCheck set, and later settings
        // changes do not reach it.
        settings.SetAppEnabledState(Constants.EligibleProcessEnum.NOTEPAD.ToString(), true);
        var automation = new UIAutomationImplementation(Dispatcher.CurrentDispatcher)
        {
            SupportedApplication = settings.GetEnabledApps().Where(a => a.IsAllowToCheck).Select(a => a.ProcessName).ToList()
        };

        var editor = new Form { Text = "Editor" };
        var box = new RichTextBox { Name = "Text", Dock = DockStyle.Fill, Text = "Ths is a sentence with one misspelt word." };
        editor.Controls.Add(box);
        // BeginInvoke posts the handler's work to the form's thread and returns at once, so the
        // automation reads and edits the box from the thread that owns it.
        automation.WindowChanged += (application, name) => editor.BeginInvoke(new Action(() =>
        {
            Console.WriteLine($"window changed: {application} [{name}]");
            Console.WriteLine($"text: {automation.GetText()}");
            var visible = automation.GetTexts()[0];
            // start is an offset in the first visible range's text: with the sample text shown
            // from its first line, Ths is found at 0, so the word spans 0 to 3; a word that is not
            // shown would give -1.
            var start = visible.textRange.GetText(-1).IndexOf(Misspelt, StringComparison.Ordinal);
            foreach (var rectangle in automation.GetPositionInVisibleRange(start, start + Misspelt.Length, visible.position, Misspelt))
            {
                Console.WriteLine($"'{Misspelt}' is drawn at {rectangle}");
            }
            automation.Replace(start, start + Misspelt.Length, visible.position, Misspelt, Correction);
            Console.WriteLine($"text after: {automation.GetText()}");
            // Closing the form ends Application.Run, and with it Main.
            editor.Close();
        }));
        // Start runs inside Application.Run's message loop, once the form has loaded.
        editor.Load += (sender, args) => automation.Start();
        Application.Run(editor);
    }
}
