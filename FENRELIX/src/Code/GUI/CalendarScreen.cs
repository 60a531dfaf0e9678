/*
 * Builds a menu screen that lists calendar entries from the Lua GuideBook table as a horizontal
 * row of items, shows the selected item's description and lists the quest descriptions named by
 * every node's QuestMenuOptions. Init builds the components, fills them from Lua, loads the XML
 * layout and then selects the last item. HandleInput keeps the mouse-over component and the
 * description text in step with the selection each frame.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI.Input;
using NLua;

namespace FENRELIX.Code.GUI
{
    public class CalendarScreen : MenuScreen
    {
        public GUIComponentHorizontalScrollPane ItemPane { get; set; }
        public GUIComponentTextBox ActiveItemDescription { get; set; }
        public GUIComponentTextBox QuestBox { get; set; }

        public CalendarScreen()
            : base()
        {
        }

        public override void Init(ScreenManager screenManager, String styleXML = null)
        {
            base.Init(screenManager, styleXML);

            CreateSharedComponents();

            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = () => 
            {
                ExitScreen();
             };

            addComponent(ItemPane = new GUIComponentHorizontalScrollPane(Vector2.Zero, Rectangle.Empty, null));
            addComponent(ActiveItemDescription = new GUIComponentTextBox());
            addComponent(QuestBox = new GUIComponentTextBox());

            // The GuideBook global is cast straight to a table, and the table at its key 7
            // supplies the Entries list.
            LuaTable guideBook = (LuaTable)ScriptManager.LuaInterface["GuideBook"];
            LuaTable tempTable = (LuaTable)guideBook[7];
            if (tempTable != null)
            {
                LuaTable entries = (LuaTable)tempTable["Entries"];
                if (entries != null)
                {
                    int j = 0;
                    int k = 0;
                    // Entries are read from the highest index down to 1, so the pane shows them in
                    // reverse. With 3 entries, the reads are 3, 2, 1 and the ItemIndex values are
                    // 1, 2, 3. An entry without Data is skipped but still uses up an index.
                    while (j < entries.Values.Count)
                    {
                        LuaTable entry = (LuaTable)entries[entries.Values.Count - k];
                        k++;
                        j++;

                        LuaTable datatable = (LuaTable)entry["Data"];
                        if (datatable != null)
                        {
                            string name = entry["Text"].ToString();
                            InventoryComponent item = new InventoryComponent(name, null, Vector2.Zero);
                            item.Name = "Item";
                            item.ItemIndex = k;
                            item.AutoUnmarkNew = false;
                            item.ItemDescription.Clear();
                            item.LuaData = datatable;

                            ItemPane.addItem(item);
                        }
                    }
                }
            }


            setupInfoPanel();
            Load("Content\\Game\\GUI\\CalendarScreen.xml");

            foreach (InventoryComponent component in ItemPane.getItems())
            {
                // The CalendarData global is set to each item's table just before that item's name
                // text updates with zero elapsed time. After the loop, it holds the last item's
                // table.
                ScriptManager.LuaInterface["CalendarData"] = component.LuaData;
                component.NameText.Update(0f);
            }

            
            LuaTable nodedata = ScriptManager.LuaInterface["NodeData"] as LuaTable;
            foreach (DictionaryEntry nodematch in (IDictionary)ScriptManager.LuaInterface.GetTableDict(nodedata))
            {
                LuaTable node = nodematch.Value as LuaTable;
                LuaTable quests = node["QuestMenuOptions"] as LuaTable;
                if (quests != null)
                {

                    foreach (DictionaryEntry quest in (IDictionary)ScriptManager.LuaInterface.GetTableDict(quests))
                    {
                        string questval = quest.Value as string;
                        String displaytext = GameDataManager.GetDisplayName(questval + "_QuestDescription");
                        // The blank-line spacer is added before each description, so the box also
                        // starts with one.
                        QuestBox.AddText(" \n \n ");
                        QuestBox.AddText(displaytext);
                    }
                }

            }

            // Selects the last item and then calls its onSelected handler and fills the
            // description directly.
            ItemPane.SilentSelectLast();
            if (ItemPane.getSelected() is InventoryComponent component2)
            {
                component2.onSelected(null);
                ActiveItemDescription.SetText(GameDataManager.GetDescription(component2.ItemName));
            }
        }

        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);

            if (ConfigOptions.UseMouse || ConfigOptions.GamepadCursorControl)
            {
                GUIComponent mouseOver = ItemPane.UpdateMouseOver(input.GetMenuCursorLocation());
                // A null result keeps the previous mouse-over component rather than clearing it.
                if (mouseOver != null)
                    m_mouseOverComponent = mouseOver;
            }

            // The selection is read before scrolling, so markViewed and the description below use
            // the item that was selected when this frame began.
            InventoryComponent component = ItemPane.getSelected() as InventoryComponent;
            //Handle scrolling for both mouse and buttons
            handleListScrolling(input, ItemPane, component);


            if (component != null)
            {
                component.markViewed();
                ActiveItemDescription.SetText(GameDataManager.GetDescription(component.ItemName));
            }

        }
    }
}
