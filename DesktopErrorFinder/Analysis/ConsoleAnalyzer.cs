/*
 * Implements IAnalyzer by printing each tracked event and each SystemInformation change to
 * standard output.
 */
namespace DesktopErrorFinder.Analysis;

public class ConsoleAnalyzer : IAnalyzer
{
    private SystemInformation? _systemInformation;

    public SystemInformation? SystemInformation
    {
        get => _systemInformation;
        set
        {
            _systemInformation = value;
            Console.WriteLine($"Updated SystemInformation: {value}");
        }
    }

    public void TrackEvent(
        string actionName,
        string appName = "",
        string parameter = "",
        string value = "",
        string category = ""
    )
    {
        // The category argument is left out of the printed line, and empty arguments show as empty
        // brackets, e.g. "[]".
        Console.WriteLine(
            $"Track {actionName} from app [{appName}] - parameter [{parameter}] and value [{value}]"
        );
    }
}
