/*
 * Identifies a script by three strings; two ids match only when all three match ordinally, and the
 * hash is built from those same three values.
 */
using System;

namespace FENRELIX {
	public struct ScriptId
	{
		public string Line;
		public string Lua;
		public string File;
		
		public ScriptId(string line, string lua, string file) {
			Line = line;
			Lua = lua;
			File = file;
		}
		
		public bool Equals(ScriptId s) {
			// Every field must be non-null here, since each is dereferenced; a default(ScriptId)
			// has null fields.
			return Line.Equals(s.Line) && Lua.Equals(s.Lua) && File.Equals(s.File);
		}
		
		public override bool Equals(object obj) {
			if(!(obj is ScriptId))
				return false;
			return Equals((ScriptId)obj);
		}
		public override int GetHashCode ()
		{
			const int p = 281;
			int result = 389;
			// The multiplication can overflow; in the default unchecked context it wraps around
			// instead of throwing.
			result = result * p + Line.GetHashCode();
			result = result * p + Lua.GetHashCode();
			result = result * p + File.GetHashCode();
			return result;
		}
				
		public static bool operator == (ScriptId a, ScriptId b) {
			return a.Line.Equals(b.Line) && a.Lua.Equals(b.Lua) && a.File.Equals(b.File);
		}
		
		public static bool operator != (ScriptId a, ScriptId b) {
			return !(a == b);
		}
	}
}
