using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Pushes, falls and spins of a thing, stepped by PhysicsSystem. Velocity is in world units per
    /// 1/60 s and MoveShift is the part of it the owner applies each step; UpwardVelocity is in
    /// height units per second.
    /// </summary>
    public sealed class PhysicsComponent : ThingComponent
    {
        public const float DEFAULT_GRAVITY = 980f;
        public const float DEFAULT_GRIP = 10f;
        public const float STEPS_PER_SECOND = 60f;

        public Vector2 Velocity { get; set; }
        public Vector2 Acceleration { get; set; }
        public Vector2 MoveShift { get; set; }
        public float UpwardVelocity { get; set; }
        public float SpinVelocity { get; set; }
        public float Gravity { get; set; }
        public bool IgnoreGravity { get; set; }
        public float Grip { get; set; }
        public float Drag { get; set; }
        public float BounceMultiplier { get; set; }
        public float Buoyancy { get; set; }
        public float SurfaceDeceleration { get; set; }
        public float RestingZ { get; set; }
        public int ImpulsingCueId { get; set; }

        public PhysicsComponent(Thing owner) : base(owner)
        {
        }

        public bool IsAtRest
        {
            get { return Velocity == Vector2.Zero && Acceleration == Vector2.Zero && UpwardVelocity == 0f && SpinVelocity == 0f; }
        }

        public override void Reset()
        {
            Velocity = Vector2.Zero;
            Acceleration = Vector2.Zero;
            MoveShift = Vector2.Zero;
            UpwardVelocity = 0f;
            SpinVelocity = 0f;
            Gravity = DEFAULT_GRAVITY;
            IgnoreGravity = false;
            Grip = DEFAULT_GRIP;
            Drag = 0f;
            BounceMultiplier = 0f;
            Buoyancy = 0f;
            SurfaceDeceleration = 0f;
            RestingZ = 0f;
            ImpulsingCueId = 0;
        }

        public void ApplyForce(Vector2 force)
        {
            Velocity += force;
            World.MarkPhysicsActive(Owner);
        }

        /// <summary>
        /// A push of velocity along angle plus an upward push. Additive adds to the current motion,
        /// otherwise it replaces it; the resulting speed is capped at maxVelocity.
        /// </summary>
        public void ApplyForce(float angle, float velocity, float upwardVelocity, bool additive, float maxVelocity)
        {
            Vector2 push = Functions.CalcUnitVector(angle) * velocity;
            Vector2 result = additive ? Velocity + push : push;
            if (result.LengthSquared() > maxVelocity * maxVelocity) result = Vector2.Normalize(result) * maxVelocity;
            Velocity = result;
            if (upwardVelocity != 0f) ApplyUpwardForce(upwardVelocity, additive, float.MaxValue);
            World.MarkPhysicsActive(Owner);
        }

        public void ApplyUpwardForce(float force, bool additive, float maxUpwardVelocity)
        {
            float result = additive ? UpwardVelocity + force : force;
            UpwardVelocity = Math.Min(result, maxUpwardVelocity);
            World.MarkPhysicsActive(Owner);
        }

        /// <summary>
        /// Variant whose last flag limits a downward push to the data's terminal velocity.
        /// </summary>
        public void ApplyUpwardForce(float force, bool additive, bool clampToTerminal)
        {
            ApplyUpwardForce(force, additive, float.MaxValue);
            if (clampToTerminal && Owner.m_thingData != null && Owner.m_thingData.TerminalVelocity > 0)
            {
                UpwardVelocity = Math.Max(UpwardVelocity, -Owner.m_thingData.TerminalVelocity);
            }
        }

        /// <summary>
        /// Stops all ground motion.
        /// </summary>
        public void Halt()
        {
            Velocity = Vector2.Zero;
            Acceleration = Vector2.Zero;
            MoveShift = Vector2.Zero;
        }

        /// <summary>
        /// Where the owner ends up if it slides with the given velocity under its grip, looking at
        /// most maxTime seconds ahead.
        /// </summary>
        public Vector2 PredictStoppingLocation(Vector2 velocity, float maxTime)
        {
            Vector2 location = Owner.getLocation();
            float speed = velocity.Length();
            if (speed <= 0f) return location;
            Vector2 direction = velocity / speed;
            float stopTime = Grip > 0 ? speed / Grip : maxTime;
            float time = Math.Min(stopTime, maxTime);
            float distance = (speed * time - 0.5f * Grip * time * time) * STEPS_PER_SECOND;
            return location + direction * distance;
        }
    }
}
