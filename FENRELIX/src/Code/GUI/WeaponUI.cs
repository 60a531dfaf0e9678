/*
 * Runs the in-game heads-up panel for the player's weapons: a health bar, the planning, execute,
 * undo and unit-cycle buttons, four active weapon slots with upgrade, cooldown, ammo and hotkey
 * visuals, and four passive images. Each frame, Update refreshes the slot visuals from the
 * player's deck and equipped weapons, then the health bar, then which buttons are enabled and
 * faded in. Drag-and-drop code elsewhere addresses slots by number: 0–3 for the active slots in A,
 * B, X, Y order and 4–7 for the passives. The parallel per-slot lists filled in the constructor
 * share those indices, so their order must match.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
	/// <summary>
	/// Every visual is registered through addComponent, so the loops over m_components in setScale,
	/// modifyScale, instantShow and instantFadeOut reach all of them. The per-slot lists below
	/// index the same objects by slot number.
	/// </summary>
	public class WeaponUI : UISystem
	{
		/// <summary>
		/// Assigned as MoveSpeed when SetSlotLocation animates an active weapon image toward a new
		/// location. It is static and not const, so changing it affects every later move in every
		/// instance.
		/// </summary>
		public static float SWAP_SPEED = 2000;
        /// <summary>
        /// In the code shown, this value appears as the red, green and blue channel of the gray
        /// tint that SetupWeaponImage applies to a weapon that cannot fire, giving a 0.25 gray.
        /// </summary>
        private const float FADE_TIME = 0.25f;
		/// <summary>
		/// Sentinel returned by checkSlotSelection when select was pressed but the cursor hit no
		/// slot. It is negative so it cannot clash with slot numbers 0–7 or with the ignoreSlot
		/// default of -1.
		/// </summary>
		public const int EMPTY_CLICK = -99;
		/// <summary>
		/// Sentinel returned by checkSlotSelection when no slot matched and select was not pressed.
		/// </summary>
		public const int NO_CLICK = -98;
		
        /// <summary>
        /// Planning and Execute both call pressFocus. UpdateControls alone decides which of them is
        /// enabled, visible and using its alternate graphic for the current focus phase.
        /// </summary>
        public GUIComponentButton PlanningButton { get; private set; }
		public GUIComponentButton UndoButton { get; private set; }
		public GUIComponentButton ExecuteButton { get; private set; }
		public GUIComponentButton CycleLeftButton { get; private set; }
		public GUIComponentButton CycleRightButton { get; private set; }

		/// <summary>
		/// Behind the fill, this tracks the larger of the unit's health-meter fraction and its
		/// current health fraction, so a lagging segment stays visible after damage. Its setter is
		/// public, unlike the other bar parts.
		/// </summary>
		public GUIComponentImage HpBarFillHit { get; set; }
		public GUIComponentImage HpBarFill { get; private set; }
		public GUIComponentImage HpBarFront { get; private set; }
		public GUIComponentImage HpBarEndGlow { get; private set; }
        /// <summary>
        /// Created fully transparent in the constructor. Its TooltipId is exposed through
        /// getTooltipId.
        /// </summary>
        private GUIComponentText PowerTooltip { get; set; }

		/// <summary>
		/// The A group is active slot 0; B, X and Y below are slots 1, 2 and 3. UpgradeOne shows
		/// the card at list index 1 of the slot's deck list, and UpgradeTwo shows index 2 or any
		/// later index.
		/// </summary>
		public GUIComponentImage AButtonUpgradeBack { get; private set; }
		public GUIComponentImage AButtonUpgradeOne { get; private set; }
		public GUIComponentImage AButtonUpgradeTwo { get; private set; }
		public GUIComponentImage AButtonUpgradeFront { get; private set; }
		public GUIComponentImage AButtonWeaponImage { get; private set; }
		public GUIComponentImage AButtonSlot { get; private set; }
		public GUIComponentImage AButtonBlownOut { get; private set; }
		public GUIComponentImage AButtonConnector { get; private set; }
		public GUIComponentText AButtonCooldown { get; private set; }
		public GUIComponentAnimation AButtonCooldownAnim { get; private set; }
        /// <summary>
        /// Parallel lists indexed by active slot 0–3. The constructor fills them in A, B, X, Y
        /// order, and m_slotHotkeys and m_slotAmmo are built in the same order from m_weaponImages.
        /// </summary>
        List<GUIComponentImage> m_slotImages = new List<GUIComponentImage>();
        List<GUIComponentText> m_slotHotkeys = new List<GUIComponentText>();
        List<GUIComponentText> m_slotAmmo = new List<GUIComponentText>();
        List<GUIComponentText> m_cooldownText = new List<GUIComponentText>();
        List<GUIComponentAnimation> m_cooldownAnim = new List<GUIComponentAnimation>();
		
		public GUIComponentImage BButtonUpgradeBack { get; private set; }
		public GUIComponentImage BButtonUpgradeOne { get; private set; }
		public GUIComponentImage BButtonUpgradeTwo { get; private set; }
		public GUIComponentImage BButtonUpgradeFront { get; private set; }
		public GUIComponentImage BButtonWeaponImage { get; private set; }
		public GUIComponentImage BButtonSlot { get; private set; }
		public GUIComponentImage BButtonBlownOut { get; private set; }
		public GUIComponentImage BButtonConnector { get; private set; }
		public GUIComponentText BButtonCooldown { get; private set; }
		public GUIComponentAnimation BButtonCooldownAnim { get; private set; }

		public GUIComponentImage XButtonUpgradeBack { get; private set; }
		public GUIComponentImage XButtonUpgradeOne { get; private set; }
		public GUIComponentImage XButtonUpgradeTwo { get; private set; }
		public GUIComponentImage XButtonUpgradeFront { get; private set; }
		public GUIComponentImage XButtonWeaponImage { get; private set; }
		public GUIComponentImage XButtonSlot { get; private set; }
		public GUIComponentImage XButtonBlownOut { get; private set; }
		public GUIComponentImage XButtonConnector { get; private set; }
		public GUIComponentText XButtonCooldown { get; private set; }
		public GUIComponentAnimation XButtonCooldownAnim { get; private set; }

		public GUIComponentImage YButtonUpgradeBack { get; private set; }
		public GUIComponentImage YButtonUpgradeOne { get; private set; }
		public GUIComponentImage YButtonUpgradeTwo { get; private set; }
		public GUIComponentImage YButtonUpgradeFront { get; private set; }
		public GUIComponentImage YButtonWeaponImage { get; private set; }
		public GUIComponentImage YButtonSlot { get; private set; }
		public GUIComponentImage YButtonBlownOut { get; private set; }
		public GUIComponentImage YButtonConnector { get; private set; }
		public GUIComponentImageStack YButtonUpgrade { get; private set; }
		public GUIComponentText YButtonCooldown { get; private set; }
		public GUIComponentAnimation YButtonCooldownAnim { get; private set; }

        /// <summary>
        /// A single highlight shared by all slots. updateActiveSlots and SetupWeaponImage move it
        /// onto whichever weapon image should be highlighted and fade it out each frame when none
        /// should be.
        /// </summary>
        public GUIComponentAnimation ActiveSlotHighlight { get; private set; }

		public GUIComponentImage PassivesBackLeft { get; private set; }
		public GUIComponentImage PassivesBackRight { get; private set; }
        public GUIComponentImage PassiveOneWeaponImage { get; private set; }
        public GUIComponentImage PassiveTwoWeaponImage { get; private set; }
        public GUIComponentImage PassiveThreeWeaponImage { get; private set; }
        public GUIComponentImage PassiveFourWeaponImage { get; private set; }
		public GUIComponentImage PassivesFrontLeft { get; private set; }
		public GUIComponentImage PassivesFrontRight { get; private set; }

		public GUIComponentImage WeaponPanel { get; private set; }

		/// <summary>
		/// The four active weapon images in slot order. Its Count drives the hotkey and ammo
		/// creation loop and setupSlotHotkeys.
		/// </summary>
		List<GUIComponentImage> m_weaponImages = new List<GUIComponentImage>();
        /// <summary>
        /// The four passive images. List index 0–3 corresponds to slot number 4–7 in
        /// checkSlotSelection, SetSlotLocation, GetSlot and GetWeaponImage.
        /// </summary>
        List<GUIComponentImage> m_passiveImages = new List<GUIComponentImage>();
		
		/// <summary>
		/// Every component starts at Vector2.Zero. The addComponent calls register each part with
		/// the base UISystem, and the parallel list Adds fix each slot's index.
		/// </summary>
		public WeaponUI(Vector2 buttonsPanelLoc)
		{
			// Planning and Execute share the same handler; only their enabled and visible state
			// differs.
			addComponent(PlanningButton = new GUIComponentButton(Vector2.Zero));
			PlanningButton.OnActivated = pressFocus;
			
			addComponent(ExecuteButton = new GUIComponentButton(Vector2.Zero));
			ExecuteButton.OnActivated = pressFocus;

			addComponent(UndoButton = new GUIComponentButton(Vector2.Zero));
			UndoButton.OnActivated = pressUndo;

			addComponent(CycleLeftButton = new GUIComponentButton(Vector2.Zero));
			CycleLeftButton.OnActivated = pressCycleLeft;

			addComponent(CycleRightButton = new GUIComponentButton(Vector2.Zero));
			CycleRightButton.OnActivated = pressCycleRight;

			// The passive back images are added before the passive icons, and the front images
			// after them.
			addComponent(PassivesBackLeft = new GUIComponentImage(Vector2.Zero));
			addComponent(PassivesBackRight = new GUIComponentImage(Vector2.Zero));

			addComponent(PassiveOneWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_passiveImages.Add(PassiveOneWeaponImage);
            addComponent(PassiveTwoWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_passiveImages.Add(PassiveTwoWeaponImage);
            addComponent(PassiveThreeWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_passiveImages.Add(PassiveThreeWeaponImage);
            addComponent(PassiveFourWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_passiveImages.Add(PassiveFourWeaponImage);

			addComponent(PassivesFrontLeft = new GUIComponentImage(Vector2.Zero));
			addComponent(PassivesFrontRight = new GUIComponentImage(Vector2.Zero));

			addComponent(WeaponPanel = new GUIComponentImage(Vector2.Zero));

			addComponent(HpBarFillHit = new GUIComponentImage(Vector2.Zero));
			addComponent(HpBarFill = new GUIComponentImage(Vector2.Zero));
			addComponent(HpBarFront = new GUIComponentImage(Vector2.Zero));
			addComponent(HpBarEndGlow = new GUIComponentImage(Vector2.Zero));

			// Each active slot adds its back, two upgrade, front, weapon, background, cooldown
			// animation, cooldown text and connector parts in the same order. The weapon,
			// background, animation and text parts are also placed into the per-slot lists at that
			// slot's index.
			addComponent(AButtonUpgradeBack = new GUIComponentImage(Vector2.Zero));
			addComponent(AButtonUpgradeOne = new GUIComponentImage(Vector2.Zero));
			addComponent(AButtonUpgradeTwo = new GUIComponentImage(Vector2.Zero));
			addComponent(AButtonUpgradeFront = new GUIComponentImage(Vector2.Zero));
			addComponent(AButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_weaponImages.Add(AButtonWeaponImage);
			addComponent(AButtonSlot = new GUIComponentImage(Vector2.Zero));
            m_slotImages.Add(AButtonSlot);
			addComponent(AButtonCooldownAnim = new GUIComponentAnimation(Vector2.Zero));
            m_cooldownAnim.Add(AButtonCooldownAnim);
			addComponent(AButtonCooldown = new GUIComponentText(Vector2.Zero));
            m_cooldownText.Add(AButtonCooldown);
			addComponent(AButtonConnector = new GUIComponentImage(Vector2.Zero));

			addComponent(BButtonUpgradeBack = new GUIComponentImage(Vector2.Zero));
			addComponent(BButtonUpgradeOne = new GUIComponentImage(Vector2.Zero));
			addComponent(BButtonUpgradeTwo = new GUIComponentImage(Vector2.Zero));
			addComponent(BButtonUpgradeFront = new GUIComponentImage(Vector2.Zero));
			addComponent(BButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_weaponImages.Add(BButtonWeaponImage);
			addComponent(BButtonSlot = new GUIComponentImage(Vector2.Zero));
            m_slotImages.Add(BButtonSlot);
			addComponent(BButtonCooldownAnim = new GUIComponentAnimation(Vector2.Zero));
            m_cooldownAnim.Add(BButtonCooldownAnim);
			addComponent(BButtonCooldown = new GUIComponentText(Vector2.Zero));
            m_cooldownText.Add(BButtonCooldown);
			addComponent(BButtonConnector = new GUIComponentImage(Vector2.Zero));

			addComponent(XButtonUpgradeBack = new GUIComponentImage(Vector2.Zero));
			addComponent(XButtonUpgradeOne = new GUIComponentImage(Vector2.Zero));
			addComponent(XButtonUpgradeTwo = new GUIComponentImage(Vector2.Zero));
			addComponent(XButtonUpgradeFront = new GUIComponentImage(Vector2.Zero));
			addComponent(XButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_weaponImages.Add(XButtonWeaponImage);
			addComponent(XButtonSlot = new GUIComponentImage(Vector2.Zero));
            m_slotImages.Add(XButtonSlot);
			addComponent(XButtonCooldownAnim = new GUIComponentAnimation(Vector2.Zero));
            m_cooldownAnim.Add(XButtonCooldownAnim);
			addComponent(XButtonCooldown = new GUIComponentText(Vector2.Zero));
            m_cooldownText.Add(XButtonCooldown);
			addComponent(XButtonConnector = new GUIComponentImage(Vector2.Zero));

			addComponent(YButtonUpgradeBack = new GUIComponentImage(Vector2.Zero));
			addComponent(YButtonUpgradeOne = new GUIComponentImage(Vector2.Zero));
			addComponent(YButtonUpgradeTwo = new GUIComponentImage(Vector2.Zero));
			addComponent(YButtonUpgradeFront = new GUIComponentImage(Vector2.Zero));
			addComponent(YButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
            m_weaponImages.Add(YButtonWeaponImage);
			addComponent(YButtonSlot = new GUIComponentImage(Vector2.Zero));
            m_slotImages.Add(YButtonSlot);
			addComponent(YButtonCooldownAnim = new GUIComponentAnimation(Vector2.Zero));
            m_cooldownAnim.Add(YButtonCooldownAnim);
			addComponent(YButtonCooldown = new GUIComponentText(Vector2.Zero));
            m_cooldownText.Add(YButtonCooldown);
			addComponent(YButtonConnector = new GUIComponentImage(Vector2.Zero));
            
            // The blown-out overlays are added after all four slot groups.
            addComponent(AButtonBlownOut = new GUIComponentImage(Vector2.Zero));
            addComponent(BButtonBlownOut = new GUIComponentImage(Vector2.Zero));
            addComponent(XButtonBlownOut = new GUIComponentImage(Vector2.Zero));
            addComponent(YButtonBlownOut = new GUIComponentImage(Vector2.Zero));

            // The highlight is added after everything else in the slot groups.
            addComponent(ActiveSlotHighlight = new GUIComponentAnimation(Vector2.Zero));

            // Blown-out overlays start collapsed and grow only when BlowOutSlot sets their
            // ScaleTarget to 1.
            AButtonBlownOut.ScaleTarget = 0.0f;
            BButtonBlownOut.ScaleTarget = 0.0f;
            XButtonBlownOut.ScaleTarget = 0.0f;
            YButtonBlownOut.ScaleTarget = 0.0f;

            // One hotkey label and one ammo label per active slot, in the same order as
            // m_weaponImages. The hotkey label is registered as a component. The ammo label is
            // kept only in m_slotAmmo, so the loops over m_components do not reach it.
            for (int i = 0; i < m_weaponImages.Count; i++)
            {
                GUIComponentText hotkey = new GUIComponentText(Vector2.Zero);
                hotkey.Name = "SlotHotkey";                
                // For a control with a long button name, getKeyString returns an empty string.
                // updateActiveSlots reads that empty text to choose the slot's tertiary background
                // in mouse mode.
                hotkey.setText(getKeyString(i));
                m_slotHotkeys.Add(hotkey);
                addComponent(hotkey);

                GUIComponentText ammo = new GUIComponentText(Vector2.Zero);
                ammo.Name = "SlotAmmo";
                ammo.setFont(Fonts.SmallLetters);
                ammo.setTextColor(Color.White);
                ammo.setOutlineColor(GUIConstants.UI_TEXT_OUTLINE_COLOR);
                ammo.setJustification(Justification.CENTER);
                ammo.centerVertically();
                m_slotAmmo.Add(ammo);
            }

            // The tooltip text is created transparent and centered, at 0.85 scale.
            PowerTooltip = new GUIComponentText(Vector2.Zero);
            PowerTooltip.setFont(Fonts.UiText);
            PowerTooltip.setScale(0.85f);
            PowerTooltip.setTextColor(Color.White);
            PowerTooltip.setOutlineColor(GUIConstants.UI_TEXT_OUTLINE_COLOR);
            PowerTooltip.setJustification(Justification.CENTER);
            PowerTooltip.FadeOpacity = 0.0f;
            addComponent(PowerTooltip);
		}
		
		/// <summary>
		/// Toggles focus on the player's current unit and then calls setHudClick on that same unit.
		/// The planning and execute buttons both route here.
		/// </summary>
		public void pressFocus()
		{
			Player player = PlayerManager.getPlayer();
			player.getUnit().toggleFocus(false);
			player.getUnit().setHudClick();
		}
		
		/// <summary>
		/// Undoes part of the current unit's behavior record, which is the path Undo is enabled for
		/// in UpdateControls, then calls setHudClick on that unit.
		/// </summary>
		public void pressUndo()
		{
			Player player = PlayerManager.getPlayer();
			player.getUnit().undoPartialBehaviorRecord();
			player.getUnit().setHudClick();
		}

		/// <summary>
		/// The current unit's movement is stopped before the cycle. setHudClick is then called on
		/// whatever getUnit returns after the cycle, not on the unit that was stopped.
		/// </summary>
		public void pressCycleLeft()
		{
			Player player = PlayerManager.getPlayer();
			player.getUnit().stopMoving();
			player.CyclePlayerUnitBack();
            player.getUnit().setHudClick();
		}

		/// <summary>
		/// Mirror of pressCycleLeft that cycles forward through the player's units.
		/// </summary>
		public void pressCycleRight()
		{
			Player player = PlayerManager.getPlayer();
			player.getUnit().stopMoving();
			player.CyclePlayerUnitForward();
            player.getUnit().setHudClick();
		}

        /// <summary>
        /// Re-reads each slot's key text from the controls, so the labels match after a remap. The
        /// loop runs over the four weapon images, which matches the hotkey count.
        /// </summary>
        private void setupSlotHotkeys()
        {
            for (int i = 0; i < m_weaponImages.Count; i++)
            {
                m_slotHotkeys[i].setText(getKeyString(i));
            }
        }

        /// <summary>
        /// Maps active slot 0–3 to the key text of the matching attack control. A control with a
        /// long button name yields an empty string, so no label is drawn. Any other index yields
        /// the literal "UNKNOWN_KEY".
        /// </summary>
        public static string getKeyString(int index)
        {
            switch (index)
            {
                case 0: return (Controls.PrimaryAttack.HasLongButtonName() == true) ? (string.Empty) : (Controls.PrimaryAttack.GetKeyString());
                case 1: return (Controls.SecondaryAttack.HasLongButtonName() == true) ? (string.Empty) : (Controls.SecondaryAttack.GetKeyString());
                case 2: return (Controls.ThirdAttack.HasLongButtonName() == true) ? (string.Empty) : (Controls.ThirdAttack.GetKeyString());
                case 3: return (Controls.FourthAttack.HasLongButtonName() == true) ? (string.Empty) : (Controls.FourthAttack.GetKeyString());
            }

            return "UNKNOWN_KEY";
        }

		/// <summary>
		/// Hides the panel before the base reset runs.
		/// </summary>
		public override void reset()
		{
            hide();
			base.reset();
		}

        /// <summary>
        /// Restarts the highlight animation and collapses every blown-out overlay. It then
        /// reapplies which slot parts are shown for the unit under control and cancels all four
        /// cooldown animations.
        /// </summary>
        public void onWorldReset()
        {
            ActiveSlotHighlight.setAnimation(ActiveSlotHighlight.Data.Graphic);
            HealSlots();
            OnUnitControlChange();
            AButtonCooldownAnim.cancelAnimation();
            BButtonCooldownAnim.cancelAnimation();
            XButtonCooldownAnim.cancelAnimation();
            YButtonCooldownAnim.cancelAnimation();
        }

        /// <summary>
        /// Unlike onWorldReset, this cancels only the cooldown animations. Blown-out overlays, the
        /// highlight and per-unit visibility stay as they are.
        /// </summary>
        public void OnMapReset()
        {
            AButtonCooldownAnim.cancelAnimation();
            BButtonCooldownAnim.cancelAnimation();
            XButtonCooldownAnim.cancelAnimation();
            YButtonCooldownAnim.cancelAnimation();
        }

		/// <summary>
		/// The base update runs first. If the player has no non-partner unit, none of the slot,
		/// health or button updates run this frame.
		/// </summary>
		public override void Update(GameTime gameTime)
		{	
			base.Update(gameTime);
			Player player = PlayerManager.getPlayer();
			PlayerUnit playerUnit = player.GetNonPartnerUnit();
			if (playerUnit == null) return;
			
            // Slot visuals are refreshed before the health bar and the controls. SetupWeaponImage,
            // called from here, sets the weapon-image and highlight targets that this frame's
            // rendering uses.
            updateActiveSlots();

			float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
			UpdateHealthBar(elapsedSeconds);
			UpdateControls(elapsedSeconds);
		}
		
		/// <summary>
		/// The glow, the front and the hit segment copy the fill's fade target so the whole bar
		/// fades as one. This runs before the null check, so they follow the fill even when there
		/// is no original unit.
		/// </summary>
		public void UpdateHealthBar(float elapsedSeconds)
		{
			HpBarFillHit.FadeTarget = HpBarFill.FadeTarget;
			HpBarFront.FadeTarget = HpBarFill.FadeTarget;
            HpBarEndGlow.FadeTarget = HpBarFill.FadeTarget;

			Player player = PlayerManager.getPlayer();
			// The bar follows the original player unit, not the unit currently being controlled.
			PlayerUnit originalUnit = UnitManager.getOriginalPlayerUnit();
			if (originalUnit == null) return;
			
			float fraction = originalUnit.getHealthFraction();
			HpBarFill.setWidthFraction(fraction);
			
			// The meter fraction is clamped up to the current fraction so the hit segment is never
			// shorter than the fill. With health 0.6 and meter 0.8, the fill is 60% and the hit
			// segment 80%. With a meter of 0.5, the hit segment is drawn at 0.6.
			float previousFraction = originalUnit.getHealthMeterFraction();
			previousFraction = MathHelper.Max(previousFraction, fraction);
			HpBarFillHit.setWidthFraction(previousFraction);

            // The glow sits at the end of the hit segment. For example, with LerpStart 100,
            // LerpEnd 300, previousFraction 0.5 and resolution scale 1, its X is 200.
            HpBarEndGlow.SetLocationX(GUIConstants.getResolutionScale() * MathHelper.Lerp(HpBarEndGlow.Data.LerpStart, HpBarEndGlow.Data.LerpEnd, previousFraction));
            // At full health, the glow shrinks to nothing at scale speed 1. Below full health, it
            // grows back.
            if (fraction >= 1.0f)
            {
                HpBarEndGlow.ScaleTarget = 0.0f;
                HpBarEndGlow.ScaleSpeed = 1f;
            }
            else 
            {
                HpBarEndGlow.ScaleTarget = 1.0f;
                // While the hit segment is longer than the fill, the glow turns red at once. When
                // the two match, it eases back to white at color-change speed 1.
                if (fraction != previousFraction)
                    HpBarEndGlow.setColor(new Color(255, 0, 0));
                else
                {
                    HpBarEndGlow.ColorTarget = new Color(255, 255, 255);
                    HpBarEndGlow.ColorChangeSpeed = 1f;
                }
            }
		}
		
		/// <summary>
		/// Sets, every frame, the enabled state, the graphic and the fade target of the five
		/// buttons. The fade target of a visible button copies the health fill's fade target, so
		/// the buttons appear and disappear with the bar.
		/// </summary>
		public void UpdateControls(float elapsedSeconds)
		{
			Player player = PlayerManager.getPlayer();

			// Undo is disabled and faded out by default each frame. Later steps turn it back on
			// only in the planning cases.
			UndoButton.disable();
			UndoButton.FadeTarget = 0f;

            if(player.FocusMode == Player.FocusPhase.PLANNING && player.getUnit().Path.hasAnyPath())
            {
                UndoButton.enable();
                UndoButton.FadeTarget = HpBarFill.FadeTarget;
            }

			// The focus checks split into three cases. Outside focus, with focus allowed, only
			// Planning shows. In planning, with focus allowed, all three show, and they are
			// enabled with default graphics only once the unit has a path. In every other case,
			// Planning stays visible but disabled and the other two hide.
			if(player.FocusMode == Player.FocusPhase.NONE && CanFocus(player))
			{
				PlanningButton.enable();
				PlanningButton.FadeTarget = HpBarFill.FadeTarget;
				PlanningButton.UseDefaultGraphic();
				ExecuteButton.FadeTarget = 0f;
				UndoButton.FadeTarget = 0f;
			}
			else if(player.FocusMode == Player.FocusPhase.PLANNING && CanFocus(player))
			{
				ExecuteButton.FadeTarget = HpBarFill.FadeTarget;
				UndoButton.FadeTarget = ExecuteButton.FadeTarget;
				if(player.getUnit().Path.hasAnyPath())
				{
					PlanningButton.enable();
					PlanningButton.FadeTarget = HpBarFill.FadeTarget;
					ExecuteButton.enable();
					ExecuteButton.UseDefaultGraphic();
					UndoButton.enable();
					UndoButton.UseDefaultGraphic();
				} 
				else
				{
					// Planning with no path yet: Planning switches to its alternate graphic, and
					// Execute and Undo stay faded in but disabled with alternate graphics.
					PlanningButton.enable();
					PlanningButton.FadeTarget = HpBarFill.FadeTarget;
					PlanningButton.UseAlternateGraphic();
					ExecuteButton.disable();
					ExecuteButton.UseAlternateGraphic();
					UndoButton.disable();
					UndoButton.UseAlternateGraphic();
				}
			}
			else
			{
				// Covers non-planning phases and any case where CanFocus fails. Planning keeps
				// following the bar's fade but cannot be pressed.
				PlanningButton.disable();
				PlanningButton.UseDefaultGraphic();
				PlanningButton.FadeTarget = HpBarFill.FadeTarget;
				ExecuteButton.disable();
				ExecuteButton.FadeTarget = 0f;
				UndoButton.disable();
				UndoButton.FadeTarget = 0f;
			}

            // The cycle buttons are available only while planning and only when more than one
            // player unit can be cycled to.
            if (player.FocusMode == Player.FocusPhase.PLANNING && 
                UnitManager.NumCycleablePlayerUnits(player.ActiveUnit, false) > 1)
            {
				CycleLeftButton.enable();
                CycleLeftButton.FadeTarget = HpBarFill.FadeTarget;
				CycleRightButton.enable();
                CycleRightButton.FadeTarget = HpBarFill.FadeTarget;
            }
            else
            {
                CycleLeftButton.disable();
                CycleLeftButton.FadeTarget = 0f;
                CycleRightButton.disable();
                CycleRightButton.FadeTarget = 0f;
            }
			
		}
		
		/// <summary>
		/// Every check must pass for focus to be possible. The null check on ActiveUnit comes
		/// before the calls made on it. A positive FocusCooldown, any unit executing, or
		/// IsAnyonePlanning for the active unit each block focus.
		/// </summary>
		private bool CanFocus(Player player)
		{
			if(!player.CanFocus) return false;
			if(!player.AllowInput) return false;
			if(player.ActiveUnit == null || !player.ActiveUnit.isAlive()) return false;
			if(!player.ActiveUnit.CanFocus()) return false;
			if(!World.isRunning()) return false;
			if(player.FocusCooldown > 0) return false;
			if(UnitManager.IsAnyoneExecuting() || UnitManager.IsAnyonePlanning(player.ActiveUnit)) return false;
			return true;
		}

        /// <summary>
        /// Rebuilds the slot visuals from game state each frame. It chooses slot backgrounds,
        /// positions the highlight, and then fills either one slot from a controlled partner-type
        /// unit or all four slots and the passives from the player's deck.
        /// </summary>
        private void updateActiveSlots()
        {
            Player player = PlayerManager.getPlayer();
            PlayerUnit playerUnit = player.GetNonPartnerUnit();
            if (playerUnit == null) return;

            // In mouse mode, a slot whose hotkey label is empty, because of a long button name,
            // uses its tertiary background, and the others use the alternate one. Otherwise, the
            // choice depends on whether the attack control has its default button.
            if (ConfigOptions.UseMouse)
            {
                if (!(m_slotHotkeys[0].HasText()))
                    AButtonSlot.UseTertiaryGraphic();
                else
                    AButtonSlot.UseAlternateGraphic();

                if (!(m_slotHotkeys[1].HasText()))
                    BButtonSlot.UseTertiaryGraphic();
                else
                    BButtonSlot.UseAlternateGraphic();

                if (!(m_slotHotkeys[2].HasText()))
                    XButtonSlot.UseTertiaryGraphic();
                else
                    XButtonSlot.UseAlternateGraphic();

                if (!(m_slotHotkeys[3].HasText()))
                    YButtonSlot.UseTertiaryGraphic();
                else
                    YButtonSlot.UseAlternateGraphic();
            }
            else
            {
                if (Controls.PrimaryAttack.HasDefaultButton())
                    AButtonSlot.UseDefaultGraphic();
                else
                    AButtonSlot.UseTertiaryGraphic();

                if (Controls.SecondaryAttack.HasDefaultButton())
                    BButtonSlot.UseDefaultGraphic();
                else
                    BButtonSlot.UseTertiaryGraphic();

                if (Controls.ThirdAttack.HasDefaultButton())
                    XButtonSlot.UseDefaultGraphic();
                else
                    XButtonSlot.UseTertiaryGraphic();

                if (Controls.FourthAttack.HasDefaultButton())
                    YButtonSlot.UseDefaultGraphic();
                else
                    YButtonSlot.UseTertiaryGraphic();
            }

            // The highlight is faded out each frame and fades back in only where a branch below
            // places it on a weapon that should be highlighted.
            ActiveSlotHighlight.FadeTarget = 0.0f;

            // When the controlled unit is not the original unit, only slot A is filled, with that
            // unit's primary weapon. OnUnitControlChange hides the B, X and Y parts in that state.
            // If the unit has no primary weapon, the method returns without touching the images.
            if (playerUnit != player.OriginalUnit)
            {
                Weapon partnerWeapon = playerUnit.getPrimaryWeapon();
                if(partnerWeapon == null) return;
                
                WeaponData data = partnerWeapon.getData();
                if (data.Icon != null)
                {
                    AButtonWeaponImage.setTexture(partnerWeapon.getData().Icon);
                    if (!canFire(player, partnerWeapon))
                    {
                        // A half-gray tint marks a primary weapon that cannot fire right now.
                        Color gray = new Color(0.5f, 0.5f, 0.5f, 1f);
                        AButtonWeaponImage.setColor(gray);
                        AButtonWeaponImage.ScaleTarget = 1f;
                    }
                    else
                    {
                        AButtonWeaponImage.setColor(Color.White);
                        AButtonWeaponImage.ScaleTarget = 1f;

                        // The highlight animation is restarted only when the highlight moves to a
                        // different location, so it does not restart every frame while it stays
                        // put.
                        if (ActiveSlotHighlight.getLocation() != AButtonWeaponImage.getLocation())
                            ActiveSlotHighlight.setAnimation(ActiveSlotHighlight.Data.Graphic);
                        ActiveSlotHighlight.setLocation(AButtonWeaponImage.getLocation());

                        // The highlight fades in only while the world is running.
                        if (World.isRunning())
                        {
                            ActiveSlotHighlight.FadeTarget = AButtonWeaponImage.FadeTarget;
                        }
                    }
                }
            }
            else
            {
                // Original unit: every weapon image, upgrade image and cooldown text is first
                // collapsed. Only slots with cards grow back later in this pass, so a slot that
                // was emptied stays hidden without a separate clear.
                for (int i = 0; i < m_weaponImages.Count; i++)
                {
                    m_weaponImages[i].ScaleTarget = 0.0f;
                }
                AButtonUpgradeOne.ScaleTarget = 0.0f;
                AButtonUpgradeTwo.ScaleTarget = 0.0f;
                BButtonUpgradeOne.ScaleTarget = 0.0f;
                BButtonUpgradeTwo.ScaleTarget = 0.0f;
                XButtonUpgradeOne.ScaleTarget = 0.0f;
                XButtonUpgradeTwo.ScaleTarget = 0.0f;
                YButtonUpgradeOne.ScaleTarget = 0.0f;
                YButtonUpgradeTwo.ScaleTarget = 0.0f;

                AButtonCooldown.ScaleTarget = 0f;
                BButtonCooldown.ScaleTarget = 0f;
                XButtonCooldown.ScaleTarget = 0f;
                YButtonCooldown.ScaleTarget = 0f;

                Deck playerDeck = player.Deck;
                // The number of active slots walked comes from a progress counter. Slots at or
                // beyond it keep the zero scale targets set above.
                for (int i = 0; i < ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE); i++)
                {
                    // Ammo text is cleared and the hotkey faded out here. SetupWeaponImage fills
                    // the ammo text again and fades the hotkey in, in mouse mode, for slots that
                    // still have a weapon card.
                    m_slotAmmo[i].clear();
                    m_slotHotkeys[i].FadeTarget = 0.0f;

                    // When the upgrade limit is 1 or less, UpgradeTwo shows its configured Data
                    // graphic instead of a card icon, at a ScaleTarget equal to the reciprocal of
                    // its current Scale. For example, a Scale of 1.25 gives a target of 0.8. A
                    // card at index 2 or later in this slot would overwrite it later in the pass.
                    int upgradeLimit = Card.CalcUpgardeLimit(null, i);
                    if (upgradeLimit <= 1)
                    {
                        if (i == 0)
                        {
                            AButtonUpgradeTwo.ScaleTarget = 1.0f / AButtonUpgradeTwo.Scale;
                            AButtonUpgradeTwo.setTexture(AButtonUpgradeTwo.Data.Graphic);
                        }
                        else if (i == 1)
                        {
                            BButtonUpgradeTwo.ScaleTarget = 1.0f / BButtonUpgradeTwo.Scale;
                            BButtonUpgradeTwo.setTexture(BButtonUpgradeTwo.Data.Graphic);
                        }
                        else if (i == 2)
                        {
                            XButtonUpgradeTwo.ScaleTarget = 1.0f / XButtonUpgradeTwo.Scale;
                            XButtonUpgradeTwo.setTexture(XButtonUpgradeTwo.Data.Graphic);
                        }
                        else if (i == 3)
                        {
                            YButtonUpgradeTwo.ScaleTarget = 1.0f / YButtonUpgradeTwo.Scale;
                            YButtonUpgradeTwo.setTexture(YButtonUpgradeTwo.Data.Graphic);
                        }
                    }
                    
                    // List index 0 is drawn as the slot's weapon and index 1 as the first upgrade.
                    // Every later index is drawn into UpgradeTwo, so the last such card's icon is
                    // the one left showing.
                    List<Card> cards = playerDeck.Active[i];
                    foreach (Card card in cards)
                    {
                        int cardIndex = cards.IndexOf(card);
                        GUIComponentImage weaponImage = m_weaponImages[i];
                        if (cardIndex == 0) // Drawing the card as a weapon
                        {
                            // A slot that holds a weapon card has its blown-out overlay collapsed
                            // every frame, so a blown-out image stays visible only on a slot with
                            // no cards.
                            SetupWeaponImage(card, weaponImage, m_slotAmmo[i], m_cooldownText[i], m_cooldownAnim[i], i);
                            if (i == 0)
                            {
                                AButtonBlownOut.ScaleTarget = 0.0f;
                            }
                            else if (i == 1)
                            {
                                BButtonBlownOut.ScaleTarget = 0.0f;
                            }
                            else if (i == 2)
                            {
                                XButtonBlownOut.ScaleTarget = 0.0f;
                            }
                            else if (i == 3)
                            {
                                YButtonBlownOut.ScaleTarget = 0.0f;
                            }
                        }
                        else // Drawing the card as an upgrade
                        {
                            if (i == 0)
                            {
                                if (cardIndex == 1)
                                {
                                    AButtonUpgradeOne.ScaleTarget = 1.0f;
                                    AButtonUpgradeOne.setTexture(card.GetIconName());
                                }
                                else
                                {
                                    AButtonUpgradeTwo.ScaleTarget = 1.0f;
                                    AButtonUpgradeTwo.setTexture(card.GetIconName());
                                }
                            }
                            else if (i == 1)
                            {
                                if (cardIndex == 1)
                                {
                                    BButtonUpgradeOne.ScaleTarget = 1.0f;
                                    BButtonUpgradeOne.setTexture(card.GetIconName());
                                }
                                else
                                {
                                    BButtonUpgradeTwo.ScaleTarget = 1.0f;
                                    BButtonUpgradeTwo.setTexture(card.GetIconName());
                                }
                            }
                            else if (i == 2)
                            {
                                if (cardIndex == 1)
                                {
                                    XButtonUpgradeOne.ScaleTarget = 1.0f;
                                    XButtonUpgradeOne.setTexture(card.GetIconName());
                                }
                                else
                                {
                                    XButtonUpgradeTwo.ScaleTarget = 1.0f;
                                    XButtonUpgradeTwo.setTexture(card.GetIconName());
                                }
                            }
                            else if (i == 3)
                            {
                                if (cardIndex == 1)
                                {
                                    YButtonUpgradeOne.ScaleTarget = 1.0f;
                                    YButtonUpgradeOne.setTexture(card.GetIconName());
                                }
                                else
                                {
                                    YButtonUpgradeTwo.ScaleTarget = 1.0f;
                                    YButtonUpgradeTwo.setTexture(card.GetIconName());
                                }
                            }
                        }
                    }
                }

                // Passive images are cleared to collapsed and white before being refilled, so an
                // emptied passive slot does not keep its old icon.
                foreach (GUIComponentImage passiveImage in m_passiveImages)
                {
                    passiveImage.clear();
                    passiveImage.setColor(Color.White);
                    passiveImage.ScaleTarget = 0.0f;
                }

                int passiveSlot = 0;
                // Each entry of the deck's passive array is drawn into the image with the same
                // index. Null entries stay collapsed through SetupPassiveImage.
                for (passiveSlot = 0; passiveSlot < playerDeck.Passive.Length; passiveSlot++)
                {
                    GUIComponentImage passiveImage = m_passiveImages[passiveSlot];
                    SetupPassiveImage(playerDeck.Passive[passiveSlot], passiveImage, passiveSlot);
                }

                // Image positions from the end of the passive array up to 4 show their configured
                // Data graphic at the reciprocal of their current scale, the same placeholder rule
                // used for UpgradeTwo. With two passive entries, images 2 and 3 get it.
                for (; passiveSlot < 4; passiveSlot++)
                {
                    m_passiveImages[passiveSlot].ScaleTarget = 1.0f / m_passiveImages[passiveSlot].Scale;
                    m_passiveImages[passiveSlot].setTexture(m_passiveImages[passiveSlot].Data.Graphic);
                }

                // All connectors are hidden, and then only the one for the deck's next discard
                // slot is shown. A value outside 0–3 leaves all four hidden.
                AButtonConnector.hide();
                BButtonConnector.hide();
                XButtonConnector.hide();
                YButtonConnector.hide();

                if (playerDeck.NextDiscardSlot == 0)
                    AButtonConnector.show();
                else if (playerDeck.NextDiscardSlot == 1)
                    BButtonConnector.show();
                else if (playerDeck.NextDiscardSlot == 2)
                    XButtonConnector.show();
                else if (playerDeck.NextDiscardSlot == 3)
                    YButtonConnector.show();
            }
        }

        /// <summary>
        /// A null card collapses and clears the image. Otherwise, the icon is looked up from weapon
        /// data by the card's name and grows to full scale.
        /// </summary>
        public void SetupPassiveImage(Card card, GUIComponentImage passiveImage, int slot)
        {
            if (card == null)
            {
                passiveImage.clear();
                passiveImage.setColor(Color.White);
                passiveImage.ScaleTarget = 0.0f;
                return;
            }

            WeaponData data = GameDataManager.getWeaponData(card.Name);
            passiveImage.setTexture(data.Icon);
            passiveImage.setColor(Color.White);
            passiveImage.ScaleTarget = 1.0f;
        }

        /// <summary>
        /// Fills one active slot's visuals for the card drawn as its weapon. It returns early on a
        /// null card or when there is no original unit. The hotkey label is moved onto the weapon
        /// image plus the offset from its data on every call, and it fades in only in mouse mode.
        /// Visual work applies only to WEAPON cards, but the tooltip id is set for any card type.
        /// </summary>
        public void SetupWeaponImage(Card card, GUIComponentImage weaponImage, GUIComponentText ammoText, GUIComponentText cooldownText, GUIComponentAnimation cooldownAnim, int slot)
        {
            if (card == null) return;
            Player player = PlayerManager.getPlayer();
            PlayerUnit originalUnit = UnitManager.getOriginalPlayerUnit();
            PlayerUnit playerPartner = player.getPartner();
            if (originalUnit == null) return;

            GUIComponentText hotkey = m_slotHotkeys[slot];
            hotkey.setLocation(weaponImage.getLocation());
            hotkey.shiftLocation(hotkey.Data.GetOffset());
            if (ConfigOptions.UseMouse)
                hotkey.FadeTarget = weaponImage.FadeTarget;
            else
                hotkey.FadeTarget = 0.0f;

            if (card.Type == Card.CardType.WEAPON)
            {
                // The weapon equipped in this slot by the original unit is used first, and the
                // partner's weapon is used as a fallback.
                Weapon weapon = originalUnit.getEquippedWeapon(slot);
                if(weapon == null) weapon = playerPartner.getEquippedWeapon(slot);
                WeaponData data = weapon.getData();
                if (data.Icon != null)
                {
                    weaponImage.setTexture(weapon.getData().Icon);

                    bool hightlight = shouldHightlight(weapon, originalUnit);
                    // The gray tint is applied only while the world is running. When it is paused,
                    // a weapon that cannot fire still shows white.
                    if (!canFire(player, weapon) && World.isRunning())
                    {
                        Color gray = new Color(FADE_TIME, FADE_TIME, FADE_TIME, 1f);
                        weaponImage.setColor(gray);
                        weaponImage.ScaleTarget = 1f;
                    }
                    else if(hightlight)
                    {
                        weaponImage.setColor(Color.White);
                        weaponImage.ScaleTarget = 1f;
                    } 
                    else
                    {
                        weaponImage.setColor(Color.White);
                        weaponImage.ScaleTarget = 1f;
                    }

                    // Moves the shared highlight onto this image and fades it in while the world
                    // is running.
                    if (hightlight)
                    {
                        // Make the highlight follow wherever the weapon image currently is.
                        if (ActiveSlotHighlight.getLocation() != weaponImage.getLocation())
                            ActiveSlotHighlight.setAnimation(ActiveSlotHighlight.Data.Graphic);
                        ActiveSlotHighlight.setLocation(weaponImage.getLocation());

                        if (World.isRunning())
                        {
                            ActiveSlotHighlight.FadeTarget = weaponImage.FadeTarget;
                        }
                    }

                    // Fires on the frame the image's ScaleModifier reaches 1 from below.
                    // InsertInSlot starts that growth at 0.66, so the tertiary animation plays
                    // once as a newly inserted weapon finishes growing.
                    if (cooldownAnim != null && weaponImage.ScaleModifier == 1.0f && weaponImage.PrevScaleModifier < 1.0f)
                    {
                        cooldownAnim.PlayTertiaryAnimation();
                        cooldownAnim.FadeTarget = weaponImage.FadeTarget;
                    }
                }

                if (ammoText != null)
                {
                    // A negative ammo count leaves the ammo text empty. An ammo count of 3 shows
                    // "x3".
                    int ammo = weapon.getAmmo();
                    if (ammo >= 0)
                    {
                        ammoText.setText("x");
                        ammoText.addNumber(ammo);
                    }
                }

                // The cooldown text collapses unless the weapon's data shows cooldowns and time
                // remains. From 1 second up, it shows the ceiling, so 2.3 becomes "3". Below 1
                // second, it shows the whole part, a dot and the truncated tenths, so 0.45 becomes
                // "0.4".
                if (cooldownText != null)
                {
                    cooldownText.ScaleTarget = 0.0f;
                    if (data.ShowCooldown)
                    {
                        float cooldownRemaining = weapon.CooldownTimeRemaining;
                        if (cooldownRemaining >= 1.0f)
                        {
                            cooldownText.setNumber((int)Math.Ceiling(cooldownRemaining));
                            cooldownText.ScaleTarget = 1.0f;
                        }
                        else if (cooldownRemaining > 0f)
                        {
                            cooldownText.setNumber((int)cooldownRemaining);
                            cooldownText.addText(".");
                            cooldownText.addNumber((int)(cooldownRemaining * 10));
                            cooldownText.ScaleTarget = 1.0f;
                        }

                        // The cooldown animation uses its alternate graphic and is advanced to 1
                        // minus the cooldown fraction. A fraction of 0.25 puts it at 0.75.
                        if (cooldownRemaining > 0f)
                        {
                            cooldownAnim.FadeTarget = weaponImage.FadeTarget;
                            cooldownAnim.setAnimation(cooldownAnim.Data.AlternateGraphic);
                            cooldownAnim.Anim.advanceToFraction(1f - weapon.getCooldownFraction());
                        }
                    }
                }
                weaponImage.show();
            }

            // The tooltip id is set for every non-null card type, weapon or not.
            weaponImage.TooltipId = card.Name;
        }

        /// <summary>
        /// In mouse mode, the weapon is highlighted only when it is the unit's reticle weapon.
        /// Otherwise, it is highlighted while it charges, meaning a positive charge time and some
        /// charge built up, or when it was the unit's last weapon fired.
        /// </summary>
        public static bool shouldHightlight(Weapon weapon, PlayerUnit playerUnit)
        {
            if (ConfigOptions.UseMouse)
            {
                if (playerUnit.getReticleWeapon() == weapon)
                {
                    return true;
                }
            }
            else
            {
                if (weapon.getData().ChargeTime > 0f && weapon.getFractionCharged() > 0f)
                {
                    return true;
                }

                if (playerUnit.LastWeaponFired == weapon)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Checks run in order: focus-phase restrictions from the weapon's data, then the current
		/// unit's weapon and attack permissions. A SingleFireInPlanning weapon is blocked once the
		/// unit's path already plans an attack with it, and a cooldown-showing weapon is blocked
		/// while it cools down. A disabled control also blocks firing.
		/// </summary>
		public static bool canFire(Player player, Weapon weapon)
		{
            if (player.FocusMode == Player.FocusPhase.RECOVERING && !weapon.getData().CanFireWhileRecovering)
				return false;

            if (player.FocusMode == Player.FocusPhase.PLANNING && !weapon.getData().CanFireWhilePlanning)
				return false;
			
			// The permission checks use the player's current unit, which may differ from the unit
			// that owns the weapon.
			PlayerUnit unit = player.getUnit();

			if(!unit.isWeaponAllowed(weapon.getName())) return false;
			if(!unit.isAllowedToAttack()) return false;
			if(weapon.getData().SingleFireInPlanning && unit.Path.IsPlanningAttack(weapon.getName())) return false;
            if (weapon.getData().ShowCooldown && weapon.isCoolingDown()) return false;
            if (!weapon.Control.Enabled) return false;
			return true;
		}

        /// <summary>
        /// Applies the same scale to every registered component.
        /// </summary>
        public void setScale(float scale)
        {
            foreach (GUIComponent comp in m_components)
                comp.setScale(scale);
        }

		/// <summary>
		/// Resets resolution scale on every registered component and then on each weapon image in
		/// m_weaponImages.
		/// </summary>
		public void resetResolutionScale()
		{
			foreach(GUIComponent comp in m_components)
				comp.resetResolutionScale();
			foreach(GUIComponentImage comp in m_weaponImages)
				comp.resetResolutionScale();
		}
		
		/// <summary>
		/// Passes the modifier to every registered component.
		/// </summary>
		public void modifyScale(float modifier)
		{
			foreach(GUIComponent comp in m_components)
				comp.modifyScale(modifier);
		}
		
		/// <summary>
		/// Hides the panel and then drops every component's opacity at once instead of fading it.
		/// </summary>
		public void instantHide()
		{
			hide();
			instantFadeOut();
		}

		/// <summary>
		/// Shows the panel and fades every component in over zero duration, so it appears at once.
		/// </summary>
		public void instantShow()
		{
			show();
			foreach (GUIComponent comp in m_components)
				comp.fadeInOverDuration(0f);
		}

		/// <summary>
		/// Fades every registered component out over zero duration.
		/// </summary>
		public void instantFadeOut()
		{
			foreach (GUIComponent comp in m_components)
				comp.fadeOutOverDuration(0f);
		}

        public void onControlSchemeChanged()
        {
        }

        /// <summary>
        /// Rebuilds the hotkey labels so they match the new key bindings.
        /// </summary>
        public void onKeyMappingChanged()
        {
            setupSlotHotkeys();
        }

        /// <summary>
        /// Returns the active slot index whose background is clicked, or hovered when requireClick
        /// is false, and outputs that background. The index counts every background in order,
        /// including skipped ones, so a faded-out slot B does not shift X to 1. Passives 4–7 are
        /// tested only in hover mode. Otherwise, the result is EMPTY_CLICK or NO_CLICK.
        /// </summary>
        public int checkSlotSelection(InputHandler input, out GUIComponent slotImage, bool requireClick = true, int ignoreSlot = -1)
        {
            int clickedSlot = 0;
            slotImage = null;
            foreach (GUIComponentImage img in m_slotImages)
            {
                // A background with a fade target of zero or less is not hit-tested, but it still
                // uses up its index.
                if (img.FadeTarget <= 0f)
                {
                    clickedSlot++;
                    continue;
                }

                if (clickedSlot == ignoreSlot)
                {
                    clickedSlot++;
                    continue;
                }

                // In click mode, a left mouse press is required this frame. The hit test uses the
                // image's original location, not where it currently is.
                if (requireClick == false || 
                    input.wasMouseButtonPressed(Controls.MouseButtons.Left))
                {
                    if (img.OriginalLocationContains(input.getCursorLocation()))
                    {
                        slotImage = img;
                        return clickedSlot;
                    }
                }
                
                clickedSlot++;
                // This bound is checked only after a tested slot. With a counter value of 2, A and
                // B are tested and the loop stops before X.
                if (clickedSlot >= ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE))
                    break;
            }

            // Check passives
            if (requireClick == false)
            {
                // Passives are matched by distance from the cursor with a 20-unit margin instead
                // of by containment, and ignoreSlot is compared against their slot numbers 4–7.
                const float Passive_Fudge_Distance = 20.0f;
                if (ignoreSlot != 4 && PassiveOneWeaponImage.IsWithinDistance(input.getCursorLocation(), Passive_Fudge_Distance))
                {
                    slotImage = PassiveOneWeaponImage;
                    return 4;
                }
                if (ignoreSlot != 5 && PassiveTwoWeaponImage.IsWithinDistance(input.getCursorLocation(), Passive_Fudge_Distance))
                {
                    slotImage = PassiveTwoWeaponImage;
                    return 5;
                }
                if (ignoreSlot != 6 && PassiveThreeWeaponImage.IsWithinDistance(input.getCursorLocation(), Passive_Fudge_Distance))
                {
                    slotImage = PassiveThreeWeaponImage;
                    return 6;
                }
                if (ignoreSlot != 7 && PassiveFourWeaponImage.IsWithinDistance(input.getCursorLocation(), Passive_Fudge_Distance))
                {
                    slotImage = PassiveFourWeaponImage;
                    return 7;
                }
            }

            if (input.wasSelectPressed())
                return EMPTY_CLICK; // There was a click, but not on a slot.

            return NO_CLICK;
        }

		/// <summary>
		/// A location of Vector2.Zero means the slot goes back to its original place. Otherwise, an
		/// active weapon image moves only horizontally, keeping its current Y, either animating at
		/// SWAP_SPEED or jumping when moveTarget is false. The slot's other parts are reset to
		/// their original locations in every case.
		/// </summary>
		public void SetSlotLocation(int slot, Vector2 location, bool moveTarget = true)
        {
            if (slot == 0)
            {
                if (location != Vector2.Zero)
                {
                    location.Y = AButtonWeaponImage.getLocation().Y;
                    if (moveTarget)
                    {
                        AButtonWeaponImage.InitMoveTarget(location);
                        AButtonWeaponImage.MoveSpeed = SWAP_SPEED;
                    }
                    else
                    {
                        // When jumping, MoveTarget is set to Vector2.Zero after the location is
                        // set.
                        AButtonWeaponImage.setLocation(location);
                        AButtonWeaponImage.MoveTarget = Vector2.Zero;
                    }
                }
                else 
                {
                    AButtonWeaponImage.ResetLocation(moveTarget);
                }

                AButtonSlot.ResetLocation(moveTarget);
                AButtonBlownOut.ResetLocation(moveTarget);
                AButtonConnector.ResetLocation(moveTarget);
                AButtonCooldown.ResetLocation(moveTarget);
                AButtonCooldownAnim.ResetLocation(moveTarget);
                AButtonUpgradeBack.ResetLocation(moveTarget);
                AButtonUpgradeOne.ResetLocation(moveTarget);
                AButtonUpgradeTwo.ResetLocation(moveTarget);
                AButtonUpgradeFront.ResetLocation(moveTarget);
            }
            else if (slot == 1)
            {
                if (location != Vector2.Zero)
                {
                    location.Y = BButtonWeaponImage.getLocation().Y;
                    if (moveTarget)
                    {
                        BButtonWeaponImage.InitMoveTarget(location);
                        BButtonWeaponImage.MoveSpeed = SWAP_SPEED;
                    }
                    else
                    {
                        BButtonWeaponImage.setLocation(location);
                        BButtonWeaponImage.MoveTarget = Vector2.Zero;
                    }
                }
                else
                {
                    BButtonWeaponImage.ResetLocation(moveTarget);
                }

                BButtonSlot.ResetLocation(moveTarget);
                BButtonBlownOut.ResetLocation(moveTarget);
                BButtonConnector.ResetLocation(moveTarget);
                BButtonCooldown.ResetLocation(moveTarget);
                BButtonCooldownAnim.ResetLocation(moveTarget);
                BButtonUpgradeBack.ResetLocation(moveTarget);
                BButtonUpgradeOne.ResetLocation(moveTarget);
                BButtonUpgradeTwo.ResetLocation(moveTarget);
                BButtonUpgradeFront.ResetLocation(moveTarget);
            }
            else if (slot == 2)
            {
                if (location != Vector2.Zero)
                {
                    location.Y = XButtonWeaponImage.getLocation().Y;
                    if (moveTarget)
                    {
                        XButtonWeaponImage.InitMoveTarget(location);
                        XButtonWeaponImage.MoveSpeed = SWAP_SPEED;
                    }
                    else
                    {
                        XButtonWeaponImage.setLocation(location);
                        XButtonWeaponImage.MoveTarget = Vector2.Zero;
                    }
                }
                else
                {
                    XButtonWeaponImage.ResetLocation(moveTarget);
                }

                XButtonSlot.ResetLocation(moveTarget);
                XButtonBlownOut.ResetLocation(moveTarget);
                XButtonConnector.ResetLocation(moveTarget);
                XButtonCooldown.ResetLocation(moveTarget);
                XButtonCooldownAnim.ResetLocation(moveTarget);
                XButtonUpgradeBack.ResetLocation(moveTarget);
                XButtonUpgradeOne.ResetLocation(moveTarget);
                XButtonUpgradeTwo.ResetLocation(moveTarget);
                XButtonUpgradeFront.ResetLocation(moveTarget);
            }
            else if (slot == 3)
            {
                if (location != Vector2.Zero)
                {
                    location.Y = YButtonWeaponImage.getLocation().Y;
                    if (moveTarget)
                    {
                        YButtonWeaponImage.InitMoveTarget(location);
                        YButtonWeaponImage.MoveSpeed = SWAP_SPEED;
                    }
                    else
                    {
                        YButtonWeaponImage.setLocation(location);
                        YButtonWeaponImage.MoveTarget = Vector2.Zero;
                    }
                }
                else
                {
                    YButtonWeaponImage.ResetLocation(moveTarget);
                }

                YButtonSlot.ResetLocation(moveTarget);
                YButtonBlownOut.ResetLocation(moveTarget);
                YButtonConnector.ResetLocation(moveTarget);
                YButtonCooldown.ResetLocation(moveTarget);
                YButtonCooldownAnim.ResetLocation(moveTarget);
                YButtonUpgradeBack.ResetLocation(moveTarget);
                YButtonUpgradeOne.ResetLocation(moveTarget);
                YButtonUpgradeTwo.ResetLocation(moveTarget);
                YButtonUpgradeFront.ResetLocation(moveTarget);
            }
            else if (slot == 4)
            {
                // Passive images take the full location, including Y, and jump there. A Zero
                // location resets them with an animated move.
                if (location != Vector2.Zero)
                {
                    PassiveOneWeaponImage.setLocation(location);
                }
                else
                {
                    PassiveOneWeaponImage.ResetLocation(true);
                }
            }
            else if (slot == 5)
            {
                if (location != Vector2.Zero)
                {
                    PassiveTwoWeaponImage.setLocation(location);
                }
                else
                {
                    PassiveTwoWeaponImage.ResetLocation(true);
                }
            }
            else if (slot == 6)
            {
                if (location != Vector2.Zero)
                {
                    PassiveThreeWeaponImage.setLocation(location);
                }
                else
                {
                    PassiveThreeWeaponImage.ResetLocation(true);
                }
            }
            else if (slot == 7)
            {
                if (location != Vector2.Zero)
                {
                    PassiveFourWeaponImage.setLocation(location);
                }
                else
                {
                    PassiveFourWeaponImage.ResetLocation(true);
                }
            }
        }

        /// <summary>
        /// True only for the four active weapon images, not for upgrades or passives.
        /// </summary>
        public bool IsActive(GUIComponentImage image)
        {
            return (image == AButtonWeaponImage || image == BButtonWeaponImage || 
                    image == XButtonWeaponImage || image == YButtonWeaponImage); 
        }

        /// <summary>
        /// True only for the eight upgrade images across the four active slots.
        /// </summary>
        public bool IsUpgrade(GUIComponentImage image)
        {
            return (image == AButtonUpgradeOne || image == AButtonUpgradeTwo ||
                    image == BButtonUpgradeOne || image == BButtonUpgradeTwo ||
                    image == XButtonUpgradeOne || image == XButtonUpgradeTwo ||
                    image == YButtonUpgradeOne || image == YButtonUpgradeTwo);
        }

        /// <summary>
        /// True only for the four passive images.
        /// </summary>
        public bool IsPassive(GUIComponentImage image)
        {
            return (image == PassiveOneWeaponImage || image == PassiveTwoWeaponImage ||
                    image == PassiveThreeWeaponImage || image == PassiveFourWeaponImage);
        }

        /// <summary>
        /// Returns the image a new card would go into for a slot. For slots 0–3, a list with 0
        /// cards gives the weapon image, 1 card gives UpgradeOne, and 2 or more cards give
        /// UpgradeTwo only when the slot has the upgrade-limit bonus, otherwise null. For slots
        /// 4–7, it gives the passive image only if that many passive slots are unlocked and the
        /// entry is empty.
        /// </summary>
        public GUIComponentImage GetNextInstallImage(int slot)
        {
            Deck playerDeck = PlayerManager.getPlayer().Deck;
            // The unlocked passive count is read for every call, though only the passive branch
            // uses it. Slot 6, for example, needs a count of at least 3.
            int numPassiveSlots = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE);         

            if (slot <= 3)
            {
                List<Card> activeList = playerDeck.Active[slot];
                if (slot == 0)
                {
                    if (activeList.Count == 0)
                        return AButtonWeaponImage;
                    else if (activeList.Count == 1)
                        return AButtonUpgradeOne;
                    else if (Card.HasUpgradeLimitBonus(slot))
                        return AButtonUpgradeTwo;
                    else
                        return null;
                }
                else if (slot == 1)
                {
                    if (activeList.Count == 0)
                        return BButtonWeaponImage;
                    else if (activeList.Count == 1)
                        return BButtonUpgradeOne;
                    else if (Card.HasUpgradeLimitBonus(slot))
                        return BButtonUpgradeTwo;
                    else
                        return null;
                }
                else if (slot == 2)
                {
                    if (activeList.Count == 0)
                        return XButtonWeaponImage;
                    else if (activeList.Count == 1)
                        return XButtonUpgradeOne;
                    else if (Card.HasUpgradeLimitBonus(slot))
                        return XButtonUpgradeTwo;
                    else
                        return null;
                }
                else if (slot == 3)
                {
                    if (activeList.Count == 0)
                        return YButtonWeaponImage;
                    else if (activeList.Count == 1)
                        return YButtonUpgradeOne;
                    else if (Card.HasUpgradeLimitBonus(slot))
                        return YButtonUpgradeTwo;
                    else
                        return null;
                }
            }
            else
            {
                if (slot == 4 && numPassiveSlots >= 1 && playerDeck.Passive[0] == null)
                    return PassiveOneWeaponImage;
                if (slot == 5 && numPassiveSlots >= 2 && playerDeck.Passive[1] == null)
                    return PassiveTwoWeaponImage;
                if (slot == 6 && numPassiveSlots >= 3 && playerDeck.Passive[2] == null)
                    return PassiveThreeWeaponImage;
                if (slot == 7 && numPassiveSlots >= 4 && playerDeck.Passive[3] == null)
                    return PassiveFourWeaponImage;
            }

            return null;
        }

        /// <summary>
        /// Inverse of GetWeaponImage that also maps the upgrade images to their active slot. A null
        /// image, a slot background or any image not listed gives -1.
        /// </summary>
        public int GetSlot(GUIComponentImage previewImage)
        {
            if (previewImage == null) return -1;

            if (previewImage == AButtonWeaponImage || previewImage == AButtonUpgradeOne || previewImage == AButtonUpgradeTwo)
                return 0;
            else if (previewImage == BButtonWeaponImage || previewImage == BButtonUpgradeOne || previewImage == BButtonUpgradeTwo)
                return 1;
            else if (previewImage == XButtonWeaponImage || previewImage == XButtonUpgradeOne || previewImage == XButtonUpgradeTwo)
                return 2;
            else if (previewImage == YButtonWeaponImage || previewImage == YButtonUpgradeOne || previewImage == YButtonUpgradeTwo)
                return 3;
            
            if (previewImage == PassiveOneWeaponImage)
                return 4;
            if (previewImage == PassiveTwoWeaponImage)
                return 5;
            if (previewImage == PassiveThreeWeaponImage)
                return 6;
            if (previewImage == PassiveFourWeaponImage)
                return 7;
            
            return -1;
        }

        /// <summary>
        /// Maps 0–3 to the active weapon images and 4–7 to the passive images. Anything else gives
        /// null.
        /// </summary>
        public GUIComponentImage GetWeaponImage(int slot)
        {
            if (slot == 0)
                return AButtonWeaponImage;
            else if (slot == 1)
                return BButtonWeaponImage;
            else if (slot == 2)
                return XButtonWeaponImage;
            else if (slot == 3)
                return YButtonWeaponImage;
            else if (slot == 4)
                return PassiveOneWeaponImage;
            else if (slot == 5)
                return PassiveTwoWeaponImage;
            else if (slot == 6)
                return PassiveThreeWeaponImage;
            else if (slot == 7)
                return PassiveFourWeaponImage;

            return null;
        }

        public string getTooltipId()
        {
            return PowerTooltip.TooltipId;
        }

        /// <summary>
        /// Starts the slot's weapon image at 66% of its scale modifier and fully transparent,
        /// growing and fading at speed 2. When the modifier reaches 1, SetupWeaponImage plays the
        /// slot's cooldown animation once. Slots outside 0–3 are ignored.
        /// </summary>
        public void InsertInSlot(int slot)
        {
            if (slot == 0)
            {
                AButtonWeaponImage.ScaleModifier = 0.66f;
                AButtonWeaponImage.FadeOpacity = 0.0f;
                AButtonWeaponImage.DefaultFadeSpeed();
                AButtonWeaponImage.ScaleSpeed = 2f;
                AButtonWeaponImage.FadeSpeed = 2f;
            }
            else if (slot == 1)
            {
                BButtonWeaponImage.ScaleModifier = 0.66f;
                BButtonWeaponImage.FadeOpacity = 0.0f;
                BButtonWeaponImage.DefaultFadeSpeed();
                BButtonWeaponImage.ScaleSpeed = 2f;
                BButtonWeaponImage.FadeSpeed = 2f;
            }
            else if (slot == 2)
            {
                XButtonWeaponImage.ScaleModifier = 0.66f;
                XButtonWeaponImage.FadeOpacity = 0.0f;
                XButtonWeaponImage.DefaultFadeSpeed();
                XButtonWeaponImage.ScaleSpeed = 2f;
                XButtonWeaponImage.FadeSpeed = 2f;
            }
            else if (slot == 3)
            {
                YButtonWeaponImage.ScaleModifier = 0.66f;
                YButtonWeaponImage.FadeOpacity = 0.0f;
                YButtonWeaponImage.DefaultFadeSpeed();
                YButtonWeaponImage.ScaleSpeed = 2f;
                YButtonWeaponImage.FadeSpeed = 2f;
            }
        }

        /// <summary>
        /// Grows the slot's blown-out overlay and spawns an overlay animation at the weapon image's
        /// screen location. For slots outside 0–3, the location stays Zero, so only the animation
        /// step is skipped and nothing else happens. updateActiveSlots collapses the overlay again
        /// on any frame the slot holds a weapon card.
        /// </summary>
        public void BlowOutSlot(int slot)
        {
            Vector2 location = Vector2.Zero;
            if (slot == 0)
            {
                location = AButtonWeaponImage.getLocation();
                AButtonBlownOut.ScaleTarget = 1.0f;
            }
            else if (slot == 1)
            {
                location = BButtonWeaponImage.getLocation();
                BButtonBlownOut.ScaleTarget = 1.0f;
            }
            else if (slot == 2)
            {
                location = XButtonWeaponImage.getLocation();
                XButtonBlownOut.ScaleTarget = 1.0f;
            }
            else if (slot == 3)
            {
                location = YButtonWeaponImage.getLocation();
                YButtonBlownOut.ScaleTarget = 1.0f;
            }

            if (location != Vector2.Zero)
            {
                Animation anim = AnimationManager.World.Create("HUDSlotBlowoutA", location, 0f);
                anim.DrawLayer = DrawLayer.OVERLAY;
                anim.useScreenLocation();
            }
        }

        /// <summary>
        /// Hides the slot's hotkey immediately by zeroing both its opacity and its fade target,
        /// then collapses the weapon image's scale modifier. The count check lets passive slot
        /// numbers 4–7 through without touching a hotkey.
        /// </summary>
        public void DragUninstall(int slot)
        {
            if (slot < m_slotHotkeys.Count)
            {
                m_slotHotkeys[slot].FadeOpacity = 0.0f;
                m_slotHotkeys[slot].FadeTarget = 0.0f;
            }

            if (slot == 0)
                AButtonWeaponImage.ScaleModifier = 0.0f;
            else if (slot == 1)
                BButtonWeaponImage.ScaleModifier = 0.0f;
            else if (slot == 2)
                XButtonWeaponImage.ScaleModifier = 0.0f;
            else if (slot == 3)
                YButtonWeaponImage.ScaleModifier = 0.0f;
        }

        /// <summary>
        /// Collapses all four blown-out overlays. onWorldReset calls this.
        /// </summary>
        public void HealSlots()
        {
            AButtonBlownOut.ScaleTarget = 0.0f;
            BButtonBlownOut.ScaleTarget = 0.0f;
            XButtonBlownOut.ScaleTarget = 0.0f;
            YButtonBlownOut.ScaleTarget = 0.0f;
        }

        /// <summary>
        /// When the player controls the original unit, every slot part is shown. Otherwise,
        /// everything is hidden except slot A's weapon image, hotkey and background, which matches
        /// updateActiveSlots filling only slot A for another unit. Passive images are not touched
        /// by this method.
        /// </summary>
        public void OnUnitControlChange()
        {
            Player player = PlayerManager.getPlayer();
            if (player.GetNonPartnerUnit() == player.OriginalUnit)
            {
                BButtonWeaponImage.show();
                XButtonWeaponImage.show();
                YButtonWeaponImage.show();
                m_slotHotkeys[1].show();
                m_slotHotkeys[2].show();
                m_slotHotkeys[3].show();
                BButtonSlot.show();
                XButtonSlot.show();
                YButtonSlot.show();
                AButtonBlownOut.show();
                BButtonBlownOut.show();
                XButtonBlownOut.show();
                YButtonBlownOut.show();
                AButtonConnector.show();
                BButtonConnector.show();
                XButtonConnector.show();
                YButtonConnector.show();

                AButtonUpgradeFront.show();
                AButtonUpgradeOne.show();
                AButtonUpgradeTwo.show();
                AButtonUpgradeBack.show();

                BButtonUpgradeFront.show();
                BButtonUpgradeOne.show();
                BButtonUpgradeTwo.show();
                BButtonUpgradeBack.show();

                XButtonUpgradeFront.show();
                XButtonUpgradeOne.show();
                XButtonUpgradeTwo.show();
                XButtonUpgradeBack.show();

                YButtonUpgradeFront.show();
                YButtonUpgradeOne.show();
                YButtonUpgradeTwo.show();
                YButtonUpgradeBack.show();

                AButtonCooldown.show();
                BButtonCooldown.show();
                XButtonCooldown.show();
                YButtonCooldown.show();

                AButtonCooldownAnim.show();
                BButtonCooldownAnim.show();
                XButtonCooldownAnim.show();
                YButtonCooldownAnim.show();
            }
            else
            {
                BButtonWeaponImage.hide();
                XButtonWeaponImage.hide();
                YButtonWeaponImage.hide();
                m_slotHotkeys[1].hide();
                m_slotHotkeys[2].hide();
                m_slotHotkeys[3].hide();
                BButtonSlot.hide();
                XButtonSlot.hide();
                YButtonSlot.hide();
                AButtonBlownOut.hide();
                BButtonBlownOut.hide();
                XButtonBlownOut.hide();
                YButtonBlownOut.hide();
                AButtonConnector.hide();
                BButtonConnector.hide();
                XButtonConnector.hide();
                YButtonConnector.hide();

                AButtonUpgradeFront.hide();
                AButtonUpgradeOne.hide();
                AButtonUpgradeTwo.hide();
                AButtonUpgradeBack.hide();

                BButtonUpgradeFront.hide();
                BButtonUpgradeOne.hide();
                BButtonUpgradeTwo.hide();
                BButtonUpgradeBack.hide();

                XButtonUpgradeFront.hide();
                XButtonUpgradeOne.hide();
                XButtonUpgradeTwo.hide();
                XButtonUpgradeBack.hide();

                YButtonUpgradeFront.hide();
                YButtonUpgradeOne.hide();
                YButtonUpgradeTwo.hide();
                YButtonUpgradeBack.hide();

                AButtonCooldown.hide();
                BButtonCooldown.hide();
                XButtonCooldown.hide();
                YButtonCooldown.hide();

                AButtonCooldownAnim.hide();
                BButtonCooldownAnim.hide();
                XButtonCooldownAnim.hide();
                YButtonCooldownAnim.hide();
            }
        }

        /// <summary>
        /// Flashes the slot's cooldown text once, using the flash color, speed and range from its
        /// data, as a color lerp that expires after one cycle. The slot must be 0–3 to index
        /// m_cooldownText.
        /// </summary>
        public void FlashCooldown(int slot)
        {
            m_cooldownText[slot].flash(m_cooldownText[slot].Data.GetFlashColor(), m_cooldownText[slot].Data.FlashSpeed);
            m_cooldownText[slot].setFlashRange(m_cooldownText[slot].Data.FlashMin, m_cooldownText[slot].Data.FlashMax);
            m_cooldownText[slot].FlashExpireAfterCycle();
            m_cooldownText[slot].FlashAsColorLerp();
        }

        /// <summary>
        /// Walks the unlocked active slots. With empty set, it flashes the background of each slot
        /// that has no cards. Otherwise, it flashes the weapon image of each slot whose first card
        /// has the given type. A slot with cards is never flashed in empty mode.
        /// </summary>
        public void flashSlots(Card.CardType type, bool empty = false)
        {                       
            Player player = PlayerManager.getPlayer();
            Deck playerDeck = player.Deck;

            for (int i = 0; i < ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE); i++)
            {
                if (empty)
                {
                    if (playerDeck.Active[i].Count == 0)
                    {
                        m_slotImages[i].continueFlashing(Color.Blue, 6f, 0.2f);
                        m_slotImages[i].setFlashRange(0.4f, 1f);
                    }
                }
                else if (playerDeck.Active[i].Count > 0 && playerDeck.Active[i][0].Type == type)
                {
                    GUIComponentImage weaponImage = m_weaponImages[i];
                    weaponImage.continueFlashing(Color.Blue, 6f, 0.2f);
                    weaponImage.setFlashRange(0.4f, 1f);
                }
            }
        }
	}
}
