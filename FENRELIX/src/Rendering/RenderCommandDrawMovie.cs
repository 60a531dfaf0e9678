/*
 * Draws a movie frame through the stored Drawable and Mesh, choosing texture IDs from the frame
 * handle's chain of sibling textures according to the shader. With ShouldAdvanceMovie set,
 * Movie.EndGoto runs before the draw and Movie.OnTextureUsedInDraw after it. The Movie reference
 * is cleared at the end.
 */
using BinkLib.Bink;
using FENRELIX.Code.Platform;
using System;

namespace FENRELIX.Rendering
{
    using Microsoft.Xna.Framework.Graphics;

    public sealed class RenderCommandDrawMovie
    {
        public Movie Movie;
        public RenderMesh Mesh;
        public bool ShouldAdvanceMovie;
        public Drawable Drawable;

        /// <summary>
        /// Empty, so the Z pass draws no movie.
        /// </summary>
        public void RunZ()
        {
        }

        public void Run()
        {
            // A null Movie logs a warning and returns before any draw or advance.
            if (Assert.DefensiveWarning(Movie == null, "{0} movie", "null"))
            {
                return;
            }

            if (ShouldAdvanceMovie)
            {
                Movie.EndGoto();
            }
            TextureHandle handle = Drawable.Texture;
            try
            {
                if (Drawable.Shader == DrawManager.Shader.OutlineBink)
                {
                    // Walks the chain handle, mask, light top, light; the light texture becomes
                    // the primary ID when present, otherwise the mesh keeps the IDs it already
                    // had.
                    TextureHandle mask = handle.Sibling;
                    var sLightTop = mask.Sibling;
                    var sLight = sLightTop.Sibling;
                    if (!sLight.IsNull)
                    {
                        Mesh.TextureID = sLight.Texture.Id;
                    }
                }
                else if (Drawable.Shader == DrawManager.Shader.Flasher &&
                         handle.Type == SiblingTextureType.Bink)
                {
                    // The flasher shader draws the frame with its first sibling as the second
                    // texture.
                    TextureHandle flasher = handle.Sibling;
                    Mesh.TextureID = handle.Texture.Id;
                    Mesh.Texture2ID = flasher.Texture.Id;
                }
                else if (Drawable.Shader != DrawManager.Shader.AlphaMask &&
                         handle.Type == SiblingTextureType.Bink)
                {
                    // Any shader but AlphaMask on a Bink frame uses the frame as the primary
                    // texture; the second is the first sibling, unless ColorMask is active and the
                    // fourth sibling exists.
                    var sibling1 = handle.Sibling;
                    var sibling2 = sibling1.Sibling;
                    var sibling3 = sibling2.Sibling;
                    var luminance = sibling3.Sibling;
                    Mesh.TextureID = handle.Texture.Id;
                    if (luminance.IsNull || Drawable.Shader != DrawManager.Shader.ColorMask)
                    {
                        Mesh.Texture2ID = sibling1.Texture.Id;
                    }
                    else
                    {
                        Mesh.Texture2ID = luminance.Texture.Id;
                    }
                }
                
                DrawManager.DoDraw(ref Mesh, ref Drawable);
            }
            catch (NullReferenceException)
            {
                // A null texture along the chain lands here: the draw is skipped and the error is
                // reported with the movie name, but the advance below still runs.
                PlatformAnalytics.Error(Movie.Name + " has null textures");
            }
            if (ShouldAdvanceMovie)
            {
                Movie.OnTextureUsedInDraw();
            }
            Movie = null;
        }
    }
}
