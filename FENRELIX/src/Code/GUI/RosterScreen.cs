using Microsoft.Xna.Framework;
using NLua;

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

        /// <summary>
        /// Fills the pane anew with the characters of the Lua Roster table (Main.lua), one tile
        /// each named by its FirstName, with the character's table as its LuaData.
        /// </summary>
        public static void Fill()
        {
            RosterPane.getItems().Clear();
            foreach (LuaTable character in ((LuaTable)ScriptManager.LuaInterface["Roster"]).Values)
            {
                InventoryComponent item = new InventoryComponent(ScriptManager.GetStringValue(character, "FirstName"), null, Vector2.Zero);
                item.LuaData = character;
                RosterPane.addItem(item);
            }
        }
    }
}
