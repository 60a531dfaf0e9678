using System;
using System.Collections.Generic;
using System.IO;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;

namespace FENRELIX
{
    /// <summary>
    /// Loads assets from loose files under RootDirectory: textures from Textures/NAME.png (or .jpg),
    /// effects from Shaders/NAME.vert and NAME.frag. A package is a list of texture names in
    /// NAME.pkg_manifest (a JSON array) in the package folder (the one the game picked for this
    /// machine, e.g. Win/Packages); loading a package loads those textures up front.
    /// </summary>
    public class GameAssetManager
    {
        public enum ReadStatus
        {
            Success,
            NotFound,
            Invalid,
        }

        private static readonly string[] s_textureExtensions = { ".png", ".jpg", ".bmp" };

        private readonly Dictionary<string, List<string>> _manifests = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        private readonly string _packageDirectory;

        public GameAssetManager(string rootDirectory = "Content", string packageDirectory = "Packages")
        {
            RootDirectory = rootDirectory;
            _packageDirectory = packageDirectory;
        }

        public string RootDirectory { get; private set; }

        public string PackageRoot => Path.Combine(RootDirectory, _packageDirectory);

        /// <summary>
        /// A file path under the root for a game path written with either slash.
        /// </summary>
        public string GetFullPath(string path)
        {
            return Path.Combine(RootDirectory, path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Texture2D or a Texture2D subclass by texture name; any other type has no loader here and
        /// gives null (Spine skeleton data, for one, is not shipped).
        /// </summary>
        public virtual T Load<T>(string name) where T : class
        {
            if (typeof(Texture2D).IsAssignableFrom(typeof(T)))
            {
                return LoadTexture(name) as T;
            }
            Log.Error("GameAssetManager: no loader for {0} '{1}'", typeof(T).Name, name);
            return null;
        }

        /// <summary>
        /// The texture file for a cleaned texture name, or null when there is none.
        /// </summary>
        public virtual Texture2D LoadTexture(string name)
        {
            string basePath = GetFullPath(Path.Combine("Textures", name));
            foreach (string ext in s_textureExtensions)
            {
                string file = basePath + ext;
                if (File.Exists(file))
                {
                    using (Stream stream = File.OpenRead(file))
                    {
                        return Renderer.Instance.CreateTexture2D(stream);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Effect code in the layout platform effects read: vertex source length and UTF-8 bytes,
        /// then fragment source length and bytes. Null when either file is missing.
        /// </summary>
        public virtual byte[] LoadEffectCode(string name)
        {
            string vertexFile = GetFullPath(Path.Combine("Shaders", name + ".vert"));
            string fragmentFile = GetFullPath(Path.Combine("Shaders", name + ".frag"));
            if (!File.Exists(vertexFile) || !File.Exists(fragmentFile))
            {
                return null;
            }
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                foreach (string file in new[] { vertexFile, fragmentFile })
                {
                    byte[] source = File.ReadAllBytes(file);
                    writer.Write(source.Length);
                    writer.Write(source);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the package manifest NAME at start-up (the launch screen calls this for every
        /// manifest file), as a base package that may be missing.
        /// </summary>
        public void LoadManifestList(string manifestName)
        {
            LoadManifest(manifestName, PackageGroup.Base, false);
        }

        public void LoadManifest(string packageName, PackageGroup group, bool required)
        {
            string file = Path.Combine(PackageRoot, packageName + ".pkg_manifest");
            if (!File.Exists(file))
            {
                if (required)
                {
                    Log.Error("Missing package manifest {0}", file);
                }
                return;
            }
            List<string> textures;
            try
            {
                textures = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(file)) ?? new List<string>();
            }
            catch (JsonException e)
            {
                Log.Error("Bad package manifest {0}: {1}", file, e.Message);
                return;
            }
            lock (_manifests)
            {
                _manifests[packageName] = textures;
            }
        }

        /// <summary>
        /// Loads the package's textures on the calling thread (callers run this from load tasks).
        /// </summary>
        public void LoadPackageAsync(string packageName, PackageGroup group, Action onLoaded = null, bool required = true)
        {
            List<string> textures;
            lock (_manifests)
            {
                if (!_manifests.TryGetValue(packageName, out textures))
                {
                    textures = null;
                }
            }
            if (textures != null)
            {
                foreach (string texture in textures)
                {
                    AssetManager.GetTexture(texture);
                }
            }
            onLoaded?.Invoke();
        }

        /// <summary>
        /// Packages load synchronously, so everything queued is already in.
        /// </summary>
        public void FinishLoading()
        {
        }

        /// <summary>
        /// Nothing to drop: a package's textures stay cached, since other packages may share them.
        /// </summary>
        public void UnloadPackage(string packageName)
        {
        }

        /// <summary>
        /// Movie atlases need the Bink runtime, which is not available; no movie is registered.
        /// </summary>
        public ReadStatus ReadBinkAtlas(Stream stream, out float fps)
        {
            fps = 0f;
            return stream == null ? ReadStatus.NotFound : ReadStatus.Invalid;
        }

        public void ReadBink(string packageName, float fps)
        {
            Log.Info("Movie {0} skipped: no movie playback", packageName);
        }
    }
}
