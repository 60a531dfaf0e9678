using System.Collections.Generic;

namespace NDesk.Options
{
	/// <summary>
	/// The option being parsed: which one, the name it was given under and the values collected
	/// for it.
	/// </summary>
	public class OptionContext
	{
		public OptionContext ()
		{
			OptionValues = new List<string> ();
		}

		public Option Option { get; set; }
		public string OptionName { get; set; }
		public List<string> OptionValues { get; private set; }
	}
}
