// Starts the loopback stand-ins for the web services the bug reporter (Valvanix) calls: Basecamp
// on PORT, SparkPost on PORT+1 and Jira on PORT+2, all on 127.0.0.1, until Ctrl+C.
// Usage: mono ServiceStubs.exe [PORT (8480)] [DATA_FOLDER (the folder of this program)]
// DATA_FOLDER holds basecamp.json; Basecamp uploads are written to DATA_FOLDER/basecamp-uploads.
using System;
using System.IO;
using System.Threading;

namespace ServiceStubs
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8480;
			string dataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : AppDomain.CurrentDomain.BaseDirectory);

			var basecamp = new BasecampStub(dataFolder);
			var sparkPost = new SparkPostStub();
			var jira = new JiraStub();
			basecamp.Start(port);
			sparkPost.Start(port + 1);
			jira.Start(port + 2);

			Console.WriteLine("Stand-ins running; point the reporter at them with these appSettings:");
			Console.WriteLine("  <add key=\"BasecampUrl\" value=\"{0}\" />", basecamp.BaseUrl);
			Console.WriteLine("  <add key=\"BasecampAccount\" value=\"{0}\" />", basecamp.Account);
			Console.WriteLine("  <add key=\"BasecampUser\" value=\"(a person's email_address in {0})\" />", Path.Combine(dataFolder, "basecamp.json"));
			Console.WriteLine("  <add key=\"SparkPostEndPoint\" value=\"{0}api/v1/transmissions\" />", sparkPost.BaseUrl);
			Console.WriteLine("  <add key=\"JiraInstanceUrl\" value=\"{0}\" />", jira.BaseUrl);
			Console.WriteLine("Press Ctrl+C to stop.");

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();

			basecamp.Stop();
			sparkPost.Stop();
			jira.Stop();
			return 0;
		}
	}
}
