using System.Runtime.InteropServices;

namespace DescktopErrorFinder.WindowApi
{
    /// <summary>
    /// The user32 WinEvent functions (Windows only).
    /// </summary>
    public static class NativeMethods
    {
        public enum SWEH_Events : uint
        {
            EVENT_SYSTEM_FOREGROUND = 0x0003,
            EVENT_SYSTEM_SCROLLINGSTART = 0x0012,
            EVENT_SYSTEM_SCROLLINGEND = 0x0013,
            EVENT_OBJECT_LOCATIONCHANGE = 0x800B
        }

        public enum SWEH_ObjectId : int
        {
            OBJID_WINDOW = 0
        }

        /// <summary>
        /// The callback runs in this process, and events of this process are reported too.
        /// </summary>
        internal const uint WINEVENT_OUTOFCONTEXT = 0x0000;

        [DllImport("user32.dll")]
        internal static extern IntPtr SetWinEventHook(SWEH_Events eventMin, SWEH_Events eventMax, IntPtr hmodWinEventProc,
            WinHook.WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        internal static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    }
}
