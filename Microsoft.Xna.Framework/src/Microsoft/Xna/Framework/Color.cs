using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A 32-bit RGBA colour, 8 bits a channel, packed into one uint with R in the lowest byte,
    /// then G, B and A (so in memory the bytes read R, G, B, A). Float inputs run 0..1 and map
    /// to 0..255.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint packedValue;

        /// <summary>
        /// Each channel from 0..1, clamped and rounded to 0..255.
        /// </summary>
        public Color(float r, float g, float b, float a)
        {
            packedValue = Pack(ToByte(r), ToByte(g), ToByte(b), ToByte(a));
        }

        /// <summary>
        /// Opaque colour from 0..1 channels.
        /// </summary>
        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        /// <summary>
        /// Each channel from 0..255, clamped to that range.
        /// </summary>
        public Color(int r, int g, int b, int a)
        {
            packedValue = Pack(ClampByte(r), ClampByte(g), ClampByte(b), ClampByte(a));
        }

        /// <summary>
        /// Opaque colour from 0..255 channels.
        /// </summary>
        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        /// <summary>
        /// X, Y, Z as red, green, blue in 0..1; opaque.
        /// </summary>
        public Color(Vector3 vector)
            : this(vector.X, vector.Y, vector.Z, 1f)
        {
        }

        /// <summary>
        /// X, Y, Z, W as red, green, blue, alpha in 0..1.
        /// </summary>
        public Color(Vector4 vector)
            : this(vector.X, vector.Y, vector.Z, vector.W)
        {
        }

        /// <summary>
        /// The red, green and blue of color with a new alpha in 0..1, so (Color.Pink, 0.5f)
        /// gives alpha 128.
        /// </summary>
        public Color(Color color, float alpha)
        {
            packedValue = (color.packedValue & 0x00FFFFFFu) | ((uint)ToByte(alpha) << 24);
        }

        /// <summary>
        /// The same four channels as a Windows Forms / GDI+ colour.
        /// </summary>
        public Color(System.Drawing.Color color)
        {
            packedValue = Pack(color.R, color.G, color.B, color.A);
        }

        public byte R
        {
            get { return (byte)packedValue; }
            set { packedValue = (packedValue & 0xFFFFFF00u) | value; }
        }

        public byte G
        {
            get { return (byte)(packedValue >> 8); }
            set { packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)(packedValue >> 16); }
            set { packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        }

        public byte A
        {
            get { return (byte)(packedValue >> 24); }
            set { packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        }

        /// <summary>
        /// All four channels as one uint: A in the top byte, then B, G, and R in the lowest.
        /// </summary>
        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        /// <summary>
        /// Red, green, blue as 0..1 (255 gives 1).
        /// </summary>
        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        /// <summary>
        /// Red, green, blue, alpha as 0..1.
        /// </summary>
        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        /// <summary>
        /// The same four channels as a Windows Forms / GDI+ colour.
        /// </summary>
        public System.Drawing.Color ToSystemColor()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

        /// <summary>
        /// Black with alpha 0.
        /// </summary>
        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }

        /// <summary>
        /// Black with alpha 0, the same as Transparent.
        /// </summary>
        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }

        /// <summary>
        /// White with alpha 0.
        /// </summary>
        public static Color TransparentWhite { get { return new Color(255, 255, 255, 0); } }

        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color BlueViolet { get { return new Color(138, 43, 226, 255); } }
        public static Color Cyan { get { return new Color(0, 255, 255, 255); } }
        public static Color DimGray { get { return new Color(105, 105, 105, 255); } }
        public static Color Gold { get { return new Color(255, 215, 0, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47, 255); } }
        public static Color HotPink { get { return new Color(255, 105, 180, 255); } }
        public static Color LightBlue { get { return new Color(173, 216, 230, 255); } }
        public static Color MediumPurple { get { return new Color(147, 112, 219, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0, 255); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0, 255); } }
        public static Color PaleVioletRed { get { return new Color(219, 112, 147, 255); } }
        public static Color Pink { get { return new Color(255, 192, 203, 255); } }
        public static Color Purple { get { return new Color(128, 0, 128, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Turquoise { get { return new Color(64, 224, 208, 255); } }
        public static Color Violet { get { return new Color(238, 130, 238, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }

        public static bool operator ==(Color a, Color b)
        {
            return a.packedValue == b.packedValue;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.packedValue != b.packedValue;
        }

        public bool Equals(Color other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return (obj is Color) && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        /// <summary>
        /// "{R:255 G:0 B:0 A:255}".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }

        private static uint Pack(byte r, byte g, byte b, byte a)
        {
            return r | ((uint)g << 8) | ((uint)b << 16) | ((uint)a << 24);
        }

        private static byte ToByte(float value)
        {
            // NaN compares false both ways and ends up as 0.
            if (!(value > 0f))
                return 0;
            if (value >= 1f)
                return 255;
            return (byte)Math.Round(value * 255f);
        }

        private static byte ClampByte(int value)
        {
            if (value < 0)
                return 0;
            if (value > 255)
                return 255;
            return (byte)value;
        }
    }
}
