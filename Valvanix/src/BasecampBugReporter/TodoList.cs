using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
	/// <summary>
	/// A to-do list of a Basecamp project; bug reports are filed as to-dos on one.
	/// </summary>
	public class TodoList
	{
		[JsonProperty("id")]
		public long Id;

		[JsonProperty("name")]
		public string Name;
	}
}
