#region Using Statements
using System;
using System.Diagnostics;
using OpenTK.Graphics.OpenGL;
#endregion

namespace Microsoft.Xna.Framework.Graphics
{
	public static class OpenGLStateManager
	{
		#region Vertex/Pixel Shader Programs

		private static Int32 _program = -1;

		public static void UseProgram(int program)
		{
			if (_program == program)
				return;

			if (program == 0)
				return;

			GL.UseProgram(program);
			_program = program;
		}

		#endregion

		#region Vertex Attribute State Cache

		private const int MAX_VERTEX_ATTRIB_OFFSET = 10;

		private const int Stride = 80;

		public struct VertexAttribs
		{
			public Int32 offset;
			public Int32 size;
			public VertexAttribPointerType type;
			public bool normalized;

			public VertexAttribs(Int32 _bogusOffset) : this()
			{
				offset = -1;
				Debug.Assert(_bogusOffset == -1);
			}

			public VertexAttribs(Int32 _offset,Int32 _size,VertexAttribPointerType _type,bool _normalized)
			{
				offset = _offset;
				size = _size;
				type = _type;
				normalized = _normalized;
			}

			public override bool Equals(object obj)
			{
				return obj is VertexAttribs && this == (VertexAttribs)obj;
			}
			public override int GetHashCode()
			{
				return (((int)type * 31 + offset) * 31 + size) * 31 + (normalized ? 1 : 0);
			}
			public static bool operator ==(VertexAttribs x, VertexAttribs y)
			{
				return x.offset == y.offset && x.size == y.size && x.type == y.type && x.normalized == y.normalized;
			}
			public static bool operator !=(VertexAttribs x, VertexAttribs y)
			{
				return !(x == y);
			}

			public static int HashArray(VertexAttribs[] attribs)
			{
				int result = attribs.Length;
				for (int i = 0; i < attribs.Length; i++)
				{
					result = result * 31 + attribs[i].GetHashCode();
				}
				return result;
			}
		}

		static private VertexAttribs[] s_vertexAttribOffsetCache = new VertexAttribs[MAX_VERTEX_ATTRIB_OFFSET];
		static private bool[] s_vertexAttribEnableCache = new bool[MAX_VERTEX_ATTRIB_OFFSET];

		static int s_vertexAttribHash = 0;

		static IntPtr s_vertexAttribVertPtr = IntPtr.Zero;

		static int s_maxIndexCountSeen = -1;

		static OpenGLStateManager()
		{
			for (int i = 0; i < MAX_VERTEX_ATTRIB_OFFSET; i++)
			{
				s_vertexAttribOffsetCache[i].offset = -1;
				s_vertexAttribEnableCache[i] = false;
			}
		}

		public static void ApplyVertexSettings(
			IntPtr vertPtr,
			VertexAttribs[] vertexAttribOffsets,
			int hash
		) {
			if (hash == s_vertexAttribHash && s_vertexAttribVertPtr == vertPtr)
			{
#if DEBUG
				// Caller should not have changed any of the values,
				// so the result should not change.
				int i;
				for (i = 0; i < vertexAttribOffsets.Length; i++)
				{
					Debug.Assert(vertexAttribOffsets[i] == s_vertexAttribOffsetCache[i]);
				}
				for (; i < s_vertexAttribOffsetCache.Length; i++)
				{
					Debug.Assert(s_vertexAttribOffsetCache[i].offset < 0);
				}
#endif
			}
			else
			{
				if (vertexAttribOffsets.Length > s_maxIndexCountSeen)
					s_maxIndexCountSeen = vertexAttribOffsets.Length;

				Debug.Assert(vertexAttribOffsets.Length < s_vertexAttribOffsetCache.Length);

				int i;
				for (i = 0; i < vertexAttribOffsets.Length; i++)
				{
					var s = vertexAttribOffsets[i];
					if (s.offset >= 0)
					{
						GL.VertexAttribPointer(i, s.size, s.type, s.normalized, Stride, vertPtr + s.offset);
						if (!s_vertexAttribEnableCache[i])
						{
							GL.EnableVertexAttribArray(i);
							s_vertexAttribEnableCache[i] = true;
						}
					}
					else
					{
						if (s_vertexAttribEnableCache[i])
						{
							GL.DisableVertexAttribArray(i);
							s_vertexAttribEnableCache[i] = false;
						}
					}
					s_vertexAttribOffsetCache[i] = s;
				}
				for (; i < s_vertexAttribOffsetCache.Length; i++)
				{
					if (s_vertexAttribEnableCache[i])
					{
						GL.DisableVertexAttribArray(i);
						s_vertexAttribEnableCache[i] = false;
					}
					s_vertexAttribOffsetCache[i] = new VertexAttribs(-1);
				}

				s_vertexAttribHash = hash;
				s_vertexAttribVertPtr = vertPtr;
			}
		}

		#endregion
	}
}
