/*
 * Per-frame systems that each register for a single component type through the base constructor
 * and update the things carrying it: magnetic pulls toward units, audio-meter-driven visual
 * fields, particle spawning, planar and vertical motion with friction, gravity, bounce and spin,
 * screen shake, vacuum pulls and scrolling wrap. Every system reads and writes its component's
 * state directly during UpdateThing and returns a bool. MeteringSystem overrides Update and uses
 * that bool to move things between fast and rare update lists. VacuumSystem keeps one static
 * deletion list shared by all its instances, and ParticleSystem reuses one component buffer across
 * things.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Systems
{
    /// <summary>
    /// Moves a thing toward a unit, either by trailing a locked target or by a free magnetic pull,
    /// and searches all units for a new target whenever it is not trailing.
    /// </summary>
    public sealed class MagnetismSystem : ThingSystem
    {
        public MagnetismSystem()
            : base(new Type[] { typeof(MagnetismComponent) })
        {
        }

        /// <summary>
        /// Steps run in a fixed order: the hit gate, then dropping trailing for a lost or distant
        /// target, then starting a trail or retargeting, then one pull. It returns true on every
        /// path.
        /// </summary>
        protected override bool UpdateThing(Thing thing, float elapsed)
        {
            MagnetismComponent magnetism = thing.Magnetism;
            Unit target = magnetism.Target;
            Thing owner = magnetism.Owner;
            // The gate tests the thing itself. Only a LivingThing not yet hit since spawning is
            // held still, and a thing that is not living skips the gate.
            if (magnetism.RequireHit)
            {
                LivingThing livingOwner = thing as LivingThing;
                if (livingOwner != null)
                {
                    if (!livingOwner.Life.WasHitAfterSpawn())
                    {
                        return true;
                    }
                }
            }
            // The target field is not cleared here, so a dead target still goes through the range
            // test below.
            if (target == null || !target.isAlive())
            {
                magnetism.StopTrailing();
            }
            if (target != null)
            {
                // Squared values are compared to avoid a square root. With a max distance of 100
                // the limit is 10000, so a target 120 away (14400) stops trailing.
                float maxDistanceSqrd = Functions.sqr(magnetism.CalcMaxDistance(target));
                float distanceSqrd = Functions.distanceSqrd(owner, target);
                if (distanceSqrd > maxDistanceSqrd)
                {
                    magnetism.StopTrailing();
                }
            }
            if (!magnetism.Trailing)
            {
                // Trailing only starts for a living target that is not player-controlled and
                // already overlaps the owner's area.
                if (target != null && target.isAlive() && !target.IsPlayerControlled() && target.Intersects(owner.getArea()))
                {
                    magnetism.StartTrailing(target);
                }
                else
                {
                    // Every unit passing CanTarget is set in turn, so the last qualifying unit in
                    // GetAll order wins. If none qualifies, the previous target stays.
                    foreach (Unit targetable in UnitManager.GetAll())
                    {
                        if (magnetism.CanTarget(targetable))
                        {
                            magnetism.SetTarget(targetable);
                        }
                    }
                }
            }
            // TrailPull and MagneticPull are exclusive, and only the free pull is scaled by
            // elapsed time.
            if (magnetism.Trailing)
            {
                magnetism.TrailPull();
            }
            else
            {
                magnetism.MagneticPull(elapsed);
            }
            return true;
        }
    }

    /// <summary>
    /// Writes audio mixer meter levels into thing fields. Things sit on fast, rare and always lists
    /// so that settled things are polled only a fraction of frames while metering runs.
    /// </summary>
    public sealed class MeteringSystem : ThingSystem
    {
        /// <summary>
        /// Each metered frame updates Count/5+1 rare entries, so the whole rare list is covered in
        /// about this many frames.
        /// </summary>
        private const int kRareItemsFullUpdateTicks = 5;
        /// <summary>
        /// A thing must go more than this many frames without a field change before UpdateThing
        /// returns false and it moves to the rare list.
        /// </summary>
        private const int kFramesTilNoWorkReturned = 180;

        /// <summary>
        /// Used only when metering is idle, since metered frames update FastUpdateThings. These
        /// things were also put on the fast list when added.
        /// </summary>
        private List<Thing> AlwaysUpdateThings = new List<Thing>();
        private List<Thing> FastUpdateThings = new List<Thing>();
        private List<Thing> RarelyUpdateThings = new List<Thing>();
        /// <summary>
        /// Copy of the list being updated, so that removing things from FastUpdateThings inside the
        /// loop does not shift the indices being walked.
        /// </summary>
        private List<Thing> ToUpdateList = new List<Thing>();
        /// <summary>
        /// Rare-cycle things that reported work this frame. They move back to fast only after the
        /// fast pass, so none is updated twice in one frame.
        /// </summary>
        private List<Thing> BecomingFast = new List<Thing>();

        /// <summary>
        /// Where the next rare batch starts. It is reset to 0 when the list has shrunk below it.
        /// </summary>
        private int m_rareUpdateIndex = 0;
        /// <summary>
        /// Keeps last frame's metering state, so one more full update runs on the frame after
        /// metering stops.
        /// </summary>
        private bool m_wasMeteringRunning = false;

        public MeteringSystem()
            : base(new Type[] { typeof(MeteringComponent) })
        {
        }

        /// <summary>
        /// New things always start on the fast list, and AlwaysUpdate things end up on both lists.
        /// </summary>
        public override void Add(Thing thing)
        {
            Things.Add(thing);

            // by default, every new metering thing must be updated.
            FastUpdateThings.Add(thing);

            MeteringData metering = thing.Metering.Data;

            // If a metering thing specifies it must always be updated, it is.
            if (metering.AlwaysUpdate)
            {
                AlwaysUpdateThings.Add(thing);
            }
        }

        /// <summary>
        /// Removes the thing from every list it may be on, since List.Remove does nothing for an
        /// absent item.
        /// </summary>
        public override void Remove(Thing thing)
        {
            Things.Remove(thing);
            AlwaysUpdateThings.Remove(thing);
            FastUpdateThings.Remove(thing);
            RarelyUpdateThings.Remove(thing);
        }

        public override void Reset()
        {
            Things.Clear();
            AlwaysUpdateThings.Clear();
            FastUpdateThings.Clear();
            RarelyUpdateThings.Clear();
        }

        /// <summary>
        /// The rare batch runs first, then the fast or always pass, then rare things that did work
        /// are promoted back to fast.
        /// </summary>
        public override void Update(float elapsed)
        {
            bool isMeteringRunning = AudioManager.IsMeteringRunning();

            // A true value indicates that metering is running now
            // or was running last frame, and therefore we must
            // update all of our metering things.
            bool metStatus = m_wasMeteringRunning | isMeteringRunning;
            m_wasMeteringRunning = isMeteringRunning;

            BecomingFast.Clear();

            // First, we pull off rare entries from the rare
            // update cycle and update them.
            if (metStatus)
            {
                // Example: with 12 rare things and index 10, updateMax = 12/5+1 = 3. Entries 10,
                // 11 and 0 are updated and 1 is stored. With an empty list, updateMax is capped to
                // 0, so the modulo by zero in the loop step never runs.
                int rareUpdatePosition = m_rareUpdateIndex;
                int rareUpdateListSize = RarelyUpdateThings.Count;

                if (rareUpdatePosition >= rareUpdateListSize)
                    rareUpdatePosition = 0;

                int updateCount = 0;
                int updateMax = rareUpdateListSize / kRareItemsFullUpdateTicks + 1;
                if (updateMax > rareUpdateListSize) updateMax = rareUpdateListSize;
                for (; updateCount < updateMax; ++updateCount, rareUpdatePosition = (rareUpdatePosition+1) % rareUpdateListSize)
                {
                    var thing = RarelyUpdateThings[rareUpdatePosition];
                    System.Diagnostics.Debug.Assert(!thing.IsDisposed);
                    var shouldStayFast = UpdateThing(thing, elapsed);
                    if (shouldStayFast)
                    {
                        BecomingFast.Add(thing);
                    }
                }
                m_rareUpdateIndex = rareUpdatePosition;
            }

            // Then we update all always-updaters or fast-updaters, depending
            // on the cycle.
            ToUpdateList.Clear();
            // Without metering, only AlwaysUpdate things are updated and no list changes happen,
            // because demotion also requires metStatus.
            ToUpdateList.AddRange(metStatus ? FastUpdateThings : AlwaysUpdateThings);

            {
                int updateCount = 0;
                for (; updateCount < ToUpdateList.Count; ++updateCount)
                {
                    var thing = ToUpdateList[updateCount];
                    System.Diagnostics.Debug.Assert(!thing.IsDisposed);
                    var shouldStayFast = UpdateThing(thing, elapsed);

                    // If this is a normal metering thing, and it tells us
                    // it can rare-update, then we move it to the rare update
                    // cycle, since it must not need active updating to maintain
                    // the desired state.
                    if (!shouldStayFast && metStatus)
                    {
                        // Safe while iterating, because the loop walks the ToUpdateList copy.
                        FastUpdateThings.Remove(thing);
                        RarelyUpdateThings.Add(thing);
                    }
                }
            }

            // Finally, any stuff that got updated in a rare time gets moved back to fast
            // updating.
            {
                // Promoted things get their next update in the following frame's fast pass.
                int updateCount = 0;
                for (; updateCount < BecomingFast.Count; ++updateCount)
                {
                    var thing = BecomingFast[updateCount];
                    FastUpdateThings.Add(thing);
                    RarelyUpdateThings.Remove(thing);
                }
            }
        }

        /// <summary>
        /// For each field entry it polls the entry's meter channel and maps the level to 0..1
        /// between MeterMin and MeterMax. It may add a sine pulse, then interpolates scale and
        /// offset and writes base*scale+offset into the chosen field. It returns true while work
        /// happened or within 180 frames of the last work.
        /// </summary>
        protected override bool UpdateThing(Thing thing, float elapsed)
        {
            float appTime = World.ElapsedTime;

            // Stays float.MaxValue when there is no player or active unit, and is passed with the
            // channel to PollMixerMetering.
            float playerDistanceSqrd = float.MaxValue;
            MeteringComponent metering = thing.Metering;

            var player = Code.Players.PlayerManager.GetPlayer();
            if (player != null)
            {
                var playerActiveUnit = player.ActiveUnit;
                if (playerActiveUnit != null)
                {
                    playerDistanceSqrd =
                        (playerActiveUnit.Location - metering.Owner.Location).Length();
                }
            }

            // Only consecutive entries on the same channel share one poll. Entries that alternate
            // channels each poll again.
            string lastMeteringChannel = null;
            float lastMeterTimeElapsed = float.MinValue;

            bool totallyDone = true;

            foreach (var changeEntry in metering.FieldsToUpdate)
            {
                var meteringData = changeEntry.DataEntry;

                float meteringTimeElapsed;
                if (lastMeteringChannel == meteringData.MeteringChannel)
                {
                    meteringTimeElapsed = lastMeterTimeElapsed;
                }
                else
                {
                    meteringTimeElapsed =
                        AudioManager.PollMixerMetering(meteringData.MeteringChannel, playerDistanceSqrd);
                    lastMeteringChannel = meteringData.MeteringChannel;
                    lastMeterTimeElapsed = meteringTimeElapsed;
                }

                float mixerRange = meteringData.MeterMax - meteringData.MeterMin;
                // Example: MeterMin 0.2, MeterMax 0.6 and a meter reading of 0.5 give 0.3/0.4 =
                // 0.75. Readings below 0.2 clamp to 0 and readings above 0.6 clamp to 1.
                float currentT = (meteringTimeElapsed - meteringData.MeterMin) / mixerRange;
                if (currentT < 0f) currentT = 0f;
                else if (currentT > 1f) currentT = 1f;

                // if pulse isn't being used we can skip if the value hasn't changed
                if (currentT == changeEntry.PrevT && meteringData.PulseIntensity == 0.0f)
                {
                    continue;
                }

                // A pulsing entry never takes the skip above, so a thing with any pulse always
                // returns true and stays on or returns to the fast list.
                totallyDone = false;

                // PrevT keeps the clamped value from before the pulse, so the skip test compares
                // the raw meter position.
                changeEntry.PrevT = currentT;

                if (meteringData.PulseIntensity != 0.0f)
                {
                    float pulsePeriod = meteringData.PulsePeriod;
                    // Example: period 2 and appTime 0.5 give sin(0.5*2π/2) = 1, so timePulse =
                    // 1*0.5+0.5 = 1 before intensity. The pulse spans 0 to PulseIntensity.
                    float timePos = appTime % pulsePeriod;

                    float timePulse = (float)Math.Sin((timePos * MathHelper.TwoPi) / pulsePeriod) * 0.5f + 0.5f;
                    timePulse *= meteringData.PulseIntensity;

                    // PulseIsMin makes the pulse a floor by taking the larger value. Otherwise the
                    // pulse is added, and both cases are clamped back to 0..1.
                    if (meteringData.PulseIsMin)
                    {
                        if (timePulse > currentT)
                            currentT = timePulse;
                    }
                    else
                    {
                        currentT += timePulse;
                    }
                    if (currentT < 0f) currentT = 0f;
                    else if (currentT > 1f) currentT = 1f;
                }

                // Example: currentT 0.5 with Mult 1..2 gives scale 1.5, and Add 0..10 gives offset
                // 5. A base of 4 becomes 4*1.5+5 = 11.
                float scale = currentT * (meteringData.MultMax - meteringData.MultMin) + meteringData.MultMin;
                float offset = currentT * (meteringData.AddMax - meteringData.AddMin) + meteringData.AddMin;

                float targetEntryValue = changeEntry.BaseValueFloat * scale + offset;

                // A field value not listed writes nothing, but InvalidatePrep still runs for that
                // entry.
                switch (meteringData.Field)
                {
                case MeteringEntry.MeteringField.Scale:
                    {
                        thing.Scale = targetEntryValue;
                    } break;
                case MeteringEntry.MeteringField.MaterialAmbient:
                    {
                        thing.Material.Ambient = targetEntryValue;
                    } break;
                case MeteringEntry.MeteringField.ColorMaskEmissiveRatio:
                    {
                        thing.ColorMaskEmissiveRatio = targetEntryValue;
                    } break;
                case MeteringEntry.MeteringField.ColorMaskRatio:
                    {
                        thing.ColorMaskRatio = targetEntryValue;
                    } break;
                case MeteringEntry.MeteringField.ChildAnimOpacity:
                    {
                        thing.setAnimChildOpacity(targetEntryValue);
                    } break;
                }

                thing.InvalidatePrep();
            }

            // LastWorkFrame only advances on frames with work, so it marks the start of the idle
            // stretch.
            int curWorkFrame = World.getFrame();
            if (!totallyDone)
            {
                // We keep track of the last frame when we did work
                // because we may be done with work, but decide that we don't
                // want to go into the rare update cycle yet because it's too early.
                metering.LastWorkFrame = curWorkFrame;
                return true;
            }
            // Here's where we decide if we want to be rarely updated.
            // If false, we'll go on the rare update cycle.
            // If true, we'll stay on the always update cycle.
            if (curWorkFrame - metering.LastWorkFrame > kFramesTilNoWorkReturned)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Spawns particle animations at intervals from a unit's ParticleComponents, and stops a
    /// moving-spawner's sound cue while its unit stands still.
    /// </summary>
    public sealed class ParticleSystem : ThingSystem
    {
        /// <summary>
        /// Reused buffer for the thing's components. It is cleared after each thing so entries do
        /// not carry over to the next.
        /// </summary>
        List<ParticleComponent> _particles = new List<ParticleComponent>();

        public ParticleSystem()
            : base(new Type[] { typeof(ParticleComponent) })
        {

        }

        /// <summary>
        /// A thing may carry several ParticleComponents. Disabled ones are skipped, so their
        /// countdown does not advance.
        /// </summary>
        protected override bool UpdateThing(Thing thing, float elapsed)
        {
            thing.GetComponents(_particles);
            foreach (var particle in _particles)
            {
                if (!particle.IsEnabled)
                {
                    continue;
                }

                UpdateParticle(particle, elapsed);
            }
            if (_particles.Count > 0)
                _particles.Clear();

            return true;
        }

        private void UpdateParticle (ParticleComponent particle, float elapsed)
        {
            Unit unit = particle.Owner as Unit;
            AnimationData animationData = GameDataManager.GetAnimationData(particle.Name);

            // The countdown is decremented before ShouldSpawn, so the check sees this frame's
            // time.
            particle.NextParticleTimeRemaining -= elapsed;

            if (particle.ShouldSpawn())
            {
                float angle = unit.getAngle();
                Vector2 location;
                // A named marker gives the spawn point. Otherwise the point is shifted 32 along
                // the angle plus π, which is opposite the unit's facing.
                if (!string.IsNullOrEmpty(particle.SpawnMarker))
                {
                    location = unit.GetMarkerLocation(particle.SpawnMarker);
                }
                else
                {
                    float offsetAngle = angle + (float)Math.PI;
                    location = Functions.shift(unit.getLocation(), offsetAngle, 32);
                }
                SpawnAtLocation(particle.Name, location, angle);
                // The countdown is set rather than added to, so any overshoot below zero is
                // discarded.
                particle.PrevSpawnLocation = unit.getLocation();
                particle.NextParticleTimeRemaining = particle.ParticleInterval;
            }
            else if (particle.SpawnOnMove)
            {
                // When SpawnOnMove is set and nothing spawns, a stationary unit has the
                // animation's sound cue stopped on every such frame. Nothing happens when the
                // animation data is missing.
                if (!unit.IsMoving)
                {
                    if (animationData != null)
                    {
                        AudioManager.StopCue(animationData.Sound);
                    }
                }
            }
        }

        private void SpawnAtLocation(String particleName, Vector2 location, Single angle)
        {
            AnimationManager.World.Create(particleName, location, angle);
        }
    }

    /// <summary>
    /// Integrates planar velocity, height and spin in a fixed order: acceleration, friction,
    /// gravity, vertical move, surface deceleration, spin.
    /// </summary>
    public sealed class PhysicsSystem : ThingSystem
    {
        public PhysicsSystem()
            : base(new Type[] { typeof(PhysicsComponent) })
        {
        }

        /// <summary>
        /// A thing counts as of interest while it is not at rest or is off the ground.
        /// </summary>
        protected override bool OfInterest(Thing thing)
        {
            PhysicsComponent physics = thing.Physics;
            return !physics.IsAtRest || !physics.Owner.isOnGround();
        }

        protected override bool UpdateThing(Thing thing, float elapsedSeconds)
        {
            // A fraction of 0 uses World.SpeedModifier and a fraction of 1 uses 1. Example: with a
            // modifier of 0.5 and fraction 0, elapsedSeconds is doubled. With fraction 1 it is
            // unchanged.
            float tmod = MathHelper.Lerp(World.SpeedModifier, 1.0f, thing.TimeModifierFraction);
            elapsedSeconds /= tmod;

            PhysicsComponent physics = thing.Physics;

            // If there's any sort of constant acceleration, you deal with it here.
            physics.Velocity = Vector2.Add(physics.Velocity, physics.Acceleration);
            Validate.Value(physics.Velocity, physics.Owner.GetName());

            // ApplyFriction also copies the final velocity into MoveShift for this frame.
            ApplyFriction(physics, elapsedSeconds);

            UpdateGravity(physics, elapsedSeconds);

            // A zero vertical change calls neither Rising nor Falling, so their script callbacks
            // do not fire.
            float zChange = physics.UpwardVelocity * elapsedSeconds;
            if (zChange > 0)
            {
                Rising(physics, zChange);
            }
            else if (zChange < 0)
            {
                Falling(physics, zChange);
            }

            if (physics.SurfaceDeceleration > 0)
            {
                // Deceleration is only applied if we are falling towards the ground
                float distToGround = physics.RestingZ - physics.Owner.getZLocation();
                // Example: 2 below RestingZ with Buoyancy 10 makes the target min(10, 4) = 4.
                // Upward velocity then moves toward it by at most SurfaceDeceleration*elapsed, so
                // shallower depth gives a smaller target.
                if (distToGround > 0)
                {
                    float decelMagnitude = physics.SurfaceDeceleration * elapsedSeconds;
                    float buoyancy = MathHelper.Min(physics.Buoyancy, Functions.sqr(distToGround));
                    physics.UpwardVelocity = Functions.stepToward(physics.UpwardVelocity, buoyancy, decelMagnitude);
                }
            }

            UpdateSpin(physics, elapsedSeconds);

            {
                // Once at rest on the ground, OnComeToRest fires and false is returned. The assert
                // expects MoveShift to be zero by then.
                bool totallyDone = physics.IsAtRest && physics.Owner.isOnGround();
                if (totallyDone)
                {
                    System.Diagnostics.Debug.Assert(physics.MoveShift == Vector2.Zero);
                    ScriptManager.OnComeToRest(physics.Owner);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Non-units on the ground always get friction, and units on the ground only when not
        /// airborne. An animation flagged OwnerApplyGroundFriction gets friction at any height.
        /// </summary>
        private bool ShouldApplyFriction(PhysicsComponent physics)
        {
            Unit unit = physics.Owner as Unit;
            if (physics.Owner.isOnGround() && (unit == null || !unit.IsAirborne()))
            {
                return true;
            }
            else if (physics.Owner.m_animation != null && physics.Owner.m_animation.Data.OwnerApplyGroundFriction)
            {
                return true;
            }
            return false;
        }

        private void ApplyFriction(PhysicsComponent physics, float elapsedSeconds )
        {
            // Zero velocity skips friction and the cue check and just zeroes MoveShift.
            if (physics.Velocity == Vector2.Zero)
            {
                physics.MoveShift = physics.Velocity;
            }
            else
            {
                if (ShouldApplyFriction(physics))
                {
                    physics.Velocity = ApplyGroundFriction(physics, physics.Velocity, elapsedSeconds);
                }

                // When friction brings velocity to exactly zero, the impulse cue fades out over
                // the thing's configured duration. Clearing the id stops it only once.
                if (physics.Velocity == Vector2.Zero && physics.ImpulsingCueId != 0)
                {
                    AudioManager.StopCue(physics.ImpulsingCueId, physics.Owner.m_thingData.ImpulsingSoundFadeOutDuration);
                    physics.ImpulsingCueId = 0;
                }

                physics.MoveShift = physics.Velocity;
            }
        }

        /// <summary>
        /// Subtracts Grip*elapsed along the direction of motion, and gives zero rather than a
        /// reversal when that exceeds the speed. Example: velocity (3,4) with Grip 60 at 1/60 s
        /// subtracts length 1, giving (2.4,3.2). Grip 600 gives 10 &gt; 5, so the result is zero.
        /// The early return avoids normalizing a zero vector.
        /// </summary>
        private Vector2 ApplyGroundFriction (PhysicsComponent physics, Vector2 currentVelocity, float elapsedSeconds)
        {
            if (currentVelocity == Vector2.Zero)
            {
                return currentVelocity;
            }

            Vector2 velocity = currentVelocity;

            Vector2 normalizedVelocity = velocity;

            Validate.Value(normalizedVelocity, physics.Owner.GetName());
            normalizedVelocity.Normalize();
            Validate.Value(normalizedVelocity, physics.Owner.GetName());
            float gripMult = physics.Grip * elapsedSeconds;
            Vector2 frictionNormVel = Vector2.Multiply(normalizedVelocity, gripMult);
            Validate.Value(frictionNormVel, physics.Owner.GetName());

            if (frictionNormVel.LengthSquared() > velocity.LengthSquared())
            {
                velocity = Vector2.Zero;
                Validate.Value(velocity, physics.Owner.GetName());
            }
            else
            {
                velocity = Vector2.Subtract(velocity, frictionNormVel);
                Validate.Value(velocity, physics.Owner.GetName());
            }

            return velocity;
        }

        /// <summary>
        /// Squared speeds under 1e-4 snap to zero. Elapsed time is then counted in 60 Hz ticks.
        /// Each loop takes velocity*Drag/60, squares its length, consumes up to 10000/that many
        /// ticks, and subtracts the direction times squared drag times ticks. It stops at zero on
        /// overshoot. The direction is normalized once, before the loop.
        /// </summary>
        private Vector2 ApplyDrag(PhysicsComponent physics, Vector2 currentVelocity, float elapsedSeconds)
        {
            if (currentVelocity == Vector2.Zero)
            {
                return currentVelocity;
            }

            if (currentVelocity.LengthSquared() < 1.0e-4f)
            {
                return Vector2.Zero;
            }

            Vector2 velocity = currentVelocity;

            Vector2 normalizedVelocity = velocity;
            Validate.Value(normalizedVelocity, physics.Owner.GetName());
            normalizedVelocity.Normalize();
            Validate.Value(normalizedVelocity, physics.Owner.GetName());

            float elapsedTicks = elapsedSeconds / (1.0f / 60.0f);
            while (elapsedTicks > 0)
            {
                Vector2 dragMagnitude = Vector2.Multiply(velocity, physics.Drag * (1.0f / 60.0f));
                float dragMultSquared = dragMagnitude.LengthSquared();             
                float ticksPerMultSquared = 100.0f * 100.0f / dragMultSquared;

                float multTicks = MathHelper.Min(ticksPerMultSquared, elapsedTicks);
                elapsedTicks -= multTicks;

                Vector2 drag = Vector2.Multiply(normalizedVelocity, dragMultSquared * multTicks);               

                Validate.Value(drag, physics.Owner.GetName());

                if (drag.LengthSquared() > velocity.LengthSquared())
                {
                    velocity = Vector2.Zero;
                    Validate.Value(velocity, physics.Owner.GetName());
                    break;
                }
                else
                {
                    velocity = Vector2.Subtract(velocity, drag);
                    Validate.Value(velocity, physics.Owner.GetName());
                }
            }

            return velocity;
        }

        /// <summary>
        /// Rotates by SpinVelocity*elapsed, then steps spin toward zero by (|spin|*0.96+4)*elapsed.
        /// Example: spin 10 at 0.1 s gives a step of 1.36. The constant term makes small spins
        /// still come to a stop.
        /// </summary>
        private void UpdateSpin(PhysicsComponent physics, float elapsedSeconds)
        {
            float spinShift = physics.SpinVelocity * elapsedSeconds;
            physics.Owner.shiftAngle(spinShift);
            float decel = (Math.Abs(physics.SpinVelocity) * 0.96f + 4) * elapsedSeconds;
            physics.SpinVelocity = Functions.stepToward(physics.SpinVelocity, 0, decel);
        }

        /// <summary>
        /// Gravity is skipped when ignored, when the thing is not rising at or below RestingZ, or
        /// when surface deceleration is active at or below RestingZ. Otherwise it lowers velocity
        /// and clamps it at -TerminalVelocity.
        /// </summary>
        private void UpdateGravity(PhysicsComponent physics, float elapsedSeconds)
        {
            if (physics.IgnoreGravity)
            {
                return;
            }

            if (physics.UpwardVelocity <= 0.0f && physics.Owner.getZLocation() <= physics.RestingZ)
            {
                return;
            }

            if (physics.SurfaceDeceleration > 0.0f && physics.Owner.getZLocation() <= physics.RestingZ)
            {
                return;
            }

            physics.UpwardVelocity -= physics.Gravity * elapsedSeconds;
            float terminalSpeed = -1.0f * physics.Owner.m_thingData.TerminalVelocity;
            if (physics.UpwardVelocity < terminalSpeed)
            {
                physics.UpwardVelocity = terminalSpeed;
            }
        }

        /// <summary>
        /// Takeoff is detected when the current Z magnitude is below this frame's rise, meaning
        /// within one step of height zero. It fires OnTakeoff and, for units, records the frame.
        /// </summary>
        private void Rising(PhysicsComponent physics, float zChange)
        {
            if (zChange > 0 && Math.Abs(physics.Owner.getZLocation()) < zChange)
            {
                ScriptManager.OnTakeoff(physics.Owner);
                Unit unit = physics.Owner as Unit;
                if (unit != null)
                {
                    unit.LastTakeOffFrame = World.getFrame();
                }
            }
            physics.Owner.ShiftZLocation(zChange, true);
            ScriptManager.OnRising(physics.Owner);
        }

        /// <summary>
        /// Moves first, then checks for reaching RestingZ. Example bounce: velocity -100,
        /// multiplier 0.5 and BounceUpwardForce 20 apply an upward force of 70. A thing already at
        /// or below ground before moving just has its velocity zeroed instead of bouncing.
        /// </summary>
        private void Falling(PhysicsComponent physics, float zChange)
        {
            Thing thing = physics.Owner;
            float groundZ = physics.RestingZ;
            float startZ = thing.getZLocation();
            
            thing.ShiftZLocation(zChange, true);
            ScriptManager.OnFalling(physics.Owner);
            if (thing.getZLocation() <= groundZ)
            {
                float prevUpwardVelocity = physics.UpwardVelocity;
                if (physics.BounceMultiplier > 0.0001f && Math.Abs(physics.UpwardVelocity) > 0.0001f)
                {
                    if(startZ <= groundZ)
                    {
                        physics.UpwardVelocity = 0;
                    }
                    else
                    {
                        float upwardForce = Math.Abs(physics.BounceMultiplier * physics.UpwardVelocity);
                        upwardForce += thing.m_thingData.BounceUpwardForce;
                        physics.UpwardVelocity = 0;
                        physics.ApplyUpwardForce(upwardForce, false, float.MaxValue);
                    }
                }
                else if (physics.SurfaceDeceleration == 0)
                {
                    physics.UpwardVelocity = 0;
                }
                // Touchdown reports velocity before and after. With surface deceleration it fires
                // only when the thing crossed down from above ground this frame.
                if (physics.SurfaceDeceleration == 0 || startZ > groundZ)
                {
                    thing.OnTouchdown(prevUpwardVelocity, physics.UpwardVelocity);
                }
            }
        }
    }    

    /// <summary>
    /// Advances a thing's shake offset, drops the offset once it finishes, and returns the
    /// component's IsShaking.
    /// </summary>
    public sealed class ShakeSystem : ThingSystem
    {
        public ShakeSystem()
            : base(new Type[] { typeof(ShakeComponent) })
        {
        }

        protected override bool UpdateThing(Thing thing, float elapsed)
        {
            // Example: a SpeedModifier of 0.5 doubles the time given to the shake offset.
            elapsed /= World.SpeedModifier;
            ShakeComponent shake = thing.Shake;
            if (shake.ShakeOffset != null)
            {
                shake.ShakeOffset.Update(elapsed);
                if (shake.ShakeOffset.isDone())
                {
                    shake.ShakeOffset = null;
                }
            }
            return shake.IsShaking;
        }
    }

    /// <summary>
    /// Pulls tracked LivingThing targets toward the vacuum owner, releasing them when they get
    /// close, grip hard or die. When Distance is positive it also pulls every unit in range.
    /// </summary>
    public sealed class VacuumSystem : ThingSystem
    {
        /// <summary>
        /// Radius within which pulled things are halted. Both passes compare it squared (6400).
        /// </summary>
        public const float OriginDistance = 80;
        /// <summary>
        /// A target beyond this distance disables the owner while DisableTimeOut is still positive.
        /// </summary>
        private const float DisableDistance = 250;
        
        public VacuumSystem()
            : base(new Type[] { typeof(VacuumComponent) })
        {
        }

        protected override bool UpdateThing(Thing thing, float elapsed)
        {
            if (thing == null || thing.IsDisposed)
            {
                return true;
            }

            VacuumComponent vacuum = thing.Vacuum;

            if (vacuum == null)
            {
                return true;
            }

            List<LivingThing> targets = vacuum.Targets;
            Thing owner = vacuum.Owner;
            if (owner == null || owner.IsDisposed)
            {
                return true;
            }
            int ownerId = vacuum.OwnerId;

            // Counts down on every update. Once it reaches zero or below, the owner is never
            // disabled again.
            vacuum.DisableTimeOut -= elapsed;

            foreach (LivingThing target in targets)
            {
                LivingThing currentTarget = target;
                // Removal is deferred to after the loop, since removing from targets inside the
                // foreach would throw.
                if (currentTarget.IsDisposed || currentTarget.isDead())
                {
                    s_toDelete.Add(currentTarget);
                }
                else
                {

                    // Same time scaling as PhysicsSystem, but per target, using its own
                    // TimeModifierFraction.
                    float tmod = MathHelper.Lerp(World.SpeedModifier, 1.0f, currentTarget.TimeModifierFraction);
                    float ourElapsed = elapsed / tmod;

                    Vector2 diff = owner.getLocation() - currentTarget.getLocation();
                    float gap = diff.LengthSquared();

                    // If we can, disable the owner of this vacuum for a bit when the target gets too far away.
                    // This is the whammo bazooka resolution:  you can't throw a guy halfway across the level.
                    if (ownerId != -1 && vacuum.DisableTimeOut > 0 && gap > DisableDistance * DisableDistance)
                    {
                        // The 0.02 s disable is renewed each frame, so the owner stays disabled as
                        // long as the condition holds.
                        UnitManager.Get(ownerId).Status.disableForDuration(0.02f);
                    }

                    if (gap < OriginDistance * OriginDistance)
                    {
                        currentTarget.Physics.Halt();
                        s_toDelete.Add(currentTarget);
                        continue;
                    }

                    // Targets with Grip above 19 are halted and released instead of being pulled.
                    if (currentTarget.Physics.Grip > 19)
                    {
                        currentTarget.Physics.Halt();
                        s_toDelete.Add(currentTarget);
                        continue;
                    }

                    Vector2 direction = diff;
                    direction.Normalize();

                    direction *= vacuum.Strength * ourElapsed;
                    // Grip above 6 multiplies the pull by (Grip/5) squared. Example: Grip 10 gives
                    // 2² = 4 times the force.
                    if (currentTarget.Physics.Grip > 6)
                    {
                        float divisor = currentTarget.Physics.Grip / 5;
                        direction *= Functions.sqr(divisor);
                    }
                    currentTarget.Physics.ApplyForce(direction);
                    // Targets off the ground also get a fixed downward force of 200 every update.
                    if (!currentTarget.isOnGround())
                    {
                        currentTarget.Physics.ApplyUpwardForce(-200, true, float.MaxValue);
                    }

                    System.Diagnostics.Debug.Assert(currentTarget.BeingVacuumed, "A target that is being vacuumed is unaware of that fact.");
                }
            }

            foreach (LivingThing del in s_toDelete)
            {
                LivingThing currentDel = del;
                targets.Remove(currentDel);
                currentDel.BeingVacuumed = false;


                // A crude attempt to keep Black Holes from letting players turn into a time vortex!
                currentDel.TimeModifierFraction += 1.0f;

                // The assert expects the raised fraction to still lie within 0..1.
                System.Diagnostics.Debug.Assert(currentDel.TimeModifierFraction >= 0f && currentDel.TimeModifierFraction <= 1.0f, 
                                                "Bad TimeModifierFraction caused by vacuum");
            }
            s_toDelete.Clear();

            // The area pass uses raw elapsed with no grip scaling. It skips units without physics,
            // immune units, units sharing a group name with the owner and units beyond Distance,
            // and never adds units to targets.
            if (vacuum.Distance > 0)
            {
                foreach (var potential in UnitManager.GetAll())
                {
                    if (potential.Physics == null)
                    {
                        continue;
                    }

                    if (potential.m_thingData != null && potential.m_thingData.ImmuneToVacuum)
                    {
                        continue;
                    }

                    if (potential.hasGroupName(owner.getGroupNames()))
                    {
                        continue;
                    }

                    Vector2 diff = owner.getLocation() - potential.getLocation();
                    float gap = diff.LengthSquared();

                    if (gap > Functions.sqr(vacuum.Distance))
                    {
                        continue;
                    }

                    if (gap < Functions.sqr(OriginDistance))
                    {
                        potential.Physics.Halt();
                        continue;
                    }

                    Vector2 direction = diff;

                    direction.Normalize();

                    direction *= vacuum.Strength * elapsed;
                    potential.Physics.ApplyForce(direction);

                }
            }
            return true;
        }
        /// <summary>
        /// Static, so it is shared by all VacuumSystem instances. It is cleared at the end of each
        /// update so it starts empty.
        /// </summary>
        private static readonly List<LivingThing> s_toDelete = new List<LivingThing>();
    }

    /// <summary>
    /// Advances a scrolling shift and resets it to zero past a wrap distance, notifying scripts and
    /// refreshing an obstacle owner's light.
    /// </summary>
    public sealed class WrapSystem : ThingSystem
    {
        public WrapSystem() : base(new Type[] { typeof(WrapComponent) })
        {
        }

        protected override bool UpdateThing(Thing thing, float elapsed)
        {
            WrapComponent wrap = thing.Wrap;

            float universeSize = 0;
            float parallaxAmount = thing.GetParallaxAmount();
            // With universeSize at 0, wrapDistance is Offset*parallax. Example: Offset 100 and
            // parallax 0.5 give 50, so the wrap fires once |Shift| exceeds 50.
            float wrapDistance = (universeSize + wrap.Offset) * parallaxAmount;

            wrap.Shift += (wrap.Speed * elapsed);
            // Abs lets negative speeds wrap too, and resetting to 0 discards any overshoot past
            // the distance.
            if (Math.Abs(wrap.Shift) > wrapDistance)
            {
                ScriptManager.onWrapAround(thing);
                wrap.Shift = 0;
            }

            // An obstacle owner with a light has it marked for update on every call.
            Obstacle obstacle = wrap.Owner as Obstacle;
            if (obstacle != null)
            {
                if (obstacle.Light != null)
                    App.GetLightSystem().MarkForUpdate(obstacle.Light);
            }
            return true;
        }
    }
}
