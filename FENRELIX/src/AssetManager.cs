using System;
using System.Collections.Generic;
using FENRELIX.Code.Platform;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Front door to the assets: textures by path as TextureHandles (loaded once, then cached) and
    /// effects by name. A texture with no file becomes a 1x1 white placeholder and is logged once.
    /// </summary>
    public static class AssetManager
    {
        private static readonly Dictionary<string, AbstractEffect> s_effects = new Dictionary<string, AbstractEffect>(StringComparer.OrdinalIgnoreCase);
        private static readonly object s_textureLock = new object();
        private static Texture2D s_blankTexture;
        private static TextureHandle s_blankHandle;

        public static GameAssetManager Instance { get; private set; }

        public static string RootDirectory => Instance != null ? Instance.RootDirectory : "Content";

        public static void Initialize(GameAssetManager assetManager)
        {
            Instance = assetManager;
        }

        /// <summary>
        /// Texture paths are kept with backslashes and without a leading "Content\" or
        /// "Textures\" and without an extension, so every spelling of a path finds one entry.
        /// </summary>
        public static string CleanPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string clean = path.Replace('/', '\\').Trim();
            foreach (string prefix in new[] { "Content\\", "Textures\\" })
            {
                if (clean.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    clean = clean.Substring(prefix.Length);
                }
            }
            string ext = System.IO.Path.GetExtension(clean);
            if (ext == ".png" || ext == ".jpg" || ext == ".bmp" || ext == ".dds")
            {
                clean = clean.Substring(0, clean.Length - ext.Length);
            }
            return clean;
        }

        public static TextureHandle GetTexture(string path)
        {
            return GetTexture(path, null, true);
        }

        /// <summary>
        /// The handle of the texture at path, loading it the first time. An empty path gives the
        /// null handle.
        /// </summary>
        public static TextureHandle GetTexture(string path, string debugName, bool logMissing)
        {
            if (string.IsNullOrEmpty(path))
            {
                return TextureHandle.NULL;
            }
            string name = CleanPath(path);
            TextureHandle handle;
            if (TextureHandleManager.TryFind(name, out handle))
            {
                return handle;
            }
            lock (s_textureLock)
            {
                if (TextureHandleManager.TryFind(name, out handle))
                {
                    return handle;
                }
                return TextureHandleManager.Add(LoadEntry(name, debugName, logMissing));
            }
        }

        private static TextureAtlasEntry LoadEntry(string name, string debugName, bool logMissing)
        {
            Texture2D texture = Instance != null ? Instance.LoadTexture(name) : null;
            if (texture == null)
            {
                if (logMissing)
                {
                    Log.Error("Missing texture {0}{1}", name, debugName != null ? " (" + debugName + ")" : "");
                }
                return CreateBlankEntry(name);
            }
            var entry = new TextureAtlasEntry
            {
                Name = name,
                Texture = texture,
                Rect = new Rectangle(0, 0, texture.Width, texture.Height),
            };
            string rootName;
            entry.Type = SiblingTextureData.GetSiblingTextureType(name, out rootName);
            // A root texture links to its first sibling that has a file, e.g. "rock" to
            // "rock_normal"; siblings themselves link to the next suffix.
            for (int type = (int)entry.Type + 1; type < (int)SiblingTextureType.COUNT; ++type)
            {
                string siblingName = SiblingTextureData.GetSiblingTextureName(entry.Type == SiblingTextureType.None ? name : rootName, (SiblingTextureType)type);
                if (Instance != null && Instance.LoadTexture(siblingName) is Texture2D sibling)
                {
                    entry.Sibling = TextureHandleManager.Add(new TextureAtlasEntry
                    {
                        Name = siblingName,
                        Texture = sibling,
                        Rect = new Rectangle(0, 0, sibling.Width, sibling.Height),
                        Type = (SiblingTextureType)type,
                    });
                    break;
                }
            }
            return entry;
        }

        /// <summary>
        /// Loads the texture's file again, so handles already given out show the new image.
        /// </summary>
        public static void InvalidateTexture(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            string name = CleanPath(path);
            lock (s_textureLock)
            {
                TextureHandle handle;
                if (TextureHandleManager.TryFind(name, out handle))
                {
                    TextureHandleManager.Add(LoadEntry(name, null, false));
                }
            }
        }

        /// <summary>
        /// The texture a thing of that kind and name is drawn with: its data's Graphic, the first
        /// frame when that is an animation; NULL when it has none. offset gets the texture's trim
        /// origin and center its middle, both in drawn units.
        /// </summary>
        public static TextureHandle GetThingTexture(GameData.Type type, string name, ref Vector2 offset, ref Vector2 center)
        {
            ThingData data = MapThing.getThingData(type, name);
            if (data == null || string.IsNullOrEmpty(data.Graphic))
            {
                return TextureHandle.NULL;
            }
            AnimationData animation = GameDataManager.getAnimationData(data.Graphic);
            TextureHandle texture = GetTexture(animation != null ? animation.getFrameName(1) : data.Graphic, name, true);
            if (!texture.IsNull)
            {
                offset = texture.Atlas.Origin * texture.Atlas.ScaleRatio;
                center = texture.getCenter();
            }
            return texture;
        }

        /// <summary>
        /// A shared 1x1 white texture.
        /// </summary>
        public static TextureHandle GetBlankTexture()
        {
            if (s_blankHandle.IsNull)
            {
                s_blankHandle = TextureHandleManager.Add(CreateBlankEntry("Blank"));
            }
            return s_blankHandle;
        }

        private static TextureAtlasEntry CreateBlankEntry(string name)
        {
            if (s_blankTexture == null)
            {
                byte[] white = { 255, 255, 255, 255 };
                s_blankTexture = Renderer.Instance.CreateTexture2D(1, 1, SurfaceFormat.Color, white, white.Length, false);
            }
            return new TextureAtlasEntry { Name = name, Texture = s_blankTexture, Rect = new Rectangle(0, 0, 1, 1) };
        }

        /// <summary>
        /// The effect by shader name, loaded once. Null (and logged) when its source is missing.
        /// </summary>
        public static AbstractEffect GetEffect(string name)
        {
            lock (s_effects)
            {
                AbstractEffect effect;
                if (s_effects.TryGetValue(name, out effect) && !effect.IsDisposed)
                {
                    return effect;
                }
                byte[] code = Instance != null ? Instance.LoadEffectCode(name) : null;
                if (code == null)
                {
                    Log.Error("Missing effect {0}", name);
                    return null;
                }
                effect = Renderer.Instance.CreateEffect(code, "Shaders\\" + name) as AbstractEffect;
                s_effects[name] = effect;
                return effect;
            }
        }

        /// <summary>
        /// Builds every loaded effect again from its source.
        /// </summary>
        public static void ReloadEffects()
        {
            lock (s_effects)
            {
                foreach (var pair in s_effects)
                {
                    byte[] code = Instance.LoadEffectCode(pair.Key);
                    if (code != null && pair.Value != null)
                    {
                        pair.Value.Load(code, pair.Value.Name);
                    }
                }
            }
        }

        public static void UnloadPackage(string packageName)
        {
            Instance?.UnloadPackage(packageName);
        }

        /// <summary>
        /// The texture already made for an animation (e.g. a skeleton preview), or NULL.
        /// </summary>
        public static TextureHandle TryGetAnimationTexture(string name)
        {
            TextureHandle handle;
            return TextureHandleManager.TryFind(CleanPath(name), out handle) ? handle : TextureHandle.NULL;
        }

        /// <summary>
        /// A render target registered as a texture under name, so it can be drawn through a handle.
        /// </summary>
        public static TextureHandle CreateRenderTexture(string name, int width, int height, SurfaceFormat format)
        {
            RenderTarget2D target = Renderer.Instance.CreateRenderTarget2D(Math.Max(width, 1), Math.Max(height, 1), format, DepthFormat.None, false, name);
            return TextureHandleManager.Add(new TextureAtlasEntry
            {
                Name = CleanPath(name),
                Texture = target,
                Rect = new Rectangle(0, 0, target.Width, target.Height),
            });
        }
    }
}
