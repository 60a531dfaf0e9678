using System.Collections.Generic;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// The HUD screen above the gameplay screen: its UI systems (the HUD part adds the health,
    /// weapon and player displays), the save text, the off-screen cursor target, and the tooltip
    /// that screens show over everything. With DrawOverScreens it is drawn over the menus as well.
    /// Layout: Content\Game\GUI\InGameUI.xml, whose elements also reach the UI systems'
    /// components by their Name or property name.
    /// </summary>
    public partial class InGameUI : MenuScreen
    {
        public const string LayoutFile = "Content\\Game\\GUI\\InGameUI.xml";

        /// <summary>
        /// Draw the HUD over the other screens instead of under them.
        /// </summary>
        public static bool DrawOverScreens;

        private static InGameUI s_instance;
        private readonly List<UISystem> m_uiSystems = new List<UISystem>();
        private bool m_tooltipShown;
        private bool m_drawingOver;

        /// <summary>
        /// The HUD's info panel and text.
        /// </summary>
        public static new GUIComponentImage InfoPanel
        {
            get { return s_instance != null ? ((MenuScreen)s_instance).InfoPanel : null; }
        }

        public static new GUIComponentTextBox InfoText
        {
            get { return s_instance != null ? ((MenuScreen)s_instance).InfoText : null; }
        }

        public GUIComponentImage TooltipBack { get; private set; }
        public GUIComponentTextBox TooltipHeader { get; private set; }
        public GUIComponentTextBox TooltipText { get; private set; }
        public GUIComponent TooltippedComponent { get; private set; }
        public GUIComponentTextBox SaveText { get; private set; }
        public GUIComponentImage OffScreenTarget { get; private set; }

        public InGameUI(ScreenManager screenManager) : base(screenManager)
        {
            s_instance = this;
            TransitionOnTime = System.TimeSpan.Zero;
            TransitionOffTime = System.TimeSpan.Zero;
            _loadDefaultComponents = false;
            m_buttonArrangement = ButtonArrangement.NONE;

            TooltipBack = new GUIComponentImage(Vector2.Zero) { Name = "TooltipBack" };
            TooltipBack.setJustification(Justification.CENTER);
            TooltipHeader = new GUIComponentTextBox(Vector2.Zero) { Name = "TooltipHeader" };
            TooltipHeader.setJustification(Justification.CENTER);
            TooltipText = new GUIComponentTextBox(Vector2.Zero) { Name = "TooltipText" };
            TooltipText.setJustification(Justification.CENTER);
            TooltipText.Data.Width = 600f;
            foreach (GUIComponent part in new GUIComponent[] { TooltipBack, TooltipHeader, TooltipText }) part.ZeroFade();

            addComponent(SaveText = new GUIComponentTextBox(new Vector2(1700f, 1000f)) { Name = "SaveText" });
            SaveText.ZeroFade();
            addComponent(OffScreenTarget = new GUIComponentImage(GUIConstants.NATIVE_CENTER) { Name = "OffScreenTarget" });
            OffScreenTarget.SkipNormalDraw = true;

            setupInfoPanel();
            CreateHud();
            Load();
        }

        public override int StackLayer
        {
            get { return HudLayer; }
        }

        public void Load()
        {
            Load(LayoutFile);
        }

        public void AddUISystem(UISystem system)
        {
            m_uiSystems.Add(system);
        }

        /// <summary>
        /// The UI system of that class name, or null.
        /// </summary>
        public UISystem findUISystem(string name)
        {
            foreach (UISystem system in m_uiSystems)
            {
                if (system.Name == name) return system;
            }
            return null;
        }

        protected override void FindComponents(string name, List<GUIComponent> found)
        {
            base.FindComponents(name, found);
            foreach (UISystem system in m_uiSystems)
            {
                AddComponentProperty(system, name, found);
                foreach (GUIComponent component in system.Components)
                {
                    if (component.Name == name && !found.Contains(component)) found.Add(component);
                }
            }
        }

        public override void ResetText()
        {
            base.ResetText();
            foreach (UISystem system in m_uiSystems)
            {
                foreach (GUIComponent component in system.Components) component.ResetText();
            }
        }

        /// <summary>
        /// Updates the HUD systems' controls and every screen's control buttons.
        /// </summary>
        public void OnControlSchemeChanged()
        {
            OnHudControlSchemeChanged();
            ScreenManager.OnControlSchemeChanged();
        }

        #region Tooltip

        public bool IsTooltipShown
        {
            get { return m_tooltipShown; }
        }

        public void SetTooltipedComponent(GUIComponent component)
        {
            TooltippedComponent = component;
        }

        /// <summary>
        /// Shows text (its parameters filled from MenuScreen.TooltipData) centred above location;
        /// the header shows the link's name. The link becomes TooltipText's LastHelpTextId.
        /// </summary>
        public void ShowTooltip(Vector2 location, string text, bool headerVisible, string link)
        {
            if (link != null) TooltipText.ShowDescription(link);
            if (MenuScreen.TooltipData != null)
            {
                foreach (object key in MenuScreen.TooltipData.Keys)
                {
                    text = text.Replace("{" + key + "}", System.Convert.ToString(MenuScreen.TooltipData[key], System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            TooltipText.setText(text);
            TooltipHeader.setText(headerVisible && link != null ? GameDataManager.GetDisplayName(link) : string.Empty);
            Rectangle textArea = TooltipText.getArea();
            Vector2 textLocation = location - new Vector2(0f, textArea.Height + 24f);
            TooltipText.setLocation(textLocation);
            TooltipHeader.setLocation(textLocation - new Vector2(0f, 40f));
            TooltipBack.setLocation(textLocation + new Vector2(0f, textArea.Height / 2f));
            foreach (GUIComponent part in new GUIComponent[] { TooltipBack, TooltipHeader, TooltipText }) part.FadeIn();
            m_tooltipShown = true;
        }

        public void HideTooltip()
        {
            if (!m_tooltipShown) return;
            foreach (GUIComponent part in new GUIComponent[] { TooltipBack, TooltipHeader, TooltipText }) part.FadeOut();
            m_tooltipShown = false;
            TooltippedComponent = null;
        }

        #endregion

        #region Frame

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            foreach (UISystem system in m_uiSystems.ToArray()) system.Update(gameTime);
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            TooltipBack.Update(elapsed);
            TooltipHeader.Update(elapsed);
            TooltipText.Update(elapsed);
        }

        /// <summary>
        /// Clicks on the HUD systems, the first that takes it wins; a click the HUD took is no
        /// move order in the world.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            // The inventory control opens the hand (HandScreen closes on the same control).
            Code.Players.Player player = Code.Players.PlayerManager.getPlayer();
            if (input.WasPressed(Controls.Inventory) && player != null && player.Deck != null && World.isRunning() && !ScreenManager.HasScreen(typeof(HandScreen)))
            {
                ScreenManager.AddScreen(new HandScreen(ScreenManager, player.Deck));
                return;
            }
            foreach (UISystem system in m_uiSystems)
            {
                if (!system.handleInput(input)) continue;
                if (player != null) player.RequireMoveRelease = true;
                return;
            }
        }

        public override void Draw(float elapsedSeconds)
        {
            if (DrawOverScreens && !m_drawingOver) return;
            base.Draw(elapsedSeconds);
            DrawManager.Begin(ScreenManager.SpriteBatch, null, null, null, null, null, null, true);
            foreach (UISystem system in m_uiSystems) system.Draw(ScreenManager.SpriteBatch);
            DrawManager.End();
        }

        /// <summary>
        /// After every screen: the HUD itself when DrawOverScreens, then the tooltip.
        /// </summary>
        public void DrawOverScreensPass(GameTime gameTime)
        {
            if (DrawOverScreens)
            {
                m_drawingOver = true;
                Draw((float)gameTime.ElapsedGameTime.TotalSeconds);
                m_drawingOver = false;
            }
            if (TooltipText.FadeOpacity <= 0f) return;
            DrawManager.Begin(ScreenManager.SpriteBatch, null, null, null, null, null, null, true);
            TooltipBack.Draw(ScreenManager.SpriteBatch);
            TooltipHeader.Draw(ScreenManager.SpriteBatch);
            TooltipText.Draw(ScreenManager.SpriteBatch);
            DrawManager.End();
        }

        #endregion
    }
}
