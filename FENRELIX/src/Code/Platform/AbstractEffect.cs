/*
 * Lets a platform effect stand in wherever an Effect is expected. GetParameter hands out
 * EffectParameter wrappers for the name-keyed entries in Parameters. Each wrapper forwards its
 * vector, matrix and raw float writes to the platform parameter it wraps. SetTextures also records
 * the two batch texture ids on the texture mappings of the two sampler uniforms. The loading,
 * texture binding and mapping lookups are left to subclasses through the abstract members.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Base of the platform effects: an XNA Effect that SpriteBatch can draw with, and an
    /// IPlatformEffect that the engine sets parameters and textures on by name. The batch's two
    /// textures go to the sampler uniforms named TextureUniform and Texture2Uniform.
    /// </summary>
    public abstract class AbstractEffect : Effect, IPlatformEffect
    {
        public const string TextureUniform = "u_texture";
        public const string Texture2Uniform = "u_texture2";

        /// <summary>
        /// Keyed by the platform parameter, so wrappers of a reloaded effect's old parameters are not reused.
        /// </summary>
        private readonly Dictionary<IPlatformEffectParameter, EffectParameter> _wrappedParameters = new Dictionary<IPlatformEffectParameter, EffectParameter>();

        public bool Uses3DCamera { get; protected set; }
        public bool UsesCameraCenter { get; protected set; }
        public bool Needs2DProjection { get; protected set; }
        public bool NeedsLightData { get; protected set; }

        public Dictionary<string, IPlatformEffectParameter> Parameters { get; } = new Dictionary<string, IPlatformEffectParameter>();

        public abstract void SetUberIndex(int index);

        public abstract void Load(byte[] effectCode, string name);

        public abstract void SetTextureUniform(string uniformName, Texture2D tex);

        public abstract TextureMapping GetTextureMapping(string uniformName);

        public abstract void SetTexture3DUniform(string uniformName, Texture3D tex);

        public abstract TextureMapping GetTexture3DMapping(string uniformName);

        /// <summary>
        /// Returns null for a name that is not in Parameters. Otherwise it creates one wrapper per
        /// platform parameter and returns that same wrapper on later calls.
        /// </summary>
        public override EffectParameter GetParameter(string name)
        {
            IPlatformEffectParameter parameter;
            if (!Parameters.TryGetValue(name, out parameter))
            {
                return null;
            }
            EffectParameter wrapped;
            if (!_wrappedParameters.TryGetValue(parameter, out wrapped))
            {
                wrapped = new PlatformParameter(parameter);
                _wrappedParameters[parameter] = wrapped;
            }
            return wrapped;
        }

        public override void SetTextures(int textureId, int texture2Id)
        {
            // The base call runs first. The ids are then also stored on the uniform mappings.
            base.SetTextures(textureId, texture2Id);
            TextureMapping mapping = GetTextureMapping(TextureUniform);
            // A shader without the sampler uniform returns no mapping, and its id is skipped.
            if (mapping != null)
            {
                mapping.AssignedTexture = textureId;
            }
            mapping = GetTextureMapping(Texture2Uniform);
            if (mapping != null)
            {
                mapping.AssignedTexture = texture2Id;
            }
        }

        /// <summary>
        /// Forwards only the setters it overrides to the platform parameter.
        /// </summary>
        private sealed class PlatformParameter : EffectParameter
        {
            private readonly IPlatformEffectParameter _parameter;

            public PlatformParameter(IPlatformEffectParameter parameter)
            {
                _parameter = parameter;
            }

            public override void SetValue(Vector2 value) => _parameter.SetValue(value);

            public override void SetValue(Vector3 value) => _parameter.SetValue(value);

            public override void SetValue(Vector4 value) => _parameter.SetValue(value);

            public override void SetValue(Matrix value) => _parameter.SetValue(value);

            public override unsafe void SetValue4(float* values, int vec4Count) => _parameter.SetValue4(values, vec4Count);
        }
    }
}
