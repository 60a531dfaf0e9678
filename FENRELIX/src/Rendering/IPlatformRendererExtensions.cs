/*
 * Extension overloads that let callers draw by TextureHandle. Each one resolves the handle to a
 * TextureAtlasEntry through TextureHandleManager.Get, turns the optional source rectangle into a
 * rectangle on the entry's texture and adjusts the origin for that rectangle and the sprite
 * effects. It then forwards the entry's Texture to IPlatformRenderer.Draw. Position-based
 * overloads multiply the requested scale by entry.Scale, while rectangle-based ones let the
 * destination rectangle set the size. Overloads taking a scale also pass it to the lookup of both
 * handles, and the Vector3 ones widen the position to a Vector4 with W set to 0.
 */
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;

namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework.Graphics;

    public static class IPlatformRendererExtensions
    {
        /// <summary>
        /// Whole-texture draw into a rectangle with zero origin, no rotation or effects, the
        /// SpriteDrawable mesh, screen space, parallax 1 and ambient 1.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, RectangleF destinationRectangle, Color color, Vector3 hsv)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle);
            Rectangle rect = entry.GetSourceRect();
            Vector2 origin = entry.GetOrigin(Vector2.Zero, SpriteEffects.None, rect);
            renderer.Draw(entry.Texture, destinationRectangle, rect, color, hsv, 0, origin,
                SpriteEffects.None, RenderMeshType.SpriteDrawable, true, 1f, 1f);
        }
        
        /// <summary>
        /// Whole-texture draw at a position using the Handle mesh and the entry's own scale, in
        /// screen space with parallax 1 and ambient 1.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, Vector2 position, Color color, Vector3 hsv)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle);
            Rectangle rect = entry.GetSourceRect();
            Vector2 origin = entry.GetOrigin(Vector2.Zero, SpriteEffects.None, rect);
            renderer.Draw(entry.Texture, position, rect, color, hsv, 0, origin, entry.Scale, SpriteEffects.None,
                RenderMeshType.Handle, true, 1f, 1f);
        }
        
        /// <summary>
        /// Same as the first rectangle overload, except that GetSourceRect narrows the draw to the
        /// given sub-rectangle.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color, Vector3 hsv)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle);
            Rectangle rect = entry.GetSourceRect(sourceRectangle);
            Vector2 origin = entry.GetOrigin(Vector2.Zero, SpriteEffects.None, rect);
            renderer.Draw(entry.Texture, destinationRectangle, rect, color, hsv, 0, origin,
                SpriteEffects.None, RenderMeshType.SpriteDrawable, true, 1f, 1f);
        }
        
        /// <summary>
        /// Position draw in which the caller picks screen space and parallax instead of the fixed
        /// defaults.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, Vector2 position, Rectangle? sourceRectangle, Color color, Vector3 hsv, bool screenSpace, float parallax)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle);
            Rectangle rect = entry.GetSourceRect(sourceRectangle);
            Vector2 origin = entry.GetOrigin(Vector2.Zero, SpriteEffects.None, rect);
            renderer.Draw(entry.Texture, position, rect, color, hsv, 0, origin, entry.Scale, SpriteEffects.None,
                RenderMeshType.Handle, screenSpace, parallax);
        }
        
        /// <summary>
        /// Full rectangle overload: the caller's origin is converted by GetOrigin against the
        /// resolved source rectangle and the effects before forwarding.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color, Vector3 hsv, float rotation, Vector2 origin, SpriteEffects effects, RenderMeshType meshType, bool screenSpace, float parallax, float ambient = 1f)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle);
            Rectangle rect = entry.GetSourceRect(sourceRectangle);
            Vector2 actualOrigin = entry.GetOrigin(origin, effects, rect);
            renderer.Draw(entry.Texture, destinationRectangle, rect, color, hsv, rotation, actualOrigin, effects, meshType, screenSpace, parallax, ambient);
        }
        
        /// <summary>
        /// The uniform scale is used for the lookup of both handles and, multiplied by entry.Scale,
        /// for drawing; scale 2 with entry scale (0.5,0.5) draws at (1,1). The optional second
        /// handle supplies a second texture and source rectangle.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, Vector2 position, Rectangle? sourceRectangle, Color color, Vector3 hsv, float rotation, Vector2 origin, float scale, SpriteEffects effects, RenderMeshType meshType, bool screenSpace, float parallax, float ambient = 1f, bool isString = false, float yOffset = 0f, TextureHandle handle2 = default, Rectangle? source2Rectangle = null)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle, scale);
            TextureAtlasEntry entry2 = TextureHandleManager.Get(handle2, scale);
            Rectangle rect = entry.GetSourceRect(sourceRectangle);
            Rectangle rect2 = entry2.GetSourceRect(source2Rectangle);
            origin = entry.GetOrigin(origin, effects, rect);
            renderer.Draw(entry.Texture, position, rect, color, hsv, rotation, origin, new Vector2(scale) * entry.Scale, effects, meshType, screenSpace, parallax, ambient, isString, yOffset, entry2.Texture, rect2);
        }
        
        /// <summary>
        /// Per-axis scale: only scale.X goes to the lookups, while the whole vector is multiplied
        /// by entry.Scale, so (2,3) with entry scale (0.5,0.5) draws at (1,1.5).
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, Vector2 position, Rectangle? sourceRectangle, Color color, Vector3 hsv, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, RenderMeshType meshType, bool screenSpace, float parallax, float ambient = 1f, bool isString = false, float yOffset = 0f, TextureHandle handle2 = default, Rectangle? source2Rectangle = null)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle, scale.X);
            TextureAtlasEntry entry2 = TextureHandleManager.Get(handle2, scale.X);
            Rectangle rect = entry.GetSourceRect(sourceRectangle);
            Rectangle rect2 = entry2.GetSourceRect(source2Rectangle);
            origin = entry.GetOrigin(origin, effects, rect);
            renderer.Draw(entry.Texture, position, rect, color, hsv, rotation, origin, scale * entry.Scale, effects, meshType, screenSpace, parallax, ambient, isString, yOffset, entry2.Texture, rect2);
        }
        
        /// <summary>
        /// The Vector3 position becomes a Vector4 with W 0; otherwise the same as the uniform-scale
        /// position overload.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, Vector3 position, Rectangle? sourceRectangle, Color color, Vector3 hsv, float rotation, Vector2 origin, float scale, SpriteEffects effects, RenderMeshType meshType, bool screenSpace, float parallax, float ambient = 1f, bool isString = false, float yOffset = 0f, TextureHandle handle2 = default, Rectangle? source2Rectangle = null)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle, scale);
            TextureAtlasEntry entry2 = TextureHandleManager.Get(handle2, scale);
            Rectangle rect = entry.GetSourceRect(sourceRectangle);
            Rectangle rect2 = entry2.GetSourceRect(source2Rectangle);
            origin = entry.GetOrigin(origin, effects, rect);
            renderer.Draw(entry.Texture, new Vector4(position, 0f), rect, color, hsv, rotation, origin, new Vector2(scale) * entry.Scale, effects, meshType, screenSpace, parallax, ambient, yOffset, entry2.Texture, rect2);
        }
        
        /// <summary>
        /// Vector3 position with per-axis scale, combining the two overloads above.
        /// </summary>
        public static void Draw(this IPlatformRenderer renderer, TextureHandle handle, Vector3 position, Rectangle? sourceRectangle, Color color, Vector3 hsv, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, RenderMeshType meshType, bool screenSpace, float parallax, float ambient = 1f, bool isString = false, float yOffset = 0f, TextureHandle handle2 = default, Rectangle? source2Rectangle = null)
        {
            TextureAtlasEntry entry = TextureHandleManager.Get(handle, scale.X);
            TextureAtlasEntry entry2 = TextureHandleManager.Get(handle2, scale.X);
            Rectangle rect = entry.GetSourceRect(sourceRectangle);
            Rectangle rect2 = entry2.GetSourceRect(source2Rectangle);
            Vector2 vector = entry.GetOrigin(origin, effects, rect);
            renderer.Draw(entry.Texture, new Vector4(position, 0f), rect, color, hsv, rotation, vector, scale * entry.Scale, effects, meshType, screenSpace, parallax, ambient, yOffset, entry2.Texture, rect2);
        }

        /// <summary>
        /// Builds a uniform scale vector and hands the text to the font's DrawInto together with
        /// this renderer.
        /// </summary>
        public static void DrawString(this IPlatformRenderer renderer, SpriteFont spriteFont, System.Text.StringBuilder text, Vector2 position, bool screenSpace, float parallax, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects)
        {
            var s = new Vector2(scale, scale);
            spriteFont.DrawInto(renderer, text, position, color, rotation, origin, s, effects, screenSpace, parallax);
        }
    }
}
