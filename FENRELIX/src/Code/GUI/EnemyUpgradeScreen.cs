/*
 * Shows the limiter screen. It is a grid of toggles for the upgrades listed on the
 * "1_BaseAttacker" unit data, and it saves each toggle's on/off state as an UPGRADE_RANKS counter
 * (1 on, 0 off). The constructor builds the widgets, lays out one UpgradeComponent per upgrade and
 * restores saved states, then pauses the world and player and ends with OnLimitersChanged. Each
 * Toggle calls back into OnLimitersChanged, which rewrites every counter and refreshes the count,
 * the Lua-computed XP bonus and the city symbol fill. On exit the counters are applied to or
 * removed from every unit, after supply checks that may discard cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NLua;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI
{
    //=============================================================
    /// <summary>
    /// AKA: Limiters
    /// </summary>
    public sealed class EnemyUpgradeScreen : MenuScreen
    {
        /// <summary>
        /// Screen this one was opened over. When null, onExit resumes the world and resets the menu
        /// audio filter, and exit shows its discard and recycle messages only when it is not null.
        /// </summary>
        private MenuScreen m_originScreen;

        /// <summary>
        /// One component per upgrade, in the order m_unitData.Upgrades lists them; the constructor
        /// selects index 0, and OnLimitersChanged, CalcNumActive and Update all walk this list.
        /// </summary>
        private List<UpgradeComponent> m_upgradeButtons = new List<UpgradeComponent>();

        /// <summary>
        /// Unit data named "1_BaseAttacker", loaded in setupItemButtons; its Upgrades list drives
        /// the buttons, the description lookups and the apply/remove loop in exit.
        /// </summary>
        private UnitData m_unitData;

        /// <summary>
        /// Navigation grid indexed [column, row], four columns by three rows. Cells at row 1,
        /// columns 0 and 3 are never filled, nor are cells past the last button, so HandleInput
        /// must step over null entries.
        /// </summary>
        private GUIComponent[,] SelectionGrid = new GUIComponent[4, 3];

        private string m_selectedWeaponName;

        public GUIComponentImage Sockets           { get; set; }
        public GUIComponentImage CitySymbolBack    { get; set; }
        public GUIComponentImage CitySymbol        { get; set; }
        public GUIComponentImage CitySymbolFill    { get; set; }
        public GUIComponentImage CitySymbolFillGlow{ get; set; }

        public GUIComponentImage TitleIcon { get; set; }
        public GUIComponentImage TitleLine { get; set; }

        public GUIComponentImage SelectionHighlight { get; set; }

        public GUIComponentImage DescriptionTitleIcon { get; set; }
        public GUIComponentImage DescriptionTitleLine { get; set; }
        public GUIComponentText  DescriptionTitleText { get; set; }

        public GUIComponentImage    DescriptionPanel      { get; set; }
        public GUIComponentText     SelectionName         { get; set; }
        public GUIComponentText     SelectionType         { get; set; }
        public GUIComponentImage    SelectionImage        { get; set; }
        public GUIComponentText     SelectionDescriptionTitle { get; set; }
        public GUIComponentTextBox  SelectionDescription  { get; set; }

        public GUIComponentText SummaryTitle { get; set; }
        public GUIComponentText SummaryCount { get; set; }
        public GUIComponentText SummaryBonus { get; set; }

        public GUIComponentAnimation YButtonIndicator { get; set; }

        //---------------------------------------------
        public EnemyUpgradeScreen(ScreenManager screenManager, MenuScreen originScreen) : 
            base(screenManager)
        {
            m_originScreen = originScreen;
            // GRID arrangement pairs with the m_columnLengths and m_currentRow/m_currentColumn
            // state that setupItemButtons fills and HandleInput moves.
            m_buttonArrangement = MenuScreen.ButtonArrangement.GRID;

            CreateBack(1.0f);
            CreateBackground(null);

            addComponent(CitySymbolBack       = new GUIComponentImage(Vector2.Zero));
            addComponent(CitySymbolFill       = new GUIComponentImage(Vector2.Zero));
            addComponent(CitySymbol           = new GUIComponentImage(Vector2.Zero));
            addComponent(CitySymbolFillGlow   = new GUIComponentImage(Vector2.Zero));
            addComponent(Sockets              = new GUIComponentImage(Vector2.Zero));
            addComponent(TitleIcon            = new GUIComponentImage(Vector2.Zero));
            addComponent(TitleLine            = new GUIComponentImage(Vector2.Zero));
            TitleText = MenuScreen.createTitleText(this);
            addComponent(SelectionHighlight   = new GUIComponentImage(Vector2.Zero));

            int numLimiters = ProgressManager.getFlagSetCount(ProgressManager.FlagSet.LIMITERS_UNLOCKED);
            int numViewed = ProgressManager.getFlagSetCount(ProgressManager.FlagSet.LIMITERS_VIEWED);

            {//add description area
                addComponent(DescriptionTitleIcon = new GUIComponentImage(Vector2.Zero));
                addComponent(DescriptionTitleLine = new GUIComponentImage(Vector2.Zero));
                addComponent(DescriptionTitleText = new GUIComponentText(Vector2.Zero));
                addComponent(DescriptionPanel = new GUIComponentImage(Vector2.Zero));
                addComponent(SelectionName = new GUIComponentText(Vector2.Zero));
                addComponent(SelectionType = new GUIComponentText(Vector2.Zero));
                addComponent(SelectionImage = new GUIComponentImage(Vector2.Zero));
                addComponent(SelectionDescriptionTitle = new GUIComponentText(Vector2.Zero));
                addComponent(SelectionDescription = new GUIComponentTextBox(Vector2.Zero));
            }

            {//add summary area
                addComponent(SummaryTitle = new GUIComponentText(Vector2.Zero));
                addComponent(SummaryCount = new GUIComponentText(Vector2.Zero));
                addComponent(SummaryBonus = new GUIComponentText(Vector2.Zero));
            }

            // Confirm toggles the selected limiter through ToggleSelected, which acts only under
            // mouse control; Update relabels and enables or disables this button as the selection
            // changes.
            ConfirmButton = createConfirmButtonOnly(this);
            ConfirmButton.OnActivated = ToggleSelected;
            CancelButton = createCancelButton(this);

            YButton = createButtonY(this);
            YButton.OnActivated = OpenInspectScreen;
            YButton.setHotkey(Keys.I);
            YButton.ShowAndEnable();
            addComponent(YButtonIndicator = new GUIComponentAnimation());

            // setupItemButtons calls Toggle on limiters saved as active, and Toggle calls
            // OnLimitersChanged, which writes to SummaryCount and SummaryBonus, so those
            // components must already exist at this point.
            setupItemButtons();
            setupInfoPanel();
            Load("Content\\Game\\GUI\\EnemyUpgradeScreen.xml");

            // Start the cursor on the first limiter, which also fills the description panel
            // through selectComponent.
            if (m_upgradeButtons.Count > 0)
            {
                selectComponent(m_upgradeButtons[0]);
            }

            // Mouse and non-mouse setups get different first hint text keys.
            if (ConfigOptions.UseMouse)
            {
                displayInfoPanelOnce(GameDataManager.getDisplayName("EnemyUpgradeScreen_Info_Initial_Mouse"), true);
            }
            else
            {
                displayInfoPanelOnce(GameDataManager.getDisplayName("EnemyUpgradeScreen_Info_Initial"), true);
            }

            // Gameplay is paused while the screen is open: the world stops and the first player
            // unit drops any weapon activity and stops.
            World.stop();
            PlayerUnit playerUnit = PlayerManager.getFirstPlayerUnit();
            playerUnit.cancelWeaponActivity();
            playerUnit.stop();

            // Called last, after Load, so the saved counters, the summary text and the city symbol
            // fill match the restored button states and CitySymbol's laid-out location.
            OnLimitersChanged();
        }

        //---------------------------------------------
        void ToggleSelected()
        {
            // Only acts when the mouse is in use and keyboard menu control is off; otherwise the
            // press does nothing here.
            if (!ConfigOptions.UseMouse || ConfigOptions.KeyboardMenuControl)
                return;

            UpgradeComponent c = m_selectedComponent as UpgradeComponent;

            // Locked limiters cannot be switched on; Toggle also checks Locked.
            if (c != null && !c.Locked)
                c.Toggle();
        }

        //---------------------------------------------
        void setupItemButtons()
        {
            // numButtonsAdded counts cells passed, skipped holes included, and drives both the row
            // wrapping and how many columns are created.
            int numButtonsAdded = 0;
            int row = 0;
            int column = 0;
            // m_columnLengths holds how many cells each column spans; it starts as one column of
            // length zero and grows to four columns during the first row.
            m_columnLengths.Clear();
            m_columnLengths.Add(0);

            Vector2 anchor = Vector2.Zero;
            // The first cell sits at (304, 270); later cells are 250 apart across and 180 apart
            // down.
            anchor.X = 304;
            anchor.Y = 270;
            float originalX = anchor.X;

            // Restart circuit numbering so the first button of each new screen gets circuit
            // texture 01, the second 02, and so on.
            UpgradeComponent.CircuitNum = 1;
            m_unitData = GameDataManager.getUnitData("1_BaseAttacker");

            foreach(var upgradeData in m_unitData.Upgrades)
            {
                // add toggle to weapons view               
                UpgradeComponent button = new UpgradeComponent(upgradeData, anchor); 
                // Set after construction, so it replaces the upgrade name that slot() stored in
                // Name; ItemName still identifies the upgrade.
                button.Name = "Limiter";
                // Screen must be set before the Toggle below, because Toggle calls
                // Screen.OnLimitersChanged.
                button.Screen = this;
                addComponent(button);
                m_upgradeButtons.Add(button);
                SelectionGrid[column, row] = button;

                // A rank above zero means the limiter was left on. Selected is cleared first so
                // Toggle switches it on, plays the on visuals and sound, and saves the counters of
                // the buttons added so far.
                int activeLimiterNum = ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgradeData.m_name);                
                if (activeLimiterNum > 0)
                {
                    button.Selected = false;
                    button.Toggle();
                }

                // A limiter without the UNLOCKED flag is locked. This runs after the restore
                // above, so a limiter saved as on that is not unlocked still ends up Locked.
                if (!ProgressManager.hasFlag(ProgressManager.FlagSet.LIMITERS_UNLOCKED, upgradeData.m_name))
                {
                    button.setLocked();
                }
                else if (!ProgressManager.hasFlag(ProgressManager.FlagSet.LIMITERS_VIEWED, upgradeData.m_name))
                {
                    // First sight of a newly unlocked limiter: it fades from 0 to 1 at speed 4
                    // while its scale modifier shrinks from 9 to 1 at speed 40; Draw copies these
                    // values onto the icon.
                    button.FadeOpacity = 0;
                    button.FadeTarget = 1;
                    button.FadeSpeed = 4;
                    button.ScaleModifier = 9;
                    button.ScaleTarget = 1;
                    button.ScaleSpeed = 40;

                    ProgressManager.setFlag(ProgressManager.FlagSet.LIMITERS_VIEWED, upgradeData.m_name, true); //show buttons once instead of each time (unlock ding now means something special)
                }

                // go to next cell
                do
                {
                    // Advance to the next cell. After the fourth button the count reaches 4, so
                    // the anchor drops 180 to row 1, column 0. That cell is a hole, so the loop
                    // runs again, counting it (count 5) and landing on row 1, column 1. Row 1,
                    // column 3 is skipped the same way at count 8, which wraps to row 2.
                    numButtonsAdded++;
                    // The column just left gains a cell, whether it held a button or was a skipped
                    // hole.
                    ++m_columnLengths[column];
                    if (numButtonsAdded % 4 == 0)
                    {
                        anchor.Y += 180;
                        anchor.X = originalX;
                        column = 0;
                        row++;
                    }
                    else
                    {
                        anchor.X += 250;
                        column++;
                        // New column entries are added only during the first row, which caps
                        // m_columnLengths at four entries.
                        if (numButtonsAdded <= 4)
                        {
                            m_columnLengths.Add(0);
                        }

                    }
                    // skip if no cell at this location
                } while (isInvalidCell(row, column));
            }
        }

        //---------------------------------------------
        bool isInvalidCell(int row, int column)
        {
            // Row 1 has holes at columns 0 and 3; every other cell is valid.
            bool rtv = false;
            if (row == 1)
            {
                switch (column)
                {
                    case 0:
                    case 3:
                        rtv = true;
                        break;
                    default:
                        rtv = false;
                        break;
                }
            }

            return rtv;
        }

        //---------------------------------------------
        private UpgradeData getUpgradeData(string name)
        {
            // Linear search by m_name; returns the first match, or null if no upgrade has that
            // name.
            foreach (UpgradeData data in m_unitData.Upgrades)
            {
                if (data.m_name == name)
                {
                    return data;
                }
            }
            return null;
        }

        //---------------------------------------------
        #region Standard Menu Functionality

        //---------------------------------------------
        public override void HandleInput(InputHandler input)
        {
            // Debug shortcut: Ctrl+U sets the UNLOCKED flag on every limiter. Buttons already
            // built keep their locked state, since locking is applied only in setupItemButtons.
            if (ConfigOptions.DebugKeysEnabled && input.isCtrlDown() && input.isKeyDown(Keys.U))
            {
                foreach (var upgradeData in m_unitData.Upgrades)
                {
                    ProgressManager.setFlag(ProgressManager.FlagSet.LIMITERS_UNLOCKED, upgradeData.m_name, true);
                }
            }

            // When HandleInfoPanelInput returns false, no further input is handled this frame.
            if ( false == HandleInfoPanelInput(input) )
                return;

            // The Focus control closes the screen through the same exit path as cancel, so the
            // limiters are applied to units either way.
            if (input.wasPressed(Controls.Focus))
            {
                exit();
                return;
            }

            base.HandleInput(input);

            // The grid navigation below runs only for keyboard or gamepad menu control.
            if (ConfigOptions.UseMouse && !ConfigOptions.KeyboardMenuControl)
            {
                return;//get playtesters used to the keyboard for now
            }

            // Ignore directional input for 0.1 seconds after the last move so a held direction
            // does not race through the grid.
            if (m_upgradeButtons.Count == 0 || ScreenManager.isTimePast(m_lastSelectionTime + 0.1f) == false)
                return;

            if (input.wasDownPressed())
            {
                ++m_currentRow;

                AudioManager.PlayCue(Data.SelectionSound);
                m_lastSelectionTime = ScreenManager.getElapsedTime();
            }

            else if (input.wasUpPressed())
            {
                --m_currentRow;

                AudioManager.PlayCue(Data.SelectionSound);
                m_lastSelectionTime = ScreenManager.getElapsedTime();
            }

            else if (input.wasRightPressed())
            {
                ++m_currentColumn;

                AudioManager.PlayCue(Data.SelectionSound);
                m_lastSelectionTime = ScreenManager.getElapsedTime();
            }

            else if (input.wasLeftPressed())
            {
                --m_currentColumn;

                AudioManager.PlayCue(Data.SelectionSound);
                m_lastSelectionTime = ScreenManager.getElapsedTime();
            }
            else
            {
                return;
            }

            // The column wraps across the m_columnLengths entries, and the row wraps within the
            // chosen column's length, through Functions.wrap.
            m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
            m_currentRow = Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
            GUIComponent button = SelectionGrid[m_currentColumn, m_currentRow];
            // Landed on a hole or an unfilled cell: keep stepping in the same direction, which is
            // still pressed this frame, until a component is found. Pressing left from row 1,
            // column 1 therefore passes over the hole at column 0.
            while (button == null)
            {

                if (input.wasDownPressed())
                {
                    ++m_currentRow;
                }

                else if (input.wasUpPressed())
                {
                    --m_currentRow;
                }

                else if (input.wasRightPressed())
                {
                    ++m_currentColumn;
                }

                else if (input.wasLeftPressed())
                {
                    --m_currentColumn;
                }

                m_currentColumn = Functions.wrap(m_currentColumn, 0, m_columnLengths.Count - 1);
                m_currentRow = Functions.wrap(m_currentRow, 0, m_columnLengths[m_currentColumn] - 1);
                button = SelectionGrid[m_currentColumn, m_currentRow];
            }

            if (button != null)
            {
                selectComponent(button);
            }
        }

        //---------------------------------------------
        public void exit()
        {
            // Closes the screen, then settles supply and applies the limiters to the units. It
            // reads the UPGRADE_RANKS counters that OnLimitersChanged wrote, not the buttons.
            ExitScreen();
            AudioManager.PlayCue(AudioCues.Data.MENU_CLOSE);

            // discard passives if less than zero supply available
            if(ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_SupplyPenalty") > 0)
            {
                if (ProgressHelper.CalcAvailableSupply() < 0)
                {
                    if(ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_NoRecycles") >= 1 || HandScreen.NoRecycleLock)
                    {
                        PlayerManager.getPlayer().Deck.DiscardUntilSupplyValid(true);
                    }
                    else
                    {
                        PlayerManager.getPlayer().Deck.DiscardAllActive(true);
                        PlayerManager.getPlayer().Deck.DiscardPassives(true);
                    }
                    // The discard notice goes to the origin screen; with no origin screen nothing
                    // is shown.
                    if (m_originScreen != null)
                        m_originScreen.displayInfoPanel(GameDataManager.getDisplayName("EnemyUpgradeInspectScreen_CardsDiscarded"), true, 0f);
                }
            }
            else if (HandScreen.NoRecycleLock && ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_NoRecycles") <= 0)
            {
                if (m_originScreen != null)//don't display message if on pause menu
                    m_originScreen.displayInfoPanelOnce(GameDataManager.getDisplayName("Limiter_NoRecycle_Delay"), true);
            }

            //set limiters
            foreach (var upgradeData in m_unitData.Upgrades)
            {
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, upgradeData.m_name) > 0)
                {
                    foreach (var unit in UnitManager.getAll())
                    {
                        unit.applyUpgrade(upgradeData.m_name, 1);
                    }
                }
                else //remove if counter 0
                {
                    foreach (var unit in UnitManager.getAll())
                    {
                        unit.RemoveUpgrade(upgradeData.m_name);
                    }
                }
            }
        }

        //---------------------------------------------
        void OpenInspectScreen()
        {
            // Inspection is offered only for unlocked limiters; InspectScreen opens over this one
            // with the limiter's UpgradeData.
            var c = m_selectedComponent as UpgradeComponent;

            if (c != null && !c.Locked)
            {
                InspectScreen inspectScreen = new InspectScreen(this.ScreenManager, null, c.UpgradeData);
                this.ScreenManager.AddScreen(inspectScreen);
            }
        }

        //---------------------------------------------
        protected override void onExit()
        {
            // With no origin screen the world is resumed and the menu audio filter set to 0;
            // otherwise both are left as they are.
            base.onExit();

            //if opened from main menu, world will be running, so restart in exit func
            if (m_originScreen == null)
            {
                World.resume();
                AudioManager.SetMenuFilterIntensity(0);
            }
        }

        //---------------------------------------------
        protected override void handleCommands()
        {
            // Handles at most one activated command per call: the first activated command found is
            // cleared and the method returns. Only a CANCEL command does anything, by calling
            // exit.
            foreach (GUIComponent c in m_components)
            {
                PlayerData playerData = ProgressHelper.getExperienceLevel();

                ComponentCommand cc = c.getCommand();

                if (cc != null && cc.Activated == true)
                {
                    if (cc.m_type.Equals("CANCEL"))
                    {
                        exit();
                    }
                    cc.Activated = false;
                    return;
                }
            }
        }
        //---------------------------------------------
        protected override void selectComponent(GUIComponent componentToSelect)
        {
            // A button under the mouse (Switch On, Inspect) acts on the selected limiter, so it
            // does not take the selection from it.
            if (componentToSelect is GUIComponentButton && m_selectedComponent is UpgradeComponent)
                return;
            // After the base selection, an UpgradeComponent target gets the highlight frame moved
            // onto it and fills the description panel; other components stop here.
            base.selectComponent(componentToSelect);
           
            UpgradeComponent c = componentToSelect as UpgradeComponent;

            if (c == null)
                return;                

            // Update clears Highlight on every other limiter, so only this one stays highlighted.
            c.Highlight = true;
            SelectionHighlight.setLocation(c.getLocation());

            // Locked limiters still take the selection but show only their name and a
            // not-available text.
            if (!c.Locked)
            {
                String name = c.ItemName;
                m_selectedWeaponName = name;
                showInfo(name);
            }
            else
            {
                showUnkonwnInfo(c.ItemName);
            }
        }

        //---------------------------------------------
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The menu audio filter follows the transition: intensity 1 when fully shown
            // (TransitionPosition 0), falling to 0 as the screen transitions off.
            AudioManager.SetMenuFilterIntensity(1 - TransitionPosition);

            foreach(UpgradeComponent c in m_upgradeButtons)
            {
                //update highlight as soon as selectableContainer selects a new one so components dont flash highlight
                if (c != m_selectedComponent)
                {
                    c.Highlight = false;
                }
                else if (ConfirmButton != null)
                {
                    // For the selected limiter the confirm label reflects its state: the Lock text
                    // when on, the Unlock text when off, with the description flashing while off.
                    if (c.Selected)
                    {
                        ConfirmButton.setText(GameDataManager.getDisplayName("EnemyUpgradeScreen_Lock"));
                        SelectionDescriptionTitle.stopFlashing();
                        SelectionDescription.stopFlashing();
                    }
                    else
                    {
                        ConfirmButton.setText(GameDataManager.getDisplayName("EnemyUpgradeScreen_Unlock"));
                        SelectionDescriptionTitle.DefaultFlash();
                        SelectionDescription.DefaultFlash();
                    }

                    // A locked selection clears and disables confirm and hides the inspect button
                    // and its indicator.
                    if (c.Locked)
                    {
                        ConfirmButton.clear();
                        ConfirmButton.disable();
                        YButton.HideAndDisable();
                        YButtonIndicator.cancelAnimation();
                    }
                    else
                    {
                        ConfirmButton.enable();
                        YButton.ShowAndEnable();

                        //animate when limiter NOT viewed (so new unlocks draw attention)
                        if (CalcNumUses(c.UpgradeData.m_name) > ProgressManager.getCounterValue(ProgressManager.CounterSet.LIMITER_USAGE_VIEWED, c.UpgradeData.m_name))
                        {
                            // CalcNumUses becomes 1 once the limiter has been used, so the inspect
                            // button draws attention until the limiter's LIMITER_USAGE_VIEWED
                            // counter reaches 1. The indicator plays a different animation under
                            // the mouse.
                            YButton.UseAlternateText();
                            if (ConfigOptions.UseMouse)
                            {
                                YButtonIndicator.PlayTertiaryAnimation();
                            }
                            else
                            {
                                YButtonIndicator.PlayAlternateAnimation();
                            }
                        }
                        else
                        {
                            YButton.UseDefaultText();
                            YButtonIndicator.cancelAnimation();
                        }
                    }                    
                }

                // Any limiter that is on triggers the unlock hint.
                if (c.Selected)
                {
                    displayInfoPanelOnce(GameDataManager.getDisplayName("EnemyUpgradeScreen_Info_Unlock"), true);
                }
            }

            // The highlight frame shows only while something is selected.
            if (m_selectedComponent == null)
            {
                SelectionHighlight.hide();
            }
            else
            {
                SelectionHighlight.show();
            }
        }

        //---------------------------------------------
        #endregion

        //---------------------------------------------
        //this should happen on player entered active state, or even beginning of wave, but needs to be here to persist after menu exit
        //---------------------------------------------------------------------------
        void OnLimitersChanged()
        {
            //get selected limiters from gui components
            foreach (UpgradeComponent c in m_upgradeButtons)
            {
                // Writes every button's state, not only the toggled one, so all UPGRADE_RANKS
                // counters match the grid; exit and the next constructor read these counters.
                if (c.Selected)
                {
                    ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, c.ItemName, 1); //save, defaults to 0 (not selected)
                }
                else
                {
                    ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADE_RANKS, c.ItemName, 0); //save, defaults to 0 (not selected)
                }
            }

            //calc summary information
            //------------------------------
            {
                // The count line reads like "3 " plus the plural text, or the singular text when
                // exactly one limiter is active.
                int numActive = CalcNumActive();
                SummaryCount.setNumber(numActive);
                SummaryCount.addText(" ");
                if (numActive == 1)
                {
                    SummaryCount.addText(GameDataManager.getDisplayName("EnemyUpgradeScreen_SummaryCountSingular"));
                }
                else
                {
                    SummaryCount.addText(GameDataManager.getDisplayName("EnemyUpgradeScreen_SummaryCount"));
                }

                Lua script = ScriptManager.LuaInterface;
                // The bonus is computed by the Lua function CalcXpBonusMultiplier after the
                // counters above are saved, and read back through the global TEMP_XP_BONUS.
                script.DoString("TEMP_XP_BONUS = CalcXpBonusMultiplier()", "chunk");
                {
                    double xpBonus = script.GetNumber("TEMP_XP_BONUS");
                    // Multiplier to whole percent, truncated: 1.5 gives 50, shown as the bonus
                    // text followed by " 50%".
                    int percent = (int)((xpBonus - 1) * 100);

                    SummaryBonus.setText(GameDataManager.getDisplayName("EnemyUpgradeScreen_SummaryBonus"));
                    SummaryBonus.addText(" ");
                    SummaryBonus.addNumber(percent);
                    SummaryBonus.addText("%");

                    if (CitySymbolFill.Data != null)
                    {
                        // The fill rises 20 units per active limiter, times the resolution scale.
                        // With 3 active at scale 1 it moves 60 above CitySymbol's location plus
                        // its data offset, and the glow fades toward 0.3.
                        Vector2 offset = new Vector2(0, numActive * -20 * GUIConstants.getResolutionScale()); //offset from above calculate
                        CitySymbolFill.InitMoveTarget(CitySymbol.getLocation() + CitySymbolFill.Data.GetOffset() + offset);
                        CitySymbolFillGlow.FadeTarget = numActive * .1f;
                    }
                }
            }
        }

        //---------------------------------------------
        int CalcNumUses(string name)
        {
            // Returns 1 if the LIMITERS_USED flag is set for the name, else 0.
            int numUses = 0;
            if (ProgressManager.hasFlag(ProgressManager.FlagSet.LIMITERS_USED, name))
            {
                numUses++;
            }
            return numUses;
        }

        //---------------------------------------------
        void showInfo(string name)
        {
            // name must match an upgrade in m_unitData; selectComponent passes ItemName, which the
            // component took from that list.
            UpgradeData data = null;
            foreach (var upgradeData in m_unitData.Upgrades)
            {
                if (upgradeData.m_name == name)
                {
                    data = upgradeData;
                    break;
                }
            }
            SelectionName.setText(GameDataManager.getDisplayName(name));
            {
                // Reads XP_BONUS_FACTORS.<name> from Lua; a factor of 0.25 fills the
                // XPBONUSPERCENT parameter with "25%".
                double xpBonusFactor = ScriptManager.LuaInterface.GetNumber("XP_BONUS_FACTORS." + data.m_name);
                SelectionDescription.AddParam("XPBONUSPERCENT", ((int)(xpBonusFactor * 100)).ToString() + "%");

                // The parameter is added before the text is set. The panel then shows the
                // additional description, two line-break markers and the short description.
                SelectionDescription.setText(GameDataManager.GetAdditionalDescription(name));
                SelectionDescription.addText(" \\n \\n ");
                SelectionDescription.addText(GameDataManager.GetShortDescription(name));
            }
        }

        //---------------------------------------------
        int CalcNumActive()
        {
            int numItems = 0;
            foreach (UpgradeComponent c in m_upgradeButtons)
            {
                if (c.Selected)
                {
                    numItems++;
                }
            }
            return numItems;
        }

        //---------------------------------------------
        public static int CalcNumUnlocked()
        {
            // Static and based only on ProgressManager flags, so it can be called without an open
            // screen.
            int numItems = 0;

            UnitData unitData = GameDataManager.getUnitData("1_BaseAttacker");
            foreach (UpgradeData data in unitData.Upgrades)
            {
                if (ProgressManager.hasFlag(ProgressManager.FlagSet.LIMITERS_UNLOCKED, data.m_name))
                {
                    ++numItems;
                }
            }

            return numItems;
        }

        //---------------------------------------------
        public static int CalcNumCompleteInspects() //i.e. LIMITER_USAGE_VIEWED == 1
        {
            // Counts limiters whose LIMITER_USAGE_VIEWED counter is at least 1, read straight from
            // ProgressManager.
            int numItems = 0;

            UnitData unitData = GameDataManager.getUnitData("1_BaseAttacker");
            foreach (UpgradeData data in unitData.Upgrades)
            {
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.LIMITER_USAGE_VIEWED, data.m_name) >= 1)
                {
                    ++numItems;
                }
            }

            return numItems;
        }

        //---------------------------------------------
        void showUnkonwnInfo(string name)
        {
            UpgradeData data = null;
            foreach (var upgradeData in m_unitData.Upgrades)
            {
                if (upgradeData.m_name == name)
                {
                    data = upgradeData;
                    break;
                }
            }
            // Locked limiters show their display name but a not-available description in place of
            // details.
            SelectionName.setText(GameDataManager.getDisplayName(name));
            SelectionDescription.setText(GameDataManager.getDisplayName("EnemyUpgradeScreen_NotAvailable"));
        }

        //---------------------------------------------
        public override void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture)
        {
            // Draws the given texture across the screen in screen space, scaled by the
            // scaled-to-native X ratio. Its opacity is 1 - TransitionPosition, so it fades with
            // the screen.
            float scale = GUIConstants.SCALED_TO_NATIVE_RATIO.X;
            float rotation = 0;
            Vector2 axis = Vector2.Zero;
            Vector2 location = getDrawLocation();

            Drawable drawable;
            DrawManager.getDrawable(out drawable);
            drawable.Texture = texture;
            drawable.Location = location;
            drawable.Rotation = rotation;
            drawable.Origin = axis;
            drawable.ScaleVector = new Vector2(scale);
            drawable.SpriteEffect = FullscreenSpriteEffect;
            drawable.MeshType = RenderMeshType.SpriteQuad;
            drawable.Color = Functions.setOpacity(Color.White, 1 - TransitionPosition);
            drawable.ScreenSpace = true;

            DrawManager.Begin(spriteBatch, BlendState.AlphaBlend, null, null, null, null, null, false);
            DrawManager.Draw(spriteBatch, ref drawable, null);
            DrawManager.End();
        }

        //---------------------------------------------
        //I dont think i want a base class for this, but UpgradeData is tied to the Icon GUIComponentImage and the ItemName must equal UpgradeData.m_name
        //---------------------------------------------------------------------------
        private class UpgradeComponent : GUIComponent
        {
            /// <summary>
            /// Set once in the constructor; OpenInspectScreen and Update read it.
            /// </summary>
            public UpgradeData UpgradeData { get; private set; }
            public EnemyUpgradeScreen Screen { get; set; }

            public string ItemName { get; private set; }
            public string IconName { get; private set; }
            /// <summary>
            /// Shared counter naming the circuit texture of the next component built;
            /// setupItemButtons resets it to 1.
            /// </summary>
            public static int CircuitNum = 1;

            /// <summary>
            /// The layers are drawn in this order: Icon, IconFront, InactiveIcon, ActiveIcon,
            /// ActiveLine. Toggle changes which of them fade in.
            /// </summary>
            public GUIComponentImage Icon { get; set; }
            public GUIComponentImage IconFront { get; set; }
            public GUIComponentImage InactiveIcon { get; set; }
            public GUIComponentImage ActiveIcon { get; set; }
            public GUIComponentImage ActiveLine { get; set; }

            /// <summary>
            /// Highlight is set by selectComponent and cleared by Update; Locked comes from
            /// setLocked; Selected is the on/off state saved as the UPGRADE_RANKS counter.
            /// </summary>
            public bool Highlight { get; set; }
            public bool Locked { get; set; }
            public bool Selected { get; set; }

            public UpgradeComponent(UpgradeData upgradeData, Vector2 location) : base(location)
            {
                UpgradeData = upgradeData;

                ItemName = upgradeData.m_name;
                IconName = upgradeData.Graphic;
                Icon = new GUIComponentImage(location);

                // Starts in the off look: front and active layers invisible, inactive layer fully
                // shown.
                IconFront = new GUIComponentImage(location);
                IconFront.FadeOpacity = 0;
                IconFront.FadeTarget = 0;

                InactiveIcon = new GUIComponentImage(location);
                InactiveIcon.FadeOpacity = 1;
                InactiveIcon.FadeTarget = 1;

                ActiveIcon = new GUIComponentImage(location);
                ActiveIcon.FadeOpacity = 0;
                ActiveIcon.FadeTarget = 0;

                // Circuit numbers are padded to two digits: 7 gives limiter_circuit_07_active, 12
                // gives limiter_circuit_12_active.
                string activeLineString = "GUI\\Widgets\\limiter_circuit_";
                if (CircuitNum <= 9)
                    activeLineString += "0";
                activeLineString += CircuitNum;
                activeLineString += "_active";
                CircuitNum++;
                // Placed at Vector2.Zero rather than at the button's location, and hidden until
                // Toggle raises its fade target.
                ActiveLine = new GUIComponentImage(Vector2.Zero);
                ActiveLine.setTexture(activeLineString);
                ActiveLine.FadeTarget = 0;


                slot(ItemName, IconName);
            }

            /// <summary>
            /// The child layers are updated here so their fades progress; Icon is not among them.
            /// </summary>
            public override void Update(float elapsedSeconds)
            {
                base.Update(elapsedSeconds);
                IconFront.Update(elapsedSeconds);
                InactiveIcon.Update(elapsedSeconds);
                ActiveIcon.Update(elapsedSeconds);
                ActiveLine.Update(elapsedSeconds);
            }

            public void playAnim()
            {
            }

            /// <summary>
            /// Locked components never change state. Otherwise this flips Selected, swaps the layer
            /// fades and icon tint, plays the toggle sound and has the screen resave every counter.
            /// </summary>
            public void Toggle()
            {
                if (Locked)
                    return;

                Selected = !Selected;
                if (Selected)
                {
                    IconFront.FadeTarget = 1;
                    InactiveIcon.FadeTarget = 0;
                    ActiveIcon.FadeTarget = 1;
                    ActiveLine.FadeTarget = 1;

                    // The on and off icons differ only by "gold" and "red" in the texture name;
                    // each direction replaces one with the other.
                    Icon.setTexture(Icon.TextureName.Replace("gold","red"));

                    if(Icon.Data != null)
                        AudioManager.PlayCue(Icon.Data.ToggleOnSound);
                }
                else
                {
                    IconFront.FadeTarget = 0;
                    InactiveIcon.FadeTarget = 1;
                    ActiveIcon.FadeTarget = 0;
                    ActiveLine.FadeTarget = 0;
                    Icon.setTexture(Icon.TextureName.Replace("red", "gold"));
                    if(Icon.Data != null)
                        AudioManager.PlayCue(Icon.Data.ToggleOffSound);
                }

                Screen.OnLimitersChanged();
            }

            /// <summary>
            /// Under mouse control a click toggles only a highlighted limiter, so clicking one that
            /// is not highlighted does not switch it; with other controls any click toggles.
            /// </summary>
            public override void onClicked(PlayerIndex playerIndex)
            {
                base.onClicked(playerIndex);
                if (ConfigOptions.UseMouse && !ConfigOptions.KeyboardMenuControl)
                {
                    if (Highlight)
                        Toggle();
                }
                else
                {
                    Toggle();
                }
            }
            private void slot(String name, String icon)
            {
                // Stores the upgrade name as Name and as the command value; a null icon leaves the
                // Icon texture unset.
                Name = name;
                IconName = icon;
                if (icon != null)
                {
                    Icon.setTexture(icon);
                }

                setCommandValue(name);
            }

            public override void clear()
            {
                base.clear();
                Icon.clear();
            }

            /// <summary>
            /// Locking clears the icon and the command, and getArea then reports an empty
            /// rectangle. isSelectable stays true, so the cell can still be reached and shows the
            /// not-available text.
            /// </summary>
            public void setLocked()
            {
                Locked = true;
                Icon.clear();
                clearCommand();
            }

            //---------------------------------------
            public void select()
            {
                Icon.setColor(Color.TransparentWhite);
            }

            //---------------------------------------
            public void deselect()
            {
                Icon.setColor(Color.White);
            }

            public override void Draw(SpriteBatch spriteBatch)
            {
                // While Pulse is on, the scale oscillates between 1 and 1.25 times Scale.
                float scale = Scale;
                if (Pulse)
                    scale *= GUIFlasher.getCurrentValue(1, 1.25f, 0.025f);
                Icon.setScale(scale);

                // Copying ScaleModifier and FadeOpacity onto Icon makes the first-view fade and
                // shrink from setupItemButtons show on the icon.
                Icon.ScaleModifier = ScaleModifier;
                Icon.FadeOpacity = FadeOpacity;


                // A highlighted icon is forced to full white.
                if (Highlight)
                {
                    Icon.setColor(Color.White);
                }

                Icon.Draw(spriteBatch);
                IconFront.Draw(spriteBatch);
                InactiveIcon.Draw(spriteBatch);
                ActiveIcon.Draw(spriteBatch);
                ActiveLine.Draw(spriteBatch);

                base.Draw(spriteBatch);
            }
            //---------------------------------------
            public override bool isSelectable()
            {
                return true;
            }

            //---------------------------------------
            public override Rectangle getArea()
            {
                // Locked limiters report no area; unlocked ones use the icon's area.
                if (Locked)
                    return Rectangle.Empty;
                Rectangle rect = Icon.getArea();

                return rect;
            }

            public override void modifyScale(float modifier)
            {
                // Scale and position changes are passed to every layer so all of them stay aligned
                // with the component.
                base.modifyScale(modifier);
                Icon.modifyScale(modifier);
                IconFront.modifyScale(modifier);
                InactiveIcon.modifyScale(modifier);
                ActiveIcon.modifyScale(modifier);
                ActiveLine.modifyScale(modifier);
            }

            public override void setScaledLocation(float x, float y, GUIComponent.Flush flush)
            {
                //this adjusts the location of the component based on the passed flush position
                base.setScaledLocation(x, y, flush);

                Icon.scaleLocation(flush);
                IconFront.scaleLocation(flush);
                InactiveIcon.scaleLocation(flush);
                ActiveIcon.scaleLocation(flush);
                ActiveLine.scaleLocation(flush);
            }
        }
    }
}
