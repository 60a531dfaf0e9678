using System;
using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A shader program as SpriteBatcher uses it. Per batch the batcher sets the uniforms it knows
    /// through GetParameter (u_modelView, u_projScaleShift, u_cameraCenter, u_ambientLight,
    /// u_LightData), binds the batch textures with SetTextures, then calls Flush with the address
    /// of the vertex array (VertexDefaultLit) and draws the indexed triangles.
    /// </summary>
    public abstract class Effect : GraphicsResource
    {
        /// <summary>
        /// Called once by SpriteBatch.End before its batches. The GL program is bound in Flush, so
        /// the base has nothing to do; a platform effect overrides it for per-End work.
        /// </summary>
        public virtual void Apply()
        {
        }

        /// <summary>
        /// Binds the program, points the vertex attributes at vertPtr and uploads the uniforms.
        /// </summary>
        public abstract void Flush(IntPtr vertPtr);

        /// <summary>
        /// The named uniform, or null when this effect does not have it.
        /// </summary>
        public abstract EffectParameter GetParameter(string name);

        /// <summary>
        /// Binds the batch's texture to unit 0 and its second texture to unit 1 (0 unbinds).
        /// An effect that binds its textures by uniform name in Flush overrides this.
        /// </summary>
        public virtual void SetTextures(int textureId, int texture2Id)
        {
            GL.ActiveTexture(TextureUnit.Texture1);
            GL.BindTexture(TextureTarget.Texture2D, texture2Id);
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.BindTexture(TextureTarget.Texture2D, textureId);
        }
    }
}
