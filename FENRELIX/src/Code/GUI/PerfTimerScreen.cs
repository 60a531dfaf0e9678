/*
 * Debug overlay that lists the perf timer averages as cyan text lines and offers a Continue
 * button. The world is stopped while it is open and resumed when Continue is used. Pressing X
 * resets the timers, but the lines shown stay as they were built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX.Code.GUI
{
    //=============================================================
    public class PerfTimerScreen : MenuScreen
    {
        //---------------------------------------------
        List<GUIComponentText> m_lines = new List<GUIComponentText>();

        //---------------------------------------------
        public PerfTimerScreen(ScreenManager screenManager) :
            base (screenManager)
        {
            
            m_location = GUIConstants.SCREEN_CENTER;
            m_size = GUIConstants.FULL_SCREEN;

            // put immediately below title so it doesnt fall off screen on handhelds
            {
                // Lines start at the top-left of the title-safe area and move down 20 units each.
                Vector2 anchor = new Vector2((float)GUIConstants.NATIVE_TITLE_SAFE_AREA.Left, (float)GUIConstants.NATIVE_TITLE_SAFE_AREA.Top);

                Vector2 location = anchor;

                List<String> averages = PerfTimerManager.displayTimerAverages();
                for(int i = 0; i < averages.Count; ++i)
                {
                    // A "Worst:" line starts a second column 800 units to the right, back at the
                    // top.
                    if (averages[i].Equals("Worst:"))
                    {
                        location.X += 800;
                        location.Y = anchor.Y;
                    }


                    GUIComponentText debugText = new GUIComponentText(location);
                    debugText.setFont(Fonts.Debug);
                    debugText.setText(averages[i]);
                    debugText.setTextColor(Color.Cyan);
                    debugText.OutlineThickness = 0;
                    debugText.setOutlineColor(Color.TransparentBlack);
                    m_lines.Add(debugText);

                    addComponent(debugText);

                    //change to new line
                    location.Y += 20;
                }
            }

            {
                Vector2 location = getExitButtonLocation();

                GUIComponentButton button = new GUIComponentButton(location);
                button.setCommand("CONTINUE");
                button.setText("Continue");
                // Continue answers Enter and the gamepad B button, and it is selected at once so
                // it can be activated right away.
                button.setHotkey(Keys.Enter);
                button.setGamepadButton(Buttons.B);
                button.setJustification(Justification.CENTER);
                button.OnActivated = exit;
                addComponent(button);
                selectComponent(button);

                World.stop();
            }
        }

        //---------------------------------------------
        public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            base.HandleInput(input);
            // X resets the timer data; the text built in the constructor is not rebuilt.
            if( input.wasButtonPressed( Buttons.X ) )
            {
                PerfTimerManager.resetTimers();
            }
        }

        //---------------------------------------------
        private void exit()
        {
            // Resumes the world that the constructor stopped.
            ExitScreen();
            World.resume();
        }
    }
}
