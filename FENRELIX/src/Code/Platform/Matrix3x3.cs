namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// A 3x3 matrix for mat3 shader uniforms, stored row by row like Matrix.
    /// </summary>
    public struct Matrix3x3
    {
        public float M11, M12, M13;
        public float M21, M22, M23;
        public float M31, M32, M33;

        /// <summary>
        /// The nine values in the same order as Matrix.ToFloatArray: M11, M12, M13, M21, ...
        /// </summary>
        public float[] ToFloatArray()
        {
            return new float[] { M11, M12, M13, M21, M22, M23, M31, M32, M33 };
        }
    }
}
