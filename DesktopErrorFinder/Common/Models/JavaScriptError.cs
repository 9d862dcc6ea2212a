namespace DesktopErrorFinder.Common.Models
{
    /// <summary>
    /// An error object from the server-side check.
    /// </summary>
    public class JavaScriptError
    {
        /// <summary>
        /// Short name for why the check failed; JavaScriptErrorReason lists the expected values,
        /// but nothing here restricts the string to them.
        /// </summary>
        public string reason { get; set; }

        /// <summary>
        /// Status code from the server.
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// Response from the server if included.
        /// </summary>
        public string response { get; set; }
    }
}
