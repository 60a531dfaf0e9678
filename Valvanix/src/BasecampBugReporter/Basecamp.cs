using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valvanix.BasecampBugReporter
{
	/// <summary>
	/// Client of the Basecamp HTTP API (version 1, JSON) that bug reports are filed to. Requests go to
	/// Url + Account + "/api/v1/" with basic sign-in as User:Password. These four come from the
	/// appSettings BasecampUrl, BasecampAccount, BasecampUser and BasecampPassword, and a program can
	/// set them before Initialize. Sign-in loads the account's projects, and the people and to-do
	/// lists of the chosen project; they are keyed by project name.
	/// </summary>
	public class Basecamp
	{
		public static string Url { get; set; } = ConfigurationManager.AppSettings["BasecampUrl"];
		public static string Account { get; set; } = ConfigurationManager.AppSettings["BasecampAccount"];
		public static string User { get; set; } = ConfigurationManager.AppSettings["BasecampUser"];
		public static string Password { get; set; } = ConfigurationManager.AppSettings["BasecampPassword"];

		private readonly string _projectName;
		private readonly object _lock = new object();
		private HttpClient _client;
		private Task _initTask;

		public bool IsAuthenticated { get; private set; }
		/// <summary>Why the last sign-in failed, or null.</summary>
		public string AuthenticationError { get; private set; }
		public Person Me { get; private set; }
		public List<Project> Projects { get; private set; }
		public Project CurrentProject { get; private set; }
		public Dictionary<string, List<Person>> People { get; private set; }
		public Dictionary<string, List<TodoList>> TodoLists { get; private set; }

		/// <summary>
		/// project names the project that reports go to at first.
		/// </summary>
		public Basecamp(string project)
		{
			_projectName = project;
			Projects = new List<Project>();
			People = new Dictionary<string, List<Person>>();
			TodoLists = new Dictionary<string, List<TodoList>>();
		}

		/// <summary>
		/// Starts signing in on a pool thread and returns. Does nothing while a sign-in is running or
		/// once one has succeeded; after a failure it tries again.
		/// </summary>
		public void Initialize()
		{
			lock (_lock)
			{
				if (IsAuthenticated || (_initTask != null && !_initTask.IsCompleted))
				{
					return;
				}
				AuthenticationError = null;
				_initTask = Task.Run(() => SignInAsync());
			}
		}

		/// <summary>
		/// Blocks until the sign-in started by Initialize has ended either way; returns at once if none
		/// was started.
		/// </summary>
		public void WaitForInitialization()
		{
			Task task;
			lock (_lock)
			{
				task = _initTask;
			}
			if (task != null)
			{
				task.Wait();
			}
		}

		private async Task SignInAsync()
		{
			try
			{
				if (string.IsNullOrEmpty(Url) || string.IsNullOrEmpty(Account))
				{
					AuthenticationError = "Basecamp is not set up: BasecampUrl and BasecampAccount are missing from the appSettings";
					return;
				}

				var client = new HttpClient();
				client.BaseAddress = new Uri(Url.TrimEnd('/') + "/" + Account.Trim('/') + "/api/v1/");
				var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(User + ":" + Password));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
				client.DefaultRequestHeaders.UserAgent.ParseAdd("ValvanixBugReporter/1.0");
				_client = client;

				Me = await GetAsync<Person>("people/me.json").ConfigureAwait(false);
				Projects = await GetAsync<List<Project>>("projects.json").ConfigureAwait(false);
				var project = Projects.FirstOrDefault(p => p.Name == _projectName);
				if (project == null)
				{
					AuthenticationError = string.Format("Basecamp project '{0}' not found in account {1}", _projectName, Account);
					return;
				}
				await LoadProjectAsync(project).ConfigureAwait(false);
				CurrentProject = project;
				IsAuthenticated = true;
			}
			catch (Exception ex)
			{
				AuthenticationError = "Basecamp sign-in failed: " + ex.GetBaseException().Message;
			}
		}

		/// <summary>
		/// Makes project the one reports go to, loading its people and to-do lists the first time.
		/// </summary>
		public void ChangeCurrentProject(Project project)
		{
			if (project == null || project == CurrentProject)
			{
				return;
			}
			if (!People.ContainsKey(project.Name) || !TodoLists.ContainsKey(project.Name))
			{
				LoadProjectAsync(project).GetAwaiter().GetResult();
			}
			CurrentProject = project;
		}

		private async Task LoadProjectAsync(Project project)
		{
			People[project.Name] = await GetAsync<List<Person>>(string.Format("projects/{0}/accesses.json", project.Id)).ConfigureAwait(false);
			TodoLists[project.Name] = await GetAsync<List<TodoList>>(string.Format("projects/{0}/todolists.json", project.Id)).ConfigureAwait(false);
		}

		/// <summary>
		/// Sends length bytes of stream, from its current position, as a new upload. The stream is
		/// closed when the upload ends. The answer's token identifies the file to CreateTodoAsync.
		/// </summary>
		public async Task<Attachment> UploadAsync(Stream stream, int length, string contentType, CancellationToken token)
		{
			using (var content = new StreamContent(stream))
			{
				content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
				content.Headers.ContentLength = length;
				using (var response = await _client.PostAsync("attachments.json", content, token).ConfigureAwait(false))
				{
					return JsonConvert.DeserializeObject<Attachment>(await ReadAsync(response, "attachments.json").ConfigureAwait(false));
				}
			}
		}

		/// <summary>
		/// Files a to-do on the current project's list todoListName: the first line is its title, and
		/// a comment on it carries the other lines and the attachments and notifies taggedPeople. An
		/// assignee name that matches nobody leaves the to-do unassigned.
		/// </summary>
		public async Task CreateTodoAsync(string todoListName, string assigneeName, string[] lines, string[] taggedPeople, Attachment[] attachments, CancellationToken token)
		{
			var project = CurrentProject;
			var todoList = TodoLists[project.Name].FirstOrDefault(t => t.Name == todoListName);
			if (todoList == null)
			{
				throw new InvalidOperationException(string.Format("Basecamp project '{0}' has no to-do list '{1}'", project.Name, todoListName));
			}
			var people = People[project.Name];
			var assignee = people.FirstOrDefault(p => p.Name == assigneeName);
			if (assignee == null && Me != null && Me.Name == assigneeName)
			{
				assignee = Me;
			}

			var todo = new JObject { ["content"] = lines.Length > 0 ? lines[0] : "" };
			if (assignee != null)
			{
				todo["assignee"] = new JObject { ["id"] = assignee.Id, ["type"] = "Person" };
			}
			var created = await PostAsync(string.Format("projects/{0}/todolists/{1}/todos.json", project.Id, todoList.Id), todo, token).ConfigureAwait(false);

			var comment = new JObject
			{
				["content"] = string.Join("\n", lines.Skip(1)),
				["attachments"] = new JArray(attachments.Select(a => new JObject { ["token"] = a.Token, ["name"] = a.Name })),
				["subscribers"] = new JArray(people.Where(p => taggedPeople.Contains(p.Name)).Select(p => p.Id))
			};
			await PostAsync(string.Format("projects/{0}/todos/{1}/comments.json", project.Id, (long)created["id"]), comment, token).ConfigureAwait(false);
		}

		private async Task<T> GetAsync<T>(string path)
		{
			using (var response = await _client.GetAsync(path).ConfigureAwait(false))
			{
				return JsonConvert.DeserializeObject<T>(await ReadAsync(response, path).ConfigureAwait(false));
			}
		}

		private async Task<JObject> PostAsync(string path, JObject body, CancellationToken token)
		{
			using (var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"))
			using (var response = await _client.PostAsync(path, content, token).ConfigureAwait(false))
			{
				return JObject.Parse(await ReadAsync(response, path).ConfigureAwait(false));
			}
		}

		/// <summary>
		/// The body of a successful answer; any other status throws with the status and body.
		/// </summary>
		private static async Task<string> ReadAsync(HttpResponseMessage response, string path)
		{
			var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				throw new HttpRequestException(string.Format("Basecamp answered {0} {1} to {2}: {3}", (int)response.StatusCode, response.ReasonPhrase, path, body.Trim()));
			}
			return body;
		}
	}
}
