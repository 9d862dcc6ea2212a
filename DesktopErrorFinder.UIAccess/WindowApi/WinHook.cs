namespace DescktopErrorFinder.WindowApi
{
    /// <summary>
    /// WinEvent hooks for one event of one process and thread, through user32 (Windows only).
    /// </summary>
    public static class WinHook
    {
        public delegate void WinEventDelegate(IntPtr hWinEventHook, NativeMethods.SWEH_Events eventType, IntPtr hWnd,
            NativeMethods.SWEH_ObjectId idObject, long idChild, uint dwEventThread, uint dwmsEventTime);

        public static IntPtr WinEventHookOne(NativeMethods.SWEH_Events eventType, WinEventDelegate callback, uint idProcess, uint idThread)
        {
            return NativeMethods.SetWinEventHook(eventType, eventType, IntPtr.Zero, callback, idProcess, idThread,
                NativeMethods.WINEVENT_OUTOFCONTEXT);
        }

        public static bool WinEventUnhook(IntPtr hWinEventHook)
        {
            return NativeMethods.UnhookWinEvent(hWinEventHook);
        }

        /// <summary>
        /// The thread that created the window.
        /// </summary>
        public static uint GetWindowThread(IntPtr hWnd)
        {
            return NativeMethods.GetWindowThreadProcessId(hWnd, out _);
        }

        /// <summary>
        /// The process that created the window.
        /// </summary>
        public static uint GetWindowThreadProcessId(IntPtr hWnd)
        {
            NativeMethods.GetWindowThreadProcessId(hWnd, out var processId);
            return processId;
        }
    }
}
