/*
 * Setter for one shader uniform. Overloads take matrices, floats and 2-, 3- and 4-component
 * vectors, singly or as arrays, plus unsafe pointer forms with counts; ArrayCount reports its
 * array size.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Platform
{
    public interface IPlatformEffectParameter
    {
        int ArrayCount { get; }

        void SetValue(Matrix value);

        unsafe void SetValue(Matrix* value, int count);

        void SetValue(Matrix3x3 value);

        void SetValue(float value);

        void SetValue(float[] value);

        unsafe void SetValue(float* value, int count);

        void SetValue(Vector2 value);

        void SetValue(Vector2[] value);

        void SetValue(Vector3 value);

        void SetValue(Vector3[] value);

        void SetValue(Vector4 value);

        void SetValue(Vector4[] value);

        unsafe void SetValue4(float* values, int vec4Count);
    }
}
