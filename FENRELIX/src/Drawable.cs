using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Valvanix.DataDef.AnimationDataDef;

namespace FENRELIX
{
    /// <summary>
    /// Everything one sprite draw needs. A value type: DrawManager.Draw copies it into the frame's
    /// render commands, so the caller may change or reuse it right after.
    /// </summary>
    public struct Drawable
    {
        public TextureHandle Texture;
        public Vector2 Location;
        public float LocationZ;
        /// <summary>
        /// Sort depth for the batch; larger draws later.
        /// </summary>
        public float W;
        public Vector2 Origin;
        public Rectangle? SourceRectangle;
        public Vector2 ScaleVector;
        /// <summary>
        /// Scale applied after rotation (e.g. to flatten a rotated sprite onto the ground).
        /// </summary>
        public Vector2 PostRotateScaleVector;
        public float Rotation;
        public float RotationZ;
        public float SquashStretchAngle;
        public float SquashStretchScale;
        public IsometricSkewType IsometricSkew;
        public SpriteEffects SpriteEffect;
        public float YOffset;
        public RenderMeshType MeshType;
        public Material Material;
        /// <summary>
        /// Ambient light override, 0..1; below zero the material's ambient is used.
        /// </summary>
        public float Ambient;
        public bool ScreenSpace;
        public float Parallax;
        public Color Color;
        public Vector3 Hsv;
        public DrawManager.Shader Shader;
        /// <summary>
        /// Index into RenderCommands.DrawableExts of this frame's shader values, or -1.
        /// </summary>
        public int DrawableExtIndex;
        /// <summary>
        /// Shader-specific payload, e.g. the mask entry for AlphaMask.
        /// </summary>
        public object Data;
        public DrawableHandle Handle;

        /// <summary>
        /// Uniform scale; reads the X scale.
        /// </summary>
        public float Scale
        {
            get { return ScaleVector.X; }
            set { ScaleVector = new Vector2(value, value); }
        }

        /// <summary>
        /// The values a fresh drawable starts from: white, unscaled, world space, no shader.
        /// </summary>
        public static Drawable Default => new Drawable
        {
            ScaleVector = Vector2.One,
            PostRotateScaleVector = Vector2.One,
            SquashStretchScale = 1f,
            MeshType = RenderMeshType.SpriteDrawable,
            Ambient = -1f,
            Parallax = 1f,
            Color = Color.White,
            DrawableExtIndex = -1,
        };
    }
}
