/*
 * Wanders a unit in one of four diagonal directions chosen at random. It alternates a pause
 * (NextTurnDelay) with a run of movement that lasts until NextTurnTime runs out and a new
 * direction is drawn. Each update sends MoveInput a point a short distance ahead along the current
 * direction. A tether turns the direction back toward the owner's TetherLocation once the unit
 * strays beyond TetherDistance. shouldMove halts wandering when the unit cannot move, is
 * disengaged, or wants to attack, depending on the data flags.
 */
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using System;

namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAIRandom : MoveAI
    {
        private Vector2 m_direction;
        private Vector2 UP_RIGHT;
        private Vector2 UP_LEFT;
        private Vector2 DOWN_RIGHT;
        private Vector2 DOWN_LEFT;

        private float NextTurnTime { get; set; }
        private float NextTurnDelay { get; set; }
        private float m_lastTurnTime;
        private int m_prevDirection;

        private float m_tetherDistanceSqrd;

        public MoveAIRandom(MoveAIData data, Unit owner) : base(data, owner)
        {
            m_direction = Vector2.Zero;

            // The diagonals are not unit length: x is 1 and y is 0.5, so each step goes twice as
            // far sideways as vertically, while the tether direction is normalized.
            UP_RIGHT = new Vector2(1f, -.5f);
            UP_LEFT = new Vector2(-1f, -.5f);
            DOWN_RIGHT = new Vector2(1f, .5f);
            DOWN_LEFT = new Vector2(-1f, .5f);

            m_lastTurnTime = 0f;
            m_prevDirection = -1;

            // Squared once here so update can compare against distanceSqrd without a square root.
            m_tetherDistanceSqrd = Functions.sqr(data.TetherDistance);
        }

        /// <summary>
        /// Both timers start at zero, so the first update that passes shouldMove draws a direction
        /// immediately.
        /// </summary>
        public override void update(float elapsedSeconds)
        {
            base.update(elapsedSeconds);

            if (!shouldMove(m_owner))
                return;

            // The delay is spent first; while it is positive no movement input is sent and the
            // turn timer does not run.
            NextTurnDelay -= elapsedSeconds;
            if (NextTurnDelay > 0)
                return;

            NextTurnTime -= elapsedSeconds;
            if (NextTurnTime < 0f)
            {
                //Pick new direction
                int val = Deterministic.RandomInt(4, Deterministic.Key.MOVE_RANDOM_DIRECTION);
                if (val == 0)
                    m_direction = UP_RIGHT;
                else if (val == 1)
                    m_direction = UP_LEFT;
                else if (val == 2)
                    m_direction = DOWN_LEFT;
                else if (val == 3)
                    m_direction = DOWN_RIGHT;

                m_prevDirection = val;

                // Recording the turn time lets onDestinationInvalid tell whether the last turn was
                // under a second ago.
                m_lastTurnTime = World.ElapsedTime;
                PickNextTurnTime();
            }

            float speedBonus = 1f;
            // Slower turners take a longer step: rotation speed 5 gives m_moveDistance times 3,
            // and a zero speed keeps the bonus at 1.
            float turnSpeed = (float)m_owner.GetRotationSpeed();
            if (turnSpeed > 0f)
                speedBonus += 10f / turnSpeed;
            float moveDist = m_moveDistance * speedBonus;

            //If outside the tether distance, turn back towards the tether location
            if (Data.TetherDistance > 0)
            {
                System.Diagnostics.Debug.Assert(m_owner.TetherLocation != Vector2.Zero,
                    m_owner.ToString() + " has no TetherLocation");

                float dist = Functions.distanceSqrd(m_owner.getLocation(), m_owner.TetherLocation);
                // Outside the tether radius the direction is aimed straight back at
                // TetherLocation; if it already points that way nothing changes, otherwise new
                // timers start, which may begin a delay.
                if (dist > m_tetherDistanceSqrd)
                {
                    Vector2 current = m_direction;
                    Vector2 newD = m_owner.TetherLocation - m_owner.getLocation();
                    newD.Normalize();

                    //Is it mostly parallel?
                    if (!Functions.Parallel(current, newD, .0001f))
                    {
                        m_direction = newD;
                        PickNextTurnTime();
                    }
                }
            }

            //This step can cause us to need to turn, so check if newly delayed
            if (NextTurnDelay > 0)
                return;

            // The target point lies moveDist along the direction from the current location, so
            // MoveInput gets a short look-ahead point on each update.
            Vector2 moveOffset = m_direction * moveDist;
            Vector2 moveTo = m_owner.getLocation() + moveOffset;
            m_owner.MoveInput(moveTo, speedFraction: Data.SpeedFraction, includeStopped: true);
        }

        /// <summary>
        /// Draws a fresh run interval and a fresh pause from the same deterministic key, interval
        /// first.
        /// </summary>
        private void PickNextTurnTime()
        {
            NextTurnTime = Deterministic.RandomFloat(Data.RandomTurnIntervalMin, Data.RandomTurnIntervalMax, Deterministic.Key.MOVE_RANDOM_TURN);
            NextTurnDelay = Deterministic.RandomFloat(Data.TurnDelayMin, Data.TurnDelayMax, Deterministic.Key.MOVE_RANDOM_TURN);
        }

        /// <summary>
        /// With StopOnInvalidDestination off, the unit keeps its current direction. Otherwise it
        /// stops, then turns on the next run if its last turn was over a second ago, or after 30
        /// percent of the usual interval if it turned recently (a range of 2–4 becomes 0.6–1.2).
        /// Either way, a fresh delay follows.
        /// </summary>
        public override void onDestinationInvalid()
        {
            if (!Data.StopOnInvalidDestination)
                return;

            m_owner.StopMoving();
            
            if (World.isTimePast(m_lastTurnTime + 1f))
                NextTurnTime = 0f;
            else
                NextTurnTime = Deterministic.RandomFloat(Data.RandomTurnIntervalMin * .3f, Data.RandomTurnIntervalMax * .3f, Deterministic.Key.MOVE_RANDOM_TURN);

            NextTurnDelay = Deterministic.RandomFloat(Data.TurnDelayMin, Data.TurnDelayMax, Deterministic.Key.MOVE_RANDOM_TURN);
        }

        public override void onCannotMakeTurn()
        {
        }

        //If we're within range, then stop and don't do anything fancy.  Just shoot towards our target.
        public override bool shouldMove(Unit unit)
        {
            if (!unit.CanMove())
                return false;

            if (Data.StopWhenDisengaged && !unit.AI.ShouldEngageTarget)
            {
                unit.StopMoving();
                return false;
            }

            Target target = unit.AI.getMoveTarget();
            if (Data.StopToAttack && wantsToAttack(unit, target))
            {
                // StopOnDime decides whether wanting to attack also stops the unit outright;
                // without it the unit only stops receiving new movement input.
                if (unit.Data.StopOnDime)
                    unit.StopMoving();

                return false;
            }

            return true;
        }
    }
}
