/*
 * A Windows Forms control that shows one loaded image scaled to fit and lets the user draw on it
 * with the left mouse button. LoadImage copies the file into an editable bitmap and resizes the
 * control to the image's aspect ratio. Mouse drags draw 4-pixel yellow segments straight into that
 * bitmap and raise ImageEdited. A 20 ms timer redraws the bitmap into an off-screen buffer and
 * refreshes, OnPaint copies that buffer to the screen, and SaveImage writes the bitmap with its
 * strokes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Valvanix.BasecampBugReporter
{
	public sealed class SimpleImageEditor : System.Windows.Forms.Control
	{
		readonly BufferedGraphicsContext _backbufferContext;
		BufferedGraphics _backbufferGraphics;
		/// <summary>
		/// _drawingGraphics draws into the off-screen buffer; _bitmapGraphics draws into the image
		/// itself.
		/// </summary>
		Graphics _drawingGraphics;
		Graphics _bitmapGraphics;
		Pen _pen;
		Brush _brush;
		Bitmap _bitmap;

		/// <summary>
		/// Set in the constructor; until it is set, RecreateBuffers ignores resizes.
		/// </summary>
		readonly bool _initComplete;
		bool _isDisposing;
		Timer _drawTimer;

		/// <summary>
		/// Last drag point in bitmap coordinates; each move draws from here and then advances it.
		/// </summary>
		Point drawStart;

		[DllImport("Kernel32.dll", EntryPoint = "CopyMemory")]
		private static extern void CopyMemory(IntPtr dest, IntPtr src, uint length);

		public delegate void ImageEditedEventHandler();

        public event ImageEditedEventHandler ImageEdited;

        public SimpleImageEditor()
        {
			InitializeComponent();

			// The control paints itself entirely in OnPaint, with no background erase.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, false);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserMouse, true);

			_backbufferContext = BufferedGraphicsManager.Current;

			_initComplete = true;

			_drawTimer = new Timer();
			// About 50 redraws a second, so strokes appear without the mouse handlers invalidating
			// anything.
			_drawTimer.Interval = 20;
			_drawTimer.Tick += new EventHandler(drawTimer_Tick);
			_drawTimer.Start();

			_brush = new SolidBrush(Color.Yellow);
			_pen = new Pen(_brush);
			_pen.Width = 4;

			MouseDown += new MouseEventHandler(SimpleImageEditor_MouseDown);
			MouseMove += new MouseEventHandler(SimpleImageEditor_MouseMove);

			// Redraw does nothing here because no image is loaded yet.
			RecreateBuffers();
			Redraw();
		}

		/// <summary>
		/// Scales control coordinates to bitmap pixels: with a 400-wide control over a 1600-wide
		/// bitmap, x 100 maps to 400.
		/// </summary>
		private Point PointToBitmap(Point p)
		{
			Point pResult = new Point();
			pResult.X = (int)((float)p.X * (float)_bitmap.Width / (float)Size.Width);
			pResult.Y = (int)((float)p.Y * (float)_bitmap.Height / (float)Size.Height);
			return pResult;
		}
		private void SimpleImageEditor_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || _bitmap == null)
				return;
			drawStart = PointToBitmap(e.Location);
		}

		/// <summary>
		/// Draws only while the left button is held and an image is loaded; ImageEdited fires once
		/// per segment.
		/// </summary>
		private void SimpleImageEditor_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || _bitmap == null)
				return;
			var drawTo = PointToBitmap(e.Location);
			_bitmapGraphics.DrawLine(_pen, drawStart.X, drawStart.Y, drawTo.X, drawTo.Y);
			drawStart = drawTo;
			if (ImageEdited != null) ImageEdited();
		}

		/// <summary>
		/// Largest control size LoadImage has seen; each loaded image is fitted inside this box.
		/// </summary>
		int _maxWorkingWidth = 0;
		int _maxWorkingHeight = 0;

		public void LoadImage(string path)
		{
			_maxWorkingWidth = Math.Max(_maxWorkingWidth, Size.Width);
			_maxWorkingHeight = Math.Max(_maxWorkingHeight, Size.Height);

			// Image.FromFile keeps a file handle, so we have to copy.
			using (var originalBitmap = (Bitmap)Image.FromFile(path))
			{
				// Indexed images are converted to 32bpp ARGB while locking, so colours survive and the copy can be drawn on.
				var copyFormat = (originalBitmap.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : originalBitmap.PixelFormat;
				var copyBitmap = new Bitmap(originalBitmap.Width, originalBitmap.Height, copyFormat);
				var origBitmapData = originalBitmap.LockBits(new Rectangle(0, 0, originalBitmap.Width, originalBitmap.Height), ImageLockMode.ReadOnly, copyFormat);
				var copyBitmapData = copyBitmap.LockBits(new Rectangle(0, 0, originalBitmap.Width, originalBitmap.Height), ImageLockMode.WriteOnly, copyBitmap.PixelFormat);
				// Copies stride times height bytes. The two locked regions share size and pixel
				// format, so their memory layouts match.
				CopyMemory(copyBitmapData.Scan0, origBitmapData.Scan0, (uint)(origBitmapData.Stride * origBitmapData.Height));
				originalBitmap.UnlockBits(origBitmapData);
				copyBitmap.UnlockBits(copyBitmapData);
				_bitmap = copyBitmap;

				// Resize to a max width and height, maintaining aspect ratio
				var finalHeight = _maxWorkingHeight;
				var finalWidth = _maxWorkingWidth;
				// For an 800×600 box and a 1920×1080 image, the height at full width is
				// floor(800/1.78) = 450, which fits, so the size is 800×450. A 1000×1000 image
				// would need 800 rows, so it becomes 600×600.
				var imageRatio = (float)originalBitmap.Width / (float)originalBitmap.Height;
				var unboundedHeight = (int)Math.Floor((_maxWorkingWidth / imageRatio));
				if (unboundedHeight > _maxWorkingHeight)
				{
					finalWidth = (int)Math.Floor(_maxWorkingHeight * imageRatio);
					finalHeight = _maxWorkingHeight;
				}
				else
				{
					finalHeight = unboundedHeight;
				}
				// Setting Size raises OnResize, which reallocates the off-screen buffer at the new
				// size.
				Size = new Size(finalWidth, finalHeight);

				// Mouse strokes draw into the copy through this object.
				_bitmapGraphics = Graphics.FromImage(_bitmap);
			}
		}

		public void SaveImage(string path)
		{
			if (_bitmap == null)
				return;
			_bitmap.Save(path);
		}

		/// <summary>
		/// Stretches the bitmap over the buffer, then calls Refresh so OnPaint shows it at once;
		/// does nothing until a buffer and an image exist.
		/// </summary>
		private void Redraw()
		{
			if (_drawingGraphics == null)
				return;

			if (_bitmap == null)
                return;
			_drawingGraphics.DrawImage(_bitmap, new Rectangle(0, 0, Size.Width, Size.Height));

            Refresh();
		}

		void drawTimer_Tick(object sender, EventArgs e)
		{
			Redraw();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			RecreateBuffers();
			Redraw();
		}

		protected override void Dispose(bool disposing)
		{
			// Set first, so OnPaint and RecreateBuffers stop using buffers that are being
			// released.
			_isDisposing = true;

			if (disposing)
			{
				if (components != null) components.Dispose();
				if (_backbufferGraphics != null) _backbufferGraphics.Dispose();
				if (_backbufferContext != null) _backbufferContext.Dispose();
				if (_brush != null) _brush.Dispose();
				_brush = null;
				if (_pen != null) _pen.Dispose();
				_pen = null;
				if (_bitmap != null) _bitmap.Dispose();
				_bitmap = null;
				if (_bitmapGraphics != null) _bitmapGraphics.Dispose();
				_bitmapGraphics = null;
			}

			base.Dispose(disposing);
		}

		private void RecreateBuffers()
		{
			if (!_initComplete || _isDisposing)
			{
				return;
			}

			// Kept one pixel larger than the control, so the allocation below fits within it.
			_backbufferContext.MaximumBuffer = new Size(Width + 1, Height + 1);

			if (_backbufferGraphics != null)
			{
				_backbufferGraphics.Dispose();
			}

			// Math.Max keeps the rectangle at least 1×1 when the control has no width or height.
			_backbufferGraphics = _backbufferContext.Allocate(CreateGraphics(),
				new Rectangle(0, 0, Math.Max(Width, 1), Math.Max(Height, 1)));

			_drawingGraphics = _backbufferGraphics.Graphics;

			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			// Copies the off-screen buffer to the window; nothing is painted before the first
			// buffer exists.
			if (_isDisposing || _backbufferGraphics == null) return;

			_backbufferGraphics.Render(pe.Graphics);
		}

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.SuspendLayout();
			// SimpleImageEditor
			components = new System.ComponentModel.Container();
			this.ResumeLayout(false);
        }
        #endregion
    }
}
