namespace Editor
{
    /// <summary>
    /// One script body to check: its file, its Lua text and the 0-based line of its opening brace.
    /// </summary>
    public class ScriptErrorCheckInfo
    {
        public string FileName { get; private set; }
        public string Lua { get; private set; }
        public int LineNum { get; private set; }

        public ScriptErrorCheckInfo(string fileName, string lua, int lineNum)
        {
            FileName = fileName;
            Lua = lua;
            LineNum = lineNum;
        }
    }
}
