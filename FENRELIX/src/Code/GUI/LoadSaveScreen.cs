using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Lists the saves (three columns of twelve) and loads the one chosen; LoadLastManualLoad
    /// loads the last save chosen here again. Layout: Content\Game\GUI\LoadSaveScreen.xml
    /// (SaveFileButton for every save).
    /// </summary>
    public class LoadSaveScreen : MenuScreen
    {
        private const int ButtonsPerColumn = 12;
        private const int MaxButtons = 36;

        private static string s_lastManualLoad;

        public LoadSaveScreen(ScreenManager screenManager) : base(screenManager)
        {
            BlockLowerInput = true;
            m_buttonArrangement = ButtonArrangement.GRID;
            CreateSharedComponents();
            TitleText.setText(GameDataManager.GetDisplayName("LoadSave"));

            string[] saves = ProgressManager.GetSaves() ?? new string[0];
            Vector2 start = new Vector2(GUIConstants.NATIVE_TITLE_SAFE_AREA.Left + 200, GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 120);
            GUIComponentButton first = null;
            for (int i = 0; i < saves.Length && i < MaxButtons; i++)
            {
                if (i % ButtonsPerColumn == 0) m_columnLengths.Add(0);
                m_columnLengths[m_columnLengths.Count - 1]++;
                var button = new GUIComponentButton(start + new Vector2((i / ButtonsPerColumn) * 600f, (i % ButtonsPerColumn) * 64f))
                {
                    Name = "SaveFileButton",
                    Owner = this,
                    DataValue = SavePath(saves[i]),
                };
                button.setText(PlatformFile.GetFileNameWithoutExtension(saves[i]));
                button.SelfOnActivated = LoadSave;
                addComponent(button);
                if (first == null) first = button;
            }
            CancelButton = createCancelButton(this);
            CancelButton.OnActivated = ExitScreen;
            Load("Content\\Game\\GUI\\LoadSaveScreen.xml");
            if (first != null) selectComponent(first);
        }

        /// <summary>
        /// The full path of a listed save (the save list gives names on the local save device;
        /// a dev load takes a path).
        /// </summary>
        private static string SavePath(string save)
        {
            IPlatformSaveDevice device = ProfileManager.LocalSaveDevice;
            return device != null && !System.IO.Path.IsPathRooted(save) ? device.FilePath(null, null, save) : save;
        }

        private void LoadSave(GUIComponent component)
        {
            s_lastManualLoad = component.DataValue;
            ExitScreen();
            ScriptManager.StartDevLoad(component.DataValue);
        }

        /// <summary>
        /// Loads again the save last chosen on this screen, if any.
        /// </summary>
        public static void LoadLastManualLoad()
        {
            if (s_lastManualLoad != null) ScriptManager.StartDevLoad(s_lastManualLoad);
        }
    }
}
