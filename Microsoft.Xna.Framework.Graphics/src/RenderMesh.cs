using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The vertices and triangles of one draw, ready for SpriteBatcher to copy into its batch.
    /// Positions are in render world space (see SpriteBatchBase.CalcPositionInRenderWorldSpace),
    /// laid out by MeshType; triangles wind clockwise on screen. Meshes are pooled
    /// (RenderMeshManager), so every Set rewrites all of the state.
    /// </summary>
    public class RenderMesh
    {
        /// <summary>
        /// Corners are TL, TR, BL, BR; these two triangles run clockwise on screen.
        /// </summary>
        private static readonly ushort[] s_quadIndices = { 0, 1, 3, 0, 3, 2 };

        private static readonly Vector3 s_normalFlat = new Vector3(0f, 0f, -1f);
        private static readonly Vector3 s_normalBillboard = new Vector3(0f, 1f, 0f);
        private static readonly Vector3 s_normalFacing = new Vector3(0f, (float)Math.Cos(SpriteBatchBase.CAM_ANGLE), -(float)Math.Sin(SpriteBatchBase.CAM_ANGLE));

        public VertexDefaultLit[] Vertices = new VertexDefaultLit[4];
        public int VertexCount;
        /// <summary>
        /// Triangle list indices into Vertices.
        /// </summary>
        public ushort[] Indices = new ushort[6];
        public int IndexCount;

        public int TextureID;
        public int Texture2ID;
        public bool ScreenSpace;
        public bool IsString;
        /// <summary>
        /// Whether the depth pre-pass draws this mesh; Set clears it.
        /// </summary>
        public bool UseForZPass;
        /// <summary>
        /// World X, Y centre and radius of the drawn area, for picking the lights of the mesh.
        /// </summary>
        public Vector2 Center;
        public float Radius;

        #region Set overloads

        public void Set(Texture2D texture, Vector3 position, Rectangle? sourceRectangle, Color color,
                        float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect,
                        RenderMeshType meshType, bool screenSpace, float parallax, Material material = null, bool isString = false, float yOffset = 0,
                        Texture2D texture2 = null, Rectangle? source2Rectangle = null, Vector4? postRotate = null)
        {
            Rectangle source = SourceOf(texture, sourceRectangle);
            Vector2 size = new Vector2(source.Width * scale.X, source.Height * scale.Y);
            SetQuad(texture, position, source, color, rotation, origin * scale, size, effect, meshType, screenSpace, parallax, material, isString, yOffset, texture2, source2Rectangle, postRotate);
        }

        public void Set(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
                        float rotation, Vector2 origin, Vector2 scale, SpriteEffects effect,
                        RenderMeshType meshType, bool screenSpace, float parallax, Material material = null, bool isString = false, float yOffset = 0,
                        Texture2D texture2 = null, Rectangle? source2Rectangle = null)
        {
            Set(texture, new Vector3(position, 0f), sourceRectangle, color, rotation, origin, scale, effect, meshType, screenSpace, parallax, material, isString, yOffset, texture2, source2Rectangle);
        }

        /// <summary>
        /// origin is in source texels, as for the position overloads, and is scaled with the
        /// rectangle.
        /// </summary>
        public void Set(Texture2D texture, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color,
                        float rotation, Vector2 origin, SpriteEffects effect, RenderMeshType meshType, bool screenSpace, float parallax, Material material = null, float yOffset = 0)
        {
            Rectangle source = SourceOf(texture, sourceRectangle);
            Vector2 size = new Vector2(destinationRectangle.Width, destinationRectangle.Height);
            Vector2 originScale = new Vector2(
                source.Width != 0 ? size.X / source.Width : 1f,
                source.Height != 0 ? size.Y / source.Height : 1f);
            SetQuad(texture, new Vector3(destinationRectangle.X, destinationRectangle.Y, 0f), source, color, rotation, origin * originScale, size, effect, meshType, screenSpace, parallax, material, false, yOffset, null, null, null);
        }

        /// <summary>
        /// A filled polygon lying on the ground, its points turned by rotation about origin and
        /// triangulated as a fan from the first point (so it must be convex). The texture is
        /// stretched over the polygon's bounding box.
        /// </summary>
        public void Set(List<Vector2> verticies, Texture2D texture, Color color, float rotation, Vector2 origin, bool screenSpace)
        {
            int count = verticies.Count;
            if (count < 3)
            {
                Begin(0, 0, texture, null, screenSpace, false);
                return;
            }
            Begin(count, (count - 2) * 3, texture, null, screenSpace, false);

            float cos = (float)Math.Cos(rotation);
            float sin = (float)Math.Sin(rotation);
            Vector2 min = verticies[0];
            Vector2 max = verticies[0];
            Vector2 sum = Vector2.Zero;
            Vector2[] points = new Vector2[count];
            float area = 0f;
            for (int i = 0; i < count; i++)
            {
                Vector2 v = verticies[i];
                Vector2 next = verticies[(i + 1) % count];
                // Positive with Y down means clockwise on screen.
                area += v.X * next.Y - next.X * v.Y;
                min = new Vector2(Math.Min(min.X, v.X), Math.Min(min.Y, v.Y));
                max = new Vector2(Math.Max(max.X, v.X), Math.Max(max.Y, v.Y));

                Vector2 d = v - origin;
                points[i] = origin + new Vector2(d.X * cos - d.Y * sin, d.X * sin + d.Y * cos);
                sum += points[i];
            }

            Center = sum / count;
            Radius = 0f;
            Vector2 extent = max - min;
            Vector3 material = MaterialVector(null);
            for (int i = 0; i < count; i++)
            {
                Vector2 uv = new Vector2(
                    extent.X != 0f ? (verticies[i].X - min.X) / extent.X : 0f,
                    extent.Y != 0f ? (verticies[i].Y - min.Y) / extent.Y : 0f);
                Vector3 p = SpriteBatchBase.CalcPositionInRenderWorldSpace(new Vector3(points[i], 0f));
                Vertices[i] = new VertexDefaultLit
                {
                    Position = new Vector4(p, 1f),
                    Normal = s_normalFlat,
                    TextureCoordinate = uv,
                    TextureCoordinate2 = uv,
                    TextureCoordinate3 = uv,
                    Color = color,
                    Material = material,
                    Origin = origin,
                    Parallax = 1f,
                };
                Radius = Math.Max(Radius, Vector2.Distance(points[i], Center));
            }

            int k = 0;
            for (int i = 1; i < count - 1; i++)
            {
                Indices[k++] = 0;
                Indices[k++] = (ushort)(area >= 0f ? i : i + 1);
                Indices[k++] = (ushort)(area >= 0f ? i + 1 : i);
            }
        }

        public void Set(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Set(texture, position, sourceRectangle, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, RenderMeshType.SimpleQuad, false, 1f);
        }

        public void Set(Texture2D texture, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Set(texture, destinationRectangle, sourceRectangle, color, 0f, Vector2.Zero, SpriteEffects.None, RenderMeshType.SimpleQuad, false, 1f);
        }

        public void Set(Texture2D texture, Vector2 position, Color color)
        {
            Set(texture, position, null, color);
        }

        public void Set(Texture2D texture, RectangleF rectangle, Color color)
        {
            Set(texture, rectangle, null, color);
        }

        /// <summary>
        /// The whole texture over a rectangle in screen pixels.
        /// </summary>
        public void Set2D(Texture2D texture, Rectangle rectangle, Color color)
        {
            Set(texture, rectangle.ToRectangleF(), null, color, 0f, Vector2.Zero, SpriteEffects.None, RenderMeshType.SimpleQuad, true, 1f);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// position is where origin (already scaled, in pixels) lands; size is the drawn size.
        /// yOffset moves the point the mesh takes its depth from yOffset pixels down the screen
        /// without moving the image: the anchor goes down by yOffset on the ground and up by as
        /// much in height. postRotate (X, Y the first row, Z, W the second) turns the rotated
        /// corner offsets on screen, e.g. to squash or skew the sprite.
        /// </summary>
        private void SetQuad(Texture2D texture, Vector3 position, Rectangle source, Color color, float rotation,
                             Vector2 origin, Vector2 size, SpriteEffects effect, RenderMeshType meshType, bool screenSpace,
                             float parallax, Material material, bool isString, float yOffset, Texture2D texture2, Rectangle? source2Rectangle,
                             Vector4? postRotate)
        {
            Begin(4, 6, texture, texture2, screenSpace, isString);
            Array.Copy(s_quadIndices, Indices, 6);

            Vector4 uv = TexCoordsOf(texture, source, effect);
            Vector4 uv2 = texture2 != null ? TexCoordsOf(texture2, SourceOf(texture2, source2Rectangle), effect) : uv;

            float cos = (float)Math.Cos(rotation);
            float sin = (float)Math.Sin(rotation);
            Vector3 anchor = SpriteBatchBase.CalcPositionInRenderWorldSpace(
                new Vector3(position.X, position.Y + yOffset, position.Z + yOffset * SpriteBatchBase.INV_COS_CAM_ANGLE));
            Vector3 normal = NormalOf(meshType);
            Vector3 materialVector = MaterialVector(material);
            Vector2 placedAt = new Vector2(position.X, position.Y);

            for (int i = 0; i < 4; i++)
            {
                int cx = i & 1;
                int cy = i >> 1;
                float lx = cx * size.X - origin.X;
                float ly = cy * size.Y - origin.Y;
                // Turned about the origin point, clockwise on screen for a positive rotation.
                float dx = lx * cos - ly * sin;
                float dy = lx * sin + ly * cos;
                if (postRotate.HasValue)
                {
                    Vector4 m = postRotate.Value;
                    float tx = m.X * dx + m.Y * dy;
                    dy = m.Z * dx + m.W * dy;
                    dx = tx;
                }
                Vector3 p = anchor + OffsetOf(meshType, dx, dy);

                Vertices[i] = new VertexDefaultLit
                {
                    Position = new Vector4(p, 1f),
                    Normal = normal,
                    TextureCoordinate = new Vector2(cx == 0 ? uv.X : uv.Z, cy == 0 ? uv.Y : uv.W),
                    TextureCoordinate2 = new Vector2(cx == 0 ? uv2.X : uv2.Z, cy == 0 ? uv2.Y : uv2.W),
                    TextureCoordinate3 = new Vector2(cx, cy),
                    Color = color,
                    Material = materialVector,
                    Origin = placedAt,
                    Parallax = parallax,
                };
            }

            float hx = size.X * 0.5f - origin.X;
            float hy = size.Y * 0.5f - origin.Y;
            Center = placedAt + new Vector2(hx * cos - hy * sin, hx * sin + hy * cos);
            Radius = size.Length() * 0.5f;
        }

        private void Begin(int vertexCount, int indexCount, Texture2D texture, Texture2D texture2, bool screenSpace, bool isString)
        {
            if (Vertices.Length < vertexCount)
                Vertices = new VertexDefaultLit[vertexCount];
            if (Indices.Length < indexCount)
                Indices = new ushort[indexCount];
            VertexCount = vertexCount;
            IndexCount = indexCount;

            TextureID = texture != null ? texture.ID : 0;
            Texture2ID = texture2 != null ? texture2.ID : 0;
            ScreenSpace = screenSpace;
            IsString = isString;
            UseForZPass = false;
        }

        /// <summary>
        /// The whole texture when no source is given (a 1x1 unit square without a texture).
        /// </summary>
        private static Rectangle SourceOf(Texture2D texture, Rectangle? sourceRectangle)
        {
            if (sourceRectangle.HasValue)
                return sourceRectangle.Value;
            return texture != null ? new Rectangle(0, 0, texture.Width, texture.Height) : new Rectangle(0, 0, 1, 1);
        }

        /// <summary>
        /// Left, top, right, bottom texture coordinates of source, swapped by the flips.
        /// </summary>
        private static Vector4 TexCoordsOf(Texture2D texture, Rectangle source, SpriteEffects effect)
        {
            float ratioX = texture != null ? 1f / texture.Width : 1f;
            float ratioY = texture != null ? 1f / texture.Height : 1f;
            float left = source.Left * ratioX;
            float right = source.Right * ratioX;
            float top = source.Top * ratioY;
            float bottom = source.Bottom * ratioY;
            if ((effect & SpriteEffects.FlipHorizontally) != 0)
            {
                float t = left;
                left = right;
                right = t;
            }
            if ((effect & SpriteEffects.FlipVertically) != 0)
            {
                float t = top;
                top = bottom;
                bottom = t;
            }
            return new Vector4(left, top, right, bottom);
        }

        /// <summary>
        /// Render world offset of a corner that is dx, dy pixels from the anchor on screen. With
        /// the camera tilted by CAM_ANGLE: on the ground a screen pixel down is a world unit of Y
        /// (2 render units); standing up it is INV_COS_CAM_ANGLE units of height; facing the
        /// camera it runs along the camera's up axis, which keeps the depth.
        /// </summary>
        private static Vector3 OffsetOf(RenderMeshType meshType, float dx, float dy)
        {
            switch (meshType)
            {
                case RenderMeshType.Flat:
                    return new Vector3(dx, dy * SpriteBatchBase.INV_SIN_CAM_ANGLE, 0f);
                case RenderMeshType.Billboard:
                    return new Vector3(dx, 0f, dy * SpriteBatchBase.INV_COS_CAM_ANGLE);
                default:
                    return new Vector3(dx, dy / SpriteBatchBase.INV_SIN_CAM_ANGLE, dy / SpriteBatchBase.INV_COS_CAM_ANGLE);
            }
        }

        private static Vector3 NormalOf(RenderMeshType meshType)
        {
            switch (meshType)
            {
                case RenderMeshType.Flat:
                    return s_normalFlat;
                case RenderMeshType.Billboard:
                    return s_normalBillboard;
                default:
                    return s_normalFacing;
            }
        }

        private static Vector3 MaterialVector(Material material)
        {
            Material m = material ?? Material.Default;
            return new Vector3(m.Ambient, m.Diffuse, m.Directionality);
        }

        #endregion
    }
}
