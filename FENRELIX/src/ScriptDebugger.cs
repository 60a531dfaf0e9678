using System.Collections.Generic;
using NLua;

namespace FENRELIX
{
    /// <summary>
    /// Static front end over the platform's Lua debugger link, which reports the values of the
    /// tracked script variables to an attached tool; every call is a no-op until Initialize.
    /// </summary>
    public abstract class ScriptDebugger
    {
        private static ScriptDebugger s_service;

        #region Subclass API

        protected abstract void Internal_Initialize();
        protected abstract void Internal_Reset();
        protected abstract List<string> Internal_GetVariables();
        protected abstract void Internal_AddVariable(string name);
        protected abstract void Internal_UpdateVariables();
        protected abstract void Internal_TrackVariableChanges(Lua lua);

        #endregion

        #region Public API

        public static void Initialize(ScriptDebugger service)
        {
            s_service = service;
            s_service.Internal_Initialize();
        }

        /// <summary>
        /// Forgets the tracked variables, before the scripts are loaded again.
        /// </summary>
        public static void Reset()
        {
            s_service?.Internal_Reset();
        }

        /// <summary>
        /// Asks for a fresh report of the tracked variables on the next TrackVariableChanges.
        /// </summary>
        public static void UpdateVariables()
        {
            s_service?.Internal_UpdateVariables();
        }

        /// <summary>
        /// Tracks a script variable, once; the scripts call it when they define a global.
        /// </summary>
        public static void AddVariable(string name)
        {
            if (s_service != null && !s_service.Internal_GetVariables().Contains(name))
                s_service.Internal_AddVariable(name);
        }

        /// <summary>
        /// Sends the requested report from this Lua state; called once per script update.
        /// </summary>
        public static void TrackVariableChanges(Lua lua)
        {
            s_service?.Internal_TrackVariableChanges(lua);
        }

        #endregion
    }
}
