using System.Diagnostics;

namespace FENRELIX
{
    /// <summary>
    /// A destination for bug reports (App.BugReporters). attachments are file paths; the log file
    /// (Log.File) among them is attached as the log.
    /// </summary>
    public interface IBugReporter
    {
        void Report(string message, string detailMessage, StackTrace trace = null, params string[] attachments);
    }
}
