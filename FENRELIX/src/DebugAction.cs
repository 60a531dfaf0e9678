/*
 * Immutable record of a debug action: a callback with its name, where it came from (code or Lua),
 * and flags and config-option names fixed at construction.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX
{
    public readonly struct DebugAction
    {
        public enum Source
        {
            Code,
            Lua
        }

        public readonly string Name;
        public readonly Source From;
        public readonly Action Callback;
        public readonly bool AllowRepeat;
        public readonly string RequiredConfigOption;
        public readonly string RequiredFalseConfigOption;
        public readonly bool Safe;

        /// <summary>
        /// Omitted optional arguments leave repeat and safe false and both config-option names
        /// null.
        /// </summary>
        public DebugAction(Action callback, string name, Source from, bool allowRepeat = false, string requiredConfigOption= null, string requiredFalseConfigOption = null, bool safe = false)
        {
            Callback = callback;
            // A null name falls back to the callback's method name, so a callback bound to
            // ToggleGrid gets Name "ToggleGrid"; if both are null, Name stays null.
            if (name == null && callback != null)
            {
                name = callback.Method.Name;
            }
            Name = name;
            From = from;
            AllowRepeat = allowRepeat;
            RequiredConfigOption = requiredConfigOption;
            RequiredFalseConfigOption = requiredFalseConfigOption;
            Safe = safe;
        }
    }
}
