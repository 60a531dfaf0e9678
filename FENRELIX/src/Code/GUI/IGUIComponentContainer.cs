namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Lookup contract returning the GUIComponent registered under a given name.
    /// </summary>
    public interface IGUIComponentContainer
    {
        GUIComponent getComponent(string name);
    }
}
