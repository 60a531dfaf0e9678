// Stands in for the SparkPost transmissions endpoint (POST /api/v1/transmissions) that
// Valvanix.BasecampBugReporter.SparkPostApi sends bug-report mail to. Plain stand-in: any
// Authorization value is accepted and nothing is mailed. Each transmission received is kept in memory
// and listed back by GET /api/v1/transmissions. One without recipients is refused with an errors
// array, as the service does.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
	public class SparkPostStub : LoopbackServer
	{
		private readonly List<JObject> _transmissions = new List<JObject>();

		protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (request.Url.AbsolutePath.TrimEnd('/') != "/api/v1/transmissions")
			{
				Reply(response, 404, "Not found");
				return;
			}
			if (string.IsNullOrEmpty(request.Headers["Authorization"]))
			{
				ReplyJson(response, 401, new { errors = new[] { new { message = "Unauthorized.", code = "1000" } } });
				return;
			}

			lock (_transmissions)
			{
				if (request.HttpMethod == "GET")
				{
					ReplyJson(response, 200, new { results = _transmissions });
					return;
				}

				var transmission = JObject.Parse(ReadText(request));
				var recipients = transmission["recipients"] as JArray;
				if (recipients == null || recipients.Count == 0)
				{
					ReplyJson(response, 422, new { errors = new[] { new { message = "invalid data format/type", description = "At least one recipient is required", code = "1300" } } });
					return;
				}
				var id = (_transmissions.Count + 1).ToString();
				transmission["id"] = id;
				transmission["state"] = "Success";
				transmission["num_generated"] = recipients.Count;
				_transmissions.Add(transmission);
				ReplyJson(response, 200, new { results = new { total_rejected_recipients = 0, total_accepted_recipients = recipients.Count, id = id } });
			}
		}
	}
}
