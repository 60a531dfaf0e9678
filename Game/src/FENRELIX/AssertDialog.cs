using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace FENRELIX
{
  public class AssertDialog : Form
  {
    public enum Result
    {
      Ok, IgnoreAlways, Debug, Report, Exit
    }

    [System.Runtime.InteropServices.DllImport("User32")]
    private static extern int SetForegroundWindow(IntPtr hwnd);

    private static readonly System.Collections.Generic.HashSet<string> Ignore = new System.Collections.Generic.HashSet<string>();
    public Result Response { get; set; }

    private System.Diagnostics.StackTrace _stackTrace = null;
    private string _message;
    private string _detailMessage;

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox textboxMessage;
    private System.Windows.Forms.Button buttonIgnore;
    private System.Windows.Forms.Button buttonIgnoreAlways;
    private System.Windows.Forms.Button buttonDebug;
    private System.Windows.Forms.Button buttonExit;
    private System.Windows.Forms.Button buttonReport;
    private System.Windows.Forms.Button copyButton;

    public AssertDialog(string message, string detailMessage, System.Diagnostics.StackTrace trace)
    {
      InitializeComponent();
      _stackTrace = trace;
      _message = message;
      _detailMessage = detailMessage;
      Response = Result.Ok;
      TopMost = true;
    }

    private void AssertDialog_Load(object sender, EventArgs e)
    {
      Icon = System.Drawing.SystemIcons.Error;
      PopulateMessageBox();

      if (!string.IsNullOrWhiteSpace(_message))
        this.Text = _message;

      buttonIgnore.Select();

      // Force foreground
      this.BringToFront();
      try { SetForegroundWindow(this.Handle); } catch { }
    }

    private void PopulateMessageBox()
    {
      System.Diagnostics.StackFrame frame = _stackTrace.GetFrame(0);
      string module = frame.GetMethod().Module.Name;
      string sourceLine = "Unable to load symbols (pdb)";
      string filename = frame.GetFileName();
      if (filename != null)
      {
        sourceLine = string.Format("{0}:{1}{2}                       ({3})", Path.GetFileName(filename), frame.GetFileLineNumber(), Environment.NewLine, Path.GetDirectoryName(filename));
      }

      int lineNumber = frame.GetFileLineNumber();

      System.Text.StringBuilder message = new System.Text.StringBuilder();

      if (!string.IsNullOrWhiteSpace(_message))
      {
        message.AppendFormat("Message:\t        {0}", _message);
        message.AppendLine();
      }
      if (!string.IsNullOrWhiteSpace(_detailMessage))
      {
        message.AppendFormat("Detailed Message: {0}", _detailMessage);
        message.AppendLine();
      }
      message.AppendFormat("Module:           {0}", module);
      message.AppendLine();
      message.AppendFormat("Source:           {0}", sourceLine);
      message.AppendLine();
      message.AppendLine("Stack trace:");
      message.AppendLine(_stackTrace.ToString());
      textboxMessage.Text = message.ToString();
    }

    private void buttonIgnore_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void buttonIgnoreAlways_Click(object sender, EventArgs e)
    {
      Response = Result.IgnoreAlways;
      Close();
    }

    private void buttonDebug_Click(object sender, EventArgs e)
    {
      Response = Result.Debug;
      Close();
    }

    private void buttonExit_Click(object sender, EventArgs e)
    {
      Response = Result.Exit;
      Close();
    }

    private void buttonReport_Click(object sender, EventArgs e)
    {
      Response = Result.Report;
      Close();
    }

#if DEBUG
    [System.Diagnostics.DebuggerHidden]
#endif    // DEBUG
    public static Result HandleAssert(string message, string detailMessage, System.Diagnostics.StackTrace stackTrace)
    {
      System.Diagnostics.StackFrame frame = stackTrace.GetFrame(0);
      string filePath = string.Format("{0}:{1}", frame.GetFileName(), frame.GetFileLineNumber());

      if (Ignore.Contains(filePath))
        return Result.IgnoreAlways;

      System.Diagnostics.Debug.WriteLine(message);
      System.Diagnostics.Debug.WriteLine(detailMessage);
      System.Diagnostics.Debug.WriteLine(stackTrace.ToString());
      System.Diagnostics.Debug.Flush();

      AssertDialog dlg = new AssertDialog(message, detailMessage, stackTrace) { StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen };
      dlg.Size = new System.Drawing.Size((int)(dlg.Size.Width * 2.5f), dlg.Size.Height);
      dlg.ShowDialog();

      dlg.Focus();

      switch (dlg.Response)
      {
        case Result.Debug:
          if (System.Diagnostics.Debugger.IsAttached) 
            System.Diagnostics.Debugger.Break();
          else
             try { System.Diagnostics.Debugger.Launch(); } catch { } // Mono has no debugger to launch
          break;
        case Result.IgnoreAlways:
          Ignore.Add(filePath);
          break;
        case Result.Report:
          break;
        case Result.Exit:
          // Ends the game as Program.Main does: Environment.Exit waits on the render thread under Mono.
          System.Diagnostics.Process.GetCurrentProcess().Kill();
          break;
      }

      return dlg.Response;
    }

    private void copyButton_Click(object sender, EventArgs e)
    {
      Clipboard.SetText(textboxMessage.Text);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.textboxMessage = new System.Windows.Forms.TextBox();
      this.buttonIgnore = new System.Windows.Forms.Button();
      this.buttonIgnoreAlways = new System.Windows.Forms.Button();
      this.buttonDebug = new System.Windows.Forms.Button();
      this.buttonExit = new System.Windows.Forms.Button();
      this.buttonReport = new System.Windows.Forms.Button();
      this.copyButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // textboxMessage
      // 
      this.textboxMessage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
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
      this.buttonIgnore.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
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
      this.buttonIgnoreAlways.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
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
      this.buttonDebug.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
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
      this.buttonExit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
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
      this.buttonReport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.buttonReport.Location = new System.Drawing.Point(12, 302);
      this.buttonReport.Name = "buttonReport";
      this.buttonReport.Size = new System.Drawing.Size(135, 23);
      this.buttonReport.TabIndex = 6;
      this.buttonReport.Text = "&Report";
      this.buttonReport.UseVisualStyleBackColor = true;
      this.buttonReport.Click += new System.EventHandler(this.buttonReport_Click);
      // 
      // copyButton
      // 
      this.copyButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.copyButton.Location = new System.Drawing.Point(153, 302);
      this.copyButton.Name = "copyButton";
      this.copyButton.Size = new System.Drawing.Size(135, 23);
      this.copyButton.TabIndex = 7;
      this.copyButton.Text = "&Copy";
      this.copyButton.UseVisualStyleBackColor = true;
      this.copyButton.Click += new System.EventHandler(this.copyButton_Click);
      // 
      // AssertDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(439, 337);
      this.Controls.Add(this.copyButton);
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
  }
}
