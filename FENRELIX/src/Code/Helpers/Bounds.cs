/*
 * Describes an object as an axis-aligned box in the X/Y space of Functions.ToIsometricCoordinates,
 * plus a Z range and an H range that holds the unconverted X. FromLocation and FromPolygon build
 * boxes. ToPoints and ToHexagon turn a box back into outline points through
 * Functions.ToOrthoCoordinates, and the hexagon also offsets corners by the Z shift. CalcSortOrder
 * compares two boxes axis by axis with AreRangesDisjoint and IsAInsideB to pick a draw order, an
 * embedding, or DontMatter.
 */
using Microsoft.Xna.Framework;
using System.Runtime.CompilerServices;

namespace FENRELIX.Code.Helpers
{
	public struct Bounds
	{
		public float XMin;
		public float XMax;
		public float YMin;
		public float YMax;
		public float ZMin;
		public float ZMax;
		/// <summary>
		/// H comes from the unconverted X of the source points, which gives CalcSortOrder a
		/// separate overlap test outside the converted space.
		/// </summary>
		public float HMin;
		public float HMax; 

		/// <summary>
		/// Builds a box 0.02 wide on every axis around one point, so the point still has a
		/// non-empty range in each comparison; for p.X = 5, HMin and HMax are 4.99 and 5.01.
		/// </summary>
		public static Bounds FromLocation(ref Vector2 p, float zLocation)
		{
			Vector2 I = Functions.ToIsometricCoordinates(ref p);
			var b = new Bounds()
			{
				XMin = I.X - 0.01f,
				XMax = I.X + 0.01f,
				YMin = I.Y - 0.01f,
				YMax = I.Y + 0.01f,
				ZMin = zLocation - 0.01f,
				ZMax = zLocation + 0.01f,
				HMin = p.X - 0.01f,
				HMax = p.X + 0.01f
			};
			return b;
		}

		/// <summary>
		/// Each point is first scaled about the polygon center by parallax * scale and then
		/// converted; with parallax 0.5 and scale 2 the points are used as they are. Z comes
		/// straight from the arguments. An empty polygon leaves X, Y and H at MaxValue/MinValue, an
		/// inverted range.
		/// </summary>
		public static Bounds FromPolygon(Polygon polygon, float zMin, float zMax, float parallax, float scale = 1.0f)
		{
			var b = new Bounds()
			{
				XMin = float.MaxValue,
				XMax = float.MinValue,
				YMin = float.MaxValue,
				YMax = float.MinValue,
				ZMin = zMin,
				ZMax = zMax,
				HMin = float.MaxValue,
				HMax = float.MinValue,
			};
			for (int i = 0; i < polygon.Points.Count; i++)
			{
				var p = (polygon.Points[i] - polygon.Center) * parallax * scale + polygon.Center;
				Vector2 I = Functions.ToIsometricCoordinates(ref p);
				b.XMin = System.Math.Min(I.X, b.XMin);
				b.XMax = System.Math.Max(I.X, b.XMax);
				b.YMin = System.Math.Min(I.Y, b.YMin);
				b.YMax = System.Math.Max(I.Y, b.YMax);
				b.HMin = System.Math.Min(p.X, b.HMin);
				b.HMax = System.Math.Max(p.X, b.HMax);
			}
			return b;
		}

		/// <summary>
		/// Corners are added in the order (min,min), (min,max), (max,max), (max,min); Z is ignored.
		/// </summary>
		public static void ToPoints(Bounds b, System.Collections.Generic.List<Vector2> points)
		{
			points.Add(Functions.ToOrthoCoordinates(b.XMin, b.YMin));
			points.Add(Functions.ToOrthoCoordinates(b.XMin, b.YMax));
			points.Add(Functions.ToOrthoCoordinates(b.XMax, b.YMax));
			points.Add(Functions.ToOrthoCoordinates(b.XMax, b.YMin));
		}

		/// <summary>
		/// The caller-owned buffer must hold at least four values.
		/// </summary>
		public static unsafe void ToPoints(ref Bounds b, Vector2* points)
		{
			*points = Functions.ToOrthoCoordinates(b.XMin, b.YMin);
			points[1] = Functions.ToOrthoCoordinates(b.XMin, b.YMax);
			points[2] = Functions.ToOrthoCoordinates(b.XMax, b.YMax);
			points[3] = Functions.ToOrthoCoordinates(b.XMax, b.YMin);
		}

		/// <summary>
		/// Three corners are offset by the ZMax shift, then three by the ZMin shift, which traces
		/// the outline of the box extruded along Z.
		/// </summary>
		public static void ToHexagon(Bounds b, System.Collections.Generic.List<Vector2> points)
		{
			Vector2 Z0 = Functions.ToIsometricZShift(b.ZMin);
			Vector2 Z1 = Functions.ToIsometricZShift(b.ZMax);
			points.Add(Functions.ToOrthoCoordinates(b.XMax + Z1.X, b.YMax + Z1.Y));
			points.Add(Functions.ToOrthoCoordinates(b.XMax + Z1.X, b.YMin + Z1.Y));
			points.Add(Functions.ToOrthoCoordinates(b.XMin + Z1.X, b.YMin + Z1.Y));
			points.Add(Functions.ToOrthoCoordinates(b.XMin + Z0.X, b.YMin + Z0.Y));
			points.Add(Functions.ToOrthoCoordinates(b.XMin + Z0.X, b.YMax + Z0.Y));
			points.Add(Functions.ToOrthoCoordinates(b.XMax + Z0.X, b.YMax + Z0.Y));
		}

		/// <summary>
		/// The buffer must hold at least six values.
		/// </summary>
		public static unsafe void ToHexagon(ref Bounds b, Vector2* points)
		{
			Vector2 Z0 = Functions.ToIsometricZShift(b.ZMin);
			Vector2 Z1 = Functions.ToIsometricZShift(b.ZMax);
			*points = Functions.ToOrthoCoordinates(b.XMax + Z1.X, b.YMax + Z1.Y);
			points[1] = Functions.ToOrthoCoordinates(b.XMax + Z1.X, b.YMin + Z1.Y);
			points[2] = Functions.ToOrthoCoordinates(b.XMin + Z1.X, b.YMin + Z1.Y);
			points[3] = Functions.ToOrthoCoordinates(b.XMin + Z0.X, b.YMin + Z0.Y);
			points[4] = Functions.ToOrthoCoordinates(b.XMin + Z0.X, b.YMax + Z0.Y);
			points[5] = Functions.ToOrthoCoordinates(b.XMax + Z0.X, b.YMax + Z0.Y);
		}

		/// <summary>
		/// True when either range starts past the end of the other by more than marginOfError. A
		/// negative margin lets overlapping ranges count as disjoint: for a = [0,10] and b =
		/// [5,20], bmin - amax = -5 is not past 0 but is past -16.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool AreRangesDisjoint(float amin, float amax, float bmin, float bmax, float marginOfError = 0.0f)
		{
			return
				(bmin - amax).NearlyGreaterThan(marginOfError) ||
				(amin - bmax).NearlyGreaterThan(marginOfError);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsAInsideB(float amin, float amax, float bmin, float bmax)
		{
			return
				amin.NearlyGreaterThanOrEqual(bmin)
				&& amax.NearlyLessThanOrEqual(bmax);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static SortOrder CalcSortOrder(Bounds a, Bounds b)
		{
			return CalcSortOrder(ref a, ref b);
		}
		
		/// <summary>
		/// The tests run in a fixed order and the first match wins, so reordering them changes
		/// which rule decides a pair.
		/// </summary>
		public static SortOrder CalcSortOrder(ref Bounds a, ref Bounds b)
		{
			Vector2 Za0 = Functions.ToIsometricZShift(a.ZMin);
			Vector2 Za1 = Functions.ToIsometricZShift(a.ZMax);
			Vector2 Zb0 = Functions.ToIsometricZShift(b.ZMin);
			Vector2 Zb1 = Functions.ToIsometricZShift(b.ZMax);
			// This is each box's footprint after applying the Z shift at both ZMin and ZMax.
			float AxMin = System.Math.Min(a.XMin + Za0.X, a.XMin + Za1.X);
			float AxMax = System.Math.Max(a.XMax + Za0.X, a.XMax + Za1.X);
			float AyMin = System.Math.Min(a.YMin + Za0.Y, a.YMin + Za1.Y);
			float AyMax = System.Math.Max(a.YMax + Za0.Y, a.YMax + Za1.Y);
			float BxMin = System.Math.Min(b.XMin + Zb0.X, b.XMin + Zb1.X);
			float BxMax = System.Math.Max(b.XMax + Zb0.X, b.XMax + Zb1.X);
			float ByMin = System.Math.Min(b.YMin + Zb0.Y, b.YMin + Zb1.Y);
			float ByMax = System.Math.Max(b.YMax + Zb0.Y, b.YMax + Zb1.Y);
			var marginOfError = 0.0f;

			var xDisjointUncorrected = AreRangesDisjoint(a.XMin, a.XMax, b.XMin, b.XMax, marginOfError);
			var yDisjointUncorrected = AreRangesDisjoint(a.YMin, a.YMax, b.YMin, b.YMax, marginOfError);
			// DontMatter needs the shifted footprint or H to separate the boxes and both raw X and
			// raw Y to be disjoint; otherwise the raw tests below decide.
			if (AreRangesDisjoint(AxMin, AxMax, BxMin, BxMax, marginOfError)
				|| AreRangesDisjoint(AyMin, AyMax, ByMin, ByMax, marginOfError)
				|| AreRangesDisjoint(a.HMin, a.HMax, b.HMin, b.HMax, marginOfError))
			{
				if (xDisjointUncorrected && yDisjointUncorrected)
				{
					return SortOrder.DontMatter;
				}
			}

			var xDisjoint = AreRangesDisjoint(a.XMin, a.XMax, b.XMin, b.XMax, -16.0f);
			var yDisjoint = AreRangesDisjoint(a.YMin, a.YMax, b.YMin, b.YMax, -16.0f);
			var zDisjoint = AreRangesDisjoint(a.ZMin, a.ZMax, b.ZMin, b.ZMax);
			// On X the box with the smaller XMin is in front; on Y and Z the box with the smaller
			// minimum is behind.
			if (xDisjointUncorrected)
			{
				if (a.XMin < b.XMin) { return SortOrder.AInFrontOfB; }
				return SortOrder.BInFrontOfA;
			}

			if (yDisjointUncorrected)
			{
				if (a.YMin < b.YMin) { return SortOrder.BInFrontOfA; }
				return SortOrder.AInFrontOfB;
			}

			if (xDisjoint)
			{
				if (a.XMin < b.XMin) { return SortOrder.AInFrontOfB; }
				return SortOrder.BInFrontOfA;
			}

			if (yDisjoint)
			{
				if (a.YMin < b.YMin) { return SortOrder.BInFrontOfA; }
				return SortOrder.AInFrontOfB;
			}

			if (zDisjoint)
			{
				if (a.ZMin < b.ZMin) { return SortOrder.BInFrontOfA; }
				return SortOrder.AInFrontOfB;
			}

			// This is reached only when none of the disjoint tests above fired.
			if (IsAInsideB(a.XMin, a.XMax, b.XMin, b.XMax) &&
			    IsAInsideB(a.YMin, a.YMax, b.YMin, b.YMax) &&
			    IsAInsideB(a.ZMin, a.ZMax, b.ZMin, b.ZMax))
			{
				return SortOrder.AEmbeddedInB;
			}

			if (IsAInsideB(b.XMin, b.XMax, a.XMin, a.XMax) &&
			    IsAInsideB(b.YMin, b.YMax, a.YMin, a.YMax) &&
			    IsAInsideB(b.ZMin, b.ZMax, a.ZMin, a.ZMax))
			{
				return SortOrder.BEmbeddedInA;
			}


			return SortOrder.Overlap;
		}

		public override string ToString()
		{
			return $"X:{this.XMin}-{this.XMax} Y:{this.YMin}-{this.YMax} Z:{this.ZMin}-{this.ZMax}";
		}
	}
}
