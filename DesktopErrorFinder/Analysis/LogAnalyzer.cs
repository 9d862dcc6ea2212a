/*
 * Implements IAnalyzer by writing each tracked event and each SystemInformation change at Info
 * level to the NLog logger for this class.
 */
using NLog;

namespace DesktopErrorFinder.Analysis;

/*
 * Simple analyzer that will log each event to the currently active logger.
 */
public class LogAnalyzer : IAnalyzer
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private SystemInformation? _systemInformation;

    public SystemInformation? SystemInformation
    {
        get => _systemInformation;
        set
        {
            _systemInformation = value;
            // SystemInformation has no ToString override, so this logs its type name, or an empty
            // string when set to null.
            Logger.Info($"Updated SystemInformation: {value}");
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
        // The category argument is dropped from the message.
        Logger.Info(
            $"Track {actionName} from app [{appName}] - parameter [{parameter}] and value [{value}]"
        );
    }
}
