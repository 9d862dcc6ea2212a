namespace DesktopErrorFinder.Analysis;

/**
 * This class encapsulates information such as an anonymous unique user id, next to the used application version.
 */
public class SystemInformation
{
    /// <summary>
    /// Both values are stored as given; no check for null or empty.
    /// </summary>
    public SystemInformation(string uid, string applicationVersion)
    {
        Uid = uid;
        ApplicationVersion = applicationVersion;
    }

    /// <summary>
    /// init-only, so the id cannot change after construction; swap the whole object to update it.
    /// </summary>
    public string Uid { get; init; }
    public string ApplicationVersion { get; init; }
}
