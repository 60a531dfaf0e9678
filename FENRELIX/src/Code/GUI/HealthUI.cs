/*
 * Draws the planning player's stamina strip, a horizontal bar from x 130 to 1790 split into
 * segments, along with four corner shroud overlays that darken as health drops. The constructor
 * builds pools of 80 slots, where each slot is six parallel components forming one segment, plus
 * single elbow, panel and stamina pieces, and registers all of them with addComponent. Each Update
 * walks the unit's recorded path attacks from left to right. For each attack it fills one slot for
 * the stamina gap before it and one for the attack itself, then one slot for the remaining
 * stamina, one for the unused region, and fades out any slots left over. Everything shows or hides
 * by setting FadeTarget rather than by adding or removing components.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
#endregion

namespace FENRELIX.Code.GUI
{
    
    public class HealthUI : UISystem
    {
        const float SCALE = 1f;
        /// <summary>
        /// Duration in seconds that fadeIn and fadeOut pass to every component.
        /// </summary>
        const float FADE_TIME = 0.25f;
        public GUIComponentImage PanelMiddle { get; private set; }
        public GUIComponentImage PanelTop { get; private set; }
        public GUIComponentImage WeaponConnectors { get; private set; }
        public GUIComponentAnimation StaminaBack { get; private set; }
        public GUIComponentImage StaminaBar { get; private set; }
        public GUIComponentLine AttackBarLineTop { get; private set; }
        public GUIComponentImage ElbowJoint { get; private set; }
        public GUIComponentImage ElbowJointTop { get; private set; }
        public GUIComponentAnimation StaminaBarSwap { get; private set; }
        public GUIComponentAnimation HealthShroudUL { get; private set; }
        public GUIComponentAnimation HealthShroudUR { get; private set; }
        public GUIComponentAnimation HealthShroudLL { get; private set; }
        public GUIComponentAnimation HealthShroudLR { get; private set; }

        List<GUIComponentImage> m_weaponImages = new List<GUIComponentImage>();
        /// <summary>
        /// Slot i across these six arrays makes up one bar segment: back fill, front icon, label,
        /// left cap, right cap and elbow line. Update fills slots from index 0 upward every frame,
        /// so the arrays must be long enough for two slots per attack plus the trailing segments.
        /// </summary>
        public GUIComponentImage[] AttackBarBack = new GUIComponentImage[80];
        public GUIComponentImage[] AttackBarFront = new GUIComponentImage[80];
        public GUIComponentText[] AttackBarText = new GUIComponentText[80];
        public GUIComponentImage[] AttackBarCapLeft = new GUIComponentImage[80];
        public GUIComponentImage[] AttackBarCapRight = new GUIComponentImage[80];
        public GUIComponentLine[] AttackBarLine = new GUIComponentLine[80];

        int m_currentXp;

        /// <summary>
        /// Last frame's clamped stamina target, used to spot the frame where stamina rises back to
        /// full. Starting at 1 means a bar that is already full does not flash on the first frame.
        /// </summary>
        float m_prevStaminaFraction = 1f;
        /// <summary>
        /// Smoothed copy of ConfigOptions.ShroudHealthThreshold. It starts at 0 and moves at most
        /// 0.01 per Update, so the shroud eases in after construction or after a config change.
        /// </summary>
        float _prevShroudHealthThreshold;
        /// <summary>
        /// Displayed stamina fraction, stepped toward the target each frame; it drives the reload
        /// cue's pitch.
        /// </summary>
        float m_staminaDisplayFraction;

        /// <summary>
        /// Every component is created at the origin and positioned later, mostly by Update setting
        /// X coordinates along the bar.
        /// </summary>
        public HealthUI(Vector2 location)
        {
            StaminaBack = new GUIComponentAnimation(Vector2.Zero);
            addComponent(StaminaBack);

            StaminaBar = new GUIComponentImage(Vector2.Zero);
            // The stamina bar fills from the opposite side and starts at zero width.
            StaminaBar.FillBackwards = true;
            StaminaBar.setWidthFraction(0f);
            addComponent(StaminaBar);

            for (int i = 0; i < AttackBarText.Length; i++)
            {
                AttackBarBack[i] = new GUIComponentImage(Vector2.Zero);
                AttackBarBack[i].Name = "AttackBarBack";
                // The back image starts through ZeroFade while the other parts set FadeOpacity to
                // 0, so every slot begins invisible.
                AttackBarBack[i].ZeroFade();
                AttackBarBack[i].FadeSpeed = 1.0f;
                addComponent(AttackBarBack[i]);

                AttackBarFront[i] = new GUIComponentImage(Vector2.Zero);
                AttackBarFront[i].Name = "AttackBarFront";
                AttackBarFront[i].FadeOpacity = 0.0f;
                AttackBarFront[i].FadeSpeed = 1.0f;
                addComponent(AttackBarFront[i]);

                AttackBarText[i] = new GUIComponentText(Vector2.Zero);
                AttackBarText[i].Name = "AttackBarText";
                AttackBarText[i].toUpperAlways();
                AttackBarText[i].FadeOpacity = 0f;
                AttackBarText[i].FadeSpeed = 1.0f;
                AttackBarText[i].OutlineThickness = 0f;
                AttackBarText[i].OutlineColor = Color.TransparentBlack;
                addComponent(AttackBarText[i]);

                AttackBarCapLeft[i] = new GUIComponentImage(Vector2.Zero);
                AttackBarCapLeft[i].Name = "AttackBarCapLeft";
                AttackBarCapLeft[i].FadeOpacity = 0.0f;
                AttackBarCapLeft[i].FadeSpeed = 1.0f;
                addComponent(AttackBarCapLeft[i]);

                AttackBarCapRight[i] = new GUIComponentImage(Vector2.Zero);
                AttackBarCapRight[i].Name = "AttackBarCapRight";
                AttackBarCapRight[i].FadeOpacity = 0.0f;
                AttackBarCapRight[i].FadeSpeed = 1.0f;
                addComponent(AttackBarCapRight[i]);

                AttackBarLine[i] = new GUIComponentLine(Vector2.Zero);
                AttackBarLine[i].setTexture("GUI\\Widgets\\elbowline_segment01");
                AttackBarLine[i].DrawTime = 0.15f;
                AttackBarLine[i].FadeOpacity = 0f;
                // A fade speed of 999 makes elbow lines switch on and off almost at once. DrawTime
                // is what CalcDrawFraction measures against when Update stages the elbow pieces.
                AttackBarLine[i].FadeSpeed = 999f;
                addComponent(AttackBarLine[i]);
            }
            AttackBarLineTop = new GUIComponentLine(Vector2.Zero);
            AttackBarLineTop.setTexture("GUI\\Widgets\\elbowline_segment01");
            AttackBarLineTop.DrawTime = 0.15f;
            AttackBarLineTop.FadeOpacity = 0f;
            AttackBarLineTop.FadeSpeed = 999f;
            addComponent(AttackBarLineTop);

            ElbowJoint = new GUIComponentImage(Vector2.Zero);
            ElbowJoint.FadeOpacity = 0f;
            ElbowJoint.FadeSpeed = 999f;
            addComponent(ElbowJoint);

            ElbowJointTop = new GUIComponentImage(Vector2.Zero);
            ElbowJointTop.FadeOpacity = 0f;
            ElbowJointTop.FadeSpeed = 999f;
            addComponent(ElbowJointTop);

            addComponent( StaminaBarSwap = new GUIComponentAnimation(Vector2.Zero) );
            PanelMiddle = new GUIComponentImage(Vector2.Zero);
            addComponent(PanelMiddle);
            PanelTop = new GUIComponentImage(Vector2.Zero);
            addComponent(PanelTop);

            WeaponConnectors = new GUIComponentImage(Vector2.Zero);
            addComponent(WeaponConnectors);

            addComponent(HealthShroudUL = new GUIComponentAnimation(Vector2.Zero));
            addComponent(HealthShroudUR = new GUIComponentAnimation(Vector2.Zero));
            addComponent(HealthShroudLL = new GUIComponentAnimation(Vector2.Zero));
            addComponent(HealthShroudLR = new GUIComponentAnimation(Vector2.Zero));

            setScaledLocation(location);
        }

        /// <summary>
        /// Stopping the flash and resetting the previous fraction to 1 keeps a full bar in the new
        /// world from flashing on the next Update.
        /// </summary>
        public void onWorldReset()
        {
            StaminaBar.stopFlashing();
            m_prevStaminaFraction = 1f;
        }

        /// <summary>
        /// Experience is sampled before the base reset runs.
        /// </summary>
        public override void reset()
        {
            m_currentXp = ProgressHelper.getExperience();

            base.reset();
        }

        /// <summary>
        /// Widens the maximum by any overdraft. For example, with MaxStamina 100 and Stamina -20
        /// the result is 120, so the bar covers the debt plus the full pool.
        /// </summary>
        private float CalcMaxStamina(Player player)
        {
            float stamina = player.getUnit().getData().MaxStamina;

            if (player.getUnit().Stamina < 0f)
                stamina -= player.getUnit().Stamina;

            return stamina;
        }

        /// <summary>
        /// Returns the overdraft as a negative number, or 0 when stamina is not negative. For
        /// example, -20 gives -20 and 35 gives 0.
        /// </summary>
        private float CalcMinStamina(Player player)
        {
            return MathHelper.Min(
                0f,
                player.getUnit().Stamina
                );
        }

        public override void Update(GameTime gameTime)
        {
            // base.Update runs here and again after all fade targets are set at the end.
            base.Update(gameTime);

            // Returns early when the player has no unit. A unit whose name is not "_PlayerUnit" is
            // replaced by the partner, which can also be null.
            Player player = PlayerManager.getPlayer();
            PlayerUnit unit = player.getUnit();
            if (unit == null)
                return;

            Thing partnerThing = player.getPartner();
            if ((unit.getName() != "_PlayerUnit"))
            {
                unit = player.getPartner();
            }
            if (unit == null)
                return;

            // fade shroud of doom
            {
                // The shroud needs all of these: health below the eased threshold band, health
                // above zero, the RECOVERING focus phase, and a true Lua "combatMode" global.
                // Otherwise all four corners fade to 0.
                float healthFraction = unit.getHealthFraction();

                float shroudHealthThreshold = Functions.stepToward(
                    _prevShroudHealthThreshold,
                    ConfigOptions.ShroudHealthThreshold,
                    0.01f );
                _prevShroudHealthThreshold = shroudHealthThreshold;

                // A threshold of 0.7 gives a shroud fraction of 0.3. A threshold of 1 gives 0, and
                // then the health test below fails, so the division is never reached.
                float shroudFraction = 1f - shroudHealthThreshold;
                if (healthFraction < shroudFraction && healthFraction > 0.0f && player.FocusMode == Player.FocusPhase.RECOVERING && System.Convert.ToBoolean(ScriptManager.LuaInterface["combatMode"]))
                {
                    // Opacity rises linearly as health falls within the band. For example, health
                    // 0.15 with a shroud fraction of 0.3 gives 1 - 0.5 = 0.5.
                    float fade = (1f - healthFraction / shroudFraction);
                    HealthShroudUL.FadeTarget = fade;
                    HealthShroudUR.FadeTarget = fade;
                    HealthShroudLL.FadeTarget = fade;
                    HealthShroudLR.FadeTarget = fade;
                }
                else
                {
                    HealthShroudUL.FadeTarget = 0.0f;
                    HealthShroudUR.FadeTarget = 0.0f;
                    HealthShroudLL.FadeTarget = 0.0f;
                    HealthShroudLR.FadeTarget = 0.0f;
                }
            }


            // Uses the lowest stamina fraction among units sharing this player's index, clamped to
            // the range 0 to 1.
            float staminaTarget = UnitManager.GetLowestStaminaFraction(unit.getPlayer().Index);
			staminaTarget = MathHelper.Clamp(staminaTarget, 0f, 1f);

			// Flashes white only on the frame the target first reaches full from below.
			if (m_prevStaminaFraction < 1f && staminaTarget >= 1f)
				StaminaBar.flashForDuration(Color.White, 8f, 1f);

			m_prevStaminaFraction = staminaTarget;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // At 999 per second a 60 fps frame allows a step of about 16.65, so the displayed
            // fraction reaches any target in the 0 to 1 range within one frame.
            const float STAMINA_SPEED = 999f;
			float maxStep = STAMINA_SPEED * dt;
            m_staminaDisplayFraction = Functions.stepToward(m_staminaDisplayFraction, staminaTarget, maxStep);

            AudioManager.SetCueValue(unit.StaminaReloadCue, "Pitch", m_staminaDisplayFraction);

            // The bar is 1660 units wide. Segment X values are computed in this space and then
            // multiplied by each component's Scale.
            Vector2 AttackBarStart = new Vector2(130f, StaminaBack.getLocation().Y);
            Vector2 AttackBarEnd = new Vector2(1790f, StaminaBack.getLocation().Y);

            // The shared elbow pieces are hidden by default and are turned on only in the
            // last-attack branch below.
            AttackBarLineTop.FadeTarget = 0f;
            ElbowJoint.FadeTarget = 0f;
            ElbowJointTop.FadeTarget = 0f;

            StaminaBack.FadeTarget = StaminaBar.FadeTarget;

            // Computed once for the attack loop. The remainder section later reassigns it from
            // GetLowestStamina while recovering or executing.
            float iMaxStamina = CalcMaxStamina(player);
            // AttackBarIndex is the next free slot. AttackStart is where the next stamina gap
            // begins. iWindupWasDone holds the previous attack's LocationIndex for the executing
            // clamp.
            int AttackBarIndex = 0;
            float newAttackStart = AttackBarStart.X;
            float AttackStart = newAttackStart;
            float numElements = 0.0f;
            int iWindupWasDone = 0;

            // Bar width scaled by the path's execute fraction. While executing it acts as the
            // lower bound for segment starts, so the part already played is not drawn.
            float completedMaxWidth = (AttackBarEnd.X - AttackBarStart.X) * unit.Path.CalcExecuteFraction(unit);
            float completedMaxWidthToStart = completedMaxWidth;

            int attackIndex = 0;
            int attackCount = player.getUnit().Path.Attacks.Count;
            foreach (RecordedPath.Attack attack in player.getUnit().Path.Attacks)
            {
                attackIndex++;

                // The weapon is looked up on the partner first and then on the unit. Attacks with
                // no weapon, or a non-positive cost, take no slots.
                Weapon weapon = player.getPartner().getWeapon(attack.WeaponName);
                if (weapon == null)
                    weapon = player.getUnit().getWeapon(attack.WeaponName);
                if (weapon == null)
                    continue;

                float StaminaCost = weapon.getData().StaminaCost;
				if (StaminaCost <= 0)  // 0 means cost is 0, currently cannot support other effects like +stamina (which are good for attackers and bad for ui)
					continue;

                // For example, cost 25 against a maximum of 100 gives 0.25, which makes a span of
                // 0.25 × 1660 = 415 units.
                float costFraction = StaminaCost / iMaxStamina;
                float NewAttackSpan = (AttackBarEnd.X - AttackBarStart.X) * costFraction;

                float iUndoStamina = attack.UndoStamina;
                // Stamina already spent when this attack starts is its UndoStamina plus any
                // current overdraft.
                float stamUsed = iUndoStamina +
                    Math.Abs(CalcMinStamina(player)); 

                // For example, UndoStamina 40 with no overdraft and a maximum of 100 gives 0.6.
                // That makes ns = 996 and newAttackStart = 1126, and the attack's own span then
                // starts there.
                float stamFraction = 1f - (stamUsed / CalcMaxStamina(player));
                float ns = (AttackBarEnd.X - AttackBarStart.X) * stamFraction;
                newAttackStart = AttackBarStart.X + ns;

                bool bWindupDone = false;

                float barStart = AttackStart;

                // While executing, an attack whose LocationIndex playback has reached counts as
                // wound up. The gap start is clamped into the range from its start (or the
                // completed width, once the previous attack has played) up to newAttackStart.
                if ( player.FocusMode == Player.FocusPhase.EXECUTING)
                {
                    if (player.ActiveUnit.FocusPlaybackIndex >= attack.LocationIndex)
                    {
                        bWindupDone = true;
                    }

                    // cue attacks remain static while executing
                    if (player.ActiveUnit.FocusPlaybackIndex >= iWindupWasDone)
                        barStart = MathHelper.Clamp(barStart, MathHelper.Max(completedMaxWidthToStart, AttackStart), newAttackStart);
                    else
                        barStart = MathHelper.Clamp(barStart, AttackStart, newAttackStart);
                }

                // The gap runs from barStart to this attack's start and is floored at 0.
                numElements = newAttackStart - barStart;
                numElements = MathHelper.Max(numElements, 0);

                if (numElements >= 0)
                {
                    AttackBarBack[AttackBarIndex].setTexture(AttackBarBack[AttackBarIndex].Data.Graphic);
                    AttackBarBack[AttackBarIndex].SetLocationX(barStart * AttackBarBack[AttackBarIndex].Scale);
                    // The back tile stretches one unit per 10 bar units, so a 200 unit gap gives a
                    // stretch of 20.
                    AttackBarBack[AttackBarIndex].StretchX = numElements / 10;
                    AttackBarBack[AttackBarIndex].FadeTarget = 1f;

					// Caps appear only on gaps wider than 24 units. The front image appears only
					// past 64 units and uses the alternate graphic when the active unit's name
					// contains "Pet".
					if (numElements > 24f)
					{
						AttackBarCapLeft[AttackBarIndex].setTexture(AttackBarCapLeft[AttackBarIndex].Data.Graphic);
						AttackBarCapLeft[AttackBarIndex].SetLocationX(barStart * AttackBarCapLeft[AttackBarIndex].Scale);
						AttackBarCapLeft[AttackBarIndex].FadeTarget = 1f;

						AttackBarCapRight[AttackBarIndex].setTexture(AttackBarCapRight[AttackBarIndex].Data.Graphic);
						AttackBarCapRight[AttackBarIndex].SetLocationX((barStart + numElements) * AttackBarCapRight[AttackBarIndex].Scale);
						AttackBarCapRight[AttackBarIndex].FadeTarget = 1f;
					}
					else
					{
						AttackBarCapLeft[AttackBarIndex].FadeTarget = 0f;
						AttackBarCapRight[AttackBarIndex].FadeTarget = 0f;
					}

					if (numElements > 64f)
					{
						if (player.ActiveUnit.getName().Contains("Pet"))
						{
							AttackBarFront[AttackBarIndex].setTexture(AttackBarFront[AttackBarIndex].Data.AlternateGraphic);
						}
						else
						{
							AttackBarFront[AttackBarIndex].setTexture(AttackBarFront[AttackBarIndex].Data.Graphic);
						}
						AttackBarFront[AttackBarIndex].SetLocationX((barStart + numElements*0.5f) * AttackBarFront[AttackBarIndex].Scale);
                        AttackBarFront[AttackBarIndex].FadeTarget = 1f;
					}
					else
					{
						AttackBarFront[AttackBarIndex].FadeTarget = 0f;
					}

                    // Gap segments carry an empty label centred on the gap.
                    AttackBarText[AttackBarIndex].SetLocationX((barStart + (numElements) / 2) * AttackBarFront[AttackBarIndex].Scale);
                    AttackBarText[AttackBarIndex].clear();
                    AttackBarText[AttackBarIndex].FadeTarget = 1f;

                    AttackBarLine[AttackBarIndex].FadeTarget = 0f;

                    // Once the attack has played, its gap collapses to zero stretch and fades out.
                    if (bWindupDone)
                    {
                        AttackBarBack[AttackBarIndex].StretchX = 0f;
                        AttackBarFront[AttackBarIndex].FadeTarget = 0f;
                        HideAttackBarSegment(AttackBarIndex);
                    }

                    AttackBarIndex++;
                }


                // The next attack's gap starts at the end of this attack's span, and the next
                // executing clamp compares playback against this attack's location.
                iWindupWasDone = attack.LocationIndex;
                AttackStart = newAttackStart + NewAttackSpan;


				// ELBOW LINE
				float lineOffset = 14 * AttackBarBack[AttackBarIndex].Scale;
				// The attack segment uses the alternate textures. The fill is inset 14 units from
				// the left cap and 13 from the right, and it tiles at 20 units. For example, a
				// span of 415 at scale 1 gives (415 - 27) / 20 = 19.4.
				float behindOffset = 13 * AttackBarBack[AttackBarIndex].Scale;
				float stretch = (NewAttackSpan - lineOffset - behindOffset)/20;
				{
					AttackBarBack[AttackBarIndex].setTexture(AttackBarBack[AttackBarIndex].Data.AlternateGraphic); 
					AttackBarBack[AttackBarIndex].SetLocationX(newAttackStart * AttackBarBack[AttackBarIndex].Scale + lineOffset);
					AttackBarBack[AttackBarIndex].StretchX = stretch;
					AttackBarBack[AttackBarIndex].FadeTarget = 1f;

					AttackBarCapLeft[AttackBarIndex].setTexture(AttackBarCapLeft[AttackBarIndex].Data.AlternateGraphic);
					AttackBarCapLeft[AttackBarIndex].SetLocationX(newAttackStart * AttackBarCapLeft[AttackBarIndex].Scale);
					AttackBarCapLeft[AttackBarIndex].FadeTarget = 1f;

					AttackBarCapRight[AttackBarIndex].setTexture(AttackBarCapRight[AttackBarIndex].Data.AlternateGraphic);
					AttackBarCapRight[AttackBarIndex].SetLocationX((newAttackStart + NewAttackSpan) * AttackBarCapRight[AttackBarIndex].Scale);
					AttackBarCapRight[AttackBarIndex].FadeTarget = 1f;

					AttackBarFront[AttackBarIndex].FadeTarget = 0f;
					
					AttackBarText[AttackBarIndex].SetLocationX((newAttackStart + NewAttackSpan / 2) * AttackBarText[AttackBarIndex].Scale);
					AttackBarText[AttackBarIndex].setText( GameDataManager.getDisplayName(weapon.getName()) );
					AttackBarText[AttackBarIndex].FadeTarget = 1f;


					PlayerUI.ElbowLine elbowLine = null;						
					// When a target thing exists, the screen point is lifted by its height (less
					// its data OffsetZ) and by 0.75 of its overhead offset at the current
					// resolution scale. The matching elbow line comes from the player's PlayerUI
					// by thing or by location.
					Vector2 targetPos = Functions.worldToScreenLocation( attack.TargetLocation );
					if (attack.TargetThing != null)
					{
						float posZ = attack.TargetThing.getZLocation();

						if (attack.TargetThing.m_thingData != null)
						{
							posZ -= attack.TargetThing.m_thingData.OffsetZ;
						}
						targetPos.Y -= Functions.calcZShift(posZ);
						if (attack.TargetThing.m_thingData != null)
						{
							targetPos.Y -= attack.TargetThing.m_thingData.OverheadOffset * 0.75f * GUIConstants.getResolutionScale();
						}

						elbowLine = InGameUI.getPlayerUI(player.Index).GetElbowLine(attack.TargetThing);
					}
					else
					{
						elbowLine = InGameUI.getPlayerUI(player.Index).GetElbowLine(attack.TargetLocation);
					}

					// A connector is drawn only for the last attack in the path, only when its
					// CurrentLocation matches the planning unit's location, and only while that
					// elbow line's name is fading in.
					if (attack.CurrentLocation == PlayerManager.getPlanningPlayerUnit().getLocation() && attackIndex == attackCount
					 && elbowLine != null && elbowLine.Name.FadeTarget > 0f)
					{
						// The target moves to the top-left corner of the elbow line's info box.
						Rectangle infoArea = elbowLine.CalcInfoArea(1);
						targetPos = new Vector2(infoArea.Left - 2f, infoArea.Top + 4f);
						targetPos = Functions.worldToScreenLocation(targetPos);

						// The connector's bar end sits under the attack label, 8 resolution-scaled
						// units below the bottom of the back image.
						Vector2 elbowPosRight = AttackBarText[AttackBarIndex].getLocation();
						float extraDrop = 8*GUIConstants.getResolutionScale();
						elbowPosRight.Y = AttackBarBack[AttackBarIndex].getArea().Bottom + extraDrop;
						float dist = elbowPosRight.X - targetPos.X;

						AttackBarLine[AttackBarIndex].FadeTarget = 1f;
						Vector2 res1 = elbowPosRight;
						Vector2 res2 = res1;

						// When the label lies horizontally over the info box, the connector is
						// hidden. For example, at zoom 1 with a box width of 100, any dist from -4
						// to 104 hides it.
						if (dist > -4f/Camera.Zoom && dist < (infoArea.Width + 4)/Camera.Zoom)
						{
							// DISABLING ELBOWS
							AttackBarLine[AttackBarIndex].FadeTarget = 0f;
						}
						else
						{
							// A positive dist means the label is right of the box, so the
							// connector attaches to the box's right edge plus 8. Zoom and
							// resolution terms shift the point to compensate for scaling.
							if (dist > 0f)
							{
								//rightside
								targetPos = new Vector2(infoArea.Right + 8f, infoArea.Top);
								targetPos = Functions.worldToScreenLocation(targetPos);
								targetPos.X -= infoArea.Width * (Camera.Zoom - 1f);
								targetPos.Y -= infoArea.Height*2* (GUIConstants.getResolutionScale() - 1f);
								targetPos.Y += 10 * (Camera.Zoom - 1f);
								
							}
							else
							{
								// leftside
								targetPos.Y -= infoArea.Height * 2 * (GUIConstants.getResolutionScale() - 1f);
								targetPos.Y += 10 * (Camera.Zoom - 1f);
							}
							
							// res1 and res2 take the label's X and the target's Y. The first line
							// runs horizontally from the target to under the label, and the top
							// line rises from that corner to the bar.
							res1.Y = targetPos.Y;
							res2.Y = targetPos.Y;

							AttackBarLine[AttackBarIndex].setVertices(targetPos, res2);
							AttackBarLineTop.setVertices(res1, elbowPosRight);
							ElbowJoint.setLocation(res1);
							ElbowJointTop.setLocation(elbowPosRight + new Vector2(1.5f* GUIConstants.getResolutionScale(), 0f));

							// The pieces appear in sequence: the top line and corner joint wait
							// for the lower line to finish drawing, and the top joint waits for
							// the top line.
							if (AttackBarLine[AttackBarIndex].CalcDrawFraction() >= 1)
							{
								AttackBarLineTop.FadeTarget = 1;
								ElbowJoint.FadeTarget = 1;
							}

							if (AttackBarLineTop.CalcDrawFraction() >= 1)
								ElbowJointTop.FadeTarget = 1;
						}
					}
					else
					{
						AttackBarLine[AttackBarIndex].FadeTarget = 0f;
					}

                    // An executed attack's label segment fades out, but it still uses its slot.
                    if (bWindupDone)
                    {
                        // hide weapon as its executed
                        HideAttackBarSegment(AttackBarIndex);
                    }

                    AttackBarIndex++;
                }
            }

            // hide remainder of attackbar
            {
                // Fraction of the maximum already spent; negative stamina counts as 0. For
                // example, 40 of 100 gives 0.6, putting the cap at 130 + 996 = 1126. Recovering
                // and executing use the lowest stamina among the player's units and that unit's
                // maximum instead.
                float staminaFrac = 1.0f - MathHelper.Max(0, player.getUnit().Stamina) / iMaxStamina;
                if (player.FocusMode == Player.FocusPhase.RECOVERING || player.FocusMode == Player.FocusPhase.EXECUTING)
                {
                    float lowestStam = UnitManager.GetLowestStamina(player.Index, out iMaxStamina);
                    staminaFrac = 1.0f - MathHelper.Max(0, lowestStam) / iMaxStamina;
                }
                float barWidth = AttackBarEnd.X - AttackBarStart.X;
                float staminaBarWidth = barWidth * staminaFrac;
                float staminaBarCap = AttackBarStart.X + staminaBarWidth;
                // In planning or executing, one more gap segment runs from the end of the last
                // attack to the stamina cap, with the same size thresholds as the attack gaps.
                if (player.FocusMode == Player.FocusPhase.PLANNING || player.FocusMode == Player.FocusPhase.EXECUTING)
                {
                    float barStart = AttackStart;
                    if (player.FocusMode == Player.FocusPhase.EXECUTING)
                    {
                        // While executing, the start first moves past the completed width and then
                        // gets the same clamp as the attack gaps, using the last attack's values.
                        barStart = MathHelper.Max(completedMaxWidthToStart, AttackStart);

                        // cue attacks remain static while executing
                        if (player.ActiveUnit.FocusPlaybackIndex >= iWindupWasDone)
                            barStart = MathHelper.Clamp(barStart, MathHelper.Max(completedMaxWidthToStart, AttackStart), newAttackStart);
                        else
                            barStart = MathHelper.Clamp(barStart, AttackStart, newAttackStart);
                    }

                    // The trailing gap width is floored at 0 when the attacks already reach past
                    // the cap.
                    numElements = staminaBarCap - barStart;
                    numElements = MathHelper.Max(numElements, 0);
                    if (numElements >= 0)
                    {
                        AttackBarBack[AttackBarIndex].setTexture(AttackBarBack[AttackBarIndex].Data.Graphic);
                        AttackBarBack[AttackBarIndex].SetLocationX(barStart * AttackBarBack[AttackBarIndex].Scale);
                        AttackBarBack[AttackBarIndex].StretchX = numElements / 10;
                        AttackBarBack[AttackBarIndex].FadeTarget = 1f;

                        if (numElements > 24f)
                        {
                            AttackBarCapLeft[AttackBarIndex].setTexture(AttackBarCapLeft[AttackBarIndex].Data.Graphic);
                            AttackBarCapLeft[AttackBarIndex].SetLocationX(barStart * AttackBarCapLeft[AttackBarIndex].Scale);
                            AttackBarCapLeft[AttackBarIndex].FadeTarget = 1f;

                            AttackBarCapRight[AttackBarIndex].setTexture(AttackBarCapRight[AttackBarIndex].Data.Graphic);
                            AttackBarCapRight[AttackBarIndex].SetLocationX((barStart + numElements) * AttackBarCapRight[AttackBarIndex].Scale);
                            AttackBarCapRight[AttackBarIndex].FadeTarget = 1f;
                        }
                        else
                        {
                            AttackBarCapLeft[AttackBarIndex].FadeTarget = 0f;
                            AttackBarCapRight[AttackBarIndex].FadeTarget = 0f;
                        }

                        if (numElements > 64f)
                        {
                            if (player.ActiveUnit.getName().Contains("Pet"))
                            {
                                AttackBarFront[AttackBarIndex].setTexture(AttackBarFront[AttackBarIndex].Data.AlternateGraphic);
                            }
                            else
                            {
                                AttackBarFront[AttackBarIndex].setTexture(AttackBarFront[AttackBarIndex].Data.Graphic);
                            }
                            AttackBarFront[AttackBarIndex].SetLocationX((barStart + numElements * 0.5f) * AttackBarFront[AttackBarIndex].Scale);
                            AttackBarFront[AttackBarIndex].FadeTarget = 1f;
                        }
                        else
                        {
                            AttackBarFront[AttackBarIndex].FadeTarget = 0f;
                        }

                        AttackBarText[AttackBarIndex].SetLocationX((barStart + (numElements) / 2) * AttackBarFront[AttackBarIndex].Scale);
                        AttackBarText[AttackBarIndex].clear();
                        AttackBarText[AttackBarIndex].FadeTarget = 1f;

                        AttackBarLine[AttackBarIndex].FadeTarget = 0f;

                        AttackBarIndex++;
                    }
                }


                // stamina "owned" region
                {
                    // The unused region is drawn only while the stamina bar is fully opaque, and
                    // it then follows the bar's fade target.
                    float ownedStart = staminaBarCap;
                    if (StaminaBar.FadeOpacity == 1f)
                    {
                        // The width of the stamina still available is the bar width minus the
                        // spent width, floored at 0.
                        float staminaBarFill = barWidth - staminaBarWidth;
                        staminaBarFill = MathHelper.Max(staminaBarFill, 0);
                        if (staminaBarFill >= 0)
                        {   
                            // The fill sits 14 units in from the left cap, leaves 12.5 for the
                            // right cap, and tiles at 8 units. For example, a width of 664 gives
                            // (664 - 26.5) / 8 = 79.6875.
                            float stretch = (staminaBarFill - 14f - 12.5f) / (8);
                            stretch = MathHelper.Max(stretch, 0f);
                            AttackBarBack[AttackBarIndex].setTexture("GUI\\Widgets\\focus_bar_unused_fill_tile");
                            AttackBarBack[AttackBarIndex].SetLocationX((ownedStart + 14f) * AttackBarBack[AttackBarIndex].Scale);
                            AttackBarBack[AttackBarIndex].StretchX = stretch;
                            AttackBarBack[AttackBarIndex].FadeTarget = StaminaBar.FadeTarget;

                            // Caps for the unused region appear only when it is wider than 24
                            // units.
                            if (staminaBarFill > 24f)
                            {
                                AttackBarCapLeft[AttackBarIndex].setTexture("GUI\\Widgets\\focus_bar_unused_cap_left");
                                AttackBarCapLeft[AttackBarIndex].SetLocationX((ownedStart - 14f) * AttackBarCapLeft[AttackBarIndex].Scale);
                                AttackBarCapLeft[AttackBarIndex].FadeTarget = StaminaBar.FadeTarget;

                                AttackBarCapRight[AttackBarIndex].setTexture("GUI\\Widgets\\focus_bar_unused_cap_right");
                                AttackBarCapRight[AttackBarIndex].SetLocationX((ownedStart + staminaBarFill + 12.5f) * AttackBarCapRight[AttackBarIndex].Scale);
                                AttackBarCapRight[AttackBarIndex].FadeTarget = StaminaBar.FadeTarget;
                            }
                            else
                            {
                                AttackBarCapLeft[AttackBarIndex].FadeTarget = 0f;
                                AttackBarCapRight[AttackBarIndex].FadeTarget = 0f;
                            }

                            AttackBarFront[AttackBarIndex].FadeTarget = 0f;
                            AttackBarText[AttackBarIndex].FadeTarget = 0f;
                            AttackBarLine[AttackBarIndex].FadeTarget = 0f;

                            AttackBarIndex++;
                        }
                    }
                }

                // Fades out every slot this frame did not use, so segments left from a longer path
                // disappear.
                while (AttackBarIndex < AttackBarText.Length)
                {
                    HideAttackBarSegment(AttackBarIndex);
                    ++AttackBarIndex;
                }
            }
            base.Update(gameTime);
        }    

        /// <summary>
        /// makes the GUIComponents disappear
        /// </summary>
        private void HideAttackBarSegment(int index)
        {
            // Only fade targets change; textures, positions and stretch keep their last values
            // while the slot fades.
            AttackBarBack[index].FadeTarget = 0f;
            AttackBarCapLeft[index].FadeTarget = 0f;
			AttackBarCapRight[index].FadeTarget = 0f;
			AttackBarText[index].FadeTarget = 0f;
			AttackBarFront[index].FadeTarget = 0f;
			AttackBarLine[index].FadeTarget = 0f;
        }

        /// <summary>
        /// makes the GUIComponents appear
        /// </summary>
        private void ShowAttackBarSegment(int index)
        {
            // Sets all six parts of the slot to fade toward full opacity.
            AttackBarBack[index].FadeTarget = 1f;
            AttackBarCapLeft[index].FadeTarget = 1f;
			AttackBarCapRight[index].FadeTarget = 1f;
			AttackBarText[index].FadeTarget = 1f;
			AttackBarFront[index].FadeTarget = 1f;
			AttackBarLine[index].FadeTarget = 1f;
        }


		/// <summary>
		/// makes all GUIComponents fade in
		/// </summary>
		public void fadeIn()
		{
			// Starts a FADE_TIME fade-in on each component in the inherited m_components list.
			foreach (GUIComponent component in m_components)
			{
				component.fadeInOverDuration(FADE_TIME);
			}
		}

		/// <summary>
		/// makes all GUIComponents fade out
		/// </summary>
		public void fadeOut()
		{
			// Starts a FADE_TIME fade-out on each component.
			foreach (GUIComponent component in m_components)
			{
				component.fadeOutOverDuration(FADE_TIME);
			}
		}
                                       

        public void setScaledLocation(Vector2 location)
        {
        }

		/// <summary>
		/// Moving this UI goes through setScaledLocation instead of the base placement.
		/// </summary>
		public override void setLocation(Vector2 location)
		{
			setScaledLocation(location);
		}

		/// <summary>
		/// makes all GUIComponents appear at once
		/// </summary>
		public void instantShow()
		{
            // show runs first; then each component fades in over zero duration.
            show();
			foreach (GUIComponent component in m_components)
			{
				component.fadeInOverDuration(0);
			}
		}

        /// <summary>
        /// hide runs first; then each component's fade-out is given zero duration.
        /// </summary>
        public void instantHide()
        {
            hide();
            instantFadeOut();
        }

        /// <summary>
        /// Zero-duration fade-out on each component, without calling hide.
        /// </summary>
        public void instantFadeOut()
        {
            foreach (GUIComponent component in m_components)
            {
                component.fadeOutOverDuration(0);
            }
        }

    }

}
