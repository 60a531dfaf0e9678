namespace Valvanix.BasecampBugReporter
{
	/// <summary>
	/// What the game hands NativeBasecampReporter.Report about a bug: the texts, the files to attach
	/// and the machine and build details shown on the submit form. Null paths are skipped.
	/// </summary>
	public class NativeBugReportInfo
	{
		/// <summary>Title of the report; shown as the form text when MessageIsPlayerFacing.</summary>
		public string Message;
		public string DetailMessage;
		public string StackTrace;
		public bool MessageIsPlayerFacing;

		public string AppTitle;
		public string BuildNumberString;
		/// <summary>Replaces &lt;LastLuaSeed&gt; in BugTemplate.txt.</summary>
		public string LastLuaSeed;
		public string RendererInfo;
		/// <summary>Physical memory in bytes.</summary>
		public ulong TotalRam;

		public string LogFile;
		/// <summary>Only the last MaxLogSize bytes of LogFile are sent; 0 sends all of it.</summary>
		public int MaxLogSize;
		public string ScreenshotPath;
		public string MiniDumpPath;
		public string NvidiaAftermathPath;

		public string ActiveProfile;
		public string ActiveSaveFilePath;
		public string UserDataPath;

		public bool AttachDxDiag;
		/// <summary>The form submits as soon as it has loaded, with no input.</summary>
		public bool ShouldAutoSubmit;
		/// <summary>Send developer reports to Jira instead of Basecamp.</summary>
		public bool UseJira;
	}
}
