using System;
using System.Collections.Generic;
using System.Threading;
using FENRELIX.Code.Platform;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// The frames of render commands passed from the main thread to the render thread. The main
    /// thread records into the write frame (through DrawManager) and publishes it with EndWrite;
    /// the render thread takes the newest published frame with BeginRead, replays it with Execute
    /// and hands it back with EndRead. Three frames rotate, so neither side waits for the other
    /// except in WaitCanWrite (pacing) and BeginRead (nothing to draw yet); a frame the render
    /// thread had no time to take is dropped for the newer one.
    /// </summary>
    public static class RenderCommands
    {
        /// <summary>
        /// Per-draw shader values a Drawable points at by DrawableExtIndex.
        /// </summary>
        public struct DrawableExt
        {
            public float ReplaceHue;
            public float ReplaceHue2;
            public float SaturationAddition;
            public float SaturationAddition2;
            public float ValueAddition;
            public float ValueAddition2;
            public float BrightnessAdd;
            public float EmissiveLight;
            public float Fraction;
            public Vector2 DisplacementScroll;
            public Color LerpColor;
            public object Data;
        }

        internal sealed class CommandPool<T> where T : class, new()
        {
            private readonly List<T> _items = new List<T>();
            private int _used;

            public T Next()
            {
                if (_used == _items.Count)
                {
                    _items.Add(new T());
                }
                return _items[_used++];
            }

            public void Reset()
            {
                _used = 0;
            }
        }

        internal sealed class Frame
        {
            public readonly List<object> Commands = new List<object>(1024);
            public DrawableExt[] Exts = new DrawableExt[256];
            public int ExtCount;
            public Vector3 Ambient = Vector3.One;
            public bool DepthShot;
            public readonly CommandPool<RenderParams> Params = new CommandPool<RenderParams>();
            public readonly CommandPool<RenderCommandBegin> Begins = new CommandPool<RenderCommandBegin>();
            public readonly CommandPool<RenderCommandEnd> Ends = new CommandPool<RenderCommandEnd>();
            public readonly CommandPool<RenderCommandDraw> Draws = new CommandPool<RenderCommandDraw>();
            public readonly CommandPool<RenderCommandDrawRenderMesh> Meshes = new CommandPool<RenderCommandDrawRenderMesh>();
            public readonly CommandPool<RenderCommandDraw2D> Draw2Ds = new CommandPool<RenderCommandDraw2D>();
            public readonly CommandPool<RenderCommandDrawString> Strings = new CommandPool<RenderCommandDrawString>();
            public readonly CommandPool<RenderCommandClear> Clears = new CommandPool<RenderCommandClear>();
            public readonly CommandPool<RenderCommandSetRenderTarget> Targets = new CommandPool<RenderCommandSetRenderTarget>();
            public readonly CommandPool<RenderCommandSetViewport> Viewports = new CommandPool<RenderCommandSetViewport>();
            public readonly CommandPool<RenderCommandSetScissor> Scissors = new CommandPool<RenderCommandSetScissor>();
            public readonly CommandPool<RenderCommandSetCameraPosition> Cameras = new CommandPool<RenderCommandSetCameraPosition>();
            public readonly CommandPool<RenderCommandSetAmbientLight> Ambients = new CommandPool<RenderCommandSetAmbientLight>();
            public readonly CommandPool<RenderCommandResetAmbientLight> AmbientResets = new CommandPool<RenderCommandResetAmbientLight>();

            public void Reset()
            {
                Commands.Clear();
                ExtCount = 0;
                Ambient = Vector3.One;
                DepthShot = false;
                Params.Reset();
                Begins.Reset();
                Ends.Reset();
                Draws.Reset();
                Meshes.Reset();
                Draw2Ds.Reset();
                Strings.Reset();
                Clears.Reset();
                Targets.Reset();
                Viewports.Reset();
                Scissors.Reset();
                Cameras.Reset();
                Ambients.Reset();
                AmbientResets.Reset();
            }
        }

        private static readonly object s_lock = new object();
        private static readonly Stack<Frame> s_free = new Stack<Frame>(new[] { new Frame(), new Frame() });
        private static Frame s_write = new Frame();
        private static Frame s_pending;
        private static Frame s_read;

        /// <summary>
        /// Run the depth pre-pass for the commands between the Z-pass marks (needs the ZOnly
        /// effect).
        /// </summary>
        public static bool DoZPass = true;

        /// <summary>
        /// Depth-only effect for the pre-pass; set by DrawManager.Initialize.
        /// </summary>
        public static IPlatformEffect s_ZOnlyEffect;

        /// <summary>
        /// Camera of the commands being replayed (render thread).
        /// </summary>
        public static Vector2 CameraLocation;
        public static float CameraZoom = 1f;

        /// <summary>
        /// Shader values of the frame being recorded (main thread).
        /// </summary>
        public static DrawableExt[] DrawableExts => s_write.Exts;

        /// <summary>
        /// Shader values of the frame being replayed (render thread).
        /// </summary>
        public static DrawableExt[] ReadDrawableExts => s_read != null ? s_read.Exts : s_write.Exts;

        /// <summary>
        /// Ambient light of the frame being replayed.
        /// </summary>
        public static Vector3 ReadAmbient => s_read != null ? s_read.Ambient : Vector3.One;

        internal static Frame Write => s_write;

        public static int AllocDrawableExt()
        {
            Frame frame = s_write;
            if (frame.ExtCount == frame.Exts.Length)
            {
                Array.Resize(ref frame.Exts, frame.Exts.Length * 2);
            }
            frame.Exts[frame.ExtCount] = default(DrawableExt);
            return frame.ExtCount++;
        }

        /// <summary>
        /// An empty parameter set that lives as long as this frame's commands.
        /// </summary>
        public static RenderParams GetParams()
        {
            RenderParams p = s_write.Params.Next();
            p.Clear();
            return p;
        }

        internal static void Record(object command)
        {
            s_write.Commands.Add(command);
        }

        internal static void SetAmbient(Vector3 ambient)
        {
            s_write.Ambient = ambient;
        }

        /// <summary>
        /// Saves the depth buffer after the frame now being recorded has been drawn.
        /// </summary>
        public static void TakeDepthShot()
        {
            s_write.DepthShot = true;
        }

        /// <summary>
        /// Publishes the recorded frame to the render thread and starts a new one. A published
        /// frame not yet taken is replaced (dropped).
        /// </summary>
        public static void EndWrite()
        {
            lock (s_lock)
            {
                Frame next = s_pending ?? s_free.Pop();
                s_pending = s_write;
                next.Reset();
                s_write = next;
                Monitor.PulseAll(s_lock);
            }
        }

        /// <summary>
        /// Waits until the render thread has taken the last published frame, or the time runs out.
        /// </summary>
        public static bool WaitCanWrite(int millisecondsTimeout)
        {
            lock (s_lock)
            {
                if (s_pending != null)
                {
                    Monitor.Wait(s_lock, Math.Max(millisecondsTimeout, 0));
                }
                return s_pending == null;
            }
        }

        /// <summary>
        /// Takes the newest published frame for replay, waiting up to millisecondsTimeout (-1:
        /// forever). False when no frame came.
        /// </summary>
        public static bool BeginRead(int millisecondsTimeout = -1)
        {
            lock (s_lock)
            {
                if (s_read != null)
                {
                    return true;
                }
                if (s_pending == null && millisecondsTimeout != 0)
                {
                    Monitor.Wait(s_lock, millisecondsTimeout);
                }
                if (s_pending == null)
                {
                    return false;
                }
                s_read = s_pending;
                s_pending = null;
                Monitor.PulseAll(s_lock);
                return true;
            }
        }

        /// <summary>
        /// Hands the replayed frame back for recording.
        /// </summary>
        public static void EndRead()
        {
            lock (s_lock)
            {
                if (s_read != null)
                {
                    s_free.Push(s_read);
                    s_read = null;
                }
                Monitor.PulseAll(s_lock);
            }
        }

        /// <summary>
        /// Replays the frame taken by BeginRead (render thread): first the depth pre-pass over the
        /// commands between the Z-pass marks, then every command in order.
        /// </summary>
        public static void Execute()
        {
            Frame frame = s_read;
            if (frame == null)
            {
                return;
            }
            List<object> commands = frame.Commands;
            if (DoZPass && s_ZOnlyEffect != null)
            {
                RunZPass(commands);
            }
            for (int i = 0; i < commands.Count; ++i)
            {
                switch (commands[i])
                {
                    case RenderCommandBegin c: c.Run(); break;
                    case RenderCommandEnd c: c.Run(); break;
                    case RenderCommandDraw c: c.Run(); break;
                    case RenderCommandDrawRenderMesh c: c.Run(); break;
                    case RenderCommandDraw2D c: c.Run(); break;
                    case RenderCommandDrawString c: c.Run(); break;
                    case RenderCommandDrawMovie c: c.Run(); break;
                    case RenderCommandClear c: c.Run(); break;
                    case RenderCommandSetRenderTarget c: c.Run(); break;
                    case RenderCommandSetViewport c: c.Run(); break;
                    case RenderCommandSetScissor c: c.Run(); break;
                    case RenderCommandSetCameraPosition c: c.Run(); break;
                    case RenderCommandSetAmbientLight c: c.Run(); break;
                    case RenderCommandResetAmbientLight c: c.Run(); break;
                    case RenderCommandDebug c: c.Run(); break;
                }
            }
            if (frame.DepthShot)
            {
                Viewport vp = DrawManager.GetRenderViewport();
                Renderer.Instance.SaveDepthShot(vp.Width, vp.Height);
            }
        }

        private static void RunZPass(List<object> commands)
        {
            bool inZPass = false;
            bool skipBatch = false;
            for (int i = 0; i < commands.Count; ++i)
            {
                object command = commands[i];
                if (command is RenderCommandMarkZPass mark)
                {
                    inZPass = mark.Begin;
                    continue;
                }
                if (!inZPass)
                {
                    continue;
                }
                switch (command)
                {
                    case RenderCommandBegin c: skipBatch = !c.RunZ(); break;
                    case RenderCommandEnd c: if (!skipBatch) c.RunZ(); skipBatch = false; break;
                    case RenderCommandDraw c: if (!skipBatch) c.RunZ(); break;
                    case RenderCommandDrawRenderMesh c: if (!skipBatch) c.RunZ(); break;
                    case RenderCommandDrawMovie c: c.RunZ(); break;
                    case RenderCommandClear c: c.RunZ(); break;
                    case RenderCommandSetRenderTarget c: c.RunZ(); break;
                    case RenderCommandSetViewport c: c.RunZ(); break;
                    case RenderCommandSetScissor c: c.RunZ(); break;
                    case RenderCommandSetCameraPosition c: c.RunZ(); break;
                }
            }
        }
    }
}
