/*
 * Analyzer contract: a settable SystemInformation plus TrackEvent, whose optional arguments
 * default to empty strings.
 */
namespace DesktopErrorFinder.Analysis;

public interface IAnalyzer
{
    SystemInformation? SystemInformation { get; set; }

    void TrackEvent(
        string actionName,
        string appName = "",
        string parameter = "",
        string value = "",
        string category = ""
    );
}
