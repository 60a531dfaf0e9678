using System;

namespace NDesk.Options
{
	/// <summary>
	/// A command line the options cannot accept, such as a missing value.
	/// </summary>
	[Serializable]
	public class OptionException : Exception
	{
		public OptionException (string message, string optionName)
			: base (message)
		{
			OptionName = optionName;
		}

		public string OptionName { get; private set; }
	}
}
