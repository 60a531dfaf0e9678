using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
	/// <summary>
	/// A Basecamp user: the signed-in account (Basecamp.Me) or one with access to a project.
	/// </summary>
	public class Person
	{
		[JsonProperty("id")]
		public long Id;

		[JsonProperty("name")]
		public string Name;
	}
}
