// Stand-in for the FMOD Studio C# wrapper (namespace FMOD.Studio): the System, Bank, EventDescription,
// EventInstance and Bus calls AudioManager makes. There is no sound device: banks load when their
// file exists, events can be created for any path, and every call returns RESULT.OK and plays
// nothing. A started event lasts no time: it reports PLAYING until the next System.update().
// Each getEvent, start and stop of a still playing event writes a line with the event's path to
// the trace log (the game's log).
using System;
using System.IO;

namespace FMOD.Studio
{
    [Flags]
    public enum INITFLAGS : uint
    {
        NORMAL = 0x00000000,
        LIVEUPDATE = 0x00000001,
    }

    [Flags]
    public enum LOAD_BANK_FLAGS : uint
    {
        NORMAL = 0x00000000,
    }

    public enum LOADING_STATE : int
    {
        LOADING,
        LOADED,
    }

    public enum STOP_MODE : int
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum PLAYBACK_STATE : int
    {
        PLAYING,
        STOPPED,
    }

    public class System
    {
        internal static int UpdateCount;

        public static RESULT create(out System studioSystem)
        {
            studioSystem = new System();
            return RESULT.OK;
        }

        public RESULT initialize(int maxchannels, INITFLAGS studioflags, FMOD.INITFLAGS flags, IntPtr extradriverdata)
        {
            return RESULT.OK;
        }

        public RESULT loadBankFile(string filename, LOAD_BANK_FLAGS flags, out Bank bank)
        {
            bank = null;
            if (!File.Exists(filename))
                return RESULT.ERR_FILE_NOTFOUND;
            bank = new Bank();
            return RESULT.OK;
        }

        public RESULT getEvent(string path, out EventDescription description)
        {
            global::System.Diagnostics.Trace.WriteLine("FMOD getEvent " + path);
            description = string.IsNullOrEmpty(path) ? null : new EventDescription { Path = path };
            return description == null ? RESULT.ERR_EVENT_NOTFOUND : RESULT.OK;
        }

        public RESULT getBus(string path, out Bus bus)
        {
            bus = new Bus();
            return RESULT.OK;
        }

        public RESULT update()
        {
            UpdateCount++;
            return RESULT.OK;
        }
    }

    public class Bank
    {
        public RESULT getLoadingState(out LOADING_STATE state)
        {
            state = LOADING_STATE.LOADED;
            return RESULT.OK;
        }

        public RESULT unload()
        {
            return RESULT.OK;
        }
    }

    public class EventDescription
    {
        internal string Path;

        public RESULT createInstance(out EventInstance instance)
        {
            instance = new EventInstance { Path = Path };
            return RESULT.OK;
        }
    }

    public class EventInstance
    {
        private PLAYBACK_STATE _state = PLAYBACK_STATE.STOPPED;
        private int _startedAt = -1;
        internal string Path;

        public RESULT start()
        {
            global::System.Diagnostics.Trace.WriteLine("FMOD start " + Path);
            _state = PLAYBACK_STATE.PLAYING;
            _startedAt = System.UpdateCount;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (_state == PLAYBACK_STATE.PLAYING && _startedAt == System.UpdateCount)
                global::System.Diagnostics.Trace.WriteLine("FMOD stop " + Path);
            _state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            _state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = _state == PLAYBACK_STATE.PLAYING && _startedAt == System.UpdateCount ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            return RESULT.OK;
        }
    }

    public class Bus
    {
        public RESULT setVolume(float volume)
        {
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            return RESULT.OK;
        }
    }
}
