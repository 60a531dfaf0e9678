/*
 * Drives an in-game bug report: Initialize stores defaults and can authenticate a Basecamp object
 * up front, and Report or ReportWithAttachments pass a NativeBugReportInfo to Report_REAL, which
 * gathers attachment paths and text and opens a SubmitForm on its own STA thread. If Initialize
 * never ran, the form shows a player-facing system summary and gets no Basecamp object; otherwise
 * it is filled from a bug template once authentication succeeds. Only one report runs at a time:
 * the form's task is held in _bugReportTask, new reports are dropped while it is set, and the host
 * must poll WaitReportComplete to clear it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

namespace Valvanix.BasecampBugReporter
{
	public static class NativeBasecampReporter
	{
		/// <summary>
		/// Stays null until Initialize runs; Report_REAL takes the system-summary path while it is
		/// null.
		/// </summary>
		private static Basecamp _basecamp;
		private static string _defaultTodo;
		private static string _defaultAssignee;
		private static string _templateFile;
		/// <summary>
		/// Task of the open report form; only Report_REAL sets it and only WaitReportComplete
		/// clears it.
		/// </summary>
		private static Task _bugReportTask;
		/// <summary>
		/// The most recently created form, assigned on the STA thread.
		/// </summary>
		private static SubmitForm _form;

		/// <summary>
		/// Runs action on a new single-threaded-apartment thread, which a Windows Forms message
		/// loop needs. The returned task completes when action returns or faults with its
		/// exception; for the report form, that happens when Application.Run returns after the form
		/// closes.
		/// </summary>
		public static Task StartSTATask(Action action)
		{
			var tcs = new TaskCompletionSource<object>();
			var threadStart = new ThreadStart(() =>
		{
			try
			{
				action();
				tcs.SetResult(null);
			}
			catch (Exception ex) { tcs.SetException(ex); }
		});

			var thread = new Thread(threadStart);
			thread.SetApartmentState(ApartmentState.STA);

			thread.Start();

			return tcs.Task;
		}

		/// <summary>
		/// Strips the four-character \\?\ long-path prefix, so \\?\C:\Game becomes C:\Game; other
		/// paths are returned unchanged, and a null path throws.
		/// </summary>
		public static string CleanNativeDOSPath(string path)
		{
			if (path.StartsWith("\\\\?\\"))
			{
				path = path.Substring(4);
			}
			return path;
		}

		public static void Initialize(string project, bool authOnStartup, string workingDirectory, string defaultTodoList, string defaultAssignee)
		{
			// Sets the process-wide current directory, so the relative BugTemplate.txt is looked
			// up in workingDirectory.
			System.IO.Directory.SetCurrentDirectory(CleanNativeDOSPath(workingDirectory));
			_defaultTodo = defaultTodoList;
			_defaultAssignee = defaultAssignee;
			_templateFile = "BugTemplate.txt";
			_variables = new Dictionary<string, string>();
			_basecamp = new Basecamp(project);
			// Without authOnStartup, authentication waits until the first report, which calls
			// Initialize itself.
			if (authOnStartup)
			{
				_basecamp.Initialize();
			}
		}


		/// <summary>
		/// Polled by the host. Returns true when no report is pending or the pending task has
		/// ended, and clears the task so the next report can start; a faulted task is shown through
		/// AssertDialog before it is cleared.
		/// </summary>
		public static bool WaitReportComplete() 
		{
			if (_bugReportTask == null)
			{
				return true;
			}

			bool res = _bugReportTask.IsCompleted || _bugReportTask.IsCanceled || _bugReportTask.IsFaulted;

			if (_bugReportTask.IsFaulted)
			{
				AssertDialog.HandleAssert("Exception *within* F10", _bugReportTask.Exception.Message, _bugReportTask.Exception.ToString());
			}

			if (res) { _bugReportTask = null; }
			return res; 
		}

		/// <summary>
		/// Returns at once while an earlier form's task is still tracked. Exceptions thrown while
		/// preparing the report go to AssertDialog; exceptions on the form's own thread fault the
		/// task instead.
		/// </summary>
		public static void Report(NativeBugReportInfo bugInfo)
		{
			if (_bugReportTask != null)
			{
				return;
			}

			try
			{
				Report_REAL(bugInfo, null);
			}
			catch (Exception ex)
			{
				AssertDialog.HandleAssert("Exception *within* F10: "+ex.Message, ex.Source, ex.ToString());
			}
		}

		/// <summary>
		/// Like Report but forwards extra attachment paths; Report_REAL changes the list.
		/// </summary>
		public static void ReportWithAttachments(NativeBugReportInfo bugInfo, List<string> attachments)
		{
			if (_bugReportTask != null)
			{
				return;
			}

			try
			{
				Report_REAL(bugInfo, attachments);
			}
			catch (Exception ex)
			{
				AssertDialog.HandleAssert("Exception *within* F10: " + ex.Message, ex.Source, ex.ToString());
			}
		}

		public static void Report_REAL(NativeBugReportInfo bugInfo, List<string> additionalAttachments)
		{
			string[] attachments = new string[] { bugInfo.LogFile, bugInfo.ScreenshotPath, bugInfo.ActiveSaveFilePath, bugInfo.MiniDumpPath, bugInfo.NvidiaAftermathPath };
			if (additionalAttachments != null)
			{
				// The caller's list grows in place: its own entries come first and the five
				// bugInfo paths follow, so with two extra files the log file sits at index 2.
				additionalAttachments.AddRange(attachments);
				attachments = additionalAttachments.ToArray();
			}
			string title = bugInfo.Message;
			string details = bugInfo.DetailMessage;
			bool messageIsPlayerFacing = bugInfo.MessageIsPlayerFacing;

			// Found by value, so the first entry equal to LogFile is the one given MaxLogSize.
			int logIndex = Array.IndexOf(attachments, bugInfo.LogFile);
			string trace = string.Join(Environment.NewLine, new string[] { title, details, bugInfo.StackTrace });
			if (_basecamp == null)
			{
				// !!!HADES BUILD ONLY!!!
				if (!string.IsNullOrEmpty(bugInfo.StackTrace))
				{
					// When a stack trace is present, deletes Profile1.v.sav through Profile4.v.sav
					// from the game's folder under Saved Games; any failure is ignored.
					try
					{
						string saveFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Saved Games"), "Hades");
						for (int i = 1; i <= 4; ++i)
						{
							string bakSavename = "Profile" + i + ".v.sav";
							string bakSavepath = Path.Combine(saveFolder, bakSavename);
							if (File.Exists(bakSavepath))
							{
								File.Delete(bakSavepath);
							}
						}
					}
					catch
					{
						// keep going, best-effort
					}
				}

				string screenshotPath = bugInfo.ScreenshotPath;
				string screenshotMessageLine = "";
				// The screenshot line stays empty unless the file exists.
				if (!String.IsNullOrEmpty(screenshotPath) && File.Exists(screenshotPath))
				{
					string screenshotDir = Path.GetDirectoryName(screenshotPath);
					screenshotMessageLine = String.Format("Screenshot: {0} saved in {1}", Path.GetFileName(screenshotPath), screenshotDir);
				}

				// !!! For Japanese localization
				string infoMessage = "By clicking Submit, you agree to send Valvanix Games this information, your current save data, and the screenshot above.This information will only be used for investigating the reported bug.";
				// Uses the localized notice when the current culture's language is Japanese.
				if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ja")
				{
					infoMessage = "送信ボタンをクリックすると、Valvanix Gamesへ現在のセーブデータ、記載のスクリーンショットを送信することに同意したとみなします。この情報は報告されたバグを調査することにのみ使用されます。";
				}

				// Shown in place of a template. RAM is TotalRam divided by 1024 twice, so
				// 8589934592 shows as 8192.
				string[] systemInfo = new string[]
				{
					infoMessage, "",
					"Version: Release " + bugInfo.BuildNumberString,
					"Renderer: " + bugInfo.RendererInfo,
					"OS: " + Environment.OSVersion,
					"RAM: " + bugInfo.TotalRam/1024/1024,
					"Cores: " + Environment.ProcessorCount,
					"64-bit: " + Environment.Is64BitProcess.ToString(),
					"Region: " + CultureInfo.CurrentCulture,
					"", screenshotMessageLine, trace
				};

				_bugReportTask = StartSTATask(delegate
				{
					// Gets a null Basecamp, unlike the authenticated path below.
					_form = new SubmitForm(null, systemInfo, _defaultTodo, _defaultAssignee)
					{
						AppTitle = bugInfo.AppTitle,
						BuildNumber = bugInfo.BuildNumberString,
						Trace = trace,
						ActiveProfile = bugInfo.ActiveProfile,
						ActiveSaveFilePath = bugInfo.ActiveSaveFilePath,
						UserDataPath = bugInfo.UserDataPath,
						AttachDxDiag = bugInfo.AttachDxDiag,
						AutoSubmit = bugInfo.ShouldAutoSubmit,
						UseJira = bugInfo.UseJira,
						BugInfo = bugInfo
					};
					// !!!HADES BUILD ONLY!!! Custom text in Player log for each submission
					if (!string.IsNullOrEmpty(bugInfo.StackTrace))
					{
						// With a stack trace the form gets fixed help text; otherwise it gets the
						// title only when that is marked player-facing.
						_form.SetMessageTextLines(new string[]
						{
							"[Let us know what was happening here.]",
							"",
							"We're sorry you experienced an error trying to play Hades.  If this issue continues to occur please try the following:",
							"1. Verify the integrity of the game files through the launcher",
							"2. Download and install the latest drivers for your graphics card",
							"3. If none of this helps, see our Technical Support FAQ at support.example/hadesfaq",
							"",
							"If you lose save progress, you may be able to recover it with these steps:",
							"1. Navigate to \\Documents\\Saved Games\\Hades\\",
							"2. Rename Profile1_Temp.sav.bak to Profile1.sav (or Profile1.sav.bak to Profile1.sav); this assumes you use Save Slot 1",
							"",
							"We hope you are able to resolve the issue and thank you for playing.",
							"-- Valvanix Games"
						});
					}
					else if (messageIsPlayerFacing)
					{
						_form.SetMessageText(title);
					}

					for (int i = 0; i < attachments.Length; i++)
					{
						// Only the log file is added with the MaxLogSize limit and the true flag.
						if (i == logIndex)
						{
							_form.AddAttachment(attachments[i], bugInfo.MaxLogSize, true);
						}
						else
						{
							_form.AddAttachment(attachments[i]);
						}
					}
					// Holds this STA thread in the form's message loop until the form closes,
					// which completes the task.
					Application.Run(_form);
				});
				return;
			}

			// Default template: the title (or "Bug Title"), the details, then a Details block with
			// the build number and stack trace.
			string[] template = new string[] { title ?? "Bug Title", details, Environment.NewLine + "Details:" + Environment.NewLine + Environment.NewLine + bugInfo.BuildNumberString + Environment.NewLine + bugInfo.StackTrace };
			if (File.Exists(_templateFile))
			{
				// A template file replaces the default entirely. A non-empty title overwrites its
				// first line, and <BuildNumber>, <LastLuaSeed> and <Trace> are replaced in every
				// line, so "Build <BuildNumber>" with build string 1234 becomes "Build 1234".
				template = File.ReadAllLines(_templateFile);
				if (!string.IsNullOrEmpty(title) && template.Length > 0)
				{
					template[0] = title;
				}

				for (int i = 0; i < template.Length; i++)
				{
					template[i] = template[i].Replace("<BuildNumber>", bugInfo.BuildNumberString);
					template[i] = template[i].Replace("<LastLuaSeed>", bugInfo.LastLuaSeed);
					template[i] = template[i].Replace("<Trace>", trace);
				}
			}

			// Authentication is retried on each report until it succeeds; WaitForInitialization
			// blocks the calling thread until the attempt finishes.
			if (!_basecamp.IsAuthenticated)
			{
                _basecamp.Initialize();
			}
			_basecamp.WaitForInitialization();

			if (_basecamp.IsAuthenticated)
			{
				_bugReportTask = StartSTATask(delegate
				{
					_form = new SubmitForm(_basecamp, template, _defaultTodo, _defaultAssignee)
					{
						AppTitle = bugInfo.AppTitle,
						BuildNumber = bugInfo.BuildNumberString,
						Trace = trace,
						ActiveProfile = bugInfo.ActiveProfile,
						ActiveSaveFilePath = bugInfo.ActiveSaveFilePath,
						UserDataPath = bugInfo.UserDataPath,
						AttachDxDiag = bugInfo.AttachDxDiag,
						AutoSubmit = bugInfo.ShouldAutoSubmit,
						UseJira = bugInfo.UseJira,
						BugInfo = bugInfo
					};
					for (int i = 0; i < attachments.Length; i++)
					{
						if (i == logIndex)
						{
							_form.AddAttachment(attachments[i], bugInfo.MaxLogSize, true);
						}
						else
						{
							_form.AddAttachment(attachments[i]);
						}
					}
					// Only this path starts uploading attachments before the message loop runs.
					_form.UploadAttachments();
					Application.Run(_form);
				});
				return;
			}
			// Shown on the calling thread. _bugReportTask stays null, so the next report tries to
			// authenticate again.
			MessageBox.Show(_basecamp.AuthenticationError ?? "Basecamp is not authenticated", "Not authorized", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		private static Dictionary<string, string> _variables = new Dictionary<string, string>();
	}
}
