namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// Pixel formats of textures and render targets. Color is 32-bit RGBA, 8 bits a channel.
	/// </summary>
	public enum SurfaceFormat
	{
		Color,
	}
}
