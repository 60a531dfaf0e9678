/*
 * Platform shader effect contract. Load takes effect bytecode and a name, Parameters maps uniform
 * names to setters, and 2D and 3D textures bind to uniforms by name. Flags report camera,
 * projection and lighting needs.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Platform
{
    public interface IPlatformEffect : IDisposable
    {
        string Name { get; }
        bool Uses3DCamera { get; }
        bool UsesCameraCenter { get; }
        bool Needs2DProjection { get; }
        bool NeedsLightData { get; }
        bool IsDisposed { get; }

        Dictionary<string, IPlatformEffectParameter> Parameters { get; }

        void SetUberIndex(int index);
        void Load(byte[] effectCode, string name);

        void SetTextureUniform(string uniformName, Texture2D tex);
        TextureMapping GetTextureMapping(string uniformName);

        void SetTexture3DUniform(string uniformName, Texture3D tex);
        TextureMapping GetTexture3DMapping(string uniformName);
    }
}
