using System.Diagnostics;

namespace FENRELIX
{
    public partial class DefaultBugReporter
    {
        /// <summary>
        /// Copies the log into the report folder and waits for the copy; the attachments other
        /// than the log are not kept.
        /// </summary>
        public void Report(string message, string detailMessage, StackTrace trace = null, params string[] attachments)
        {
            ReportAsync(message, detailMessage, trace).Wait();
        }
    }
}
