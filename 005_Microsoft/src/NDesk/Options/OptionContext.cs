using System.Collections.Generic;

namespace NDesk.Options
{
	/// <summary>
	/// The option being parsed: which one, the name it was given under, where it stood in the
	/// arguments and the values collected for it.
	/// </summary>
	public class OptionContext
	{
		public OptionContext (OptionSet set)
		{
			OptionSet = set;
			OptionValues = new List<string> ();
		}

		public Option Option { get; set; }
		public string OptionName { get; set; }
		public int OptionIndex { get; set; }
		public OptionSet OptionSet { get; private set; }
		public List<string> OptionValues { get; private set; }
	}
}
