/*
 * A loading screen that runs its work on background tasks and steps through a state machine once
 * per Update: Intro, BootLoad, FirstLoad or SaveLoad, Outro, then Exiting. Tasks join through
 * AddTask; every Update drops the finished ones, rethrows the first faulted one and lets the
 * current state read the remaining count. Create queues the boot tasks; when they end, BootLoad
 * picks a map and MapLoad starts the chained map tasks, while CreateMapLoad goes straight to the
 * map load. The pre-draw thread and error processing are turned off when a screen is created and
 * back on in onExit, which starts the world or reports the load error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using FENRELIX.Code.Systems;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ThreadPriority = FENRELIX.Code.Platform.ThreadPriority;

namespace FENRELIX.Code.GUI {
    /// <summary>
    /// Please use this for ALL loading of the game.  It increases responsiveness on platforms
    /// </summary>
    public class LaunchScreen : MenuScreen {
        /// <summary>
        /// When set, the next MapLoad saves progress for the active profile before loading, then
        /// clears the flag.
        /// </summary>
        public static bool s_saveOnLoad = false;

        private float m_drawTime;
        private PooledList<Task> _loadTasks;
        private State _launchState;
        private bool _inputEnabled;
        private string _errorMessage;
        /// <summary>
        /// Tasks added since the last reset; MapLoad sets it back to 0 so the second half of the
        /// bar counts only map tasks.
        /// </summary>
        private int    _totalTasks;
        /// <summary>
        /// The last fill drawn; UpdateProgress eases from it and never resets it between the two
        /// halves.
        /// </summary>
        private float  _prevFillRatio;

        public GUIComponentText PressAnyKey { get; set; }
        public GUIComponentImage ProgressBar { get; set; }

        /// <summary>
        /// How long before we stop waiting for input and just play the outro
        /// </summary>
        public TimeSpan AutoContinueThreshold { get; set; }

        /// <summary>
        /// Are we skipping input?
        /// </summary>
        public bool AutoContinue { get; set; }

        /// <summary>
        /// Color to be used for the background
        /// </summary>
        public Color BackgroundColor { get; set; }

        /// <summary>
        /// Code to run after we exit
        /// </summary>
        public Action OnExit { get; set; }

        /// <summary>
        /// The initializer replaces the constructor's transition times and sets the code that opens
        /// the controller start screen after exit.
        /// </summary>
        public static LaunchScreen Create(ScreenManager screenManager) {
            World.DisablePreDrawThread();
            screenManager.CanProcessErrors = false;
            var ls = new LaunchScreen(screenManager) {
                TransitionOnTime = TimeSpan.FromSeconds(0.00),
                TransitionOffTime = TimeSpan.FromSeconds(0.25),
                // The start screen rises while this one fades; pressing start reads the profile's controls.
                OnExit = () => screenManager.AddScreen(new ControllerStartScreen(screenManager))
            };

            // Boot load
            ls.AddTask(Task.Factory.StartNew(() => {
                // This task and the next one run at the same time; manifests whose names start
                // with "Test" are skipped.
                WorkerManager.TaskSetup(ThreadPriority.Worker, ThreadAffinity.Worker);
                PerfTimerLite.Start();
                foreach (var jsonFilename in PlatformFile.DirectoryGetFiles(AssetManager.Instance.PackageRoot, "*.pkg_manifest")) {
                    string manifestName = PlatformFile.GetFileNameWithoutExtension(jsonFilename);
                    if (manifestName.StartsWith("Test")) continue;
                    AssetManager.Instance.LoadManifestList(manifestName);
                }

                foreach (var filename in PlatformFile.DirectoryGetFiles("Content\\Movies\\", "*.bik_atlas")) {
                    string packageName = PlatformFile.GetFileNameWithoutExtension(filename);
                    using (Stream dataStream = PlatformFile.CreateStream(filename)) {
                        // A movie package is registered only if its atlas reads successfully,
                        // using the frame rate read from it.
                        if (AssetManager.Instance.ReadBinkAtlas(dataStream, out float bink_fps) == GameAssetManager.ReadStatus.Success) {
                            AssetManager.Instance.ReadBink(packageName, bink_fps);
                        }
                    }
                }
                foreach (var packageName in new[] {"GUI","GUI_Mouse","Fx","_PlayerUnit", "NightSky"}) {
                    AssetManager.Instance.LoadPackageAsync(packageName, PackageGroup.Base);
                }

                // The base packages are queued above without waiting; FinishLoading is called
                // after all of them are queued.
                AssetManager.Instance.FinishLoading();
                PerfTimerLite.End("Base package load");
            }));

            ls.AddTask(Task.Factory.StartNew(() => {
                WorkerManager.TaskSetup(ThreadPriority.Worker, ThreadAffinity.Worker);
                PerfTimerLite.Start();
                // Audio is set up before the game data is read; BootLoad calls ResetText once both
                // tasks end, since the text arrives with this data.
                AudioManager.Initialize(null, GameDataManager.ContentDirectory, ConfigOptions.ProfileAudio, false);
                PerfTimerLite.End("AudioManagerInit");
                GameDataManager.ReadGameData();
                GameDataManager.MarkCachesPermanent();
            }));

            return ls;
        }

        /// <summary>
        /// The loading of a map asked for in game (World.RequestBegin): the same map load as at
        /// boot, with no boot load before it.
        /// </summary>
        public static LaunchScreen CreateMapLoad(ScreenManager screenManager, string mapName) {
            World.DisablePreDrawThread();
            screenManager.CanProcessErrors = false;
            var ls = new LaunchScreen(screenManager);
            // Intro and BootLoad are skipped; FirstLoad is set because MapLoad asserts it, and it
            // makes the outro start on its own rather than wait for a key.
            ls._launchState = State.FirstLoad;
            ls.MapLoad(mapName);
            return ls;
        }

        public LaunchScreen(ScreenManager screenManager) : base(screenManager) {
            Log.Info("new LaunchScreen");
            // The wall-clock start time is what onExit logs as the launch duration.
            start = PlatformService.GetWallClockTime();

            App.Instance.LoadingSkipRenderFrames = ConfigOptions.LoadingSkipRenderFrames;

            _launchState = State.Intro;

            TransitionOnTime  = TimeSpan.FromSeconds(0.00);
            TransitionOffTime = TimeSpan.FromSeconds(0.00);


            BackgroundColor = Color.Transparent;

            CreateBack();
            CreateBackground();
            TitleText = createTitleText(this);
            addComponent(ProgressBar  = new GUIComponentImage(Vector2.Zero));
            addComponent(PressAnyKey = new GUIComponentText(Vector2.Zero));
            _loadDefaultComponents = false;
            Load(@"Content\Game\GUI\LaunchScreen.xml");

            // The prompt stays hidden until Outro waits for a key.
            PressAnyKey.HideAndDisable();

            m_drawTime = 0;
            _inputEnabled = false;
            _loadTasks = PooledList<Task>.create();
            _errorMessage = null;
            _totalTasks = 0;
            _prevFillRatio = 0;
        }

        public void AddTask(Task t) {
            ++_totalTasks;
            _loadTasks.Add(t);
        }
        /// <summary>
        /// Update removes finished tasks before any state handler runs, so this is true in the same
        /// frame the last task ends.
        /// </summary>
        private bool IsDoneLoading {
            get { return _loadTasks.Count == 0; }
        }
        private float start;

        enum State {
            Intro,
            BootLoad,
            FirstLoad,
            SaveLoad,
            Outro,
            Exiting
        };

        /// <summary>
        /// Runs for a single frame, then hands over to BootLoad; the bar and background fade in
        /// after a one-second delay.
        /// </summary>
        private void Intro() {
            Debug.Assert(_launchState == State.Intro);
            PlatformService.HideStartupImage();
            _launchState = State.BootLoad;
            ProgressBar.FadeInDelay = 1.0f;
            AnimatedBackground.FadeInDelay = 1.0f;
        }

        /// <summary>
        /// Maps the share of finished tasks into [start, start + max] and eases toward it; with
        /// start 0, max 0.5, two of four tasks left and a previous fill of 0.1, the target is 0.25
        /// and the drawn fill is 0.1 + 0.15 × 0.01 = 0.1015.
        /// </summary>
        private void UpdateProgress(float start, float max) {
            float fill;
            // No tasks counts as full, which also keeps the division below from dividing by zero.
            if (_totalTasks == 0) fill = 1;
            else fill = 1 - (float)_loadTasks.Count / _totalTasks;

            float maxRatio = start + max;
            // [start .. maxRatio]
            fill = start + fill * max;
            // A full segment creeps up by 0.02 per frame, capped at the segment end; a target at
            // or below the drawn fill closes 0.5% of the gap to the end each frame.
            if (fill >= maxRatio) {
                // We're near the end of the segment, and probably hit some long tasks, so
                // slowly fill a tiny bit
                fill = MathHelper.Min(_prevFillRatio + 0.02f, maxRatio);
            } else if (fill > _prevFillRatio) {
                // Interpolate smoothly, mostly for when task count grows again
                fill = MathHelper.Lerp(_prevFillRatio, fill, 0.01f);
            } else {
                // Not much more to do (finishing up or finish time estimation off), fill
                // in remaining time estimated at time of starting this bar
                fill = MathHelper.Lerp(_prevFillRatio, maxRatio, 0.005f);
            }

            _prevFillRatio = fill;
            ProgressBar.setWidthFraction(fill);
        }

        private void BootLoad() {
            Debug.Assert(_launchState == State.BootLoad);
            // The boot load fills the first half of the bar.
            UpdateProgress(0.0f, 0.5f);

            if (!IsDoneLoading) return;

            Log.Info("Done with boot load");
            // The text was read with the game data just now; the layout's text ids resolve only now.
            ResetText();
            PlatformService.Cleanup(CleanupContext.StartupComplete);
            App.InitialLoadComplete = true;
            App.CreateGameplayScreen();
            // The default map unless a direct load or a save chooses another.
            var mapName = "Campaign";
            _launchState = State.FirstLoad;

            // A direct-load map takes priority and skips reading the save; a command-line reset
            // also skips the save and keeps the default map.
            if (!string.IsNullOrEmpty(ConfigOptions.DirectLoad)) {
                mapName = ConfigOptions.DirectLoad;
            } else if (!App.CommandLineReset) {
                PerfTimerLite.Start();
                Log.Info("loading default profile: ", ProfileManager.ActiveProfile);
                ILoadData data;
                IPlatformSaveDevice saveDevice;
                string saveFileName = ProfileManager.ActiveProfile + ProgressManager.SaveExtension;

                var result = ProgressManager.Load(ProfileManager.ActiveProfile, saveFileName, out data, out saveDevice);
                PerfTimerLite.End("ProgresManager::loadDefault");

                // A corrupt save queues an error and keeps FirstLoad with the default map; a
                // loaded save restores progress, switches to SaveLoad and takes the map from the
                // pending begin request, stripping its extension. Any other result keeps the
                // default map.
                switch (result) {
                case LoadResult.Corrupt:
                    _launchState = State.FirstLoad;
                    App.GetScreenManager().AddError(new ErrorInfo {
                        ErrorCode = "SaveErrorCorrupt",
                        Container = ProfileManager.ActiveProfile,
                        FileName = saveFileName,
                        SaveDevice = saveDevice
                    });
                    break;
                case LoadResult.Loaded:
                    _launchState = State.SaveLoad;
                    ProgressManager.Restore(data);
                    mapName = Path.GetFileNameWithoutExtension(World.StealBeginRequest());
                    break;
                }
            }

            MapLoad(mapName);
        }

        /// <summary>
        /// Clears the task count, resets the world, optionally saves, then starts five tasks:
        /// packages, map data and script pre-load run at once; the audio task waits for packages
        /// and scripts; the script task waits for audio and then for the map data.
        /// </summary>
        private void MapLoad(string mapName) {
            _totalTasks = 0;
            Debug.Assert(_launchState == State.FirstLoad || _launchState == State.SaveLoad);
            World.Reset();
            if (s_saveOnLoad) {
                ProgressManager.save(ProfileManager.ActiveProfile, mapName, false, true);
            }

            s_saveOnLoad = false;

            var mapPath = MapData.getDefaultMapPath();
            // From "Campaign" this gives mapPath/Campaign.map_text; the map-data task derives the
            // .map_text and .thing_text paths from it.
            var fullMapName = Path.Combine(mapPath, mapName + ".map_text");

            // Load Data Pass 1
            ScriptManager.IsParsingScripts = true;
            // Script parsing stays flagged on until onExit clears it; hub maps skip the AuraFx
            // package.
            var loadPackagesTask = Task.Factory.StartNew(() => {
                WorkerManager.TaskSetup(ThreadPriority.Worker, ThreadAffinity.Worker);
                if (!Map.isHub(mapName)) {
                    AssetManager.Instance.LoadManifest("AuraFx", PackageGroup.Level, false);
                    AssetManager.Instance.LoadPackageAsync("AuraFx", PackageGroup.Level, null, false);
                }
                AssetManager.Instance.LoadManifest(mapName, PackageGroup.Level, false);
                AssetManager.Instance.LoadPackageAsync(mapName, PackageGroup.Level, null, false);
            });
            var loadMapDataTask = Task.Factory.StartNew(() => {
                WorkerManager.TaskSetup(ThreadPriority.Worker, ThreadAffinity.Worker);
                PerfTimerLite.Start();
                MapData result = null;
                string fullMapData = Path.ChangeExtension(fullMapName, ".map_text");
                string fullThingData = Path.ChangeExtension(fullMapName, ".thing_text");
                // A missing map file faults this task, and Update then rethrows that fault on the
                // main thread.
                if (!PlatformFile.FileExists(fullMapData))
                    throw new Exception("Unknown map: " + fullMapName);
                result = MapData.LoadMapData(MapData.Serializer, fullMapData);
                var things = MapData.LoadMapThings(MapData.Serializer, fullThingData);

                // Prefabs are expanded into things, and impostors taken out, before the things are
                // added to the map data.
                things = MapData.LoadPrefabs(MapData.Serializer, result, things);

                // Collect & remove Imposters here and apply in LevelManager
                MapData.RemoveImposters(result, things);

                // Add all the things together
                result.AddThings(things);

                PoolManager.Init();
                PerfTimerLite.Mark("PoolManager.Init");
                World.getMap().Load(result);
                PerfTimerLite.Mark("m_map.load");
                // Lighting Adjustments
                var lightingSystem = App.GetLightSystem();
                lightingSystem.AdjustToBrightness(result.Brightness);
                var bloom = App.getFullscreenBloom();
                bloom.changeSettings(BloomSettings.getSettings("Off"));
                PerfTimerLite.Mark("lighting adjustments");

                Assert.That(result.Name == mapName, "Filename and MapName mismatch {0} != {1}", result.Name, mapName);
                PerfTimerLite.End("load map data task");
                return result;
            });
            var loadScriptsTask = Task.Factory.StartNew(() => {
                WorkerManager.TaskSetup(ThreadPriority.Worker, ThreadAffinity.Worker);
                PerfTimerLite.Start();
                ProgressManager.PreScriptLoad();
                PerfTimerLite.End("Prescript Load");
            });
            var audioLoadTask = Task.Factory.StartNew(() => {
                WorkerManager.TaskSetup(ThreadPriority.Worker, ThreadAffinity.Worker);
                PerfTimerLite.Start();
                // The audio preload needs the scripts compiled and the packages queued, so this
                // task blocks on both.
                loadPackagesTask.Wait();
                loadScriptsTask.Wait();
                PerfTimerLite.Mark("Waiting for loadPackages and loadScripts");
                AssetManager.Instance.FinishLoading();
                PerfTimerLite.Mark("Packages FinishLoading");
                // audio prefetch happens here, after Scripts are compiled, since soundbanks are defined in the script files
                AudioManager.Preload();
                // Polls every millisecond until the sounds report loaded, with no time limit.
                while (!AudioManager.AreSoundsLoaded()) {
                    Thread.Sleep(1);
                }
                GameDataManager.ReadSubtitles();
                PerfTimerLite.Mark("AudioManager Preload");
                PerfTimerLite.End("audioLoadTask");
            });
            var scriptTask = Task.Factory.StartNew(() => {
                WorkerManager.TaskSetup(ThreadPriority.Worker, ThreadAffinity.Worker);
                PerfTimerLite.Start();
                // Sometimes audio task isn't done with blocking, need to ensure that it completes first, or we stomp its elements when running this script
                audioLoadTask.Wait();
                PerfTimerLite.Mark("Wait for audioLoadTask");
                // Load scripts
                AudioManager.SuppressNewSounds = true;
                App.GetLightSystem().SuppressUpdates = true;
                var mainFileName = ScriptManager.ScriptsFile(mapName);
                ScriptManager.Load(mainFileName);
                PerfTimerLite.Mark("Load scripts");
                PerfTimerLite.End("Before PostLoad");
                // Result blocks until the map data is ready and rethrows a failure of that task
                // here, which faults this task too.
                World.PostLoad(loadMapDataTask.Result);
                AudioManager.SuppressNewSounds = false;
                App.GetLightSystem().SuppressUpdates = false;
                PerfTimerLite.Start();
                AssetManager.Instance.FinishLoading();
                PerfTimerLite.End("Packages FinishLoading");
            });

            // Five tasks now, so each one that ends moves the target by a tenth of the whole bar
            // in the 0.5–1.0 half.
            AddTask(loadMapDataTask);
            AddTask(loadScriptsTask);
            AddTask(loadPackagesTask);
            AddTask(scriptTask);
            AddTask(audioLoadTask);
            AudioManager.MusicFadeIn(0.5f);
        }

        /// <summary>
        /// Chains a background animation to its follow-up, fades the prompt and bar over that
        /// animation's length (0.125 s without one) and sets AutoContinue so Outro exits once the
        /// animation ends.
        /// </summary>
        private void StartOutro() {
            // If there's a background video, chain to the outro.
            if (AnimatedBackground.Anim != null && AnimatedBackground.Anim.Data != null) {
                string chainTo = AnimatedBackground.Anim.Data.ChainTo;
                AnimatedBackground.setAnimation(chainTo, 0, false);
            }

            // Fade 'press any key' out instead of flashing.
            float duration = 0.125f;
            if (AnimatedBackground.Anim != null)
                duration = AnimatedBackground.Anim.GetDuration();
            PressAnyKey.fadeOutOverDuration(duration);
            ProgressBar.fadeOutOverDuration(duration);
            AutoContinue = true;
        }

        private void MapLoad() {
            Debug.Assert(_launchState == State.FirstLoad || _launchState == State.SaveLoad);
            // The map load fills the second half of the bar.
            UpdateProgress(0.5f, 0.5f);

            if (!IsDoneLoading) return;

            // A first load goes straight to the outro; a save load turns on input and plays the
            // ready cue, so the outro waits for a key.
            if (_launchState == State.FirstLoad) {
                StartOutro();
            } else {
                _inputEnabled = true;
                AudioManager.PlayCue(AudioCues.Data.GAME_READY);
            }

            _launchState = State.Outro;
        }
        private void Outro() {
            Debug.Assert(_launchState == State.Outro);
            Debug.Assert(IsDoneLoading);

            // A looping background is cancelled so it can finish; the screen exits and runs OnExit
            // only after the animation ends or when there is none, and Exiting stops further state
            // handling.
            if (AutoContinue) {
                if (AnimatedBackground.Anim != null && AnimatedBackground.Anim.Data.Loop) AnimatedBackground.Anim.Cancel();
                // Wait until animation is complete.
                if (AnimatedBackground.Anim == null || AnimatedBackground.Anim.IsFinished()) {
                    ExitScreen();
                    if (OnExit != null) OnExit();
                    _launchState = State.Exiting;
                }
            } else {
                // Wait until player presses any key.
                PressAnyKey.ShowAndEnable();
                PressAnyKey.FadeIn();
                PressAnyKey.DefaultFlash();
                // Start the progress bar fade-out at the same time as the prompt, not when they press a key.
                ProgressBar.FadeOut();
            }
        }

        public override void Update(float elapsedSeconds, bool otherScreenHasFocus,
            bool coveredByOtherScreen) {
            base.Update(elapsedSeconds, otherScreenHasFocus, coveredByOtherScreen);
            if (_launchState == State.Exiting)
                return;

            //check for exceptions while loading
            int idx = 0,
                len = _loadTasks.Count;
            for (var i = 0; i < len; i++) {
                Task t = _loadTasks[i];
                if (t.Exception != null) {
                    var e = t.Exception.Flatten();
                    Log.Error(e.ToString());
                    // The stored message makes onExit report a load error instead of starting the
                    // world.
                    _errorMessage = e.Message;
                    // MUST PROPAGATE HERE, OR WE'LL LOSE THE STACK!
                    throw e;
                }
                if (!t.IsCompleted) {
                    _loadTasks[idx++] = t;
                }
            }

            _loadTasks.RemoveRange(idx, len - idx);

            switch (_launchState) {
            case State.Intro:
                Intro();
                break;
            case State.BootLoad:
                BootLoad();
                break;
            case State.FirstLoad:
            case State.SaveLoad:
                MapLoad();
                break;
            case State.Outro:
                Outro();
                break;
            }
        }

        protected override void onExit() {
            // The screen must leave only through Outro, which sets Exiting.
            Assert.That(_launchState == State.Exiting, "Invalid _launchState: {0}", _launchState);
            base.onExit();

            // Elapsed wall-clock time since the constructor, in the units GetWallClockTime
            // returns.
            var time = PlatformService.GetWallClockTime() - start;
            Log.Info("Launch took {0:0.00} seconds", time);

            App.Instance.LoadingSkipRenderFrames = 0;
            ScriptManager.IsParsingScripts = false;
            ScreenManager.CanProcessErrors = true;
            // With an error the world is not begun; otherwise it is begun and started.
            if (!string.IsNullOrEmpty(_errorMessage)) {
                ScreenManager.AddError(new ErrorInfo { ErrorCode = "LoadErrorRetry", ErrorMessage = _errorMessage});
            } else {
                World.BeginWorld();
                World.start();
            }
            _loadTasks.Dispose();
            _loadTasks = null;
            PlatformService.Cleanup(CleanupContext.PackageLoadComplete);
            World.EnablePreDrawThread();
        }

        public override void Draw(float elapsedSeconds) {
            m_drawTime += elapsedSeconds;

            DrawManager.Begin(ScreenManager.SpriteBatch, null, null, null, null, null, null, true);
            // Covers a fixed 1920×1080 area with BackgroundColor, transparent by default, before
            // drawing the components.
            DrawManager.DrawRectangle(ScreenManager.SpriteBatch, new RectangleF(0, 0, 1920, 1080), BackgroundColor);
            foreach (var c in m_components) {
                c.Draw(ScreenManager.SpriteBatch);
            }
            DrawManager.End();
        }

        public override void HandleInput(InputHandler input) {
            // Input counts only after a save load has enabled it and every task has ended; the
            // first call then starts the outro and turns input off again, so StartOutro runs once.
            if (!_inputEnabled) return;
            if (!IsDoneLoading) return;
            base.HandleInput(input);
            StartOutro();
            _inputEnabled = false;
        }

        /// <summary>
        /// Empty on purpose, so cancel does nothing while loading.
        /// </summary>
        protected override void OnCancel() {
            // SILENCE
        }
    }
}
