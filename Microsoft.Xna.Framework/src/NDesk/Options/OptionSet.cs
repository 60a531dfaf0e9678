using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NDesk.Options
{
	/// <summary>
	/// The options a program accepts. Parse runs the action of every option it finds and returns
	/// the arguments that are not options. An option is written -name, --name or /name; its value
	/// follows after '=' or ':' or, for a required value, as the next argument. A switch written
	/// -name- is passed a null value (turned off). Everything after a lone "--" is left as is.
	/// </summary>
	public class OptionSet : KeyedCollection<string, Option>
	{
		readonly Dictionary<string, Option> byName = new Dictionary<string, Option> ();

		protected override string GetKeyForItem (Option item)
		{
			return item.Names [0];
		}

		protected override void InsertItem (int index, Option item)
		{
			foreach (string name in item.Names)
				if (byName.ContainsKey (name))
					throw new ArgumentException ("Option name already used: " + name, "item");
			base.InsertItem (index, item);
			foreach (string name in item.Names)
				byName [name] = item;
		}

		public OptionSet Add (string prototype, string description, Action<string> action)
		{
			if (action == null)
				throw new ArgumentNullException ("action");
			Add (new ActionOption (prototype, description, action));
			return this;
		}

		sealed class ActionOption : Option
		{
			readonly Action<string> action;

			public ActionOption (string prototype, string description, Action<string> action)
				: base (prototype, description)
			{
				this.action = action;
			}

			protected override void OnParseComplete (OptionContext c)
			{
				action (c.OptionValues.Count > 0 ? c.OptionValues [0] : null);
			}
		}

		public List<string> Parse (IEnumerable<string> arguments)
		{
			var c = new OptionContext ();
			var unprocessed = new List<string> ();
			bool allUnprocessed = false;
			foreach (string argument in arguments) {
				if (allUnprocessed) {
					unprocessed.Add (argument);
					continue;
				}
				if (c.Option != null) {
					// The previous option is waiting for its required value.
					c.OptionValues.Add (argument);
					c.Option.Invoke (c);
					continue;
				}
				if (argument == "--") {
					allUnprocessed = true;
					continue;
				}
				if (!Parse (argument, c))
					unprocessed.Add (argument);
			}
			if (c.Option != null)
				throw new OptionException ("Missing required value for option '" + c.OptionName + "'.");
			return unprocessed;
		}

		/// <summary>
		/// Handles one argument; false when it is not one of these options.
		/// </summary>
		protected virtual bool Parse (string argument, OptionContext c)
		{
			string flag, name, value;
			if (!GetOptionParts (argument, out flag, out name, out value))
				return false;

			Option option;
			if (byName.TryGetValue (name, out option)) {
				c.Option = option;
				c.OptionName = flag + name;
				switch (option.OptionValueType) {
				case OptionValueType.None:
					c.OptionValues.Add (name);
					option.Invoke (c);
					break;
				case OptionValueType.Optional:
					c.OptionValues.Add (value);
					option.Invoke (c);
					break;
				default:
					if (value != null) {
						c.OptionValues.Add (value);
						option.Invoke (c);
					}
					// Otherwise the next argument is the value.
					break;
				}
				return true;
			}

			// A switch turned on with -name+ or off with -name-.
			char last = name.Length > 1 ? name [name.Length - 1] : '\0';
			if (value == null && (last == '+' || last == '-') &&
					byName.TryGetValue (name.Substring (0, name.Length - 1), out option) &&
					option.OptionValueType == OptionValueType.None) {
				c.Option = option;
				c.OptionName = flag + name;
				c.OptionValues.Add (last == '+' ? name.Substring (0, name.Length - 1) : null);
				option.Invoke (c);
				return true;
			}
			return false;
		}

		static bool GetOptionParts (string argument, out string flag, out string name, out string value)
		{
			flag = name = value = null;
			if (argument.StartsWith ("--", StringComparison.Ordinal))
				flag = "--";
			else if (argument.StartsWith ("-", StringComparison.Ordinal) || argument.StartsWith ("/", StringComparison.Ordinal))
				flag = argument.Substring (0, 1);
			else
				return false;
			name = argument.Substring (flag.Length);
			int separator = name.IndexOfAny (new [] { '=', ':' });
			if (separator >= 0) {
				value = name.Substring (separator + 1);
				name = name.Substring (0, separator);
			}
			return name.Length > 0;
		}
	}
}
