/*
 * Exposes a settable graphics device through the IGame interface for the editor.
 */
namespace Editor
{
    public class EditorGame : Microsoft.Xna.Framework.IGame
    {
        public Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice { get; set; }
    }
}
