/*
 * Produces a wandering 2D offset: each Update moves Offset toward a target MaxDistance from zero.
 * On arrival, pickAngle chooses a new target on the far side, or snaps to the opposite direction
 * when limited to one axis. Instances are pooled: initPool must run before create, which fetches
 * one and resets it through init. Once the time set by setDuration runs out, a positive
 * EaseOutSpeed brings the offset back to zero before isDone reports true.
 */
using System;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public sealed class OffsetHelper : IDisposable
    {
        private Pool<OffsetHelper> m_pool;
        private static Pool<OffsetHelper> s_pool;

        private Vector2 m_lastEndPoint = Vector2.Zero;

        public Vector2 Offset { get; set; }
        private Vector2 TargetOffset { get; set; }
        public float MaxDistance { get; private set; }
        private float MaxDistanceSqrd { get; set; }
        public float Speed { get; private set; }
        public float SpeedAcceleration { get; set; }
        public float DistanceAcceleration { get; set; }
        private float Angle { get; set; }
        private bool Horizontal { get; set; }
        private bool Vertical { get; set; }
        private float TimeRemaining { get; set; }
        private bool EaseOut { get; set; }
        public float EaseOutSpeed { get; set; }
        private bool AllowPickAngle { get; set; }
        public bool IsDisposed { get; private set; }

        public static void initPool()
        {
            s_pool = new Pool<OffsetHelper>(32, p=>new OffsetHelper(p));
            PoolManager.Add(s_pool);
        }
        public static OffsetHelper create(float maxDistance, float speed)
        {
            OffsetHelper helper = s_pool.Fetch();
            helper.init(maxDistance, speed);
            return helper;
        }

        public OffsetHelper(Pool<OffsetHelper> pool)
        {
            m_pool = pool;
            defaults();
            // defaults clears IsDisposed, so it is set again here: an instance not yet handed out
            // by create counts as disposed, and Dispose ignores it.
            IsDisposed = true;
        }

        public void init(float maxDistance, float speed)
        {
            defaults();
            MaxDistance = maxDistance;
            MaxDistanceSqrd = Functions.sqr(MaxDistance);
            Speed = speed;
            Angle = Deterministic.RandomAngle(3002);
        }

        /// <summary>
        /// Only distance and speed change; the current target stays until it is reached, and the
        /// new distance applies from the next pickAngle.
        /// </summary>
        public void adjust(float distance, float speed)
        {
            MaxDistance = distance;
            MaxDistanceSqrd = Functions.sqr(MaxDistance);
            Speed = speed;
        }

        private void defaults()
        {
            Offset = Vector2.Zero;
            TargetOffset = Vector2.Zero;
            MaxDistance = 0;
            MaxDistanceSqrd = 0;
            Speed = 0;
            SpeedAcceleration = 0;
            DistanceAcceleration = 0;
            Angle = 0f;
            Horizontal = true;
            Vertical = true;
            // Without a setDuration call the time never runs out, so isDone stays false and
            // ease-out never starts.
            TimeRemaining = float.MaxValue;
            EaseOut = false;
            EaseOutSpeed = 0;
            AllowPickAngle = true;

            m_lastEndPoint = Vector2.Zero;

            IsDisposed = false;
        }

        public void setDuration(float duration)
        {
            TimeRemaining = duration;
        }

        public void setHorizontal()
        {
            Horizontal = true;
            Vertical = false;
            pickAngle();
        }

        public void setVertical()
        {
            Horizontal = false;
            Vertical = true;
            pickAngle();
        }

        public bool isDone()
        {
            // While easing out, the remaining time no longer matters: the helper is done only when
            // both target and offset are back at zero.
            if(EaseOut)
            {
                if(TargetOffset == Vector2.Zero && Offset == Vector2.Zero)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if(TimeRemaining <= 0)
            {
                return true;
            }
            return false;
        }

        public void Update(float elapsedSeconds)
        {
            TimeRemaining -= elapsedSeconds;
            if(TimeRemaining <= 0)
            {
                // A zero EaseOutSpeed skips ease-out and leaves isDone to report completion from
                // time alone. EaseOut is cleared only by defaults.
                if(EaseOutSpeed > 0)
                {
                    EaseOut = true;
                }
            }

            if(EaseOut)
            {
                // Speed is stepped toward 10 at EaseOutSpeed per second; once it reaches 10,
                // distance and target are zeroed so the offset returns to zero.
                Speed = Functions.stepToward(Speed, 10, EaseOutSpeed * elapsedSeconds);
                if(Speed == 10)
                {
                    MaxDistance = 0;
                    TargetOffset = Vector2.Zero;
                }
            }

            Offset = Functions.stepToward(Offset, TargetOffset, Speed * elapsedSeconds);

            // Reaching the target picks the next one; during ease-out MaxDistance is zero, so that
            // target sits at zero distance.
            if(Offset == TargetOffset)
            {
                pickAngle();
            }

            if(SpeedAcceleration != 0)
            {
                Speed += SpeedAcceleration * elapsedSeconds;
            }
            if(DistanceAcceleration != 0)
            {
                MaxDistance += DistanceAcceleration * elapsedSeconds;
                MaxDistanceSqrd = Functions.sqr(MaxDistance);
            }
        }

        private void pickAngle()
        {
            // Advance the angle, apply some variation
            if(Horizontal && Vertical)
            {
                // Adding pi aims at the opposite side, and the random term varies it: from 0.5 rad
                // the next angle lies between about 2.86 and 4.43 rad before clamping.
                float nextAngle = Angle + MathHelper.Pi;
                float randAngle = Deterministic.RandomFloat(-MathHelper.PiOver4, MathHelper.PiOver4, 3001);
                Angle = Functions.ClampAngle(nextAngle + randAngle);
            }
            // Snap the angle
            else if(Horizontal)
            {
                // Left-facing angles snap to 0 and all others to pi, so sides alternate on each
                // pick: pi becomes 0 and 0 becomes pi.
                if(Angle > MathHelper.PiOver2 && Angle < 3f*MathHelper.PiOver2)
                {
                    Angle = 0;
                }
                else
                {
                    Angle = MathHelper.Pi;
                }
            }
            // Snap the angle
            else if(Vertical)
            {
                // Angles strictly between 0 and pi snap to 3pi/2 and all others to pi/2, so
                // vertical targets also alternate.
                if(Angle > 0 && Angle < MathHelper.Pi)
                {
                    Angle = 3f*MathHelper.PiOver2;
                }
                else
                {
                    Angle = MathHelper.PiOver2;
                }
            }

            TargetOffset = Functions.shift(Vector2.Zero, Angle, MaxDistance);
        }

        public void Dispose()
        {
            // The guard keeps a second Dispose from releasing the same instance to the pool twice.
            if(IsDisposed) return;
            IsDisposed = true;
            m_pool.Release(this);
        }
    }
}
