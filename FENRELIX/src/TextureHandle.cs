using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Index of an entry in TextureHandleManager; 0 is the null handle. Cheap to copy and safe to
    /// keep across texture reloads, since the entry is changed in place.
    /// </summary>
    public struct TextureHandle : System.IEquatable<TextureHandle>
    {
        public static readonly TextureHandle NULL = new TextureHandle(0);

        public readonly int Index;

        public TextureHandle(int index)
        {
            Index = index;
        }

        public bool IsNull => Index == 0;

        /// <summary>
        /// The entry, or null for the null handle.
        /// </summary>
        public TextureAtlasEntry Atlas => TextureHandleManager.Get(this);

        public Texture2D Texture => Atlas?.Texture;

        /// <summary>
        /// Size of the image the handle stands for, in authored pixels.
        /// </summary>
        public int Width => IsNull ? 0 : (int)(Atlas.Rect.Width * Atlas.ScaleRatio.X);

        public int Height => IsNull ? 0 : (int)(Atlas.Rect.Height * Atlas.ScaleRatio.Y);

        public Microsoft.Xna.Framework.Vector2 getCenter() => new Microsoft.Xna.Framework.Vector2(Width / 2f, Height / 2f);

        /// <summary>
        /// Next texture of the same root name (normal map, mask, movie frame), or NULL.
        /// </summary>
        public TextureHandle Sibling => IsNull ? NULL : Atlas.Sibling;

        public SiblingTextureType Type => IsNull ? SiblingTextureType.None : Atlas.Type;

        public bool Equals(TextureHandle other) => Index == other.Index;

        public override bool Equals(object obj) => obj is TextureHandle && Equals((TextureHandle)obj);

        public override int GetHashCode() => Index;

        public static bool operator ==(TextureHandle a, TextureHandle b) => a.Index == b.Index;

        public static bool operator !=(TextureHandle a, TextureHandle b) => a.Index != b.Index;

        public override string ToString() => IsNull ? "NULL" : Atlas.Name;
    }
}
