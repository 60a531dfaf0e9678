using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLua;

using FENRELIX;


namespace Game.Windows
{
    /// <summary>
    /// Windows Lua debugging
    /// </summary>
    public sealed class WindowsScriptDebugger : ScriptDebugger
    {
        /// <summary>
        /// Scaffolding for sending sending string buffer to the client 
        /// </summary>
        private StringBuilder _stringBuilder = new StringBuilder(1024);

        /// <summary>
        /// Named pipe the lua debugger can connect to.  Active when the Game.Windows.App is allowed to
        /// debug lua and waiting.  When a debugger connects, the values of the tracked lua variables
        /// are sent to it.
        /// </summary>
        private NamedPipeServerStream _server;

        /// <summary>
        /// Interface for transporting the data from the game to the debugger
        /// </summary>
        private StreamWriter _writer;

        /// <summary>
        /// Recyclable list of possible variable names to track, in the order they are to be reported
        /// This SHOULD be in sync with the tools implementation
        /// </summary>
        List<string> _possibleVariables = new List<string>();
        /// <summary>
        /// Variables found missing from the Lua state; they are removed from the tracked list after
        /// each report.
        /// </summary>
        HashSet<string> _variablesNulled = new HashSet<string>();

        /// <summary>
        /// Data is currently being sent to the tool.  The variable should be completed
        /// before we mark again to send so we don't spam the pipe.  If a DATA_UPDATE_TICK
        /// comes when a task is still running, data will be dropped (not-enough-resolution-for-a-cpu)
        /// </summary>
        Task _sendingData;

        /// <summary>
        /// true if we should check the lua environment for variables to update
        /// </summary>
        bool _checkVariables;

        /// <summary>
        /// Send the string data to the debugger when its tme is complete
        /// </summary>
        /// <param name="data"></param>
        Task SendDebugData(string data)
        {
            try
            {
                // The flush is chained after the write so the debugger receives the whole update
                // in one go.
                Task writerAction = _writer.WriteAsync(data).ContinueWith(t => _writer.FlushAsync()).Unwrap();
                return writerAction;
            }
            catch( Exception ex )
            {
                Log.Error("SendDebugData: {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Runs a background loop that serves one debugger connection at a time and reopens the
        /// pipe after each disconnect or error.
        /// </summary>
        protected override void Internal_Initialize()
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {       
                        using (_server = new NamedPipeServerStream("Pipe\\LuaDebugger", PipeDirection.InOut))
                        {
                            _server.WaitForConnection();
                            _writer = new StreamWriter(_server);
                            // A newly connected debugger gets a full report on the next tracking
                            // pass.
                            _checkVariables = true;
                            while (_server.IsConnected)
                            {
                                // Connection state is polled every 200 ms to notice when the
                                // debugger disconnects.
                                Thread.Sleep(200);
                            }
                        }
                    }
                    catch( Exception ex)
                    {
                        Log.Error("StartDebugPipe: {0}", ex);
                    }
                    finally
                    {
                        // Clearing these makes the tracking pass skip sending while no debugger is
                        // connected.
                        _server = null;
                        _writer = null;
                    }
                }
            });
        }

        protected override void Internal_Reset()
        {
            // Nuke our list of variables to track.  Reset just occurs when we're about to reinitialize 
            // the lua scripting, as everything else should still be loaded (like the debug pipe thread)
            _possibleVariables.Clear();         
        }

        protected override List<string> Internal_GetVariables()
        {
            return _possibleVariables;
        }

        protected override void Internal_AddVariable( string name )
        {
            _possibleVariables.Add(name);
        }

        protected override void Internal_UpdateVariables()
        {
            _checkVariables = true;
        }

        /// <summary>
        /// Sends one report per request: nothing happens unless a check was requested, a debugger
        /// is connected and the previous send has finished.
        /// </summary>
        protected override void Internal_TrackVariableChanges( Lua lua )
        {
            if (!_checkVariables)
                return;

            if (_writer == null || _server == null || !_server.IsConnected)
                return;

            if (_sendingData != null && !_sendingData.IsCompleted)
                return;

            using(new ProfileZone(ProfileZone.TrackVariableChanges))
            {
                // If not, then we think the variables changed, so get the base data
                // into a string now.
                List<string> whiteList = new List<string>();
                // The watch and ignore lists are reread on every report so edits take effect
                // without a restart; a missing or unreadable file counts as an empty list.
                if( File.Exists(ConfigOptions.LuaWatchList) )
                {
                    try
                    {
                        var strings = File.ReadAllLines(ConfigOptions.LuaWatchList);
                        whiteList.AddRange(strings);
                    }
                    catch
                    {
                        // Don't care if it failed
                    }
                }

                List<string> blackList = new List<string>();
                if (File.Exists(ConfigOptions.LuaIgnoreList))
                {
                    try
                    {
                        var strings = File.ReadAllLines(ConfigOptions.LuaIgnoreList);
                        blackList.AddRange(strings);
                    }
                    catch
                    {
                        // Don't care if it failed
                    }
                }

                _stringBuilder.Length = 0;
                _stringBuilder.AppendLine("DATA_UPDATE_START");
                foreach (string varName in _possibleVariables)
                {
                    string variable = varName;
                    // The ignore list wins over the watch list; an empty watch list allows every
                    // variable.
                    if (blackList.Contains(variable))
                    {
                        continue;
                    }
                    if (whiteList.Count > 0 )
                    {
                        if( !whiteList.Contains(variable) )
                            continue;
                    }
                    object varObject = lua[variable];
                    if (varObject == null)
                    {
                        _variablesNulled.Add(variable);
                        continue;// This variable no longer exits in the vm.  Maybe a misspelt variable watched, or it was reassigned
                    }
                    string varString = varObject.ToString();
                    _stringBuilder.Append(variable);
                    _stringBuilder.Append(" = ");
                    _stringBuilder.AppendLine(varString);
                }
                _stringBuilder.AppendLine("DATA_UPDATE_END");

                // Removal happens after the loop because the tracked list cannot change while it
                // is being enumerated.
                foreach (string varName in _variablesNulled)
                {
                    string variable = varName;
                    _possibleVariables.Remove(variable);
                }
                _variablesNulled.Clear();

                // We found the variables, so lets not check until they are changed.
                _checkVariables = false;

                // Send the data...we should only get here if we're connected
                Assert.That(_sendingData == null || _sendingData.IsCompleted, "still sending debug data");
                _sendingData = SendDebugData(_stringBuilder.ToString());   
            }
        }
    }
}
