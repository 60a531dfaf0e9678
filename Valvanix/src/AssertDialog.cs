/*
 * Shows a modal, always-on-top dialog for a failed assertion and returns the button the user
 * chose. HandleAssert builds the dialog, widens it, blocks in ShowDialog and then reads Response,
 * which each button handler sets before closing. The constructor searches the message for a .lua
 * script or .sjson file location; when it finds one it stores it and reveals the jump button,
 * whose handler opens that location in an external editor. On load, the text box is filled with
 * the message, detail, module, source and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

namespace Valvanix
{
	public class AssertDialog : System.Windows.Forms.Form
	{
		static readonly HashSet<string> Ignore = new HashSet<string>();


		private string _stackTrace;
		private string _message;
		private string _detailMessage;
		private string _gotoFileWithLineNumber;

		public enum Result
		{
			Ok,
			IgnoreAlways,
			Debug,
			Report,
			Exit
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox textboxMessage;
		private System.Windows.Forms.Button buttonIgnore;
		private System.Windows.Forms.Button buttonIgnoreAlways;
		private System.Windows.Forms.Button buttonDebug;
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.Button buttonReport;
		private Button sublimeButton;

		/// <summary>
		/// Starts as Ok, so Ignore Once, or closing the window any other way, returns Ok.
		/// </summary>
		public Result Response { get; set; }

		public AssertDialog(string message, string detailMessage, string trace)
		{
			InitializeComponent();

			_stackTrace = trace;
			_message = message ?? "";

			_detailMessage = detailMessage;
			Response = Result.Ok;
			this.TopMost = true;

			// Looks for a drive-rooted path that runs through a Scripts folder to a .lua file with
			// a line number; group 2 holds the script file name without extension.
			Regex hotLink = new Regex(@"\w+:\\([^\\:\d]+\\)+Scripts\\([\w_]+)\.lua:\d+\s?");
			Match match = hotLink.Match(_message);
			if (match.Success) //should end with \r\n\r\n if there was a message at the end, but just in case, added the \s? which will strip out whitespace if there is any
			{
				do
				{
					// A match in Main is skipped. In a do-while, continue jumps to the condition,
					// so if there is no later match the loop ends and the .sjson search below
					// runs.
					if (match.Groups[2].Value.Equals("Main"))
					{
						//this is usually an error from main, the first error which shows the error callstack is more useful
						match = match.NextMatch();
						continue;
					}
					string normalizedClickablePath = "";
					_gotoFileWithLineNumber = Path.Combine(normalizedClickablePath, match.Value);
					sublimeButton.Visible = true; //enables the button if there is a hotlink in the log
					// The first usable .lua location wins, and the .sjson search is not reached.
					return;
				}
				while (match.Success);
			}

			// Matches a drive-rooted .sjson path followed by a line number, optionally written as
			// "ln 12", and optionally a column. For example "C:\a\b.sjson:ln 12:3" is stored as
			// "C:\a\b.sjson:12:3".
			hotLink = new Regex(@"\w+:\\.*\.sjson:(ln\s*)?\d+(:\d+)?");
			match = hotLink.Match(_message);
			if (match.Success) //should end with \r\n\r\n if there was a message at the end, but just in case, added the \s? which will strip out whitespace if there is any
			{
				_gotoFileWithLineNumber = Regex.Replace(match.Value, @"ln\s*", "");	// remove the [ln ] after the colon if present (for VSCode)
				sublimeButton.Visible = true; //enables the button if there is a hotlink in the log
			}
		}

		private void AssertDialog_Load(object sender, EventArgs e)
		{
			Icon = System.Drawing.SystemIcons.Error;

			PopulateMessageBox();

			if (!string.IsNullOrWhiteSpace(_message))
			{
				this.Text = _message;
			}

			buttonIgnore.Select();

			BringToFront();
			// A failure to bring the window to the foreground is ignored; the dialog still shows.
			try { SetForegroundWindow(this.Handle); } catch { }
		}

		private void PopulateMessageBox()
		{
			// Message:			18:50:08.50> main[20c].C 2 Boot(2/3): 31f0
			// Detailed Message: NULL
			// Module: StimWindowPC.exe
			// Source: unable to load symbols (pdb)
			// Offset: 00001F7D
			// Function:
			// Line:
			// File:
			// Stack Trace:

			var module = string.Empty;
			var source = @"Unable to load symbols (pdb)";
			var sb = new System.Text.StringBuilder();
			if (!string.IsNullOrWhiteSpace(_message))
			{
				// Message and detail lines are left out when empty or whitespace; the module,
				// source and stack trace lines are always written.
				sb.AppendFormat("Message:\t        {0}", _message);
				sb.AppendLine();
			}
			if (!string.IsNullOrWhiteSpace(_detailMessage))
			{
				sb.AppendFormat("Detailed Message: {0}", _detailMessage);
				sb.AppendLine();
			}
			sb.AppendFormat("Module:           {0}", module);
			sb.AppendLine();
			sb.AppendFormat("Source:           {0}", source);
			sb.AppendLine();
			sb.AppendLine("Stack trace:");
			sb.AppendLine(_stackTrace);

			textboxMessage.Text = sb.ToString();
		}

		private void buttonIgnore_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void buttonIgnoreAlways_Click(object sender, System.EventArgs e)
		{
			Response = Result.IgnoreAlways;
			Close();
		}

		private void buttonDebug_Click(object sender, System.EventArgs e)
		{
			Response = Result.Debug;
			Close();
		}

		private void buttonExit_Click(object sender, System.EventArgs e)
		{
			Response = Result.Exit;
			Close();
		}

		private void buttonReport_Click(object sender, EventArgs e)
		{
			Response = Result.Report;
			Close();
		}

		[DllImport("User32")]
		static extern int SetForegroundWindow(IntPtr hwnd);

		public static Result HandleAssert(string message, string detailMessage, string trace)
		{
			AssertDialog assertDialog = new AssertDialog(message, detailMessage, trace) { StartPosition = FormStartPosition.CenterScreen } ;
			// Keeps the designed height and makes the width 2.5 times the designed width.
			assertDialog.Size = new System.Drawing.Size((int)(assertDialog.Size.Width * 2.5f), assertDialog.Size.Height);
			// Blocks until a button handler or the window closes it; Response is read only after
			// that.
			assertDialog.ShowDialog();
			assertDialog.Focus();
			return assertDialog.Response;
		}

		private void sublimeButton_Click(object sender, EventArgs e)
		{
			try
			{
				// If the editor is not at this fixed path under Program Files, the user is told to
				// install it and nothing is launched.
				string sublPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Sublime Text 3", "subl.exe"); //sublime can end up in different folders depending on the installer used, so if it isn't found just point to the download link
				if (!File.Exists(sublPath))
				{
					System.Windows.Forms.MessageBox.Show("Sublime Text 3 is not installed on your machine. Please download and install it from here: https://www.sublimetext.com/3", "Install Sublime Text");
					return;
				}

				// Quotes are stripped from the location and the whole value is wrapped in one
				// pair, so it reaches the editor as a single argument; a null location becomes an
				// empty quoted argument.
				ProcessStartInfo startInfo = new ProcessStartInfo()
				{
					FileName = sublPath,
					Arguments = "\"" + (_gotoFileWithLineNumber ?? "").Replace("\"", "") + "\"",
					CreateNoWindow = true,
					WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
				};
				// Any failure to start the process is swallowed, and the dialog stays open.
				System.Diagnostics.Process.Start(startInfo);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.textboxMessage = new System.Windows.Forms.TextBox();
			this.buttonIgnore = new System.Windows.Forms.Button();
			this.buttonIgnoreAlways = new System.Windows.Forms.Button();
			this.buttonDebug = new System.Windows.Forms.Button();
			this.buttonExit = new System.Windows.Forms.Button();
			this.buttonReport = new System.Windows.Forms.Button();
			this.sublimeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textboxMessage
			// 
			this.textboxMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textboxMessage.Location = new System.Drawing.Point(12, 12);
			this.textboxMessage.Multiline = true;
			this.textboxMessage.Name = "textboxMessage";
			this.textboxMessage.ReadOnly = true;
			this.textboxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textboxMessage.Size = new System.Drawing.Size(415, 252);
			this.textboxMessage.TabIndex = 0;
			this.textboxMessage.WordWrap = false;
			// 
			// buttonIgnore
			// 
			this.buttonIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonIgnore.Location = new System.Drawing.Point(12, 270);
			this.buttonIgnore.Name = "buttonIgnore";
			this.buttonIgnore.Size = new System.Drawing.Size(135, 23);
			this.buttonIgnore.TabIndex = 2;
			this.buttonIgnore.Text = "&Ignore Once";
			this.buttonIgnore.UseVisualStyleBackColor = true;
			this.buttonIgnore.Click += new System.EventHandler(this.buttonIgnore_Click);
			// 
			// buttonIgnoreAlways
			// 
			this.buttonIgnoreAlways.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonIgnoreAlways.Location = new System.Drawing.Point(153, 270);
			this.buttonIgnoreAlways.Name = "buttonIgnoreAlways";
			this.buttonIgnoreAlways.Size = new System.Drawing.Size(135, 23);
			this.buttonIgnoreAlways.TabIndex = 3;
			this.buttonIgnoreAlways.Text = "Ignore &Always";
			this.buttonIgnoreAlways.UseVisualStyleBackColor = true;
			this.buttonIgnoreAlways.Click += new System.EventHandler(this.buttonIgnoreAlways_Click);
			// 
			// buttonDebug
			// 
			this.buttonDebug.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDebug.Location = new System.Drawing.Point(294, 270);
			this.buttonDebug.Name = "buttonDebug";
			this.buttonDebug.Size = new System.Drawing.Size(135, 23);
			this.buttonDebug.TabIndex = 4;
			this.buttonDebug.Text = "&Debug";
			this.buttonDebug.UseVisualStyleBackColor = true;
			this.buttonDebug.Click += new System.EventHandler(this.buttonDebug_Click);
			// 
			// buttonExit
			// 
			this.buttonExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonExit.Location = new System.Drawing.Point(294, 302);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(135, 23);
			this.buttonExit.TabIndex = 5;
			this.buttonExit.Text = "&Exit";
			this.buttonExit.UseVisualStyleBackColor = true;
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// buttonReport
			// 
			this.buttonReport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonReport.Location = new System.Drawing.Point(12, 302);
			this.buttonReport.Name = "buttonReport";
			this.buttonReport.Size = new System.Drawing.Size(135, 23);
			this.buttonReport.TabIndex = 6;
			this.buttonReport.Text = "&Report";
			this.buttonReport.UseVisualStyleBackColor = true;
			this.buttonReport.Click += new System.EventHandler(this.buttonReport_Click);
			// 
			// sublimeButton
			// 
			this.sublimeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.sublimeButton.Location = new System.Drawing.Point(154, 302);
			this.sublimeButton.Name = "sublimeButton";
			this.sublimeButton.Size = new System.Drawing.Size(134, 23);
			this.sublimeButton.TabIndex = 7;
			this.sublimeButton.Text = "&Jump to Error";
			this.sublimeButton.UseVisualStyleBackColor = true;
			this.sublimeButton.Visible = false;
			this.sublimeButton.Click += new System.EventHandler(this.sublimeButton_Click);
			// 
			// AssertDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(439, 337);
			this.Controls.Add(this.sublimeButton);
			this.Controls.Add(this.buttonReport);
			this.Controls.Add(this.buttonExit);
			this.Controls.Add(this.buttonDebug);
			this.Controls.Add(this.buttonIgnoreAlways);
			this.Controls.Add(this.buttonIgnore);
			this.Controls.Add(this.textboxMessage);
			this.Name = "AssertDialog";
			this.Text = "Assert failed!";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.AssertDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
