/*
 * Runs the map's Lua scripts in one NLua state. Reset builds that state: it runs the Runtime
 * chunk, registers the C# actions and conditions, records the existing globals as builtins, hooks
 * new globals for the debugger, and then runs Main.lua. Load reads the world and map script files
 * with their imports, ParseFile splits them into header and body pairs, and AddScript compiles
 * each body into a function filed by trigger. Game events call the trigger methods, which go
 * through Fire to start matching scripts as coroutines via _startScript. Update resumes those each
 * frame via _updateScripts, and the Lua Save and Load functions store and restore non-engine
 * globals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using NLua;
using NLua.Exceptions;

namespace FENRELIX
{
    /// <summary>
    /// Runs the game's Lua scripts. One Lua state (LuaInterface) holds the script runtime below,
    /// the C# actions and conditions (ScriptAction, ScriptCondition) registered by name, and
    /// RootPath/Main.lua. A map's scripts come from its world file (RootPath/World.world_scripts),
    /// then its map file (Maps/Map.scripts), each after the files it imports ("Import Name" loads
    /// RootPath/Name.txt). Each script is a header naming a Script.Trigger and a Lua body in
    /// column-0 braces; bodies run as coroutines when their trigger fires, and may wait(seconds)
    /// or waitUntil("event") until notify("event"). Update resumes waiting scripts each frame
    /// between StartUpdates and StopUpdates.
    /// </summary>
    public static class ScriptManager
    {
        /// <summary>
        /// Lua side of the scheduler and of saving. Globals starting with "_" belong to the engine
        /// and are never saved.
        /// </summary>
        private const string Runtime = @"
local threads = {}
local builtins = {}

local function step(t, ...)
    local ok, r = coroutine.resume(t.co, ...)
    if not ok then t.dead = true return tostring(r) end
    if coroutine.status(t.co) == 'dead' then t.dead = true
    elseif type(r) == 'number' then t.time, t.event = r, nil
    else t.time, t.event = nil, r end
end

function wait(seconds) coroutine.yield(tonumber(seconds) or 0) end
function waitUntil(event) coroutine.yield(tostring(event)) end
function notify(event)
    for _, t in ipairs(threads) do
        if t.event == event then t.event, t.time = nil, 0 end
    end
end

function _startScript(fn, id, name, value)
    local t = { co = coroutine.create(fn) }
    local err = step(t, { triggeredById = id, name = name, value = value })
    if not t.dead then threads[#threads + 1] = t end
    return err
end

function _updateScripts(dt)
    local errors, live, i = nil, {}, 1
    while i <= #threads do
        local t = threads[i]
        if t.time and not t.dead then
            t.time = t.time - dt
            if t.time <= 0 then
                local err = step(t)
                if err then errors = errors or {} errors[#errors + 1] = err end
            end
        end
        if not t.dead then live[#live + 1] = t end
        i = i + 1
    end
    threads = live
    return errors
end

function _stopScripts() threads = {} end
function _markBuiltins() for k in pairs(_G) do builtins[k] = true end end

-- Globals the scripts define from here on (the ones Save keeps) are handed to the script debugger.
function _trackVariables()
    setmetatable(_G, { __newindex = function(t, k, v)
        rawset(t, k, v)
        if type(k) == 'string' and not builtins[k] and k:sub(1, 1) ~= '_' then _addVariable(k) end
    end })
end

local function ser(v, seen)
    local tv = type(v)
    if tv == 'number' then return string.format('%q', v)
    elseif tv == 'boolean' then return tostring(v)
    elseif tv == 'string' then
        return (string.format('%q', v):gsub('[\128-\255]', function(c) return string.format('\\%03d', c:byte()) end))
    elseif tv == 'table' and not seen[v] then
        seen[v] = true
        local parts = {}
        for k, x in pairs(v) do
            local tk = type(k)
            if tk == 'string' or tk == 'number' or tk == 'boolean' then
                local sk, sx = ser(k, seen), ser(x, seen)
                if sk and sx then parts[#parts + 1] = '[' .. sk .. ']=' .. sx end
            end
        end
        seen[v] = nil
        table.sort(parts)
        return '{' .. table.concat(parts, ',') .. '}'
    end
end

function Save()
    local parts, only = {}, _persistOnly
    for k, v in pairs(_G) do
        if type(k) == 'string' and not builtins[k] and k:sub(1, 1) ~= '_' and (only == nil or only[k]) then
            local s = ser(v, {})
            if s then parts[#parts + 1] = '[' .. ser(k, {}) .. ']=' .. s end
        end
    end
    table.sort(parts)
    _saveData = 'return {' .. table.concat(parts, ',') .. '}'
end

-- Saved tables are merged into the live ones, so tables Main.lua sets up keep their metatables.
function Load(data, whitelist)
    if type(data) ~= 'string' then data = _bytesToString(data) end
    local fn = assert(load(data, 'save', 't', {}))
    for k, v in pairs(fn()) do
        if whitelist == nil or whitelist[k] then
            local live = rawget(_G, k)
            if type(live) == 'table' and type(v) == 'table' then
                for field, x in pairs(v) do live[field] = x end
            else
                _G[k] = v
            end
        end
    end
end
";

        /// <summary>
        /// A key is a word, then '=', then a double-quoted value or a run without spaces or commas;
        /// e.g. Name="Door A", Once=true gives two matches.
        /// </summary>
        private static readonly Regex HeaderPair = new Regex(@"(\w+)\s*=\s*(""[^""]*""|[^\s,]+)");
        /// <summary>
        /// Accepts Import or Using, with or without quotes around the name; group 2 is the name.
        /// </summary>
        private static readonly Regex ImportLine = new Regex(@"^\s*(Import|Using)\s+""?([^""\s]+)""?");

        /// <summary>
        /// Created on first read of LuaInterface; Reset disposes it and makes a new one.
        /// </summary>
        private static Lua s_lua;
        /// <summary>
        /// Loaded scripts by trigger, in the order they were parsed; Load and Reset clear it.
        /// </summary>
        private static readonly Dictionary<Script.Trigger, List<Script>> s_scripts = new Dictionary<Script.Trigger, List<Script>>();
        /// <summary>
        /// A ConcurrentQueue lets QueueCommand and Update run on different threads; commands only
        /// execute inside Update.
        /// </summary>
        private static readonly ConcurrentQueue<string> s_commands = new ConcurrentQueue<string>();
        /// <summary>
        /// While false, Update still runs queued commands but resumes no script.
        /// </summary>
        private static bool s_updating;

        /// <summary>
        /// Folder of Main.lua, the world scripts and the imports.
        /// </summary>
        public static string RootPath = Path.Combine("Content", "Scripts") + Path.DirectorySeparatorChar;

        public static readonly string[] Extensions = { ".lua", ".txt", ".scripts", ".world_scripts" };

        /// <summary>
        /// Set when the game has crashed; no script runs after that.
        /// </summary>
        public static bool HasCrashed { get; set; }

        public static bool IsParsingScripts { get; set; }

        /// <summary>
        /// True while a script body is running.
        /// </summary>
        public static bool RunningScript { get; private set; }

        /// <summary>
        /// Lua globals kept across a move to another map.
        /// </summary>
        public static List<string> s_variablesToPersist = new List<string>();

        /// <summary>
        /// Ids of Once scripts that have run; they do not run again.
        /// </summary>
        public static List<string> RemovedScripts = new List<string>();

        /// <summary>
        /// Loaded scripts that have a Name, by name.
        /// </summary>
        public static Dictionary<string, Script> NamedScripts = new Dictionary<string, Script>();

        /// <summary>
        /// The Lua state; created with the runtime, the registered functions and Main.lua on first
        /// use.
        /// </summary>
        public static Lua LuaInterface
        {
            get
            {
                // The first read builds the state, so members that use s_lua directly
                // (StopUpdates, Update, GetMemoryUsage) do nothing until something has read
                // LuaInterface.
                if (s_lua == null)
                    Reset();
                return s_lua;
            }
            set { s_lua = value; }
        }

        /// <summary>
        /// Starts a fresh Lua state: forgets running and loaded scripts and runs Main.lua again.
        /// </summary>
        public static void Reset()
        {
            if (s_lua != null)
                s_lua.Dispose();
            // Loaded scripts hold functions from the old state, so they are dropped along with it.
            s_scripts.Clear();
            NamedScripts.Clear();
            ScriptDebugger.Reset();
            s_lua = new Lua();
            // The runtime runs first, so the functions called below exist.
            s_lua.DoString(Runtime, "runtime");
            RegisterFunctions(s_lua);
            // Records every global existing now, including the runtime and the registered C#
            // functions, as builtins that Save and the debugger ignore; anything registered after
            // this call would count as a script global.
            s_lua.GetFunction("_markBuiltins").Call();
            // Installed after the marking, so only globals created from Main.lua on are reported
            // through _addVariable; __newindex fires only for absent keys, so a global is reported
            // when it is first created, not on each change.
            s_lua.GetFunction("_trackVariables").Call();
            string main = Path.Combine(RootPath, "Main.lua");
            if (File.Exists(main))
            {
                try
                {
                    // An error in Main.lua is logged, and the state keeps whatever ran before the
                    // error.
                    s_lua.DoFile(main);
                }
                catch (LuaScriptException e)
                {
                    ReportError(e);
                }
            }
        }

        /// <summary>
        /// Registers every action and condition under its name and under its ScriptFunctions
        /// names.
        /// </summary>
        private static void RegisterFunctions(Lua lua)
        {
            // The same two passes run for actions (ScriptAction, named by ScriptAction.Action) and
            // for conditions (ScriptCondition, named by ScriptCondition.Condition).
            foreach (var pair in new[] { Tuple.Create(typeof(ScriptAction), typeof(ScriptAction.Action)), Tuple.Create(typeof(ScriptCondition), typeof(ScriptCondition.Condition)) })
            {
                foreach (string name in Enum.GetNames(pair.Item2))
                {
                    // Enum names with no method found are skipped, not registered.
                    MethodInfo method = ScriptAction.FindScriptMethod(pair.Item1, name);
                    if (method != null)
                        lua.RegisterFunction(name, method);
                }
                foreach (MethodInfo method in pair.Item1.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    foreach (ScriptFunctionsAttribute attribute in method.GetCustomAttributes(typeof(ScriptFunctionsAttribute), false))
                    {
                        // Attribute names are registered after the enum names, so an attribute
                        // name equal to an enum name replaces that global.
                        foreach (string name in attribute.Functions)
                            lua.RegisterFunction(name, method);
                    }
                }
            }
            // Looked up by name, so these methods must stay public; Lua Load calls _bytesToString
            // for non-string data, and the variable hook calls _addVariable.
            lua.RegisterFunction("_bytesToString", typeof(ScriptManager).GetMethod("BytesToString"));
            lua.RegisterFunction("_addVariable", typeof(ScriptDebugger).GetMethod("AddVariable"));
        }

        /// <summary>
        /// Turns saved Lua bytes (handed to Lua as a byte array) back into a Lua string.
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            // Lua Save writes bytes 128 to 255 as decimal escapes, so saved text is plain ASCII
            // and decodes unchanged.
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// A new empty Lua table.
        /// </summary>
        public static LuaTable NewTable()
        {
            // The table is created under a scratch global and fetched; clearing the global
            // afterwards frees the name for the next call.
            LuaInterface.NewTable("_newTable");
            LuaTable table = LuaInterface.GetTable("_newTable");
            LuaInterface["_newTable"] = null;
            return table;
        }

        #region Files

        public static string ScriptsFile(string mapName)
        {
            return MapScriptsFile(mapName);
        }

        /// <summary>
        /// A map's scripts sit beside its map file, e.g. Content/Maps/Campaign.scripts.
        /// </summary>
        public static string MapScriptsFile(string mapId)
        {
            return Path.Combine(MapData.getDefaultMapPath(), mapId + ".scripts");
        }

        public static string WorldScriptsFile(string world)
        {
            // E.g. world "Forest" gives RootPath + "Forest.world_scripts".
            return Path.Combine(RootPath, world + ".world_scripts");
        }

        /// <summary>
        /// The lines of a script file; none when it does not exist.
        /// </summary>
        public static string[] LoadScripts(string file)
        {
            // A missing file reads as zero lines; HandleImport then logs a missing import, and
            // Load treats it as a file without scripts.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        /// <summary>
        /// For an "Import Name" line, reads RootPath/Name (".txt" when no extension is given) and,
        /// first, the files it imports; each file is read once and added to importOrder after
        /// its own imports.
        /// </summary>
        public static void HandleImport(string line, Dictionary<string, string[]> importedLines, List<string> importOrder)
        {
            // Any line that is not an import fails the match, so every line of a file can be
            // passed in.
            Match match = ImportLine.Match(line);
            if (!match.Success)
                return;
            string name = match.Groups[2].Value;
            // E.g. Import Utils reads Utils.txt, while Import "Door.lua" reads Door.lua.
            if (!Path.HasExtension(name))
                name += ".txt";
            if (importedLines.ContainsKey(name))
                return;

            string[] lines = LoadScripts(Path.Combine(RootPath, name));
            if (lines.Length == 0)
                Log.Error("Missing script import {0}", name);
            // Recorded before its imports are followed, so a cycle back to this file stops at the
            // check above; a missing file is stored with no lines and reported only once.
            importedLines[name] = lines;
            foreach (string importLine in lines)
                HandleImport(importLine, importedLines, importOrder);
            // Added after its imports, so a file's dependencies come earlier in importOrder; e.g.
            // a map importing A, where A imports B, gives B, A, then the map.
            importOrder.Add(name);
        }

        /// <summary>
        /// The script a header line starts, or null for any other line (blank, comment, import).
        /// </summary>
        public static Script parseScript(string line)
        {
            // The header starts with letters naming the trigger, e.g. OnDeath Name="Boss"
            // Once=true gives trigger OnDeath and two key pairs.
            string text = line.Trim();
            int end = 0;
            while (end < text.Length && char.IsLetter(text[end]))
                end++;
            Script.Trigger trigger;
            // Names match case-sensitively, so "ondeath" is not a header; any other line, such as
            // Lua outside braces, returns null.
            if (end == 0 || !Enum.TryParse(text.Substring(0, end), false, out trigger) || !Enum.IsDefined(typeof(Script.Trigger), trigger))
                return null;

            var script = new Script(trigger);
            foreach (Match pair in HeaderPair.Matches(text.Substring(end)))
            {
                // Quoted values lose their quotes; unquoted ones end at whitespace or a comma.
                string value = pair.Groups[2].Value.Trim('"');
                switch (pair.Groups[1].Value)
                {
                    case "Name": script.Name = value; break;
                    case "RequiredFlag": script.RequiredFlag = value; break;
                    case "RequiredFalseFlag": script.RequiredFalseFlag = value; break;
                    // Any value other than "true", in any letter case, leaves Once false.
                    case "Once": script.Once = value.Equals("true", StringComparison.OrdinalIgnoreCase); break;
                    // An unknown key is logged, and the script is still returned.
                    default: Log.Error("Unknown script header key {0} in: {1}", pair.Groups[1].Value, text); break;
                }
            }
            return script;
        }

        /// <summary>
        /// Loads a map's scripts (see the class summary) in place of those loaded before, and runs
        /// the Global ones.
        /// </summary>
        public static void Load(string mapScriptsFile)
        {
            // Reading LuaInterface makes sure the state exists before bodies are compiled into it.
            Lua lua = LuaInterface;
            // Drops the previous scripts; coroutines already running in Lua are left alone, since
            // _stopScripts is not called here.
            s_scripts.Clear();
            NamedScripts.Clear();

            var importedLines = new Dictionary<string, string[]>();
            var importOrder = new List<string>();
            string mapName = Path.GetFileNameWithoutExtension(mapScriptsFile);
            // The world file goes before the map file, so world scripts and their imports come
            // first.
            foreach (string file in new[] { WorldScriptsFile(Map.WorldName(mapName)), mapScriptsFile })
            {
                string id = Path.GetFileName(file);
                // A file already read as an import or as the world file is not read again.
                if (importedLines.ContainsKey(id))
                    continue;
                string[] lines = LoadScripts(file);
                foreach (string line in lines)
                    HandleImport(line, importedLines, importOrder);
                importedLines[id] = lines;
                importOrder.Add(id);
            }

            // Parsing in importOrder keeps each trigger's list in dependency order, which is the
            // order Fire starts them.
            foreach (string id in importOrder)
                ParseFile(lua, id, importedLines[id]);
            Log.Info("Loaded {0} scripts for {1}", s_scripts.Values.Sum(l => l.Count), mapName);

            // Global scripts run at once, once per Load, with no name, id 0 and no value.
            Fire(Script.Trigger.Global, null, 0, null);
        }

        /// <summary>
        /// Splits a file into scripts and compiles their bodies. Chunk lines match file lines, so
        /// Lua errors name the right line of the file.
        /// </summary>
        private static void ParseFile(Lua lua, string id, string[] lines)
        {
            // current is the last header seen outside braces; a body attaches to it, then it
            // resets, so each header owns one body.
            Script current = null;
            var body = new StringBuilder();
            int start = 0;
            int nesting = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // Only braces in column 0 count; indented braces are body text, and nested
                // column-0 braces stay in the body while changing the depth.
                if (line.StartsWith("{"))
                {
                    if (++nesting == 1)
                    {
                        // start is the opening brace's index; the body begins on the line after
                        // it.
                        start = i;
                        body.Clear();
                        continue;
                    }
                }
                else if (line.StartsWith("}"))
                {
                    if (--nesting == 0)
                    {
                        // A body with no header is logged and dropped.
                        if (current == null)
                            Log.Error("{0}:{1}: script body without a header", id, start + 1);
                        else
                            AddScript(lua, current, id, start, body.ToString());
                        current = null;
                        continue;
                    }
                    // A stray closing brace is logged and the depth reset, so the rest of the file
                    // still parses.
                    if (nesting < 0)
                    {
                        Log.Error("{0}:{1}: missing {{", id, i + 1);
                        nesting = 0;
                        continue;
                    }
                }

                if (nesting >= 1)
                    body.Append(line).Append(line.TrimEnd().EndsWith("return") ? ";\n" : "\n");
                else
                    current = parseScript(line) ?? current;
            }
            // An unclosed body at the end of the file is logged, and its script is never compiled.
            if (nesting > 0)
                Log.Error("{0}:{1}: missing }}", id, start + 1);
        }

        private static void AddScript(Lua lua, Script script, string id, int start, string body)
        {
            // The id is the file name plus the 1-based line of the opening brace, e.g.
            // "Forest.scripts:12"; RemovedScripts tracks Once scripts by it.
            script.Id = id + ":" + (start + 1);
            string chunk = new string('\n', start) + "return function(triggerArgs)\n" + body + "end";
            try
            {
                // Running the chunk only returns the wrapped function; the body runs later with
                // triggerArgs set to the table _startScript passes.
                script.Function = (LuaFunction)lua.LoadString(chunk, id).Call()[0];
            }
            catch (LuaScriptException e)
            {
                // A body that fails to compile is logged and left out of s_scripts.
                ReportError(e);
                return;
            }

            List<Script> list;
            if (!s_scripts.TryGetValue(script.m_trigger, out list))
            {
                list = new List<Script>();
                s_scripts.Add(script.m_trigger, list);
            }
            list.Add(script);
            if (!string.IsNullOrEmpty(script.Name))
                NamedScripts[script.Name] = script;
        }

        #endregion

        #region Running

        public static void StartUpdates()
        {
            // Starts nothing by itself; waiting coroutines resume at the next Update.
            s_updating = true;
        }

        /// <summary>
        /// Ends every running script; nothing resumes until StartUpdates.
        /// </summary>
        public static void StopUpdates()
        {
            s_updating = false;
            // Uses s_lua rather than LuaInterface, so stopping never creates a state; _stopScripts
            // drops every coroutine, so waiting scripts are abandoned, not paused.
            if (s_lua != null)
                s_lua.GetFunction("_stopScripts").Call();
        }

        /// <summary>
        /// Once per frame: runs queued console commands, then resumes the scripts whose wait is
        /// over.
        /// </summary>
        public static void Update(float elapsedSeconds)
        {
            // After a crash neither commands nor scripts run, and queued commands stay queued.
            if (HasCrashed)
                return;
            string command;
            while (s_commands.TryDequeue(out command))
                Run(() => LuaInterface.DoString(command, "command"));
            if (!s_updating || s_lua == null)
                return;

            object[] result = null;
            // _updateScripts subtracts elapsedSeconds from each timed wait and resumes those at or
            // below zero; e.g. wait(0.5) with 0.2-second frames resumes on the third Update. Event
            // waits have no time until notify sets it to 0, so they resume on the next Update, and
            // a coroutine that fails is dropped with its error returned.
            Run(() => result = s_lua.GetFunction("_updateScripts").Call(elapsedSeconds));
            ScriptDebugger.TrackVariableChanges(s_lua);
            // _updateScripts returns nil when nothing failed, which gives no table here.
            var errors = result != null && result.Length > 0 ? result[0] as LuaTable : null;
            if (errors != null)
            {
                foreach (object error in errors.Values)
                    Log.Error("Script error: {0}", error);
            }
        }

        /// <summary>
        /// Lua code (from the debug console or the Hostess server) to run at the next Update.
        /// </summary>
        public static void QueueCommand(string luaCode)
        {
            // The code is not checked here; a compile error shows up when Update runs it.
            s_commands.Enqueue(luaCode);
        }

        private static void Run(System.Action action)
        {
            // Restoring the earlier value instead of false keeps RunningScript true until the
            // outermost Run ends when a script's action fires a trigger that runs another Run.
            bool wasRunning = RunningScript;
            RunningScript = true;
            try
            {
                // Only LuaScriptException is caught; other exceptions leave with RunningScript
                // restored by finally.
                action();
            }
            catch (LuaScriptException e)
            {
                ReportError(e);
            }
            finally
            {
                RunningScript = wasRunning;
            }
        }

        private static void ReportError(LuaScriptException e)
        {
            // For errors from C# code called by Lua, the full inner exception is logged instead of
            // the message.
            Log.Error("Script error: {0}", e.IsNetException && e.InnerException != null ? e.InnerException.ToString() : e.Message);
        }

        /// <summary>
        /// Starts every script of the trigger whose name and flags match.
        /// </summary>
        private static void Fire(Script.Trigger trigger, string name, int triggeredById, object value)
        {
            Fire(trigger, name, null, triggeredById, value);
        }

        private static void Fire(Script.Trigger trigger, string name, string groupName, int triggeredById, object value)
        {
            List<Script> scripts;
            // A trigger with no loaded scripts returns before touching s_lua.
            if (HasCrashed || !s_scripts.TryGetValue(trigger, out scripts))
                return;

            // Loops over a copy, so changes to the trigger's list while a script runs up to its
            // first wait do not disturb the loop.
            foreach (Script script in scripts.ToArray())
            {
                // Unnamed scripts run for every event of the trigger; a named one runs only when
                // its Name equals the event's name or the thing's first group name, e.g. a script
                // named Guards runs for any thing whose first group is Guards.
                if (!string.IsNullOrEmpty(script.Name) && script.Name != name && script.Name != groupName)
                    continue;
                if (!string.IsNullOrEmpty(script.RequiredFlag) && !HasScriptFlag(script.RequiredFlag))
                    continue;
                if (!string.IsNullOrEmpty(script.RequiredFalseFlag) && HasScriptFlag(script.RequiredFalseFlag))
                    continue;
                // Once scripts are marked before they run, so a body that fails still uses up its
                // run, and a re-fire from inside the body skips it.
                if (script.Once)
                {
                    if (RemovedScripts.Contains(script.Id))
                        continue;
                    RemovedScripts.Add(script.Id);
                }

                object[] result = null;
                // _startScript runs the body at once, up to its first wait or its end, with
                // triggerArgs fields triggeredById, name and value; only a coroutine still waiting
                // is kept.
                Run(() => result = s_lua.GetFunction("_startScript").Call(script.Function, triggeredById, name, value));
                // A string result is the coroutine's error text; the remaining scripts still run.
                if (result != null && result.Length > 0 && result[0] is string)
                    Log.Error("Script error in {0}: {1}", script, result[0]);
            }
        }

        private static void FireThing(Script.Trigger trigger, Thing thing, object value)
        {
            // A null thing fires without a name, so only the trigger's unnamed scripts run.
            if (thing == null)
                Fire(trigger, null, 0, value);
            else
                Fire(trigger, thing.GetName(), thing.getFirstGroupName(), thing.Id, value);
        }

        private static bool HasScriptFlag(string flag)
        {
            // A flag set in any of the three sets counts.
            return ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, flag)
                || ProgressManager.hasFlag(ProgressManager.FlagSet.GLOBAL_SCRIPTS, flag)
                || ProgressManager.hasFlag(ProgressManager.FlagSet.LOCAL_SCRIPTS, flag);
        }

        #endregion

        #region Triggers

        public static void OnAnyLoad() { Fire(Script.Trigger.OnAnyLoad, null, 0, null); }

        /// <summary>
        /// Runs the OnMapLoad scripts, except right after a save was restored (the restored state
        /// already holds what they set up).
        /// </summary>
        public static void OnLoad()
        {
            // The suppression lasts for one call; it is cleared here, so the next OnLoad runs the
            // scripts.
            if (ProgressManager.SuppressLoadScripts)
            {
                ProgressManager.SuppressLoadScripts = false;
                return;
            }
            Fire(Script.Trigger.OnMapLoad, null, 0, null);
        }

        /// <summary>
        /// The flag name is the event name and the set's name is the value, so a script named after
        /// a flag runs for it in any set.
        /// </summary>
        public static void checkFlag(ProgressManager.FlagSet set, string name) { Fire(Script.Trigger.OnFlag, name, 0, set.ToString()); }
        public static void onFlagFalse(ProgressManager.FlagSet set, string name) { Fire(Script.Trigger.OnFlagFalse, name, 0, set.ToString()); }

        public static void onCardDrawn(string cardName) { Fire(Script.Trigger.OnCardDrawn, cardName, 0, null); }
        /// <summary>
        /// For played and discarded cards the value is the base card name.
        /// </summary>
        public static void onCardPlayed(string cardName, string baseCardName) { Fire(Script.Trigger.OnCardPlayed, cardName, 0, baseCardName); }
        public static void OnCardDiscarded(string cardName, string baseCardName) { Fire(Script.Trigger.OnCardDiscarded, cardName, 0, baseCardName); }
        public static void OnCardBought(string cardName) { Fire(Script.Trigger.OnCardBought, cardName, 0, null); }
        public static void OnCardHealed(string cardName) { Fire(Script.Trigger.OnCardHealed, cardName, 0, null); }
        public static void OnCardFailedToPlay(string cardName) { Fire(Script.Trigger.OnCardFailedToPlay, cardName, 0, null); }

        /// <summary>
        /// triggeredById is the used thing and the value is the user's id, or 0 without a user.
        /// </summary>
        public static void onUsed(Thing used, Thing user) { FireThing(Script.Trigger.OnUsed, used, user != null ? user.Id : 0); }
        public static void onDeath(Thing victim, Thing killer) { FireThing(Script.Trigger.OnDeath, victim, killer != null ? killer.Id : 0); }
        /// <summary>
        /// Only amount reaches scripts; maxAmount and source are not passed on.
        /// </summary>
        public static void onHealed(Thing thing, float amount, float maxAmount, string source) { FireThing(Script.Trigger.OnHealed, thing, amount); }
        /// <summary>
        /// The value is the player index.
        /// </summary>
        public static void OnActiveUnitChanged(Thing unit, int playerIndex) { FireThing(Script.Trigger.OnActiveUnitChanged, unit, playerIndex); }
        public static void OnActiveUseTarget(Thing target, Thing user) { FireThing(Script.Trigger.OnActiveUseTarget, target, user != null ? user.Id : 0); }
        public static void OnAutoUseQueued(Thing target) { FireThing(Script.Trigger.OnAutoUseQueued, target, null); }
        public static void OnComeToRest(Thing thing) { FireThing(Script.Trigger.OnComeToRest, thing, null); }
        public static void OnTakeoff(Thing thing) { FireThing(Script.Trigger.OnTakeoff, thing, null); }
        public static void OnRising(Thing thing) { FireThing(Script.Trigger.OnRising, thing, null); }
        public static void OnFalling(Thing thing) { FireThing(Script.Trigger.OnFalling, thing, null); }
        public static void onWrapAround(Thing thing) { FireThing(Script.Trigger.OnWrapAround, thing, null); }

        public static void OnControlHotSwap() { Fire(Script.Trigger.OnControlHotSwap, null, 0, null); }
        public static void OnPlayerMoved() { Fire(Script.Trigger.OnPlayerMoved, null, 0, null); }
        public static void OnTooltipClicked(string tooltipId) { Fire(Script.Trigger.OnTooltipClicked, tooltipId, 0, null); }

        public static void onTriggerFired(string triggerName, Thing triggeredBy)
        {
            // The event name is the trigger's name and triggeredById is the thing that set it off;
            // unlike FireThing, no group name is matched.
            Fire(Script.Trigger.OnTriggerFired, triggerName, triggeredBy != null ? triggeredBy.Id : 0, null);
        }

        #endregion

        #region Values and saves

        public static bool GetBoolValue(string name)
        {
            object value = LuaInterface[name];
            // nil and false are false; anything else, including 0 and "", is true, as in Lua.
            return value is bool ? (bool)value : value != null;
        }

        public static int GetIntegerValue(string name)
        {
            return ToInt(LuaInterface[name]);
        }

        public static int GetIntegerValue(LuaTable table, string key)
        {
            return table != null ? ToInt(table[key]) : 0;
        }

        public static string GetStringValue(LuaTable table, string key)
        {
            object value = table != null ? table[key] : null;
            // Invariant culture keeps numbers in Lua form, e.g. 1.5 stays "1.5" whatever the
            // system locale.
            return value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        private static int ToInt(object value)
        {
            // Lua numbers arrive as long or double; Convert.ToInt32 rounds a double to the nearest
            // even integer on ties, e.g. 2.5 gives 2 and 3.5 gives 4, and throws OverflowException
            // when out of range.
            if (value is long || value is double)
                return Convert.ToInt32(value);
            int result;
            // Integer strings parse; anything else, including nil, a table or "2.5", gives 0.
            return value is string && int.TryParse((string)value, out result) ? result : 0;
        }

        /// <summary>
        /// Bytes the Lua state uses.
        /// </summary>
        public static long GetMemoryUsage()
        {
            if (s_lua == null)
                return 0;
            // Lua's count gives whole kilobytes and countb the remaining bytes, e.g. 2 and 100
            // give 2148.
            return (long)s_lua.State.GarbageCollector(KeraLua.LuaGC.Count, 0) * 1024 + s_lua.State.GarbageCollector(KeraLua.LuaGC.Countb, 0);
        }

        /// <summary>
        /// While suspended, Save keeps only the globals named in s_variablesToPersist.
        /// </summary>
        public static void SuspendNonPersisted()
        {
            // Replaces any earlier _persistOnly table; Lua Save then keeps a global only when its
            // name is set in it, and the leading "_" keeps the table itself out of the save.
            LuaInterface.NewTable("_persistOnly");
            LuaTable only = LuaInterface.GetTable("_persistOnly");
            foreach (string name in s_variablesToPersist)
                only[name] = true;
        }

        public static void RestoreNonPersisted()
        {
            // With _persistOnly nil, Save keeps all non-engine globals again.
            LuaInterface["_persistOnly"] = null;
        }

        /// <summary>
        /// Restores a developer save by its path (on the developer save device).
        /// </summary>
        public static void StartDevLoad(string saveFilePath)
        {
            ILoadData loadData;
            Code.Platform.LoadResult result = ProgressManager.DevLoad(ProfileManager.ActiveProfile, saveFilePath, out loadData);
            // On any result but Loaded, running scripts and progress are left as they were.
            if (result != Code.Platform.LoadResult.Loaded)
            {
                Log.Error("Dev load of {0} failed: {1}", saveFilePath, result);
                return;
            }
            // Scripts stop before progress is reset and restored, so no old coroutine resumes into
            // the restored state; they stay stopped until StartUpdates.
            StopUpdates();
            ProgressManager.Reset();
            ProgressManager.Restore(loadData);
        }

        #endregion
    }
}
