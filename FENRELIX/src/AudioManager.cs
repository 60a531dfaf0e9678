using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Things;
using FMOD;
using FMOD.Studio;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// Plays sound cues through FMOD Studio. Cues are Studio event paths; each started event gets an
    /// id (1, 2, ...) that StopCue and SetCueValue take. 0 means "nothing started". Banks are read
    /// from the bank directory: the master banks at Preload, one level bank per map at
    /// LoadLevelSounds. Busses fade their volume over time in StaticUpdate.
    /// </summary>
    public static class AudioManager
    {
        private const string MasterBank = "Master Bank.bank";
        private const string MasterStringsBank = "Master Bank.strings.bank";
        private const string MusicBus = "bus:/Music";
        private const string AmbienceBus = "bus:/Ambience";
        private const string SfxBus = "bus:/SFX";
        private const string RealTimeBus = "bus:/RealTime";
        private const string FocusBus = "bus:/Focus";
        private const string MasterBus = "bus:/";

        private class Fade
        {
            public Bus Bus;
            public float Volume;
            public float Speed;
        }

        private static FMOD.Studio.System s_system;
        private static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
        private static double s_lastUpdate;
        private static string s_bankDirectory;
        private static readonly List<Bank> s_banks = new List<Bank>();
        private static Bank s_levelBank;
        private static readonly Dictionary<int, KeyValuePair<SoundCue, EventInstance>> s_playing = new Dictionary<int, KeyValuePair<SoundCue, EventInstance>>();
        private static readonly Dictionary<string, Fade> s_fades = new Dictionary<string, Fade>();
        private static int s_nextId = 1;
        private static int s_musicId;
        private static float s_menuFilter;
        private static bool s_meteringPolled;
        private static bool s_meteringPolledLastFrame;

        /// <summary>
        /// While set, PlayCue and PlayCue3D start nothing and return 0 (used while scripts load).
        /// </summary>
        public static bool SuppressNewSounds { get; set; }

        public static void Initialize(IGame game, string contentDirectory, bool profileAudio, bool liveUpdate)
        {
            Initialize(game, Path.Combine(contentDirectory, "Audio", "AudenFMOD", "Build", "Desktop"), contentDirectory, profileAudio, liveUpdate);
        }

        public static void Initialize(IGame game, string bankDirectory, string contentDirectory, bool profileAudio, bool liveUpdate)
        {
            s_bankDirectory = bankDirectory;
            FMOD.Studio.System system;
            CheckStart(FMOD.Studio.System.create(out system), "create");
            s_system = system;
            var studioFlags = liveUpdate || profileAudio ? FMOD.Studio.INITFLAGS.LIVEUPDATE : FMOD.Studio.INITFLAGS.NORMAL;
            CheckStart(s_system.initialize(256, studioFlags, FMOD.INITFLAGS.NORMAL, IntPtr.Zero), "initialize");
            s_fades.Clear();
            s_playing.Clear();
        }

        /// <summary>
        /// Loads the master banks. Missing bank files are logged and skipped.
        /// </summary>
        public static void Preload()
        {
            if (s_system == null)
                return;
            LoadBank(MasterStringsBank);
            LoadBank(MasterBank);
        }

        /// <summary>
        /// Swaps the level bank for the one named after the map, if such a bank exists.
        /// </summary>
        public static void LoadLevelSounds(string mapName)
        {
            if (s_system == null)
                return;
            if (s_levelBank != null)
            {
                s_levelBank.unload();
                s_banks.Remove(s_levelBank);
                s_levelBank = null;
            }
            string file = Path.Combine(s_bankDirectory, mapName + ".bank");
            if (File.Exists(file))
                s_levelBank = LoadBank(mapName + ".bank");
        }

        public static bool AreSoundsLoaded()
        {
            foreach (Bank bank in s_banks)
            {
                LOADING_STATE state;
                bank.getLoadingState(out state);
                if (state == LOADING_STATE.LOADING)
                    return false;
            }
            return true;
        }

        private static Bank LoadBank(string name)
        {
            Bank bank;
            RESULT result = s_system.loadBankFile(Path.Combine(s_bankDirectory, name), LOAD_BANK_FLAGS.NORMAL, out bank);
            if (result != RESULT.OK)
            {
                Log.Info("Audio bank {0} not loaded: {1}", name, result);
                return null;
            }
            s_banks.Add(bank);
            return bank;
        }

        public static int PlayCue(SoundCue cue)
        {
            EventInstance instance;
            return Start(cue, out instance);
        }

        /// <summary>
        /// Starts the cue positioned at the thing's location.
        /// </summary>
        public static int PlayCue3D(SoundCue cue, Thing thing)
        {
            EventInstance instance;
            int id = Start(cue, out instance);
            if (id != 0 && thing != null)
            {
                Vector2 location = thing.getLocation();
                var attributes = new ATTRIBUTES_3D();
                attributes.position = new VECTOR { x = location.X, y = location.Y, z = 0f };
                attributes.forward = new VECTOR { z = 1f };
                attributes.up = new VECTOR { y = 1f };
                instance.set3DAttributes(attributes);
            }
            return id;
        }

        private static int Start(SoundCue cue, out EventInstance instance)
        {
            instance = null;
            if (s_system == null || SuppressNewSounds || cue == null || !cue.Valid)
                return 0;

            EventDescription description;
            if (s_system.getEvent(cue.Name, out description) != RESULT.OK || description.createInstance(out instance) != RESULT.OK)
            {
                Log.Info("Unknown sound cue {0}", cue.Name);
                return 0;
            }
            instance.start();
            int id = s_nextId++;
            s_playing[id] = new KeyValuePair<SoundCue, EventInstance>(cue, instance);
            return id;
        }

        public static void StopCue(int id)
        {
            StopCue(id, 0f);
        }

        /// <summary>
        /// A positive fade-out lets the event play its release; zero stops it at once.
        /// </summary>
        public static void StopCue(int id, float fadeOutDuration)
        {
            KeyValuePair<SoundCue, EventInstance> entry;
            if (!s_playing.TryGetValue(id, out entry))
                return;
            entry.Value.stop(fadeOutDuration > 0f ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
            entry.Value.release();
            s_playing.Remove(id);
        }

        /// <summary>
        /// Stops every playing instance of the cue.
        /// </summary>
        public static void StopCue(SoundCue cue)
        {
            var ids = new List<int>();
            foreach (var pair in s_playing)
            {
                if (pair.Value.Key == cue)
                    ids.Add(pair.Key);
            }
            foreach (int id in ids)
                StopCue(id);
        }

        public static void SetCueValue(int id, string parameter, float value)
        {
            KeyValuePair<SoundCue, EventInstance> entry;
            if (s_playing.TryGetValue(id, out entry))
                entry.Value.setParameterByName(parameter, value);
        }

        public static void playMusic(SoundCue cue)
        {
            if (s_musicId != 0)
                StopCue(s_musicId, 1f);
            s_musicId = PlayCue(cue);
            if (s_musicId != 0)
                SetCueValue(s_musicId, "MenuFilter", s_menuFilter);
        }

        public static void KillChannelOne()
        {
            if (s_musicId != 0)
                StopCue(s_musicId);
            s_musicId = 0;
        }

        public static void KillChannelTwo()
        {
            foreach (int id in new List<int>(s_playing.Keys))
            {
                if (id != s_musicId)
                    StopCue(id);
            }
        }

        /// <summary>
        /// Stops everything and returns every bus to full volume.
        /// </summary>
        public static void Reset()
        {
            foreach (int id in new List<int>(s_playing.Keys))
                StopCue(id);
            s_musicId = 0;
            foreach (Fade fade in s_fades.Values)
            {
                fade.Volume = 1f;
                fade.Speed = 0f;
                fade.Bus.setVolume(1f);
            }
        }

        public static void fadeIn(float duration)
        {
            FadeBusIn(MasterBus, duration);
        }

        public static void FocusFadeIn(float duration, SoundCue cue)
        {
            FadeBusIn(FocusBus, duration);
            PlayCue(cue);
        }

        public static void RealTimeFadeIn(float duration)
        {
            FadeBusIn(RealTimeBus, duration);
        }

        public static void AmbienceFadeIn(float duration)
        {
            FadeBusIn(AmbienceBus, duration);
        }

        public static void MusicFadeIn(float duration)
        {
            FadeBusIn(MusicBus, duration);
        }

        /// <summary>
        /// The bus restarts silent and rises to full volume over the duration; 0 is immediate.
        /// </summary>
        private static void FadeBusIn(string path, float duration)
        {
            if (s_system == null)
                return;
            Fade fade;
            if (!s_fades.TryGetValue(path, out fade))
            {
                Bus bus;
                s_system.getBus(path, out bus);
                fade = new Fade { Bus = bus };
                s_fades.Add(path, fade);
            }
            fade.Volume = duration > 0f ? 0f : 1f;
            fade.Speed = duration > 0f ? 1f / duration : 0f;
            fade.Bus.setVolume(fade.Volume);
        }

        /// <summary>
        /// 0 is no filter, 1 the full muffled menu sound; applied to the music.
        /// </summary>
        public static void SetMenuFilterIntensity(float intensity)
        {
            s_menuFilter = MathHelper.Clamp(intensity, 0f, 1f);
            if (s_musicId != 0)
                SetCueValue(s_musicId, "MenuFilter", s_menuFilter);
        }

        /// <summary>
        /// Pauses or resumes the sound-effect bus while a menu covers the game.
        /// </summary>
        public static void SetPauseEffects(bool paused)
        {
            if (s_system == null)
                return;
            Bus bus;
            if (s_system.getBus(SfxBus, out bus) == RESULT.OK)
                bus.setPaused(paused);
        }

        public static long GetMemoryInfo()
        {
            int current, max;
            FMOD.Memory.GetStats(out current, out max);
            return current;
        }

        /// <summary>
        /// True when metering was polled this frame or the one before.
        /// </summary>
        public static bool IsMeteringRunning()
        {
            return s_meteringPolled || s_meteringPolledLastFrame;
        }

        /// <summary>
        /// The mixer level of a channel, 0 to 1. Without a mixer DSP to read it is silent.
        /// </summary>
        public static float PollMixerMetering(string channel, float listenerDistanceSqrd)
        {
            s_meteringPolled = true;
            return 0f;
        }

        /// <summary>
        /// Every cue name the data uses, sorted: the fixed cues of AudioCues, those of the game
        /// data read so far, the sound properties of the GUI layouts and the names that the map
        /// and Lua scripts give their PlaySound and PlayMusic actions.
        /// </summary>
        public static List<string> GetAllCueNames()
        {
            GC.KeepAlive(AudioCues.Data);
            foreach (string file in PlatformFile.DirectoryGetFiles(Path.Combine(GameDataManager.GameDirectory, "GUI"), "*.xml"))
            {
                using (XmlTextReader reader = PlatformFile.CreateXmlTextReader(file))
                {
                    while (reader.Read())
                    {
                        while (reader.MoveToNextAttribute())
                        {
                            PropertyInfo property = typeof(GUIComponentData).GetProperty(reader.Name) ?? typeof(Code.GUI.MenuScreenData).GetProperty(reader.Name);
                            if (property != null && property.PropertyType == typeof(SoundCue))
                                SoundCueManager.GetSoundCue(reader.Value);
                        }
                    }
                }
            }
            var scripts = new List<string>(Directory.GetFiles(MapData.getDefaultMapPath(), "*.scripts"));
            scripts.AddRange(Directory.GetFiles(ScriptManager.RootPath, "*", SearchOption.AllDirectories));
            foreach (string file in scripts)
            {
                foreach (Match action in Regex.Matches(File.ReadAllText(file), @"Play(?:Sound|Music)\s*\(?\s*\{[^}]*"))
                {
                    foreach (Match name in Regex.Matches(action.Value, "\"([^\"]+)\""))
                        SoundCueManager.GetSoundCue(name.Groups[1].Value);
                }
            }
            return SoundCueManager.GetCueNames();
        }

        /// <summary>
        /// Lets FMOD run its pending callbacks and drops instances that have finished.
        /// </summary>
        public static void RunCallbacks()
        {
            if (s_system == null)
                return;
            s_system.update();
            var finished = new List<int>();
            foreach (var pair in s_playing)
            {
                PLAYBACK_STATE state;
                pair.Value.Value.getPlaybackState(out state);
                if (state == PLAYBACK_STATE.STOPPED)
                    finished.Add(pair.Key);
            }
            foreach (int id in finished)
                StopCue(id);
        }

        /// <summary>
        /// Once per frame: advances bus fades, the metering window and FMOD itself.
        /// </summary>
        public static void StaticUpdate()
        {
            double now = s_clock.Elapsed.TotalSeconds;
            float elapsed = (float)(now - s_lastUpdate);
            s_lastUpdate = now;
            foreach (Fade fade in s_fades.Values)
            {
                if (fade.Speed <= 0f)
                    continue;
                fade.Volume = Math.Min(1f, fade.Volume + fade.Speed * elapsed);
                if (fade.Volume >= 1f)
                    fade.Speed = 0f;
                fade.Bus.setVolume(fade.Volume);
            }
            s_meteringPolledLastFrame = s_meteringPolled;
            s_meteringPolled = false;
            RunCallbacks();
        }

        private static void CheckStart(RESULT result, string call)
        {
            if (result != RESULT.OK)
                throw new Code.Audio.AudioDriverUpgradeException(string.Format("FMOD {0} failed: {1}", call, result));
        }
    }
}
