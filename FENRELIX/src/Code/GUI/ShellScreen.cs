namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A full-screen page of the shell (announcements, patch notes): the constructor builds its
    /// components with CreateComponents.
    /// </summary>
    public class ShellScreen : MenuScreen
    {
        public ShellScreen(ScreenManager screenManager) : base(screenManager)
        {
            BlockLowerInput = true;
            CreateComponents();
        }
    }
}
