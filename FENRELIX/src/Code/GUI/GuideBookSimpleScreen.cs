using System;
using NLua;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// The guide book's simple view, opened over the guide book by its SimpleView button or the
    /// Taunt key: the selected chapter's unlocked entries in a plain list, and back.
    /// </summary>
    public class GuideBookSimpleScreen : MenuScreen
    {
        public GUIComponentTextBox EntryList { get; set; }

        public GuideBookSimpleScreen(ScreenManager screenManager) : base(screenManager)
        {
            BlockLowerInput = true;

            CreateSharedComponents();

            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = ExitScreen;

            addComponent(EntryList = new GUIComponentTextBox());

            setupInfoPanel();
            Load("Content\\Game\\GUI\\GuideBookSimpleScreen.xml");

            // The chapter GuideBookScreen shows: its tab at SelectedChapterIndex holds GuideBook's
            // table at that index plus one.
            LuaTable chapterList = ScriptManager.LuaInterface["GuideBook"] as LuaTable;
            LuaTable chapterTable = chapterList != null ? chapterList[ConfigOptions.SelectedChapterIndex + 1] as LuaTable : null;
            if (chapterTable == null)
                return;

            TitleText.ShowDisplayName(chapterTable["ChapterTitle"].ToString());
            LuaTable entryTable = chapterTable["Entries"] as LuaTable;
            for (int i = 1; entryTable != null && i <= entryTable.Values.Count; i++)
            {
                LuaTable entry = entryTable[i] as LuaTable;
                if (entry == null || !Convert.ToBoolean(entry["Unlocked"]) || entry["TextA"] == null)
                    continue;
                string text = entry["TextA"].ToString();
                EntryList.AddText(i + ". " + GameDataManager.GetDisplayName(text) + ": " + GameDataManager.GetDescription(text));
                EntryList.AddLineBreak();
            }
        }
    }
}
