using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
	public class FrameworkMathTests
	{
		/// <summary>
		/// A point as a translation row: its product with m carries v * m in M41..M43.
		/// </summary>
		private static Vector3 Transform(Vector3 v, Matrix m)
		{
			Matrix r = Matrix.CreateTranslation(v.X, v.Y, v.Z) * m;
			return new Vector3(r.M41, r.M42, r.M43);
		}

		[Fact]
		public void MatrixProductAppliesLeftThenRight()
		{
			Matrix t = Matrix.CreateTranslation(1, 2, 3);
			Matrix s = Matrix.CreateScale(2, 3, 4);
			Assert.Equal(new Vector3(4, 9, 16), Transform(Vector3.One, t * s));
			Assert.Equal(new Vector3(3, 5, 7), Transform(Vector3.One, s * t));
			Assert.Equal(t * s, t * s * Matrix.Identity);
		}

		[Fact]
		public void RotationXTurnsYTowardZ()
		{
			Matrix r = Matrix.CreateRotationX(MathHelper.PiOver2);
			Vector3 y = Transform(new Vector3(0, 1, 0), r);
			Vector3 z = Transform(new Vector3(0, 0, 1), r);
			Assert.Equal(0f, y.Y, 5);
			Assert.Equal(1f, y.Z, 5);
			Assert.Equal(-1f, z.Y, 5);
			Assert.Equal(0f, z.Z, 5);
		}

		[Fact]
		public void RectangleIntersectionUnionAndContainment()
		{
			var a = new Rectangle(0, 0, 10, 10);
			var b = new Rectangle(5, 5, 10, 10);
			Assert.Equal(new Rectangle(5, 5, 5, 5), Rectangle.Intersect(a, b));
			Assert.Equal(new Rectangle(0, 0, 15, 15), Rectangle.Union(a, b));
			Assert.Equal(Rectangle.Empty, Rectangle.Intersect(a, new Rectangle(10, 0, 5, 5)));
			Assert.False(a.Intersects(new Rectangle(10, 0, 5, 5)));
			Assert.True(a.Contains(new Rectangle(0, 0, 10, 10)));
			Assert.False(a.Contains(b));
			Assert.True(a.Contains(new Point(9, 9)));
			Assert.False(a.Contains(new Point(10, 9)));
		}

		[Fact]
		public void ColorPacksRedInLowestByte()
		{
			var c = new Color(1, 2, 3, 4);
			Assert.Equal(0x04030201u, c.PackedValue);
			Assert.Equal(new Vector4(1f, 0f, 0.2f, 0.4f), new Color(255, 0, 51, 102).ToVector4());
		}
	}
}
