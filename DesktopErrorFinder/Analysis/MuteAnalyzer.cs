/*
 * An IAnalyzer that discards every event. SystemInformation is only stored, with nothing logged on
 * change.
 */
namespace DesktopErrorFinder.Analysis;

public class MuteAnalyzer : IAnalyzer
{
    public SystemInformation? SystemInformation { get; set; }

    public void TrackEvent(
        string actionName,
        string appName = "",
        string parameter = "",
        string value = "",
        string category = ""
    ) { }
}
