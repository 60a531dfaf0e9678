using System;
using System.IO;
using FENRELIX;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework.Graphics;

namespace Editor
{
    /// <summary>
    /// The editor's asset manager: textures are read as loose image files from the texture
    /// folder (the first of Extensions that exists), falling back to the game's own lookup.
    /// </summary>
    public class EditorAssetManager : GameAssetManager
    {
        /// <summary>
        /// Image file extensions tried for a texture name, in order.
        /// </summary>
        public static readonly string[] Extensions = { ".png", ".jpg", ".bmp" };

        /// <summary>
        /// services and graphicsDevice are not kept: textures are made through Renderer.Instance.
        /// </summary>
        public EditorAssetManager(IServiceProvider services, string rootDirectory, GraphicsDevice graphicsDevice, string texturePath)
            : base(rootDirectory)
        {
            TexturePath = texturePath;
        }

        public string TexturePath { get; private set; }

        public override Texture2D LoadTexture(string name)
        {
            string basePath = Path.Combine(TexturePath, name.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
            foreach (string extension in Extensions)
            {
                string file = basePath + extension;
                if (File.Exists(file))
                {
                    using (Stream stream = File.OpenRead(file))
                    {
                        return Renderer.Instance.CreateTexture2D(stream);
                    }
                }
            }
            return base.LoadTexture(name);
        }
    }
}
