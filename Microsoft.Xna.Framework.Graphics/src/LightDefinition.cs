namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// One light as uploaded to the shaders: 36 floats (9 vec4). The first two vec4 are
    /// position (world x, y, height) with radius, and colour (r, g, b) with intensity; the other
    /// seven are uploaded as they are, for per-light data the engine and its shaders agree on.
    /// SpriteBatcher picks the lights of each batch by Position and Radius.
    /// </summary>
    public class LightDefinition
    {
        public const int FLOAT_COUNT = 36;

        public readonly float[] Data = new float[FLOAT_COUNT];

        /// <summary>
        /// A light with every value 0, which lights nothing.
        /// </summary>
        public static LightDefinition create()
        {
            return new LightDefinition();
        }

        /// <summary>
        /// World position: X and Y as in the draw calls, Z the height above the ground.
        /// </summary>
        public Vector3 Position
        {
            get { return new Vector3(Data[0], Data[1], Data[2]); }
            set
            {
                Data[0] = value.X;
                Data[1] = value.Y;
                Data[2] = value.Z;
            }
        }

        /// <summary>
        /// Distance in world units beyond which the light has no effect.
        /// </summary>
        public float Radius
        {
            get { return Data[3]; }
            set { Data[3] = value; }
        }

        public Vector3 Color
        {
            get { return new Vector3(Data[4], Data[5], Data[6]); }
            set
            {
                Data[4] = value.X;
                Data[5] = value.Y;
                Data[6] = value.Z;
            }
        }

        public float Intensity
        {
            get { return Data[7]; }
            set { Data[7] = value; }
        }
    }
}
