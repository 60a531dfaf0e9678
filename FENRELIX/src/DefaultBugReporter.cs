/*
 * ReportAsync starts a background task that copies the log at LogPath to ReportRoot\<assembly
 * name>\<timestamp> <MachineName>.txt, creating the folder if needed, and prints how long the copy
 * took. Any exception inside the task is caught and dropped, so the returned task completes
 * normally even when no copy is made.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FENRELIX;

namespace FENRELIX
{
    public partial class DefaultBugReporter : IBugReporter
    {
        public string LogPath;
        public string ReportRoot;
        public string MachineName;

        public Task ReportAsync(string message, string detailMessage, System.Diagnostics.StackTrace trace)
        {
            var task = Task.Factory.StartNew(() =>
            {
                //Attempt to copy the log to the report folder
                try
                {
                    var watch = System.Diagnostics.Stopwatch.StartNew();

                    string processName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                    string dir = Path.Combine(ReportRoot, processName);
                    Directory.CreateDirectory(dir);
                    // The timestamp comes first in the name. File.Copy does not overwrite, so a
                    // second report in the same second fails and is dropped.
                    string fileName = String.Format("{1} {0}.txt", MachineName, DateTime.Now.ToString("yyyy-MM-dd Hmmss"));
                    string path = Path.Combine(dir, fileName);
                    File.Copy(LogPath, path);

                    watch.Stop();
                    System.Console.WriteLine("FileCopy took: " + watch.ElapsedMilliseconds);
                }
                catch (Exception) { }
            });

            return task;
        }
    }
}
