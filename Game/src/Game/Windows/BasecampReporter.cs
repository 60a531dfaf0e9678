/*
 * Builds a bug report and submits it through a Basecamp form. The constructor keeps the template
 * path and the substitution variables. Report fills each template line with those variables, or
 * uses message, detail and trace when there is no template. It then shows the submit form if
 * authenticated, or an error box if not. An attached log is shut down first and reopened
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valvanix.BasecampBugReporter;

namespace Game.Windows
{
  public class BasecampReporter : FENRELIX.IBugReporter
  {
    Basecamp _basecamp = null;
    Dictionary<string, string> _variables = new Dictionary<string, string>();
    string _defaultTodo = null;
    string _defaultAssignee = null;
    string _templateFile;

    public BasecampReporter(Basecamp basecamp, string templateFile, string defaultTodoList, string defaultAssignee, Dictionary<string, string> variables = null)
    {
      _defaultTodo = defaultTodoList;
      _defaultAssignee = defaultAssignee;
      _basecamp = basecamp;
      // A missing template file sets the path to null, which makes Report use three plain lines.
      _templateFile = Path.GetFullPath(templateFile);
      if (!File.Exists(_templateFile))
        _templateFile = null;
      if (variables != null)
        _variables = variables;
    }
    public void Report(string message, string detailMessage, System.Diagnostics.StackTrace trace = null, params string[] attachments)
    {
      _basecamp.Initialize();

      string[] lines = null;

      if (trace != null)
        _variables["<Trace>"] = string.Join(Environment.NewLine, new string[] { message, detailMessage, trace.ToString() });
      else
        _variables["<Trace>"] = "";


      // Update template.
      if (_templateFile == null)
        lines = new string[] { message, detailMessage, trace != null ? trace.ToString() : "" };
      else
        lines = System.IO.File.ReadAllLines(_templateFile);

      for (int i = 0; i < lines.Length; i++)
      {
        // Every key is replaced in turn. For example, "<Trace>" becomes the message, detail and
        // trace joined by newlines.
        lines[i] = _variables.Aggregate(lines[i], (current, kvp) => current.Replace(kvp.Key, kvp.Value));
      }

      // Shutdown output log.
      int logIndex = Array.IndexOf(attachments, FENRELIX.Log.File);

      // IndexOf gives -1 when the log file is not attached, so the log then stays open.
      bool isLog = logIndex >= 0;
      if (isLog)
      {
        FENRELIX.Log.ShutdownLog();
      }

      _basecamp.WaitForInitialization();
      if (_basecamp.IsAuthenticated)
      {
        SubmitForm form = new SubmitForm(_basecamp, lines, _defaultTodo, _defaultAssignee);
        for (int i = 0; i < attachments.Length; i++)
        {
          // Only the log attachment gets the size cap from ConfigOptions.
          if (i == logIndex)
            form.AddAttachment(attachments[i], FENRELIX.ConfigOptions.BasecampMaxLogSize, true);
          else
            form.AddAttachment(attachments[i]);
        }
        form.UploadAttachments();

        form.TopMost = true;
        // Application.Run blocks until the form closes, so the log reopens only after submission.
        Application.Run(form);
      }
      else
      {
        MessageBox.Show(_basecamp.AuthenticationError ?? "Basecamp is not authenticated", "Not authorized", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      if (isLog)
      {
        // Append mode keeps the entries written before the shutdown.
        FENRELIX.Log.Init(FENRELIX.Log.File, FileMode.Append, FENRELIX.ConfigOptions.OutputWindowLogging);
      }
    }
  }
}
