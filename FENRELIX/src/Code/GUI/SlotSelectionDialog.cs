/*
 * Offers a one-time choice of a bonus upgrade slot among up to four (A, B, X, Y) and records the
 * pick as a progress flag. The constructor builds a slot's images, button and hotkey label only
 * when that slot's flag in META_UPGRADES_UNLOCKED is not yet set, so slots already taken leave
 * their properties null, and Update checks for that before touching them. Each frame Update moves
 * a highlight onto the selected component and switches slot graphics and hotkey labels between
 * mouse and controller presentation. OnConfirm, reached from a slot double-click or the confirm
 * button, sets the flag named by the selected button's ItemName and closes the dialog.
 */
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI
{
    public sealed class SlotSelectionDialog : MenuScreen
    {
        #region Component Definitions

        public GUIComponentImage TitleIcon { get; set; }
        public GUIComponentImage TitleLine { get; set; }

        /// <summary>
        /// Follows the selected component each frame and fades out when nothing is selected.
        /// </summary>
        public GUIComponentImage ActiveHighlight { get; private set; }

        public GUIComponentImage AButtonSlotBack { get; private set; }
        public GUIComponentButton AButtonSlot { get; private set; }
        public GUIComponentImage AButtonUpgradesBack { get; private set; }
        public GUIComponentImage AButtonUpgradesFront { get; private set; }

        public GUIComponentImage AButtonUpgradeTwoIcon { get; private set; }
        public GUIComponentText AButtonHotkey { get; private set; }

        public GUIComponentImage BButtonSlotBack { get; private set; }
        public GUIComponentButton BButtonSlot { get; private set; }
        public GUIComponentImage BButtonUpgradesBack { get; private set; }
        public GUIComponentImage BButtonUpgradesFront { get; private set; }
        public GUIComponentImage BButtonUpgradeTwoIcon { get; private set; }
        public GUIComponentText BButtonHotkey { get; private set; }

        public GUIComponentImage XButtonSlotBack { get; private set; }
        public GUIComponentButton XButtonSlot { get; private set; }
        public GUIComponentImage XButtonUpgradesBack { get; private set; }
        public GUIComponentImage XButtonUpgradesFront { get; private set; }
        public GUIComponentImage XButtonUpgradeTwoIcon { get; private set; }
        public GUIComponentText XButtonHotkey { get; private set; }

        public GUIComponentImage YButtonSlotBack { get; private set; }
        public GUIComponentButton YButtonSlot { get; private set; }
        public GUIComponentImage YButtonUpgradesBack { get; private set; }
        public GUIComponentImage YButtonUpgradesFront { get; private set; }
        public GUIComponentImage YButtonUpgradeTwoIcon { get; private set; }
        public GUIComponentText YButtonHotkey { get; private set; }


        /// <summary>
        /// Components are added first and Load runs last, after every slot, the highlight and the
        /// confirm button exist.
        /// </summary>
        public SlotSelectionDialog(ScreenManager screenManager)
            : base(screenManager)
        {
            CreateBack();

            CreateBackground(null);
            TitleText = createTitleText(this);

            addComponent(TitleIcon = new GUIComponentImage());
            addComponent(TitleLine = new GUIComponentImage());

            m_buttonArrangement = ButtonArrangement.HORIZONTAL;

            // If all four flags are already set, none of these blocks runs, no slot is selected
            // here and the highlight fades out in Update.
            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_A"))
            {
                // Slot A
                addComponent(AButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
                addComponent(AButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));

                addComponent(AButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));

                addComponent(AButtonSlotBack = new GUIComponentImage(Vector2.Zero));
                addComponent(AButtonSlot = new GUIComponentButton(Vector2.Zero));
                AButtonSlot.ItemName = "BONUS_UPGRADE_SLOT_A";
                // The null check keeps selection on the first slot built; for example, with A
                // already taken, B is built first and becomes the selection.
                if (m_selectedComponent == null) selectComponent(AButtonSlot);
                AButtonSlot.OnActivated = OnConfirm;
                // A slot only confirms on a double click, so a single click can move the selection
                // without spending the choice.
                AButtonSlot.RequireDoubleClick = true;

                addComponent(AButtonHotkey = new GUIComponentText(Vector2.Zero));
                // Key string indices follow slot order: A is 0, B is 1, X is 2, Y is 3, matching
                // the attack controls checked in Update.
                AButtonHotkey.setText(WeaponUI.getKeyString(0));
            }

            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_B"))
            {
                // Slot B
                addComponent(BButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
                addComponent(BButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));
                addComponent(BButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));

                addComponent(BButtonSlotBack = new GUIComponentImage(Vector2.Zero));
                addComponent(BButtonSlot = new GUIComponentButton(Vector2.Zero));
                BButtonSlot.ItemName = "BONUS_UPGRADE_SLOT_B";

                // Reached only when slot A was not built, since A would otherwise already be
                // selected.
                if (m_selectedComponent == null) selectComponent(BButtonSlot);
                BButtonSlot.OnActivated = OnConfirm;
                BButtonSlot.RequireDoubleClick = true;

                addComponent(BButtonHotkey = new GUIComponentText(Vector2.Zero));
                BButtonHotkey.setText(WeaponUI.getKeyString(1));
            }

            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_X"))
            {
                // Slot X
                addComponent(XButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
                addComponent(XButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));
                addComponent(XButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));

                addComponent(XButtonSlotBack = new GUIComponentImage(Vector2.Zero));
                addComponent(XButtonSlot = new GUIComponentButton(Vector2.Zero));
                XButtonSlot.ItemName = "BONUS_UPGRADE_SLOT_X";

                if (m_selectedComponent == null) selectComponent(XButtonSlot);
                XButtonSlot.OnActivated = OnConfirm;
                XButtonSlot.RequireDoubleClick = true;

                addComponent(XButtonHotkey = new GUIComponentText(Vector2.Zero));
                XButtonHotkey.setText(WeaponUI.getKeyString(2));
            }

            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, "BONUS_UPGRADE_SLOT_Y"))
            {
                // Slot Y
                addComponent(YButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
                addComponent(YButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));
                addComponent(YButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));

                addComponent(YButtonSlotBack = new GUIComponentImage(Vector2.Zero));
                addComponent(YButtonSlot = new GUIComponentButton(Vector2.Zero));
                YButtonSlot.ItemName = "BONUS_UPGRADE_SLOT_Y";

                if (m_selectedComponent == null) selectComponent(YButtonSlot);
                YButtonSlot.OnActivated = OnConfirm;
                YButtonSlot.RequireDoubleClick = true;

                addComponent(YButtonHotkey = new GUIComponentText(Vector2.Zero));
                YButtonHotkey.setText(WeaponUI.getKeyString(3));
            }

            // Added after the slot components, so its FadeTarget and move target in Update always
            // refer to an existing image.
            addComponent(ActiveHighlight = new GUIComponentImage());

            setupInfoPanel();

            // Add the confirm button, and hook it into the confirm callback.
            ConfirmButton = createConfirmButtonOnly(this);
            // OnConfirm reads whichever button is selected, so the confirm button is marked
            // unselectable to keep the selection on a slot and its ItemName.
            ConfirmButton.OnActivated = OnConfirm;
            ConfirmButton.setUnselectable();

            Load("Content\\Game\\GUI\\SlotSelectionDialog.xml");
        }

        #endregion

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (m_selectedComponent == null)
            {
                // Nothing selected, for example when every slot was already taken, so the
                // highlight fades to invisible instead of moving.
                ActiveHighlight.FadeTarget = 0;
            }
            else
            {
                // The highlight is sent to the selected component's location plus an offset from
                // its own data, then faded fully in.
                ActiveHighlight.InitMoveTarget(m_selectedComponent.getLocation() + ActiveHighlight.Data.GetOffset());

                ActiveHighlight.FadeTarget = 1.0f;
            }

            // With a mouse, a slot whose hotkey label has text uses its alternate graphic and an
            // unbound slot uses the tertiary one; the key label is shown.
            if (ConfigOptions.UseMouse)
            {
                if (AButtonSlot != null)
                {
                    if (AButtonHotkey.HasText())
                    {
                        AButtonSlot.UseAlternateGraphic();
                    }
                    else
                    {
                        AButtonSlot.UseTertiaryGraphic();
                    }

                    AButtonHotkey.show();
                }
                // B mirrors the A case, pairing with BButtonHotkey and SecondaryAttack.
                if (BButtonSlot != null)
                {
                    // Show third icon when not bound
                    if (BButtonHotkey.HasText())
                    {
                        BButtonSlot.UseAlternateGraphic();
                    }
                    else
                    {
                        BButtonSlot.UseTertiaryGraphic();
                    }

                    BButtonHotkey.show();
                }
                if (XButtonSlot != null)
                {
                    if (XButtonHotkey.HasText())
                    {
                        XButtonSlot.UseAlternateGraphic();
                    }
                    else
                    {
                        XButtonSlot.UseTertiaryGraphic();
                    }

                    XButtonHotkey.show();
                }
                if (YButtonSlot != null)
                {
                    if (YButtonHotkey.HasText())
                    {
                        YButtonSlot.UseAlternateGraphic();
                    }
                    else
                    {
                        YButtonSlot.UseTertiaryGraphic();
                    }

                    YButtonHotkey.show();
                }
            }
            else
            {
                // With a controller, the default graphic is used when the matching attack control
                // has a default button, otherwise the tertiary graphic; key labels are hidden
                // because the button graphic stands in for them.
                if (AButtonSlot != null)
                {
                    if (Controls.PrimaryAttack.HasDefaultButton())
                    {
                        AButtonSlot.UseDefaultGraphic();
                    }
                    else
                    {
                        AButtonSlot.UseTertiaryGraphic();
                    }

                    AButtonHotkey.hide();
                }
                if (BButtonSlot != null)
                {
                    if (Controls.SecondaryAttack.HasDefaultButton())
                    {
                        BButtonSlot.UseDefaultGraphic();
                    }
                    else
                    {
                        BButtonSlot.UseTertiaryGraphic();
                    }

                    BButtonHotkey.hide();
                }
                if (XButtonSlot != null)
                {
                    if (Controls.ThirdAttack.HasDefaultButton())
                    {
                        XButtonSlot.UseDefaultGraphic();
                    }
                    else
                    {
                        XButtonSlot.UseTertiaryGraphic();
                    }

                    XButtonHotkey.hide();
                }
                if (YButtonSlot != null)
                {
                    if (Controls.FourthAttack.HasDefaultButton())
                    {
                        YButtonSlot.UseDefaultGraphic();
                    }
                    else
                    {
                        YButtonSlot.UseTertiaryGraphic();
                    }

                    YButtonHotkey.hide();
                }
            }

            // The base update runs after the graphics are chosen, so it sees this frame's
            // highlight targets.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        //==============================================================================================

        #region On Callbacks

        public void OnConfirm()
        {
            // The cast yields null when the selection is not a button or when nothing is selected;
            // then no flag is set, but the dialog still closes.
            GUIComponentButton selectedButton = m_selectedComponent as GUIComponentButton;

            if (selectedButton != null)
            {
                // ItemName holds the slot's flag name, so the flag checked in the constructor is
                // the one set here, and that slot is not built the next time the dialog opens.
                ProgressManager.setFlag(ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, selectedButton.ItemName, true);
            }

            ExitScreen();
        }

        #endregion

        //==============================================================================================

        #region Draw

        /// <summary>
        /// Draws the given texture over the full screen, fading it out with the screen transition.
        /// </summary>
        public override void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture)
        {
            // The same ratio is used for both axes, taking only the X component.
            float scalar = GUIConstants.SCALED_TO_NATIVE_RATIO.X;
            Vector2 origin = Vector2.Zero;
            float rotation = 0;
            Vector2 pos = getDrawLocation();

            Drawable blur_info;
            DrawManager.getDrawable(out blur_info);
            blur_info.Texture = texture;

            blur_info.Location = pos;
            blur_info.Rotation = rotation;
            blur_info.Origin = origin;
            blur_info.ScaleVector = new Vector2(scalar);
            blur_info.SpriteEffect = FullscreenSpriteEffect;
            blur_info.MeshType = RenderMeshType.MESH_QUAD;

            // Opacity is 1 minus TransitionPosition: at 0 the texture is fully opaque, at 0.25 it
            // is drawn at 0.75, and at 1 it is invisible.
            blur_info.Color = Functions.setOpacity(Color.White, 1.0f - TransitionPosition);

            blur_info.ScreenSpace = true;

            // The draw uses its own Begin/End pair with alpha blending, so it does not depend on
            // any batch another draw left open.
            DrawManager.Begin(spriteBatch, BlendState.AlphaBlend, null, null, null, null, null, false);

            DrawManager.Draw(spriteBatch, ref blur_info, null);

            DrawManager.End();
        }

        #endregion
    }
}
