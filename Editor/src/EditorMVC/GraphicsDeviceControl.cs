using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Editor;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework.Graphics;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace EditorMVC
{
    /// <summary>
    /// A control that draws with OpenGL through the engine's renderer. It makes a GL context on
    /// its own window when its handle is created, then calls Initialize once; every paint makes
    /// the context current, runs queued GL work, calls Draw and swaps the buffers. The back
    /// buffer and viewport follow the control's client size.
    /// </summary>
    public abstract class GraphicsDeviceControl : UserControl
    {
        private static readonly GraphicsMode s_mode = new GraphicsMode(new ColorFormat(8, 8, 8, 8), 24, 8);
        private static IntPtr s_x11VisualInfo;
        private static IntPtr s_x11Visual, s_x11Colormap;

        private GraphicsContext _context;
        private IWindowInfo _windowInfo;
        private bool _vsync = true;
        private int _paintEnd, _paintTime;

        protected GraphicsDeviceControl()
        {
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            DoubleBuffered = false;
            Services = new ServiceContainer();
            if (Configuration.RunningOnX11)
            {
                _context = CreateX11Context();
            }
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public ServiceContainer Services { get; private set; }

        /// <summary>
        /// Wait for the display's refresh when swapping.
        /// </summary>
        public bool VSync
        {
            get { return _vsync; }
            set
            {
                _vsync = value;
                if (_context != null)
                {
                    _context.SwapInterval = value ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Loads what drawing needs; runs once, with the context current.
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Draws one frame; the caller presents it.
        /// </summary>
        protected abstract void Draw();

        /// <summary>
        /// Under X11 only this control's window is made with the context's visual: Mono's driver
        /// leaves forms made later with that visual unpainted (black).
        /// </summary>
        protected override void CreateHandle()
        {
            if (s_x11Visual == IntPtr.Zero)
            {
                base.CreateHandle();
                return;
            }
            SetX11Visual(s_x11Visual, s_x11Colormap);
            try
            {
                base.CreateHandle();
            }
            finally
            {
                SetX11Visual(IntPtr.Zero, IntPtr.Zero);
            }
        }

        private static void SetX11Visual(IntPtr visual, IntPtr colormap)
        {
            Type xplatui = X11Driver();
            xplatui.GetField("CustomVisual", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, visual);
            xplatui.GetField("CustomColormap", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, colormap);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_windowInfo != null)
            {
                _windowInfo.Dispose();
            }
            _windowInfo = CreateWindowInfo();
            if (_context == null)
            {
                _context = new GraphicsContext(s_mode, _windowInfo);
            }
            _context.MakeCurrent(_windowInfo);
            if (GraphicsDevice != null)
            {
                // A recreated handle keeps the context and everything loaded.
                return;
            }
            _context.LoadAll();
            _context.SwapInterval = _vsync ? 1 : 0;

            // The editor draws on the UI thread, which is therefore the GL thread.
            OpenGLThreadHelper.Init();
            if (Renderer.Instance == null)
            {
                var renderer = new Game.Windows.OpenGLRenderer();
                Renderer.Instance = renderer;
                if (!renderer.Initialize())
                {
                    throw new NotSupportedException("OpenGL 3.0 or later is needed: " + renderer.RendererInfo);
                }
            }
            OpenGLHelper.SwapBuffer = _context.SwapBuffers;

            GraphicsDevice = new GraphicsDevice(new PresentationParameters
            {
                BackBufferWidth = Math.Max(1, ClientSize.Width),
                BackBufferHeight = Math.Max(1, ClientSize.Height),
            });
            Initialize();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_context == null || GraphicsDevice == null)
            {
                return;
            }

            // A frame slower than the redraw timer (software GL) would leave the UI thread
            // painting only this control; after each frame as much time again goes to the rest.
            if (Environment.TickCount - _paintEnd < _paintTime)
            {
                return;
            }
            int start = Environment.TickCount;
            _context.MakeCurrent(_windowInfo);
            OpenGLThreadHelper.Run();
            int width = Math.Max(1, ClientSize.Width);
            int height = Math.Max(1, ClientSize.Height);
            GraphicsDevice.PresentationParameters.BackBufferWidth = width;
            GraphicsDevice.PresentationParameters.BackBufferHeight = height;
            GraphicsDevice.Viewport = new Viewport(0, 0, width, height);
            Draw();
            _context.SwapBuffers();
            _paintEnd = Environment.TickCount;
            _paintTime = _paintEnd - start;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_context != null && _windowInfo != null)
            {
                _context.Update(_windowInfo);
                Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_context != null)
                {
                    _context.Dispose();
                    _context = null;
                }
                if (_windowInfo != null)
                {
                    _windowInfo.Dispose();
                    _windowInfo = null;
                }
            }
            base.Dispose(disposing);
        }

        private IWindowInfo CreateWindowInfo()
        {
            if (Configuration.RunningOnWindows)
            {
                return Utilities.CreateWindowsWindowInfo(Handle);
            }
            if (Configuration.RunningOnMacOS)
            {
                return Utilities.CreateMacOSWindowInfo(Handle);
            }
            Type xplatui = X11Driver();
            return Utilities.CreateX11WindowInfo(
                (IntPtr)GetField(xplatui, "DisplayHandle"),
                (int)GetField(xplatui, "ScreenNo"),
                Handle,
                (IntPtr)GetField(xplatui, "RootWindow"),
                s_x11VisualInfo);
        }

        /// <summary>
        /// Under X11 a GL context can only draw to windows of its visual. The context is made
        /// first (against the root window) and its visual kept for CreateHandle; so this runs
        /// before the handle is made.
        /// </summary>
        private static GraphicsContext CreateX11Context()
        {
            Type xplatui = X11Driver();
            IntPtr display = (IntPtr)GetField(xplatui, "DisplayHandle");
            IntPtr root = (IntPtr)GetField(xplatui, "RootWindow");
            var context = new GraphicsContext(s_mode,
                Utilities.CreateX11WindowInfo(display, (int)GetField(xplatui, "ScreenNo"), root, root, IntPtr.Zero));
            if (s_x11VisualInfo == IntPtr.Zero)
            {
                var template = new XVisualInfo { VisualID = context.GraphicsMode.Index.Value };
                int count;
                s_x11VisualInfo = XGetVisualInfo(display, VisualIDMask, ref template, out count);
                if (s_x11VisualInfo == IntPtr.Zero)
                {
                    throw new NotSupportedException("No X11 visual for the OpenGL mode " + context.GraphicsMode);
                }
                var info = (XVisualInfo)Marshal.PtrToStructure(s_x11VisualInfo, typeof(XVisualInfo));
                s_x11Visual = info.Visual;
                s_x11Colormap = XCreateColormap(display, root, info.Visual, 0);
            }
            return context;
        }

        private static Type X11Driver()
        {
            Type xplatui = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            if (xplatui == null)
            {
                throw new PlatformNotSupportedException("The X11 WinForms driver (Mono) is needed for OpenGL under X11.");
            }
            return xplatui;
        }

        private static object GetField(Type type, string name)
        {
            return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }

        private const int VisualIDMask = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct XVisualInfo
        {
            public IntPtr Visual;
            public IntPtr VisualID;
            public int Screen;
            public int Depth;
            public int Class;
            public IntPtr RedMask;
            public IntPtr GreenMask;
            public IntPtr BlueMask;
            public int ColormapSize;
            public int BitsPerRgb;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XGetVisualInfo(IntPtr display, int vinfoMask, ref XVisualInfo template, out int count);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XCreateColormap(IntPtr display, IntPtr window, IntPtr visual, int alloc);
    }
}
