/*
 * Holds back-buffer settings; a new instance starts with Color format, 320 wide and 480 tall, and
 * every property stays settable afterwards.
 */
#region using


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


#endregion

namespace Microsoft.Xna.Framework.Graphics
{
	public class PresentationParameters
	{
		public PresentationParameters ()
		{
			BackBufferFormat = SurfaceFormat.Color;
			BackBufferWidth = 320;
			BackBufferHeight = 480;
		}
		public SurfaceFormat BackBufferFormat
		{
			get;
			set;
		}

		public int BackBufferHeight
		{
			get;
			set;
		}

		public int BackBufferWidth
		{
			get;
			set;
		}

		/// <summary>
		/// The constructor leaves this unset, so it starts false.
		/// </summary>
		public bool IsFullScreen
		{
			get;
			set;
		}

	}
}
