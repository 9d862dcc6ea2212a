/*
 * Plain structs that MatomoAnalyzer serializes to JSON for its uadata field. The property names
 * stay lowercase because they become the JSON keys.
 */
using System.Collections.Immutable;

namespace DesktopErrorFinder.Analysis.Model;

internal struct UserAgent
{
    public List<FullVersion> fullVersionList { get; set; }
    public bool mobile { get; set; }

    public string model { get; set; }

    public string platform { get; set; }

    public string platformVersion { get; set; }
}

internal struct FullVersion
{
    public string brand { get; set; }
    public string version { get; set; }
}
