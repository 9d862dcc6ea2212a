namespace DesktopErrorFinder.Common.Models
{
    /// <summary>
    /// Carried by Error and WebviewMessage; nothing here reads their members.
    /// </summary>
    public class Rule { }

    public class Fix { }

    public class CoreUser { }

    public class CoreLanguageVariants { }

    public class IgnoreRule { }
}
