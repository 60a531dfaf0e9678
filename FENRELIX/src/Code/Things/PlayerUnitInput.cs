/*
 * Turns one player unit's mouse, gamepad and keyboard input each frame into movement, aiming,
 * weapon fire, use actions and lock-on. HandleInput is the entry point. It picks the control mode
 * and steers any manual-aim reticle, then stops early when input is disabled or a planned path is
 * playing back; while a path is being planned, it routes clicks into the path instead. Otherwise
 * it fires weapons and uses things, updates the attack target and lock-on, and moves the unit by
 * DirectMovement or by IndirectMovement, which uses pathfinding. Those steps share MoveTarget,
 * AttackTarget, LockTarget and ManualTargetingWeapon, each written by one step and read by a later
 * one in the same frame. Vector2.Zero stands for no move target throughout.
 */
using System;
using Microsoft.Xna.Framework;
using System.Linq;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Things.Units.AI;

namespace FENRELIX.Code.Things
{
    public partial class PlayerUnitInput
    {
        /// <summary>
        /// Next point the unit steers toward on its way to MoveTarget, from pathfinding or from the
        /// lock-axis projection; Zero means none, and GroundShift skips it then.
        /// </summary>
        private Vector2 _playerUnitMoveTarget = Vector2.Zero;
        /// <summary>
        /// Pathfinding helper built once for the owner; IndirectMovement asks it for each step and
        /// GroundShift keeps it in step with shifted ground.
        /// </summary>
        private PlayerPathfinding _playerPathfinding;
        /// <summary>
        /// Set when a Use press triggers a use; while Use stays held it blocks attacks in
        /// HandleUseAndWeaponInput and movement in ShouldMove, and it clears on release.
        /// </summary>
        private bool _somethingUsed = false;
        /// <summary>
        /// World time until which lock-on stays active after an auto-lock weapon fired; -1 means no
        /// timed lock. ShouldLock reads it with World.isTimePast.
        /// </summary>
        private float _lockUntilTime = -1f;
        /// <summary>
        /// Weapon that set the timed lock, so UpdateLock can keep that weapon's lock filter on
        /// frames when nothing is fired.
        /// </summary>
        private Weapon _prevLockWeapon = null;
        /// <summary>
        /// World point the unit walks to; Vector2.Zero means no target.
        /// </summary>
        public Vector2 MoveTarget { get; private set; }
        public Thing MoveTargetThing { get; private set; }
        /// <summary>
        /// True after a script's MoveTo; suppresses ScriptManager.OnPlayerMoved and is reset when
        /// the player clicks a new target or the target is cleared.
        /// </summary>
        public bool MoveTargetSetByScript { get; protected set; }
        public LivingThing LastMouseoverTarget { get; private set; }
        public Thing AutoUseOption { get; private set; }
        /// <summary>
        /// Created once in the constructor and only cleared or re-aimed afterwards, so every method
        /// here works on the same instance.
        /// </summary>
        public Target AttackTarget { get; private set; }
        /// <summary>
        /// While this is alive, both movement methods return before moving the unit, and UpdateLock
        /// turns the unit to face it.
        /// </summary>
        public LivingThing LockTarget { get; private set; }
        protected PlayerUnit Owner { get; set; }
        /// <summary>
        /// Manual-aiming weapon whose reticle is being steered; HandleInput keeps it while its
        /// control is held and drops it on release.
        /// </summary>
        public Weapon ManualTargetingWeapon { get; private set; }
        /// <summary>
        /// Seconds left before a gamepad can move the reticle, reloaded from ReticleMoveDelay on
        /// each new manual aim.
        /// </summary>
        private float ManualTargetingDelay { get; set; }
        /// <summary>
        /// Reticle speed factor from 0 to 1, ramped by ReticleMovement and reset whenever the stick
        /// rests.
        /// </summary>
        private float ManualTargetingAcceleration { get; set; }
        private float ManualTargetingTime { get; set; }
        /// <summary>
        /// Negative means free movement; zero or more confines movement to the line through this
        /// angle, forward or backward.
        /// </summary>
        public float LockMovementAngle { get; set; }
        public bool UsingMouse { get; private set; }
        public bool UsingDirectControl { get; private set; }
        /// <summary>
        /// Last target the reticle snapped to, so magnetism does not pull back onto it until
        /// ReMagnetizeTimeOut runs out.
        /// </summary>
        private LivingThing LastMagnetizedTarget { get; set; }
        private float ReMagnetizeTimeOut { get; set; }

        /// <summary>
        /// Owner, the pathfinder and AttackTarget must exist before Reset, because Reset clears
        /// AttackTarget and ClearMoveTarget reads Owner.
        /// </summary>
        public PlayerUnitInput(PlayerUnit owner)
        {
            Owner = owner;
            _playerPathfinding = new PlayerPathfinding(owner);
            AttackTarget = new Target();
            Reset();
        }

        /// <summary>
        /// Drops the move target, the use latch, the axis lock, the timed lock, the attack target
        /// and the lock target.
        /// </summary>
        public void Reset()
        {
            ClearMoveTarget();
            _somethingUsed = false;
            LockMovementAngle = -1f;
            _lockUntilTime = -1f;
            _prevLockWeapon = null;
            AttackTarget.clear();
            LockTarget = null;
        }

        /// <summary>
        /// Zeros both move targets and the script flag, and hides the rally point. Each null check
        /// lets it run when there is no in-game UI or player yet, as during construction.
        /// </summary>
        private void ClearMoveTarget()
        {
            MoveTarget = Vector2.Zero;
            MoveTargetThing = null;
            _playerUnitMoveTarget = Vector2.Zero;
            MoveTargetSetByScript = false;
            InGameUI iui = App.GetScreenManager().GetInGameUI();
            if (iui != null)
            {
                Code.Players.Player player = Owner.GetPlayer();
                if ( player != null )
                {
                    GUI.PlayerUI pui = iui.GetPlayerUI(player.ControllerIndex);
                    if ( pui != null )
                    {
                        pui.hideRallyPoint();
                    }
                }
            }
        }

        /// <summary>
        /// Called on frames without input so stale hover and auto-use choices do not carry over.
        /// </summary>
        public virtual void HandleNoInput()
        {
            AutoUseOption = null;
            LastMouseoverTarget = null;
        }

        /// <summary>
        /// A dead unit only keeps its attack target following the cursor or locked enemy.
        /// </summary>
        public void HandleDeathInput(float elapsedSeconds, InputHandler input)
        {
            Code.Players.Player player = Owner.GetPlayer();
            UpdateAttackTarget(player, input);
        }

        public void HandleInput(float elapsedSeconds, InputHandler input)
        {
            Code.Players.Player player = Owner.GetPlayer();
            // When the player AI drives the unit, device modes are ignored so mouse- and
            // stick-specific paths stay off.
            if (player.ShouldUsePlayerAI())
            {
                UsingMouse = false;
                UsingDirectControl = false;
            }
            else
            {
                UsingMouse = input.UsingMouse;
                // With gamepad cursor control on, direct control is off, so the gamepad moves by
                // cursor through IndirectMovement.
                UsingDirectControl = input.UsingDirectControl && !ConfigOptions.GamepadCursorControl;
            }

            //controling stopping...
            if (input.IsDown(Controls.Stop))
            {
                ClearMoveTarget();
            }

            // Pins the goal angle to the current facing, so the unit only turns if a later step
            // this frame sets a new goal.
            if (Owner.Data.ImpulseRotation)
            {
                Owner.SetGoalAngle(Owner.getAngle());
            }

            // Runs before the input-enabled check, so the reticle of a held manual-aim weapon
            // keeps moving and keeps feeding its target even when orders are blocked.
            if ( ManualTargetingWeapon != null )
            {
                bool controlIsDown = input.IsDown(ManualTargetingWeapon.Control);
                if (controlIsDown)
                {
                    ReticleMovement(input, elapsedSeconds);
                    ManualTargetingWeapon.setTarget(AttackTarget);                    
                }
                else
                {
                    ManualTargetingWeapon = null;
                }
            }

            if (!Owner.IsInputEnabled())
            {
                return;
            }

            // A planned turn: while planning, clicks and weapon presses go into the unit's path;
            // while it plays back, the unit takes no orders.
            if (Owner.Path.IsExecuting)
            {
                // Playback of a planned path ignores all orders.
                return;
            }
            if (Owner.Path.IsPlanning)
            {
                PlanInput(player, input);
                return;
            }

            // Weapons and use go first, so the lock and movement below see what was queued this
            // frame.
            HandleUseAndWeaponInput(input);

            // A trigger-locked weapon takes over: only its lock is updated, the rally point is
            // hidden and no movement input is handled.
            if ( Owner.TriggerLockedWeapon != null )
            {
                UpdateLock(input, Owner.TriggerLockedWeapon);
                GUI.PlayerUI pui = App.GetScreenManager().GetInGameUI().GetPlayerUI(Owner.GetPlayer().ControllerIndex);
                pui.hideRallyPoint();
                return;
            }

            if (!player.AllowInput && !ConfigOptions.GodMode)
            {
                return;
            }

            // The first queued weapon can shape this frame's aiming and movement through its data
            // flags.
            Code.Combat.Weapon inputBlockingWeapon = Owner.Arsenal.GetFirstWeaponQueued();
            // The cursor does not drive the attack target while a reticle is steered manually, so
            // the reticle is not overwritten.
            if ( ManualTargetingWeapon == null && (inputBlockingWeapon == null || !inputBlockingWeapon.Data.ManualAiming ))
            {
                UpdateAttackTarget(player, input);
            }            

            UpdateLock(input, inputBlockingWeapon);            

            bool forceMove = false; 

            if ( inputBlockingWeapon != null )
            {
                if ( inputBlockingWeapon.Data.ForceForwardMoveInput )
                {
                    // The forward push happens before BlockMoveInput is checked, so a weapon can
                    // force forward motion and still block steering.
                    Owner.MoveInput(Owner.getAngle(), 1f, false, elapsedSeconds);                    
                }
                if ( inputBlockingWeapon.Data.BlockMoveInput )
                {
                    return;
                }
                forceMove = inputBlockingWeapon.Data.ForceIndirectMoveInput;
            }

            if ( Owner.Arsenal.ShouldBlockMoveInput() )
            {
                return;
            }
            
            Vector2 moveVector;
            if ( UsingDirectControl )
            {
                moveVector = DirectMovement(input, elapsedSeconds);
            }
            else
            {
                Code.Players.PlayerAI ai = Owner.GetPlayer().AI;
                // An AI-driven player's own move target replaces MoveTarget before indirect
                // movement runs, when it has one.
                if ( Owner.GetPlayer().ShouldUsePlayerAI() && ai != null && ai.MoveTarget != Vector2.Zero )
                {
                    MoveTarget = ai.MoveTarget;
                }
                moveVector = IndirectMovement(elapsedSeconds, input, forceMove);                
            }

            // Scripts hear of player movement only for movement the player chose.
            if (moveVector != Vector2.Zero && !MoveTargetSetByScript)
            {
                ScriptManager.OnPlayerMoved();
            }
        }

        /// <summary>
        /// While planning: a Move click adds a location to the path (not a click held from the
        /// HUD) and leaves the planned-move marker, whose sound plays once a click; a weapon's
        /// press plans an attack at the cursor from the last location.
        /// </summary>
        private void PlanInput(Code.Players.Player player, InputHandler input)
        {
            // Refreshes LastMouseoverTarget, which PlanAttack receives as the attack's target
            // thing.
            UpdateAttackTarget(player, input);
            Vector2 target = input.GetCursorWorldLocation();
            if (input.WasPressed(Controls.Move) && !player.RequireMoveRelease)
            {
                Owner.Path.Locations.Add(target);
                AnimationManager.World.Create("PlannedMoveMarker", target);
            }
            if (!input.IsDown(Controls.Move)) player.RequireMoveRelease = false;
            // Only the four equipped slots are checked, and a weapon is planned only if
            // WeaponUI.canFire allows it.
            for (int slot = 0; slot < 4; slot++)
            {
                Weapon weapon = Owner.Arsenal.getEquippedWeapon(slot);
                if (weapon != null && weapon.Control != null && input.WasPressed(weapon.Control) && GUI.WeaponUI.canFire(player, weapon))
                {
                    Owner.PlanAttack(weapon, target, LastMouseoverTarget);
                }
            }
        }

        /// <summary>
        /// Decides whether the manual reticle may move. Blink weapons always may, even onto hidden
        /// spots; others need valid projectile data, a nonzero fuse or a barrel longer than 1, and
        /// a positive ReticleMoveSpeed.
        /// </summary>
        private bool CanMoveReticle()
        {
            //free targeting weapons can move onto hidden targets.
            if (ManualTargetingWeapon.Data.m_type == Code.WeaponData.WeaponType.BLINK)
            {
                return true;
            }
            //if we don't have a valid projectile
            else if ( ManualTargetingWeapon.GetValidProjectileData() == null )
            {
                return false;
            }
            //if the projectile doesn't have a lifetime
            else if ( (ManualTargetingWeapon.getProjectileData().Fuse == 0f && ManualTargetingWeapon.Data.BarrelLength <= 1f) ||
                //or my move speed is 0.
                Owner.Data.PlayerUnitData.ReticleMoveSpeed <= 0f)
            {
                return false;
            }
            //otherwise.
            return true;
        }

        private void ReticleMovement(InputHandler input, float elapsedSeconds)
        {
            // The magnetism timeout counts down every frame; at zero the last snapped target may
            // attract the reticle again.
            ReMagnetizeTimeOut -= elapsedSeconds;
            if ( ReMagnetizeTimeOut <= 0f)
            {
                LastMagnetizedTarget = null;
            }

            ManualTargetingDelay -= elapsedSeconds;
            // The start delay only holds back a gamepad without player AI; acceleration and time
            // are zeroed so the reticle starts slowly once the delay is over.
            if ( ManualTargetingDelay > 0f && !UsingMouse && Owner.GetPlayer().AI == null)
            {
                ManualTargetingAcceleration = 0f;
                ManualTargetingTime = 0f;
                return;
            }

            if (!CanMoveReticle())
            {
                return;
            }

            // Stick and directional input are summed, so both held together push harder than one.
            Vector2 rawInput = Vector2.Zero;
            if (!UsingMouse)
            {
                rawInput += input.GetLeftStickLocation();
                rawInput += input.GetDirection();
            }
            // A resting gamepad stick resets acceleration, so each new push starts slow again.
            if (rawInput == Vector2.Zero && !UsingMouse)
            {
                ManualTargetingAcceleration = 0f;
            }
            else
            {
                ManualTargetingTime += elapsedSeconds;
                // Acceleration rises 4 per second: at 60 frames per second it gains 1/15 per frame
                // and reaches full speed after 15 frames, about 0.25 s.
                ManualTargetingAcceleration += 4f * elapsedSeconds;
                ManualTargetingAcceleration = Functions.clamp(ManualTargetingAcceleration, 0f, 1f);
                Vector2 newTargetLocation;
                if (UsingMouse)
                {
                    newTargetLocation = input.GetCursorWorldLocation();
                    AttackTarget.setTargetLocation(newTargetLocation);
                }
                else
                {
                    Vector2 shift = rawInput;
                    // The stick's Y is flipped to match world Y before shaping and scaling.
                    shift.Y *= -1;
                    shift = Functions.SqrPreserveSigns(shift);
                    // Example: ReticleMoveSpeed 600, acceleration 0.5 and 1/60 s give a step of 5
                    // units per unit of shaped stick input.
                    shift *= Owner.Data.PlayerUnitData.ReticleMoveSpeed * ManualTargetingAcceleration * elapsedSeconds;
                    newTargetLocation = AttackTarget.getLocation() + shift;
                    AttackTarget.setTargetLocation(newTargetLocation);
                }
                // Keeps the reticle within barrel length plus range of the weapon's owner.
                // Example: barrel 20 and range 300 give 320, so a reticle 400 units out is pulled
                // back to 320 along the same line.
                float maxDistance = ManualTargetingWeapon.Data.BarrelLength + ManualTargetingWeapon.getRange(false);
                Vector2 distanceVector = AttackTarget.getLocation() - ManualTargetingWeapon.Owner.Location;
                if ( distanceVector.LengthSquared() > Functions.sqr(maxDistance) )
                {
                    distanceVector.Normalize();
                    distanceVector *= maxDistance;
                    newTargetLocation = ManualTargetingWeapon.Owner.Location + distanceVector;
                    AttackTarget.setTargetLocation(newTargetLocation);
                }
            }

            // Magnetism only acts on a gamepad near rest: squared stick length at most 0.1, about
            // 0.32 in length.
            if (rawInput.LengthSquared() > 0.1f || UsingMouse )
            {
                return;
            }

            LivingThing newMagnetzedTarget = FindMangetismTarget();

            if ( newMagnetzedTarget != null )
            {
                // The target just snapped to does not pull again; its timeout is refreshed, so the
                // player can steer off it freely.
                if ( newMagnetzedTarget == LastMagnetizedTarget )
                {
                    ReMagnetizeTimeOut = Owner.Data.PlayerUnitData.ReticleReMagnetizeTimeout;
                    return;
                }
                else if ( AttackTarget.getLocation() == newMagnetzedTarget.getLocation() )
                {
                    AttackTarget.setTargetThing(newMagnetzedTarget);
                    LastMagnetizedTarget = newMagnetzedTarget;
                    ReMagnetizeTimeOut = Owner.Data.PlayerUnitData.ReticleReMagnetizeTimeout;
                    return;
                }

                // Otherwise the reticle moves toward the candidate at ReticleMagnetismSpeed.
                // Example: speed 600 at 1/60 s moves 10 units a frame, and a candidate 6 units
                // away is snapped to instead.
                Vector2 difference = newMagnetzedTarget.getLocation() - AttackTarget.getLocation();
                float distanceSqrd = difference.LengthSquared();
                difference.Normalize();
                Vector2 magneticMovement = difference * Owner.Data.PlayerUnitData.ReticleMagnetismSpeed * elapsedSeconds;
                if ( magneticMovement.LengthSquared() > distanceSqrd)
                {
                    AttackTarget.setTargetThing(newMagnetzedTarget);
                    LastMagnetizedTarget = newMagnetzedTarget;
                    ReMagnetizeTimeOut = Owner.Data.PlayerUnitData.ReticleReMagnetizeTimeout;
                    return;
                }
                else
                {
                    Vector2 newTargetLocation = AttackTarget.getLocation() + magneticMovement;
                    AttackTarget.setTargetLocation(newTargetLocation);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the AutoLockable thing nearest the reticle within ReticleMagnetismDistance,
        /// skipping the owner and anything at the owner's location; on ties the first one found
        /// wins, because only a strictly smaller distance replaces it.
        /// </summary>
        private LivingThing FindMangetismTarget()
        {
            LivingThing magnetTarget = null;
            float shortestDistance = float.MaxValue;
            foreach ( LivingThing testTarget in ThingManager.AutoLockable )
            {
                if ( testTarget == Owner)
                {
                    continue;
                }
                if ( testTarget.getLocation() == Owner.getLocation())
                {
                    continue;
                }
                float dist = Functions.distanceSqrd(testTarget.getLocation(), AttackTarget.getLocation());
                if ( dist > Functions.sqr(Owner.Data.PlayerUnitData.ReticleMagnetismDistance))
                {
                    continue;
                }
                if ( dist < shortestDistance)
                {
                    magnetTarget = testTarget;
                    shortestDistance = dist;
                }
            }
            return magnetTarget;
        }

        /// <summary>
        /// Movement for direct control. With a mouse, holding Move sets a target that becomes a
        /// direction; stick and directional input are added on top. The sum is rotated, turned into
        /// an angle and passed to MoveInput. Returns the rotated vector, or zero when a live
        /// LockTarget stops movement.
        /// </summary>
        private Vector2 DirectMovement(InputHandler input, float elapsedSeconds)
        {
            Vector2 moveVector = Vector2.Zero;
            if ( Controls.Move != null && Controls.Move.Enabled)
            {
                GUI.PlayerUI pui = App.GetScreenManager().GetInGameUI().GetPlayerUI(Owner.GetPlayer().ControllerIndex);
                if (UsingMouse)
                {
                    // Stop, or arrival within MinMoveDistance of the target, halts the unit;
                    // MoveTarget itself is left as is here.
                    if (input.WasPressed(Controls.Stop) || (MoveTarget != Vector2.Zero && Vector2.DistanceSquared(Owner.Location, MoveTarget) < Functions.sqr(Owner.Data.PlayerUnitData.MinMoveDistance)))
                    {
                        Owner.StopMoving();
                    }
                    // As in ShouldMove, a Move held since a click the player must release first (a
                    // menu's) sets no target until it is released.
                    else if (input.IsDown(Controls.Move) && !Owner.GetPlayer().RequireMoveRelease)
                    {
                        Vector2 cursorLocation = input.GetCursorWorldLocation();
                        // Clicks closer than MinMoveDistance set no target, so the unit does not
                        // jitter on the spot.
                        if (Vector2.DistanceSquared(Owner.Location, cursorLocation) > Functions.sqr(Owner.Data.PlayerUnitData.MinMoveDistance))
                        {
                            MoveTarget = cursorLocation;
                            AnimationManager.World.Create("MoveMarker", MoveTarget);
                        }
                    }
                    if (!input.IsDown(Controls.Move)) Owner.GetPlayer().RequireMoveRelease = false;
                    if (MoveTarget != Vector2.Zero)
                    {
                        // Only the direction to the target is used, with Y flipped so it adds to
                        // stick input before everything goes through rotateInput.
                        Vector2 moveTargetInput = MoveTarget - Owner.Location;
                        moveTargetInput.Y *= -1f;
                        moveTargetInput.Normalize();
                        moveVector += moveTargetInput;
                        // The rally point shows only for a human player with a target, Move
                        // released, no auto-use target, no axis lock and input allowed.
                        if (input.IsDown(Controls.Move) || MoveTarget == Vector2.Zero || Owner.GetPlayer().AutoUseTarget != null || LockMovementAngle >= 0f || !Owner.GetPlayer().AllowInput)
                        {
                            pui.hideRallyPoint();
                        }
                        else if (Owner.GetPlayer().AI == null)
                        {
                            pui.showRallyPoint(MoveTarget);
                        }
                    }
                    else
                    {
                        pui.hideRallyPoint();
                    }
                }
                else
                {
                    // Without a mouse there is no click target; movement comes from the stick
                    // alone.
                    ClearMoveTarget();
                }

                moveVector += input.GetLeftStickLocation();
                moveVector += input.GetDirection();
            }

            Vector2 rawMoveVector = Functions.rotateInput(moveVector);

            bool isFirstFrame = false;

            // When the mouse asks for a turn of between 20 and 99 degrees, the vector becomes the
            // facing plus 0.2 of the unit vector toward the request, so the unit curves round
            // instead of pivoting.
            if (UsingMouse && !Owner.IsStrafing && rawMoveVector != Vector2.Zero)
            {
                float goalAngle = Functions.GetAngle(Vector2.Zero, rawMoveVector);
                float goalArc = Functions.arcDistance(Owner.Angle, goalAngle);
                if (goalArc < 99f / 180f * (float)System.Math.PI && goalArc > 20f / 180f * (float)Math.PI)
                {
                    Vector2 catTurn = Vector2.Subtract(rawMoveVector, Owner.Direction);
                    catTurn.Normalize();
                    catTurn = Vector2.Multiply(catTurn, 0.2f);
                    rawMoveVector = Vector2.Add(Owner.Direction, catTurn);
                }

            }

            float targetAngle = 0f;

            if (rawMoveVector != Vector2.Zero)
            {
                targetAngle = Functions.GetAngle(Vector2.Zero, rawMoveVector);
                // Snaps to whichever direction along the lock axis is nearer. Example: lock 0 and
                // input 2.8 rad give arcs of 2.8 and about 0.34, so the unit moves along π,
                // backwards on the axis.
                if (LockMovementAngle >= 0f)
                {
                    float arc1 = Functions.arcDistance(targetAngle, LockMovementAngle);
                    float arc2 = Functions.arcDistance(targetAngle, LockMovementAngle + (float)System.Math.PI);
                    if (arc1 < arc2)
                    {
                        targetAngle = LockMovementAngle;
                    }
                    else
                    {
                        targetAngle = LockMovementAngle + (float)System.Math.PI;
                    }
                }
                
                // Any movement cancels the idle fidget and reschedules the next one.
                Owner.cancelAnimation(Owner.m_thingData.FidgetGraphic);
                Owner.SetNextFidgetTime();
                bool trueStrafe = LockTarget != null && LockTarget.isAlive();
                if (trueStrafe)
                {
                    return Vector2.Zero;
                }
                Owner.ControlAnimations(1f, targetAngle, trueStrafe);
                Owner.MoveInput(targetAngle, 1f, trueStrafe, elapsedSeconds);
                // A Pass press while moving queues the offered auto-use: the unit heads to its use
                // location and it flashes.
                if (AutoUseOption != null && (input.WasPressed(Controls.Pass) || isFirstFrame) )
                {
                    MoveTarget = AutoUseOption.getUseLocation(false);
                    AutoUseOption.flashForDuration(Color.White, 4, AutoUseOption.Interaction.Data.UseQueuedFlashDuration);
                    ScriptManager.OnAutoUseQueued(AutoUseOption);
                }
            }
            else
            {
                // With no movement, the auto-use offer lapses; ForceInput still pushes the unit
                // forward at full speed.
                AutoUseOption = null;
                if ( Owner.ForceInput )
                {
                    Owner.MoveInput(Owner.getAngle(), 1f, false, elapsedSeconds);
                }
            }
            return rawMoveVector;
        }

        /// <summary>
        /// Click-to-move for cursor play: Move, or a forced move, aims MoveTarget at the cursor, at
        /// the edge of a hovered enemy's range, or at an auto-use target's use location.
        /// Pathfinding then picks the next step, which is fed to MoveInput. Returns the offset to
        /// that step, or zero when a live LockTarget stops movement.
        /// </summary>
        private Vector2 IndirectMovement(float elapsedSeconds, InputHandler input, bool forceMove = false)
        {
            Vector2 cursorOffset = input.GetCursorLocation();
            Vector2 worldPosition = Functions.screenToWorldLocation(cursorOffset);
            Vector2 newMoveTarget = worldPosition;
            Vector2 moveVector = Vector2.Zero;
            if ( input.WasPressed(Controls.Stop))
            {
                Owner.StopMoving();
            }
            else if (forceMove || ShouldMove(input))
            {
                Weapon weapon = Owner.GetReticleWeapon();
                // When hovering an enemy with a reticle weapon, the unit walks only to within
                // approach range. Example: range 200 and polygon radius 20 give 220; from 500 away
                // the target is placed 216 units from the enemy on the line toward the unit.
                if ( LastMouseoverTarget != null && weapon != null )
                {
                    float approachRange = weapon.Data.MouseApproachRange;
                    // A weapon without its own approach range uses its maximum range.
                    if ( approachRange <= 0f)
                    {
                        approachRange = weapon.getMaxRange();
                    }
                    Polygon p = LastMouseoverTarget.getGeometry().getPolygon();
                    if ( p != null )
                    {
                        float myRadius = p.Radius;
                        approachRange += myRadius;
                    }
                    float distToTarget = Functions.distance(Owner, LastMouseoverTarget);
                    if ( distToTarget >= approachRange )
                    {
                        Vector2 target = LastMouseoverTarget.getLocation();
                        Vector2 lineToUs = Vector2.Subtract(Owner.getLocation(), target);
                        lineToUs.Normalize();
                        Vector2 shortenedLine = Vector2.Multiply(lineToUs, approachRange - 4);
                        newMoveTarget = Vector2.Add(target, shortenedLine);
                    }
                }
                if (!Owner.Data.PlayerUnitData.AutoUseMoveOnly)
                {
                    Vector2 distance = Vector2.Subtract(newMoveTarget, Owner.getLocation());
                    // A click sets a target only with no auto-use target pending, beyond
                    // MinMoveDistance, and for a human-driven player.
                    if ( Owner.GetPlayer().AutoUseTarget == null && 
                        distance.LengthSquared() > Functions.sqr(Owner.Data.PlayerUnitData.MinMoveDistance) && 
                        !Owner.GetPlayer().ShouldUsePlayerAI())
                    {
                        MoveTarget = newMoveTarget;
                        MoveTargetSetByScript = false;
                    }                    
                }
                // A fresh Move or select press on something usable sends the unit to that thing's
                // use location, overriding the plain click target.
                if (Owner.Data.PlayerUnitData.CanAutoUse)
                {
                    bool wasEventPressed = false;
                    if (Owner.Data.PlayerUnitData.AutoUseMoveOnly)
                    {
                        wasEventPressed = input.WasSelectPressed();
                    }
                    else
                    {
                        wasEventPressed = input.WasPressed(Controls.Move);
                    }
                    if ( wasEventPressed )
                    {
                        Thing testTarget = Owner.GetPlayer().FindAutoUseTarget(newMoveTarget, true);
                        if ( testTarget != null )
                        {
                            MoveTarget = testTarget.getUseLocation(false);
                        }
                    }
                }
            }

            if (MoveTarget != Vector2.Zero)
            {
                if (LockMovementAngle >= 0f)
                {
                    // Under an axis lock, the offset to the target is projected onto the axis.
                    // Example: axis along +X and an offset of (30, 40) give a move of (30, 0);
                    // projections within MinMoveDistance give no move.
                    Vector2 distanceVecter = MoveTarget - Owner.getLocation();
                    Vector2 projVect = Functions.CalcUnitVector(LockMovementAngle);
                    float distanceMag = Vector2.Dot(distanceVecter, projVect);
                    distanceVecter = projVect * distanceMag;
                    if (distanceVecter.LengthSquared() > Functions.sqr(Owner.Data.PlayerUnitData.MinMoveDistance))
                    {
                        moveVector = distanceVecter;
                        _playerUnitMoveTarget = Owner.getLocation() + moveVector;
                    }
                    else
                    {
                        moveVector = Vector2.Zero;
                    }
                }
                else
                {
                    bool forceResetPathfinding = false;
                    // Pathfinding restarts on a fresh Move press or on the frame the unit took
                    // off, so an old route is not reused.
                    if (input.WasPressed(Controls.Move) || Owner.LastTakeOffFrame == World.getFrame() )
                    {
                        forceResetPathfinding = true;
                    }
                    // The last argument is true when the mouse has not moved this frame.
                    _playerUnitMoveTarget = _playerPathfinding.CalcMoveTarget(elapsedSeconds, MoveTarget, forceResetPathfinding, !input.WasMouseMoved());                    
                    moveVector = _playerUnitMoveTarget - Owner.getLocation();
                }
            }
            else
            {
                ClearMoveTarget();
            }

            float targetAngle = 0f;
            if ( moveVector != Vector2.Zero )
            {
                targetAngle = Functions.GetAngle(Vector2.Zero, moveVector);
                Owner.cancelAnimation(Owner.m_thingData.FidgetGraphic);
                Owner.SetNextFidgetTime();
            }
            bool strafing = LockTarget != null && LockTarget.isAlive();
            if (strafing)
            {
                return Vector2.Zero;
            }
            Owner.ControlAnimations(1f, targetAngle, strafing);
            // A step that is zero or equal to the current location means arrival: the unit gets
            // zero speed and the target is cleared, unless ForceInput pushes it on.
            if ( _playerUnitMoveTarget != Vector2.Zero && _playerUnitMoveTarget != Owner.getLocation())
            {
                Owner.MoveInput(_playerUnitMoveTarget, 1f, strafing, elapsedSeconds, false);
            }
            else
            {
                Owner.MoveInput(Owner.Angle, 0f, strafing, 1f);
                ClearMoveTarget();
                if (Owner.ForceInput)
                {
                    Owner.MoveInput(Owner.getAngle(), 1f, false, elapsedSeconds);
                }
            }
            GUI.PlayerUI pui = App.GetScreenManager().GetInGameUI().GetPlayerUI(Owner.GetPlayer().ControllerIndex);
            // Same rally-point rule as in DirectMovement.
            if (input.IsDown(Controls.Move) || MoveTarget == Vector2.Zero || Owner.GetPlayer().AutoUseTarget != null || LockMovementAngle >= 0f || !Owner.GetPlayer().AllowInput)
            {
                pui.hideRallyPoint();
            }
            else if (Owner.GetPlayer().AI == null)
            {
                pui.showRallyPoint(MoveTarget);
            }

            return moveVector;
        }

        /// <summary>
        /// Keeps AttackTarget on the player's locked enemy, or on the cursor's world point, and
        /// records what the cursor hovers. Without mouse or gamepad cursor the target is cleared.
        /// </summary>
        private void UpdateAttackTarget(Code.Players.Player player, InputHandler input)
        {
            //if not using mouse don't use Attack target.
            if (!UsingMouse && !ConfigOptions.GamepadCursorControl)
            {
                AttackTarget.clear();
                return;
            }

            //if we have a locked enemy then that is out target.
            if (player.LockedAttackTarget != null)
            {
                AttackTarget.setTargetThing(player.LockedAttackTarget);
            }
            else //otherwise update the attack target to be the mouse.
            {
                Vector2 cursorOffset = input.GetCursorLocation();
                Vector2 testTarget = Functions.screenToWorldLocation(cursorOffset);

                LastMouseoverTarget = null;
                LastMouseoverTarget = player.GetMouseoverTarget(testTarget);
                // While a trigger-locked weapon is active, the cursor location does not move the
                // attack target, though the hovered thing is still recorded.
                if ( Owner.TriggerLockedWeapon == null )
                {
                    if ( LastMouseoverTarget != null )
                    {
                        AttackTarget.setTargetLocation(testTarget);
                    }
                    else
                    {
                        AttackTarget.setTargetLocation(testTarget);
                    }
                }
            }
        }

        protected Weapon UniversalAttack(InputHandler input)
        {
            if (!Owner.CanAttack())
            {
                return null;
            }
            Code.Players.Player player = Owner.GetPlayer();
            if (player.ReticleSlot == Weapon.SlotType.NONE)
            {
                return null;
            }
            Weapon weapon = Owner.GetReticleWeapon();
            if ( weapon == null )
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Checks whether the weapon may fire now, works out its angle and target, and queues it.
        /// Returns false when blocked, including the no-ammo case, which beeps only on a fresh
        /// mouse press.
        /// </summary>
        protected bool AttemptFireWeapon(InputHandler input, Weapon weapon, bool newInput)
        {
            Code.Players.Player player = Owner.GetPlayer();
            if (!Owner.CanAttack())
            {
                if ( newInput && player.ControllerIndex == InputHandler.MouseControllerIndex )
                {
                    AudioManager.PlayCue3D(weapon.Data.NoAmmoSound, Owner);
                }
                return false;
            }
            // A weapon that needs its control released fires only on a fresh press.
            if (weapon.RequireControlRelease && !newInput)
            {
                return false;
            }
            // Holds back this weapon while another cast weapon is charged past its minimum and its
            // control is released, so that cast goes out first.
            if ( weapon.Data.BlockTriggerIfCastQueuedToRelease )
            {
                Weapon castWeapon = Owner.Arsenal.CastWeapon;
                if ( castWeapon != null && castWeapon != weapon )
                {
                    if ( castWeapon.getFractionCharged() > castWeapon.Data.MinChargeToFire && !input.IsDown(castWeapon.Control))
                    {
                        return false;
                    }
                }
            }
            float targetAngle = 0f;
            Vector2 targetLocation = Vector2.Zero;
            LivingThing targetThing = null;
            if (weapon.Data.ManualAiming)
            {
                // On the first frame of manual aiming the reticle starts at the usual target.
                // Without one, it starts ahead along the aim angle at the effective range capped
                // at 540; example: a range of 800 places it 540 units out from the fire offset.
                if (ManualTargetingWeapon != weapon)
                {
                    CalcTargetInfo(input, weapon, out targetAngle, out targetLocation, out targetThing);
                    ManualTargetingDelay = Owner.Data.PlayerUnitData.ReticleMoveDelay;
                    if (targetLocation == Vector2.Zero && targetThing == null)
                    {
                        float effectiveRange = weapon.CalcEffectiveRange();
                        effectiveRange = MathHelper.Min(effectiveRange, 540f);
                        targetLocation = Functions.shift(Owner.getLocation() + weapon.getFireOffset(targetAngle), targetAngle, effectiveRange);
                    }
                    AttackTarget.setTarget(targetLocation, targetThing);
                    // Manual aiming drops the lock so the reticle is not pulled back to it.
                    LockTarget = null;
                }
                ManualTargetingWeapon = weapon;
                targetAngle = Functions.GetAngle(Owner.getLocation(), AttackTarget.getLocation());
            }
            else
            {
                CalcTargetInfo(input, weapon, out targetAngle, out targetLocation, out targetThing);
            }
            // Predicted input for the Cast control counts as fired without queueing anything.
            if (input.IsPrediction && weapon.Control == Controls.Cast ) return true;
            weapon.FreshTriggerPull = newInput;
            QueueWeaponFire(weapon, targetAngle);
            return true;
        }

        /// <summary>
        /// Turns the unit toward the shot and queues it; manual-aim weapons keep the target
        /// HandleInput sets each frame instead.
        /// </summary>
        private void QueueWeaponFire(Weapon weapon, float targetAngle)
        {
            Owner.SetGoalAngle(targetAngle);
            if ( !weapon.Data.ManualAiming)
            {
                weapon.setTarget(AttackTarget);
            }
            Owner.Arsenal.QueueWeaponFire(weapon);
        }

        /// <summary>
        /// Order of priority: a LockTarget decides everything; otherwise the cursor sets the
        /// location while the control is held, the location sets the angle when the weapon uses
        /// target angles, and a pushed stick overrides the angle. The target thing is the hovered
        /// one.
        /// </summary>
        private void CalcTargetInfo(InputHandler input, Weapon weapon, out float targetAngle, out Vector2 targetLocation, out LivingThing targetThing)
        {
            if (LockTarget != null) //lock target overrides everything else.
            {
                targetAngle = Functions.GetAngle(Owner, LockTarget);
                targetLocation = LockTarget.Location;
                targetThing = LockTarget;
                return;
            }
            targetAngle = Owner.getAngle();
            Code.Validate.Value(targetAngle, Owner.GetName());
            if (UsingMouse && Owner.GetPlayer().LockedAttackTarget == null) //otherwise locked target overrides mouse target.
            {
                if (input.IsDown(weapon.Control))
                {
                    if (LastMouseoverTarget != null)
                    {
                        AttackTarget.setTargetLocation(input.GetCursorWorldLocation());
                    }
                    else
                    {
                        AttackTarget.setTargetLocation(input.GetCursorWorldLocation());
                    }
                }
            }
            targetLocation = AttackTarget.getLocation();
            if (targetLocation != Vector2.Zero && weapon.Data.UseTargetAngle)
            {
                targetAngle = Functions.GetAngle(Owner.getLocation(), targetLocation);
                Code.Validate.Value(targetAngle, Owner.GetName());
            }

            if (!UsingMouse)
            {
                Vector2 aimVector = Vector2.Zero;
                aimVector += input.GetLeftStickLocation();
                aimVector += input.GetDirection();
                if (aimVector != Vector2.Zero)
                {
                    Vector2 rawMoveVector = Functions.rotateInput(aimVector);
                    targetAngle = Functions.GetAngle(Vector2.Zero, rawMoveVector);
                    Code.Validate.Value(targetAngle, Owner.GetName());
                }
            }
            targetThing = LastMouseoverTarget;
        }

        /// <summary>
        /// A trigger-locked weapon is driven every frame as held input and checked for timing
        /// bonus, skipping use and other weapons. Otherwise a Use press, or forced select frames,
        /// uses the current non-automatic use target and blocks attacks until Use is released.
        /// </summary>
        private void HandleUseAndWeaponInput(InputHandler input)
        {
            if (Owner == null) return;
            if (Owner.TriggerLockedWeapon != null)
            {
                AttemptFireWeapon(input, Owner.TriggerLockedWeapon, false);
                Owner.TriggerLockedWeapon.CheckTimingBonus(input);
                return;
            }
            Code.Players.Player player = Owner.GetPlayer();
            if (player == null) return;
            bool allowAttack = Owner.IsAllowedToAttack();
            Thing useThing = player.UseTarget;
            if (useThing != null && useThing.Interaction != null && !useThing.Interaction.Data.AutoActivate )
            {
                if (input.WasPressed(Controls.Use) || input.ForceSelectPressFrames > 0)
                {
                    player.UseThing(input.DoFx);
                    _somethingUsed = true;
                    allowAttack = false;
                }
            }
            if (_somethingUsed)
            {
                if (input.IsDown(Controls.Use))
                {
                    allowAttack = false;
                }
                else
                {
                    _somethingUsed = false;
                }
            }

            if (allowAttack)
            {
                CheckMainWeaponSlots(input);
            }
        }


        /// <summary>
        /// Checks the throw weapon, or the airborne cast weapon while airborne, then the four
        /// slots. A fresh press of an interrupting weapon replaces the current one: its charge is
        /// cancelled, it is reloaded, its full-auto is blocked, the continuous weapon is cooled and
        /// its queue entry is removed.
        /// </summary>
        protected void CheckMainWeaponSlots(InputHandler input)
        {
            Weapon firedWeapon = null;
            Weapon weapon = CheckWeaponNameInput(input, Owner.Data.ThrowWeapon);
            bool newInput;
            if (weapon != null)
            {
                newInput = input.WasPressed(weapon.Control);
                AttemptFireWeapon(input, weapon, newInput);
                firedWeapon = weapon;
            }
            else if ( Owner.IsAirborneAny())
            {
                weapon = CheckWeaponNameInput(input, Owner.Data.AirborneCastWeapon);
                if (weapon != null)
                {
                    newInput = input.WasPressed(weapon.Control);
                    AttemptFireWeapon(input, weapon, newInput);
                    firedWeapon = weapon;
                }
            }
            for (int slot = 0; slot < 4; slot++) //slot machine! wait, slot machines don't allow you to shoot...
            {
                weapon = CheckWeaponSlotInput(input, slot);
                if (weapon != null)
                {
                    if (firedWeapon == null || CanInterrupt(input, weapon))
                    {
                        if (firedWeapon != null)
                        {
                            firedWeapon.cancelCharge();
                            firedWeapon.forceReload();
                            firedWeapon.BlockFullAuto = true;
                            Weapon mg = Owner.GetContinuousWeapon();
                            if (mg != null)
                            {
                                mg.forceCooldown(firedWeapon.Data.CooldownContinuousWeapon);
                            }
                            Owner.Arsenal.RemoveQueuedWeapon(firedWeapon);
                        }
                        firedWeapon = weapon;
                    }
                    // Another slot fires alongside the current weapon only if the current one does
                    // not block other slots.
                    if (weapon == firedWeapon || !firedWeapon.Data.BlockOtherSlots == true)
                    {
                        newInput = input.WasPressed(weapon.Control);
                        AttemptFireWeapon(input, weapon, newInput);
                    }
                }
                // Scanning stops at the first slot after which the current weapon blocks others
                // and cannot be interrupted.
                if (!IsInterruptable(firedWeapon))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// True only for a weapon allowed to interrupt whose control was pressed this frame.
        /// </summary>
        private bool CanInterrupt(InputHandler input, Weapon weapon)
        {
            if (!weapon.Data.CanInterrupt)
            {
                return false;
            }
            if (input.WasPressed(weapon.Control))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Another weapon may act when there is no current weapon, when it is fully charged and
        /// marked interruptable after max charge, or when it does not block other slots.
        /// </summary>
        private bool IsInterruptable(Weapon weapon)
        {
            if (weapon == null)
            {
                return true;
            }
            //weapon has hit max charge and is WAITING to fire - otherwise we're releasing it.
            if (weapon.Data.InterruptableAfterMaxCharge )
            {
                if (weapon.getFractionCharged() >= 1f)
                {
                    return true;
                }
            }
            //weapon doesn't block others weapons
            if ( !weapon.Data.BlockOtherSlots)
            {
                return true;
            }
            return false;
        }

        private Weapon CheckWeaponNameInput(InputHandler input, string weaponName)
        {
            Weapon testWeapon = Owner.Arsenal.getWeapon(weaponName);
            return CheckWeaponInput(input, testWeapon);
        }

        /// <summary>
        /// Clears the release requirement once the control is up, so the next press counts as new.
        /// </summary>
        private Weapon CheckWeaponSlotInput(InputHandler input, int weaponSlot)
        {
            Weapon testWeapon = Owner.Arsenal.getEquippedWeapon(weaponSlot);
            if (testWeapon != null && testWeapon.RequireControlRelease)
            {
                if (!input.IsDown(testWeapon.Control))
                {
                    testWeapon.RequireControlRelease = false;
                }
            }
            return CheckWeaponInput(input, testWeapon);
        }

        /// <summary>
        /// Returns the weapon when its control should fire it this frame, or null. Weapons are
        /// filtered by ball attachment, AutoLock, and the move requirement, where the left stick
        /// counts as moving.
        /// </summary>
        private Weapon CheckWeaponInput(InputHandler input, Weapon weapon)
        {
            if (weapon == null || weapon.Control == null)
            {
                return null;
            }
            if (!weapon.Data.CanFireWithAttached && weapon.Owner.IsBallAttached)
            {
                return null;
            }
            if (!weapon.Data.CanFireWithoutAttached && !weapon.Owner.IsBallAttached)
            {
                return null;
            }
            if (!weapon.Data.CanPullTriggerWithAutoLock && input.IsDown(Controls.AutoLock))
            {
                return null;
            }
            if ( !weapon.Data.CanPullTriggerWithoutMoving )
            {
                Vector2 input2 = input.GetLeftStickLocation();
                if ( !weapon.Owner.IsMoving && input2 == Vector2.Zero )
                {
                    return null;
                }
            }
            // Letting go of the control re-enables full-auto fire.
            if (!input.IsDown(weapon.Control))
            {
                weapon.BlockFullAuto = false;
                return null;
            }
            Code.Players.Player player = Owner.GetPlayer();
            bool newInput = input.WasPressed(weapon.Control);
            // With fire-on-select or a gamepad, a held control fires automatic weapons, fresh
            // presses and charges already under way; a mouse hold on anything else only selects
            // the reticle slot. Without fire-on-select, a mouse hold selects the slot and fires.
            if (ConfigOptions.FireOnSelect || !UsingMouse)
            {
                if (weapon.IsFullyAutomatic() || newInput || (weapon.Data.ChargeTime > 0f && weapon.getFractionCharged() > 0f))
                {
                    return weapon;
                }
                else
                {
                    if ( UsingMouse )
                    {
                        player.ReticleSlot = weapon.Data.SlotType;
                        player.ReticleSlotSetTime = World.ElapsedTime;
                    }
                    return null;
                }
            }
            else
            {
                player.ReticleSlot = weapon.Data.SlotType;
                player.ReticleSlotSetTime = World.ElapsedTime;
                return weapon;
            }
        }

        /// <summary>
        /// Picks or keeps the lock target when ShouldLock allows, turns the unit toward it and
        /// extends the timed lock when a weapon fired. Without a lock and with no reticle slot, the
        /// lock-on line is hidden.
        /// </summary>
        private void UpdateLock(InputHandler input, Weapon weaponFired)
        {

            bool hadTarget = LockTarget != null;
            float maxRange = float.MaxValue;
            float maxArcDistance = Constants.TWO_PI_F;
            if (ShouldLock(input, weaponFired, out maxRange, out maxArcDistance))
            {
                Vector2 l_input = input.GetLeftStickLocation();
                // Y is flipped as in the other stick-angle code.
                l_input.Y *= -1f;
                float targetAngle = Owner.getAngle();
                if (l_input != Vector2.Zero)
                {
                    targetAngle = Functions.GetAngle(Vector2.Zero, l_input);
                }
                else if (UsingMouse)
                {
                    // The mouse with no stick gives float.MinValue, so FindLockTarget uses the
                    // cursor angle.
                    targetAngle = float.MinValue;
                }

                // Retargets when the stick is pushed past squared length 0.15, about 0.39, when
                // the current lock is lost, dead, off camera or untargetable, or on every frame
                // with the mouse.
                if (l_input.LengthSquared() > 0.15f || LockTarget == null || !LockTarget.isAlive() || !LockTarget.IsOnCamera() || !LockTarget.isTargetable() || UsingMouse)
                {
                    bool canTargetInteractable = false;
                    bool canTargetUnits = true;
                    bool canTargetFriends = false;
                    bool canTargetObstacles = true;
                    // The filter comes from the fired weapon, else the weapon behind the timed
                    // lock, else units and obstacles only.
                    Weapon testWeapon = weaponFired;
                    if (testWeapon == null)
                    {
                        testWeapon = _prevLockWeapon;
                    }
                    if (testWeapon != null)
                    {
                        canTargetInteractable = testWeapon.Data.CanAutoLockInteractable;
                        canTargetUnits = testWeapon.Data.CanAutoLockUnits;
                        canTargetFriends = testWeapon.Data.CanAutoLockFriends;
                        canTargetObstacles = testWeapon.getProjectileData().CheckObstacleImpact;
                    }
                    LivingThing newLockTarget = FindLockTarget(maxRange, maxArcDistance, targetAngle, canTargetInteractable, canTargetUnits, canTargetObstacles, canTargetFriends);
                    LockTarget = newLockTarget;
                }
                
            }
            else
            {
                LockTarget = null;
            }

            Code.Players.Player player = Owner.GetPlayer();

            if (LockTarget != null && LockTarget.isAlive())
            {
                float lockAngle = Functions.GetAngle(Owner, LockTarget);
                Owner.SetGoalAngle(lockAngle);
                Weapon weapon = weaponFired;
                if (weapon == null || weapon.Data.ShowLockLine )
                {
                    float heldDistance = float.MaxValue;
                    bool isPiercing = false;
                    if (weapon != null)
                    {
                        heldDistance = weapon.CalcEffectiveRange();
                        isPiercing = weapon.HasEffectivePenetration();
                    }
                }
                // Firing an auto-lock weapon extends the timed lock by that weapon's lock duration
                // from now.
                if ( weaponFired != null )
                {
                    _lockUntilTime = World.ElapsedTime + weaponFired.getAutoLockDuration();
                    _prevLockWeapon = weaponFired;
                }
            }
            else if (player.ReticleSlot == Weapon.SlotType.NONE)
            {
                GUI.PlayerUI pui = App.GetScreenManager().GetInGameUI().GetPlayerUI(player.ControllerIndex);
                pui.hideLockOnLine();
            }
        }

        /// <summary>
        /// Returns whether lock-on is active and sets its range and arc, full by default. A weapon
        /// with zero lock duration or no ammo ends the timed lock, and no ammo ends locking
        /// outright. An auto-lock weapon uses its own limits. Holding AutoLock, or the AutoLock
        /// option with a Cast weapon for a human, also locks, as does an unexpired timed lock.
        /// </summary>
        private bool ShouldLock(InputHandler input, Weapon weaponFired, out float maxRange, out float arcDistance)
        {
            maxRange = float.MaxValue;
            arcDistance = Constants.TWO_PI_F;
            if ( weaponFired != null )
            {
                if (weaponFired.getAutoLockDuration() == 0f)
                {
                    _lockUntilTime = -1f;
                    _prevLockWeapon = null;
                }
                if ( !weaponFired.hasAmmo() )
                {
                    _lockUntilTime = -1f;
                    _prevLockWeapon = null;
                    return false;
                }
                if (weaponFired.Data.AutoLock)
                {
                    maxRange = weaponFired.Data.AutoLockRange;
                    arcDistance = weaponFired.Data.AutoLockArcDistance;
                    return true;
                }
            }

            if ( Owner.Data.PlayerUnitData.CanAutoLock )
            {
                if ( input.IsDown(Controls.AutoLock))
                {
                    return true;
                }

                

                if (ConfigOptions.AutoLock &&
                    weaponFired != null && weaponFired.Control == Controls.Cast && !Owner.GetPlayer().ShouldUsePlayerAI())
                {
                    return true;
                }
            }
            if ( !World.isTimePast(_lockUntilTime))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches AutoLockable things for a lock target within range, arc and height, judged from
        /// the custom angle, the cursor angle or the unit's facing. Both the nearest and the
        /// smallest-angle candidates are tracked; the smallest-angle one is returned whenever any
        /// candidate passes.
        /// </summary>
        private LivingThing FindLockTarget(float maxRange, float maxArcDistance, float customAngle = float.MinValue, bool canTargetInteractable = false, bool canTargetUnits = true, bool canTargetObstacles = true, bool canTargetFriends = false)
        {
            ThingFilter filter = ThingFilter.create();
            filter.IgnoreUnit = null;
            filter.IgnoreFriends = !canTargetFriends;
            filter.IgnoreDisarmed = false;
            filter.RequireOnCamera = true;
            filter.MaxDistance = maxRange;
            filter.MaxArcDistance = maxArcDistance;
            filter.RequiresInvulnerableLoS = false;
            filter.MaxZ = 200f;
            filter.RequireTargetable = true;
            if (customAngle != float.MinValue)
            {
                filter.UseCustomAngle = true;
                filter.CustomAngle = customAngle;
            }
            else if (UsingMouse)
            {
                Code.Players.Player player = Owner.GetPlayer();
                Vector2 cursorLocation = player.CursorLocation;
                cursorLocation = Functions.screenToWorldLocation(cursorLocation);
                float mouseAngle = Functions.GetAngle(Owner.getLocation(), cursorLocation);
                filter.UseCustomAngle = true;
                filter.CustomAngle = mouseAngle;
            }
            float shortestDistSqrd = float.MaxValue;
            LivingThing closestTarget = null;
            float smallestAngle = float.MaxValue;
            LivingThing closestAngle = null;
            float maxDistanceSqrd = Functions.sqr(filter.MaxDistance);
            Vector2 myLocation = Owner.getLocation();
            foreach (LivingThing testTarget in ThingManager.AutoLockable)
            {
                if ( testTarget.getLocation() == Owner.getLocation() )
                {
                    continue;
                }
                if (!testTarget.IsOnCamera())
                {
                    continue;
                }
                if (!testTarget.isTargetable() )
                {
                    continue;
                }
                // Things with stealth above 0.5 are never locked.
                if ( testTarget.Life.Stealth > 0.5f )
                {
                    continue;
                }
                if (!canTargetUnits && testTarget.IsUnit())
                {
                    continue;
                }
                // Friends are other units of the same player, or of the same team for non-player
                // units.
                if ( filter.IgnoreFriends)
                {
                    PlayerUnit pu = testTarget as PlayerUnit;
                    if ( pu != null )
                    {
                        if ( Owner.GetPlayer() == pu.GetPlayer() )
                        {
                            continue;
                        }
                    }
                    else
                    {
                        Unit targetUnit = testTarget as Unit;
                        if (Owner.HasSameTeam(targetUnit))
                        {
                            continue;
                        }
                    }
                }
                if ( !canTargetObstacles && testTarget.isObstacle() && !testTarget.HasBreakableShield() )
                {
                    continue;
                }
                if ( !CanLockOnInteractable(testTarget, Owner, canTargetInteractable) )
                {
                    continue;
                }
                Vector2 testLocation = myLocation;
                Vector2 testTargetLocation = testTarget.getLocation();
                float distanceSqrd = Functions.distanceSqrd(testLocation, testTargetLocation);
                if (distanceSqrd > maxDistanceSqrd)
                {
                    continue;
                }

                if (testTarget.getZLocation() > filter.MaxZ)
                {
                    continue;
                }
                float angleFromUs = 0f;
                if ( filter.UseCustomAngle)
                {
                    angleFromUs = filter.CustomAngle;
                }
                else
                {
                    angleFromUs = Owner.getAngle();
                }
                float angle = Functions.GetAngle(Owner, testTarget);
                float angleDist = Functions.arcDistance(angleFromUs, angle);
                // An arc of 2π or more turns the arc test off.
                if (maxArcDistance < 2*(float)Math.PI && angleDist > maxArcDistance)
                {
                    continue;
                }
                // Invulnerable things without a breakable shield rank last by distance: squared
                // distance times 999999.
                if (testTarget.IsInvulnerable && !testTarget.HasBreakableShield() )
                {
                    distanceSqrd *= 999999f;
                }
                if (distanceSqrd < shortestDistSqrd)
                {
                    shortestDistSqrd = distanceSqrd;
                    closestTarget = testTarget;
                }
                if (angleDist < smallestAngle)
                {
                    smallestAngle = angleDist;
                    closestAngle = testTarget;
                }
            }

            if ( closestAngle != null )
            {
                return closestAngle;
            }

            return closestTarget;
        }

        /// <summary>
        /// In order: non-interactables pass; damaging ones fail; ones needing a hit pass until
        /// first hit; ones for another player fail; ones whose required attachment the user has
        /// pass; the rest pass only if the weapon can target interactables.
        /// </summary>
        private bool CanLockOnInteractable(LivingThing testTarget, PlayerUnit user, bool canTargetInteractable)
        {
            if (testTarget.Interaction == null)
            {
                return true;
            }
            if (testTarget.Interaction.Data.DamageAmount > 0f)
            {
                return false;
            }
            if (testTarget.Interaction.Data.RequiresHit && testTarget.Life.WasHitAfterSpawn() == false)
            {
                return true;
            }
            if (!(testTarget.Interaction.Data.PlayerIndex == user.GetPlayer().PlayerIndex))
            {
                return false;
            }
            if (testTarget.Interaction.Data.RequiresAttached != null)
            {
                if (user.HasAttached(testTarget.Interaction.Data.RequiresAttached) == true)
                {
                    return true;
                }
            }
            if ( canTargetInteractable )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True while the move control is held, unless a use is latched, the unit cannot move, or a
        /// release is still required; a release of the control clears that requirement.
        /// </summary>
        private bool ShouldMove(InputHandler input)
        {
            if (_somethingUsed) return false;
            if (!Owner.CanMove())
            {
                return false;
            }

            bool result = false;
            if (Owner.Data.PlayerUnitData.AutoUseMoveOnly)
            {
                result = input.IsSelectDown();
            }
            else
            {
                result = input.IsDown(Controls.Move);
            }

            if (result )
            {
                if ( Owner.GetPlayer().RequireMoveRelease)
                {
                    return false;
                }
                return true;
            }
            Owner.GetPlayer().RequireMoveRelease = false;
            return false;
        }


        public void MoveTo(Vector2 destination)
        {
            MoveTarget = destination;
            MoveTargetSetByScript = true;
        }

        /// <summary>
        /// Sets only the target thing; MoveTarget keeps its old value.
        /// </summary>
        public void MoveTo(Thing destinationThing)
        {
            MoveTargetThing = destinationThing;
            MoveTargetSetByScript = true;
        }

        public void StopMoving()
        {
            ClearMoveTarget();
        }

        /// <summary>
        /// When the ground shifts, the targets move with it so they stay over the same spot; zero
        /// targets mean none and stay zero.
        /// </summary>
        public void GroundShift(Vector2 shift)
        {
            if ( MoveTarget != Vector2.Zero )
            {
                MoveTarget += shift;
            }
            if ( _playerUnitMoveTarget != Vector2.Zero )
            {
                _playerUnitMoveTarget += shift;
            }
            _playerPathfinding.onGroundShift(shift);
        }

        public void DebugDraw()
        {
            _playerPathfinding.DebugDraw();            
        }
    }
}
