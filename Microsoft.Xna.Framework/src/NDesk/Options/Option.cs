using System;

namespace NDesk.Options
{
	/// <summary>
	/// One command-line option. The prototype lists its names separated by '|'; a trailing '='
	/// means it takes a value, ':' an optional value, and nothing a plain switch ("l|lang=",
	/// "reset"). The description is help text that nothing shows, so it is not kept.
	/// </summary>
	public abstract class Option
	{
		readonly string[] names;

		protected Option (string prototype, string description)
		{
			if (string.IsNullOrEmpty (prototype))
				throw new ArgumentException ("Empty option prototype.", "prototype");
			string list = prototype;
			char last = prototype [prototype.Length - 1];
			if (last == '=' || last == ':') {
				OptionValueType = last == '=' ? OptionValueType.Required : OptionValueType.Optional;
				list = prototype.Substring (0, prototype.Length - 1);
			}
			names = list.Split ('|');
			foreach (string name in names)
				if (name.Length == 0)
					throw new ArgumentException ("Empty option name in prototype: " + prototype, "prototype");
		}

		public OptionValueType OptionValueType { get; private set; }

		internal string[] Names {
			get { return names; }
		}

		/// <summary>
		/// Runs the option with the value in c, then clears c for the next option.
		/// </summary>
		public void Invoke (OptionContext c)
		{
			OnParseComplete (c);
			c.OptionName = null;
			c.Option = null;
			c.OptionValues.Clear ();
		}

		protected abstract void OnParseComplete (OptionContext c);
	}
}
