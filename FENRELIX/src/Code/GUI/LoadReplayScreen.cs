/*
 * Lists saved client replay files as buttons and plays the chosen one. Init stops the world and
 * collects "*.clientreplay" files from ClientReplay.Root, sorted in reverse. It then places at
 * most 36 buttons in columns of 12. Activating a button closes the screen and starts playback of
 * the path stored in that button, and leaving the screen resumes the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Network;
using FENRELIX.Code.Players;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    public class LoadReplayScreen : MenuScreen
    {
        private List<GUIComponent> ReplayFileButtons = new List<GUIComponent>();
        private List<ProfileManager.SaveInfo> SaveInfos = new List<ProfileManager.SaveInfo>();

        public LoadReplayScreen()
        {
            BlockLowerInput = true;
        }

        public override void Init(ScreenManager screenManager, string styleXML = null)
        {
            base.Init(screenManager, styleXML);
            this.CreateSharedComponents();
            m_buttonArrangement = MenuScreen.ButtonArrangement.GRID;

            // Paired with World.resume in onExit, so the world stays stopped while this screen is
            // open.
            World.stop();

            Vector2 loc = m_location;
            loc.X = GUIConstants.NATIVE_TITLE_SAFE_AREA.Left + 200;
            loc.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top;
            int onScreenButtons = 0;
            float savedY = loc.Y;
            int column = 0;

            var replays = PlatformFile.DirectoryGetFiles(ClientReplay.Root, "*.clientreplay");
            // Sorting and then reversing lists the full paths in descending order.
            Array.Sort(replays);
            Array.Reverse(replays);

            // Opens the count for the first column; every later column gets its entry when the
            // previous one fills up.
            m_columnLengths.Add(0);

            var culture = System.Globalization.CultureInfo.GetCultureInfo(Localization.Lang);

            int buttonsAdded = 0;
            for (int i = 0; i < replays.Length; i++)
            {
                var filename = replays[i];
                var name = PlatformFile.GetFileNameWithoutExtension(filename);

                GUIComponentButton button = new GUIComponentButton(loc);
                button.Name = "ReplayFileButton";
                button.SelfOnActivated = LoadReplay;
                button.Owner = this;
                button.setText(name);
                button.DataValue = filename;
                ReplayFileButtons.Add(button);
                addComponent(button);

                onScreenButtons++;
                m_columnLengths[column]++;
                // Every 12th button starts a new column 600 units to the right, back at the top.
                // Otherwise the next button goes 76.8 units (twice 38.4) lower.
                if (onScreenButtons % 12 == 0)
                {
                    loc.X = loc.X + 600;
                    loc.Y = savedY;
                    column++;

                    m_columnLengths.Add(0);
                }
                else
                {
                    loc.Y = loc.Y + 38.4f * 2;
                }

                buttonsAdded++;
                // Stops after 36 buttons, three full columns of 12, so later files in the sorted
                // list are not shown.
                if (buttonsAdded >= 36)
                {
                    break;
                }
            }

            m_currentRow = 0;
            m_currentColumn = 0;
            // Selection starts at row 0, column 0, but only when at least one replay button
            // exists.
            if (ReplayFileButtons.Count > 0)
            {
                int index = calcComponentNum();

                selectComponent(ReplayFileButtons[index], null);
            }

            CancelButton = createCancelButton(this);
            CancelButton.OnActivated += ExitScreen;

            Load("Content\\Game\\GUI\\LoadReplayScreen.xml");
        }

        /// <summary>
        /// Handles input for the screen.
        /// </summary>
        /// <param name="input">The input class.</param>
        public override void HandleInput(InputHandler input)
        {
            base.HandleInput(input);
        }

        /// <summary>
        /// Resumes the world stopped in Init before the base exit logic runs.
        /// </summary>
        protected override void onExit()
        {
            World.resume();
            base.onExit();
        }

        /// <summary>
        /// Closes the screen first, then starts playback of the file path stored in the button's
        /// DataValue when it was built.
        /// </summary>
        private void LoadReplay(GUIComponent component)
        {
            ExitScreen();
            ClientReplay.LoadPlayback(component.DataValue);
        }
    }
}
