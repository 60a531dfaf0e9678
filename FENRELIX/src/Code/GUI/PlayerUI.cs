/*
 * Draws one player's world-space targeting and status overlays: a stretching lock-on line,
 * straight aim lines (one line or a fan with one line per projectile), a dotted toss arc, a target
 * reticle, a rally marker, a use prompt, a selection indicator with trailing copy, and a height
 * line. Update hides the aim lines and the reticle on every unpaused frame, so they stay on screen
 * only while a Show method is called again each frame. The arc points in IntermediateLocaions are
 * read by ShowAimArc and CheckHit, drawn by Draw, then cleared by Draw. setPlayer must run before
 * Update, Draw or handleInput, because they dereference m_player.
 */
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace FENRELIX.Code.GUI {
	public partial class PlayerUI :UISystem {
		// ------------------------- PROPERTIES -------------------------
		public List<GUIComponentLine> AimLines { get; set; }
		public GUIComponentLine		AimLine				{ get; set; }
		public GUIComponentAnimation	PassLine			{ get; set; }
		/// <summary>
		/// Frame on which the current pass line began growing from zero length.
		/// </summary>
		public int					LastPassStartFrame	{ get; private set; }
		/// <summary>
		/// Frame of the most recent showLockOnLine call. A gap of more than one frame restarts the
		/// grow-in.
		/// </summary>
		public int					LastPassRequestFrame{ get; private set; }
		public GUIComponentTextBox		UseText				{ get; set; }
		public GUIComponentTextBox		UseKeyText			{ get; set; }
		public GUIComponentAnimation RallyPoint              { get; set; }
		public GUIComponentAnimation NonBallSelectionIndicatorTrail { get; set; }
		public GUIComponentAnimation	NonBallSelectionIndicator			{ get; set; }
		public GUIComponentAnimation	HeightLine			{ get; set; }
		private GUIComponentAnimation	TargetReticleAnim	{ get; set; }
		public GUIComponentAnimation AimArc { get; set; }
		/// <summary>
		/// Set once the rally animation has started, so repeat showRallyPoint calls do not restart
		/// it. hideRallyPoint clears it.
		/// </summary>
		private bool m_updateRallyPoint = false;
		/// <summary>
		/// Index of the first arc point that CheckHit found touching a goal or an opponent. -1
		/// means no hit, and Draw then draws the whole arc.
		/// </summary>
		private int IntermediateCutoffIndex { get; set; }
		/// <summary>
		/// Arc sample points. X and Y are ground position and Z is height. Draw clears the list
		/// after drawing, so it must be filled again each frame.
		/// </summary>
		public List<Vector3> IntermediateLocaions = new List<Vector3>();
		public Thing UseableThing { get; set; }
		/// <summary>
		/// Assigned through setPlayer. It stays null until then.
		/// </summary>
		public Player m_player = null;
		// ------------------------- CONSTRUCTORS -------------------------
		public PlayerUI(Vector2 location) {
			// The single aim line is not added as a component. Update, drawDecals and
			// hideLockOnLine handle it directly, like the pooled lines below.
			AimLine = new GUIComponentLine(Vector2.Zero, Vector2.Zero);
			AimLine.useWorldLocation();
			AimLine.Data.Material = MaterialManager.Emissive;
			AimLine.Hide();
			AimLines = new List<GUIComponentLine>();
			for(int i = 0; i < 16; i++) {
				GUIComponentLine line = new GUIComponentLine(Vector2.Zero, Vector2.Zero);
				line.useWorldLocation();
				line.Data.Material = MaterialManager.Emissive;
				line.Hide();
				AimLines.Add(line);
			}
			PassLine = new GUIComponentAnimation();
			PassLine.useWorldLocation();
			// Only the X scale follows ScaleModifier, so the line grows in length without getting
			// thicker.
			PassLine.ScaleModifierOnlyX = true;
			// Components flagged this way are drawn explicitly by drawDecals or DrawStanding
			// rather than by the base draw.
			PassLine.SkipNormalDraw = true;
			PassLine.Data.Material = MaterialManager.Emissive;
			addComponent(PassLine);
			AimArc = new GUIComponentAnimation( );
			base.addComponent( AimArc );
			AimArc.SkipNormalDraw = true;
			AimArc.useWorldLocation( );
			AimArc.Data.Material = MaterialManager.Emissive;
			UseText = new GUIComponentTextBox( Vector2.Zero );
			addComponent(UseText);
			UseText.useWorldLocation();
			UseKeyText = new GUIComponentTextBox( Vector2.Zero );
			addComponent( UseKeyText );
			UseKeyText.useWorldLocation();
			TargetReticleAnim = new GUIComponentAnimation(Vector2.Zero);
			TargetReticleAnim.useWorldLocation();
			TargetReticleAnim.SkipNormalDraw = true;
			TargetReticleAnim.Data.FadeSpeed = 8f;
			addComponent(TargetReticleAnim);
			RallyPoint = new GUIComponentAnimation( Vector2.Zero);
			addComponent( RallyPoint );
			RallyPoint.Data.FadeSpeed = 4f;
			// Starts fully faded out, so the marker stays invisible until showRallyPoint raises
			// its fade target.
			RallyPoint.ZeroFade();
			RallyPoint.useWorldLocation();
			NonBallSelectionIndicatorTrail = new GUIComponentAnimation();
			addComponent( NonBallSelectionIndicatorTrail );
			NonBallSelectionIndicatorTrail.ZeroFade();
			NonBallSelectionIndicatorTrail.useWorldLocation();
			NonBallSelectionIndicatorTrail.SkipNormalDraw = true;
			NonBallSelectionIndicator = new GUIComponentAnimation();
			addComponent(NonBallSelectionIndicator);
			NonBallSelectionIndicator.ZeroFade();
			NonBallSelectionIndicator.useWorldLocation();
			NonBallSelectionIndicator.SkipNormalDraw = true;
			HeightLine = new GUIComponentAnimation();
			addComponent(HeightLine);
			HeightLine.useWorldLocation();
			HeightLine.SkipNormalDraw = true;
			setLocation(location);
		}

		public void showLockOnLine(Unit unit, Thing target, Weapon weapon = null, float maxRange = float.MaxValue,
			bool penetrates = false, string animName = null)
		{
			// Convenience overload that aims at the target thing's current location.
			showLockOnLine(unit, target.getLocation(), weapon, maxRange, penetrates, animName);
		}

		/// <summary>
		/// Upper limit on how far the lock-on line can reach, whatever maxRange is passed.
		/// </summary>
		const float TARGET_RANGE_MAX = 2160f;
		public void showLockOnLine(Unit unit, Vector2 targetLocation, Weapon weapon, float maxRange = float.MaxValue, 
			bool penetrates = false, string animName = null)
		{
			if(!ConfigOptions.ShowUIAnimations) {
				return;
			}
			Vector2 start = unit.getLocation();
			Vector2 end = targetLocation;
			Vector2 cutoff = start;
			
			if (weapon != null)
			{
				float angle = Functions.GetAngle(start, targetLocation);
                TargetReticleAnim.FadeTarget = 1f;
            }

			// With the default maxRange, rangeTarget is 2160, so a penetrating line extends 2160
			// units along the aim direction.
			float rangeTarget = MathHelper.Min(maxRange, TARGET_RANGE_MAX);

            Vector2 direction = end - start;
			direction.Normalize();
			// Point at the capped range along the aim direction. It becomes the line end when the
			// target is out of range or the shot penetrates.
			Vector2 rangeEnd = cutoff + (direction * rangeTarget);
			// Out of range: the line is clamped to rangeEnd and dimmed, and the reticle turns
			// orange-red. For example, with maxRange 1000 and a target 1500 away, the line stops
			// 1000 units from the unit.
			if(Functions.distanceSqrd(cutoff, targetLocation) > Functions.sqr(maxRange))
			{
				Color whiteTransparent = new Color(1.0f, 1.0f, 1.0f, 0.3f);
                PassLine.setColor(whiteTransparent);
				Color lightRed = new Color(1.0f, 0.4f, 0.0f, 0.5f);
				TargetReticleAnim.setColor(lightRed);
				TargetReticleAnim.FadeTarget = 1f;
				TargetReticleAnim.Data.FadeSpeed = 4f;
				// too far
				end = rangeEnd;
			}
			else
			{
				PassLine.setColor(Color.White);
				TargetReticleAnim.setColor(Color.White);
				TargetReticleAnim.FadeTarget = 1f;
				// A penetrating shot is drawn to full range rather than stopping at the target.
				if (penetrates) {
					// not too far
					end = rangeEnd;
				}
			}

			if(animName == null) {
				animName = "TargetLineStretch";
			}
			if(animName != null) {
				PassLine.setAnimation(animName);
			}
			PassLine.setLocation(start);
			float passAngle = Functions.GetAngle(start, end);
			PassLine.setAngle(passAngle);
			// If the line was not requested on the previous frame, it restarts at zero length and
			// grows again. Calls on consecutive frames keep growing it.
			if(World.getFrame() > LastPassRequestFrame + 1) {
				PassLine.ScaleModifier = 0f;
				LastPassStartFrame = World.getFrame();
			}
			LastPassRequestFrame = World.getFrame();
			float dist = Vector2.Distance(start, end);
			// Scale is measured in multiples of the animation's length. For example, a distance of
			// 600 with ScaleLength 200 gives a target scale of 3.
			PassLine.ScaleTarget = dist / PassLine.Anim.Data.ScaleLength;
			// Clamping means a shorter target shortens the line at once instead of waiting for it
			// to shrink.
			PassLine.ScaleModifier = MathHelper.Min(PassLine.ScaleModifier, PassLine.ScaleTarget);

			PassLine.Unhide();
		}

		public void ShowAimLine(Unit unit, Vector2 targetLocation, Weapon weapon) {
			if(!ConfigOptions.ShowUIAnimations) {
				return;
			}
			if(weapon == null) {
				return;
			}
			
			// The line starts at the weapon's muzzle offset, while end stays at the unit centre
			// for the multi-projectile lines.
			Vector2 start = unit.Location + weapon.getFireOffset();
			Vector2 end = unit.Location;
			Vector2 cutoff = targetLocation;
			// Squared muzzle-to-aim distance. An obstacle hit only shortens a line when it is
			// closer than this.
			float cutoffDist = Vector2.DistanceSquared(start, cutoff);
			float angle = Functions.GetAngle(start, targetLocation);
			// A blink weapon moves the reticle to the nearest reachable spot. cutoff was copied
			// before this change, so the line still ends at the original aim point.
			if(weapon.Data.m_type == WeaponData.WeaponType.BLINK) {
				if(!unit.isLocationValid(targetLocation, CollisionCheckType.PointInPolygon)) {
					// can't actually get there
					targetLocation = unit.ForceToValidLocation(unit.Location, targetLocation, 3);
				}
			}

			TargetReticleAnim.setLocation(targetLocation);
			GunWeapon gun = weapon as GunWeapon;
			if(weapon.Data.TargetReticleAnimation != null) {
				TargetReticleAnim.FadeTarget = 1f;
				TargetReticleAnim.setAnimation(weapon.Data.TargetReticleAnimation);
				TargetReticleAnim.setColor(Color.White);
				TargetReticleAnim.Unhide();
				// Reticle radius comes from the animation by default. For a gun it is the
				// projectile's damage radius scaled by the blast multiplier.
				float radius = TargetReticleAnim.Anim.Data.ScaleRadius;
				if(gun != null) {
					radius = gun.ProjectileData.DamageRadius * gun.CalcBlastRadiusMultiplier(false);
				}
				TargetReticleAnim.Anim.SetRadius(radius);
			}
			else {
				TargetReticleAnim.cancelAnimation();
            }

			if(weapon.Data.AimLineAnimation != null)
			{
				// Weapons that move the unit itself show where the unit will stop, not where the
				// projectile lands.
				if (weapon.Data.SelfVelocity > 0) {
					float velocity = weapon.Data.SelfVelocity;
					if(gun != null) {
						velocity = MathHelper.Min(gun.Data.SelfVelocityCap, weapon.Data.SelfVelocity * gun.CalcVelocityMultiplier());
					}
					// Without a grip effect that halts on end, the stop is predicted with no time
					// limit.
					float stopTime = float.MaxValue;
					EffectData stopEffectData = weapon.GetSelfEffectData(EffectData.EffectType.GRIP);
					if (stopEffectData != null && stopEffectData.HaltOnEnd)
					{
						stopTime = stopEffectData.Duration;
					}
					Vector2 unitVelocity = unit.Direction * velocity;
					cutoff = unit.Physics.PredictStoppingLocation(unitVelocity, stopTime);
					// A zero result is treated as no obstacle between the unit and its predicted
					// stop.
					Vector2 hitPastRange = GridManager.GetClosestStopsProjectilesIntersection(unit.Location, cutoff);
					if(hitPastRange != Vector2.Zero) {
						float cutoffPastHitDist = Vector2.DistanceSquared(start, hitPastRange);
						if (cutoffPastHitDist < cutoffDist)
						{
							cutoff = hitPastRange;
						}
					}

					AimLine.SetAnimation(weapon.Data.AimLineAnimation);
					AimLine.setVertices(start, cutoff);
					GunWeapon chargeWeapon = (GunWeapon)unit.Arsenal.ContinuousWeapon;
					if(chargeWeapon.ProjectileData != null) {
						float projRad = chargeWeapon.ProjectileData.DamageRadius;
						// Width is four times the continuous weapon's projectile damage radius.
						AimLine.Width = (int)(projRad * 4);
					}
					if(weapon.IsInPerfectChargeWindow()) {
						AimLine.DefaultFlash();
					}
					else {
						AimLine.stopFlashing();
					}
					AimLine.Unhide();
				}
				else {
					// Single projectile: one line from the muzzle, clipped at the first
					// projectile-stopping obstacle unless the weapon penetrates.
					if(weapon.Data.NumProjectiles <= 1) {
						if(!weapon.HasEffectivePenetration()) {
							Vector2 hitPastRange = GridManager.GetClosestStopsProjectilesIntersection(unit.Location, targetLocation);
							if(hitPastRange != Vector2.Zero) {
								float cutoffPastHitDist = Vector2.DistanceSquared(start, hitPastRange);
								if(cutoffPastHitDist < cutoffDist) {
									cutoff = hitPastRange;
								}
							}
						}
						AimLine.SetAnimation(weapon.Data.AimLineAnimation);
						AimLine.setVertices(start, cutoff);
						ProjectileData valid = weapon.GetValidProjectileData();
						if(valid != null) {
							float projRad = valid.DamageRadius;
							if(gun != null) {
								projRad *= gun.CalcBlastRadiusMultiplier(false);
							}
							// Width is the scaled damage radius doubled, so the line is as wide as
							// the projectile's blast.
							AimLine.Width = (int)(projRad * 2);
						}
						else {
							AimLine.Width = 0;
						}
						if(weapon.IsInPerfectChargeWindow()) {
							AimLine.DefaultFlash();
						}
						else {
							AimLine.stopFlashing();
						}
						AimLine.Unhide();
					}
					else {
						float centerAngle = Functions.GetAngle(start, cutoff);
						float baseAngle = centerAngle;
						float distance = Functions.distance(start, cutoff);
						for(int pNum = 0; pNum < weapon.Data.NumProjectiles; pNum++) {
							GUIComponentLine line = AimLines[pNum];
							// outBy and direc alternate projectiles to each side of the centre.
							// pNum 0, 1, 2, 3, 4 gives offsets 0, -1, +1, -2, +2 steps.
							int outBy = (pNum + 1) / 2;
							int direc = 1;
							if(pNum % 2 == 1) {
								direc = -1;
							}
							Vector2 localStart = start;
                            Vector2 localEnd = end;
                            Vector2 localCut = cutoff;
							if(weapon.Data.ProjectileSpacing != 0) {
								// left/right offset
								float spacing = outBy * weapon.Data.ProjectileSpacing * direc;
								float leftRight = Functions.ClampAngle(angle + MathHelper.PiOver2);
								localStart = Functions.shift(localStart, leftRight, spacing);
								localEnd = Functions.shift(localEnd, leftRight, spacing);
								localCut = Functions.shift(localCut, leftRight, spacing);
								if(!weapon.HasEffectivePenetration()) {
									Vector2 hitPastRange = GridManager.GetClosestStopsProjectilesIntersection(localStart, localCut);
									if(hitPastRange != Vector2.Zero) {
										float cutoffPastHitDist = Vector2.DistanceSquared(localStart, hitPastRange);
										if(cutoffPastHitDist < cutoffDist) {
											localCut = hitPastRange;
										}
									}
								}
							}
							else if(weapon.Data.ProjectileAngleOffset > 0) {
								// spread
								float pAngle = baseAngle + outBy * weapon.Data.ProjectileAngleOffset * direc;
								localStart = start;
								localEnd = localStart;
								localCut = Functions.shift(start, pAngle, distance);
								if(!weapon.HasObstaclePenetration()) {
									Vector2 hitPastRange = GridManager.GetClosestStopsProjectilesIntersection(localStart, localCut);
									if(hitPastRange != Vector2.Zero) {
										float cutoffPastHitDist = Vector2.DistanceSquared(localStart, hitPastRange);
										if(cutoffPastHitDist < cutoffDist) {
											localCut = hitPastRange;
										}
									}
								}
							}
							// The last index gets the left piece and the one before it the right
							// piece. With three projectiles, index 2 is left, 1 is right and 0 is
							// centre.
							if(weapon.Data.ProjectileAngleOffset > 0) {
								if(pNum == weapon.Data.NumProjectiles - 1) {
									line.SetAnimation("AuraAimWedgeLeft");
								}
								else if(pNum == weapon.Data.NumProjectiles - 2) {
									line.SetAnimation("AuraAimWedgeRight");
								}
								else {
									line.SetAnimation("AuraAimWedgeCenter");
								}
							}
							else {
								if(pNum == weapon.Data.NumProjectiles - 1) {
									line.SetAnimation("AuraAimLineLeft");
								}
								else if(pNum == weapon.Data.NumProjectiles - 2) {
									line.SetAnimation("AuraAimLineRight");
								}
								else {
									line.SetAnimation("AuraAimLineCenter");
								}
							}
							// Multi-projectile lines run from the unit centre, shifted for
							// spacing, rather than from the muzzle.
							line.setVertices(localEnd, localCut);
							ProjectileData valid = weapon.GetValidProjectileData();
							if(valid != null) {
								float projRad = valid.DamageRadius;
								if(gun != null) {
									projRad *= gun.CalcBlastRadiusMultiplier(false);
								}
								// Unlike the single line, width here is the scaled radius itself,
								// not doubled.
								line.Width = (int)projRad;
							}
							else {
								line.Width = 0;
							}
							if(weapon.IsInPerfectChargeWindow()) {
								line.DefaultFlash();
							}
							else {
								line.stopFlashing();
							}
							line.Unhide();
						}
					}
				}
			}
		}

		public void ShowAimArc(Unit unit, Vector2 targetLocation, Weapon weapon) {
			if(!ConfigOptions.ShowUIAnimations) {
				return;
			}
			if(weapon == null) {
				return;
			}

			// Resets the arc to its default colour. CheckHit below may recolour it for this frame.
			AimArc.setColor( AimArc.Data.GetColor ( ) );
			AimArc.setAnimation( weapon.Data.AimLineAnimation );

			TargetReticleAnim.setLocation(targetLocation);
			TargetReticleAnim.setAnimation(weapon.Data.TargetReticleAnimation);
			// A spike weapon that deals damage replaces the reticle animation and sets the radius
			// to that weapon's damage radius.
			Weapon spikeWeapon = unit.Arsenal.getWeapon(unit.Data.OnSpikeWeapon);
			if(spikeWeapon != null && spikeWeapon.ProjectileData.Damage > 0) {
				TargetReticleAnim.setAnimation( spikeWeapon.Data.TargetReticleAnimation );
				TargetReticleAnim.Anim.SetRadius(spikeWeapon.ProjectileData.DamageRadius);
			}
			TargetReticleAnim.setColor(Color.White);
            // The reticle stays faded out unless the arc's end point is near the ground.
            TargetReticleAnim.FadeTarget = 0f;
			if(IntermediateLocaions.Count >= 1) {
				// Uses the cut index left by the previous hit check, or the last point if there
				// was no hit.
				int lastIndex = IntermediateCutoffIndex;
				if(lastIndex < 0 || lastIndex >= IntermediateLocaions.Count) {
					lastIndex = IntermediateLocaions.Count - 1;
				}
				// A height below 50 counts as landing, so the reticle fades in at that point.
				if(IntermediateLocaions[lastIndex].Z < 50f) {
					TargetReticleAnim.FadeTarget = 1f;
					TargetReticleAnim.Unhide();
				}
			}

			// Cleared before both checks. Each check may set it again, and the second check can
			// override the first.
			IntermediateCutoffIndex = -1;
			// Goal A belongs to player 0 and goal B to player 1, so each goal's owner is judged
			// against the aimer.
			CheckHit("GoalAButtonGroup", unit, PlayerManager.GetPlayer(0));
			CheckHit("GoalBButtonGroup", unit, PlayerManager.GetPlayer(1));
		}
		/// <summary>
		/// Walks the arc points in order and stops at the first one inside a goal's use range or
		/// the opposing unit's reach. It records that index, recolours the arc and reticle, and
		/// snaps the reticle onto what was hit. If the group does not exist, nothing is checked.
		/// </summary>
		private void CheckHit(string goalGroupName, Unit aimer, Player goalOwner) {
			HashSet<Thing> groupThings = World.GetActiveMapThingGroup(goalGroupName);
			if(groupThings != null) {
				int iNum = 0;
				foreach(Vector3 intermediatePoint in IntermediateLocaions) {
					Vector2 intermediate = new Vector2(intermediatePoint.X, intermediatePoint.Y);
					foreach(Thing groupThing in groupThings) {
						if(groupThing.Interaction != null) {
							if(Functions.distanceSqrd(intermediate, groupThing.getUseLocation(false)) < Functions.sqr(groupThing.getUseDistance())) {
								Color color = AimArc.Data.GetBackColor ( );
								// Aiming at your own goal uses the back colour. Aiming at the
								// other player's goal uses the selected colour.
								if(aimer != goalOwner.ActiveUnit) {
									color = AimArc.Data.GetSelectedColor();
								}
								IntermediateCutoffIndex = iNum;
								AimArc.setColor(color);
								TargetReticleAnim.setColor(color);
								TargetReticleAnim.setLocation(groupThing.Location);
								return;
							}
						}
					}

					// The opponent check is skipped while the toss tutorial flag is set.
					if (ScriptManager.GetBoolValue("tossTutorial") == false)
					{
						//Check whether it is close to the opposing agent
						if (goalOwner.ActiveUnit != aimer && goalOwner.ActiveUnit.isAlive())
						{
							// The ball's interaction distance decides how close a point must pass
							// to the opposing unit to count as reachable.
							float reach = Ball.Get().Interaction.Data.Distance;

							if (Functions.distanceSqrd(intermediate, goalOwner.ActiveUnit.Location) < Functions.sqr(reach))
							{
								IntermediateCutoffIndex = iNum;
								Color color = Color.Red;
								AimArc.setColor(color);
								TargetReticleAnim.setColor(color);
								TargetReticleAnim.setLocation(goalOwner.ActiveUnit.Location);
								return;
							}
						}
					}
					iNum++;
				}
			}
		}

		/// <summary>
		/// Hides the pass line and all aim lines. The reticle is not touched here and fades through
		/// Update.
		/// </summary>
		public void hideLockOnLine() {
			PassLine.Hide();
			AimLine.Hide();
			foreach(GUIComponentLine line in AimLines) {
				line.Hide();
			}
		}

		/// <summary>
		/// Draws the overlays flagged to skip the normal draw. The rally marker is drawn only while
		/// the player can give input.
		/// </summary>
		public void drawDecals(SpriteBatch spriteBatch) {
			PassLine.Draw(spriteBatch);
			AimLine.Draw(spriteBatch);
			foreach(GUIComponentLine line in AimLines) {
				line.Draw(spriteBatch);
			}
			TargetReticleAnim.Draw(spriteBatch);
			if(m_player.AllowInput) {
				RallyPoint.Draw( spriteBatch );
			}
		}

		public void DrawStanding(SpriteBatch spriteBatch)
		{
			// Draws the height line and the selection indicator pair, but only when UI animations
			// are enabled.
			if (!ConfigOptions.ShowUIAnimations) return;
			HeightLine.Draw(spriteBatch);
			NonBallSelectionIndicatorTrail.Draw(spriteBatch);
			NonBallSelectionIndicator.Draw(spriteBatch);
		}

		public void showUseIcon(Thing useThing) {
			UseableThing = useThing;
			// The prompt is placed at the thing's use location plus the text box's own offset.
			// Instruction text is set only when the interaction provides an id.
			Vector2 useLocation = useThing.getUseLocation(true);
			UseText.setLocation(useLocation + UseText.Data.GetOffset());
			UseText.FadeTarget = 1f;
			if (useThing.Interaction != null && useThing.Interaction.Data.InstructionId != null)
			{
				UseText.ShowDisplayName(useThing.Interaction.Data.InstructionId);
			}
		}

		public void hideUseIcon() {
			UseText.FadeTarget = 0f;
			UseableThing = null;
		}
		
		public void showRallyPoint(Vector2 location) {
			// With no rally animation configured, the marker is cleared and never shown.
			if(ConfigOptions.RallyPointAnimation == null) {
				RallyPoint.Clear();
				return;
			}
			// Same location as before: nothing is redone, so the animation is not restarted.
			if(location == RallyPoint.getLocation()) {
				return;
			}
			RallyPoint.setLocation(location);
			using(CollisionParameters cParams = CollisionParameters.create()) {
				cParams.ObstacleCheck = CollisionCheckType.PointInPolygon;
				cParams.UnitCheck = CollisionCheckType.PointInPolygon;
				// A 1x1 box at the location is tested only against obstacles that stop units. Any
				// hit hides the marker.
				cParams.BoundBox = Functions.getRectangle(location, new Point(1, 1));
				cParams.CheckObstacles = true;
				cParams.CheckUnits = false;
				cParams.RequireCollidesWithUnits = true;
				cParams.RequireStopsUnits = true;
				cParams.FirstCollisionOnly = true;
				using (CollisionResult collisions = GridManager.DetectCollisions(cParams)) {
					if (collisions.ObstacleCollisions.Count > 0) {
						RallyPoint.FadeOpacity = 0;
						hideRallyPoint();
						return;
					}
				}
			}
			// Already showing: keep the running animation rather than restarting it from frame 0.
			if(m_updateRallyPoint)
				return;
			m_updateRallyPoint = true;
			RallyPoint.setAnimation(ConfigOptions.RallyPointAnimation, 0, false);
			RallyPoint.FadeTarget = 1f;
		}
		public void hideRallyPoint() {
			m_updateRallyPoint = false;
			RallyPoint.FadeTarget = 0f;
		}

		public override void Update(float elapsedSeconds) {
			if(!m_visible) {
				return;
			}
			// Aim lines and the reticle are hidden each unpaused frame. While paused they keep
			// their last state.
			if(!World.isPaused()) {
				AimLine.Hide();
				foreach(GUIComponentLine line in AimLines) {
					line.Hide();
				}
				// A reticle not shown since the last update also gets a fade target of zero, so it
				// fades out.
				if(!TargetReticleAnim.IsVisible) {
					TargetReticleAnim.FadeTarget = 0f;
				}
				TargetReticleAnim.Hide();
			}
			base.Update(elapsedSeconds);
			UpdateElbowLines();
			PassLine.Update(elapsedSeconds);
			AimLine.Update(elapsedSeconds);
			RallyPoint.Update( elapsedSeconds );
			// With no active unit, the selection indicator and height line are left unchanged.
			PlayerUnit selected = m_player.ActiveUnit;
			if(selected == null) {
				return;
			}

			UpdateSelectionIndicator(selected);

			if (m_player.ActiveUnit != null && m_player.ActiveUnit.Data.HeightLineScalar > 0)
			{
				// Line length is height divided by ScaleLength times the scalar. For example, z
				// 120 with ScaleLength 40 and scalar 1.5 gives 2, clamped at 0 from below.
				float heightLineTarget = m_player.ActiveUnit.getZLocation() / (HeightLine.Anim.Data.ScaleLength * m_player.ActiveUnit.Data.HeightLineScalar);
				heightLineTarget = MathHelper.Max(heightLineTarget, 0);
				HeightLine.Anim.ScaleVector = new Vector2(1, heightLineTarget);
				HeightLine.setLocation(m_player.ActiveUnit.Location);
			}
			else {
				HeightLine.Anim.ScaleVector = new Vector2(1, 0);
			}
		}

		private void UpdateSelectionIndicator(PlayerUnit playerUnit)
		{
			float shiftX = 0f;
			// The indicator sits above the unit's height plus any attachment height, converted to
			// a screen-space Y shift, and moves sideways by the attachment's X shift.
			float totalZ = playerUnit.getZLocation() + playerUnit.GetAttachmentZTarget(out shiftX, true);
			Vector2 newTarget = playerUnit.Location;
			newTarget.Y = newTarget.Y - Functions.calcZShift(totalZ);
			newTarget.X += shiftX;
			NonBallSelectionIndicator.InitMoveTarget(newTarget, false);
			// Hidden when the unit carries the ball, is dead, cannot pass, or the player has no
			// input.
			if (m_player.ActiveUnit.IsBallAttached || !m_player.ActiveUnit.isAlive() || m_player.ActiveUnit.Data.PassTime <= 0 || !m_player.AllowInput)
			{
				NonBallSelectionIndicator.FadeOut();
				NonBallSelectionIndicator.cancelAnimation();
			}
			else
			{
				NonBallSelectionIndicator.FadeIn();
				// Tints the indicator with the unit's mask hue at its current fade opacity, or
				// starts the default animation if none is loaded yet.
				if (NonBallSelectionIndicator.Anim != null) { NonBallSelectionIndicator.setColor(playerUnit.MaskHueRGB); NonBallSelectionIndicator.Anim.SetDrawColorMultiplier(Functions.setOpacity(playerUnit.MaskHueRGB, NonBallSelectionIndicator.FadeOpacity)); } else NonBallSelectionIndicator.PlayDefaultAnimation();
				NonBallSelectionIndicatorTrail.InitMoveTarget(newTarget, false);
				if (NonBallSelectionIndicatorTrail.Anim != null) { NonBallSelectionIndicatorTrail.setColor(playerUnit.MaskHueRGB); NonBallSelectionIndicatorTrail.Anim.SetDrawColorMultiplier(Functions.setOpacity(playerUnit.MaskHueRGB, NonBallSelectionIndicatorTrail.FadeOpacity)); } else NonBallSelectionIndicatorTrail.PlayDefaultAnimation();
				// Once the trail is within 32 units of its target it vanishes, leaving only the
				// main indicator.
				if (Vector2.DistanceSquared(NonBallSelectionIndicatorTrail.getLocation(), NonBallSelectionIndicatorTrail.MoveTarget) < Functions.sqr(32f))
				{
					NonBallSelectionIndicatorTrail.SetFade(0f);
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch) {
			// As in Update: a player without a unit (the second player nobody plays) has nothing to show.
			if(m_player.ActiveUnit == null) {
				return;
			}
			// Hidden during the base draw because drawDecals draws it.
			RallyPoint.Hide();
			base.Draw(spriteBatch);
			RallyPoint.Unhide();
			if(IntermediateLocaions != null) {
				int iNum = 0;
				// One arc component is moved to each point and drawn, raised by the point's
				// height. With a cut index of 3, points 0, 1 and 2 are drawn.
				foreach(Vector3 jump in IntermediateLocaions) {
					Vector2 aim = new Vector2(jump.X, jump.Y);
					aim.Y = aim.Y - Functions.calcZShift(jump.Z);
					AimArc.setLocation(aim);
					AimArc.Draw(spriteBatch);
					iNum++;
					if(IntermediateCutoffIndex >= 0 && iNum >= IntermediateCutoffIndex) {
						break;
					}
				}
				IntermediateLocaions.Clear();
			}
			// Debug view: outlines the selection extents of the thing under the mouse cursor.
			if(ConfigOptions.DrawExtents && ConfigOptions.UseMouse) {
				Vector2 mouseScreenLoc = m_player.CursorLocation;
				Vector2 mouseWorldLoc = Functions.screenToWorldLocation(mouseScreenLoc);
				LivingThing target = m_player.GetMouseoverTarget(mouseWorldLoc);
				if(target != null) {
					float selRadius = target.m_thingData.SelectionRadius * target.getScale();
					float selWidth = target.m_thingData.SelectionWidth * target.getScale();
					float selHeight = target.m_thingData.SelectionHeight * target.getScale();
					if(selWidth != 0 && selHeight != 0) {
						// A box selection is centred half its height above the location, plus the
						// scaled Y shift, and drawn translucent.
						Vector2 shift = new Vector2(0.0f, (selHeight * -.5f) + (target.m_thingData.SelectionShiftY * target.getScale()));
						Rectangle rect = Functions.getRectangle(target.getLocation() + shift, new Point((int)selWidth, (int)selHeight));
						DrawManager.DrawRectangle(spriteBatch, Functions.worldToScreenAreaF(rect), Functions.setOpacity(Color.OrangeRed, .3f));
					}
					else if (selRadius != 0) {
						Rectangle rect = Functions.getRectangle(target.getLocation(), new Point((int)selRadius, (int)selRadius));
						DrawManager.DrawRectangle(spriteBatch, Functions.worldToScreenAreaF(rect), Color.OrangeRed);
					}
					else {
						DrawManager.DrawRectangle(spriteBatch, Functions.worldToScreenAreaF(target.getArea()), Color.OrangeRed);
					}
				}
			}
		}

		/// <summary>
		/// Only input from this player's own controller is passed on to the components.
		/// </summary>
		public override bool handleInput(InputHandler input) {
			if(!m_visible) {
				return false;
			}
			// Which Controller and which player?
			if (input.ControllerIndex != m_player.ControllerIndex) {
				return false;
			}

			return base.handleInput(input);
		}

		public void setPlayer(Player player) {
			m_player = player;
		}

		public void OnActiveUnitChanged() {
			// The trail starts at the indicator's current opacity, so it is seen travelling toward
			// the new unit.
			NonBallSelectionIndicatorTrail.SetFade(NonBallSelectionIndicator.FadeOpacity);
			UpdateSelectionIndicator(m_player.ActiveUnit);
		}

		/// <summary>
		/// Fades out the use prompt and clears the reticle and both selection indicators.
		/// </summary>
		public void Reset() {
			UseText.FadeTarget = 0f;
			TargetReticleAnim.Clear();
			NonBallSelectionIndicatorTrail.Clear();
			NonBallSelectionIndicator.Clear();
		}
	}
}
