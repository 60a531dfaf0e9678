using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
	/// <summary>
	/// A file uploaded to Basecamp. The upload answers with a token; the submit form sets Name, and
	/// the pair is sent with the to-do's comment to attach the file.
	/// </summary>
	public class Attachment
	{
		[JsonProperty("token")]
		public string Token;

		public string Name;
	}
}
