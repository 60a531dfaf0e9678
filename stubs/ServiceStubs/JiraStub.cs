// Stands in for the Jira Cloud REST API (version 3) that Valvanix.JiraApi files player bug reports
// with: create issue (POST /rest/api/3/issue), attach files (POST /rest/api/3/issue/KEY/attachments),
// read an issue back (GET /rest/api/3/issue/KEY) and an attachment's bytes
// (GET /rest/api/3/attachment/content/ID). Plain stand-in: any basic sign-in is accepted. Issues and
// attachments are kept in memory and listed back through GET issue.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
	/// <summary>
	/// Answers Jira requests from any caller with a basic user name. The method and the first four
	/// path segments pick a route, and the fifth segment finds an issue by key or id, all under one
	/// lock on _issues. Attachments are stored by id in _files and also added to the issue's
	/// fields, so GET issue lists them.
	/// </summary>
	public class JiraStub : LoopbackServer
	{
		private readonly List<JObject> _issues = new List<JObject>();
		private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (BasicUser(request) == null)
			{
				ReplyJson(response, 401, new { errorMessages = new[] { "You are not authenticated." } });
				return;
			}

			var segments = request.Url.AbsolutePath.Trim('/').Split('/');
			var route = request.HttpMethod + " " + string.Join("/", segments.Take(4));
			lock (_issues)
			{
				var issue = segments.Length > 4 && segments[3] == "issue"
					? _issues.FirstOrDefault(i => (string)i["key"] == segments[4] || (string)i["id"] == segments[4])
					: null;
				if (route == "POST rest/api/3/issue" && segments.Length == 4)
				{
					var fields = (JObject)JObject.Parse(ReadText(request))["fields"];
					if (fields == null || string.IsNullOrEmpty((string)fields["summary"]))
					{
						ReplyJson(response, 400, new { errorMessages = new string[0], errors = new { summary = "You must specify a summary of the issue." } });
						return;
					}
					// The first issue gets id 10001 and key BUG-1. The key prefix is fixed here,
					// while real Jira takes it from the issue's project.
					var id = (10000 + _issues.Count + 1).ToString();
					fields["attachment"] = new JArray();
					issue = new JObject { ["id"] = id, ["key"] = "BUG-" + (_issues.Count + 1), ["self"] = BaseUrl + "rest/api/3/issue/" + id, ["fields"] = fields };
					_issues.Add(issue);
					ReplyJson(response, 201, new { id = issue["id"], key = issue["key"], self = issue["self"] });
				}
				else if (route == "GET rest/api/3/issue" && segments.Length == 5)
				{
					if (issue == null)
					{
						ReplyJson(response, 404, new { errorMessages = new[] { "Issue does not exist or you do not have permission to see it." } });
						return;
					}
					ReplyJson(response, 200, issue);
				}
				else if (route == "POST rest/api/3/issue" && segments.Length == 6 && segments[5] == "attachments")
				{
					if (issue == null || request.Headers["X-Atlassian-Token"] != "no-check")
					{
						ReplyJson(response, issue == null ? 404 : 403, new { errorMessages = new[] { issue == null ? "Issue does not exist." : "XSRF check failed" } });
						return;
					}
					var added = new JArray();
					foreach (var part in ReadFileParts(request))
					{
						var id = (20000 + _files.Count + 1).ToString();
						_files[id] = part.Item3;
						var attachment = new JObject
						{
							["id"] = id,
							["filename"] = part.Item1,
							["size"] = part.Item3.Length,
							["mimeType"] = part.Item2,
							["self"] = BaseUrl + "rest/api/3/attachment/" + id,
							["content"] = BaseUrl + "rest/api/3/attachment/content/" + id
						};
						((JArray)issue["fields"]["attachment"]).Add(attachment);
						added.Add(attachment);
					}
					ReplyJson(response, 200, added);
				}
				else if (route == "GET rest/api/3/attachment" && segments.Length == 6 && segments[4] == "content" && _files.ContainsKey(segments[5]))
				{
					Send(response, 200, "application/octet-stream", _files[segments[5]]);
				}
				else
				{
					ReplyJson(response, 404, new { errorMessages = new[] { "Not found" } });
				}
			}
		}

		/// <summary>
		/// The file parts of a multipart/form-data body: file name, content type and bytes.
		/// </summary>
		private static List<Tuple<string, string, byte[]>> ReadFileParts(HttpListenerRequest request)
		{
			var parts = new List<Tuple<string, string, byte[]>>();
			var boundary = "--" + Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
			var body = ReadBytes(request);
			// Latin-1 maps each byte to one char, so string positions are byte positions.
			var text = Encoding.GetEncoding(28591).GetString(body);
			int start = text.IndexOf(boundary, StringComparison.Ordinal);
			while (start >= 0)
			{
				int headerStart = start + boundary.Length + 2;
				int next = text.IndexOf("\r\n" + boundary, headerStart, StringComparison.Ordinal);
				int headerEnd = text.IndexOf("\r\n\r\n", headerStart, StringComparison.Ordinal);
				if (next < 0 || headerEnd < 0 || headerEnd > next)
				{
					break;
				}
				var headers = text.Substring(headerStart, headerEnd - headerStart);
				var fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]+)").Groups[1].Value;
				var contentType = Regex.Match(headers, "Content-Type: *([^\r\n]+)", RegexOptions.IgnoreCase).Groups[1].Value;
				var data = new byte[next - headerEnd - 4];
				Array.Copy(body, headerEnd + 4, data, 0, data.Length);
				if (fileName.Length > 0)
				{
					parts.Add(Tuple.Create(fileName, contentType, data));
				}
				start = next + 2;
			}
			return parts;
		}
	}
}
