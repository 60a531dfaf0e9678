using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// The bottom screen, which plays the world: it updates and draws the world once a map is in
    /// progress, then updates every player, and hands every player the input of its controller.
    /// Adding it adds the in-game UI (HUD) above it.
    /// </summary>
    public class GameplayScreen : MenuScreen
    {
        private static InGameUI s_inGameUI;
        private int _lastInputFrame = -1;
        private TextureHandle _scene = TextureHandle.NULL;

        public GameplayScreen(ScreenManager screenManager) : base(screenManager)
        {
            TransitionOnTime = System.TimeSpan.Zero;
            TransitionOffTime = System.TimeSpan.Zero;
            _loadDefaultComponents = false;
        }

        public override int StackLayer
        {
            get { return GameplayLayer; }
        }

        public static InGameUI getInGameUI()
        {
            return s_inGameUI;
        }

        public override void LoadContent()
        {
            if (s_inGameUI == null || ScreenManager.GetInGameUI() == null)
            {
                s_inGameUI = new InGameUI(ScreenManager);
                ScreenManager.AddScreen(s_inGameUI);
            }
        }

        public override void Update(float elapsedSeconds, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);
            // A map restart (Player.RestartMap) resets the world first; World.Update begins it again.
            if (!World.isInProgress() && !World.HasBeginRequest) return;
            World.Update(elapsedSeconds);
            // Each player's frame after the world's: what its unit can use, and uses on arrival.
            foreach (Player player in PlayerManager.Players)
            {
                if (player == null) continue;
                InputHandler playerInput = InputOf(player);
                player.Update(elapsedSeconds, playerInput == null || playerInput.DoFx);
            }
        }

        /// <summary>
        /// The input handler of the player's controller, or null when it has none.
        /// </summary>
        private static InputHandler InputOf(Player player)
        {
            int index = (int)player.ControllerIndex;
            return index >= 0 && index < PlayerManager.Inputs.Length ? PlayerManager.Inputs[index] : null;
        }

        /// <summary>
        /// Each player reads its own controller; the players decide themselves what a menu on top
        /// lets through.
        /// </summary>
        public override void HandleInput(InputHandler input, float elapsedSeconds)
        {
            // On the first frame after a menu kept the input, a Move still held from its click
            // (Back, Try Again) must be released before it moves the unit.
            bool resumed = ScreenManager.Frame != _lastInputFrame + 1;
            _lastInputFrame = ScreenManager.Frame;
            if (!World.isInProgress()) return;
            if (LiveEditor.HandleInput(input, elapsedSeconds)) return;
            foreach (Player player in PlayerManager.Players)
            {
                if (player == null) continue;
                InputHandler playerInput = InputOf(player);
                if (playerInput != null && resumed && playerInput.IsDown(Controls.Move)) player.RequireMoveRelease = true;
                if (playerInput != null) player.HandleInput(elapsedSeconds, playerInput);
            }
        }

        /// <summary>
        /// The world is drawn into a target of the back buffer's size and copied to the back
        /// buffer; the menus above get that target as the scene behind them (BackgroundTexture).
        /// </summary>
        public override void Draw(float elapsedSeconds)
        {
            if (!World.isInProgress())
            {
                ScreenManager.BackgroundTexture = TextureHandle.NULL;
                return;
            }
            Viewport viewport = DrawManager.GetViewport();
            if (_scene.IsNull || _scene.Width != viewport.Width || _scene.Height != viewport.Height)
                _scene = AssetManager.CreateRenderTexture("GameplayScene", viewport.Width, viewport.Height, SurfaceFormat.Color);
            DrawManager.SetRenderTarget(_scene.Texture as RenderTarget2D);
            DrawManager.Clear(Color.Black);
            World.Draw(ScreenManager.SpriteBatch);
            DrawManager.SetRenderTarget(null);
            DrawManager.Begin(ScreenManager.SpriteBatch, BlendState.Opaque);
            DrawManager.DrawRectangle(ScreenManager.SpriteBatch, _scene, new RectangleF(0, 0, viewport.Width, viewport.Height), Color.White, 0f, Vector2.Zero, FullscreenSpriteEffect);
            DrawManager.End();
            ScreenManager.BackgroundTexture = _scene;
        }
    }
}
