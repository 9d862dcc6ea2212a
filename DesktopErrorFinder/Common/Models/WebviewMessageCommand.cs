/*
 * Lists seven command names, numbered from OnServer as 0 to CheckForPaidSubscription as 6.
 */
namespace DesktopErrorFinder.Common.Models
{
    public enum WebviewMessageCommand
    {
        OnServer,
        OnLocal,
        OnSuccess,
        OnError,
        IgnoreRule,
        AddToDictionary,
        CheckForPaidSubscription
    }
}
