using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NDesk.Options;

namespace FENRELIX
{
    /// <summary>
    /// The game's command-line options. Besides plain options it takes alternative names for
    /// ConfigOptions properties, and it keeps the arguments it parsed so that
    /// ConfigOptions.ParseCommandLineOptions can apply them again over the config file.
    /// </summary>
    public class ConfigOptionsSet : OptionSet
    {
        private string[] _arguments = new string[0];

        /// <summary>
        /// Adds option name for the ConfigOptions property configOptionName. For a bool property
        /// the option is a switch that sets it true (false with invert, so "windowed" can turn
        /// FullScreen off); any other property takes a value, as in -x=1280 or -x 1280.
        /// </summary>
        public void AddAltOption(string name, string configOptionName, bool invert)
        {
            PropertyInfo property = typeof(ConfigOptions).GetProperty(configOptionName, BindingFlags.Public | BindingFlags.Static);
            if (property == null)
            {
                throw new ArgumentException("ConfigOptions has no option " + configOptionName, "configOptionName");
            }
            string description = string.Format("Sets the {0} option{1}", configOptionName, invert ? " to false" : string.Empty);
            if (property.PropertyType == typeof(bool))
            {
                // A switch passes its name when given and null for -name-.
                Add(name, description, v => ConfigOptions.SetOption(configOptionName, (v != null) != invert));
            }
            else
            {
                Add(name + "=", description, v => ConfigOptions.SetOption(configOptionName, v));
            }
        }

        /// <summary>
        /// Runs the options found in arguments and returns the arguments that are not options.
        /// </summary>
        public new List<string> Parse(IEnumerable<string> arguments)
        {
            _arguments = arguments.ToArray();
            return base.Parse(_arguments);
        }

        /// <summary>
        /// Runs the options of the last Parse again, in the same order.
        /// </summary>
        internal List<string> Reparse()
        {
            return base.Parse(_arguments);
        }
    }
}
