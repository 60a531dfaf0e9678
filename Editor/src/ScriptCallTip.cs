using System.Collections.Generic;
using System.Linq;
using ScintillaNET;

namespace Editor
{
    /// <summary>
    /// Shows the parameters of a script action or condition at the caret while its call is typed.
    /// </summary>
    public class ScriptCallTip
    {
        /// <summary>
        /// The call with its parameters, optional ones in brackets, e.g.
        /// "spawn({ Name, [Delay] })"; null when the name is no action or condition.
        /// </summary>
        public static string GetSignature(string methodName)
        {
            if (!ScriptMeta.IsMethod(methodName))
            {
                return null;
            }
            var required = new List<string>();
            var optional = new List<string>();
            ScriptMeta.GetParams(methodName, required, optional);
            var parameters = required.Concat(optional.Select(p => "[" + p + "]")).ToList();
            return parameters.Count > 0 ? methodName + "({ " + string.Join(", ", parameters) + " })" : methodName + "({ })";
        }

        public void Show(string methodName, Scintilla scintilla)
        {
            string signature = methodName != null ? GetSignature(methodName.Trim()) : null;
            if (signature != null)
            {
                scintilla.CallTip.Show(signature, scintilla.CurrentPos);
            }
        }
    }
}
