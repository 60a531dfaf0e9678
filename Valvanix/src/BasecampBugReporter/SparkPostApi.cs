/*
 * Sends an email transmission to the SparkPost API and returns any errors it reports.
 * CreateTransmission posts a Transmission, which is its own HttpContent: when sent, it serializes
 * its opted-in properties to UTF-8 JSON with Json.NET. The endpoint comes from the
 * SparkPostEndPoint app setting when that is present. The call returns null on success, or an
 * array of Error objects taken from the response body or, if the body cannot be parsed, built from
 * the HTTP status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
	public static class SparkPostApi
	{
		/// <summary>
		/// Sent as the whole Authorization header value, with no scheme prefix.
		/// </summary>
		private const string ApiKey = "YOUR_SPARKPOST_API_KEY";
		/// <summary>
		/// Public and writable, so callers can change the endpoint after the config value is read.
		/// </summary>
		public static string EndPoint = System.Configuration.ConfigurationManager.AppSettings["SparkPostEndPoint"] ?? "https://api.sparkpost.com/api/v1/transmissions";

		public static async Task<Error[]> CreateTransmission( Transmission transmission )
		{
			using( var httpClient = new HttpClient() )
			{
                // Sparkpost requires TLS 1.2 which is not enabled by default on all setups for .NET 4.x
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // Needed for sparkpost - we are overriding this every time we build for now.  Should have an element
                // or contstructor that doesn't require specifying all the headers.
                transmission.Headers.Clear();
				// These are the HttpContent headers of the request, not Content.Headers.
				transmission.Headers.Add("Content-Type", "application/json");

				// Add the auth header.
				httpClient.DefaultRequestHeaders.Add( "Authorization", ApiKey );

                // Send to sparkpost.
                var requestUri = new Uri( EndPoint );
                // Network failures are not caught here; they surface as exceptions from the
                // awaited task.
                var response = await httpClient.PostAsync( requestUri, transmission );

                if (!response.IsSuccessStatusCode)
                {
                    var errorString = await response.Content.ReadAsStringAsync();
                    ErrorResponse error = null;
                    // A body that is not valid JSON is ignored, and the status-based error below
                    // is used instead.
                    try
                    {
                        error = JsonConvert.DeserializeObject<ErrorResponse>(errorString);
                    }
                    catch (JsonException)
                    {
                    }

                    if (error == null)
                    {
                        // For example, a 401 with a plain-text body becomes one Error with Code
                        // 401, the reason phrase and the raw text.
                        return new[] { new Error { Code = (int)response.StatusCode, Message = response.ReasonPhrase, Description = errorString } };
                    }
                    // Null when the JSON has no errors field.
                    return error.Errors;
                }
            }
            return null;
        }

        /// <summary>
        /// Opt-in serialization writes only the JsonProperty members, so the HttpContent base
        /// members stay out of the body.
        /// </summary>
        [JsonObject( MemberSerialization.OptIn )]
        public class Transmission : HttpContent
        {
            public Transmission()
            {
                Metadata = new Dictionary<string, object>();
                SubstitutionData = new Dictionary<string, string>();
                Content = new Content();
                Recipients = new List<Recipient>();
            }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty( "state" )]
            public string State { get; set; }
            [JsonProperty( "recipients" )]
            public IList<Recipient> Recipients {get; set;}
            [JsonProperty( "campaign_id" )]
            public string CampaignId { get; set; }
            [JsonProperty( "description" )]
            public string Description { get; set; }
            [JsonProperty( "metadata" )]
            public Dictionary<string, object> Metadata { get; set; }
            [JsonProperty( "substitution_data" )]
            public Dictionary<string, string> SubstitutionData { get; set; }
            [JsonProperty( "return_path" )]
            public string ReturnPath { get; set; }
            [JsonProperty( "content" )]
            public Content Content { get; set; }

            /// <summary>
            /// These counters default to 0 and are serialized like the other properties.
            /// </summary>
            [JsonProperty( "total_recipients" )]
            public int TotalRecipients { get; set; }
            [JsonProperty( "num_generated" )]
            public int NumberGenerated { get; set; }
            [JsonProperty( "num_failed_generation" )]
            public int NumberFailedGeneration { get; set; }
            [JsonProperty( "num_invalid_recipients" )]
            public int NumberFailedRecipients { get; set; }

            protected override async Task SerializeToStreamAsync( Stream stream, TransportContext context )
            {
                var result = GetContent();
                await stream.WriteAsync( result, 0, result.Length );
            }

            /// <summary>
            /// Length is the UTF-8 byte count of a fresh serialization, and SerializeToStreamAsync
            /// serializes again, so the object must not change between the two calls.
            /// </summary>
            protected override bool TryComputeLength( out long length )
            {
                length = GetContent().Length;
                return true;
            }

            protected byte[] GetContent()
            {
                var json = JsonConvert.SerializeObject( this );
                return Encoding.UTF8.GetBytes( json );
            }
        }

        public class ErrorResponse
        {
            [JsonProperty("errors")]
            public Error[] Errors;
        }

        public class Error
        {
            [JsonProperty("message")]
            public string Message;

            [JsonProperty("description")]
            public string Description;
            
            [JsonProperty("code")]
            public int Code;

            /// <summary>
            /// With Code 401, Message "Unauthorized" and a null Description, this gives "401:
            /// Unauthorized " with a trailing space.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}: {1} {2}", Code, Message, Description);
            }
        }

        public class Content
        {
            /// <summary>
            /// Created up front so callers can set From.Name and From.Email directly;
            /// Recipient.Address is set up the same way.
            /// </summary>
            [JsonProperty("from")]
            public Address From = new Address();

            [JsonProperty("text")]
            public string Text;

            [JsonProperty("subject")]
            public string Subject;

            [JsonProperty("reply_to")]
            public string ReplyTo;

            /// <summary>
            /// Separate from the HTTP headers cleared in CreateTransmission; this field is written
            /// into the JSON content.
            /// </summary>
            [JsonProperty("headers")]
            public object Headers;

            [JsonProperty("attachments")]
            public Attachment[] Attachments;
        }

        public class Address
        {
            [JsonProperty("name")]
            public string Name;
            [JsonProperty("email")]
            public string Email;
        }

        public class Recipient
        {
            [JsonProperty("address")]
            public Address Address = new Address();
        }

        public class Attachment
        {
            [JsonProperty("name")]
            public string Name;
            [JsonProperty("type")]
            public string Type;
            [JsonProperty("data")]
            public string Data;
        }
    }
}
