using System;
using System.Collections.Generic;
using System.Reflection;
using OpenTK.Graphics.OpenGL;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Shader attribute names and GL attribute formats of the VertexDefaultLit fields.
    /// </summary>
    public static class VertexField
    {
        /// <summary>
        /// Field name to attribute name and alternative name (null when there is none).
        /// </summary>
        private static readonly Dictionary<string, string[]> s_attribNames = new Dictionary<string, string[]>
        {
            { "Position", new[] { "a_position", null } },
            { "Normal", new[] { "a_normal", null } },
            { "TextureCoordinate", new[] { "a_texCoord", "a_texCoord0" } },
            { "TextureCoordinate2", new[] { "a_texCoord2", "a_texCoord1" } },
            { "TextureCoordinate3", new[] { "a_texCoord3", null } },
            { "Color", new[] { "a_color", null } },
            { "Material", new[] { "a_material", null } },
            { "Origin", new[] { "a_origin", null } },
            { "Parallax", new[] { "a_parallax", null } },
        };

        /// <summary>
        /// name is null for a field that has no attribute.
        /// </summary>
        public static void GetFieldAttribName(this FieldInfo field, out string name, out string altName)
        {
            string[] names;
            if (s_attribNames.TryGetValue(field.Name, out names))
            {
                name = names[0];
                altName = names[1];
            }
            else
            {
                name = null;
                altName = null;
            }
        }

        /// <summary>
        /// Component count and type by the field's type; Color is four normalized bytes.
        /// </summary>
        public static void GetFieldGLData(this FieldInfo field, out int size, out VertexAttribPointerType type, out bool normalize)
        {
            Type t = field.FieldType;
            normalize = false;
            type = VertexAttribPointerType.Float;
            if (t == typeof(Vector4))
                size = 4;
            else if (t == typeof(Vector3))
                size = 3;
            else if (t == typeof(Vector2))
                size = 2;
            else if (t == typeof(float))
                size = 1;
            else if (t == typeof(Color))
            {
                size = 4;
                type = VertexAttribPointerType.UnsignedByte;
                normalize = true;
            }
            else
                throw new NotSupportedException("No vertex attribute format for " + t);
        }
    }
}
