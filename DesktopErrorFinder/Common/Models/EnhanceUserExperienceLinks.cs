/*
 * One editor's upper-case process name, as Constants fills it.
 */
namespace DesktopErrorFinder.Common.Models
{
    public class EnhanceUserExperienceLinks
    {
        public string ProcessName { get; set; }
    }
}
