// Stand-in for the PInvoke methods that the CsWin32 source generator makes on Windows: the generator is not
// served here, and user32 does not exist. Screen metrics come from Windows Forms' primary screen.
using System.Windows.Forms;

namespace Windows.Win32.UI.WindowsAndMessaging
{
    public enum SYSTEM_METRICS_INDEX
    {
        SM_CXSCREEN = 0,
        SM_CYSCREEN = 1,
    }
}

namespace Windows.Win32
{
    using Windows.Win32.UI.WindowsAndMessaging;

    public static class PInvoke
    {
        public static int GetSystemMetrics(SYSTEM_METRICS_INDEX nIndex)
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            return nIndex == SYSTEM_METRICS_INDEX.SM_CXSCREEN ? bounds.Width : bounds.Height;
        }
    }
}
