using System;
using System.Diagnostics;
using FENRELIX.Code.Platform;
using Microsoft.Xna.Framework;

namespace Game.Windows
{
	public sealed class OpenGLEffectParameter : IPlatformEffectParameter
	{

        private float[] valueCache;

        private bool[] cacheDirty;

        private int childCount;

        private int numOfElements;

        private int totalSize;

        /// <summary>
        /// The number of array elements for this parameter.
        /// If it is not an array, this will return 0
        /// Note that the count will change after the parameters are 
        /// linked to the shader, since we don't know how many elements the
        /// uniforms actually use until that time.
        /// </summary>
        public int ArrayCount
        {
            get { return numOfElements; }
        }

        public string Name { get; private set; }

        /// <summary>
        /// Create a new parameter based off of a uniform name, number of elements,
        /// and total size of the data. This is used to connect the parameter
        /// to a specific shader attribute later.
        /// </summary>
        /// <param name="paramName">The name of the uniform</param>
        /// <param name="_numOfElements">The number of elements it uses</param>
        /// <param name="_childCount">The number of individual elements in an array it uses</param>
        /// <param name="_totalSize">The total size of the data (in bytes)</param>
        public OpenGLEffectParameter(string paramName, int _numOfElements, int _childCount, int _totalSize)
        {
            numOfElements = _numOfElements;
            childCount  = _childCount;
            totalSize = _totalSize;
            Name = paramName;
        }

        /// <summary>
        /// Marks every child parameter value cache as dirty,
        /// requiring a shader link prior to rendering.
        /// </summary>
        public void DirtyCache()
        {
            for (int i = 0; i < childCount; i++)
            {
                cacheDirty[i] = true;
            }
        }

        /// <summary>
        /// Marks the specified child parameter as clean.
        /// </summary>
        /// <param name="i">Index of the child parameter.</param>
        private void CleanCache(int i)
        {
            cacheDirty[i] = false;
        }

        /// <summary>
        /// Increases the size of the value cache, if needed
        /// to store additional values for non-array types.
        /// </summary>
        /// <param name="_numOfElements">Number of elements.</param>
        /// <param name="_totalSize">Total size.</param>
        public void ApplyNextChildData(int _numOfElements, int _totalSize)
        {
            // Sizes only grow, so the cache fits the largest child. For example, (2, 32) followed
            // by (4, 16) leaves 4 elements and a total of 32.
            if (_numOfElements > numOfElements)
                numOfElements = _numOfElements;
            if (_totalSize > totalSize)
                totalSize = _totalSize;
        }

        /// <summary>
        /// Writes the values cached in this parameter to the actual
        /// shader uniform location, if the value has been dirtied
        /// since the last shader link.
        /// </summary>
        /// <param name="parameter">The shader parameter to write the values to.</param>
        internal void ApplyToParameter(OpenGLEffectParameterImpl parameter)
        {
            // UberParam indexes the per-child flags, so it must be below childCount. Each child is
            // flushed once per change, and only its own flag is cleared.
            if (parameter != null && cacheDirty[parameter.UberParam])
            {
                parameter.ApplyValues(valueCache);
                CleanCache(parameter.UberParam);
            }
        }

        /// <summary>
        /// Allocates memory for the value cache after the
        /// array sizes have been set.
        /// </summary>
        public void PostInit()
        {
            // Must run after every ApplyNextChildData call, because both arrays are sized from the
            // final counts. Calling it again discards cached values. Any SetValue or
            // ApplyToParameter before this point hits null arrays.
            cacheDirty = new bool[childCount];
            // The cache holds totalSize floats, one per unit of totalSize.
            valueCache = new float[totalSize];
            for (int i = 0; i < totalSize; i++)
                valueCache[i] = 0;
            // Marks every child dirty so the initial zeros are uploaded on each child's first
            // apply.
            DirtyCache();
        }

        /// <summary>
        /// Writes a new matrix to the parameter value cache,
        /// and marks it dirty for shader linkage.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(Matrix value)
        {
            // Store the matrix directly into the value cache
            SetValue(Matrix.ToFloatArray(value));
        }

        /// <summary>
        /// Writes count matrices (16 floats each) to the parameter value cache.
        /// </summary>
        public unsafe void SetValue(Matrix* value, int count)
        {
            SetValue((float*)value, count * 16);
        }

        /// <summary>
        /// Writes a new 3x3 matrix to the parameter value cache,
        /// and marks it dirty for shader linkage.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(Matrix3x3 value)
        {
            // Store the matrix directly into the value cache
            SetValue(value.ToFloatArray());
        }

        /// <summary>
        /// Writes a new value to the parameter value cache,
        /// and marks it dirty for shader linkage.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(float value)
        {
            Debug.Assert(valueCache.Length == 1);

            // A float write always dirties the cache, even when the value is unchanged.
            valueCache[0] = value;

            DirtyCache();
        }

        /// <summary>
        /// Writes new values to the parameter value cache,
        /// and marks it dirty for shader linkage, if they're
        /// different.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(float[] value)
        {
            Debug.Assert(value.Length == valueCache.Length);

            // Here dirty stays true while every value matches. It turns false on the first
            // difference, which is what triggers DirtyCache below.
            bool dirty = true;

            for (int i = 0; i < value.Length; i++)
            {
                float v = value[i] - valueCache[i];
                // Differences of 0.0001 or less do not dirty the cache, but the new values are
                // still copied, so small steps can drift without an upload. For example, 1.0 to
                // 1.00005 to 1.0001 never marks the cache dirty.
                if (Math.Abs(v) > 0.0001)
                {
                    dirty = false;
                    break;
                }
            }

            if (!dirty)
            {
                DirtyCache();
            }

            // Just copy it
            value.CopyTo(valueCache, 0);
        }

        /// <summary>
        /// Writes new values to the parameter value cache,
        /// and marks it dirty for shader linkage, if they're
        /// different.
        /// </summary>
        /// <param name="value">Value pointer.</param>
        /// <param name="count">The number of values being set</param>
        public unsafe void SetValue(float* value, int count)
        {
            Debug.Assert(count == valueCache.Length);

            bool dirty = true;

            for (int i=0; i<count; i++)
            {
                // Comparison here is exact, with no tolerance, unlike the float array overload.
                dirty &= (value[i] == valueCache[i]);
                valueCache[i] = value[i];
            }

            if (!dirty)
            {
                DirtyCache();
            }
        }

        /// <summary>
        /// Writes new values to the parameter value cache,
        /// and marks it dirty for shader linkage, if they're
        /// different.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(Vector2 value)
        {
            Debug.Assert(valueCache.Length == 2);

            // Exact comparison, so a NaN component never matches and always dirties the cache.
            bool dirty = (value.X == valueCache[0] && value.Y == valueCache[1]);
            if (!dirty)
            {
                valueCache[0] = value.X;
                valueCache[1] = value.Y;
                DirtyCache();
            }

        }

        /// <summary>
        /// Writes new values to the parameter value cache,
        /// and marks it dirty for shader linkage, if they're
        /// different.
        /// </summary>
        /// <param name="value">Value.</param>
        public unsafe void SetValue(Vector2[] value)
        {
            Debug.Assert(valueCache.Length == value.Length * 2);
            
            bool dirty = true;

            // The array must hold at least one element, because value[0] is taken to pin it. Its
            // vectors are read as one packed run of X,Y floats.
            fixed (float* ptr = &value[0].X)
            {
                float* p = ptr;
                for (int i = 0; i<valueCache.Length; i++, p++)
                {
                    dirty &= (valueCache[i] == *p);
                    valueCache[i] = *p;
                }
            }
            if (!dirty)
            {
                DirtyCache();
            }
        }

        /// <summary>
        /// Writes a new value to the parameter value cache,
        /// and marks it dirty for shader linkage.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(Vector3 value)
        {
            Debug.Assert(valueCache.Length == 3);

            bool dirty = (value.X == valueCache[0] && value.Y == valueCache[1] && value.Z == valueCache[2]);
            if (!dirty)
            {
                valueCache[0] = value.X;
                valueCache[1] = value.Y;
                valueCache[2] = value.Z;
                DirtyCache();
            }
        }

        /// <summary>
        /// Writes new values to the parameter value cache,
        /// and marks it dirty for shader linkage, if they're
        /// different.
        /// </summary>
        /// <param name="value">Value.</param>
        public unsafe void SetValue(Vector3[] value)
        {
            Debug.Assert(valueCache.Length == value.Length * 3);

            // Pin the memory
            fixed(float* a = &value[0].X)
            {
                // Reads valueCache.Length floats starting at the first X, so the vectors are
                // treated as contiguous X,Y,Z triples. The length check above applies only in
                // debug builds.
                SetValue(a, valueCache.Length);
            }
            
            
        }

        /// <summary>
        /// Writes a new value to the parameter value cache,
        /// and marks it dirty for shader linkage.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetValue(Vector4 value)
        {
            Debug.Assert(valueCache.Length == 4);

            bool dirty = (value.X == valueCache[0] && value.Y == valueCache[1] && value.Z == valueCache[2] && value.W == valueCache[3]);
            if (!dirty)
            {
                valueCache[0] = value.X;
                valueCache[1] = value.Y;
                valueCache[2] = value.Z;
                valueCache[3] = value.W;
                DirtyCache();
            }
        }

        /// <summary>
        /// Writes new values to the parameter value cache,
        /// and marks it dirty for shader linkage, if they're
        /// different.
        /// </summary>
        /// <param name="value">Value.</param>
        public unsafe void SetValue(Vector4[] value)
        {
            Debug.Assert(valueCache.Length == value.Length * 4);

            fixed (float* a = &value[0].X)
            {
                // Reads valueCache.Length floats as contiguous X,Y,Z,W groups. For example, 3
                // vectors give 12 floats.
                SetValue(a, valueCache.Length);
            }
        }

		
        /// <summary>
		/// Sets a value in the value cache as a vector4 type
        /// </summary>
        /// <param name="values">the x,y,z,w values, cast as a float pointer</param>
        /// <param name="vec4Count">the number of vector4's in the array</param>
		public unsafe void SetValue4(float* values, int vec4Count)
        {
            // For example, 3 vectors become 12 floats, and that count must equal the cache length.
            SetValue(values, vec4Count * 4);
        }

    }
}
