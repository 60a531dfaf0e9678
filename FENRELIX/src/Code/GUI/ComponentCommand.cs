namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A command named by m_type (such as "CANCEL" or "CONTINUE") that a GUI component raises by
    /// setting Activated; the screen's handleCommands reads it and clears Activated.
    /// </summary>
    public class ComponentCommand
    {
        public string m_type;
        public bool Activated;

        public ComponentCommand(string type)
        {
            m_type = type;
        }
    }
}
