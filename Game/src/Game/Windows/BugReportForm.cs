/*
 * Collects a player's name, email and bug text and sends them as one mail through
 * SparkPostApi.CreateTransmission. Callers fill SystemInfo before SetBugText, because SetBugText
 * reads it at call time, and set AppTitle and PlatformName before a report is sent. Report
 * validates the email on the UI thread, then runs DoReport on a BackgroundWorker. DoReport reads
 * the controls through Invoke because it runs off the UI thread. Success closes the form, while
 * failure shows the innermost exception and keeps the text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using FENRELIX;
using Valvanix.BasecampBugReporter;

namespace Game.Windows
{
  /// <summary>
  /// Player-facing form that e-mails the report text to SupportEmail through SparkPostApi.
  /// </summary>
  public class BugReportForm : Form
  {
    public string SupportUrl = "http://steamcommunity.com/app/462770/discussions/0/1458455461498469145/";
    public string SupportEmail = "support@studio.example";
    public string ContactUrl = "https://www.studio.example/contact/";
    public string AppTitle;
    public string PlatformName;
    /// <summary>
    /// With the empty default, SetBugText appends only two newlines after the report text.
    /// </summary>
    public string[] SystemInfo = new string[] { };

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox bugTextBox;
    private System.Windows.Forms.Button reportButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button forumButton;
    private System.Windows.Forms.RichTextBox messageTextBox;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.TextBox emailBox;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox nameBox;
    private System.Windows.Forms.Label label1;

    public BugReportForm()
    {
      InitializeComponent();
    }

    public void SetMessageText(string messageText)
    {
      messageTextBox.Text = messageText;
    }

    public void SetBugText(string bugText)
    {
      // Each SystemInfo entry becomes its own line in the report box.
      string systemInfo = string.Join(Environment.NewLine, SystemInfo);
      // System info follows a blank line, so it reaches the body but never the title, which is
      // only the first line.
      bugTextBox.Text = bugText + Environment.NewLine + Environment.NewLine + systemInfo;
    }

    private async Task DoReport()
    {
      // Create title.
      string prefix = string.Format("[{0}][{1}]", AppTitle, PlatformName);
      // An empty box gives an empty title, so the subject is just "[AppTitle][PlatformName] ".
      string firstLine = (string)Invoke(new Func<string>(() => bugTextBox.Lines.Length > 0 ? bugTextBox.Lines[0] : ""));

      string title = firstLine;
      // The whole box becomes the body, so the title line and the system info both appear there.
      string message = (string)Invoke(new Func<string>(() => bugTextBox.Text));
      string email = (string)Invoke(new Func<string>(() => emailBox.Text));
      // Each Invoke runs one read on the UI thread and blocks the worker until it returns.
      string name = (string)Invoke(new Func<string>(() => nameBox.Text));

      // Only the display name gets a fallback, because the click handler has already rejected an
      // empty email.
      if(string.IsNullOrWhiteSpace(name))
        name = "Anonymous";

      var transmission = new SparkPostApi.Transmission();
      transmission.Content.From.Email = "pyre@studio.example";
      transmission.Content.From.Name = name;
      // With AppTitle "Game", PlatformName "Win" and first line "Crash on load", the subject is
      // "[Game][Win]Crash on load " with a trailing space.
      transmission.Content.Subject = string.Format("{0}{1} ", prefix, title);
      transmission.Content.Text = message;
      // The sender is fixed, so replies reach the player only through ReplyTo.
      transmission.Content.ReplyTo = email;

      var recipient = new SparkPostApi.Recipient();
      recipient.Address.Email = SupportEmail;
      transmission.Recipients.Add(recipient);

      // Wait for the transmission to finish.
      object[] errors = await SparkPostApi.CreateTransmission(transmission);

      // errors is either null or a list of errors.
      if (errors != null)
        throw new Exception(string.Join(Environment.NewLine, errors));
    }

    private bool ValidateEmail()
    {
      string email = emailBox.Text;
      try
      {
        // MailAddress throws on empty or malformed input, which counts as invalid.
        var addr = new System.Net.Mail.MailAddress(email);
        // The constructor either returns an instance or throws, so reaching this line means the
        // address parsed.
        return addr != null;
      }
      catch (Exception)
      {
        // Failure is reported only through the false return, and the click handler shows the
        // message.
        return false;
      }
    }

    private void reportButton_Click(object sender, EventArgs e)
    {
      if(!ValidateEmail())
      {
        MessageBox.Show(this, "Please enter a valid email address", "Invalid Email", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else
      {
        // This blocks repeat submits while the worker runs; it is re-enabled on both success and
        // failure.
        reportButton.Enabled = false;
        BackgroundWorker worker = new BackgroundWorker();
        worker.DoWork += (s, evt) =>
        {
          try
          {
            // Nothing cancels this source, so Wait blocks until DoReport completes or throws.
            CancellationTokenSource cancel = new CancellationTokenSource();
            // The send runs on the worker thread; Wait rethrows its failure wrapped in an
            // AggregateException.
            DoReport().Wait(cancel.Token);
            evt.Result = "Success";
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex);
            // Result is either the string or the exception, and the completion handler tells them
            // apart by type.
            evt.Result = ex;
          }
        };
        worker.RunWorkerCompleted += (s, evt) =>
        {
          // RunWorkerCompleted runs on the UI thread that started the worker, so controls and
          // Close are used directly here.
          reportButton.Enabled = true;
          if (evt.Result is Exception)
          {
            Exception exception = evt.Result as Exception;
            // This unwraps to the innermost exception so the player sees the real error, not the
            // wrapper's text.
            while (exception.InnerException != null)
              exception = exception.InnerException;

            // SupportEmail is shown so the player can still send the report by hand.
            MessageBox.Show(this, exception.Message + Environment.NewLine + Environment.NewLine + "Apologies, we are unable to automatically report this issue.  Please email us directly at: " + SupportEmail, "Unable to Report", MessageBoxButtons.OK);
          }
          else
          {
            // The form closes only on success, so on failure the typed report is kept.
            Close();
          }
        };
        // The click handler returns at once, so the form stays responsive while the mail is sent.
        worker.RunWorkerAsync();
      }
    }

    private void forumButton_Click(object sender, EventArgs e)
    {
      // Opens the URL with the system's default handler.
      System.Diagnostics.Process.Start(SupportUrl);
    }

    private void messageTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
    {
      // A link that fails to open is only written to the console.
      try
      {
        System.Diagnostics.Process.Start(e.LinkText);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Places the read-only banner at the top, a group with name, email and report boxes below it,
    /// and three buttons along the bottom. The anchors let the group and report box grow with the
    /// window while the buttons stay on the bottom edge. The Close button's Cancel result, together
    /// with CancelButton, lets Escape dismiss the form without sending anything.
    /// </summary>
    private void InitializeComponent()
    {
      this.bugTextBox = new System.Windows.Forms.TextBox();
      this.reportButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.forumButton = new System.Windows.Forms.Button();
      this.messageTextBox = new System.Windows.Forms.RichTextBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.emailBox = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.nameBox = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // bugTextBox
      // 
      this.bugTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.bugTextBox.Location = new System.Drawing.Point(9, 76);
      this.bugTextBox.Multiline = true;
      this.bugTextBox.Name = "bugTextBox";
      this.bugTextBox.Size = new System.Drawing.Size(569, 230);
      this.bugTextBox.TabIndex = 0;
      // 
      // reportButton
      // 
      this.reportButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.reportButton.Location = new System.Drawing.Point(12, 407);
      this.reportButton.Name = "reportButton";
      this.reportButton.Size = new System.Drawing.Size(75, 23);
      this.reportButton.TabIndex = 1;
      this.reportButton.Text = "&Report";
      this.reportButton.UseVisualStyleBackColor = true;
      this.reportButton.Click += new System.EventHandler(this.reportButton_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButton.Location = new System.Drawing.Point(529, 407);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(75, 23);
      this.cancelButton.TabIndex = 2;
      this.cancelButton.Text = "&Close";
      this.cancelButton.UseVisualStyleBackColor = true;
      // 
      // forumButton
      // 
      this.forumButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.forumButton.Location = new System.Drawing.Point(264, 407);
      this.forumButton.Name = "forumButton";
      this.forumButton.Size = new System.Drawing.Size(88, 23);
      this.forumButton.TabIndex = 4;
      this.forumButton.Text = "&Support Forum";
      this.forumButton.UseVisualStyleBackColor = true;
      this.forumButton.Click += new System.EventHandler(this.forumButton_Click);
      // 
      // messageTextBox
      // 
      this.messageTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
        | System.Windows.Forms.AnchorStyles.Right;
      this.messageTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.messageTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
      this.messageTextBox.Location = new System.Drawing.Point(12, 12);
      this.messageTextBox.Name = "messageTextBox";
      this.messageTextBox.ReadOnly = true;
      this.messageTextBox.Size = new System.Drawing.Size(592, 71);
      this.messageTextBox.TabIndex = 5;
      this.messageTextBox.Text = "";
      this.messageTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.messageTextBox_LinkClicked);
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
        | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.groupBox1.Controls.Add(this.emailBox);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.nameBox);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.bugTextBox);
      this.groupBox1.Location = new System.Drawing.Point(12, 89);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(592, 312);
      this.groupBox1.TabIndex = 6;
      this.groupBox1.TabStop = false;
      // 
      // emailBox
      // 
      this.emailBox.Location = new System.Drawing.Point(57, 50);
      this.emailBox.Name = "emailBox";
      this.emailBox.Size = new System.Drawing.Size(521, 20);
      this.emailBox.TabIndex = 4;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(6, 53);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(35, 13);
      this.label2.TabIndex = 3;
      this.label2.Text = "Email:";
      // 
      // nameBox
      // 
      this.nameBox.Location = new System.Drawing.Point(57, 19);
      this.nameBox.Name = "nameBox";
      this.nameBox.Size = new System.Drawing.Size(521, 20);
      this.nameBox.TabIndex = 2;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(6, 22);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(38, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Name:";
      // 
      // BugReportForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new System.Drawing.Size(624, 442);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.messageTextBox);
      this.Controls.Add(this.forumButton);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.reportButton);
      this.Name = "BugReportForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Report a Bug with Pyre";
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
