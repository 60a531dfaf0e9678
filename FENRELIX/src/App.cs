using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// The game: owns the graphics device, the screens and the frame. The program's loop calls
    /// UpdateAndDraw on the main thread, which updates the screens and records the frame's render
    /// commands; the render thread (the platform renderer) replays each published frame through
    /// RenderFrame and presents it.
    /// </summary>
    public sealed class App : IGame
    {
        public static App Instance;
        public static IBugReporter[] BugReporters = new IBugReporter[0];

        /// <summary>
        /// From the --reset option: start clean instead of loading the save.
        /// </summary>
        public static bool CommandLineReset;

        /// <summary>
        /// Set by the launch screen once the base packages and game data are loaded.
        /// </summary>
        public static bool InitialLoadComplete;

        /// <summary>
        /// The sprite batches' draw statistics; the render thread resets them before each frame.
        /// </summary>
        public static readonly SpriteBatchStats SpriteStats = new SpriteBatchStats();

        public static IStatsManager Stats = new StubStatsManager();

        /// <summary>
        /// The Steam peer network when it is the network service; null otherwise.
        /// </summary>
        public static SteamNetwork SteamNetwork
        {
            get { return PlatformNetwork.Service as SteamNetwork; }
        }

        private const float SaveSpinnerSeconds = 1.5f;

        private readonly string _assetDirectory;
        private static bool s_inUpdate;
        private static bool s_inDraw;
        private static int s_mainThreadId;
        private static float s_saveSpinnerUntil;

        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private RenderTargetManager _renderTargetManager;
        private BloomComponent _bloom;
        private LightSystem _lightSystem;
        private FluidGridComponent _fluidGrid;
        private float _time;
        private long _frame;
        private ScreenshotRequest _screenshot;

        private sealed class ScreenshotRequest
        {
            public string Path;
            public int Width;
            public int Height;
            public bool Notify;
        }

        /// <summary>
        /// assetDirectory is the package folder under Content picked for this machine (for
        /// example Win\Packages); the asset manager reads the packages from there.
        /// </summary>
        public App(PlatformService service, string assetDirectory)
        {
            _assetDirectory = assetDirectory;
            PlatformService.Service = service;
            s_mainThreadId = Thread.CurrentThread.ManagedThreadId;
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            TimeScale = 1f;
            SwapInterval = ConfigOptions.SwapInterval;
            IsRunning = true;
            Profiler.Init();
            Profiler.ThreadName("Main Thread");
            // Content/Game/DataSource.xml picks the disk or a Hostess server for the game's files.
            Code.Helpers.FileFactory.init();
            Log.Info("App created, assets in {0}", assetDirectory);
        }

        #region Properties

        public GraphicsDevice GraphicsDevice { get; private set; }

        public ScreenManager ScreenManager { get; private set; }

        /// <summary>
        /// The window has the input focus.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// The program's loop runs while this is true; Exit and Shutdown clear it.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// The wanted window mode; the program switches the window when it differs.
        /// </summary>
        public bool IsFullScreen { get; private set; }

        /// <summary>
        /// The wanted vertical sync interval (0 off, 1 every vertical blank); the program applies
        /// it when it changes.
        /// </summary>
        public int SwapInterval { get; set; }

        /// <summary>
        /// The frame time the loop paces to.
        /// </summary>
        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>
        /// Multiplies the elapsed time the game sees (debug slow and fast motion).
        /// </summary>
        public float TimeScale { get; set; }

        /// <summary>
        /// While loading, only one frame in LoadingSkipRenderFrames + 1 is drawn.
        /// </summary>
        public int LoadingSkipRenderFrames { get; set; }

        #endregion

        #region Start

        /// <summary>
        /// Sets the back buffer size; no GL call is made, so it may run before the render thread.
        /// </summary>
        public void CreateDevice(int width, int height, bool isFullScreen)
        {
            IsFullScreen = isFullScreen;
            Resolution.Init(width, height, 1920, 1080, isFullScreen);
            // The world is seen on the virtual screen, the one the cursor and the GUI use.
            Camera.setSize(Resolution.VirtualWidth, Resolution.VirtualHeight);
            GraphicsDevice = new GraphicsDevice(new PresentationParameters
            {
                BackBufferWidth = width,
                BackBufferHeight = height,
                IsFullScreen = isFullScreen,
            });
            Log.Info("Device {0}x{1}{2}", width, height, isFullScreen ? " fullscreen" : "");
        }

        /// <summary>
        /// Loads the shared assets and opens the launch screen. Runs on the main thread once the
        /// render thread is running, since effects are compiled there.
        /// </summary>
        public void Initialize()
        {
            Log.Info("App.Initialize");
            TextureHandleManager.Init(16384);
            AssetManager.Initialize(new GameAssetManager("Content", _assetDirectory));
            Fonts.Init(Localization.Lang);
            SpriteBatchBase.GlobalDefaultEffect = AssetManager.GetEffect("Default");
            SpriteBatchBase.GlobalDefaultStringEffect = AssetManager.GetEffect("Text");
            DrawManager.Initialize(GraphicsDevice);

            _renderTargetManager = new RenderTargetManager();
            _bloom = new BloomComponent(_renderTargetManager);
            _bloom.LoadContent(GraphicsDevice);
            _lightSystem = new LightSystem();
            _fluidGrid = new FluidGridComponent();

            PlayerManager.init();
            ScreenManager = new ScreenManager(this);
            DebugFunctions.RegisterKeys();
            if (ConfigOptions.DebugKeysEnabled)
                LiveEditorServer.Start();
            ScreenManager.AddScreen(LaunchScreen.Create(ScreenManager));
            Log.Info("App initialized");
        }

        /// <summary>
        /// Adds the screen that plays the world; the launch screen calls it after the boot load.
        /// </summary>
        public static void CreateGameplayScreen()
        {
            ScreenManager screenManager = Instance.ScreenManager;
            screenManager.AddScreen(new GameplayScreen(screenManager));
        }

        #endregion

        #region Frame

        /// <summary>
        /// One frame on the main thread: update with the scaled elapsed time, then record and
        /// publish the draw (skipped on some frames while loading).
        /// </summary>
        public void UpdateAndDraw(float elapsedSeconds)
        {
            if (!IsRunning)
                return;

            ++_frame;
            float elapsed = elapsedSeconds * TimeScale;
            _time += elapsed;

            using (new ProfileZone(ProfileZone.Update))
            {
                Update(elapsed);
            }

            if (!IsRunning)
                return;
            if (LoadingSkipRenderFrames > 0 && _frame % (LoadingSkipRenderFrames + 1) != 0)
                return;

            using (new ProfileZone(ProfileZone.Draw))
            {
                Draw(elapsed);
            }
            Profiler.Update();
        }

        private void Update(float elapsed)
        {
            s_inUpdate = true;
            Stats.Update();
            InputHandler input = PlayerManager.Inputs[0];
            UpdateNetwork(input);
            ScreenManager.Update(elapsed);
            if (input != null)
            {
                // While the console is open it alone takes the keys (Ctrl+` in it closes it), and
                // the screens handle no input (ScreenManager.Update).
                if (ConfigOptions.DebugDisplay == DebugOverlay.Category.Console)
                    DebugOverlay.Update(input, elapsed);
                else
                    Debug.HandleDebugKeys(input, elapsed);
            }
            ScriptManager.Update(elapsed);
            AudioManager.StaticUpdate();
            CursorManager.Update();
            CursorManager.LogicUpdate(elapsed);
            _bloom.Update(elapsed);
            ExitUpdate(true);
        }

        /// <summary>
        /// The frame's network play: the messages received, the server, then the client with the
        /// local player's input, if there is one.
        /// </summary>
        private static void UpdateNetwork(InputHandler input)
        {
            Code.Network.NetworkManager.Update();
            Code.Network.Server.Update();
            if (input != null && Code.Network.Client.State == Code.Network.ClientState.Active)
                SetNetworkInput(input);
            Code.Network.Client.Update();
        }

        /// <summary>
        /// Hands the local player's controls, cursor and stick to the network client, which sends
        /// them to the server. The server's second player plays the partner of the first player
        /// unit, so the local player takes it; a click-to-move goes as the stick toward the unit's
        /// move target, the way the unit's own mouse movement steers.
        /// </summary>
        private static void SetNetworkInput(InputHandler input)
        {
            Code.Network.InputState state = Code.Network.Client.Input;
            if (state.ControlStates == null || state.ControlStates.Length != Controls.Count)
                state.ControlStates = new RemappableControlState[Controls.Count];
            for (int i = 0; i < Controls.Count; i++)
            {
                RemappableControl control = Controls.Scheme[i];
                state.ControlStates[i] = (input.IsDown(control) ? RemappableControlState.IsDown : RemappableControlState.None)
                    | (input.WasPressed(control) ? RemappableControlState.WasPressed : RemappableControlState.None)
                    | (input.WasReleased(control) ? RemappableControlState.WasReleased : RemappableControlState.None);
            }
            state.CursorLocation = input.GetCursorLocation();
            state.LeftStickLocation = input.GetLeftStickLocation();
            Player local = PlayerManager.GetPlayer();
            Code.Things.PlayerUnit original = Code.Things.UnitManager.getOriginalPlayerUnit();
            if (local != null && original != null && original.Partner != null && local.ActiveUnit == original)
                local.ControlUnit(original.Partner);
            Code.Things.PlayerUnit unit = local != null ? local.ActiveUnit : null;
            if (input.UsingMouse && unit != null && unit.GetMoveTarget() != Vector2.Zero && unit.GetMoveTarget() != unit.Location)
            {
                Vector2 toTarget = unit.GetMoveTarget() - unit.Location;
                toTarget.Y = -toTarget.Y;
                state.LeftStickLocation = Vector2.Normalize(toTarget);
            }
            state.UsingDirectControl = input.UsingDirectControl;
            state.UsingMouse = input.UsingMouse;
            Code.Network.Client.Input = state;
        }

        /// <summary>
        /// Records the frame: the cleared back buffer, the screens, the cursor and the save
        /// indicator; then publishes it to the render thread.
        /// </summary>
        private void Draw(float elapsed)
        {
            s_inDraw = true;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            DrawManager.SetRenderTarget(null);
            DrawManager.Clear(Color.Black);
            ScreenManager.Draw(elapsed);
            // The editor and debug drawing expect an open batch: 1920x1080 units like the world,
            // except the overlay text, which is in back buffer pixels.
            DrawManager.Begin(spriteBatch, null, null, null, null, null, null, true);
            LiveEditorDrawing.Draw(AssetManager.GetEffect("Default"));
            Debug.DrawFadingCircles();
            DrawManager.Begin(spriteBatch);
            DebugOverlay.Draw();
            DrawManager.Begin(spriteBatch, null, null, null, null, null, null, true);
            Code.Network.NetworkManager.DebugDraw(spriteBatch);
            DrawManager.End();
            CursorManager.Draw(spriteBatch);
            CursorManager.DebugDraw(spriteBatch);
            DrawSaveSpinner(spriteBatch);
            ExitDraw(true);
        }

        /// <summary>
        /// A small square in the lower right corner that pulses while a save was recently started.
        /// </summary>
        private void DrawSaveSpinner(SpriteBatch spriteBatch)
        {
            float now = (float)_clock.Elapsed.TotalSeconds;
            if (now >= s_saveSpinnerUntil)
                return;
            float pulse = 0.5f + 0.5f * (float)Math.Sin(now * MathHelper.TwoPi);
            DrawManager.Begin(spriteBatch, null, null, null, null, null, null, true);
            DrawManager.DrawRectangle(spriteBatch, new RectangleF(1840, 1000, 40, 40), new Color(Color.White, pulse));
            DrawManager.End();
        }

        /// <summary>
        /// Ends the update phase. completed is false when the update threw; then only the state is
        /// cleared.
        /// </summary>
        public static void ExitUpdate(bool completed)
        {
            s_inUpdate = false;
        }

        /// <summary>
        /// Ends the draw phase: a completed frame is closed and published to the render thread; a
        /// frame abandoned by an exception (completed false) is not.
        /// </summary>
        public static void ExitDraw(bool completed)
        {
            if (!s_inDraw)
                return;
            s_inDraw = false;
            if (completed)
            {
                DrawManager.EndDraw();
                RenderCommands.EndWrite();
            }
        }

        /// <summary>
        /// Replays the frame taken by RenderCommands.BeginRead and writes any requested screenshot
        /// from it; render thread only, before the frame is presented.
        /// </summary>
        public void RenderFrame()
        {
            DrawManager.Finish();
            ScreenshotRequest request = Interlocked.Exchange(ref _screenshot, null);
            if (request != null)
            {
                SaveScreenshot(request);
            }
        }

        /// <summary>
        /// Keeps frames going while an update waits for task (a save or load): the screens are
        /// drawn once per frame time until it ends. Anywhere else (another thread, a draw) it only
        /// waits.
        /// </summary>
        public static void MiniTick(Task task)
        {
            App app = Instance;
            if (app == null || !s_inUpdate || s_inDraw || Thread.CurrentThread.ManagedThreadId != s_mainThreadId)
            {
                task.Wait();
                return;
            }

            var frameClock = Stopwatch.StartNew();
            while (!task.Wait(app.TargetElapsedTime) && app.IsRunning)
            {
                if (RenderCommands.WaitCanWrite(0))
                {
                    float elapsed = (float)frameClock.Elapsed.TotalSeconds;
                    frameClock.Restart();
                    app.Draw(elapsed);
                }
            }
        }

        #endregion

        #region Settings and services

        public static ScreenManager GetScreenManager()
        {
            return Instance.ScreenManager;
        }

        public static ScreenManager getScreenManager()
        {
            return Instance.ScreenManager;
        }

        public static LightSystem GetLightSystem()
        {
            return Instance._lightSystem;
        }

        public static FluidGridComponent getFluidGridComponent()
        {
            return Instance._fluidGrid;
        }

        public static BloomComponent getFullscreenBloom()
        {
            return Instance._bloom;
        }

        /// <summary>
        /// Game time in milliseconds since the app started (scaled by TimeScale).
        /// </summary>
        public static long getTime()
        {
            return Instance != null ? (long)(Instance._time * 1000.0) : 0;
        }

        /// <summary>
        /// Asks the program to switch the window to or from full screen.
        /// </summary>
        public static void FullScreen(bool fullScreen)
        {
            ConfigOptions.FullScreen = fullScreen;
            Instance.IsFullScreen = fullScreen;
        }

        /// <summary>
        /// Shows the save indicator for a moment.
        /// </summary>
        public static void ShowSaveSpinner()
        {
            s_saveSpinnerUntil = (float)Instance._clock.Elapsed.TotalSeconds + SaveSpinnerSeconds;
        }

        /// <summary>
        /// Wipes the progress to a new game; with save, the clean progress is written to the
        /// active profile, to start at startNextMap.
        /// </summary>
        public static void Reset(bool save = true, string startNextMap = null)
        {
            Log.Info("App.Reset");
            ProgressManager.Reset();
            if (save)
            {
                ProgressManager.save(ProfileManager.ActiveProfile, startNextMap ?? "");
            }
        }

        /// <summary>
        /// Saves the next frame at back buffer size under the user data folder's Screenshots.
        /// </summary>
        public static void TakeScreenshot()
        {
            string path = Path.Combine(PlatformService.GetUserDataPath(), "Screenshots", "Screenshot.png");
            Instance.RequestScreenshot(path, true, Resolution.ScreenWidth, Resolution.ScreenHeight, true);
        }

        /// <summary>
        /// Saves the next drawn frame as a PNG of width x height at path; addTimestamp puts the
        /// date and time into the file name, notify logs the saved file.
        /// </summary>
        public void RequestScreenshot(string path, bool addTimestamp, int width, int height, bool notify)
        {
            if (addTimestamp)
            {
                path = Path.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(path) + DateTime.Now.ToString("_yyyy-MM-dd_HH-mm-ss") + Path.GetExtension(path));
            }
            _screenshot = new ScreenshotRequest { Path = path, Width = width, Height = height, Notify = notify };
        }

        private static void SaveScreenshot(ScreenshotRequest request)
        {
            Texture2D capture = Renderer.Instance.CreateTexture2D(request.Width, request.Height, SurfaceFormat.Color, false);
            try
            {
                Renderer.Instance.ResolveBackBuffer(capture);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(request.Path)));
                using (Stream stream = File.Create(request.Path))
                {
                    capture.SaveAsPng(stream);
                }
                if (request.Notify)
                {
                    Log.Info("Screenshot saved: {0}", request.Path);
                }
            }
            catch (Exception e)
            {
                Log.Error("Screenshot {0} failed: {1}", request.Path, e.Message);
            }
            finally
            {
                capture.Dispose();
            }
        }

        #endregion

        #region Bugs and ending

        /// <summary>
        /// Sends the report with the log attached to every bug reporter; a failing reporter is
        /// logged and the others still run.
        /// </summary>
        public void ReportBug(string message, string detailMessage, StackTrace stackTrace)
        {
            string[] attachments = Log.File != null ? new[] { Log.File } : new string[0];
            foreach (IBugReporter reporter in BugReporters)
            {
                try
                {
                    reporter.Report(message, detailMessage, stackTrace, attachments);
                }
                catch (Exception e)
                {
                    Log.Error("Bug report through {0} failed: {1}", reporter.GetType().Name, e);
                }
            }
        }

        /// <summary>
        /// Ends the loop after the current frame (the window was closed).
        /// </summary>
        public void Exit()
        {
            Log.Info("App.Exit");
            IsRunning = false;
        }

        /// <summary>
        /// Stops the game for good: ends the loop and closes the platform services.
        /// </summary>
        public static void Shutdown()
        {
            Instance?.Exit();
            PlatformAnalytics.Shutdown();
            Code.Helpers.FileFactory.shutdown();
            Profiler.Shutdown();
        }

        #endregion
    }
}
