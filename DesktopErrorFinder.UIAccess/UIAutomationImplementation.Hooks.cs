/*
 * Part of UIAutomationImplementation that finds an element's parent through the control view
 * walker and installs three WinEvent hooks, for scroll start, scroll end and location change. The
 * hooks are limited to the tracked process and its main window's thread, all report through
 * _winEventDelegate, and their handles are kept in fields.
 */
using System.Diagnostics;
using DescktopErrorFinder.WindowApi;
using Interop.UIAutomationClient;

namespace DesktopErrorFinder.UIAccess
{
    public partial class UIAutomationImplementation
    {
        private IUIAutomationElement? GetParentElement(IUIAutomationElement element)
        {
            return _automationClient.ControlViewWalker.GetParentElement(element);
        }

        /// <summary>
        /// Hooks the start and end of scrolling and location changes on the main window thread of the tracked process.
        /// </summary>
        private void SubscribeToScrollChanged()
        {
            try
            {
                // currentProcessId must hold the tracked process; if it has exited or its window
                // thread cannot be found, the exception is only logged and the hooks stay unset.
                var process = Process.GetProcessById(currentProcessId);
                var threadId = WinHook.GetWindowThread(process.MainWindowHandle);
                _hWinEventHookScrollingStart = WinHook.WinEventHookOne(NativeMethods.SWEH_Events.EVENT_SYSTEM_SCROLLINGSTART, _winEventDelegate, (uint)process.Id, threadId);
                _hWinEventHookScrollingEnd = WinHook.WinEventHookOne(NativeMethods.SWEH_Events.EVENT_SYSTEM_SCROLLINGEND, _winEventDelegate, (uint)process.Id, threadId);
                _hWinEventHookLocationChange = WinHook.WinEventHookOne(NativeMethods.SWEH_Events.EVENT_OBJECT_LOCATIONCHANGE, _winEventDelegate, (uint)process.Id, threadId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to subscribe to scroll changes");
            }
        }
    }
}
