/*
 * Declares two reason values, AbortError and ConnectionError, numbered 0 and 1.
 */
namespace DesktopErrorFinder.Common.Models
{
    public enum JavaScriptErrorReason
    {
        AbortError,
        ConnectionError
    }
}
