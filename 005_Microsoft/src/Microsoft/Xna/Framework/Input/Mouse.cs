using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Input
{
	static public class Mouse
	{
		/// <summary>
		/// A single shared static field; readers see whatever value was last assigned.
		/// </summary>
		static public MouseState State;
	}
}
