/*
 * An editor's process name and a check flag, false unless set.
 */
namespace DesktopErrorFinder.Common.Models
{
    public class SupportedProcess
    {
        public string ProcessName { get; set; }
        public bool IsAllowToCheck { get; set; }
    }
}
