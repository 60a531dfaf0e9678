using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
	/// <summary>
	/// A Basecamp project as the API lists it. The submit form shows projects in a combo box, which
	/// displays ToString.
	/// </summary>
	public class Project
	{
		[JsonProperty("id")]
		public long Id;

		[JsonProperty("name")]
		public string Name;

		public override string ToString()
		{
			return Name;
		}
	}
}
