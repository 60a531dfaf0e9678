// Stands in for the Basecamp HTTP API (version 1, JSON) that the bug reporter's client
// Valvanix.BasecampBugReporter.Basecamp calls: sign-in, people, projects, to-do lists, uploads, to-dos
// and their comments. Plain stand-in: requests under /ACCOUNT/api/v1/ are accepted for the account of
// the data file when the basic user name is a person's e-mail address (that person is "me"); the
// password is not checked. People, projects and to-do lists come from basecamp.json in the data
// folder. Uploads are written to basecamp-uploads/ there; to-dos are kept in memory. Both can be
// listed back: GET attachments.json and GET projects/ID/todos.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
	/// <summary>
	/// Answers Basecamp requests. The caller is the person whose email_address equals the basic
	/// user name; any path outside ACCOUNT/api/v1, or an unknown user, gets 401. The method and the
	/// rest of the path pick a route, which runs under one lock on _todos. A to-do can only be
	/// commented on after it is created in the same run, and a comment's attachment tokens must
	/// come from an earlier upload, or the comment gets 422.
	/// </summary>
	public class BasecampStub : LoopbackServer
	{
		private readonly JObject _data;
		private readonly string _uploadFolder;
		private readonly List<JObject> _uploads = new List<JObject>();
		private readonly List<JObject> _todos = new List<JObject>();
		/// <summary>
		/// To-dos and comments share this one counter, which starts at 1. Both live only in memory,
		/// so they restart with every run, unlike the real service, where they are kept.
		/// </summary>
		private int _nextId = 1;

		public string Account { get { return (string)_data["account"]; } }

		public BasecampStub(string dataFolder)
		{
			_data = JObject.Parse(File.ReadAllText(Path.Combine(dataFolder, "basecamp.json")));
			_uploadFolder = Path.Combine(dataFolder, "basecamp-uploads");
		}

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			var segments = request.Url.AbsolutePath.Trim('/').Split('/');
			var me = _data["people"].FirstOrDefault(p => (string)p["email_address"] == BasicUser(request));
			if (segments.Length < 4 || segments[0] != Account || segments[1] != "api" || segments[2] != "v1" || me == null)
			{
				Reply(response, 401, "HTTP Basic: Access denied.");
				return;
			}

			var route = request.HttpMethod + " " + string.Join("/", segments.Skip(3));
			var project = segments.Length > 5 && segments[3] == "projects"
				? _data["projects"].FirstOrDefault(p => (string)p["id"] == segments[4])
				: null;
			lock (_todos)
			{
				if (route == "GET people/me.json")
				{
					ReplyJson(response, 200, me);
				}
				else if (route == "GET projects.json")
				{
					ReplyJson(response, 200, _data["projects"].Select(p => new { id = p["id"], name = p["name"] }));
				}
				else if (route == "POST attachments.json")
				{
					ReplyJson(response, 200, new { token = Upload(request) });
				}
				else if (route == "GET attachments.json")
				{
					ReplyJson(response, 200, _uploads);
				}
				else if (project != null && segments.Length == 6 && segments[5] == "accesses.json" && request.HttpMethod == "GET")
				{
					ReplyJson(response, 200, _data["people"].Where(p => project["people"].Any(id => (long)id == (long)p["id"])));
				}
				else if (project != null && segments.Length == 6 && segments[5] == "todolists.json" && request.HttpMethod == "GET")
				{
					ReplyJson(response, 200, project["todolists"]);
				}
				else if (project != null && segments.Length == 6 && segments[5] == "todos.json" && request.HttpMethod == "GET")
				{
					ReplyJson(response, 200, _todos.Where(t => (long)t["project_id"] == (long)project["id"]));
				}
				else if (project != null && segments.Length == 8 && segments[5] == "todolists" && segments[7] == "todos.json" && request.HttpMethod == "POST")
				{
					var list = project["todolists"].FirstOrDefault(l => (string)l["id"] == segments[6]);
					if (list == null)
					{
						Reply(response, 404, "No such to-do list");
						return;
					}
					ReplyJson(response, 201, CreateTodo(JObject.Parse(ReadText(request)), project, list, me));
				}
				else if (project != null && segments.Length == 8 && segments[5] == "todos" && segments[7] == "comments.json" && request.HttpMethod == "POST")
				{
					var todo = _todos.FirstOrDefault(t => (string)t["id"] == segments[6] && (long)t["project_id"] == (long)project["id"]);
					if (todo == null)
					{
						Reply(response, 404, "No such to-do");
						return;
					}
					var comment = CreateComment(JObject.Parse(ReadText(request)), me);
					if (comment == null)
					{
						ReplyJson(response, 422, new { error = "Unknown attachment token" });
						return;
					}
					((JArray)todo["comments"]).Add(comment);
					ReplyJson(response, 201, comment);
				}
				else
				{
					Reply(response, 404, "Not found");
				}
			}
		}

		/// <summary>Writes the body to the upload folder and returns its token.</summary>
		private string Upload(HttpListenerRequest request)
		{
			var token = Guid.NewGuid().ToString("N");
			var path = Path.Combine(_uploadFolder, token);
			Directory.CreateDirectory(_uploadFolder);
			var bytes = ReadBytes(request);
			File.WriteAllBytes(path, bytes);
			_uploads.Add(new JObject { ["token"] = token, ["content_type"] = request.ContentType, ["byte_size"] = bytes.Length, ["path"] = path });
			return token;
		}

		private JObject CreateTodo(JObject posted, JToken project, JToken list, JToken me)
		{
			var todo = new JObject
			{
				["id"] = _nextId++,
				["project_id"] = project["id"],
				["todolist_id"] = list["id"],
				["todolist"] = list["name"],
				["content"] = posted["content"],
				["creator"] = me.DeepClone(),
				["assignee"] = null,
				["comments"] = new JArray()
			};
			var assigneeId = posted["assignee"] != null ? (string)posted["assignee"]["id"] : null;
			var assignee = _data["people"].FirstOrDefault(p => (string)p["id"] == assigneeId);
			if (assignee != null)
			{
				todo["assignee"] = new JObject { ["id"] = assignee["id"], ["type"] = "Person", ["name"] = assignee["name"] };
			}
			_todos.Add(todo);
			return todo;
		}

		/// <summary>The comment to store, or null when an attachment names an unknown upload.</summary>
		private JObject CreateComment(JObject posted, JToken me)
		{
			var attachments = new JArray();
			foreach (var a in (JArray)posted["attachments"] ?? new JArray())
			{
				var upload = _uploads.FirstOrDefault(u => (string)u["token"] == (string)a["token"]);
				if (upload == null)
				{
					return null;
				}
				attachments.Add(new JObject { ["token"] = a["token"], ["name"] = a["name"], ["content_type"] = upload["content_type"], ["byte_size"] = upload["byte_size"] });
			}
			return new JObject
			{
				["id"] = _nextId++,
				["content"] = posted["content"],
				["creator"] = me.DeepClone(),
				["subscribers"] = posted["subscribers"] ?? new JArray(),
				["attachments"] = attachments
			};
		}
	}
}
