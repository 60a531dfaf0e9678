/*
 * Defines a 4x4 float matrix value type with builders for X rotation, scale and translation, a
 * full product, exact field-wise equality and a hash over all sixteen fields. Each builder copies
 * the identity and overwrites only the entries it needs. ToFloatArray yields the fields in
 * declaration order, and GetHashCode walks that array.
 */
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A 4x4 float matrix for row vectors (v * M), fields M11..M44 laid out row by row. The
    /// translation sits in M41, M42, M43. a * b applies a first, then b.
    /// </summary>
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        /// <summary>
        /// Public mutable fields in a struct: assigning a Matrix copies all sixteen floats.
        /// </summary>
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// Kept private: the Identity getter returns a copy of this struct, so callers cannot alter
        /// the shared value.
        /// </summary>
        private static readonly Matrix identity = new Matrix(
            1f, 0f, 0f, 0f,
            0f, 1f, 0f, 0f,
            0f, 0f, 1f, 0f,
            0f, 0f, 0f, 1f);

        public static Matrix Identity { get { return identity; } }

        public Matrix(
            float m11, float m12, float m13, float m14,
            float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34,
            float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        /// <summary>
        /// Turns about the X axis by radians; with a positive angle Y goes toward Z.
        /// </summary>
        public static Matrix CreateRotationX(float radians)
        {
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            // At pi/2 the cosine is about 0 and the sine 1, so M23 = 1 and M32 = -1. The row
            // vector (0, 1, 0, 0) times the result is row 2, (0, 0, 1, 0), so Y has turned into Z.
            Matrix result = identity;
            result.M22 = cos;
            result.M23 = sin;
            result.M32 = -sin;
            result.M33 = cos;
            return result;
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            // Only the diagonal changes; the translation row stays 0, 0, 0, 1.
            Matrix result = identity;
            result.M11 = xScale;
            result.M22 = yScale;
            result.M33 = zScale;
            return result;
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            Matrix result = identity;
            // Translation acts only on vectors with w = 1: (1, 1, 1, 1) moved by (3, 4, 5) becomes
            // (4, 5, 6, 1), while a direction with w = 0 is unchanged.
            result.M41 = xPosition;
            result.M42 = yPosition;
            result.M43 = zPosition;
            return result;
        }

        /// <summary>
        /// The 16 fields in memory order: M11, M12, M13, M14, M21, ... M44.
        /// </summary>
        public static float[] ToFloatArray(Matrix matrix)
        {
            // A new array is allocated on every call, including each call from GetHashCode.
            return new float[]
            {
                matrix.M11, matrix.M12, matrix.M13, matrix.M14,
                matrix.M21, matrix.M22, matrix.M23, matrix.M24,
                matrix.M31, matrix.M32, matrix.M33, matrix.M34,
                matrix.M41, matrix.M42, matrix.M43, matrix.M44,
            };
        }

        /// <summary>
        /// Row-by-column product: transforming by the result is transforming by matrix1, then
        /// by matrix2.
        /// </summary>
        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            // Every field of r is assigned before the return, as C# requires for a local struct.
            // Each entry is a row of matrix1 dotted with a column of matrix2: CreateScale(2, 2, 2)
            // * CreateTranslation(1, 0, 0) has M11 = 2 and M41 = 1, so x = 1 goes to 1 * 2 + 1 =
            // 3.
            Matrix r;
            r.M11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31 + matrix1.M14 * matrix2.M41;
            r.M12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32 + matrix1.M14 * matrix2.M42;
            r.M13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33 + matrix1.M14 * matrix2.M43;
            r.M14 = matrix1.M11 * matrix2.M14 + matrix1.M12 * matrix2.M24 + matrix1.M13 * matrix2.M34 + matrix1.M14 * matrix2.M44;

            r.M21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31 + matrix1.M24 * matrix2.M41;
            r.M22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32 + matrix1.M24 * matrix2.M42;
            r.M23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33 + matrix1.M24 * matrix2.M43;
            r.M24 = matrix1.M21 * matrix2.M14 + matrix1.M22 * matrix2.M24 + matrix1.M23 * matrix2.M34 + matrix1.M24 * matrix2.M44;

            r.M31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31 + matrix1.M34 * matrix2.M41;
            r.M32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32 + matrix1.M34 * matrix2.M42;
            r.M33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33 + matrix1.M34 * matrix2.M43;
            r.M34 = matrix1.M31 * matrix2.M14 + matrix1.M32 * matrix2.M24 + matrix1.M33 * matrix2.M34 + matrix1.M34 * matrix2.M44;

            r.M41 = matrix1.M41 * matrix2.M11 + matrix1.M42 * matrix2.M21 + matrix1.M43 * matrix2.M31 + matrix1.M44 * matrix2.M41;
            r.M42 = matrix1.M41 * matrix2.M12 + matrix1.M42 * matrix2.M22 + matrix1.M43 * matrix2.M32 + matrix1.M44 * matrix2.M42;
            r.M43 = matrix1.M41 * matrix2.M13 + matrix1.M42 * matrix2.M23 + matrix1.M43 * matrix2.M33 + matrix1.M44 * matrix2.M43;
            r.M44 = matrix1.M41 * matrix2.M14 + matrix1.M42 * matrix2.M24 + matrix1.M43 * matrix2.M34 + matrix1.M44 * matrix2.M44;
            return r;
        }

        public static bool operator ==(Matrix matrix1, Matrix matrix2)
        {
            // Exact float comparison with no tolerance. A NaN in any field makes a matrix unequal
            // even to itself.
            return matrix1.M11 == matrix2.M11 && matrix1.M12 == matrix2.M12 && matrix1.M13 == matrix2.M13 && matrix1.M14 == matrix2.M14
                && matrix1.M21 == matrix2.M21 && matrix1.M22 == matrix2.M22 && matrix1.M23 == matrix2.M23 && matrix1.M24 == matrix2.M24
                && matrix1.M31 == matrix2.M31 && matrix1.M32 == matrix2.M32 && matrix1.M33 == matrix2.M33 && matrix1.M34 == matrix2.M34
                && matrix1.M41 == matrix2.M41 && matrix1.M42 == matrix2.M42 && matrix1.M43 == matrix2.M43 && matrix1.M44 == matrix2.M44;
        }

        public static bool operator !=(Matrix matrix1, Matrix matrix2)
        {
            return !(matrix1 == matrix2);
        }

        public bool Equals(Matrix other)
        {
            // Both Equals overloads defer to ==, so all three agree. Equals(object) is false for
            // null or for any other type.
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return (obj is Matrix) && this == (Matrix)obj;
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by 397 and xors in the next field's hash, so
            // swapping two fields usually changes the result. Overflow wraps in the default
            // unchecked context.
            int hash = 0;
            foreach (float f in ToFloatArray(this))
                hash = (hash * 397) ^ f.GetHashCode();
            return hash;
        }
    }
}
