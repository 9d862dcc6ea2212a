// Stand-in for Windows' UI Automation interop (Interop.UIAutomationClient): the screen rectangle it reports.
namespace Interop.UIAutomationClient
{
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
