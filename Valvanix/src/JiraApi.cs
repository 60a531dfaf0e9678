/*
 * Wraps Jira's REST API v3 with one shared, pre-authenticated HttpClient and a small model of the
 * Atlassian document format, which Jira uses for issue descriptions. Initialize must run before
 * any request method, and Dispose leaves the client null until Initialize runs again. Every call
 * blocks on the async HttpClient methods, reads the whole body, disposes the response and
 * deserializes the JSON with Newtonsoft.Json. Creating an issue turns plain text into a document
 * tree, and reading an issue turns the tree back into text. Attachments go up as multipart
 * uploads, either one file or one upload per file inside a zip, and come down into the temp
 * folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using System.IO.Compression;

namespace Valvanix
{
	/// <summary>
	/// Root of an Atlassian document, serialized as the issue's "description" field, whose
	/// top-level nodes sit in Content.
	/// </summary>
	public class AtlassianDocument
	{
		[JsonProperty("version")]									public int Version = 1;
		[JsonProperty("type")]										public string Type = "doc";
		[JsonProperty("content")]									public List<AtlassianDocumentNode> Content = new List<AtlassianDocumentNode>();

		/// <summary>
		/// Puts the whole text into one paragraph and turns each line into a text node followed by
		/// a hard break. A run of empty lines adds at most one extra break after text, or two at
		/// the very start. For example "a\n\nb" gives a, break, break, b, break, which reads back
		/// as "a\n\nb\n". An empty string gives a document with no content.
		/// </summary>
		public static AtlassianDocument CreateFromPlainText(string plainText)
		{
			AtlassianDocument document = new AtlassianDocument();
			var lines = plainText.Split('\n');
			if (!string.IsNullOrEmpty(plainText) && lines.Length > 0)
			{
				var paragraph = document.AppendParagraph();
				int consecutiveLineBreaks = 0;
				for (int i = 0; i < lines.Length; i++)
				{
					// Trim also removes the '\r' left by "\r\n" line endings.
					string line = lines[i].Trim();
					if (line.Length == 0)
					{
						// The counter starts at 1 after text, so the first empty line adds one
						// break and later empty lines add none until text resets it.
						for (; consecutiveLineBreaks < 2; consecutiveLineBreaks++)
						{
							paragraph.AddInlineContentHardBreak();
						}
					}
					else
					{
						paragraph.AddInlineContentText(line);
						paragraph.AddInlineContentHardBreak();//wrap whe a single \n is found
						consecutiveLineBreaks = 1;
					}
				}
			}
			return document;
		}

		/// <summary>
		/// Walks the top-level nodes in order and appends their text to one shared builder.
		/// </summary>
		public string ConvertToPlainText()
		{
			StringBuilder sb = new StringBuilder();
			foreach (var node in Content)
			{
				node.ConvertToPlainText(sb);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Adds an empty paragraph to the end of Content and returns it so callers can fill it in.
		/// </summary>
		public AtlassianDocumentNode AppendParagraph()
		{
			var paragraph = new AtlassianDocumentNode("paragraph");
			Content.Add(paragraph);
			return paragraph;
		}
	}
	/// <summary>
	/// One node of the tree, which can be a block such as a paragraph or an inline such as text or
	/// a break. The constructor decides which of Content and Marks exist, and null lists are left
	/// out of the JSON.
	/// </summary>
	public class AtlassianDocumentNode
	{
		[JsonProperty("type")]										public string Type;
		[JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]	public List<AtlassianDocumentNode> Content;
		[JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)] 		public string Text;
		[JsonProperty("marks", NullValueHandling = NullValueHandling.Ignore)] 		public List<AtlassianDocumentNodeMark> Marks;

		public AtlassianDocumentNode(string type)
		{
			Type = type;
			// These types keep both lists null, so they serialize as just their type.
			if (type == "emoji" || type == "hardBreak" || type == "mention")
			{
				return;///inline do not have contents
			}

			if (type == "text")
			{
				// Text nodes get an empty marks list, so the JSON carries "marks": [] and no
				// content list.
				Marks = new List<AtlassianDocumentNodeMark>();
				return;
			}
			Content = new List<AtlassianDocumentNode>();
		}

		/// <summary>
		/// Needs a node whose Content list the constructor created, such as a paragraph. On a text
		/// or hardBreak node Content is null and Add throws.
		/// </summary>
		public void AddInlineContentText(string text)
		{
			AtlassianDocumentNode node = new AtlassianDocumentNode("text");
			node.Text = text;
			Content.Add(node);
		}

		public void AddInlineContentHardBreak()
		{
			AtlassianDocumentNode node = new AtlassianDocumentNode("hardBreak");
			Content.Add(node);
		}

		/// <summary>
		/// Breaks become '\n', text nodes add their Text and every other node recurses into its
		/// children. Nodes with no Content, such as emoji or mention, add nothing.
		/// </summary>
		public void ConvertToPlainText(StringBuilder builder)
		{
			switch (Type)
			{
				case "hardBreak":
					builder.Append('\n');
					break;
				case "text":
					builder.Append(this.Text);
					break;
				default:
					if (Content == null)
					{
						break;
					}
					foreach (var child in Content)
					{
						child.ConvertToPlainText(builder);
					}
					break;
			}
		}
	}
	/// <summary>
	/// Formatting mark on a text node, with its optional attributes left out of the JSON when null.
	/// </summary>
	public class AtlassianDocumentNodeMark
	{
		[JsonProperty("type")] 										public string Type;
		[JsonProperty("attrs", NullValueHandling = NullValueHandling.Ignore)]	public Dictionary<string, string> Attributes;
		public AtlassianDocumentNodeMark(string type)
		{
			this.Type = type;
		}
	}

	public class JiraApi
	{
		//the token never expires, a new one has to be created if it gets revoked or if the account gets logged out because of too frequent requests
		private const string BOTS_USERNAME =						"bots@tracker.example";
		private const string BOTS_API_TOKEN =						"YOUR_API_TOKEN"; //this works only for the bots account, which is needed to see bug reports made by others
		private const string BOTS_JIRA_ID =							"YOUR_BOT_ACCOUNT_ID";
		/// <summary>
		/// Read once from the JiraInstanceUrl app setting when the class is first used, with the
		/// fallback used if the setting is absent.
		/// </summary>
		public static string JIRA_INSTANCE_URL =					System.Configuration.ConfigurationManager.AppSettings["JiraInstanceUrl"] ?? "https://tracker.example";
		private const string HADES_TRACKER_JIRA_PROJECT_ID =		"10006"; //this is the id for Hades Knowledge Tracker, notice that it isn't hardcoded by the name, this is just watch out for the ids, as of the moment this was coded there are two Hades projects (6 and 10006) and the right one is the latter
		private const string EXAMPLE_BUG_REPORT =
@"Diam ut venenatis tellus in metus vulputate. Lobortis feugiat vivamus at augue eget arcu dictum. Eu sem integer vitae justo eget magna fermentum iaculis eu. Tempus quam pellentesque nec nam aliquam sem et.

Version: Release v0.XXXXX
Ornare quam viverra orci sagittis eu volutpat. Nisi vitae suscipit tellus mauris a diam maecenas sed enim. 
OS: Magna etiam tempor orci eu lobortis
RAM: 32703
Cores: 99
64-bit: True
Region: en-US
RAM usage: 24% ( ~24 GB available or 25836122112 bytes)
Name: Eros
Email: reporter@mail.example
";

		/// <summary>
		/// Shared by every request and null until Initialize runs. Calling any request method
		/// before Initialize, or after Dispose, throws.
		/// </summary>
		static HttpClient s_client;
		public static void Initialize()
		{
			// Sets the protocol for the whole process, not only this client.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			s_client = new HttpClient();
			s_client.BaseAddress = new Uri(JIRA_INSTANCE_URL);

			// Basic auth is the Base64 of "username:token", and it is sent on every request as a
			// default header.
			var raw = BOTS_USERNAME + ":" + BOTS_API_TOKEN;
			var basicAuthH = Convert.ToBase64String(Encoding.ASCII.GetBytes(raw)); //without authorization it'll return error 401
			s_client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicAuthH);
		}

		public static void Dispose()
		{
			s_client.Dispose();
			s_client = null;
		}

		/// <summary>
		/// GETs a list of all exiting jira field ids. this is useful for debugging and for initial setup
		/// </summary>
		/// <returns>json, raw response</returns>
		public static string GetFields()
		{
			// The relative path is resolved against BaseAddress set in Initialize.
			var request = new HttpRequestMessage(HttpMethod.Get, "/rest/api/3/field");
			var taskPost = s_client.SendAsync(request);
			taskPost.Wait();
			// Result blocks until the request finishes, and the body must be read before the
			// response is disposed below.
			var taskReadToEnd = taskPost.Result.Content.ReadAsStringAsync();
			taskReadToEnd.Wait();
			var rawResponse = taskReadToEnd.Result;
			taskPost.Result.Dispose();
			return rawResponse;
		}

		/// <summary>
		/// Gets a single issue's details based on its id or key
		/// </summary>
		public static GetIssueResponse GetIssue(string issueIdOrKey)
		{
			string rawResponse = "";

			// The id or key is appended to the path as given, without escaping.
			var request = new HttpRequestMessage(HttpMethod.Get, "/rest/api/3/issue/" + issueIdOrKey);

			var taskPost = s_client.SendAsync(request);
			taskPost.Wait();
			var taskReadToEnd = taskPost.Result.Content.ReadAsStringAsync();
			taskReadToEnd.Wait();
			rawResponse = taskReadToEnd.Result;
			taskPost.Result.Dispose();
			// On failure Jira returns errorMessages, which fills Errors and makes Success false.
			// RawResponseText keeps the body either way for logging.
			var getIssueResp = JsonConvert.DeserializeObject<GetIssueResponse>(rawResponse);
			getIssueResp.RawResponseText = rawResponse;
			return getIssueResp;
		}

		/// <summary>
		/// Gets a file contents of a file attachment from a GetIssue fields.attachment
		/// </summary>
		public static string DownloadAttachmentFromIssue(JiraAttachment attachment)
		{
			// Only the file-name part of Filename is kept, so the file always lands directly in
			// the temp folder. File.Create overwrites any earlier download with the same name.
			string filepath = Path.GetTempPath() + Path.GetFileName(attachment.Filename);
			// content holds the attachment's absolute download URL, which HttpClient uses as is
			// instead of combining it with BaseAddress.
			var request = new HttpRequestMessage(HttpMethod.Get, attachment.content);
			var taskPost = s_client.SendAsync(request);
			taskPost.Wait();
			var taskReadStream = taskPost.Result.Content.ReadAsStreamAsync();
			taskReadStream.Wait();
			using (var fileStream = File.Create(filepath))
			{
				taskReadStream.Result.CopyTo(fileStream);
			}
			taskPost.Result.Dispose();
			return filepath;
		}

		/// <summary>
		/// Creates a single new issue, logs a bug in other words
		/// </summary>
		public static CreateIssueResponse CreateIssue(string issueSummary, string bugText, string buildNumber, string bugType)
		{
			// Truncation happens before line breaks are stripped, so a 205-character summary with
			// two newlines ends up 198 characters long.
			if (issueSummary.Length > 200) { issueSummary = issueSummary.Substring(0, 200); } //summaries should be concise, so 200 char limit. Jira actually has a hard 254 char limit, but don't want to push it
			issueSummary = issueSummary.Replace("\r", "");
			issueSummary = issueSummary.Replace("\n", "");
			// The anonymous object's property names become the JSON keys, so they must match
			// Jira's field names exactly. The description is the document tree built from bugText,
			// and the build number is sent in customfield_10093.
			var newBug = new
			{
				update = new { },
				fields = new
				{
					summary = issueSummary,
					assignee = new { id = BOTS_JIRA_ID }, //assign it to the bots account
					project = new { id = HADES_TRACKER_JIRA_PROJECT_ID }, //reporting only for Hades
					issuetype = new { name = bugType }, //issuetype is record-specific, so it's best to just set it in .json config file. there can be up to 10 issuetypes per project
					description = AtlassianDocument.CreateFromPlainText(bugText),
					priority = new { name = "Low"}, //make sure there's an option named "Low" otherwise this won't work
					customfield_10093 = buildNumber
				}
			};
			var request = new HttpRequestMessage(HttpMethod.Post, "/rest/api/3/issue");
			var jsonBody = JsonConvert.SerializeObject(newBug);
			request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
			var taskPost = s_client.SendAsync(request);
			taskPost.Wait();
			var taskReadToEnd = taskPost.Result.Content.ReadAsStringAsync();
			taskReadToEnd.Wait();
			string rawResponse = taskReadToEnd.Result;
			taskPost.Result.Dispose();
			var createIssueResp = JsonConvert.DeserializeObject<CreateIssueResponse>(rawResponse);
			createIssueResp.RawResponseText = rawResponse;
			return createIssueResp;
		}

		/// <summary>
		/// Base for all parsed responses; RawResponseText is filled in after deserialization, not
		/// from the JSON.
		/// </summary>
		public class JiraResponse
		{
			[JsonProperty("errorMessages")]	public string[] Errors;
			public string RawResponseText;
			/// <summary>
			/// True whenever errorMessages was absent from the response.
			/// </summary>
			public bool Success => Errors == null;
		}
		public class CreateIssueResponse : JiraResponse
		{
			[JsonProperty("id")]										public long   Id;
			[JsonProperty("key")]										public string Key;
			[JsonProperty("self")]										public string self;
		}

		public class SerachForIssuesResponse : JiraResponse
		{
			public long startAt;
			public long maxResults;
			public long total;
			[JsonProperty("issues")] public GetIssueResponse[] issues;
		}

		/// <summary>
		/// Searches for issues matching a jql query, returning a single page of results
		/// </summary>
		/// <param name="jqlQuery">the jql query</param>
		/// <param name="pageIndex">zero based page index</param>
		/// <param name="perPage">number of issues per page</param>
		public static SerachForIssuesResponse SearchForIssues(string jqlQuery, int pageIndex, int perPage)
		{
			// Only summary and status are requested, so each returned issue's fields has neither
			// attachments nor a description. startAt counts issues, not pages: page 2 at 50 per
			// page starts at 100.
			var search = new
			{
				fields = new string[] { "summary", "status" },
				jql = jqlQuery,
				startAt = pageIndex * perPage,
				maxResults = perPage,
				fieldsByKeys = true
			};
			var request = new HttpRequestMessage(HttpMethod.Post, "/rest/api/3/search");
			var jsonBody = JsonConvert.SerializeObject(search);
			request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
			var taskPost = s_client.SendAsync(request);
			taskPost.Wait();
			var taskReadToEnd = taskPost.Result.Content.ReadAsStringAsync();
			taskReadToEnd.Wait();
			string rawResponse = taskReadToEnd.Result;
			taskPost.Result.Dispose();
			var resp = JsonConvert.DeserializeObject<SerachForIssuesResponse>(rawResponse);
			resp.RawResponseText = rawResponse;
			return resp;
		}

		public class JiraFields
		{
			/// <summary>
			/// Filled only when the request asks for attachment and description, which GetIssue's
			/// plain GET does.
			/// </summary>
			[JsonProperty("attachment")]						public JiraAttachment[] attachments;
			[JsonProperty("description")]						public AtlassianDocument description;
		}

		public class GetIssueResponse : JiraResponse
		{
			public string id;
			public string self;
			public string key;
			[JsonProperty("fields")] public JiraFields fields;
		}

		public class JiraAttachment
		{
			[JsonProperty("id")]		public string Id;
			[JsonProperty("filename")]	public string Filename;
			public string self;
			public string created;
			public ulong size;
			public string mimeType;
			/// <summary>
			/// The download URL that DownloadAttachmentFromIssue requests.
			/// </summary>
			public string content;
			public string thumbnail;
		}

		/// <summary>
		/// Attaches files to an existing issue. There's a maximum payload size per attachment of 10 MB.
		/// </summary>
		public static JiraAttachment[] AttachFileToIssue(string issueIdOrKey, string fileName)
		{
			// The stream is disposed only after the upload below has finished, because that call
			// blocks.
			using (FileStream fileStream = File.OpenRead(fileName))
			{
				return AttachFileToIssue(issueIdOrKey, fileName, fileStream);
			}
		}

		/// <summary>
		/// if the extension is absent from this list application/octet-stream would be its replacement
		/// https://www.freeformatter.com/mime-types-list.html#mime-types-list
		/// </summary>
		public static string GetMIMETypeFromFileName(string fileName)
		{
			// Matching ignores case, so ".PNG" maps like ".png". A name without an extension falls
			// through to the default.
			switch (Path.GetExtension(fileName).ToLowerInvariant())
			{
				case ".txt":
					return "text/plain";
				case ".zip":
					return "application/zip";
				case ".png":
					return "image/png";
				case ".jpeg":
				case ".jpg":
					return "image/jpeg";
			}
			return "application/octet-stream";
		}

		/// <summary>
		/// Attaches files to an existing issue. There's a maximum payload size per attachment of 10 MB.
		/// </summary>
		public static JiraAttachment[] AttachFileToIssue(string issueIdOrKey, string fileName, System.IO.Stream fileStream)
		{
			// The caller keeps ownership of fileStream. This method reads it to the end but never
			// disposes it.
			var request = new HttpRequestMessage(HttpMethod.Post, "/rest/api/3/issue/" + issueIdOrKey + "/attachments");
			MultipartFormDataContent multiPartContent = new MultipartFormDataContent();
			request.Content = multiPartContent;
			// Only the bare name is sent as the attachment's name, so local folders never show up
			// in Jira.
			fileName = Path.GetFileName(fileName);
			// Jira's attachment endpoint expects this header with the value no-check.
			request.Headers.Add("X-Atlassian-Token", "no-check");
			var content = new StreamContent(fileStream);
			content.Headers.ContentType = MediaTypeHeaderValue.Parse(GetMIMETypeFromFileName(fileName));
			// The multipart part must be named "file" for the upload to be accepted.
			multiPartContent.Add(content, "file", fileName);
			var taskWait = s_client.SendAsync(request);
			// Result blocks until the upload finishes, in place of an explicit Wait.
			var taskReadToEnd = taskWait.Result.Content.ReadAsStringAsync();
			taskReadToEnd.Wait();
			taskWait.Result.Dispose();
			// A successful upload returns an array with one entry per attached file.
			var jiraResponse = JsonConvert.DeserializeObject<JiraAttachment[]>(taskReadToEnd.Result);
			foreach (var jiraAttachment in jiraResponse)
			{
				//print all the attachments to the output stream
				Console.WriteLine(jiraAttachment.Filename + " was successfully attached");
			}
			return jiraResponse;
		}

		/// <summary>
		/// Attaches all the files contained within a zip to an existing issue. There's a maximum payload size per attachment of 10 MB per attachment. 
		/// WARNING: if the total payload size of the zip exceeds 10 MB this operation could break, it is however possible to upload large zips in chunks but this goes beyond scope for this text editor
		/// </summary>
		public static void AttachContentsOfZipFileToIssue(string issueIdOrKey, string fileName)
		{
			// The comparison is case-sensitive, so a name ending in ".ZIP" is rejected too.
			if (Path.GetExtension(fileName) != ".zip") {
				throw new ArgumentException("Target file must be a zip!");
			}
			using (FileStream fileStream = File.OpenRead(fileName))
			{
				using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
				{
					foreach (var fileEntry in archive.Entries)
					{
						// Directory entries have an empty Name and are skipped.
						if (string.IsNullOrEmpty(fileEntry.Name))
						{
							continue;
						}
						using (var zipStream = fileEntry.Open())
						{
							// Each entry becomes its own attachment named by its file name alone.
							// Files with the same name in different folders of the zip are all
							// uploaded under that same name.
							AttachFileToIssue(issueIdOrKey, fileEntry.Name, zipStream);
						}
					}
				}
			}
		}
	}
}
