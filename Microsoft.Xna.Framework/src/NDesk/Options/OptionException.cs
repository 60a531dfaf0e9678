using System;

namespace NDesk.Options
{
	/// <summary>
	/// A command line the options cannot accept, such as a missing value.
	/// </summary>
	[Serializable]
	public class OptionException : Exception
	{
		public OptionException (string message)
			: base (message)
		{
		}
	}
}
