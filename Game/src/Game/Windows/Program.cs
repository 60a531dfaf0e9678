/*
 * Starts the game on the desktop and then runs its main loop on this thread. Startup goes in
 * order: parse the command line, hook asserts, start Steam, load the profile and config, start
 * logging, initialize SDL, create the window and GL context, build the resolution list, pick an
 * asset folder, and create the App. The GL context is released here and made current on a
 * background render thread. The main loop then pumps SDL events, keeps the window in step with the
 * app's fullscreen, resolution and border settings, polls the mouse, calls UpdateAndDraw and paces
 * each frame. A crash on either thread is stored in crashException, raised as an assert after the
 * loop ends, and then the process is killed.
 */
namespace Game.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;
    using FENRELIX;
    using FENRELIX.Code.GUI;
    using FENRELIX.Code.Helpers;
    using FENRELIX.Code.Platform;
    using FENRELIX.Code.Players;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using SDL2;

    /// <summary>
    /// Static holder for the entry point and its helpers. The only shared state is
    /// CounterFrequency, which Main sets once just before the game loop.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Cap on Resolution.Modes. AddModesWithAspect and the leftover loop in Main both stop
        /// adding once the list holds this many entries.
        /// </summary>
        private const int MaxResolutionModes = 9;
        /// <summary>
        /// Ticks per second of SDL's performance counter. It stays zero until Main sets it, so
        /// SDLCountersToSecondsElapsed must not run before then: float division by zero would give
        /// infinity or NaN instead of throwing.
        /// </summary>
        private static ulong CounterFrequency;

        /// <summary>
        /// Win32 call that marks the process as DPI aware. Main wraps the call in an empty catch,
        /// so a failure here, such as user32.dll being absent, never stops startup.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        static extern bool SetProcessDPIAware();

        private static bool Expired()
        {
            return false;
        }

        /// <summary>
        /// Raises a trace failure with SDL_GetError's text as the detail. Main returns right after
        /// the fatal callers, but the display-mode loop keeps going and only skips the failing
        /// mode.
        /// </summary>
        private static void SDLError(string message)
        {
            Trace.Fail(message, string.Format("SDL Error: {0}", SDL.SDL_GetError()));
        }

        /// <summary>
        /// Subscribed to AssertHandler.Instance.Assert in Main. DebuggerHidden keeps the debugger
        /// from stepping into it. Only a Report choice does more than close the dialog.
        /// </summary>
        [DebuggerHidden]
        private static void HandleAssert(string message, string detailMessage, StackTrace stackTrace)
        {
            var result = AssertDialog.HandleAssert(message, detailMessage, stackTrace);
            if (result == AssertDialog.Result.Report)
            {
                // App.Instance is set in Main only after the window, GL context and renderer
                // exist, so asserts raised during earlier startup take the SDL message box path.
                if (App.Instance == null)
                {
                    // This assert was fired at a point where we havn't setup the SDL settings; fall back to SDL
                    SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR, message, detailMessage, IntPtr.Zero);
                }
                else
                {
                    App.Instance.ReportBug(message, detailMessage, stackTrace);
                }
            }
            // Mono takes the closed dialog and bug form off the screen only while it pumps messages.
            System.Windows.Forms.Application.DoEvents();
        }

        // Moves the candidate modes with the given aspect ratio into the resolution list until it is full
        private static void AddModesWithAspect(List<Point> candidateModes, float aspect)
        {
            // The index advances only when the mode at it is kept back. RemoveAt shifts the next
            // candidate into the same slot. Example for 16:9 with [1920x1080, 1920x1200,
            // 1280x720]: slot 0 matches and is moved out; 1920x1200 (1.6) moves the index to 1;
            // 1280x720 matches. The kept order follows the candidates' order.
            int index = 0;
            while (index < candidateModes.Count && Resolution.Modes.Count < MaxResolutionModes)
            {
                var mode = candidateModes[index];
                var modeAspect = (float)mode.X / (float)mode.Y;
                // 1366x768 gives 1.7786 against 1.7778, a gap of about 0.0009. That is over 0.0001
                // whether the tolerance is absolute or relative, so such modes fall into the
                // leftover group.
                if (FloatExtensions.NearlyEqual(modeAspect, aspect, 0.0001f))
                {
                    Resolution.Modes.Add(mode);
                    candidateModes.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// The command line's options; the content folder, the config name and the debug switches
        /// go to Main's setters, the rest to App and ConfigOptions.
        /// </summary>
        private static ConfigOptionsSet CreateOptionSet(Action<string> setContent, Action<string> setConfig, Action waitForDebugger, Action skipzpass)
        {
            var optionSet = new ConfigOptionsSet();
            // These callbacks run inside optionSet.Parse in Main. The language is therefore set
            // before any config file is read.
            optionSet.Add("l|lang=", "Set the game's language", l => { Localization.SetLang(l); });
            // Main's setter replaces the default content root before Directory.SetCurrentDirectory
            // uses it.
            optionSet.Add("c|content=", "Directory to look for content in", setContent);
            optionSet.Add("config=", "Set the config file name", setConfig);
            // App.CommandLineReset becomes true whenever the callback receives a non-null value.
            optionSet.Add("reset", "Don't try to load the save game.  Reset everything clean", r => App.CommandLineReset = r != null);
            // This switch and skipzpass take no value. Their argument is ignored, so only their
            // presence flips Main's flags.
            optionSet.Add("waitfordebugger", "", (b) => waitForDebugger());
            optionSet.Add("skipzpass", "", (b) => skipzpass());
            // Runs during parsing, before LoadProfileAndConfig asks SDL2_Service.UserDataPath()
            // for the local save root.
            optionSet.Add("UserDataPath=", "User data path override", (u) => SDL2_Service.UserDataPathOverride = u);
            // The alternate switches are given a ConfigOptions property name and a flag.
            // isomovement and orthomovement target the same IsometricMovement name and differ only
            // in that flag.
            optionSet.AddAltOption("x", "X", false);
            optionSet.AddAltOption("y", "Y", false);
            optionSet.AddAltOption("windowed", "FullScreen", true);
            optionSet.AddAltOption("noborder", "NoBorder", false);
            optionSet.AddAltOption("nofixedstep", "NoFixedStep", false);
            optionSet.AddAltOption("deadzone", "DeadZone", false);
            optionSet.AddAltOption("isomovement", "IsometricMovement", false);
            optionSet.AddAltOption("orthomovement", "IsometricMovement", true);
            optionSet.AddAltOption("kiosk", "KioskMode", false);
            optionSet.AddAltOption("log", "DebugLog", false);
            return optionSet;
        }

        /// <summary>
        /// The save devices, the profile on them and then the config files and the command line
        /// over them, as each start makes them; returns how the profile loaded.
        /// </summary>
        private static LoadResult LoadProfileAndConfig(string configFileName)
        {
            // Both save devices must exist before ProfileManager.Initialize and LoadDefault run.
            // The local device is rooted in the user data folder and keeps backups.
            PlatformService.LocalSaveDevice = new PCSaveDevice("Pyre") { RootDirectory = SDL2_Service.UserDataPath(), KeepBackUps = true };
            PlatformService.RemoteSaveDevice = new SteamSaveDevice(6 * 1024 * 1024);

            ProfileManager.Initialize();
            // Main holds this result and acts on it only after the App exists, when a Corrupt
            // result can be shown as a dialog.
            var profileLoadResult = ProfileManager.LoadDefault();

            // The user data path is now set up so we can reload our config
            ConfigOptions.SetConfigOptions(configFileName);
            // Runs after the config file load, reading the option set and leftover arguments that
            // Main stored in ConfigOptions beforehand.
            ConfigOptions.ParseCommandLineOptions();

            // This path is relative to the current directory, which Main has already set to the
            // content root. A non-empty DevSavePath from the config replaces it.
            var saveDir = Path.Combine("Content", "Saves");
            if (!String.IsNullOrEmpty(ConfigOptions.DevSavePath))
            {
                saveDir = ConfigOptions.DevSavePath;
            }
            PlatformService.DevSaveDevice = new PCSaveDevice("Pyre") { RootDirectory = saveDir };
            return profileLoadResult;
        }

        /// <summary>
        /// The reporters App.ReportBug offers: Basecamp, with the build number in each report.
        /// </summary>
        private static IBugReporter[] CreateBugReporters(Valvanix.BasecampBugReporter.Basecamp bcore)
        {
            return new IBugReporter[]
            {
                new BasecampReporter(bcore, "BugTemplate.txt",ConfigOptions.DefaultTodoList, ConfigOptions.DefaultAssignee,
                    new Dictionary<string,string>() { { "<BuildNumber>", BuildNumber.GetBuildString() } })
            };
        }

        /// <summary>
        /// Windows Forms, which HandleAssert pumps through DoEvents, expects the main thread to be
        /// a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // When Expired() is true Main returns at once. As written it returns false, so startup
            // always goes on.
            if (Expired()) return;

            // The default content root is two folders above the launch directory. Launching in
            // X\bin\Release gives X.
            var currentDirectory = Path.GetFullPath(@"..\..");
            var waitForDebugger = false;
            var skipzpass = false;

            // The config file name defaults to this machine's DNS host name, and --config
            // overrides it.
            var configFileName = Dns.GetHostName();
            // Written by the render thread's catch, by the UpdateAndDraw catch, or by the outer
            // catch. It is checked once, after the loop and cleanup.
            Exception crashException = null;
            Thread renderThread = null;

            // Setup Starter Bug Reporters
            IBugReporter[] bugReportService = null;

            // The mouse-warp handler, the swap delegate and the render thread all capture this
            // local, so it must hold the created window before any of them runs.
            IntPtr windowHandle = IntPtr.Zero;

            // These lambdas assign Main's locals while Parse runs, so every one of them is settled
            // before the next steps.
            var optionSet = CreateOptionSet(c => currentDirectory = c, c => configFileName = c, () => waitForDebugger = true, () => skipzpass = true);
            var optionArgs = optionSet.Parse(args);

            // Every later relative path, such as Content and the window icon, resolves against
            // this folder.
            Directory.SetCurrentDirectory(currentDirectory);
            // Polls every 100 ms with no timeout until a debugger attaches, then waits one more
            // second before continuing.
            if (waitForDebugger)
            {
                while (!Debugger.IsAttached)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(1000);
            }

            try
            {
                // Any exception is swallowed, so on a platform without user32.dll startup simply
                // carries on.
                try { SetProcessDPIAware(); }catch { }

                if (skipzpass)
                {
                    RenderCommands.DoZPass = false;
                }

                // SDL reports RAM in megabytes. The cast to ulong comes before the
                // multiplications, so 8192 MB becomes 8,589,934,592 bytes with no int overflow.
                PlatformService.TotalRam = (ulong)SDL.SDL_GetSystemRAM() * 1024UL * 1024UL;

                // Load base config
                ConfigOptions.ConfigFileName = configFileName;
                ConfigOptions.MachineName = Environment.MachineName;
                // Stored before LoadProfileAndConfig, whose ParseCommandLineOptions call runs
                // after the config file is loaded.
                ConfigOptions.OptionSet = optionSet;
                ConfigOptions.OptionArgs = optionArgs;

                // The hook goes in early so failures in Steam, profile or SDL startup already
                // reach HandleAssert.
                AssertHandler.Init();
                AssertHandler.Instance.Assert += HandleAssert;
                ReflectionHelper.Init(64);

                // The file backend has to be installed before anything calls PlatformFile,
                // including the 720p folder check further down.
                PlatformFile.Initialize(new WindowsFile());

                Console.WriteLine("Initializing steam");
                SteamWrapper.Initialize();
                // The connected-controller count is stored here and refreshed on every loop
                // iteration.
                ConfigOptions.SteamGamepadCount = SteamWrapper.SteamWrapper_GetConnectedControllers(SDL2_GamePad.SteamControllerHandles);
                SteamWrapper.SteamWrapper_InitStats(1, 1);
                Console.WriteLine("Steam initialized");

                // Runs after Steam initialization, so the remote save device is created with Steam
                // already started.
                var profileLoadResult = LoadProfileAndConfig(configFileName);

                // Logging waits until the config is loaded because its file and output-window
                // switches come from ConfigOptions. Earlier progress goes to the console.
                Log.Init(ConfigOptions.DebugLog, FileMode.Create, ConfigOptions.OutputWindowLogging);
                FENRELIX.Log.Info("{0} {1}", BuildNumber.GetBuildString(), "11-01-2017");

                // The project comes from config. The connection is set up here only when
                // AuthBasecampOnStartup is on.
                Valvanix.BasecampBugReporter.Basecamp bcore = new Valvanix.BasecampBugReporter.Basecamp(ConfigOptions.BasecampProject);

                if (ConfigOptions.AuthBasecampOnStartup)
                    bcore.Initialize();

                // The controller mapping file is looked up in the content root, and a missing file
                // is skipped without error.
                var gameControllerDbPath = Path.Combine(currentDirectory, "gamecontrollerdb.txt");
                if (File.Exists(gameControllerDbPath))
                {
                    SDL.SDL_GameControllerAddMappingsFromFile(gameControllerDbPath);
                }

                // A negative result means failure. Main then returns at once, which skips the
                // crash check, the cleanup and the final Kill.
                int sdlResult = SDL.SDL_Init(SDL.SDL_INIT_VIDEO | SDL.SDL_INIT_JOYSTICK | SDL.SDL_INIT_HAPTIC | SDL.SDL_INIT_GAMECONTROLLER);
                if (sdlResult < 0)
                {
                    SDLError("SDL could not initialize!");
                    return;
                }

                CursorManager.Initialize(new WindowsCursorFactory());

                // Framebuffer attributes must be set before the window and GL context are created,
                // or they have no effect.
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_RED_SIZE, 8);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_GREEN_SIZE, 8);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_BLUE_SIZE, 8);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_ALPHA_SIZE, 8);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DEPTH_SIZE, 24);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_STENCIL_SIZE, 8);
                SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DOUBLEBUFFER, 1);
                // Keeps a fullscreen window from minimizing when focus moves elsewhere, for
                // example to another monitor.
                SDL.SDL_SetHint("SDL_VIDEO_MINIMIZE_ON_FOCUS_LOSS", "0");

                // FULLSCREEN_DESKTOP covers the display at its current mode without a mode switch.
                var windowFlags = SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL.SDL_WindowFlags.SDL_WINDOW_INPUT_FOCUS | SDL.SDL_WindowFlags.SDL_WINDOW_MOUSE_FOCUS;
                if (ConfigOptions.FullScreen)
                    windowFlags |= SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP;

                // Tracks the border state actually applied to the window. The loop compares it
                // with ConfigOptions.NoBorder to toggle borders at run time.
                bool noBorder = false;
                if (ConfigOptions.NoBorder)
                {
                    windowFlags |= SDL.SDL_WindowFlags.SDL_WINDOW_BORDERLESS;
                    noBorder = true;
                }

                // Lets the drawable grow beyond the window size. The check after context creation
                // uses this to detect high DPI.
                if (ConfigOptions.AttemptHighDPI)
                {
                    windowFlags |= SDL.SDL_WindowFlags.SDL_WINDOW_ALLOW_HIGHDPI;
                }

                // An out-of-range saved index falls back to display 0. With two displays, a saved
                // index of 2 becomes 0.
                int displayIndex = ConfigOptions.DisplayIndex;
                int displayCount = SDL.SDL_GetNumVideoDisplays();
                if (displayIndex < 0 || displayIndex >= displayCount)
                    displayIndex = 0;

                SDL.SDL_Rect displayBounds;
                sdlResult = SDL.SDL_GetDisplayBounds(displayIndex, out displayBounds);
                if (sdlResult < 0)
                {
                    SDLError("Unable to get display bounds for index: " + displayIndex);
                    return;
                }

                // A non-positive size, or one at least the display's size, becomes the full
                // display size. On a 1920-wide display, 2560 and 0 both become 1920.
                int windowWidth = ConfigOptions.X;
                if (windowWidth <= 0 || windowWidth >= displayBounds.w)
                    windowWidth = displayBounds.w;
                int windowHeight = ConfigOptions.Y;
                if (windowHeight <= 0 || windowHeight >= displayBounds.h)
                    windowHeight = displayBounds.h;
                // Displays other than the first have offset bounds. If the display starts at
                // x=1920, a saved WindowX of 100 lies outside it and the window is centered on
                // that display instead.
                int windowX = ConfigOptions.WindowX;
                if (windowX < displayBounds.x || windowX >= displayBounds.x + displayBounds.w)
                    windowX = SDL.SDL_WINDOWPOS_CENTERED_DISPLAY(displayIndex);
                int windowY = ConfigOptions.WindowY;
                if (windowY < displayBounds.y || windowY >= displayBounds.y + displayBounds.h)
                    windowY = SDL.SDL_WINDOWPOS_CENTERED_DISPLAY(displayIndex);

                // The window exists before the GL context, and if creation fails Main returns
                // without a context.
                windowHandle = SDL.SDL_CreateWindow("Pyre", windowX, windowY, windowWidth, windowHeight, windowFlags);
                if (windowHandle == IntPtr.Zero)
                {
                    SDLError("Window could not be created!");
                    return;
                }

                // Collect the usable display modes, preferring 16:9, then 16:10, then everything else
                Resolution.Modes.Clear();
                int modeCount = SDL.SDL_GetNumDisplayModes(displayIndex);
                var candidateModes = new List<Point>();
                Log.Info("Monitor modes:");
                for (int modeIndex = 0; modeIndex < modeCount; modeIndex++)
                {
                    SDL.SDL_DisplayMode displayMode;
                    // A non-zero result is reported through SDLError, and only that mode is
                    // skipped.
                    if (SDL.SDL_GetDisplayMode(displayIndex, modeIndex, out displayMode) != 0)
                    {
                        SDLError("Couldn't get display mode: " + modeIndex);
                        continue;
                    }

                    Log.Info("{0}x{1} {2}hz {3} bytes", displayMode.w, displayMode.h, displayMode.refresh_rate, SDL.SDL_BYTESPERPIXEL(displayMode.format));
                    // Only modes with 4 bytes per pixel are kept, and each one is logged first
                    // either way.
                    if (SDL.SDL_BYTESPERPIXEL(displayMode.format) != 4)
                        continue;
                    // Modes smaller than 1024x576 in either dimension are dropped.
                    if (displayMode.w < 1024 || displayMode.h < 576)
                        continue;

                    var modeSize = new Point(displayMode.w, displayMode.h);
                    // Point equality merges modes that differ only in refresh rate or format, so
                    // 1920x1080 at 60 Hz and at 144 Hz give one entry.
                    if (!candidateModes.Contains(modeSize))
                        candidateModes.Add(modeSize);
                }

                // 16:9 modes fill first, then 16:10, then the leftovers in SDL's order while room
                // remains. With seven 16:9 and three 16:10 candidates, the list holds the seven
                // plus two 16:10 modes and is then full.
                AddModesWithAspect(candidateModes, 16f / 9f);
                AddModesWithAspect(candidateModes, 1.6f);
                foreach (var mode in candidateModes)
                {
                    if (Resolution.Modes.Count >= MaxResolutionModes)
                        break;
                    Resolution.Modes.Add(mode);
                }

                // The sort orders by width, then height, so aspect preference decides only which
                // modes survive the cap, not how they are listed.
                Resolution.Modes.Sort((a, b) =>
                {
                    int comparison = a.X.CompareTo(b.X);
                    if (comparison == 0)
                        comparison = a.Y.CompareTo(b.Y);
                    return comparison;
                });

                // The window icon is loaded from the current directory, and this is skipped when
                // SDL reports the Mac platform.
                if (!SDL.SDL_GetPlatform().Equals("Mac OS X"))
                {
                    var origDir = Directory.GetCurrentDirectory();
                    var customIconPath = Path.Combine(origDir, "PyreIcon.bmp");
                    IntPtr icon = SDL.SDL_LoadBMP(customIconPath);
                    SDL.SDL_SetWindowIcon(windowHandle, icon);
                }

                SDL2_GamePad.Init();

                // The screen saver stays disabled for the whole run.
                SDL.SDL_DisableScreenSaver();


                var sdlservice = new SDL2_Service(windowHandle);
                // Mouse.SetPosition gives backbuffer pixels; SDL warps in window pixels.
                Mouse.SetPositionHandler = (x, y) =>
                {
                    // The window size is read on each call, so the scaling follows resizes. With a
                    // 1920x1080 backbuffer and a 960x540 window, x=1000 warps to 500. The guard
                    // skips the warp while the backbuffer has no size yet.
                    int w, h;
                    SDL.SDL_GetWindowSize(windowHandle, out w, out h);
                    if (OpenGLHelper.Backbuffer.Width > 0 && OpenGLHelper.Backbuffer.Height > 0)
                    {
                        SDL.SDL_WarpMouseInWindow(windowHandle, x * w / OpenGLHelper.Backbuffer.Width, y * h / OpenGLHelper.Backbuffer.Height);
                    }
                };

                // In MacOS when creating a context we cannot have the window already shown or it will not return a valid gl context
                var glContext = SDL.SDL_GL_CreateContext(windowHandle);
                if (glContext == IntPtr.Zero)
                {
                    SDLError("Unable to create OpenGL context!");
                    return;
                }

                // do any window size correction here for things like high dpi/retina monitors.  this is also
                // important on MacOS since SDL_CreateWindow doesnt create a window on the retina display.
                int width, height;
                int drawableWidth, drawableHeight;
                SDL.SDL_GetWindowSize(windowHandle, out width, out height);
                SDL.SDL_GL_GetDrawableSize(windowHandle, out drawableWidth, out drawableHeight);
                // Both drawable dimensions larger than the window means high DPI. With a 1440x900
                // window and a 2880x1800 drawable, windowed mode shrinks the window to 720x450 and
                // keeps a 1440x900 backbuffer, while fullscreen uses 2880x1800. The halving
                // assumes a factor of two.
                if (drawableWidth > width && drawableHeight > height)
                {
                    // user likely has a high DPI monitor or "retina display"  User wants the game to run at
                    // full resolution - MacOS will actually still scale the game to a smaller size if we dont
                    // handle the screen size right in SDL_CreateWindow/SDL_GL_CreateContext
                    if (ConfigOptions.FullScreen == false)
                    {
                        SDL.SDL_SetWindowSize(windowHandle, width / 2, height / 2);
                        int index = SDL.SDL_WINDOWPOS_CENTERED_DISPLAY(SDL.SDL_GetWindowDisplayIndex(windowHandle));
                        // The centered-on-display value is used for both x and y, so the shrunk
                        // window is centered on its current display.
                        SDL.SDL_SetWindowPosition(windowHandle, index, index);
                    }
                    else
                    {
                        width = drawableWidth;
                        height = drawableHeight;
                    }
                }
                else
                {
                    // Clearing the flag makes the later resizes in the loop divide by 1 instead of
                    // 2.
                    ConfigOptions.AttemptHighDPI = false;
                }

                // The final backbuffer size is written back into the config before
                // AutoDetectSystemSettings runs.
                ConfigOptions.X = width;
                ConfigOptions.Y = height;
                ConfigOptions.AutoDetectSystemSettings();

                SDL.SDL_SysWMinfo wmInfo = new SDL.SDL_SysWMinfo();
                SDL.SDL_GetWindowWMInfo(windowHandle, ref wmInfo);

                // Created after the config is loaded so the template settings exist, and handed to
                // App right after App.Instance is set.
                bugReportService = CreateBugReporters(bcore);

                //Setup Script Debugging
                ScriptDebugger.Initialize(new WindowsScriptDebugger());

                // Ctrl+Shift+D refreshes the script debugger's variables.
                FENRELIX.Debug.RegisterDebugKey(FENRELIX.Debug.KeyModifier.Shift | FENRELIX.Debug.KeyModifier.Control, Keys.D, () => ScriptDebugger.UpdateVariables(), null);

                // Can't move this call to the constructor because the function pointers 
                // need to be not null and initialized when this function runs.
                OpenGLHelper.InitGL(glContext,
                    SDL.SDL_GL_GetProcAddress,
                    SDL.SDL_GL_GetCurrentContext);

                // Frames are presented through BlitFauxBackbuffer instead of a plain swap. The
                // drawn buffer can therefore differ in size from the window, which is why the
                // mouse warp and ScaleMouseCoords convert between the two sizes.
                OpenGLHelper.SwapBuffer = () => { OpenGLHelper.BlitFauxBackbuffer(windowHandle); };

                var flags = SDL.SDL_GetWindowFlags(windowHandle);
                // The fullscreen state is read from the window's actual flags rather than from
                // config. The loop later compares it with app.IsFullScreen.
                bool isFullScreen = ((flags & (uint)SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP) == (uint)SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP);
                SDL.SDL_GL_SetSwapInterval(ConfigOptions.SwapInterval);

                // The interval is read back because the driver may not honor the request. The loop
                // compares the app's wish against this value in effect.
                var swapInterval = SDL.SDL_GL_GetSwapInterval();

                var r = new OpenGLRenderer();
                Renderer.Instance = r;
                // The exception falls to the outer catch, which stores it in crashException so it
                // surfaces as an assert after the catch block.
                if (!Renderer.Instance.Initialize())
                    throw new UnsupportedRendererVersionException(Renderer.Instance.RendererInfo);
                Trace.WriteLine(Renderer.Instance.RendererInfo);

                // BC3 packages are chosen when the renderer lacks BC7 support or the config forces
                // them, giving Win/PackagesBC3 or Win/Packages.
                string assetDir = !r.HasBc7Support ||  ConfigOptions.UseBc3Assets ? "PackagesBC3" : "Packages";
                assetDir = Path.Combine("Win", assetDir);
                // Integer division truncates. 3071 MB is 3,220,176,896 bytes, which becomes 2 GB
                // and forces low-res assets.
                var totalRamGB = PlatformService.TotalRam / 1024 / 1024 / 1024;
                // This uses windowHeight, the clamped requested height, not the final backbuffer
                // height. A 900-pixel window therefore gets low-res assets even on a high-DPI
                // screen. Nothing here sets the flag back to false.
                if (totalRamGB < 3 || !Environment.Is64BitProcess)
                {
                    ConfigOptions.UseLowResAssets = true;
                }
                else if (windowHeight <= 900)
                {
                    ConfigOptions.UseLowResAssets = true;
                }

                if (ConfigOptions.UseLowResAssets)
                {
                    //init to low res
                    var mAssetDir720low = Path.Combine(assetDir, "720p");
                    // The 720p subfolder is used only if it exists under Content. Otherwise the
                    // full-resolution folder stays in use even though the flag is set.
                    if (PlatformFile.DirectoryExists(Path.Combine("Content", mAssetDir720low)))
                        assetDir = mAssetDir720low;
                }
                // A 32-bit process has PlatformAudioAlloc turned off.
                if (!Environment.Is64BitProcess) ConfigOptions.PlatformAudioAlloc = false;

                // Create and run game instance.
                var app = new App(sdlservice, assetDir);
                // From here on, HandleAssert reports through App.ReportBug instead of the SDL
                // message box.
                App.Instance = app;
                App.BugReporters = bugReportService;

                // The device and backbuffer start at width x height, which may be the high-DPI
                // drawable size.
                app.CreateDevice(width, height, isFullScreen);
                OpenGLHelper.ResizeBackbuffer(width, height, windowHandle, isFullScreen);


                // A GL context can be current on only one thread at a time. The main thread
                // releases it here so the render thread started next can take it.
                SDL.SDL_GL_MakeCurrent(windowHandle, IntPtr.Zero);

                // On Windows and MacOS, we have to grab the input to stay inside the full screen window
                if (isFullScreen == true && ConfigOptions.LockInputToWindow)
                {
                    SDL.SDL_SetWindowGrab(windowHandle, SDL.SDL_bool.SDL_TRUE);
                }

                // The render thread owns the GL context for its whole life and deletes it when
                // RenderThread returns. A crash is stored and the app is shut down from this
                // thread.
                renderThread = new Thread(() =>
                    {
                        try
                        {
                            SDL.SDL_GL_MakeCurrent(windowHandle, glContext);
                            OpenGLRenderer.RenderThread(app, App.SpriteStats);
                            SDL.SDL_GL_DeleteContext(glContext);
                        }catch(Exception e)
                        {
                            crashException = e;
                            Log.Error("Render Thread crashed: {0}", e);

                            FENRELIX.App.Shutdown();
                        }
                    });
                renderThread.Name = "Render Thread";
                // A background thread does not keep the process alive, and Main kills the process
                // at the end anyway.
                renderThread.IsBackground = true;
                renderThread.Start();


                // The app is marked active before Initialize. Focus events change this flag later.
                app.IsActive = true;


                // Initialize runs on the main thread while the render thread is already running.
                app.Initialize();

                // Initialize Network Service
                if (!SteamWrapper.Initialized)
                    PlatformNetwork.Service = new WindowsNetwork();
                else
                    PlatformNetwork.Service = new SteamNetwork();

                // The as-cast yields null for the Steam service, so a listen port is opened and
                // ServerAddress is read only on the WindowsNetwork path.
                var networkService = PlatformNetwork.Service as WindowsNetwork;
                if (ConfigOptions.EnableNetwork && networkService != null)
                {
                    networkService.Start(ConfigOptions.ListenPort);

                    IPAddress ipAddress;
                    // A ServerAddress that does not parse as an IP address, such as a host name,
                    // leaves Server unset. The server endpoint reuses ListenPort.
                    if (IPAddress.TryParse(ConfigOptions.ServerAddress, out ipAddress))
                        ConfigOptions.Server = new WindowsNetworkAddress { EndPoint = new IPEndPoint(ipAddress, ConfigOptions.ListenPort) };
                }

                // Init matchmaking service
                var matchmakingSerivce = new SteamMatchmaking();
                // Matchmaking always uses the Steam service, whichever network service was chosen
                // above.
                PlatformMatchmaking.Service = matchmakingSerivce;

                // Push up corruption dialog
                if (profileLoadResult == LoadResult.Corrupt)
                {
                    // Show the corruption dialog
                    app.ScreenManager.AddError(new ErrorInfo {Container = ProfileManager.ProfileContainer, FileName = ProfileManager.ActiveProfile, ErrorCode = "SaveErrorCorrupt", SaveDevice = ProfileManager.LocalSaveDevice});
                }

                // Set before the first SDLCountersToSecondsElapsed call, and read again just
                // before the loop so that startup time does not count as frame time.
                CounterFrequency = SDL.SDL_GetPerformanceFrequency();
                var counterElapsed = SDL.SDL_GetPerformanceCounter();

                //..game loop
                bool minimized = false;
                // The first minimized iteration still updates and draws once. Later ones only
                // sleep.
                bool wasMinimized = false;
                // Accumulates over the whole run and is never reset, so MouseState carries a
                // running wheel total, as XNA's ScrollWheelValue does.
                int mousewheel = 0;

                // With TargetElapsedTime at 1/60 s this gives 0.016667 * 1.04, about 0.017333 s,
                // which is the frame budget used in the wait at the bottom of the loop.
                float maxDelta = (float)(app.TargetElapsedTime.TotalSeconds * 1.04);	//max true-frames Portal can skip (4%)

                while (app.IsRunning == true)
                {
                    var counterCurrent = SDL.SDL_GetPerformanceCounter();
                    // Elapsed time is measured from the start of one iteration to the start of the
                    // next, so it includes the previous iteration's wait.
                    var elapsed = SDLCountersToSecondsElapsed(counterElapsed, counterCurrent);
                    counterElapsed = counterCurrent;

                    SDL.SDL_Event evt;

                    // Drains every queued event before this iteration's update.
                    while (SDL.SDL_PollEvent(out evt) == 1)
                    {
                        switch (evt.type)
                        {
                            case SDL.SDL_EventType.SDL_QUIT:
                                app.Exit();
                                break;

                            case SDL.SDL_EventType.SDL_WINDOWEVENT:
                                {
                                    switch (evt.window.windowEvent)
                                    {
                                        case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_GAINED:
                                            app.IsActive = true;
                                            break;
                                        case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_LOST:
                                            app.IsActive = false;
                                            break;
                                        case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_MINIMIZED:
                                            minimized = true;
                                            break;
                                        case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_MAXIMIZED:
                                        case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_RESTORED:
                                            minimized = false;
                                            break;
                                        // In windowed mode the new position is saved to config.
                                        // The display index is saved in either mode.
                                        case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_MOVED:
                                            {
                                                //user move :)
                                                if (!isFullScreen)
                                                {
                                                    ConfigOptions.WindowX = evt.window.data1;
                                                    ConfigOptions.WindowY = evt.window.data2;
                                                }
                                                ConfigOptions.DisplayIndex = SDL.SDL_GetWindowDisplayIndex(windowHandle);
                                                displayIndex = ConfigOptions.DisplayIndex;
                                            }
                                            break;
                                    }
                                }
                                break;


                            case SDL.SDL_EventType.SDL_KEYDOWN:
                                {
                                    Keys key = SDL2_KeyboardUtil.ToXNA(evt.key.keysym.scancode);
                                    // In mac OS this is alt-f4 -- I am not sure how to not quit on alt-f4 since normally in games
                                    // SDL is able to handle the quit its self without this little snippet
                                    if (key == Keys.F4 && (Keyboard.Keys.Contains(Keys.LeftAlt) || Keyboard.Keys.Contains(Keys.RightAlt)))
                                        app.Exit();

                                    // Keyboard.Keys acts as the set of held keys. Key repeats add
                                    // nothing, and key-up removes the key.
                                    if (!Keyboard.Keys.Contains(key))
                                        Keyboard.Keys.Add(key);
                                    break;
                                }

                            case SDL.SDL_EventType.SDL_KEYUP:
                                {
                                    Keys key = SDL2_KeyboardUtil.ToXNA(evt.key.keysym.scancode);
                                    Keyboard.Keys.Remove(key);
                                    break;
                                }

                            // Mouse events are ignored here because the mouse state is polled
                            // after the event pump.
                            case SDL.SDL_EventType.SDL_MOUSEMOTION:
                            case SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN:
                            case SDL.SDL_EventType.SDL_MOUSEBUTTONUP:
                                break;

                            case SDL.SDL_EventType.SDL_MOUSEWHEEL:
                                // Each notch adds 120, so two notches up add 240 and one down
                                // takes 120 away.
                                mousewheel += (evt.wheel.y * 120);
                                break;
                            case SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED:
                                {
                                    // For an added controller SDL gives a device index here. For a
                                    // removed controller it gives an instance id.
                                    SDL2_GamePad.OnAdded(evt.cdevice.which);
                                    break;
                                }
                            case SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMOVED:
                                {
                                    SDL2_GamePad.OnRemoved(evt.cdevice.which);
                                    break;
                                }
                        }

                    }

                    //...update
                    PlatformNetwork.Update();
                    SteamWrapper.SteamWrapper_RunCallbacks();
                    ConfigOptions.SteamGamepadCount = SteamWrapper.SteamWrapper_GetConnectedControllers(SDL2_GamePad.SteamControllerHandles);


                    // The sleep only starts once wasMinimized is also set, which happens on the
                    // first minimized iteration. Restoring the window clears minimized, so
                    // updating resumes on the next iteration.
                    if (minimized == true && wasMinimized == true)
                    {
                        Thread.Sleep(10);
                        continue;
                    }

                    wasMinimized = minimized;


                    // The window's fullscreen state follows app.IsFullScreen. Leaving fullscreen
                    // releases the grab, resizes and centers the window, stores its new position,
                    // and then resizes the backbuffer at the unchanged width and height.
                    if (isFullScreen != app.IsFullScreen)
                    {
                        if (app.IsFullScreen == true)
                        {
                            SDL.SDL_SetWindowFullscreen(windowHandle, (uint)SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP);

                            // On Windows and MacOS, we have to grab the input to stay inside the full screen window
                            if (ConfigOptions.LockInputToWindow)
                            {
                                SDL.SDL_SetWindowGrab(windowHandle, SDL.SDL_bool.SDL_TRUE);
                            }
                        }
                        else
                        {
                            SDL.SDL_SetWindowFullscreen(windowHandle, 0);
                            SDL.SDL_SetWindowGrab(windowHandle, SDL.SDL_bool.SDL_FALSE);

                            // High DPI halves the window size, so a 1920x1080 backbuffer gets a
                            // 960x540 window.
                            int highDpiReduction = ConfigOptions.AttemptHighDPI ? 2 : 1;

                            SDL.SDL_SetWindowSize(windowHandle, width / highDpiReduction, height / highDpiReduction);
                            int index = SDL.SDL_WINDOWPOS_CENTERED_DISPLAY(SDL.SDL_GetWindowDisplayIndex(windowHandle));
                            SDL.SDL_SetWindowPosition(windowHandle, index, index);
                            int newWindowX, newWindowY;
                            SDL.SDL_GetWindowPosition(windowHandle, out newWindowX, out newWindowY);
                            ConfigOptions.WindowX = newWindowX;
                            ConfigOptions.WindowY = newWindowY;

                        }
                        isFullScreen = app.IsFullScreen;

                        OpenGLHelper.ResizeBackbuffer(width, height, windowHandle, isFullScreen);

                    }
                    else if (Resolution.ScreenWidth != width || Resolution.ScreenHeight != height)
                    {
                        if (isFullScreen == false)
                        {
                            int highDpiReduction = ConfigOptions.AttemptHighDPI ? 2 : 1;
                            SDL.SDL_SetWindowSize(windowHandle, Resolution.ScreenWidth / highDpiReduction, Resolution.ScreenHeight / highDpiReduction);
                            int index = SDL.SDL_WINDOWPOS_CENTERED_DISPLAY(SDL.SDL_GetWindowDisplayIndex(windowHandle));
                            SDL.SDL_SetWindowPosition(windowHandle, index, index);
                            int newWindowX, newWindowY;
                            SDL.SDL_GetWindowPosition(windowHandle, out newWindowX, out newWindowY);
                            ConfigOptions.WindowX = newWindowX;
                            ConfigOptions.WindowY = newWindowY;
                        }

                        OpenGLHelper.ResizeBackbuffer(Resolution.ScreenWidth, Resolution.ScreenHeight, windowHandle, isFullScreen);

                        width = Resolution.ScreenWidth;
                        height = Resolution.ScreenHeight;
                    }
                    else if (noBorder != ConfigOptions.NoBorder)
                    {
                        if (ConfigOptions.NoBorder)
                        {
                            SDL.SDL_SetWindowBordered(windowHandle, SDL.SDL_bool.SDL_FALSE);
                        }
                        else
                        {
                            SDL.SDL_SetWindowBordered(windowHandle, SDL.SDL_bool.SDL_TRUE);
                        }
                        noBorder = ConfigOptions.NoBorder;
                    }

                    // The swap interval is re-requested when the app's wish differs from the
                    // interval in effect, and the value SDL actually applied is stored again.
                    if (swapInterval != app.SwapInterval)
                    {
                        SDL.SDL_GL_SetSwapInterval(app.SwapInterval);
                        swapInterval = SDL.SDL_GL_GetSwapInterval();
                    }

                    // The platform cursor's visibility is reset every iteration from
                    // CursorManager.
                    SDL.SDL_ShowCursor(CursorManager.ShouldShowPlatformCursor() ? 1 : 0);

                    int mx, my;
                    // SDL gives window coordinates, which are scaled to backbuffer coordinates
                    // before MouseState is built. Each button is tested against its own mask.
                    uint mstate = SDL.SDL_GetMouseState(out mx, out my);
                    OpenGLHelper.ScaleMouseCoords(ref mx, ref my);
                    Mouse.State = new MouseState(mx, my, mousewheel, (mstate & SDL.SDL_BUTTON_LMASK) == SDL.SDL_BUTTON_LMASK, (mstate & SDL.SDL_BUTTON_RMASK) == SDL.SDL_BUTTON_RMASK, (mstate & SDL.SDL_BUTTON_MMASK) == SDL.SDL_BUTTON_MMASK, (mstate & SDL.SDL_BUTTON_X1MASK) == SDL.SDL_BUTTON_X1MASK, (mstate & SDL.SDL_BUTTON_X2MASK) == SDL.SDL_BUTTON_X2MASK);

                    SDL2_GamePad.Update();

                    // With a debugger attached there is no catch, so an exception breaks in the
                    // debugger and then reaches the outer catch.
                    if (Debugger.IsAttached)
                    {
                        app.UpdateAndDraw(elapsed);
                    }
                    else
                    {
                        try
                        {
                            app.UpdateAndDraw(elapsed);
                        }
                        catch (Exception e)
                        {
                            // A crash in update or draw is stored, the update and draw sides are
                            // exited, scripts are flagged as crashed, and the app is shut down.
                            // The loop test is then checked again.
                            crashException = e;
                            App.ExitUpdate(false);
                            App.ExitDraw(false);
                            FENRELIX.ScriptManager.HasCrashed = true;
                            App.Shutdown();
                        }
                    }


                    var counterAfterUpdate = SDL.SDL_GetPerformanceCounter();
                    var secondsSinceDraw = SDLCountersToSecondsElapsed(counterCurrent, counterAfterUpdate);
                    // The wait is whatever remains of maxDelta after this iteration's work. With a
                    // 17.33 ms budget and 5 ms of work, it waits up to 12 ms for RenderCommands to
                    // accept writing. An iteration over budget does not wait.
                    var millisecondsToWait = (int)(1000 * (maxDelta - secondsSinceDraw));
                    if (millisecondsToWait > 0)
                    {
                        using (new ProfileZone(FENRELIX.ProfileZone.WaitForDraw))
                        {
                            RenderCommands.WaitCanWrite(millisecondsToWait);
                        }
                    }
                }

                // The cleanup runs only when the loop ends normally. An exception skips it and
                // goes to the catch.
                SDL2_GamePad.Cleanup();

                SteamWrapper.SteamWrapper_Shutdown();
            }
            catch (Exception e)
            {
                // Catches anything from startup or the loop that was not handled earlier,
                // including UpdateAndDraw exceptions while a debugger is attached.
                crashException = e;
            }

            if (crashException != null)
            {
                var error = ErrorMessaging.FromException(crashException);
                // The failure is turned into a forced assert that carries the formatted error and
                // the stack trace, so it reaches HandleAssert.
                FENRELIX.Assert.That(false, "{0}\n\n{1}", error, crashException.StackTrace);
            }

            // The process is killed unconditionally at this point, ending the background render
            // thread and anything not yet shut down.
            Process.GetCurrentProcess().Kill();
        }

        private static float SDLCountersToSecondsElapsed(ulong start, ulong end)
        {
            // The ulong difference is converted to seconds. With a frequency of 10,000,000 and a
            // difference of 166,667 ticks, the result is about 0.0167 s.
            return (float)(end - start) / (float)CounterFrequency;
        }
    }
}
