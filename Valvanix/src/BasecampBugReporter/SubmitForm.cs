using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using System.Net.Http;
using System.Net.Mail;
using System.Linq;
using System.Collections.Generic;
using System.IO.Compression;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace Valvanix.BasecampBugReporter
{
    using SortedBoxList = SortedList<string, CheckBox>;
    using SortedBoxPair = KeyValuePair<string, CheckBox>;

    /// <summary>
    /// Callers set the public properties (AppTitle, BuildNumber, Trace, UserDataPath, ActiveProfile
    /// and the rest) before the form loads. Load reads AppTitle and AutoSubmit, and the Jira path
    /// reads the others only when the report is submitted.
    /// </summary>
    public class SubmitForm : Form
    {
        /// <summary>
        /// Null selects customer mode; the constructor, InitializeUI, UploadAttachments and
        /// SubmitBugReport all branch on it.
        /// </summary>
        private Basecamp _basecamp;
        /// <summary>
        /// One list shared by uploads, the progress timer, the zip builder and both submit paths;
        /// later steps (the dxdiag report, save files, the log) append to it.
        /// </summary>
        private List<AttachmentStatus> _attachmentStatuses;
        /// <summary>
        /// The single image shown in the editor: the first image attachment found, while later
        /// images stay ordinary attachments.
        /// </summary>
        private AttachmentStatus _screenshot;
        /// <summary>
        /// Tag checkboxes keyed by person name, so they iterate alphabetically; only built in
        /// developer mode.
        /// </summary>
        private SortedBoxList _checkBoxes;
        /// <summary>
        /// Used when the assignee combo box has no selection; it falls back to the current Basecamp
        /// user's name.
        /// </summary>
        private string _defaultAssignee;
        /// <summary>
        /// Placeholder put in the report box in customer mode; it is removed again when a subject
        /// is derived from the report lines.
        /// </summary>
        public const string BUG_DETAILS_PROMPT = "[Enter bug details here.]";

        public string UserDataPath { get; set; }
        public string AppTitle { get; set; }
        public string ActiveProfile { get; set; }
        public string ActiveSaveFilePath { get; set; }
        public string Trace { get; set; }
        public string BuildNumber { get; set; }
        /// <summary>
        /// The constructor sets this true; while true, CreateZipOfAttachments runs dxdiag and adds
        /// its text report to the attachments.
        /// </summary>
        public bool AttachDxDiag { get; set; }

        StringBuilderLog _log;

        /// <summary>
        /// Set by an image edit; SubmitBugReport then saves the edited image back over the
        /// screenshot file before anything is sent.
        /// </summary>
        bool _resaveScreenshot;

        /// <summary>
        /// Hand-off fields written by OnNewVideoProcessing and OnNewVideoFound and consumed, then
        /// cleared, by videoTimer_Tick.
        /// </summary>
        string _newVideoProcessingBuffer;
        string _newVideoBuffer;
        /// <summary>
        /// Enabled by UploadAttachments; its own tick turns it off once nothing is left to upload.
        /// </summary>
        System.Windows.Forms.Timer _uploadTimer = new System.Windows.Forms.Timer() { Interval = 125, Enabled = false };
        /// <summary>
        /// Starts enabled, but its Tick handler is only attached in developer mode; it stops after
        /// the first finished video is reported.
        /// </summary>
        System.Windows.Forms.Timer _videoTimer = new System.Windows.Forms.Timer() { Interval = 125, Enabled = true };
        /// <summary>
        /// When true, Load submits straight away, the Jira path fills the name box itself and no
        /// result message box is shown.
        /// </summary>
        public bool AutoSubmit { get; set; }

        /// <summary>
        /// Forces the Jira path even when a Basecamp client is present.
        /// </summary>
        public bool UseJira { get; set; }

        public NativeBugReportInfo BugInfo { get; set; }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RichTextBox reportBox;
        private System.Windows.Forms.Button submitButton;
        private System.Windows.Forms.Button attachButton;
        private System.Windows.Forms.ComboBox assigneeBox;
        private System.Windows.Forms.TextBox attachmentLabel;
        private System.Windows.Forms.ComboBox todolistBox;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolStripProgressBar uploadProgressBar;
        private System.Windows.Forms.OpenFileDialog attachFileDialog;
        private SimpleImageEditor screenshotBox;
        private System.Windows.Forms.GroupBox tagGroupBox;
        private System.Windows.Forms.Button attachVideoButton;
        private System.Windows.Forms.TextBox videoAttachmentTextBox;
        private System.Windows.Forms.ComboBox projectsList;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox emailBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox nameBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.TextBox textBoxSystemInfo;

        /// <summary>
        /// In-memory log guarded by a lock so worker threads and the UI thread can append together;
        /// nothing reaches disk until Flush.
        /// </summary>
        class StringBuilderLog
        {
            System.Text.StringBuilder _log;
            object _lock;
            public string Name { get; internal set; }
            public StringBuilderLog(int capacity)
            {
                _lock = new object();
                lock (_lock)
                {
                    _log = new System.Text.StringBuilder(capacity);
                }
                // A relative name, so Flush writes into the process's current directory;
                // SubmitBugViaBasecamp attaches the file by this same name.
                Name = "BugReporter_DebugLog.txt";

            }
            /// <summary>
            /// str is a composite format string, so any literal brace in it must be doubled or
            /// AppendFormat throws a FormatException.
            /// </summary>
            public void Log(string str, params string[] args)
            {
                lock (_lock)
                {
                    _log.AppendFormat(str, args);
                    _log.Append(Environment.NewLine);
                }
            }

            /// <summary>
            /// Writes the whole buffer and replaces any earlier file, so each flush holds
            /// everything logged so far; write errors are ignored.
            /// </summary>
            public void Flush()
            {
                lock (_lock)
                {
                    try
                    {
                        System.IO.File.WriteAllText(Name, _log.ToString());
                    }
                    catch { }
                }
            }
        }


        /// <summary>
        /// One file to send: its path, size, MIME type and, while uploading, the open stream and
        /// task. The stream's Position doubles as upload progress for uploadTimer_Tick.
        /// </summary>
        class AttachmentStatus
        {
            public string FilePath { get; private set; }
            public string FileName { get => Path.GetFileName(FilePath); }
            public Stream Stream;
            public int FileSize { get; private set; }
            public string ContentType { get; private set; }
            public Task<Attachment> UploadTask;

            /// <summary>
            /// Byte cap where 0 means the whole file; with Tail set, only the last MaxSize bytes
            /// are uploaded or zipped.
            /// </summary>
            public int MaxSize { get; private set; }
            public bool Tail { get; private set; }

            private CancellationTokenSource _source;
            private bool _cancellationInProgress;
            /// <summary>
            /// The path is made absolute so duplicate checks on FilePath compare like with like.
            /// FileInfo.Length throws for a file that doesn't exist, so the file must exist when
            /// this runs.
            /// </summary>
            public AttachmentStatus(string filePath, int maxSize = 0, bool tail = true)
            {
                FilePath = Path.GetFullPath(filePath);
                FileSize = (int)new System.IO.FileInfo(FilePath).Length;
                // MIME type from the file extension; the constructor and AddAttachment test it for
                // an "image/" prefix to pick the screenshot.
                ContentType = MimeMapping.GetMimeMapping(FileName);
                MaxSize = maxSize;
                Tail = tail;
            }

            /// <summary>
            /// The size is read again here because the file can change after construction, as when
            /// the edited screenshot is saved over the original. FileShare.ReadWrite lets the file
            /// be read while another handle still writes to it.
            /// </summary>
            public void Upload(Basecamp basecamp, SubmitForm form)
            {
                try
                {
                    _source = new CancellationTokenSource();
                    FileSize = (int)new System.IO.FileInfo(FilePath).Length;
                    var length = FileSize;
                    Stream = File.Open(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    // Example: FileSize 10000 with MaxSize 4096 gives length 4096 and a seek to
                    // offset 5904, so only the last 4096 bytes are sent; a file smaller than the
                    // cap is sent whole.
                    if (MaxSize != 0 && Tail == true)
                    {
                        length = Math.Min(FileSize, MaxSize);
                        Stream.Seek(-length, SeekOrigin.End);
                    }
                    // The stream stays open here; within this class only CancelUpload closes it.
                    UploadTask = basecamp.UploadAsync(Stream, length, ContentType, _source.Token);
                }
                catch (IOException e)
                {
                    // Only IOException is caught: the failure is logged and no upload task is
                    // started for this file.
                    form._log.Log("IOException occurred in Upload(), file {0}, reason: {1}", FilePath, e.Message);
                }
            }
            /// <summary>
            /// Guards the cancel state so overlapping CancelUpload calls, such as one from an image
            /// edit and one from closing the form, only cancel once.
            /// </summary>
            private object locker = new object();
            /// <summary>
            /// Signals the token, waits for the task to settle while ignoring its outcome, then
            /// closes the stream, disposes the token source and clears UploadTask. With Stream back
            /// to null, a later UploadAttachments call uploads this file again. Being async void,
            /// callers return before this cleanup runs.
            /// </summary>
            public async void CancelUpload()
            {
                lock (locker)
                {
                    if (_cancellationInProgress)
                    {
                        return;
                    }
                    _cancellationInProgress = true;
                    if (UploadTask != null)
                    {
                        try
                        {
                            _source.Cancel();
                        }
                        catch { }
                    }
                    else
                    {
                        return;
                    }
                }
                try
                {
                    // The wait sits outside the lock because a lock cannot span an await;
                    // cancellation or upload exceptions are swallowed.
                    await UploadTask;
                }
                catch (Exception) { }
                lock (locker)
                {
                    UploadTask = null;
                    Stream.Close();
                    Stream = null;
                    _source.Dispose();
                    _source = null;
                    _cancellationInProgress = false;
                }
            }
        }

        /// <summary>
        /// A non-null basecamp gives developer mode, null gives customer mode. template fills the
        /// report box in developer mode but the read-only system info box in customer mode.
        /// Attachment paths that don't exist or are empty are dropped.
        /// </summary>
        public SubmitForm(Basecamp basecamp, string[] template = null, string defaultTodo = null, string defaultAssignee = null, params string[] attachments)
        {
            _log = new StringBuilderLog(4096);

            InitializeComponent();

            AttachDxDiag = true;
            _basecamp = basecamp;

            if (_basecamp != null)
            {
                foreach (var p in _basecamp.Projects)
                {
                    projectsList.Items.Add(p);
                }
                // Changing the selection here raises projectsList_SelectedIndexChanged, which
                // switches the project and runs InitializeUI ahead of the explicit call below.
                projectsList.SelectedIndex = projectsList.Items.IndexOf(_basecamp.CurrentProject);
                // A null or empty defaultAssignee falls back to the signed-in user's name.
                _defaultAssignee = string.IsNullOrEmpty(defaultAssignee) ? _basecamp.Me.Name : defaultAssignee;

                if (template != null)
                {
                    reportBox.Lines = template;
                }
            }
            else
            {
                if (template != null)
                {
                    textBoxSystemInfo.Lines = template;
                }
                reportBox.Lines = new string[] { BUG_DETAILS_PROMPT };
                if (!string.IsNullOrEmpty(defaultAssignee))
                {
                    // In customer mode the defaultAssignee argument pre-fills the reporter name
                    // box instead.
                    nameBox.Text = defaultAssignee;
                }
                // The RAM line is appended after any template text in the system info box.
                AddMemoryInfoToTextBox(textBoxSystemInfo);
            }

            // Runs after _defaultAssignee is set, because InitializeUI selects that name in the
            // assignee box.
            InitializeUI(basecamp, defaultTodo);

            // Keeps only attachment paths that exist and have a nonzero length.
            _attachmentStatuses = new List<AttachmentStatus>();
            foreach (var attachment in attachments)
            {
                if (System.IO.File.Exists(attachment))
                {
                    if (new System.IO.FileInfo(attachment).Length > 0)
                    {
                        _attachmentStatuses.Add(new AttachmentStatus(attachment));
                    }
                }
            }
            _attachmentStatuses = attachments.Where(attachment => System.IO.File.Exists(attachment) && new System.IO.FileInfo(attachment).Length > 0).Select((attachment) => new AttachmentStatus(attachment)).ToList();

            // The first image attachment becomes the editable screenshot; editing it marks it for
            // resave and cancels its running upload.
            if ((_screenshot = _attachmentStatuses.FirstOrDefault(a => a.ContentType.StartsWith("image/"))) != null)
            {
                screenshotBox.LoadImage(_screenshot.FilePath);
                screenshotBox.ImageEdited += new SimpleImageEditor.ImageEditedEventHandler(screenshotBox_ImageEdited);
            }
            // The attachment label lists file names only, separated by commas.
            attachmentLabel.Text = String.Join(",", _attachmentStatuses.Select((a) => a.FileName));


            // In developer mode uploads begin at once; in customer mode this returns immediately
            // and the files travel only in the zip at submit time.
            UploadAttachments();
        }
        /// <summary>
        /// Shifting ullAvailPhys right by 30 turns bytes into whole gibibytes, rounded down, so
        /// 8589934592 bytes becomes 8. The format string places {2} (load percentage) first, then
        /// {1} (GB) and {0} (bytes).
        /// </summary>
        public void AddMemoryInfoToTextBox(TextBoxBase textBox)
        {
            NativeMethods.MEMORYSTATUSEX m = new NativeMethods.MEMORYSTATUSEX();
            NativeMethods.GlobalMemoryStatus(ref m);

            textBox.AppendText(string.Format("RAM usage: {2}% (~{1} GB available or {0} bytes)\r\n", m.ullAvailPhys, m.ullAvailPhys >> 30, m.dwMemoryLoad));
        }
        public void SetMessageText(string message)
        {
            reportBox.Text = message;
        }
        public void SetMessageTextLines(string[] lines)
        {
            reportBox.Lines = lines;
        }

        void InitializeUI(Basecamp basecamp, string defaultTodo)
        {
            if (basecamp == null)
            {
                _log.Log("InitializeUI: Customer-facing bug reporter");
                submitButton.Location = attachButton.Location;
                Controls.Remove(attachVideoButton);
                Controls.Remove(attachmentLabel);
                Controls.Remove(attachButton);
                Controls.Remove(videoAttachmentTextBox);
                Controls.Remove(assigneeBox);
                Controls.Remove(projectsList);
                Controls.Remove(tagGroupBox);
                Controls.Remove(todolistBox);
                return;
            }
            _log.Log("InitializeUI: Developer mode");
            reportBox.Location = new System.Drawing.Point(reportBox.Location.X, richTextBox1.Location.Y - 10);
            reportBox.Height += richTextBox1.Height;
            emailBox.Visible = false;
            nameBox.Visible = false;
            label1.Visible = false;
            label2.Visible = false;
            richTextBox1.Visible = false;

            Controls.Remove(emailBox);
            Controls.Remove(nameBox);
            Controls.Remove(label1);
            Controls.Remove(label2);
            Controls.Remove(textBoxSystemInfo);
            Controls.Remove(richTextBox1);

            // Person names are SortedList keys, so two people with the same name in one project
            // make Add throw an ArgumentException.
            _checkBoxes = new SortedBoxList();
            assigneeBox.Items.Clear();
            foreach (var person in basecamp.People[_basecamp.CurrentProject.Name])
            {
                assigneeBox.Items.Add(person.Name);
                var cb = new CheckBox() { Tag = person, Text = person.Name, AutoSize = true };
                _checkBoxes.Add(cb.Text, cb);
            }

            int startX = tagGroupBox.DisplayRectangle.X + tagGroupBox.Padding.Left;
            int startY = tagGroupBox.DisplayRectangle.Y + tagGroupBox.Padding.Top;
            int maxItemHeight = _checkBoxes.Max((cb) => cb.Value.Height);
            // Rows that fit between startY and the bottom of the box. Example: DisplayRectangle
            // bottom 100, startY 20 and a tallest box of 20 give (100 - 20 - 20) / 20 + 1 = 4
            // rows.
            int numItemsTall = (tagGroupBox.DisplayRectangle.Bottom - startY - maxItemHeight) / maxItemHeight + 1;
            // Columns needed for every box at that row count: 10 boxes over 4 rows gives ceil(2.5)
            // = 3 columns.
            int numColumns = (int)Math.Ceiling(_checkBoxes.Count / (float)numItemsTall);
            // Column width is the even share of the box width, but never narrower than the widest
            // checkbox.
            int hSpace = Math.Max(_checkBoxes.Max((cb) => cb.Value.Width), (tagGroupBox.DisplayRectangle.Width - startX) / numColumns);

            var point = new System.Drawing.Point(startX, startY);
            var yLimit = tagGroupBox.DisplayRectangle.Bottom - maxItemHeight;
            tagGroupBox.Controls.Clear();
            foreach (var pair in _checkBoxes)
            {
                var c = pair.Value;
                c.Location = point;
                tagGroupBox.Controls.Add(c);
                point.Y += maxItemHeight;
                // The next box starts a new column once its Y would reach yLimit, so no box starts
                // within one item height of the bottom.
                if (point.Y >= yLimit)
                {
                    point.X += hSpace;
                    point.Y = startY;
                }
            }

            assigneeBox.SelectedItem = _defaultAssignee ?? basecamp.Me.Name;

            // defaultTodo is selected only when a list has exactly that name; otherwise the first
            // list is picked, and with no lists nothing is selected.
            bool haveDefaultTodo = false;
            todolistBox.Items.Clear();
            foreach (var todoList in basecamp.TodoLists[basecamp.CurrentProject.Name])
            {
                todolistBox.Items.Add(todoList.Name);
                if (todoList.Name == defaultTodo)
                {
                    haveDefaultTodo = true;
                }
            }

            if (defaultTodo != null && haveDefaultTodo)
            {
                todolistBox.SelectedItem = defaultTodo;
            }
            else if (todolistBox.Items.Count > 0)
            {
                todolistBox.SelectedIndex = 0;
            }

            // Attached here, in developer mode only, so neither timer does anything in customer
            // mode.
            _uploadTimer.Tick += uploadTimer_Tick;
            _videoTimer.Tick += videoTimer_Tick;

            // Stays disabled until videoTimer_Tick reports a finished video.
            attachVideoButton.Enabled = false;
        }

        /// <summary>
        /// Lets callers add files after construction; null, empty, absent or zero-length names are
        /// logged and ignored. It starts no upload itself, so UploadAttachments must follow.
        /// maxSize and tail pass through to limit the bytes sent.
        /// </summary>
        public void AddAttachment(string fileName, int maxSize = 0, bool tail = true)
        {
            if (_attachmentStatuses == null)
                _attachmentStatuses = new List<AttachmentStatus>();
            if (string.IsNullOrEmpty(fileName))
            {
                _log.Log("AddAttachment: tried to attach a 'null' filename. Ignoring.");
                return;
            }
            if (!File.Exists(fileName))
            {
                _log.Log("AddAttachment: Failed to attach: '{0}' (file does not exist)", fileName);
                return;
            }

            var f = new FileInfo(fileName);
            if (f.Length <= 0)
            {
                _log.Log("AddAttachment: Failed to attach: '{0}' (file size is less than or equal to 0 bytes)", fileName);
                return;
            }

            var attachment = new AttachmentStatus(fileName, maxSize, tail);
            _attachmentStatuses.Add(attachment);

            // only one image
            if (_screenshot == null && attachment.ContentType.StartsWith("image/"))
            {
                _screenshot = attachment;
                screenshotBox.LoadImage(_screenshot.FilePath);
                screenshotBox.ImageEdited += new SimpleImageEditor.ImageEditedEventHandler(screenshotBox_ImageEdited);
            }

            // text string thing:
            attachmentLabel.Text = String.Join(",", _attachmentStatuses.Select((a) => a.FileName));
        }

        /// <summary>
        /// Cancels any upload still running, and flushes the log after the base handler so the log
        /// is written on every close.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            foreach (var attachment in _attachmentStatuses)
            {
                attachment.CancelUpload();
            }

            base.OnFormClosing(e);
            _log.Flush();
        }

        /// <summary>
        /// An edit makes the upload of the old image useless. The flag makes SubmitBugReport save
        /// the edited image to the same path, and once the cancel has released the stream,
        /// UploadAttachments sends it again.
        /// </summary>
        void screenshotBox_ImageEdited()
        {
            _screenshot.CancelUpload();
            _resaveScreenshot = true;
        }

        /// <summary>
        /// Applies the hand-off paths to the controls on the UI thread. A processing path only
        /// updates the text box; a found path fills the text box, enables the attach button and
        /// stops the timer.
        /// </summary>
        void videoTimer_Tick(object sender, EventArgs e)
        {
            if (_newVideoProcessingBuffer != null)
            {
                videoAttachmentTextBox.Text = "Compressing... " + _newVideoProcessingBuffer;
                _log.Log("VideoTimer tick: begin compressing {0}", _newVideoProcessingBuffer);
                _newVideoProcessingBuffer = null;
            }

            if (_newVideoBuffer != null)
            {
                attachVideoButton.Enabled = true;
                videoAttachmentTextBox.Text = _newVideoBuffer;
                _log.Log("VideoTimer tick: compressed video output = {0}", _newVideoBuffer);
                _newVideoBuffer = null;
                _videoTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Sums file sizes and bytes read over attachments with an open stream; a readable stream
        /// adds its Position and a closed one counts as fully sent. Example: files of 1000 and 3000
        /// bytes, the first at position 500 and the second closed, give 3500 of 4000, shown as
        /// 87.50%.
        /// </summary>
        void uploadTimer_Tick(object sender, EventArgs e)
        {
            long totalLength = 0;
            long totalPosition = 0;

            try
            {
                foreach (var a in _attachmentStatuses)
                {
                    var stream = a.Stream;
                    if (stream != null)
                    {
                        totalLength += a.FileSize;
                        if (stream.CanRead)
                        {
                            totalPosition += stream.Position;
                        }
                        else
                        {
                            totalPosition += a.FileSize;
                        }
                    }
                }

                lock (uploadProgressBar)
                {
                    // hack to make it animate
                    uploadProgressBar.Minimum = 0;
                    // Taking the larger of the two keeps Value within Maximum, which the progress
                    // bar requires.
                    uploadProgressBar.Maximum = (int)Math.Max(totalLength, totalPosition);
                    uploadProgressBar.Value = (int)totalPosition;
                }
            }
            catch
            {

            }
            finally
            {
                // Runs even after an exception above. When nothing is open, or every byte has been
                // read, the label clears and the timer stops until UploadAttachments enables it
                // again.
                if (totalLength > 0 && totalLength != totalPosition)
                {
                    statusLabel.Text = string.Format("Uploading: {0:P2}", ((float)totalPosition / totalLength));
                }
                else
                {
                    statusLabel.Text = "";
                    _uploadTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Picking a file whose full path is already listed does nothing; a new file is listed and,
        /// in developer mode, starts uploading at once.
        /// </summary>
        void attachButton_Click(object sender, EventArgs e)
        {
            attachFileDialog.InitialDirectory = NativeBasecampReporter.CleanNativeDOSPath(Directory.GetCurrentDirectory());
            if (attachFileDialog.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            var newAttachmentPath = Path.GetFullPath(attachFileDialog.FileName);
            if (_attachmentStatuses.FindIndex(a => a.FilePath == newAttachmentPath) >= 0)
            {
                return;
            }

            _attachmentStatuses.Add(new AttachmentStatus(newAttachmentPath));

            attachmentLabel.Text = String.Join(",", _attachmentStatuses.Select((a) => a.FileName));

            UploadAttachments();
        }

        /// <summary>
        /// Only stores the path and logs it; videoTimer_Tick later shows it as "Compressing...".
        /// </summary>
        public void OnNewVideoProcessing(string path)
        {
            _newVideoProcessingBuffer = path;
            _log.Log("OnNewVideoProcessing: {0}", path);
        }

        /// <summary>
        /// Only stores the path and logs it; videoTimer_Tick later puts it in the video box and
        /// enables the attach button.
        /// </summary>
        public void OnNewVideoFound(string path)
        {
            _newVideoBuffer = path;
            _log.Log("OnNewVideoFound: {0}", path);
        }

        /// <summary>
        /// Starts an upload for each entry with no open stream, then enables the progress timer. In
        /// customer mode it does nothing, because files go into the zip at submit time.
        /// </summary>
        public void UploadAttachments()
        {
            // no, let's wait until submission.
            if (_basecamp == null)
            {
                return;
            }
            _log.Log("UploadAttachments: begin");
            foreach (var status in _attachmentStatuses)
            {
                // this is checked on the assumption that we aren't changing the screenshot file.
                if (status.Stream != null)
                {
                    _log.Log("UploadAttachments: skipped {0}!", status.FileName);
                    continue;
                }

                _log.Log("UploadAttachments: uploading {0}", status.FileName);
                status.Upload(_basecamp, this);
            }
            _log.Log("UploadAttachments: end");
            _uploadTimer.Enabled = true;
        }

        /// <summary>
        /// Returns the zip path on success but a plain error message on failure, so callers test
        /// the result with File.Exists before using it. bw must report progress: 0 to 33 while
        /// dxdiag runs and 34 to 66 across the attachments.
        /// </summary>
        public string CreateZipOfAttachments(BackgroundWorker bw, bool includeScreenshot = true)
        {
            // Casting to uint keeps the low 32 bits of the tick count, printed as hexadecimal, so
            // successive calls get different names.
            string name = "BugReport_" + AppTitle + "_" + ((uint)DateTime.Now.Ticks).ToString("X") + ".zip";

            string filename = "";

            string tempPath;
            try
            {
                tempPath = Path.GetTempPath();
            }
            catch
            {
                // Falls back to UserDataPath when the temp path can't be read; if neither names an
                // existing folder, the error message is returned.
                tempPath = UserDataPath;
            }

            if (!Directory.Exists(tempPath))
            {
                return "Could not locate a suitable folder to write into";
            }
            filename = Path.Combine(tempPath, name);

            Process dxdiagExecuting = null;

            try
            {
                if (AttachDxDiag)
                {
                    string dxDiagTempPath = Path.Combine(tempPath, "DxDiag.txt");
                    // An existing DxDiag.txt in the temp folder is reused; otherwise dxdiag's /t
                    // switch writes a fresh text report to that path.
                    if (!File.Exists(dxDiagTempPath))
                    {
                        dxdiagExecuting = System.Diagnostics.Process.Start("dxdiag.exe", "/t \"" + dxDiagTempPath + "\"");

                        int i = 0;

                        // Polls every 250 ms and adds one percent per poll up to 33, so the bar
                        // stops moving after about 8 seconds while dxdiag keeps running.
                        while (!dxdiagExecuting.HasExited)
                        {
                            i++;
                            bw.ReportProgress(Math.Min(i, 33), 100);

                            System.Threading.Thread.Sleep(250);
                            dxdiagExecuting.Refresh();
                        }

                        dxdiagExecuting.WaitForExit();
                    }

                    // The report joins the shared attachment list so the loop below zips it with
                    // the other files.
                    _attachmentStatuses.Add(new AttachmentStatus(dxDiagTempPath));
                }
            }
            catch
            {
                // A failure to start or wait on dxdiag is ignored and the zip is still built.
                dxdiagExecuting = null;
            }

            try
            {
                using (FileStream fs = System.IO.File.Create(filename))
                using (ZipArchive arc = new ZipArchive(fs, ZipArchiveMode.Update))
                {
                    // Progress continues from 33, where the dxdiag phase stopped.
                    int i = 33;
                    foreach (var attachment in _attachmentStatuses)
                    {
                        i++;

                        if (File.Exists(attachment.FilePath))
                        {
                            try
                            {
                                byte[] data = null;
                                using (var fs2 = File.Open(attachment.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    if (attachment.MaxSize != 0 && attachment.Tail == true)
                                    {
                                        fs2.Seek(-Math.Min(attachment.FileSize, attachment.MaxSize), SeekOrigin.End);
                                    }
                                    // Reads from the current offset to the recorded size. With a
                                    // 4096-byte tail cap on a 10000-byte file the read starts at
                                    // 5904 and takes 4096 bytes; without a cap it starts at 0 and
                                    // takes all 10000.
                                    int bytesToRead = attachment.FileSize - (int)fs2.Position;
                                    data = new byte[bytesToRead];
                                    fs2.Read(data, 0, bytesToRead);
                                }
                                // A file with nothing to read gets no zip entry, though progress
                                // is still reported.
                                if (data == null || data.Length == 0)
                                {
                                    continue;
                                }
                                // Each entry is named by the file name only; an error on one file
                                // is ignored and the loop moves on.
                                var e = arc.CreateEntry(attachment.FileName, CompressionLevel.Optimal);
                                _log.Log("Adding {0} to zip file", attachment.FileName);
                                using (var s = e.Open())
                                    s.Write(data, 0, data.Length);
                            }
                            catch
                            {
                            }
                        }
                        bw.ReportProgress(Math.Min(i, 66), 100);
                    }
                    // When asked for, the screenshot is read whole and stored as its own entry
                    // without compression.
                    if (includeScreenshot == true)
                    {
                        if (_screenshot != null)
                        {
                            if (File.Exists(_screenshot.FilePath))
                            {
                                try
                                {
                                    var data = File.ReadAllBytes(_screenshot.FilePath);
                                    if (data == null || data.Length == 0)
                                    {
                                    }
                                    else
                                    {
                                        var e = arc.CreateEntry(_screenshot.FileName, CompressionLevel.NoCompression);
                                        _log.Log("Adding {0} to zip file (no compression)", _screenshot.FileName);
                                        using (var s = e.Open())
                                            s.Write(data, 0, data.Length);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text takes the place of the path; the caller's File.Exists check
                // rejects it.
                return e.ToString();
            }

            return filename;
        }

        /// <summary>
        /// An empty address passes because the field is optional; otherwise an address is valid
        /// when the MailAddress constructor accepts it, and any exception means invalid.
        /// </summary>
        bool ValidateEmail()
        {
            String email = emailBox.Text;
            if (string.IsNullOrEmpty(email))
                return true;

            try
            {
                MailAddress m = new MailAddress(email);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Disables the submit button and report box so a report can't be sent twice; each path
        /// enables them again when it fails. The edited screenshot is saved first, so either path
        /// sends the edited image.
        /// </summary>
        void SubmitBugReport()
        {
            submitButton.Enabled = false;

            if (_resaveScreenshot)
            {
                screenshotBox.SaveImage(_screenshot.FilePath);
            }

            reportBox.Enabled = false;

            if (UseJira || _basecamp == null)
            {
                SubmitBugReportViaJira();
            }
            else
            {
                SubmitBugViaBasecamp();
            }
        }


        private void SubmitBugViaBasecamp()
        {
            _log.Log("SubmitBugViaBasecamp");
            // Flushed before attaching, since AddAttachment ignores a file that doesn't exist or
            // is empty.
            _log.Flush();
            AddAttachment(_log.Name);
            UploadAttachments();

            // Control values are read here on the UI thread and captured for the worker.
            string todoListName = todolistBox.SelectedItem as String;

            string assigneeName = assigneeBox.SelectedItem as String;
            if (string.IsNullOrEmpty(assigneeName))
            {
                assigneeName = _defaultAssignee;
            }

            string[] taggedPeople = _checkBoxes.Where((cb) => cb.Value.Checked).Select((cb) => cb.Value.Text).ToArray();

            var lines = reportBox.Lines;

            var uploadErrors = new List<Exception>();

            var uploadWorker = new BackgroundWorker();
            uploadWorker.DoWork += (object s, DoWorkEventArgs evt) =>
            {
                var attachments = new List<Attachment>(_attachmentStatuses.Count);
                var cts = new CancellationTokenSource();

                for (int i = 0; i < _attachmentStatuses.Count; ++i)
                {
                    var status = _attachmentStatuses[i];

                    if (status.UploadTask == null)
                    {
                        continue;
                    }

                    var task = status.UploadTask;
                    try
                    {
                        task.Wait();
                    }
                    catch (AggregateException)
                    {
                        status.CancelUpload();
                        throw;
                    }

                    // A null result is recorded as an upload error: the task's own exception when
                    // it has one, otherwise a generic message naming the file.
                    if (task.Result != null)
                    {
                        Attachment result = task.Result;
                        result.Name = _attachmentStatuses[i].FileName;
                        _log.Log("Adding attachment: {0}", result.Name);
                        attachments.Add(result);
                    }
                    else if (_attachmentStatuses[i].UploadTask.Exception != null)
                    {
                        uploadErrors.Add(_attachmentStatuses[i].UploadTask.Exception);
                        _log.Log("Upload {0} failed with: " + uploadErrors.Last().Message, _attachmentStatuses[i].FileName);
                    }
                    else
                    {
                        uploadErrors.Add(new Exception("Failed to upload file: " + _attachmentStatuses[i].FileName));
                        _log.Log("Upload {0} failed with: " + uploadErrors.Last().Message, _attachmentStatuses[i].FileName);
                    }
                }

                statusLabel.Text = "Submitting bug...";

                _log.Log("Submitting bug...");

                _basecamp.CreateTodoAsync(todoListName, assigneeName, lines, taggedPeople, attachments.ToArray(), cts.Token).Wait(cts.Token);
            };
            uploadWorker.RunWorkerAsync();
            uploadWorker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs evt) =>
            {
                // Error messages are collected down the InnerException chain so the cause below a
                // wrapper exception is shown too.
                if (evt.Error != null)
                {
                    statusLabel.Text = "Failed!";
                    _uploadTimer.Enabled = false;
                    submitButton.Enabled = true;
                    reportBox.Enabled = true;

                    var message = new StringBuilder();
                    message.AppendLine(evt.Error.Message);
                    Exception inner = evt.Error.InnerException;
                    while (inner != null)
                    {
                        message.AppendLine(inner.Message);
                        inner = inner.InnerException;
                    }
                    MessageBox.Show(message.ToString(), "Failed");
                }
                else
                {
                    if (uploadErrors.Count > 0)
                    {
                        statusLabel.Text = "Partial Success";
                        _uploadTimer.Enabled = false;
                        submitButton.Enabled = true;
                        reportBox.Enabled = true;

                        var message = new StringBuilder();
                        foreach (var error in uploadErrors)
                        {
                            message.AppendLine(error.Message);
                            Exception inner = error.InnerException;
                            while (inner != null)
                            {
                                message.AppendLine(inner.Message);
                                inner = inner.InnerException;
                            }
                        }
                        MessageBox.Show(message.ToString(), "Submitted with Errors");
                    }
                    else
                    {
                        // Full success: the log is written once more and the form closes.
                        _log.Flush();
                        Close();
                    }
                }
            };
        }

        /// <summary>
        /// Builds the issue body from the report, the system info and the contact fields, and
        /// derives a subject from Trace or the report text. A worker creates the Jira issue, then
        /// attaches a zip of the collected files and the screenshot separately. The completion
        /// handler shows the outcome only in interactive customer mode, then always closes the
        /// form.
        /// </summary>
        private void SubmitBugReportViaJira()
        {
            _log.Log("SubmitBugViaJira");
            string emailTextContent = reportBox.Text + Environment.NewLine + Environment.NewLine;

            // Starts at index 1, so the first system info line is left out; blank lines and lines
            // starting with "Screenshot:" are dropped too.
            for (int i = 1; i < textBoxSystemInfo.Lines.Length; ++i)
            {
                string l = textBoxSystemInfo.Lines[i];
                string l2 = l.Trim(new char[] { ' ', '\t', '\n', '\r' });
                if (!l.StartsWith("Screenshot:") && l2.Length > 0)
                {
                    emailTextContent += l + Environment.NewLine;
                }
            }

            if (AutoSubmit)
            {
                nameBox.Text = "Autoplay, running on " + Environment.MachineName;
            }
            // An invalid address stops the submit and enables the controls again so the user can
            // correct it.
            if (!ValidateEmail())
            {
                MessageBox.Show(this,
                    "Please enter a valid email address",
                    "Invalid Email",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
                submitButton.Enabled = true;
                reportBox.Enabled = true;
                return;
            }

            emailTextContent += "Name: " + (string.IsNullOrEmpty(nameBox.Text) ? "Unknown" : nameBox.Text) + Environment.NewLine;
            emailTextContent += "Email: " + emailBox.Text + Environment.NewLine;

            BackgroundWorker emailworker = new BackgroundWorker();
            bool issueCreated = false;

            emailworker.WorkerReportsProgress = true;
            // Raised on the thread that started the worker; each report sets an absolute 0 to 100
            // value, capped at Maximum.
            emailworker.ProgressChanged += (object s, ProgressChangedEventArgs progress) =>
            {
                if (uploadProgressBar != null && !uploadProgressBar.IsDisposed)
                {
                    lock (uploadProgressBar)
                    {
                        uploadProgressBar.Minimum = 0;
                        uploadProgressBar.Maximum = 100;
                        uploadProgressBar.Value = Math.Min(progress.ProgressPercentage, uploadProgressBar.Maximum);
                        _log.Log("Progress bar % updated to: " + uploadProgressBar.Value);
                    }
                }
            };



            // generate subject via report title
            string emailSubject = Trace ?? "";
            emailSubject = emailSubject.Trim();
            // A non-empty Trace is split on CRLF; a single-line trace stays the subject as it is,
            // trimmed.
            if (!(string.IsNullOrEmpty(emailSubject) || emailSubject.Equals(Environment.NewLine)))
            {
                string[] lines = Trace.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                if (lines != null && lines.Length > 1)
                {
                    string reportTitle = "";
                    int index = 0;
                    for (int i = 0; i < lines.Length; ++i)
                    {
                        // Finds the first line with " at " not followed by "0x", which skips
                        // address-only frames; if no line matches, index stays 0.
                        if (Regex.IsMatch(lines[i], " at [^0][^x]")) // Asset/path/file(line): at 0x...
                        {
                            index = i;
                            break;
                        }
                    }
                    // For a Lua frame the title starts at the script file name. Example: in "
                    // foo/bar.lua:12: at x" the scan walks back from the dot over "bar" to the
                    // slash, then steps forward one, giving "bar.lua:12: at x".
                    int last_lua = lines[index].LastIndexOf(".lua:");
                    if (last_lua >= 0) // find bounds
                    {
                        while (last_lua > 0 && (char.IsLetterOrDigit(lines[index][last_lua]) || lines[index][last_lua] == '.'))
                        {
                            last_lua--;
                        }
                        // If the scan runs all the way to index 0, that first character is kept
                        // rather than skipped.
                        if (last_lua > 0)
                        {
                            last_lua++;
                        }
                        reportTitle = lines[index].Substring(last_lua);
                    }
                    else
                    {
                        // Scans from the matched line until a title is found. When a trimmed line
                        // holds " in " or "(0x", the text from index 2 through the space before
                        // that marker is kept and the trimmed first line is appended.
                        for (int i = index; string.IsNullOrEmpty(reportTitle) && i < lines.Length; ++i)
                        {
                            reportTitle = lines[i].TrimStart();
                            var what2 = reportTitle.LastIndexOf(" in ");
                            if (what2 < 0)
                                what2 = reportTitle.LastIndexOf("(0x");
                            if (what2 > 1)
                                reportTitle = reportTitle.Substring(2, what2 - 1) + " " + lines[0].TrimStart();
                        }
                        // With no usable title the first trace line is used as it stands.
                        if (reportTitle.Length == 0)
                        {
                            reportTitle = lines[0];
                        }
                    }


                    // The build number, when set, is put in front of the title.
                    if (!string.IsNullOrEmpty(BuildNumber))
                    {
                        emailSubject = string.Format("{0} {1}", BuildNumber ?? string.Empty, reportTitle);
                    }
                    else
                    {
                        emailSubject = reportTitle;
                    }
                }
            }
            else
            {
                // With no trace, "Empty Message" is swapped for the first report line left
                // non-empty after the prompt is removed. Example: BuildNumber "v1.0" and a line
                // "Crash on load" give "v1.0 - Crash on load".
                emailSubject = BuildNumber + " - Empty Message";
                
                // generating bug title from message
                for (int i = 0; i < reportBox.Lines.Length; i++)
                {
                    var str = reportBox.Lines[i];

                    // Hack to replace prompt text to user on issue submit template
                    str = str.Replace(SubmitForm.BUG_DETAILS_PROMPT, "");

                    if (!String.IsNullOrEmpty(str))
                    {
                        emailSubject = emailSubject.Replace("Empty Message", str);
                        break;
                    }
                }
            }

            // Runs off the UI thread; it collects save files into the attachment list, creates the
            // issue, then uploads the zip and the screenshot, reporting progress through
            // emailworker.
            emailworker.DoWork += (object s, DoWorkEventArgs evt) =>
            {
                _log.Log("Initialize Jira API");
                JiraApi.Initialize();
                _log.Log("START of DoWork");
                StringBuilder jiraContent = new StringBuilder();
                if (string.IsNullOrEmpty(emailTextContent))
                {
                    jiraContent.AppendLine("");
                    jiraContent.AppendLine("<Empty message>");
                    jiraContent.AppendLine("");
                }

                jiraContent.Append(emailTextContent);
                // Subjects of 255 characters or more are cut to their first 254.
                if (emailSubject.Length >= 255)
                {
                    emailSubject = emailSubject.Substring(0, 254);
                }
                _log.Log("Bug Summary: {0}", emailSubject);
                

                // Save, backup and settings files for the active profile, looked up in
                // UserDataPath below.
                string[] attachableFiles = new string[] { ActiveProfile + ".sav", ActiveProfile + ".sav.bak", ActiveProfile + ".sjson", ActiveProfile + ".ctrls" };
                if (!string.IsNullOrEmpty(ActiveSaveFilePath))
                {
                    // A save path whose file name equals the profile's .sav name is not added
                    // here, and only an existing file is.
                    if (!Path.GetFileName(ActiveSaveFilePath).Equals(attachableFiles[0]))
                    {
                        if (File.Exists(ActiveSaveFilePath))
                        {
                            _attachmentStatuses.Add(new AttachmentStatus(ActiveSaveFilePath));
                        }
                    }
                }

                foreach (var curFile in attachableFiles)
                {
                    string path = Path.Combine(UserDataPath, curFile);
                    if (File.Exists(path))
                    {
                        _attachmentStatuses.Add(new AttachmentStatus(path));
                    }
                }

                string versionNumber = BuildNumber;
                // A leading "v" is dropped, so "v1.2.3" is sent as version "1.2.3".
                if (BuildNumber.StartsWith("v"))
                {
                    versionNumber = BuildNumber.Substring(1);
                }

                statusLabel.Text = "Submitting report...";
                string issueType = "Bug";
                JiraApi.CreateIssueResponse createResponse = JiraApi.CreateIssue(emailSubject, jiraContent.ToString(), versionNumber, issueType);
                if (createResponse.Success)
                {
                    _log.Log("No errors creating Jira issue");
                    issueCreated = true;
                    // The screenshot stays out of the zip because it is attached to the issue as
                    // its own file below.
                    string attachmentZip = CreateZipOfAttachments(emailworker, false); // don't include screenshot
                    emailworker.ReportProgress(25, 100);
                    // File.Exists tells a zip path apart from the error text
                    // CreateZipOfAttachments returns on failure.
                    if (File.Exists(attachmentZip))
                    {
                        JiraApi.JiraAttachment[] attachments = JiraApi.AttachFileToIssue(createResponse.Key, attachmentZip);
                        foreach (var a in attachments)
                        {
                            _log.Log("Successfully uploaded: " + a.Filename);
                        }
                    }
                    else
                    {
                        _log.Log("Could not create zip file: " + attachmentZip);
                    }
                    emailworker.ReportProgress(50, 100);
                    if (_screenshot != null)
                    {
                        if (File.Exists(_screenshot.FilePath))
                        {
                            JiraApi.JiraAttachment[] attachments = JiraApi.AttachFileToIssue(createResponse.Key, _screenshot.FilePath);
                            foreach (var a in attachments)
                            {
                                _log.Log("Successfully uploaded: " + a.Filename);
                            }
                        }
                        else
                        {
                            _log.Log("Could not find screenshot at path: " + _screenshot.FilePath);
                        }
                    }
                    emailworker.ReportProgress(100, 100);
                }
                else
                {
                    // When Jira returns no error list, the raw response text is logged instead.
                    foreach (string err in createResponse.Errors)
                    {
                        _log.Log("Jira create issue error: " + err);
                    }
                    if (createResponse.Errors.Length == 0)
                    {
                        _log.Log("Jira create issue error (raw): {0}", createResponse.RawResponseText);
                    }
                }
                emailworker.ReportProgress(100, 100);
            };

            _log.Log("Pre RunWorkerAsync()");
            emailworker.RunWorkerAsync();

            // Disposes the Jira API before reporting; a success or failure message shows only in
            // customer mode, when not cancelled and not auto-submitted.
            emailworker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs evt) =>
            {
                JiraApi.Dispose();
                _log.Log("RunWorkerCompleted");
                if (_basecamp == null && evt.Cancelled == false && AutoSubmit == false)
                {
                    if (issueCreated)
                    {
                        MessageBox.Show(this, "Report sent successfully. Thank you for taking the time.", "Thank You", MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show(this, "The report could not be sent.", "Report Failed", MessageBoxButtons.OK);
                    }
                }
                // A worker exception is only logged; issueCreated then shows whether the issue was
                // made before it was thrown.
                if (evt.Error != null)
                {
                    _log.Log("RunWorkerCompleted with error: {0} {1} {2}", evt.Error.Source, evt.Error.Message, evt.Error.StackTrace);
                }
                _log.Flush();
                // The form closes whatever the outcome, unlike the Basecamp path.
                Close();
            };
        }


        private void submitButton_Click(object sender, EventArgs e)
        {
            SubmitBugReport();
        }

        /// <summary>
        /// Adds the video path shown in the text box unless that full path is already listed,
        /// starts its upload and disables the button until another video is reported.
        /// </summary>
        private void attachVideoButton_Click(object sender, EventArgs e)
        {
            var newAttachmentPath = Path.GetFullPath(videoAttachmentTextBox.Text);
            if (_attachmentStatuses.FindIndex(a => a.FilePath == newAttachmentPath) >= 0)
            {
                _log.Log("Video '{0}' already added to the attachment list", newAttachmentPath);
                return;
            }

            _log.Log("Adding video attachment: {0}", newAttachmentPath);
            _attachmentStatuses.Add(new AttachmentStatus(newAttachmentPath));
            // text string thing:
            attachmentLabel.Text = String.Join(",", _attachmentStatuses.Select((a) => a.FileName));

            UploadAttachments();

            attachVideoButton.Enabled = false;
        }

        private void reportBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Handle Ctrl+V manually to work around a UI bug when Ctrl+V data is not a string.
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.V:
                        try
                        {
                            // Only the "Text" clipboard format is read; if it isn't a string, the
                            // key is still marked handled, so nothing is pasted.
                            var s = Clipboard.GetData("Text") as string;
                            if (!string.IsNullOrEmpty(s))
                            {
                                reportBox.SelectedText = s;
                            }
                            e.Handled = true;
                        }
                        catch (System.Runtime.InteropServices.ExternalException err)
                        {
                            // When the clipboard can't be opened, Handled stays false and the
                            // default paste runs instead.
                            if (_log != null)
                                _log.Log("ExternalException occurred while trying to paste text. Is another process using the clipboard?\n\nMessage: {0}", err.Message);
                        }
                        break;
                }
            }
        }

        private void projectsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender != projectsList)
                return;
            _basecamp.ChangeCurrentProject(projectsList.SelectedItem as Project);
            InitializeUI(_basecamp, null);
        }

        private void SubmitForm_Load(object sender, EventArgs e)
        {
            // Sets the window state to minimized, shows the form, then sets it back to normal.
            WindowState = FormWindowState.Minimized;
            this.Show();
            WindowState = FormWindowState.Normal;

            // No Basecamp, so that means this is the customer version, so just title with this:
            if (_basecamp == null)
            {
                this.Text = AppTitle + " - Bug Reporter";
                // A Japanese UI culture gets the title in Japanese, with AppTitle in upper case.
                if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ja")
                {
                    this.Text = AppTitle.ToUpperInvariant() + "- バグ報告";
                }
            }

            // Auto-submit runs as soon as the form loads, with no user input.
            if (AutoSubmit)
            {
                _log.Log("AutoSubmit was true!");
                SubmitBugReport();
            }

        }

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and applies their layout and text from the form's resources.
        /// groupBox1 holds the report box and contact fields, and layout is suspended until every
        /// control is added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SubmitForm));
            this.reportBox = new System.Windows.Forms.RichTextBox();
            this.submitButton = new System.Windows.Forms.Button();
            this.attachButton = new System.Windows.Forms.Button();
            this.assigneeBox = new System.Windows.Forms.ComboBox();
            this.attachmentLabel = new System.Windows.Forms.TextBox();
            this.todolistBox = new System.Windows.Forms.ComboBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.uploadProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.attachFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.tagGroupBox = new System.Windows.Forms.GroupBox();
            this.attachVideoButton = new System.Windows.Forms.Button();
            this.videoAttachmentTextBox = new System.Windows.Forms.TextBox();
            this.projectsList = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.emailBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nameBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxSystemInfo = new System.Windows.Forms.TextBox();
            this.screenshotBox = new SimpleImageEditor();
            this.statusStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // reportBox
            // 
            resources.ApplyResources(this.reportBox, "reportBox");
            this.reportBox.Name = "reportBox";
            this.reportBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.reportBox_KeyDown);
            // 
            // submitButton
            // 
            resources.ApplyResources(this.submitButton, "submitButton");
            this.submitButton.Name = "submitButton";
            this.submitButton.UseVisualStyleBackColor = true;
            this.submitButton.Click += new System.EventHandler(this.submitButton_Click);
            // 
            // attachButton
            // 
            resources.ApplyResources(this.attachButton, "attachButton");
            this.attachButton.Name = "attachButton";
            this.attachButton.UseVisualStyleBackColor = true;
            this.attachButton.Click += new System.EventHandler(this.attachButton_Click);
            // 
            // assigneeBox
            // 
            resources.ApplyResources(this.assigneeBox, "assigneeBox");
            this.assigneeBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.assigneeBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.assigneeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.assigneeBox.FormattingEnabled = true;
            this.assigneeBox.Name = "assigneeBox";
            this.assigneeBox.Sorted = true;
            // 
            // attachmentLabel
            // 
            resources.ApplyResources(this.attachmentLabel, "attachmentLabel");
            this.attachmentLabel.Name = "attachmentLabel";
            this.attachmentLabel.ReadOnly = true;
            // 
            // todolistBox
            // 
            resources.ApplyResources(this.todolistBox, "todolistBox");
            this.todolistBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.todolistBox.FormattingEnabled = true;
            this.todolistBox.Name = "todolistBox";
            // 
            // statusStrip1
            // 
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel,
            this.uploadProgressBar});
            this.statusStrip1.Name = "statusStrip1";
            // 
            // statusLabel
            // 
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Spring = true;
            // 
            // uploadProgressBar
            // 
            resources.ApplyResources(this.uploadProgressBar, "uploadProgressBar");
            this.uploadProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.uploadProgressBar.Name = "uploadProgressBar";
            this.uploadProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // attachFileDialog
            // 
            resources.ApplyResources(this.attachFileDialog, "attachFileDialog");
            // 
            // tagGroupBox
            // 
            resources.ApplyResources(this.tagGroupBox, "tagGroupBox");
            this.tagGroupBox.Name = "tagGroupBox";
            this.tagGroupBox.TabStop = false;
            // 
            // attachVideoButton
            // 
            resources.ApplyResources(this.attachVideoButton, "attachVideoButton");
            this.attachVideoButton.Name = "attachVideoButton";
            this.attachVideoButton.UseVisualStyleBackColor = true;
            this.attachVideoButton.Click += new System.EventHandler(this.attachVideoButton_Click);
            // 
            // videoAttachmentTextBox
            // 
            resources.ApplyResources(this.videoAttachmentTextBox, "videoAttachmentTextBox");
            this.videoAttachmentTextBox.Name = "videoAttachmentTextBox";
            this.videoAttachmentTextBox.ReadOnly = true;
            // 
            // projectsList
            // 
            resources.ApplyResources(this.projectsList, "projectsList");
            this.projectsList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.projectsList.FormattingEnabled = true;
            this.projectsList.Name = "projectsList";
            this.projectsList.SelectedIndexChanged += new System.EventHandler(this.projectsList_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.richTextBox1);
            this.groupBox1.Controls.Add(this.emailBox);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.nameBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.reportBox);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // richTextBox1
            // 
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Cursor = System.Windows.Forms.Cursors.Default;
            this.richTextBox1.HideSelection = false;
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.TabStop = false;
            // 
            // emailBox
            // 
            resources.ApplyResources(this.emailBox, "emailBox");
            this.emailBox.Name = "emailBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // nameBox
            // 
            resources.ApplyResources(this.nameBox, "nameBox");
            this.nameBox.Name = "nameBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBoxSystemInfo
            // 
            resources.ApplyResources(this.textBoxSystemInfo, "textBoxSystemInfo");
            this.textBoxSystemInfo.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxSystemInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxSystemInfo.Name = "textBoxSystemInfo";
            this.textBoxSystemInfo.ReadOnly = true;
            // 
            // screenshotBox
            // 
            resources.ApplyResources(this.screenshotBox, "screenshotBox");
            this.screenshotBox.Name = "screenshotBox";
            // 
            // SubmitForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.projectsList);
            this.Controls.Add(this.videoAttachmentTextBox);
            this.Controls.Add(this.attachVideoButton);
            this.Controls.Add(this.tagGroupBox);
            this.Controls.Add(this.screenshotBox);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.todolistBox);
            this.Controls.Add(this.attachmentLabel);
            this.Controls.Add(this.assigneeBox);
            this.Controls.Add(this.attachButton);
            this.Controls.Add(this.submitButton);
            this.Controls.Add(this.textBoxSystemInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SubmitForm";
            this.Load += new System.EventHandler(this.SubmitForm_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
