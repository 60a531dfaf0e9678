using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// The character roster. Its pane of characters (InventoryComponents carrying each one's Lua
    /// data) is shared, so the roster's tab screens such as CharacterBioScreen show whichever
    /// character is selected in it.
    /// </summary>
    public static class RosterScreen
    {
        public static readonly GUIComponentHorizontalScrollPane RosterPane =
            new GUIComponentHorizontalScrollPane(Vector2.Zero, Rectangle.Empty, null);
    }
}
