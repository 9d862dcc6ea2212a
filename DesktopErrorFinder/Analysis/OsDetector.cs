namespace DesktopErrorFinder.Analysis;

internal static class OsDetector
{
    /// <summary>
    /// Returns a client-hints style platform version mapped from the Windows build number, "0.0.0"
    /// for anything not reporting major version 10.
    /// </summary>
    internal static string GetPlatformVersion()
    {
        if (Environment.OSVersion.Version.Major != 10)
        {
            return "0.0.0";
        }
        // Arms are checked top to bottom, so higher build thresholds must stay before lower ones;
        // e.g. build 19045 matches the 19041 arm and yields "10.0.0".
        return Environment.OSVersion.Version.Build switch
        {
            >= 22621 => "15.0.0", //windows 11 22h2
            >= 22000 => "13.0.0", //windows 11
            >= 19041 => "10.0.0", //windows 10 20h1
            >= 18362 => "8.0.0", //windows 10 19h1
            >= 17763 => "7.0.0", //windows 10 1809
            >= 17134 => "6.0.0", //windows 10 1803
            >= 16299 => "5.0.0", //windows 10 1709
            >= 15063 => "4.0.0", //windows 10 1703
            >= 14393 => "3.0.0", //windows 10 1607
            >= 10586 => "2.0.0", //windows 10 1511
            >= 10240 => "1.0.0", //windows 10
            _ => "0.0.0"
        };
    }
}
