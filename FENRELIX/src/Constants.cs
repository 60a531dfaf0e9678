/*
 * Shared angle, trigonometry and sizing values, mostly float radians with a few double copies.
 * Each angle is its fraction of a full turn times 2π, and direction and isometric names are built
 * from those angles.
 */
using System;

namespace FENRELIX
{
	public class Constants
	{
		public Constants ()
		{
		}

		/// <summary>
		/// These are static readonly because Math.Sin and Math.Cos are not compile-time constants.
		/// They can appear above DEGREE_30 and ISOMETRIC_ANGLE because const values are folded at
		/// compile time, so declaration order does not matter here.
		/// </summary>
		public static readonly float SIN_DEGREE_30 = (float)Math.Sin(DEGREE_30);
		public static readonly float COS_DEGREE_30 = (float)Math.Cos(DEGREE_30);
		public static readonly float SIN_ISO = (float)Math.Sin(ISOMETRIC_ANGLE);
		public static readonly float COS_ISO = (float)Math.Cos(ISOMETRIC_ANGLE);
		public static readonly double SIN_ISO_D = Math.Sin (ISOMETRIC_ANGLE);
		public static readonly double COS_ISO_D = Math.Cos (ISOMETRIC_ANGLE);

		/// <summary>
		/// Starting capacity of the text buffers of recorded string draws.
		/// </summary>
		public const int MaxStringSize = 1024;

		public const float PI_F = (float)Math.PI;
		public const float TWO_PI_F = 2.0f * Constants.PI_F;

		public const float DEGREE_0 = 0.0f;
		/// <summary>
		/// For example, 30 degrees gives (30 / 360) × 6.2831855 ≈ 0.5235988 radians.
		/// </summary>
		public const float DEGREE_10 = (10.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_15 = (15.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_30 = (30.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_60 = (60.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_45 = (45.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_90 = (90.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_135 = (135.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_180 = (180.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_225 = (225.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_270 = (270.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_315 = (315.0f / 360.0f) * Constants.TWO_PI_F;
		public const float DEGREE_360 = Constants.TWO_PI_F;

		public const double DEGREE_360_D = 2.0 * Math.PI;

		/// <summary>
		/// Its value lies far outside the 0 to 2π range of the angles above, so it cannot equal any
		/// of them.
		/// </summary>
		public const float UNDEFINED_ANGLE = -999999;

		public const float RIGHT = DEGREE_0;
		public const float UP = DEGREE_90;
		public const float LEFT = DEGREE_180;
		public const float DOWN = DEGREE_270;

		public const float IsometricCameraAngle = (30.0f/360.0f) * Constants.TWO_PI_F; 
		/// <summary>
		/// A tangent of 0.5 means one unit of rise for every two units across.
		/// </summary>
		public const double ISOMETRIC_ANGLE_D = 0.4636476090008061; // atan(1/2), 26.56 degrees
		public const float ISOMETRIC_ANGLE = (float)ISOMETRIC_ANGLE_D; // 26.56 degrees, or 0.4636476090008061 radians
		public static readonly float SquareRootTwo = (float)Math.Sqrt(2); // 1.41421356237309504880f

		public const float ISO_UP_RIGHT = ISOMETRIC_ANGLE; // 0.4636476
		/// <summary>
		/// Each diagonal mirrors the isometric angle into a quadrant by subtracting it from, or
		/// adding it to, π or 2π.
		/// </summary>
		public const float ISO_UP_LEFT = DEGREE_180 - ISOMETRIC_ANGLE; // 2.6779451
		public const float ISO_DOWN_LEFT = DEGREE_180 + ISOMETRIC_ANGLE; // 3.6052403
		public const float ISO_DOWN_RIGHT = DEGREE_360 - ISOMETRIC_ANGLE; // 5.819538

		/// <summary>
		/// 90 × 0.0174533 ≈ 1.5707964 radians; RADS_TO_DEGREES is the reciprocal factor.
		/// </summary>
		public const float DEGREES_TO_RADS = (TWO_PI_F /360f);
		public const float RADS_TO_DEGREES = (360f /TWO_PI_F);

		public const float EPSILON = 0.0001f;

		public const string PLATFORM_PREFIX = "Win";
	}
}
