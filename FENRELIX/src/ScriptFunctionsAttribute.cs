using System;

namespace FENRELIX
{
    /// <summary>
    /// Custom Attribute for marking static functions used in Lua files.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScriptFunctionsAttribute : Attribute
    {
        public string[] Functions { get; private set; }

        public ScriptFunctionsAttribute(params string[] functions)
        {
            this.Functions = functions;
        }
    }
}
