using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers.Serialization;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NLua;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// A screen of GUI components that the ScreenManager updates, draws and gives input. It fades
    /// on and off over TransitionOnTime/TransitionOffTime (TransitionPosition 1 is off, 0 on);
    /// ExitScreen fades it off, after which the manager removes it and calls onExit.
    ///
    /// One component is selected; menu input moves the selection by ButtonArrangement (a column,
    /// a row, or a grid of columns m_columnLengths long), the mouse selects what it is over, and a
    /// select press or click activates it. A button's hotkey or gamepad button activates it from
    /// anywhere; a cancel press calls OnCancel (the cancel button).
    ///
    /// Load reads a layout file: an XML document whose root element's attributes set Data and
    /// whose child elements each name a component, by the screen's property of that name or by
    /// the components' Name, and set its GUIComponentData (location X/Y, Graphic, Text, ...); an
    /// element inside one sets a part of those components (by its property name) the same way.
    /// Unless _loadDefaultComponents is cleared, the shared layout of the common components
    /// (DefaultComponentsFile) is read first.
    /// </summary>
    public class MenuScreen
    {
        public enum ButtonArrangement
        {
            VERTICAL,
            HORIZONTAL,
            GRID,
            NONE,
        }

        /// <summary>
        /// The layout of the components most screens share (back, background, title, the control
        /// buttons, the info panel).
        /// </summary>
        public const string DefaultComponentsFile = "Content\\Game\\GUI\\DefaultComponents.xml";

        /// <summary>
        /// Stack layers: the manager keeps gameplay screens below the HUD and the HUD below menus.
        /// </summary>
        public const int GameplayLayer = 0;
        public const int HudLayer = 1;
        public const int MenuLayer = 2;

        private static readonly HashSet<string> s_shownInfoPanels = new HashSet<string>();

        /// <summary>
        /// Lua values filled into the parameters of tooltip texts.
        /// </summary>
        public static LuaTable TooltipData { get; private set; }

        protected List<GUIComponent> m_components = new List<GUIComponent>();
        private readonly List<GUIComponent> m_drawOnly = new List<GUIComponent>();
        protected GUIComponent m_selectedComponent;
        protected GUIComponent m_mouseOverComponent;
        protected ButtonArrangement m_buttonArrangement = ButtonArrangement.VERTICAL;
        protected List<int> m_columnLengths = new List<int>();
        protected int m_currentRow;
        protected int m_currentColumn;
        protected float m_lastSelectionTime;
        protected Vector2 m_location = GUIConstants.SCREEN_CENTER;
        protected Vector2 m_size = GUIConstants.FULL_SCREEN;
        protected bool _loadDefaultComponents = true;
        protected bool _somethingActivated;

        private bool m_infoPanelShown;
        private bool m_infoPanelBlocksInput;
        private bool m_infoPanelDrawnOverUI;

        public ScreenManager ScreenManager { get; set; }
        public MenuScreenData Data { get; set; }
        public ScreenState ScreenState { get; protected set; }
        public TimeSpan TransitionOnTime { get; set; }
        public TimeSpan TransitionOffTime { get; set; }
        public float TransitionPosition { get; protected set; }
        public bool IsExiting { get; protected set; }
        public float OpenTime { get; set; }

        public virtual int StackLayer
        {
            get { return MenuLayer; }
        }

        /// <summary>
        /// Screens below get no input while this one is open.
        /// </summary>
        public bool BlockLowerInput { get; set; }

        /// <summary>
        /// Only this controller's input reaches the screen (any controller's when null).
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; set; }

        /// <summary>
        /// The selected component is drawn in the normal pass; screens that draw it themselves
        /// (on top, while dragging) clear this.
        /// </summary>
        public bool DrawSelected { get; set; }

        public GUIComponentBox Back { get; set; }
        public GUIComponentImage Background { get; set; }
        public GUIComponentAnimation AnimatedBackground { get; set; }
        public GUIComponentText TitleText { get; set; }

        /// <summary>
        /// The item the screen is about (the card or upgrade inspected).
        /// </summary>
        public string ItemName { get; set; }
        public GUIComponentButton CancelButton { get; set; }
        public GUIComponentButton ConfirmButton { get; set; }
        public GUIComponentButton XButton { get; set; }
        public GUIComponentButton YButton { get; set; }
        public GUIComponentImage InfoPanel { get; set; }
        public GUIComponentTextBox InfoText { get; set; }

        public MenuScreen()
        {
            Data = new MenuScreenData { Name = GetType().Name };
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
            TransitionPosition = 1f;
            ScreenState = ScreenState.TransitionOn;
            DrawSelected = true;
        }

        public MenuScreen(ScreenManager screenManager) : this()
        {
            Init(screenManager);
        }

        /// <summary>
        /// Joins the screen to its manager. Screens created by name (ScreenManager.AddScreen)
        /// build their components here; styleXML names their layout file.
        /// </summary>
        public virtual void Init(ScreenManager screenManager, string styleXML = null)
        {
            ScreenManager = screenManager;
            OpenTime = ScreenManager.getElapsedTime();
        }

        /// <summary>
        /// Called when the screen is added to the manager.
        /// </summary>
        public virtual void LoadContent()
        {
        }

        protected virtual void CreateComponents()
        {
        }

        /// <summary>
        /// Creates the control buttons the screen shows (again when the control scheme changes).
        /// </summary>
        protected virtual void setupControls()
        {
        }

        public virtual void onControlSchemeChanged()
        {
        }

        #region Components

        public void addComponent(GUIComponent component)
        {
            if (component != null && !m_components.Contains(component)) m_components.Add(component);
        }

        public void insertComponentBefore(GUIComponent component, GUIComponent before)
        {
            int index = m_components.IndexOf(before);
            if (index < 0) m_components.Add(component);
            else m_components.Insert(index, component);
        }

        protected void removeComponent(GUIComponent component)
        {
            if (component == null) return;
            m_components.Remove(component);
            if (m_selectedComponent == component) m_selectedComponent = null;
            if (m_mouseOverComponent == component) m_mouseOverComponent = null;
        }

        /// <summary>
        /// Draws another screen's component with this screen's, on top, without owning it.
        /// </summary>
        public void AddDrawOnly(GUIComponent component)
        {
            if (component != null && !m_drawOnly.Contains(component)) m_drawOnly.Add(component);
        }

        /// <summary>
        /// A black full-screen backing (the layout's Back) at the given opacity, dimming what is
        /// behind the screen.
        /// </summary>
        public void CreateBack(float opacity = 0.75f)
        {
            removeComponent(Back);
            Back = new GUIComponentBox(Vector2.Zero) { Name = "Back" };
            Back.setColors(Color.TransparentBlack, Color.Black);
            Back.setSize(GUIConstants.SCREEN_WIDTH, GUIConstants.SCREEN_HEIGHT);
            Back.SetFade(opacity);
            addComponent(Back);
        }

        /// <summary>
        /// The background image (showing graphic, or the layout's Graphic when null) and the
        /// animated background over it (the layout's AnimatedBackground).
        /// </summary>
        public void CreateBackground(string graphic = null)
        {
            removeComponent(Background);
            removeComponent(AnimatedBackground);
            Background = new GUIComponentImage(GUIConstants.SCREEN_CENTER) { Name = "Background" };
            Background.setJustification(Justification.CENTER);
            if (graphic != null) Background.setTexture(graphic);
            addComponent(Background);
            AnimatedBackground = new GUIComponentAnimation(GUIConstants.SCREEN_CENTER) { Name = "AnimatedBackground" };
            addComponent(AnimatedBackground);
        }

        /// <summary>
        /// Back, background and title.
        /// </summary>
        public void CreateSharedComponents()
        {
            CreateBack();
            CreateBackground();
            TitleText = createTitleText(this);
        }

        private static T Replace<T>(MenuScreen owner, T old, T created) where T : GUIComponent
        {
            if (old != null) owner.removeComponent(old);
            owner.addComponent(created);
            return created;
        }

        public static GUIComponentTextBox createTitleText(MenuScreen owner)
        {
            var title = new GUIComponentTextBox(new Vector2(GUIConstants.SCREEN_WIDTH / 2f, GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 60)) { Name = "TitleText" };
            title.setJustification(Justification.CENTER);
            title.centerVertically();
            return Replace<GUIComponentText>(owner, owner.TitleText, title) as GUIComponentTextBox;
        }

        public Vector2 getExitButtonLocation()
        {
            return new Vector2(GUIConstants.NATIVE_TITLE_SAFE_AREA.Left + 150, GUIConstants.NATIVE_TITLE_SAFE_AREA.Bottom - 40);
        }

        private static GUIComponentButton ControlButton(MenuScreen owner, string name, string textId, Vector2 location, Buttons? gamepadButton)
        {
            var button = new GUIComponentButton(location) { Name = name, Owner = owner };
            button.setText(GameDataManager.GetDisplayName(textId));
            if (gamepadButton.HasValue) button.setGamepadButton(gamepadButton.Value);
            return button;
        }

        /// <summary>
        /// The button a cancel press activates (OnCancel).
        /// </summary>
        public static GUIComponentButton createCancelButton(MenuScreen owner)
        {
            var button = ControlButton(owner, "CancelButton", "Shell_Back", owner.getExitButtonLocation(), null);
            return owner.CancelButton = Replace(owner, owner.CancelButton, button);
        }

        /// <summary>
        /// The confirm prompt; a select press activates the selected component, so it has no
        /// gamepad button of its own.
        /// </summary>
        public static GUIComponentButton createConfirmButtonOnly(MenuScreen owner)
        {
            var button = ControlButton(owner, "ConfirmButton", "Confirm", owner.getExitButtonLocation() + new Vector2(0f, -80f), null);
            return owner.ConfirmButton = Replace(owner, owner.ConfirmButton, button);
        }

        /// <summary>
        /// The confirm button with the screen's X and Y buttons beside it (hidden until the screen
        /// shows them); createConfirmButtonOnly makes the confirm button alone.
        /// </summary>
        public static GUIComponentButton createConfirmButton(MenuScreen owner)
        {
            owner.XButton = Replace(owner, owner.XButton, createButtonX(owner));
            owner.YButton = Replace(owner, owner.YButton, createButtonY(owner));
            owner.XButton.HideAndDisable();
            owner.YButton.HideAndDisable();
            return createConfirmButtonOnly(owner);
        }

        /// <summary>
        /// A new X-styled button on the screen; the caller keeps it (as XButton or otherwise).
        /// </summary>
        public static GUIComponentButton createButtonX(MenuScreen owner)
        {
            var button = ControlButton(owner, "XButton", null, owner.getExitButtonLocation() + new Vector2(300f, 0f), Buttons.X);
            owner.addComponent(button);
            return button;
        }

        public static GUIComponentButton createButtonY(MenuScreen owner)
        {
            var button = ControlButton(owner, "YButton", null, owner.getExitButtonLocation() + new Vector2(600f, 0f), Buttons.Y);
            owner.addComponent(button);
            return button;
        }

        /// <summary>
        /// The layout's "NewMarker" look for a marker of new items: centred, hidden until marked.
        /// </summary>
        public static void setupNewMarker(GUIComponentImage marker)
        {
            marker.Name = "NewMarker";
            marker.setTexture("GUI\\Icons\\NewMarker");
            marker.setJustification(Justification.CENTER);
            marker.hide();
        }

        public static void SetTooltipData(LuaTable data)
        {
            TooltipData = data;
        }

        #endregion

        #region Layout file

        /// <summary>
        /// Applies a layout file (see the class summary). Any extension is read as the .xml file
        /// of that name; a missing file leaves the components as they are.
        /// </summary>
        public virtual void Load(string dataPath)
        {
            if (_loadDefaultComponents) ApplyLayout(DefaultComponentsFile);
            ApplyLayout(dataPath);
        }

        private void ApplyLayout(string dataPath)
        {
            string path = Path.ChangeExtension(dataPath, ".xml");
            if (!PlatformFile.FileExists(path))
            {
                Log.Info("Layout {0} not found; {1} keeps its own layout", path, GetType().Name);
                return;
            }
            using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(path))
            {
                List<GUIComponent> owners = null;
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element) continue;
                    if (reader.Depth == 0)
                    {
                        while (reader.MoveToNextAttribute()) XmlGameDataReader.SetProperty(reader, Data, path);
                        reader.MoveToElement();
                    }
                    else if (reader.Depth == 1)
                    {
                        owners = ApplyElement(reader, path, null);
                    }
                    else if (reader.Depth == 2 && owners != null)
                    {
                        // A child element sets a part of the components above, by its property
                        // name (the icon of a card slot, say).
                        ApplyElement(reader, path, owners);
                    }
                }
            }
        }

        private List<GUIComponent> ApplyElement(XmlTextReader reader, string path, List<GUIComponent> owners)
        {
            var targets = new List<GUIComponent>();
            if (owners == null) FindComponents(reader.Name, targets);
            else foreach (GUIComponent owner in owners) AddComponentProperty(owner, reader.Name, targets);
            if (targets.Count == 0)
            {
                Log.Info("Layout {0}: {1} has no component {2}", path, GetType().Name, reader.Name);
                return null;
            }
            string name = reader.Name;
            while (reader.MoveToNextAttribute())
            {
                foreach (GUIComponent target in targets) XmlGameDataReader.SetProperty(reader, target.Data, path);
            }
            reader.MoveToElement();
            foreach (GUIComponent target in targets)
            {
                if (target.Name == null) target.Name = name;
                target.ApplyData();
            }
            return targets;
        }

        /// <summary>
        /// Adds the screen's component property of that name, and every component with that
        /// Name, to found.
        /// </summary>
        protected virtual void FindComponents(string name, List<GUIComponent> found)
        {
            AddComponentProperty(this, name, found);
            foreach (GUIComponent component in m_components)
            {
                if (component.Name == name && !found.Contains(component)) found.Add(component);
            }
        }

        /// <summary>
        /// Adds owner's GUIComponent property of that name, when set, to found.
        /// </summary>
        protected static void AddComponentProperty(object owner, string name, List<GUIComponent> found)
        {
            PropertyInfo property = owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property == null || !typeof(GUIComponent).IsAssignableFrom(property.PropertyType) || property.GetIndexParameters().Length != 0) return;
            var component = property.GetValue(owner, null) as GUIComponent;
            if (component != null && !found.Contains(component)) found.Add(component);
        }

        /// <summary>
        /// Reads every text id again (after a language change).
        /// </summary>
        public virtual void ResetText()
        {
            foreach (GUIComponent component in m_components) component.ResetText();
            if (InfoText != null) InfoText.ResetText();
        }

        #endregion

        #region Selection and navigation

        protected virtual void selectComponent(GUIComponent componentToSelect)
        {
            if (componentToSelect == m_selectedComponent) return;
            GUIComponent previous = m_selectedComponent;
            if (previous != null) previous.onUnselected();
            m_selectedComponent = componentToSelect;
            m_lastSelectionTime = ScreenManager.getElapsedTime();
            if (componentToSelect != null) componentToSelect.onSelected(previous);
        }

        /// <summary>
        /// Selects the component; source is the component or input that caused it (unused).
        /// </summary>
        public void selectComponent(GUIComponent componentToSelect, object source)
        {
            selectComponent(componentToSelect);
        }

        internal void SelectFromPane(GUIComponent item)
        {
            m_selectedComponent = item;
            m_lastSelectionTime = ScreenManager.getElapsedTime();
        }

        public void deselect()
        {
            if (m_selectedComponent != null) m_selectedComponent.onUnselected();
            m_selectedComponent = null;
        }

        private List<GUIComponent> SelectableComponents()
        {
            var list = new List<GUIComponent>();
            foreach (GUIComponent component in m_components)
            {
                if (component.isSelectable()) list.Add(component);
            }
            return list;
        }

        /// <summary>
        /// The index of the grid cell (m_currentColumn, m_currentRow), counting down each column
        /// in turn.
        /// </summary>
        public int calcComponentNum()
        {
            int index = 0;
            for (int column = 0; column < m_currentColumn && column < m_columnLengths.Count; column++) index += m_columnLengths[column];
            return index + m_currentRow;
        }

        /// <summary>
        /// The index of the grid cell counting along each row in turn (m_columnLengths then holds
        /// the row lengths).
        /// </summary>
        public int calcComponentNumRowFirst()
        {
            int index = 0;
            for (int row = 0; row < m_currentRow && row < m_columnLengths.Count; row++) index += m_columnLengths[row];
            return index + m_currentColumn;
        }

        /// <summary>
        /// Moves the grid cell with the direction presses and selects the component there.
        /// </summary>
        protected void GridMovement(InputHandler input, List<GUIComponent> components)
        {
            if (m_columnLengths.Count == 0 || components.Count == 0) return;
            int column = m_currentColumn;
            int row = m_currentRow;
            if (input.wasLeftPressed()) column--;
            else if (input.wasRightPressed()) column++;
            else if (input.wasUpPressed()) row--;
            else if (input.wasDownPressed()) row++;
            else return;
            column = Math.Max(0, Math.Min(column, m_columnLengths.Count - 1));
            int length = m_columnLengths[column];
            if (length <= 0) return;
            row = Math.Max(0, Math.Min(row, length - 1));
            m_currentColumn = column;
            m_currentRow = row;
            int index = calcComponentNum();
            if (index >= 0 && index < components.Count) selectComponent(components[index]);
        }

        /// <summary>
        /// Left and right move the pane's selection.
        /// </summary>
        protected void handleListScrolling(InputHandler input, GUIComponentHorizontalScrollPane pane, GUIComponent selected)
        {
            if (input.wasLeftPressed()) pane.MoveSelection(-1);
            else if (input.wasRightPressed()) pane.MoveSelection(1);
        }

        /// <summary>
        /// Moves the selection one step through the selectable components in order.
        /// </summary>
        private void StepSelection(int step)
        {
            List<GUIComponent> selectable = SelectableComponents();
            if (selectable.Count == 0) return;
            int index = m_selectedComponent == null ? -1 : selectable.IndexOf(m_selectedComponent);
            if (index < 0) index = step > 0 ? 0 : selectable.Count - 1;
            else index = Math.Max(0, Math.Min(index + step, selectable.Count - 1));
            selectComponent(selectable[index]);
        }

        /// <summary>
        /// Marks the topmost selectable component under the cursor as moused over and selects it.
        /// </summary>
        protected virtual void updateMouseOver(Vector2 cursorLocation)
        {
            GUIComponent over = null;
            for (int i = m_components.Count - 1; i >= 0; i--)
            {
                GUIComponent component = m_components[i];
                if (component.isSelectable() && component.getArea().Contains(cursorLocation))
                {
                    over = component;
                    break;
                }
            }
            if (over == m_mouseOverComponent) return;
            if (m_mouseOverComponent != null) m_mouseOverComponent.OnMouseOff();
            m_mouseOverComponent = over;
            if (over != null)
            {
                over.OnMouseOver();
                selectComponent(over);
            }
        }

        #endregion

        #region Input

        public virtual void HandleInput(InputHandler input, float elapsedSeconds)
        {
            HandleInput(input);
        }

        /// <summary>
        /// Hotkeys, mouse-over, select, cancel and moving the selection.
        /// </summary>
        public virtual void HandleInput(InputHandler input)
        {
            _somethingActivated = false;
            if (IsExiting || ScreenState == ScreenState.TransitionOff) return;

            foreach (GUIComponent component in m_components.ToArray())
            {
                var button = component as GUIComponentButton;
                if (button == null || !button.isUseable()) continue;
                if ((button.Hotkey.HasValue && input.WasKeyPressed(button.Hotkey.Value)) ||
                    (button.GamepadButton.HasValue && input.WasButtonPressed(button.GamepadButton.Value)))
                {
                    button.activate();
                    _somethingActivated = true;
                    return;
                }
            }

            bool useCursor = input.UsingMouse || ConfigOptions.GamepadCursorControl;
            if (useCursor) updateMouseOver(input.GetMenuCursorLocation());

            if (input.WasSelectPressed())
            {
                GUIComponent target = input.WasSelectClicked() ? m_mouseOverComponent : m_selectedComponent;
                if (target != null && target.isSelectable())
                {
                    // Only a mouse click is a click (RequireDoubleClick); Enter or A activates at once.
                    if (input.WasSelectClicked() || !target.RequireDoubleClick) target.onClicked((PlayerIndex)Math.Min((int)input.ControllerIndex, (int)PlayerIndex.Four));
                    else target.activate();
                    _somethingActivated = true;
                    return;
                }
            }

            if (input.WasCancelPressed())
            {
                OnCancel();
                return;
            }

            switch (m_buttonArrangement)
            {
                case ButtonArrangement.VERTICAL:
                    if (input.wasUpPressed()) StepSelection(-1);
                    else if (input.wasDownPressed()) StepSelection(1);
                    break;
                case ButtonArrangement.HORIZONTAL:
                    if (input.wasLeftPressed()) StepSelection(-1);
                    else if (input.wasRightPressed()) StepSelection(1);
                    break;
                case ButtonArrangement.GRID:
                    GridMovement(input, SelectableComponents());
                    break;
            }
        }

        /// <summary>
        /// A cancel press: activates the cancel button when it can be used.
        /// </summary>
        protected virtual void OnCancel()
        {
            if (CancelButton != null && CancelButton.isUseable()) CancelButton.activate();
        }

        /// <summary>
        /// Acts on the activated component commands: CANCEL leaves the screen; every command's
        /// activation is cleared.
        /// </summary>
        protected virtual void handleCommands()
        {
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command == null || !command.Activated) continue;
                command.Activated = false;
                if (command.m_type == "CANCEL") ExitScreen();
            }
        }

        /// <summary>
        /// Hides the tooltip; screens with tooltip texts show theirs and return true.
        /// </summary>
        protected virtual bool UpdateTooltip(InputHandler input)
        {
            InGameUI ui = ScreenManager.GetInGameUI();
            if (ui != null) ui.HideTooltip();
            return false;
        }

        /// <summary>
        /// Shows the tooltip over the screens, centred above location.
        /// </summary>
        protected void DisplayTooltipOnTop(Vector2 location, string text, bool headerVisible, string link)
        {
            InGameUI ui = ScreenManager.GetInGameUI();
            if (ui != null) ui.ShowTooltip(location, text, headerVisible, link);
        }

        #endregion

        #region Info panel

        /// <summary>
        /// The info panel and its text, placed by the layout's InfoPanel and InfoText.
        /// </summary>
        public void setupInfoPanel()
        {
            InfoPanel = new GUIComponentImage(GUIConstants.SCREEN_CENTER) { Name = "InfoPanel" };
            InfoPanel.setJustification(Justification.CENTER);
            InfoPanel.ZeroFade();
            InfoText = new GUIComponentTextBox(GUIConstants.SCREEN_CENTER) { Name = "InfoText" };
            InfoText.setJustification(Justification.CENTER);
            InfoText.centerVertically();
            InfoText.ZeroFade();
        }

        /// <summary>
        /// Shows text in the info panel after delay seconds; while blockInput it takes the
        /// screen's input until a select or cancel press closes it.
        /// </summary>
        public void displayInfoPanel(string text, bool blockInput = true, float delay = 0f)
        {
            if (InfoPanel == null) setupInfoPanel();
            InfoText.setText(text);
            foreach (GUIComponent part in new GUIComponent[] { InfoPanel, InfoText })
            {
                if (delay > 0f) part.FadeInDelay = delay;
                else part.FadeIn();
            }
            m_infoPanelShown = true;
            m_infoPanelBlocksInput = blockInput;
        }

        /// <summary>
        /// As displayInfoPanel, once per text for the whole run; false when shown before.
        /// </summary>
        public bool displayInfoPanelOnce(string text, bool blockInput = true)
        {
            if (!s_shownInfoPanels.Add(text ?? string.Empty)) return false;
            displayInfoPanel(text, blockInput);
            return true;
        }

        public bool IsInfoPanelShown
        {
            get { return m_infoPanelShown; }
        }

        /// <summary>
        /// False while the info panel takes the input; a select or cancel press closes it.
        /// </summary>
        protected bool HandleInfoPanelInput(InputHandler input)
        {
            if (!m_infoPanelShown) return true;
            if (InfoPanel.FadeOpacity >= 1f && (input.WasSelectPressed() || input.WasCancelPressed()))
            {
                InfoPanel.FadeOut();
                InfoText.FadeOut();
                m_infoPanelShown = false;
                return false;
            }
            return !m_infoPanelBlocksInput;
        }

        /// <summary>
        /// Draws the info panel now, over whatever was drawn after the screen (the HUD); the
        /// screen's own pass leaves it out from then on.
        /// </summary>
        protected void DrawInfoPanelOverUI(GameTime gameTime)
        {
            m_infoPanelDrawnOverUI = true;
            if (InfoPanel == null) return;
            DrawManager.Begin(ScreenManager.SpriteBatch, null, null, null, null, null, null, true);
            InfoPanel.Draw(ScreenManager.SpriteBatch);
            InfoText.Draw(ScreenManager.SpriteBatch);
            DrawManager.End();
        }

        #endregion

        #region Update

        /// <summary>
        /// Moves TransitionPosition toward the end of the current transition; false once there.
        /// </summary>
        private bool UpdateTransition(float elapsedSeconds, TimeSpan time, int direction)
        {
            float delta = time <= TimeSpan.Zero ? 1f : (float)(elapsedSeconds / time.TotalSeconds);
            TransitionPosition += delta * direction;
            if ((direction < 0 && TransitionPosition <= 0f) || (direction > 0 && TransitionPosition >= 1f))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0f, 1f);
                return false;
            }
            return true;
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            Update((float)gameTime.ElapsedGameTime.TotalSeconds, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Runs the transition (removing the screen once it has faded off), the components and
        /// their commands.
        /// </summary>
        public virtual void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(elapsedSeconds, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(elapsedSeconds, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(elapsedSeconds, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }

            foreach (GUIComponent component in m_components.ToArray()) component.Update(elapsedSeconds);
            if (InfoPanel != null)
            {
                InfoPanel.Update(elapsedSeconds);
                InfoText.Update(elapsedSeconds);
            }
            handleCommands();
        }

        /// <summary>
        /// Starts the transition off; the manager removes the screen when it ends.
        /// </summary>
        public virtual void ExitScreen()
        {
            IsExiting = true;
        }

        /// <summary>
        /// Called by the manager when it removes the screen.
        /// </summary>
        protected virtual void onExit()
        {
        }

        internal void OnRemoved()
        {
            onExit();
            if (m_mouseOverComponent != null) m_mouseOverComponent.OnMouseOff();
        }

        #endregion

        #region Draw

        /// <summary>
        /// The screen's top-left corner as drawn.
        /// </summary>
        public Vector2 getDrawLocation()
        {
            return m_location - m_size / 2f;
        }

        /// <summary>
        /// Render targets come out upside down in GL, so the full-screen scene is drawn flipped.
        /// </summary>
        public SpriteEffects FullscreenSpriteEffect
        {
            get { return SpriteEffects.FlipVertically; }
        }

        /// <summary>
        /// Draws the scene behind the screen (the manager's BackgroundTexture) before the
        /// components; screens that show it override this.
        /// </summary>
        public virtual void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture)
        {
        }

        /// <summary>
        /// Drawn after the HUD, over it: nothing by default (screens draw their info panel over
        /// the HUD here with DrawInfoPanelOverUI); the components are drawn by Draw(float) before.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// The background scene, then the components in order (the selected one unless
        /// DrawSelected is cleared), the borrowed ones, and the info panel.
        /// </summary>
        public virtual void Draw(float elapsedSeconds)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            if (!ScreenManager.BackgroundTexture.IsNull)
            {
                CustomDraw(spriteBatch, DrawManager.GetViewport(), ScreenManager.BackgroundTexture);
            }
            DrawManager.Begin(spriteBatch, null, null, null, null, null, null, true);
            foreach (GUIComponent component in m_components)
            {
                if (component.SkipNormalDraw) continue;
                if (component == m_selectedComponent && !DrawSelected) continue;
                component.Draw(spriteBatch);
            }
            foreach (GUIComponent component in m_drawOnly) component.Draw(spriteBatch);
            if (InfoPanel != null && !m_infoPanelDrawnOverUI)
            {
                InfoPanel.Draw(spriteBatch);
                InfoText.Draw(spriteBatch);
            }
            DrawManager.End();
        }

        #endregion
    }
}
