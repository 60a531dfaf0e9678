/*
 * Holds analog stick and trigger values for a gamepad and limits them as they are stored. The
 * static Gate setting decides how each stick value is constrained when it is assigned.
 * ApplyDeadZone then zeroes small readings in place, using either per-axis or radial tests.
 * Trigger values are clamped to -1..1 when constructed.
 */
using System;

namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadThumbSticks
    {
        #region GateType Enum

        public enum GateType
        {
            None,
            Round,
            Square,
        }
        #endregion // GateType Enum

        /// <summary>
        /// Shared by every GamePadThumbSticks and read only when a stick is assigned, so changing
        /// it leaves values already stored untouched.
        /// </summary>
        public static GateType Gate = GateType.Round;

        private Vector2 left;
        private Vector2 right;

        public Vector2 Left
        {
            get
            {
                return left;
            }
            internal set
            {
                switch (Gate)
                {
                    case GateType.None:
                        left = value;
                        break;

                    // Vectors longer than 1 are scaled to unit length, keeping their direction, so
                    // (3,4) becomes (0.6,0.8); shorter vectors pass through unchanged.
                    case GateType.Round:
                        if (value.LengthSquared() > 1.0f)
                            left = Vector2.Normalize(value);
                        else
                            left = value;
                        break;
                    // Each axis is clamped on its own, so corners stay reachable: (1.5,-2) becomes
                    // (1,-1).
                    case GateType.Square:
                        left = new Vector2(
                                MathHelper.Clamp(value.X, -1.0f, 1.0f),
                                MathHelper.Clamp(value.Y, -1.0f, 1.0f)
                            );
                        break;
                    // A value outside the enum zeroes the stick.
                    default:
                        left = Vector2.Zero;
                        break;
                }
            }
        }

        public Vector2 Right
        {
            get
            {
                return right;
            }
            internal set
            {
                // Same gating as Left.
                switch (Gate)
                {
                    case GateType.None:
                        right = value;
                        break;

                    case GateType.Round:
                        if (value.LengthSquared() > 1.0f)
                            right = Vector2.Normalize(value);
                        else
                            right = value;
                        break;
                    case GateType.Square:
                        right = new Vector2(
                                MathHelper.Clamp(value.X, -1.0f, 1.0f),
                                MathHelper.Clamp(value.Y, -1.0f, 1.0f)
                            );
                        break;

                    default:
                        right = Vector2.Zero;
                        break;
                }
            }
        }

        /// <summary>
        /// this() zeroes the fields first, which a struct needs before it may call its own property
        /// setters. Assigning through Left and Right applies the current Gate.
        /// </summary>
        public GamePadThumbSticks (Vector2 leftPosition, Vector2 rightPosition)
            : this()
        {
            Left = leftPosition;
            Right = rightPosition;
        }

        /// <summary>
        /// Works on the stored fields directly, so gating is not reapplied. Since this is a struct,
        /// calling it on a copy changes only that copy.
        /// </summary>
        public void ApplyDeadZone(GamePadDeadZone dz, float size)
        {
            switch (dz)
            {
                case GamePadDeadZone.None:
                    {
                        break;
                    }

                // Each axis below size is zeroed on its own: with size 0.2, (0.1,0.5) becomes
                // (0,0.5).
                case GamePadDeadZone.IndependentAxes:
                    {
                        if (Math.Abs(left.X) < size)
                        {
                            left.X = 0.0f;
                        }
                        if (Math.Abs(left.Y) < size)
                        {
                            left.Y = 0.0f;
                        }
                        if (Math.Abs(right.X) < size)
                        {
                            right.X = 0.0f;
                        }
                        if (Math.Abs(right.Y) < size)
                        {
                            right.Y = 0.0f;
                        }
                        break;
                    }
                // The whole stick is zeroed only when its length is below size, and comparing
                // squared lengths avoids a square root. With size 0.2, (0.1,0.5) has length about
                // 0.51 and is kept.
                case GamePadDeadZone.Circular:
                    {
                        if (left.LengthSquared() < (size * size))
                        {
                            left = Vector2.Zero;
                        }
                        if (right.LengthSquared() < (size * size))
                        {
                            right = Vector2.Zero;
                        }
                        break;
                    }
            }
        }
    }

    public struct GamePadTriggers
    {
        /// <summary>
        /// this() lets the setters run on a fully assigned struct; inputs outside -1..1 are
        /// clamped, so 1.5 becomes 1.
        /// </summary>
        public GamePadTriggers(float leftTrigger, float rightTrigger)
            : this()
        {
            leftTrigger = MathHelper.Clamp(leftTrigger, -1.0f, 1.0f);
            rightTrigger = MathHelper.Clamp(rightTrigger, -1.0f, 1.0f);

            Left = leftTrigger;
            Right = rightTrigger;
        }

        public float Left
        {
            get;
            internal set;
        }

        public float Right
        {
            get;
            internal set;
        }
    }
}
