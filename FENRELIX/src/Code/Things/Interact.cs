/*
 * Decides whether a thing can be used and carries out its use. isUseable checks conditions on the
 * owner alone: uses left, visibility, rising velocity, nearby enemies, cooldown, the enabled flag,
 * the hit requirement and previous attachment. isUseableBy adds checks on a particular user and
 * then defers to isUseable. onUseable and onUnuseable switch animations and obstacle collision,
 * with _prevUseable marking when usability changes. use spends a use, applies effects to the user
 * and owner, may remove the owner, and can schedule a map load or menu. confirmUse pauses the
 * world and calls use only if the dialog is confirmed.
 */
using System;
using FENRELIX;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Players;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public class Interact
    {
        /// <summary>
        /// Remembers whether the last call was onUseable or onUnuseable, so obstacle collision is
        /// switched only when usability changes.
        /// </summary>
        private bool _prevUseable = false;
        public Thing Owner { get; private set; }
        public InteractData Data { get; private set; }
        public bool Enabled { get; set; }
        public GUIComponentTextBox TextBox { get; set; }

        /// <summary>
        /// Starts at Data.NumUses, so a NumUses of zero or less makes the thing unuseable from the
        /// start.
        /// </summary>
        public int RemainingUses { get; private set; }
        private bool ToggleState { get; set; }
        /// <summary>
        /// World time of the latest use. It defaults to 0, so before the first use the cooldown is
        /// measured from world time 0.
        /// </summary>
        private float LastUseTime { get; set; }
        /// <summary>
        /// Makes destroy-on-use or delete-on-use run only on the first use.
        /// </summary>
        private bool HasBeenUsed { get; set; }

        public Interact(Thing owner, InteractData data)
        {
            Owner = owner;
            Data = data;
            RemainingUses = Data.NumUses;
            Enabled = true;
            HasBeenUsed = false;

            _prevUseable = true;
        }

        /// <summary>
        /// Checks run in order and the first failing one returns false. An Owner of null, left by
        /// destroy or delete on use, always fails.
        /// </summary>
        public bool isUseable()
        {
            if (RemainingUses <= 0) return false;
            if (Owner == null) return false;

            // An owner whose colour alpha is 0 counts as invisible here.
            if (!Data.UseableWhenInvisible && Owner.Color.A <= 0)
            {
                return false;
            }
            
            if (Data.NoUpwardVelocity && Owner.Physics != null &&
                Owner.Physics.UpwardVelocity > 0f)
            {
                return false;
            }

            if (Data.NoEnemiesInDistance > 0f)
            {
                // Compares squared distances so no square root is needed. For example, a limit of
                // 5 gives 25, so an enemy at squared distance 16 blocks use.
                float distSqrd = Functions.sqr(Data.NoEnemiesInDistance);

                // Enemies are found relative to the first player's unit, not to the unit trying to
                // use the thing. Units that are not targetable are ignored.
                var units = UnitManager.GetUnfriendlyUnits((Unit)PlayerManager.GetFirstPlayerUnit());
                foreach (Unit other in units)
                {
                    if (!other.isTargetable())
                    {
                        continue;
                    }

                    float temp = Functions.distanceSqrd(Owner, other);
                    if (temp < distSqrd)
                    {
                        return false;
                    }
                }
            }

            if (Data.Cooldown > 0f)
            {
                // For example, a use at 10 seconds with a cooldown of 3 keeps the thing unuseable
                // until world time passes 13.
                if (!World.isTimePast(LastUseTime + Data.Cooldown))
                {
                    return false;
                }
            }

            if (!Enabled) return false;

            if (Data.RequiresHit)
            {
                if (!HasActualOrPlannedHit())
                {
                    return false;
                }
            }

            if (Data.RequiresNoPrevAttached && Owner.PrevAttachedTo != null)
            {
                return false;
            }

            if (Data.RequiresDiffPrevAttached && Owner.PrevAttachedTo == Owner)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the owner, taken as a LivingThing, reports a hit since it spawned.
        /// </summary>
        private bool HasActualOrPlannedHit()
        {
            LivingThing asLiving = Owner as LivingThing;

            if (asLiving.Life.WasHitAfterSpawn())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the checks on the user first, then falls through to the owner checks in isUseable.
        /// </summary>
        public bool isUseableBy(Unit user)
        {
            if (Owner == null) return false;

            if (!string.IsNullOrEmpty(Data.RequiresAttached))
            {
                if (!user.HasAttached(Data.RequiresAttached))
                {
                    return false;
                }
            }

            // An owner that attaches on use needs a living user and must not already be attached
            // to something.
            if (Data.AttachOnUse)
            {
                if (!user.isAlive())
                {
                    return false;
                }

                if (Owner.AttachedTo != null)
                {
                    return false;
                }
            }

            // A PlayerIndex above 0 limits use to that one player, so any unit that is not a
            // PlayerUnit is rejected.
            if (Data.PlayerIndex > 0)
            {
                PlayerUnit playerUnit = user as PlayerUnit;
                if (playerUnit == null) return false;

                if (playerUnit.GetPlayer().PlayerIndex != Data.PlayerIndex)
                {
                    return false;
                }
            }

            // The height limit depends on the user. With AirborneMaxZ 40 and MaxZ 10, an owner at
            // z 25 can be used by an airborne user but not by a grounded one. When AirborneMaxZ is
            // 0, MaxZ applies to every user.
            if (Data.AirborneMaxZ > 0f && user.IsAirborneAny())
            {
                if (Owner.getZLocation() > Data.AirborneMaxZ)
                {
                    return false;
                }
            }
            else
            {
                if (Owner.getZLocation() > Data.MaxZ)
                {
                    return false;
                }
            }

            // A DistanceZ of 0 turns this check off. Otherwise the height gap between the owner
            // and the user's total Z must be within DistanceZ.
            if (Data.DistanceZ != 0f)
            {
                float distZ = Math.Abs(Owner.getZLocation() - user.GetTotalZ());
                if (distZ > Data.DistanceZ)
                {
                    return false;
                }
            }

            return isUseable();
        }

        /// <summary>
        /// Clears the unuseable animation and the requires-hit graphic on every call. Collision
        /// changes only when the thing turns useable after having been unuseable.
        /// </summary>
        public void onUseable()
        {
            if (Data.UnuseableAnimation != null)
            {
                Owner.setDefaultAnimation();
            }

            if (Data.RequiresHitGraphic != null)
            {
                Owner.CancelFrontAnimation(Data.RequiresHitGraphic);
            }

            if (!_prevUseable)
            {
                // Once a requires-hit obstacle becomes useable, it stops blocking units.
                if (Data.HasCollisionWhenRequiresHit && Data.RequiresHit)
                {
                    Obstacle asObstacle = Owner as Obstacle;
                    if (asObstacle != null)
                    {
                        asObstacle.Data.StopsUnits = false;
                    }
                }
            }

            _prevUseable = true;

            if (ConfigOptions.DrawInteract)
            {
                if (!Data.UseExtents)
                {
                    // Debug aid that draws a fading circle with a radius of Data.Distance around
                    // the use location.
                    Debug.DrawFadingCircle(Owner.getUseLocation(false), Functions.setOpacity(Color.MediumPurple, 0.2f), string.Empty, 0.07f, 1.0f, Data.Distance);
                }
            }
        }

        /// <summary>
        /// Plays the unuseable animation. For a requires-hit owner that has not been hit yet, it
        /// adds a frozen hint graphic once. For one already hit, it removes that graphic and stops
        /// its blocking.
        /// </summary>
        public void onUnuseable()
        {
            if (Owner == null) return;

            Owner.SetAnimation(Data.UnuseableAnimation, false, true);

            if (Data.RequiresHit)
            {
                LivingThing asLiving = Owner as LivingThing;
                if (asLiving != null && !asLiving.Life.WasHitAfterSpawn())
                {
                    // The HasFrontAnimation check keeps repeated calls from stacking copies of the
                    // same front graphic.
                    if (!asLiving.HasFrontAnimation(Data.RequiresHitGraphic))
                    {
                        Animation frontAnim = AnimationManager.World.Create(Data.RequiresHitGraphic, asLiving, 0f);
                        // A time modifier of zero holds the graphic on its frame, as is done for
                        // the user FX in use.
                        frontAnim.TimeModifierFraction = 0f;
                        Owner.AddFrontAnim(frontAnim);
                    }
                }
                else
                {
                    if (Data.RequiresHitGraphic != null)
                    {
                        Owner.CancelFrontAnimation(Data.RequiresHitGraphic);
                    }

                    if (Data.HasCollisionWhenRequiresHit)
                    {
                        Obstacle asObstacle = Owner as Obstacle;
                        if (asObstacle != null)
                        {
                            asObstacle.Data.StopsUnits = false;
                        }
                    }
                }
            }

            // Runs after the branch above, so on the call where usability is lost, blocking is
            // turned back on even if that branch has just cleared it.
            if (_prevUseable)
            {
                if (Data.HasCollisionWhenRequiresHit && Data.RequiresHit)
                {
                    Obstacle asObstacle = Owner as Obstacle;
                    if (asObstacle != null)
                    {
                        asObstacle.Data.StopsUnits = true;
                    }
                }
            }

            _prevUseable = false;
        }

        private void onUsedUp()
        {
            Owner.desaturate();
        }

        /// <summary>
        /// Pauses the world and shows a dialog with the text named by ConfirmStringId. Confirming
        /// closes the dialog, resumes the world and runs use. Cancelling only resumes the world.
        /// </summary>
        public void confirmUse(Unit user, bool doFx)
        {
            World.stop();
            ExitConfirmDialog dialog = new ExitConfirmDialog(App.GetScreenManager(), GameDataManager.GetDisplayName(Data.ConfirmStringId), .85f);
            App.GetScreenManager().AddScreen(dialog);
            dialog.OnConfirmButton += () =>
                {
                    dialog.ExitScreen();
                    World.resume();

                    use(user, doFx);
                };
            dialog.OnCancelButton += () => World.resume();
        }

        public void use(Unit user, bool doFx)
        {
            // With no uses left nothing happens. The use that brings the count to 0 also
            // desaturates the owner.
            if (RemainingUses <= 0) return;

            RemainingUses--;
            if (RemainingUses == 0)
            {
                onUsedUp();
            }
            LastUseTime = World.ElapsedTime;

            if (user != null)
            {
                user.SetAnimation(Data.UserAnimation, false, true);
                if (user.Physics != null)
                {
                    // Pushes the user along the owner's facing angle, then applies the configured
                    // upward force.
                    user.Physics.ApplyForce(Owner.getAngle(), Data.UserVelocity, 0f, false, float.MaxValue);
                    user.Physics.ApplyUpwardForce(Data.UserUpwardVelocity, false, float.MaxValue);
                }

                if (Data.UserFaceTarget)
                {
                    float dir = Functions.GetAngle(user, Owner);
                    user.SetGoalAngle(dir);
                }

                if (doFx)
                {
                    Animation lAnim = AnimationManager.World.Create(Data.UserFx, user, user.getLocation(), 0f);
                    // Don't advance animation.
                    if (lAnim != null)
                    {
                        lAnim.TimeModifierFraction = 0f;
                    }
                }

                // Flat healing is applied first, then fractional healing, then the invulnerability
                // flag. Damage comes after all healing.
                user.Life.Heal(Data.HealAmount);
                user.Life.HealFraction(Data.HealFraction);
                user.Life.InvulnerableUntilHealed = Data.HealUntilFull;

                if (Data.DamageAmount > 0f)
                {
                    user.Life.TakeDamage(Data.DamageAmount);
                }

                if (Data.AttachOnUse)
                {
                    Owner.AttachTo(user, Vector2.Zero);
                }
            }

            // Scripts hear about the use while the owner still exists, before any destroy or
            // delete below.
            ScriptManager.onUsed(Owner, user);

            // For a toggle, the use animation and the toggle-off animation alternate. A non-toggle
            // never flips ToggleState, so it always plays OnUseAnimation.
            if (!ToggleState)
            {
                Owner.SetAnimation(Data.OnUseAnimation, false, true);
            }
            else
            {
                Owner.SetAnimation(Data.ToggleOffAnimation, false, true);
            }

            if (Data.IsToggle)
            {
                ToggleState = !ToggleState;
            }

            if (doFx)
            {
                Animation lAnim;

                AnimationManager.World.Create(Data.VisualFx, Owner, Owner.getLocation(), 0f);
                AudioManager.PlayCue3D(Data.AudioFx, Owner);
                AudioManager.PlayCue3D(Data.AudioFx2, Owner);

                if (Data.UsedFrontFx != null)
                {
                    lAnim = AnimationManager.World.Create(Data.UsedFrontFx, Owner);
                    // Starts the FX on the owner's current animation frame so the two stay in
                    // step.
                    lAnim.TransferFrame(Owner.m_animation);
                }

                if (Data.UsedBackFx != null)
                {
                    lAnim = AnimationManager.World.Create(Data.UsedBackFx, Owner);
                    lAnim.TransferFrame(Owner.m_animation);
                }
            }

            // Owner is set to null after removal, so later usability checks fail and onUnuseable
            // returns early.
            if (!HasBeenUsed)
            {
                if (Data.DestroyOnUse)
                {
                    Owner.destroy();
                    Owner = null;
                }
                else if (Data.DeleteOnUse)
                {
                    Owner.Delete();
                    ScriptManager.onDeath(Owner, null);
                    Owner = null;
                }
            }

            HasBeenUsed = true;

            // The counter changes on every use, not only the first.
            if (Data.CounterName != null)
            {
                ProgressManager.changeCounter(Data.CounterSet, Data.CounterName, Data.CounterAddValue);
            }

            // Only one follow-up runs: a named map first, then the previous map, then a menu. Map
            // loads fade the camera over the same delay as the scheduled load.
            if (Data.LoadMap != null)
            {
                Camera.fadeOut(Data.LoadMapDelay);
                World.AddDelayedGameEvent(Data.LoadMapDelay, loadMap);
            }
            else if (Data.LoadPreviousMap)
            {
                Camera.fadeOut(Data.LoadMapDelay);
                World.AddDelayedGameEvent(Data.LoadMapDelay, loadPreviousMap);
            }
            else if(Data.OpenMenu != null)
            {
                World.AddDelayedGameEvent(Data.OpenMenuDelay, openScreen);
            }
        }

        /// <summary>
        /// Runs later through a delayed game event and reads Data.LoadMap at that time.
        /// </summary>
        private void loadMap()
        {
            World.RequestBegin(Map.getFullName(Data.LoadMap), World.BeginRequest.NORMAL);
        }

        private void loadPreviousMap()
        {
            World.RequestBegin(Map.getFullName(World.getMap().PreviousMapName), World.BeginRequest.NORMAL);
        }

        private void openScreen()
        {
            App.GetScreenManager().AddScreen(Data.OpenMenu, null, null);
        }
    }
}
