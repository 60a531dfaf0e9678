/*
 * Sends email transmissions to a remote JSON HTTP API and reports its errors. Transmission is both
 * the request model and its own HttpContent: CreateTransmission sets its Content-Type header and
 * posts it, and HttpClient then asks it for its length and body, each produced by serializing its
 * opted-in JSON properties to UTF-8. On a failed status the response body is parsed into Error
 * objects, with one synthesized Error when it cannot be parsed; a successful post returns null.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Game.Windows
{
    public static class SparkPostApi
    {
        private const string ApiKey = "YOUR_SPARKPOST_API_KEY";
        private const string EndPoint = "https://api.sparkpost.com/api/v1/transmissions";


        /// <summary>
        /// Returns null after a success status; on failure returns the Errors of the parsed body or
        /// one synthesized Error. A new HttpClient is created and disposed on each call.
        /// </summary>
        public static async Task<Error[]> CreateTransmission(Transmission transmission)
        {
            using (var _httpClient = new HttpClient())
            {
                // Clearing first lets the same Transmission be posted again: Content-Type holds a
                // single value, so adding it a second time would throw.
                transmission.Headers.Clear();
                transmission.Headers.Add("Content-Type", "application/json");

                // The key goes out as the raw Authorization value; the client is disposed at the
                // end of the using block, so the header applies to this call only.
                _httpClient.DefaultRequestHeaders.Add("Authorization", ApiKey);

                var _url = new Uri(EndPoint);

                // The post takes the body from SerializeToStreamAsync and its length from
                // TryComputeLength, both overridden at the bottom of Transmission.
                var _message = await _httpClient.PostAsync(_url, transmission);

                if (!_message.IsSuccessStatusCode)
                {
                    // The raw body is kept so it can serve as the description if it is not a JSON
                    // error object.
                    var _contents = await _message.Content.ReadAsStringAsync();

                    ErrorResponse _errorResponse = null;
                    try
                    {
                        // A body that is not valid JSON throws JsonException, which is swallowed
                        // so the fallback below applies; a body of JSON null also leaves
                        // _errorResponse null.
                        _errorResponse = await JsonConvert.DeserializeObjectAsync<ErrorResponse>(_contents);
                    }
                    catch (JsonException)
                    {
                    }

                    if (_errorResponse == null)
                    {
                        // Example: a 500 response with reason Internal Server Error and an HTML
                        // body becomes one Error with Code 500, that reason as Message and the
                        // HTML as Description.
                        return new[] { new Error { Code = (int)_message.StatusCode, Message = _message.ReasonPhrase, Description = _contents } };
                    }

                    return _errorResponse.Errors;
                }
            }

            // Reached only on a success status.
            return null;
        }

        /// <summary>
        /// Shape of the API's error body: an object holding an errors array.
        /// </summary>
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
            /// E.g. Code 1902, Message Bad and Description x format as "1902: Bad x"; a null
            /// Message or Description leaves that slot empty.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}: {1} {2}", Code, Message, Description);
            }
        }

        public class Address
        {
            [JsonProperty("name")]
            public string Name;

            [JsonProperty("email")]
            public string Email;
        }

        /// <summary>
        /// Address is created up front so callers can set Recipient.Address.Email without a null
        /// check; Content.From below is initialized the same way.
        /// </summary>
        public class Recipient
        {
            [JsonProperty("address")]
            public Address Address
                = new Address();
        }

        public class Content
        {
            [JsonProperty("text")]
            public string Text;

            [JsonProperty("subject")]
            public string Subject;

            [JsonProperty("reply_to")]
            public string ReplyTo;

            [JsonProperty("headers")]
            public object Headers;

            [JsonProperty("from")]
            public Address From
                = new Address();
        }

        /// <summary>
        /// OptIn limits the JSON to members marked JsonProperty, so members Transmission inherits
        /// from HttpContent, such as Headers, stay out of the body.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class Transmission : HttpContent
        {
            /// <summary>
            /// Collections and Content start non-null so callers can add recipients, metadata and
            /// substitution values directly.
            /// </summary>
            public Transmission()
            {
                Metadata = new System.Collections.Generic.Dictionary<string, object>();
                SubstitutionData = new System.Collections.Generic.Dictionary<string, string>();
                this.Content = new Content();
                Recipients = new System.Collections.Generic.List<Recipient>();
            }

            private string id;
            [JsonProperty("id")]
            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            private string state;
            [JsonProperty("state")]
            public string State
            {
                get { return state; }
                set { state = value; }
            }

            private System.Collections.Generic.IList<Recipient> recipients;
            [JsonProperty("recipients")]
            public System.Collections.Generic.IList<Recipient> Recipients
            {
                get { return recipients; }
                set { recipients = value; }
            }

            private string campaignId;
            [JsonProperty("campaign_id")]
            public string CampaignId
            {
                get { return campaignId; }
                set { campaignId = value; }
            }

            private string description;
            [JsonProperty("description")]
            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            private System.Collections.Generic.Dictionary<string, object> metadata;
            [JsonProperty("metadata")]
            public System.Collections.Generic.Dictionary<string, object> Metadata
            {
                get { return metadata; }
                set { metadata = value; }
            }

            private System.Collections.Generic.Dictionary<string, string> substitutionData;
            [JsonProperty("substitution_data")]
            public System.Collections.Generic.Dictionary<string, string> SubstitutionData
            {
                get { return substitutionData; }
                set { substitutionData = value; }
            }

            private string returnPath;
            [JsonProperty("return_path")]
            public string ReturnPath
            {
                get { return returnPath; }
                set { returnPath = value; }
            }

            private Content content;
            [JsonProperty("content")]
            public Content Content
            {
                get { return content; }
                set { content = value; }
            }

            /// <summary>
            /// The count fields below are plain ints, so unless set they serialize as 0.
            /// </summary>
            private int totalRecipients;
            [JsonProperty("total_recipients")]
            public int TotalRecipients
            {
                get { return totalRecipients; }
                set { totalRecipients = value; }
            }

            private int numberGenerated;
            [JsonProperty("num_generated")]
            public int NumberGenerated
            {
                get { return numberGenerated; }
                set { numberGenerated = value; }
            }

            private int numberFailedGeneration;
            [JsonProperty("num_failed_generation")]
            public int NumberFailedGeneration
            {
                get { return numberFailedGeneration; }
                set { numberFailedGeneration = value; }
            }

            private int numberFailedRecipients;
            [JsonProperty("num_invalid_recipients")]
            public int NumberFailedRecipients
            {
                get { return numberFailedRecipients; }
                set { numberFailedRecipients = value; }
            }

            /// <summary>
            /// Serializes afresh on each call; the bytes must match the length TryComputeLength
            /// reported, so the Transmission must not change while the post is in flight.
            /// </summary>
            protected async override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var _content = GetContent();

                await stream.WriteAsync(_content, 0, _content.Length);
            }

            /// <summary>
            /// Returning true tells HttpContent the length is known, so a Content-Length header can
            /// be sent; the length counts UTF-8 bytes, not characters.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = GetContent().Length;

                return true;
            }

            /// <summary>
            /// Builds the whole body in memory as the opted-in properties in JSON, encoded as
            /// UTF-8; e.g. a non-ASCII character in Content.Text takes more than one byte.
            /// </summary>
            protected byte[] GetContent()
            {
                var _json = JsonConvert.SerializeObject(this);

                return Encoding.UTF8.GetBytes(_json);
            }
        }
    }
}
