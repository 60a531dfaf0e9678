/*
 * Runs the step of placing one chosen card into one of the player's slots. There are four active
 * stacks (slots 0–3), each holding a base card and up to two upgrades, and up to four passive
 * slots (4–7). The constructor builds every component, hides the HUD and marks the card slot as
 * being slotted. Each frame, Update redraws the stack and passive icons and the cannot-equip state
 * from CanUseSlot, while HandleInput moves the selection, shows previews and fills the description
 * panels. onConfirm places the card, DiscardSlot empties the selected slot, and onCancel clears
 * the selection and exits. All of them share _activeSlot, _mouseOverSlot and _cardSlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENRELIX;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace FENRELIX.Code.GUI
{
  /// <summary>
  /// A simple dialog with a confirm and cancel buttons.
  /// </summary>
  public class HandScreenSlotDialog : MenuScreen
  {
    public GUIComponentImage CardListTitleIcon { get; set; }
    public GUIComponentImage CardListTitleLine { get; set; }
    public GUIComponentText  CardListTitleText { get; set; }

    public GUIComponentImage SupplyTitleIcon { get; set; }
    public GUIComponentImage SupplyTitleLine { get; set; }
    public GUIComponentText  SupplyTitleText { get; set; }

    public GUIComponentTextBox TextTitleA     { get; set; }
    public GUIComponentTextBox TextTitleB     { get; set; }
    public GUIComponentTextBox TextSubtitleA  { get; set; }
    public GUIComponentTextBox TextSubtitleB  { get; set; }
    public GUIComponentTextBox TextBodyA      { get; set; }
    public GUIComponentTextBox TextBodyB      { get; set; }
    public GUIComponentTextBox TextCommentA   { get; set; }
    public GUIComponentTextBox TextCommentB   { get; set; } 

    public GUIComponentTextBox TextStat { get; set; } 

    public GUIComponentImage DescriptionTitleIcon { get; set; }
    public GUIComponentImage DescriptionTitleLine { get; set; }
    public GUIComponentText  DescriptionTitleText { get; set; }
    public GUIComponentImage DescriptionPanel { get; set; }

    public GUIComponentText  SelectionName { get; set; }        // This slot's power name.
    public GUIComponentText  SelectionType { get; set; }        // This slot's power type.
    public GUIComponentImage SelectionImageBack { get; set; }   // This slot's power images
    public GUIComponentImage SelectionImage { get; set; }
    public GUIComponentImage SelectionImageFront { get; set; }
    /// <summary>
    /// Shows the texture taken from the card slot's CostImage. The constructor sets it, and
    /// HandleInput sets it again every frame while a card is selected.
    /// </summary>
    public GUIComponentImage SelectionImageCost { get; set; }

    public GUIComponentText SelectionDescriptionTitle { get; set; } // This slot's description texts.
    public GUIComponentTextBox SelectionDescription { get; set; }

    public GUIComponentText ActiveDescriptionTitle { get; set; } // Active slot's power description texts.
    public GUIComponentTextBox ActiveDescription { get; set; }

    /// <summary>
    /// HandleInput switches this between its default graphic for a weapon stack and its alternate
    /// graphic for a passive.
    /// </summary>
    public GUIComponentImage ActiveIcon { get; set; }

    public GUIComponentText UpgradeOneDescriptionTitle { get; set; } // Upgrade 1's power description texts.
    public GUIComponentTextBox UpgradeOneDescription { get; set; }
    /// <summary>
    /// The two upgrade icons beside the description panels are shown with a weapon stack's
    /// description and hidden for passives.
    /// </summary>
    public GUIComponentImage UpgradeOneIcon { get; set; }

    public GUIComponentText UpgradeTwoDescriptionTitle { get; set; } // Upgrade 2's power description texts.
    public GUIComponentTextBox UpgradeTwoDescription { get; set; }
    public GUIComponentImage UpgradeTwoIcon { get; set; }

    /// <summary>
    /// Cannot-equip banner. The rest of the code reads its title's FadeTarget as a flag. Above
    /// zero, preview text goes into CannotEquipDescription instead of the active or upgrade panels,
    /// and the confirm button's text is left unchanged.
    /// </summary>
    public GUIComponentImage CannotEquipTitleIcon { get; set; }
    public GUIComponentText CannotEquipTitleText { get; set; }
    public GUIComponentTextBox CannotEquipDescription { get; set; }

    /// <summary>
    /// HandleInput moves this marker to the selected slot's image location plus its own data
    /// offset. It fades out when the selected slot maps to no image.
    /// </summary>
    public GUIComponentImage SlotUpperHighlight { get; private set; }

    /// <summary>
    /// The eight edge and corner pieces of the selection reticle: top, middle and bottom rows by
    /// left, middle and right columns, with no centre. UpdateReticle places them together and
    /// UpdateReticleState recolours them.
    /// </summary>
    public GUIComponentImage SelectionReticleTL { get; private set; }
    public GUIComponentImage SelectionReticleTM { get; private set; }
    public GUIComponentImage SelectionReticleTR { get; private set; }
    public GUIComponentImage SelectionReticleML { get; private set; }
    public GUIComponentImage SelectionReticleMR { get; private set; }
    public GUIComponentImage SelectionReticleBL { get; private set; }
    public GUIComponentImage SelectionReticleBM { get; private set; }
    public GUIComponentImage SelectionReticleBR { get; private set; }

    /// <summary>
    /// Components for active slot 0. WeaponImage shows the stack's first card, UpgradeOneIcon and
    /// UpgradeTwoIcon show the cards at stack positions 1 and 2, and the connectors light the link
    /// to the next free upgrade place during a preview. Slot is the frame that confirms on a
    /// double-click, and Hotkey shows the key for this slot.
    /// </summary>
    public GUIComponentImage AButtonSlotBack { get; private set; }
    public GUIComponentImage AButtonWeaponImage { get; private set; }
    public GUIComponentImage AButtonSlot { get; private set; }
    public GUIComponentText AButtonHotkey { get; private set; }
    public GUIComponentImage AButtonUpgradesBack { get; private set; }
    public GUIComponentImage AButtonUpgradeOneConnector { get; private set; }
    public GUIComponentImage AButtonUpgradeOneIcon { get; private set; }
    public GUIComponentImage AButtonUpgradeTwoConnector { get; private set; }
    public GUIComponentImage AButtonUpgradeTwoIcon { get; private set; }
    public GUIComponentImage AButtonUpgradesFront { get; private set; }

    /// <summary>
    /// Same set for active slot 1. GetSlotImage and the per-slot branches in Update and HandleInput
    /// map slot 1 to these components.
    /// </summary>
    public GUIComponentImage BButtonSlotBack { get; private set; }
    public GUIComponentImage BButtonWeaponImage { get; private set; }
    public GUIComponentImage BButtonSlot { get; private set; }
    public GUIComponentText BButtonHotkey { get; private set; }
    public GUIComponentImage BButtonUpgradesBack { get; private set; }
    public GUIComponentImage BButtonUpgradeOneConnector { get; private set; }
    public GUIComponentImage BButtonUpgradeOneIcon { get; private set; }
    public GUIComponentImage BButtonUpgradeTwoConnector { get; private set; }
    public GUIComponentImage BButtonUpgradeTwoIcon { get; private set; }
    public GUIComponentImage BButtonUpgradesFront { get; private set; }

    /// <summary>
    /// Same set for active slot 2.
    /// </summary>
    public GUIComponentImage XButtonSlotBack { get; private set; }
    public GUIComponentImage XButtonWeaponImage { get; private set; }
    public GUIComponentImage XButtonSlot { get; private set; }
    public GUIComponentText XButtonHotkey { get; private set; }
    public GUIComponentImage XButtonUpgradesBack { get; private set; }
    public GUIComponentImage XButtonUpgradeOneConnector { get; private set; }
    public GUIComponentImage XButtonUpgradeOneIcon { get; private set; }
    public GUIComponentImage XButtonUpgradeTwoConnector { get; private set; }
    public GUIComponentImage XButtonUpgradeTwoIcon { get; private set; }
    public GUIComponentImage XButtonUpgradesFront { get; private set; }

    /// <summary>
    /// Same set for active slot 3.
    /// </summary>
    public GUIComponentImage YButtonSlotBack { get; private set; }
    public GUIComponentImage YButtonWeaponImage { get; private set; }
    public GUIComponentImage YButtonSlot { get; private set; }
    public GUIComponentText YButtonHotkey { get; private set; }
    public GUIComponentImage YButtonUpgradesBack { get; private set; }
    public GUIComponentImage YButtonUpgradeOneConnector { get; private set; }
    public GUIComponentImage YButtonUpgradeOneIcon { get; private set; }
    public GUIComponentImage YButtonUpgradeTwoConnector { get; private set; }
    public GUIComponentImage YButtonUpgradeTwoIcon { get; private set; }
    public GUIComponentImage YButtonUpgradesFront { get; private set; }

    public GUIComponentImage LeftPassivesBack { get; private set; }
    public GUIComponentImage RightPassivesBack { get; private set; }

    /// <summary>
    /// Icons for passive slots 4 to 7, in that order. Each is also a double-click target that
    /// confirms. Places beyond the unlocked passive count show the alternate graphic as a locked
    /// placeholder.
    /// </summary>
    public GUIComponentImage PassiveOneIcon { get; private set; }
    public GUIComponentImage PassiveTwoIcon { get; private set; }
    public GUIComponentImage PassiveThreeIcon { get; private set; }
    public GUIComponentImage PassiveFourIcon { get; private set; }

    public GUIComponentImage LeftPassivesFront { get; private set; }
    public GUIComponentImage RightPassivesFront { get; private set; }

    /// <summary>
    /// Update turns these two glows on only when a card is being placed onto an active slot (0–3)
    /// that already holds cards.
    /// </summary>
    public GUIComponentImage SelectedSlotGlow { get; private set; }
    public GUIComponentImage SelectedSlotUpgradeGlow { get; private set; }
    /// <summary>
    /// Plays the alternate animation at the affected slot after a successful placement, and the
    /// tertiary animation after a discard.
    /// </summary>
    public GUIComponentAnimation SlotFx { get; private set; }

    /// <summary>
    /// Marks the first not-yet-seen slot found by CheckSlotHighlight. MouseOverPreviewHighlight
    /// follows the hovered slot's preview in HandleInput.
    /// </summary>
    public GUIComponentAnimation NewSlotHighlight { get; private set; }
    public GUIComponentAnimation MouseOverPreviewHighlight { get; private set; }

    /// <summary>
    /// The constructor sets this once the dialog has been seen before. It decides whether the
    /// cancel and discard buttons show on the intro map, and whether Update manages the discard
    /// button at all.
    /// </summary>
    public bool RecycleUnlocked { get; set; }

    /// <summary>
    /// The owning screen. It supplies the deck, the supply meter components, the slot check
    /// (CanUseSlot) and the purchase (attemptPurchase).
    /// </summary>
    private HandScreen _handScreen;
    /// <summary>
    /// The card being placed. Its Card is null when nothing is selected, and most branches in
    /// Update and HandleInput depend on that.
    /// </summary>
    private HandScreen.CardSlot _cardSlot;
    /// <summary>
    /// The selected slot: 0–3 are active stacks and 4 upward are passives. It starts at 0, and
    /// HandleInput wraps it into 0..maxActive+maxPassive-1.
    /// </summary>
    private int _activeSlot;
    /// <summary>
    /// The slot under the mouse, or -1 for none. HandleInput resets it before hit-testing, and
    /// Update uses it to keep a hovered passive icon visible.
    /// </summary>
    private int _mouseOverSlot = -1;
    /// <summary>
    /// Limits CheckSlotHighlight to one new-slot highlight per dialog instance.
    /// </summary>
    private bool _shownHighlight;

    private List<GUIComponentImage> _activeSlots = new List<GUIComponentImage>();
    private List<GUIComponentImage> _weaponImages = new List<GUIComponentImage>();

    /// <summary>
    /// Builds the dialog for one card slot. It marks the slot as being slotted (of the methods
    /// here, only onCancel clears the flag), creates and registers every component, and wires
    /// double-click confirm on each slot. It then sets button visibility, loads the layout, hides
    /// the HUD and fills the selection panel from the card slot.
    /// </summary>
    public HandScreenSlotDialog(ScreenManager screenManager, HandScreen handScreen, HandScreen.CardSlot cardSlot) 
      : base(screenManager)
    {
      _handScreen = handScreen;
      _cardSlot = cardSlot;
      _cardSlot.BeingSlotted = true;

      m_buttonArrangement = ButtonArrangement.NONE;

      CreateBack();

      addComponent(TextTitleA     = new GUIComponentTextBox());
      addComponent(TextTitleB     = new GUIComponentTextBox());
      addComponent(TextSubtitleA  = new GUIComponentTextBox());
      addComponent(TextSubtitleB  = new GUIComponentTextBox());
      addComponent(TextBodyA      = new GUIComponentTextBox());
      addComponent(TextBodyB      = new GUIComponentTextBox());
      addComponent(TextCommentA   = new GUIComponentTextBox());
      addComponent(TextCommentB   = new GUIComponentTextBox());

      addComponent(TextStat       = new GUIComponentTextBox());

      addComponent(CardListTitleIcon = new GUIComponentImage());
      addComponent(CardListTitleLine = new GUIComponentImage());
      addComponent(CardListTitleText = new GUIComponentText());

      addComponent(SupplyTitleIcon = new GUIComponentImage());
      addComponent(SupplyTitleLine = new GUIComponentImage());
      addComponent(SupplyTitleText = new GUIComponentText());

      addComponent(DescriptionTitleIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(DescriptionTitleLine = new GUIComponentImage(Vector2.Zero));
      addComponent(DescriptionTitleText = new GUIComponentText(Vector2.Zero));
      addComponent(DescriptionPanel = new GUIComponentImage(Vector2.Zero));

      addComponent(SelectionName = new GUIComponentText(Vector2.Zero));
      addComponent(SelectionType = new GUIComponentText(Vector2.Zero));
      addComponent(SelectionImageBack = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionImage = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionImageFront = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionImageCost = new GUIComponentImage(Vector2.Zero));

      addComponent(SelectionDescriptionTitle = new GUIComponentText(Vector2.Zero));
      addComponent(SelectionDescription = new GUIComponentTextBox(Vector2.Zero));

      addComponent(ActiveDescriptionTitle = new GUIComponentText(Vector2.Zero));
      addComponent(ActiveDescription = new GUIComponentTextBox(Vector2.Zero));

      addComponent(ActiveIcon = new GUIComponentImage(Vector2.Zero));

      addComponent(UpgradeOneDescriptionTitle = new GUIComponentText(Vector2.Zero));
      addComponent(UpgradeOneDescription = new GUIComponentTextBox(Vector2.Zero));
      addComponent(UpgradeOneIcon = new GUIComponentImage(Vector2.Zero));

      addComponent(UpgradeTwoDescriptionTitle = new GUIComponentText(Vector2.Zero));
      addComponent(UpgradeTwoDescription = new GUIComponentTextBox(Vector2.Zero));
      addComponent(UpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));

      addComponent(CannotEquipTitleIcon = new GUIComponentImage());
      addComponent(CannotEquipTitleText = new GUIComponentText());
      addComponent(CannotEquipDescription = new GUIComponentTextBox());

      addComponent(SelectedSlotGlow = new GUIComponentImage(Vector2.Zero));
      addComponent(SlotUpperHighlight = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleTL = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleTM = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleTR = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleML = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleMR = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleBL = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleBM = new GUIComponentImage(Vector2.Zero));
      addComponent(SelectionReticleBR = new GUIComponentImage(Vector2.Zero));

      addComponent(AButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
      addComponent(AButtonUpgradeOneConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(AButtonUpgradeOneIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(AButtonUpgradeTwoConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(AButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(AButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));

      addComponent(AButtonSlotBack = new GUIComponentImage(Vector2.Zero));
      addComponent(AButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
      // SetupWeaponImage indexes Deck.Active[0] without a range check, so the deck must hold at
      // least four active stacks when the dialog is built. The calls for slots 1 to 3 below need
      // the same.
      SetupWeaponImage(AButtonWeaponImage, 0);
      addComponent(AButtonSlot = new GUIComponentImage(Vector2.Zero));

      // A double-click on a slot frame calls onConfirm, which places the card into _activeSlot. A
      // select press on a hovered slot in HandleInput sets _activeSlot to that slot.
      AButtonSlot.OnActivated = onConfirm;
      AButtonSlot.RequireDoubleClick = true;
      addComponent(AButtonHotkey = new GUIComponentText(Vector2.Zero));
      // The label shows the key string for slot 0. When the mouse is in use, Update picks the
      // frame graphic by whether this text is empty.
      AButtonHotkey.setText(WeaponUI.getKeyString(0));

      addComponent(BButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
      addComponent(BButtonUpgradeOneConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(BButtonUpgradeOneIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(BButtonUpgradeTwoConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(BButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(BButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));

      addComponent(BButtonSlotBack = new GUIComponentImage(Vector2.Zero));
      addComponent(BButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
      SetupWeaponImage(BButtonWeaponImage, 1);
      addComponent(BButtonSlot = new GUIComponentImage(Vector2.Zero));

      BButtonSlot.OnActivated = onConfirm;
      BButtonSlot.RequireDoubleClick = true;
      addComponent(BButtonHotkey = new GUIComponentText(Vector2.Zero));
      BButtonHotkey.setText(WeaponUI.getKeyString(1));

      addComponent(XButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
      addComponent(XButtonUpgradeOneConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(XButtonUpgradeOneIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(XButtonUpgradeTwoConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(XButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(XButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));

      addComponent(XButtonSlotBack = new GUIComponentImage(Vector2.Zero));
      addComponent(XButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
      SetupWeaponImage(XButtonWeaponImage, 2);
      addComponent(XButtonSlot = new GUIComponentImage(Vector2.Zero));

      XButtonSlot.OnActivated = onConfirm;
      XButtonSlot.RequireDoubleClick = true;
      addComponent(XButtonHotkey = new GUIComponentText(Vector2.Zero));
      XButtonHotkey.setText(WeaponUI.getKeyString(2));

      addComponent(YButtonUpgradesBack = new GUIComponentImage(Vector2.Zero));
      addComponent(YButtonUpgradeOneConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(YButtonUpgradeOneIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(YButtonUpgradeTwoConnector = new GUIComponentImage(Vector2.Zero));
      addComponent(YButtonUpgradeTwoIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(YButtonUpgradesFront = new GUIComponentImage(Vector2.Zero));

      addComponent(YButtonSlotBack = new GUIComponentImage(Vector2.Zero));
      addComponent(YButtonWeaponImage = new GUIComponentImage(Vector2.Zero));
      SetupWeaponImage(YButtonWeaponImage, 3);
      addComponent(YButtonSlot = new GUIComponentImage(Vector2.Zero));

      YButtonSlot.OnActivated = onConfirm;
      YButtonSlot.RequireDoubleClick = true;
      addComponent(YButtonHotkey = new GUIComponentText(Vector2.Zero));
      YButtonHotkey.setText(WeaponUI.getKeyString(3));

      addComponent(LeftPassivesBack = new GUIComponentImage(Vector2.Zero));
      addComponent(RightPassivesBack = new GUIComponentImage(Vector2.Zero));

      addComponent(PassiveOneIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(PassiveTwoIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(PassiveThreeIcon = new GUIComponentImage(Vector2.Zero));
      addComponent(PassiveFourIcon = new GUIComponentImage(Vector2.Zero));

      // SetupPassiveImage passes null for indexes past the passive array, so a deck with fewer
      // than four passive places still gets all four icons set up.
      SetupPassiveImage(PassiveOneIcon, 0);
      PassiveOneIcon.OnActivated = onConfirm;
      PassiveOneIcon.RequireDoubleClick = true;
      SetupPassiveImage(PassiveTwoIcon, 1);
      PassiveTwoIcon.OnActivated = onConfirm;
      PassiveTwoIcon.RequireDoubleClick = true;
      SetupPassiveImage(PassiveThreeIcon, 2);
      PassiveThreeIcon.OnActivated = onConfirm;
      PassiveThreeIcon.RequireDoubleClick = true;
      SetupPassiveImage(PassiveFourIcon, 3);
      PassiveFourIcon.OnActivated = onConfirm;
      PassiveFourIcon.RequireDoubleClick = true;

      addComponent(LeftPassivesFront = new GUIComponentImage(Vector2.Zero));
      addComponent(RightPassivesFront = new GUIComponentImage(Vector2.Zero));

      addComponent(SelectedSlotUpgradeGlow = new GUIComponentImage(Vector2.Zero));
      addComponent(SlotFx = new GUIComponentAnimation(Vector2.Zero));
      addComponent(NewSlotHighlight = new GUIComponentAnimation(Vector2.Zero));
      // Starts hidden. CheckSlotHighlight fades it in at most once per dialog.
      NewSlotHighlight.FadeTarget = 0;
      addComponent(MouseOverPreviewHighlight = new GUIComponentAnimation(Vector2.Zero));

      // Confirm starts disabled. Update enables it every frame, gives it the unusable look when
      // CanUseSlot fails, and HandleInput disables it again while no card is selected.
      ConfirmButton = createConfirmButtonOnly(this);
      ConfirmButton.OnActivated = onConfirm;
      ConfirmButton.UnuseableTextColor = new Color(0.24f, 0.46f, 0.45f);
      ConfirmButton.disable();

      CancelButton = createCancelButton(this);
      CancelButton.OnActivated = onCancel;

      // The X button discards the selected slot and also answers to the R key.
      XButton = createButtonX(this);
      XButton.OnActivated = DiscardSlot;
      XButton.UnuseableTextColor = new Color(0.24f, 0.46f, 0.45f);
      XButton.setHotkey(Keys.R);

      // This flag is read before the setFlag call below. On an opening where it was never set
      // earlier, RecycleUnlocked stays false.
      if (ProgressManager.hasFlag(ProgressManager.FlagSet.SCREENS_VIEWED, "HandScreenSlotDialog"))
      {
        RecycleUnlocked = true;
      }

      // On the intro map outside New Game Plus, cancel and discard are hidden until
      // RecycleUnlocked is true. Everywhere else, both are shown and enabled.
      if (World.getMap().isIntro() && !ProgressHelper.InNewGamePlus())
      {
        if (RecycleUnlocked)
        {
          CancelButton.ShowAndEnable();
          XButton.ShowAndEnable();
        }
        else
        {
          CancelButton.HideAndDisable();
          XButton.HideAndDisable();
        }
      }
      else
      {
        CancelButton.ShowAndEnable();
        XButton.ShowAndEnable();
      }

      // setupInfoPanel and Load run only after every component above has been added.
      setupInfoPanel();
      Load("Content\\Game\\GUI\\HandScreenSlotDialog.xml");

      // Records the dialog as viewed, which the check above reads on later openings. The initial
      // info text is shown through the show-once panel call.
      ProgressManager.setFlag(ProgressManager.FlagSet.SCREENS_VIEWED, Data.Name, true);
      displayInfoPanelOnce(GameDataManager.getDisplayName("HandScreenSlotDialog_Info_Initial"), true);

      // The weapon and health HUD stay hidden while the dialog is open. Exit shows them again.
      InGameUI.DrawOverScreens = true;
      InGameUI.m_weaponUI.hide();
      InGameUI.m_healthUI.hide();

      // Registers the hand screen's supply meter parts for drawing with this dialog. Of these,
      // Update advances only SupplyUsedImage and SupplyUsedText.
      AddDrawOnly(_handScreen.SupplyBottom);
      AddDrawOnly(_handScreen.SupplyPips);
      AddDrawOnly(_handScreen.SupplyPipsFill);
      AddDrawOnly(_handScreen.SupplyPipsIncrease);
      AddDrawOnly(_handScreen.SupplyTop);
      AddDrawOnly(_handScreen.SupplyUsedImage);
      AddDrawOnly(_handScreen.SupplyUsedText);

      // Initial selection panel, filled from the card slot. HandleInput overwrites these texts
      // every frame while a card is selected.
      SelectionName.ShowText(GameDataManager.getDisplayName(_cardSlot.TextId));
      SelectionType.ShowText(GameDataManager.getDisplayName(_cardSlot.TypeId));
      SelectionImage.setTexture(_cardSlot.Card.GetIconName());
      SelectionImageCost.setTexture(_cardSlot.CostImage.TextureName);

      // _activeSlot is still 0 here, so the starting confirm text depends on whether active stack
      // 0 already holds a card: replace if it does, place if not. The text changes only while no
      // cannot-equip banner is fading in.
      if (CannotEquipTitleText.FadeTarget <= 0)
      {
        if (_handScreen.Deck.Active[_activeSlot].Count > 0)
        {
          ConfirmButton.setText(GameDataManager.getDisplayName("HandScreenSlot_ReplacePower"));
        }
        else
        {
          ConfirmButton.setText(GameDataManager.getDisplayName("HandScreenSlot_PlacePower"));
        }
      }
    }

    /// <summary>
    /// Shows the three given components when slot indexes an existing passive place. Otherwise it
    /// fades them out over a zero duration, that is at once.
    /// </summary>
    private void SetupPassiveSlot(GUIComponentImage slotBack, GUIComponentImage slotFront, GUIComponentImage connector, int slot)
    {
      if (slot >= 0 && slot < _handScreen.Deck.Passive.Length)
      {
        slotBack.FadeTarget = 1;
        slotFront.FadeTarget = 1;
        connector.FadeTarget = 1;
      }
      else
      {
        slotBack.fadeOutOverDuration(0);
        slotFront.fadeOutOverDuration(0);
        connector.fadeOutOverDuration(0);
      }
    }

    /// <summary>
    /// Hands the weapon UI's passive image setup the passive card in this slot. It passes null when
    /// slot is outside Deck.Passive or the place is empty.
    /// </summary>
    private void SetupPassiveImage(GUIComponentImage image, int slot)
    {
      Card passive = null;
      if (slot >= 0 && slot < _handScreen.Deck.Passive.Length)
        passive = _handScreen.Deck.Passive[slot];

      InGameUI.m_weaponUI.SetupPassiveImage(passive, image, slot);
    }

    /// <summary>
    /// Uses the stack's first card (the base card), or null for an empty stack. Slot must index an
    /// existing active stack.
    /// </summary>
    private void SetupWeaponImage(GUIComponentImage image, int slot)
    {
      Card weapon = null;

      if (_handScreen.Deck.Active[slot].Count > 0)
        weapon = _handScreen.Deck.Active[slot][0];

      InGameUI.m_weaponUI.SetupWeaponImage(weapon, image, null, null, null, slot);
    }

    /// <summary>
    /// Per-frame refresh of the slot visuals. It asks CanUseSlot about the selected slot to set the
    /// cannot-equip banner and the confirm look. It fades every stack and passive icon, then
    /// re-shows them from the deck. It also marks locked places, updates the discard button and
    /// glows, and picks slot graphics for mouse or controller.
    /// </summary>
    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
      base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
      int maxActiveSlotSize = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE);
      int maxPassiveSlotSize = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE);

      int selectedCost = 0;
      if(_cardSlot.Card != null)
      {
        selectedCost = _cardSlot.Card.GetCost();
      }

      int currCost = 0;
      int passiveSlot;
      // A slot above 3 is a passive. Its index is the slot minus the active count; for example,
      // with 4 active places, slot 6 reads Passive[2].
      if (_activeSlot > 3)
      {
        passiveSlot = _activeSlot - maxActiveSlotSize;
        Card slottedCard = _handScreen.Deck.Passive[passiveSlot];
        if (slottedCard != null)
        {
          currCost = slottedCard.GetCost();
        }
      }

      // The result sets only the banner and the confirm button's look. Confirm stays enabled, and
      // onConfirm checks again through attemptPurchase.
      Card.SlotResult result = _handScreen.CanUseSlot(_cardSlot, _activeSlot);
      ConfirmButton.enable();
      ConfirmButton.UnuseableAppearance = false;
      // Supply, duplicate-upgrade and duplicate-passive failures each post a flashing titled
      // banner. The description is faded out here, and HandleInput may fill it with the card's
      // text.
      if (result == Card.SlotResult.NOT_ENOUGH_SUPPLY)
      {
        CannotEquipTitleText.ShowText(GameDataManager.getDisplayName("HandScreenSlotDialog_CannotEquip_CapacityFull"));
        CannotEquipTitleText.DefaultFlash();
        CannotEquipTitleIcon.FadeTarget = 1;
        CannotEquipDescription.FadeTarget = 0;
        ConfirmButton.UnuseableAppearance = true;
      }
      else if (result == Card.SlotResult.DUPLICATE_UPGRADE)
      {
        CannotEquipTitleText.ShowText(GameDataManager.getDisplayName("HandScreenSlotDialog_CannotEquip_DuplicateUpgrade"));
        CannotEquipTitleText.DefaultFlash();
        CannotEquipTitleIcon.FadeTarget = 1;
        CannotEquipDescription.FadeTarget = 0;
        ConfirmButton.UnuseableAppearance = true;
      }
      else if (result == Card.SlotResult.DUPLICATE_PASSIVE)
      {
        CannotEquipTitleText.ShowText(GameDataManager.getDisplayName("HandScreenSlotDialog_CannotEquip_DuplicatePassive"));
        CannotEquipTitleText.DefaultFlash();
        CannotEquipTitleIcon.FadeTarget = 1;
        CannotEquipDescription.FadeTarget = 0;
        ConfirmButton.UnuseableAppearance = true;
      }
      else if (result == Card.SlotResult.HIT_UPGRADE_LIMIT)
      {
        ConfirmButton.UnuseableAppearance = true;
      }
      else if (result == Card.SlotResult.SLOT_OCCUPIED)
      {
        ConfirmButton.UnuseableAppearance = true;
      }
      else
      {
        CannotEquipTitleText.FadeTarget = 0;
        CannotEquipTitleIcon.FadeTarget = 0;
        CannotEquipDescription.FadeTarget = 0;
      }

      // Every stack icon is faded first and re-shown below from the deck. An icon whose card has
      // left the stack therefore disappears on the next frame.
      AButtonWeaponImage.FadeTarget = 0;

      BButtonWeaponImage.FadeTarget = 0;

      XButtonWeaponImage.FadeTarget = 0;

      YButtonWeaponImage.FadeTarget = 0;

      AButtonUpgradeOneIcon.FadeTarget = 0;
      AButtonUpgradeTwoIcon.FadeTarget = 0;
      BButtonUpgradeOneIcon.FadeTarget = 0;
      BButtonUpgradeTwoIcon.FadeTarget = 0;
      XButtonUpgradeOneIcon.FadeTarget = 0;
      XButtonUpgradeTwoIcon.FadeTarget = 0;
      YButtonUpgradeOneIcon.FadeTarget = 0;
      YButtonUpgradeTwoIcon.FadeTarget = 0;

      // A hovered passive icon is left alone, so the hover preview HandleInput shows on it is not
      // faded out.
      if (_mouseOverSlot != 4)
        PassiveOneIcon.FadeTarget = 0;
      if (_mouseOverSlot != 5)
        PassiveTwoIcon.FadeTarget = 0;
      if (_mouseOverSlot != 6)
        PassiveThreeIcon.FadeTarget = 0;
      if (_mouseOverSlot != 7)
        PassiveFourIcon.FadeTarget = 0;

      // The loop bound reads MAX_ACTIVE_SIZE on every pass. The per-slot branches cover only slots
      // 0 to 3.
      for (int i = 0; i < ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE); i++)
      {
        List<Card> cardStack = _handScreen.Deck.Active[i];

        // With no card passed, the limit is the slot's base capacity. At 1 or less, the second
        // upgrade place can never fill, so it shows the alternate graphic at scale 1.
        int upgradeLimit = Card.CalcUpgardeLimit(null, i);
        if (upgradeLimit <= 1)
        {
          // There's only room for 1 card, so the second slot on this stack will never show.
          if (i == 0)
          {
            AButtonUpgradeTwoIcon.FadeTarget = 1;
            AButtonUpgradeTwoIcon.setScale(1f);
            AButtonUpgradeTwoIcon.setTexture(AButtonUpgradeTwoIcon.Data.AlternateGraphic);
          }
          else if (i == 1)
          {
            BButtonUpgradeTwoIcon.FadeTarget = 1;
            BButtonUpgradeTwoIcon.setScale(1f);
            // Slots 1–3 use slot 0's AlternateGraphic here and slot 0's Data.Scale below, so a
            // single set of these values applies to all four upgrade-two icons.
            BButtonUpgradeTwoIcon.setTexture(AButtonUpgradeTwoIcon.Data.AlternateGraphic);
          }
          else if (i == 2)
          {
            XButtonUpgradeTwoIcon.FadeTarget = 1;
            XButtonUpgradeTwoIcon.setScale(1f);
            XButtonUpgradeTwoIcon.setTexture(AButtonUpgradeTwoIcon.Data.AlternateGraphic);
          }
          else if (i == 3)
          {
            YButtonUpgradeTwoIcon.FadeTarget = 1;
            YButtonUpgradeTwoIcon.setScale(1f);
            YButtonUpgradeTwoIcon.setTexture(AButtonUpgradeTwoIcon.Data.AlternateGraphic);
          }
        }
        else if (cardStack.Count <= 1)
        {
          if (i == 0)
          {
            CheckSlotHighlight(AButtonUpgradeTwoIcon, "AButtonUpgradeTwoIcon");
          }
          else if (i == 1)
          {
            CheckSlotHighlight(BButtonUpgradeTwoIcon, "BButtonUpgradeTwoIcon");
          }
          else if (i == 2)
          {
            CheckSlotHighlight(XButtonUpgradeTwoIcon, "XButtonUpgradeTwoIcon");
          }
          else if (i == 3)
          {
            CheckSlotHighlight(YButtonUpgradeTwoIcon, "YButtonUpgradeTwoIcon");
          }
        }

        // IndexOf gives the card's position in its stack. Position 0 lights the base weapon image,
        // and 1 and 2 fill the first and second upgrade icons with the card's icon. Later
        // positions draw nothing.
        foreach (Card card in cardStack)
        {
          int cardIndex = cardStack.IndexOf(card);

          if(cardIndex == 0)
          {
            if (i == 0)
            {
              AButtonWeaponImage.FadeTarget = 1;
            }
            else if (i == 1)
            {
              BButtonWeaponImage.FadeTarget = 1;
            }
            else if (i == 2)
            {
              XButtonWeaponImage.FadeTarget = 1;
            }
            else if (i == 3)
            {
              YButtonWeaponImage.FadeTarget = 1;
            }
          }
          else if (cardIndex == 1)
          {
            if (i == 0)
            {
              AButtonUpgradeOneIcon.FadeTarget = 1;
              AButtonUpgradeOneIcon.setTexture(card.GetIconName());
            }
            else if (i == 1)
            {
              BButtonUpgradeOneIcon.FadeTarget = 1;
              BButtonUpgradeOneIcon.setTexture(card.GetIconName());
            }
            else if (i == 2)
            {
              XButtonUpgradeOneIcon.FadeTarget = 1;
              XButtonUpgradeOneIcon.setTexture(card.GetIconName());
            }
            else if (i == 3)
            {
              YButtonUpgradeOneIcon.FadeTarget = 1;
              YButtonUpgradeOneIcon.setTexture(card.GetIconName());
            }
          }
          else if (cardIndex == 2)
          {
            if (i == 0)
            {
              AButtonUpgradeTwoIcon.FadeTarget = 1;
              // Restores the data scale, replacing the scale 1 used for the locked graphic.
              AButtonUpgradeTwoIcon.setScale(AButtonUpgradeTwoIcon.Data.Scale);
              AButtonUpgradeTwoIcon.setTexture(card.GetIconName());
            }
            else if (i == 1)
            {
              BButtonUpgradeTwoIcon.FadeTarget = 1;
              BButtonUpgradeTwoIcon.setScale(AButtonUpgradeTwoIcon.Data.Scale);
              BButtonUpgradeTwoIcon.setTexture(card.GetIconName());
            }
            else if (i == 2)
            {
              XButtonUpgradeTwoIcon.FadeTarget = 1;
              XButtonUpgradeTwoIcon.setScale(AButtonUpgradeTwoIcon.Data.Scale);
              XButtonUpgradeTwoIcon.setTexture(card.GetIconName());
            }
            else if (i == 3)
            {
              YButtonUpgradeTwoIcon.FadeTarget = 1;
              YButtonUpgradeTwoIcon.setScale(AButtonUpgradeTwoIcon.Data.Scale);
              YButtonUpgradeTwoIcon.setTexture(card.GetIconName());
            }
          }
        }
      }

      // Occupied passive places show their icon. An empty one is offered to CheckSlotHighlight.
      for (int i = 0; i < ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE); i++)
      {
        Card passive = _handScreen.Deck.Passive[i];

        if (passive != null)
        {
          if (i == 0)
            PassiveOneIcon.FadeTarget = 1;
          else if (i == 1)
            PassiveTwoIcon.FadeTarget = 1;
          else if (i == 2)
            PassiveThreeIcon.FadeTarget = 1;
          else if (i == 3)
            PassiveFourIcon.FadeTarget = 1;
        }
        else
        {
          if (i == 0)
          {
            CheckSlotHighlight(PassiveOneIcon, "PassiveOneIcon");
          }
          else if (i == 1)
          {
            CheckSlotHighlight(PassiveTwoIcon, "PassiveTwoIcon");
          }
          else if (i == 2)
          {
            CheckSlotHighlight(PassiveThreeIcon, "PassiveThreeIcon");
          }
          else if (i == 3)
          {
            CheckSlotHighlight(PassiveFourIcon, "PassiveFourIcon");
          }
        }
      }

      // If we have less than 4, use the default graphics.
      for (int i = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE); i < 4; i++)
      {
        // For example, with MAX_PASSIVE_SIZE 2, i runs 2 and 3. PassiveThreeIcon and
        // PassiveFourIcon then become locked placeholders at scale 1 with their alternate graphic.
        if (i == 0)
        {
          PassiveOneIcon.FadeTarget = 1;
          PassiveOneIcon.ScaleTarget = 1;
          PassiveOneIcon.setScale(1);
          PassiveOneIcon.setTexture(PassiveOneIcon.Data.AlternateGraphic);
        }
        else if (i == 1)
        {
          PassiveTwoIcon.FadeTarget = 1;
          PassiveTwoIcon.ScaleTarget = 1;
          PassiveTwoIcon.setScale(1);
          PassiveTwoIcon.setTexture(PassiveTwoIcon.Data.AlternateGraphic);
        }
        else if (i == 2)
        {
          PassiveThreeIcon.FadeTarget = 1;
          PassiveThreeIcon.ScaleTarget = 1;
          PassiveThreeIcon.setScale(1);
          PassiveThreeIcon.setTexture(PassiveThreeIcon.Data.AlternateGraphic);
        }
        else if (i == 3)
        {
          PassiveFourIcon.FadeTarget = 1;
          PassiveFourIcon.ScaleTarget = 1;
          PassiveFourIcon.setScale(1);
          PassiveFourIcon.setTexture(PassiveFourIcon.Data.AlternateGraphic);
        }
      }

      // Stack of the selected active slot, or null when a passive slot is selected. It is used for
      // the discard check and the glows.
      List<Card> cardStackSlotted = null;
      if (_activeSlot >= 0 && _activeSlot < maxActiveSlotSize)
        cardStackSlotted = _handScreen.Deck.Active[_activeSlot];

      // While recycling is locked, Update leaves the discard button as the constructor set it.
      if (RecycleUnlocked)
      {
        if (ShouldShowDiscardButton(cardStackSlotted))
        {
          // The button switches to its alternate text when HandScreen.WillOverLoadOnUninstall
          // reports true.
          if (HandScreen.WillOverLoadOnUninstall())
          {
            XButton.UseAlternateText();
          }
          else
          {
            XButton.UseDefaultText();
          }

          XButton.ShowAndEnable();
        }
        else
        {
          XButton.disable();
        }
      }

      SelectedSlotGlow.FadeTarget = 0;
      SelectedSlotUpgradeGlow.FadeTarget = 0;

      // With no card to place, flashing stops on every component except the cancel button, and the
      // new-slot highlight is hidden.
      if (_cardSlot.Card == null)
      {
        foreach (GUIComponent component in m_components)
        {
          if (component != CancelButton)
          {
            component.stopFlashing();
            NewSlotHighlight.FadeTarget = 0;
          }
        }
      }
      else
      {
        // The glows appear only when a card is being placed onto an active stack that already
        // holds cards.
        if (cardStackSlotted != null && cardStackSlotted.Count > 0)
        {
          if (_activeSlot <= 3)
          {
            SelectedSlotGlow.FadeTarget = 1;
            SelectedSlotUpgradeGlow.FadeTarget = 1;
          }
        }
      }


      // With the mouse, a frame whose hotkey label is empty uses its tertiary graphic, otherwise
      // its alternate graphic, and the labels are shown. With a controller, the matching attack
      // control's default button picks the default graphic (tertiary without one), and the labels
      // are hidden.
      if (ConfigOptions.UseMouse)
      {
        if (!AButtonHotkey.HasText())
        {
          AButtonSlot.UseTertiaryGraphic();
        }
        else
        {
          AButtonSlot.UseAlternateGraphic();
        }

        if (!BButtonHotkey.HasText())
        {
          BButtonSlot.UseTertiaryGraphic();
        }
        else
        {
          BButtonSlot.UseAlternateGraphic();
        }

        if (!XButtonHotkey.HasText())
        {
          XButtonSlot.UseTertiaryGraphic();
        }
        else
        {
          XButtonSlot.UseAlternateGraphic();
        }

        if (!YButtonHotkey.HasText())
        {
          YButtonSlot.UseTertiaryGraphic();
        }
        else
        {
          YButtonSlot.UseAlternateGraphic();
        }

        AButtonHotkey.show();
        BButtonHotkey.show();
        XButtonHotkey.show();
        YButtonHotkey.show();
      }
      else
      {
        if (FENRELIX.Code.GUI.Input.Controls.PrimaryAttack.HasDefaultButton())
        {
          AButtonSlot.UseDefaultGraphic();
        }
        else
        {
          AButtonSlot.UseTertiaryGraphic();
        }

        if (FENRELIX.Code.GUI.Input.Controls.SecondaryAttack.HasDefaultButton())
        {
          BButtonSlot.UseDefaultGraphic();
        }
        else
        {
          BButtonSlot.UseTertiaryGraphic();
        }

        if (FENRELIX.Code.GUI.Input.Controls.ThirdAttack.HasDefaultButton())
        {
          XButtonSlot.UseDefaultGraphic();
        }
        else
        {
          XButtonSlot.UseTertiaryGraphic();
        }

        if (FENRELIX.Code.GUI.Input.Controls.FourthAttack.HasDefaultButton())
        {
          YButtonSlot.UseDefaultGraphic();
        }
        else
        {
          YButtonSlot.UseTertiaryGraphic();
        }

        AButtonHotkey.hide();
        BButtonHotkey.hide();
        XButtonHotkey.hide();
        YButtonHotkey.hide();
      }

      // Only these two supply components are updated by this dialog. They are the ones onConfirm
      // flashes for one cycle on a supply failure.
      _handScreen.SupplyUsedImage.Update(gameTime);
      _handScreen.SupplyUsedText.Update(gameTime);
    }

    /// <summary>Display the components that make up this new highlight effect on the next unseen slot.</summary>
    private void CheckSlotHighlight(GUIComponent component, string name)
    {
      // Three guards apply: one highlight per dialog, none while the info panel is visible, and
      // only for names not yet in UPGRADES_VIEWED.
      if (_shownHighlight)
        return;

      if (InfoText != null && InfoText.FadeOpacity > 0)
        return;

      if (!ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_VIEWED, name))
      {
        NewSlotHighlight.setLocation(component.getLocation());
        NewSlotHighlight.setAnimation(NewSlotHighlight.Data.Graphic);
        NewSlotHighlight.FadeTarget = 1;
        // The name is the component's property name. Once its flag is set, later checks skip it,
        // so each place is highlighted at most once while the flag holds.
        ProgressManager.setFlag(ProgressManager.FlagSet.UPGRADES_VIEWED, name, true);
        _shownHighlight = true;

        // Passive places get the alternate help text; all others get the main help text.
        if (name.Contains("Passive"))
        {
          displayInfoPanel(GameDataManager.getDisplayName(NewSlotHighlight.Data.AlternateHelpTextId), true, 0f);
          return;
        }

        displayInfoPanel(GameDataManager.getDisplayName(NewSlotHighlight.Data.HelpTextId), true, 0f);
      }
    }

    /// <summary>
    /// Discard is offered only when recycling is allowed, a card is being placed, and the selected
    /// slot is occupied. Occupied means a non-empty active stack, or a passive at _activeSlot minus
    /// the active array length. For example, slot 6 with four stacks reads Passive[2].
    /// </summary>
    private bool ShouldShowDiscardButton(List<Card> activeCardStack)
    {
      if (!HandScreen.CanRecycle())
      {
        return false;
      }

      if (_cardSlot.Card == null)
      {
        return false;
      }
      
      if ((activeCardStack != null && activeCardStack.Count > 0) || (_activeSlot > 3 && _handScreen.Deck.Passive[_activeSlot - _handScreen.Deck.Active.Length] != null))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Writes "used / limit label", where used leaves out the base card: a weapon with one upgrade
    /// gives 1. cardStack must be non-empty, since cardStack[0] is passed to CalcUpgardeLimit.
    /// </summary>
    private void SetupUpgradeText(GUIComponentText text, List<Card> cardStack, int slot)
    {
      text.FadeTarget = 1;
      text.setNumber(cardStack.Count - 1);
      text.addText(" / ");
      text.addNumber(Card.CalcUpgardeLimit(cardStack[0], slot));
      text.addText(" ");
      text.addText(GameDataManager.getDisplayName("HandScreenSlotDialog_NumUpgrades"));
    }

    public void UpdateReticle(Vector2 location, int slot, Card card)
    {
      // Vector2.Zero, which getSlotLocation returns for a slot with no image, or a missing card
      // hides all eight pieces.
      if (location == Vector2.Zero || card == null)
      {
        SelectionReticleTL.FadeTarget = 0;
        SelectionReticleTM.FadeTarget = 0;
        SelectionReticleTR.FadeTarget = 0;
        SelectionReticleML.FadeTarget = 0;
        SelectionReticleMR.FadeTarget = 0;
        SelectionReticleBL.FadeTarget = 0;
        SelectionReticleBM.FadeTarget = 0;
        SelectionReticleBR.FadeTarget = 0;
      }
      else
      {
        SelectionReticleTL.FadeTarget = 1;
        SelectionReticleTM.FadeTarget = 1;
        SelectionReticleTR.FadeTarget = 1;
        SelectionReticleML.FadeTarget = 1;
        SelectionReticleMR.FadeTarget = 1;
        SelectionReticleBL.FadeTarget = 1;
        SelectionReticleBM.FadeTarget = 1;
        SelectionReticleBR.FadeTarget = 1;

        Vector2 shift = Vector2.Zero;
        Vector2 lowerLocationFactor = Vector2.One;

        // Passive slots scale each piece's offset by 0.65 horizontally and 0.45 vertically, so
        // (40, 30) becomes (26, 13.5). Active slots keep full offsets but move the whole reticle
        // down by ML's OffsetY.
        if (slot >= 4)
        {
          lowerLocationFactor.X = 0.65f;
          lowerLocationFactor.Y = 0.45f;
        }
        else
        {
          shift = new Vector2(0.0f, SelectionReticleML.Data.OffsetY);
        }

        location += shift;

        SelectionReticleTL.MoveTarget = location + SelectionReticleTL.Data.GetOffset() * lowerLocationFactor;
        SelectionReticleTM.MoveTarget = location + SelectionReticleTM.Data.GetOffset() * lowerLocationFactor;
        SelectionReticleTR.MoveTarget = location + SelectionReticleTR.Data.GetOffset() * lowerLocationFactor;
        // ML takes only its X offset. Its Y offset is used only as the active-slot shift above.
        SelectionReticleML.MoveTarget = location + new Vector2(SelectionReticleML.Data.OffsetX, 0.0f)  * lowerLocationFactor;
        SelectionReticleMR.MoveTarget = location + SelectionReticleMR.Data.GetOffset() * lowerLocationFactor;
        SelectionReticleBL.MoveTarget = location + SelectionReticleBL.Data.GetOffset() * lowerLocationFactor;
        SelectionReticleBM.MoveTarget = location + SelectionReticleBM.Data.GetOffset() * lowerLocationFactor;
        SelectionReticleBR.MoveTarget = location + SelectionReticleBR.Data.GetOffset() * lowerLocationFactor;
      }
    }

    public void UpdateReticleState(bool full)
    {
      // Forces the red state when the card's cost would overfill the supply. For example, 5 filled
      // pips plus cost 3 against 7 pips gives 8 > 7.
      if (_cardSlot.Card != null && _handScreen.SupplyPipsFill.NumImages + _cardSlot.Card.GetCost() > _handScreen.SupplyPips.NumImages)
      {
        full = true;
      }
      
      string suffix = string.Empty;
      if (full)
      {
        // The red textures are the data graphic names with "_Red" appended, so a red variant must
        // exist for each piece.
        suffix = "_Red";
        SelectionReticleTL.setTexture(SelectionReticleTL.Data.Graphic + suffix);
        SelectionReticleTM.setTexture(SelectionReticleTM.Data.Graphic + suffix);
        SelectionReticleTR.setTexture(SelectionReticleTR.Data.Graphic + suffix);
        SelectionReticleML.setTexture(SelectionReticleML.Data.Graphic + suffix);
        SelectionReticleMR.setTexture(SelectionReticleMR.Data.Graphic + suffix);
        SelectionReticleBL.setTexture(SelectionReticleBL.Data.Graphic + suffix);
        SelectionReticleBM.setTexture(SelectionReticleBM.Data.Graphic + suffix);
        SelectionReticleBR.setTexture(SelectionReticleBR.Data.Graphic + suffix);
      }
      else
      {
        SelectionReticleTL.setTexture(SelectionReticleTL.Data.Graphic);
        SelectionReticleTM.setTexture(SelectionReticleTM.Data.Graphic);
        SelectionReticleTR.setTexture(SelectionReticleTR.Data.Graphic);
        SelectionReticleML.setTexture(SelectionReticleML.Data.Graphic);
        SelectionReticleMR.setTexture(SelectionReticleMR.Data.Graphic);
        SelectionReticleBL.setTexture(SelectionReticleBL.Data.Graphic);
        SelectionReticleBM.setTexture(SelectionReticleBM.Data.Graphic);
        SelectionReticleBR.setTexture(SelectionReticleBR.Data.Graphic);
      }
    }

    /// <summary>
    /// Runs every frame. It places the slot highlight, hover preview and reticle. Then, if the info
    /// panel lets the input through, it moves the selection, plays a sound on change, and rebuilds
    /// the descriptions, previews and banners for the selected slot.
    /// </summary>
    public override void HandleInput(InputHandler input)
    {
      Vector2 slotHighlightOffset = SlotUpperHighlight.Data.GetOffset();
      Vector2 slotUpperHighlightLocation = getSlotLocation(_activeSlot);

      // A zero location means the selected slot maps to no image (a slot outside 0–7).
      if (slotUpperHighlightLocation == Vector2.Zero)
      {
        SlotUpperHighlight.FadeTarget = 0;
      }
      else
      {

        Vector2 slotUpperHighlightTarget = slotUpperHighlightLocation;
        bool mouseOverPreviewShown = false;

        // The hover preview needs all of these: the mouse in use, a card in hand, a hovered slot
        // other than the selected one and below the deck's total slot count, and a SUCCESS result
        // from CanUseSlot.
        if (ConfigOptions.UseMouse && _mouseOverSlot >= 0 && _cardSlot.Card != null && _mouseOverSlot != _activeSlot && _mouseOverSlot < _handScreen.Deck.Active.Length + _handScreen.Deck.Passive.Length)
        {
          Card.SlotResult result = _handScreen.CanUseSlot(_cardSlot, _mouseOverSlot);
          if (result == Card.SlotResult.SUCCESS)
          {
            int upgradeSlot = -1;
            // On an active stack, the preview goes to the next free place. count - 1 is
            // GetSlotImage's upgrade index: a weapon-only stack (count 1) gives 0, the first
            // upgrade icon, and an empty stack gives -1, the weapon image.
            if (_mouseOverSlot <= 3)
            {
              upgradeSlot = _handScreen.Deck.Active[_mouseOverSlot].Count - 1;
            }

            GUIComponentImage slotImage = GetSlotImage(_mouseOverSlot, upgradeSlot);
            if (slotImage != null)
            {
              slotImage.ShowTexture(_cardSlot.Card.GetIconName());
              slotImage.continueFlashing(new Color(0, 0.4f, 0.4f), 1.0f);
              slotImage.setFlashRange(0.4f, 0.7f);
              slotImage.SyncFlashTiming(ActiveDescriptionTitle);

              if (_mouseOverSlot >= 4)
              {
                slotImage.ScaleTarget = 1.0f;
              }

              MouseOverPreviewHighlight.PlayAlternateAnimation();
              MouseOverPreviewHighlight.setLocation(slotImage.getLocation());
              mouseOverPreviewShown = true;

              // The highlight scale follows the target: 0.86 for an upgrade icon, 1.78 for a
              // weapon image and 1.0 for a passive icon.
              if (upgradeSlot >= 0)
              {
                MouseOverPreviewHighlight.setScale(0.86f);
              }
              else if (_mouseOverSlot <= 3)
              {
                MouseOverPreviewHighlight.setScale(1.78f);
              }
              else
              {
                MouseOverPreviewHighlight.setScale(1.0f);
              }
            }
          }
        }

        if (!mouseOverPreviewShown)
        {
          MouseOverPreviewHighlight.cancelAnimation();
        }

        SlotUpperHighlight.MoveTarget = slotUpperHighlightTarget + slotHighlightOffset;
        SlotUpperHighlight.FadeTarget = 1;
      }

      // The reticle is updated before the info-panel check, so it follows the selected slot even
      // when the panel takes the input.
      UpdateReticle(slotUpperHighlightLocation, _activeSlot, _cardSlot.Card);

      // When this returns false, the rest of the frame's input work is skipped, including the
      // description rebuild below.
      if (!HandleInfoPanelInput(input))
        return;

      base.HandleInput(input);

      int maxActiveSlotSize = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_ACTIVE_SIZE);
      int maxPassiveSlotSize = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE);

      int currentSlot = _activeSlot;

      // Left and right walk an order that puts the passives around the actives. 4 and then 5 are
      // inserted at the front and 6 and 7 appended, so with four passives the order is 5, 4, 0, 1,
      // 2, 3, 6, 7.
      List<int> slotOrder = new List<int>() { 0, 1, 2, 3 };

      if (maxPassiveSlotSize >= 1)
      {
        slotOrder.Insert(0, 4);
      }

      if (maxPassiveSlotSize >= 2)
      {
        slotOrder.Insert(0, 5);
      }

      if (maxPassiveSlotSize >= 3)
      {
        slotOrder.Add(6);
      }
      if (maxPassiveSlotSize >= 4)
      {
        slotOrder.Add(7);
      }

      // A slot missing from the order gives -1, so a right press then moves to the order's first
      // entry.
      int slotIndex = slotOrder.IndexOf(_activeSlot);

      // Navigation needs a card to place and at least 0.1 s since the last selection change.
      if (_cardSlot.Card != null && ScreenManager.isTimePast(m_lastSelectionTime + 0.1f))
      {
        // Handle input to scroll the active slot.
        if (input.wasRightPressed() == true)
        {
          // For example, with two passives the order is 5, 4, 0, 1, 2, 3. Right from slot 3 moves
          // from index 5 to 6, which wraps to index 0, slot 5.
          slotIndex++;
          slotIndex = Functions.wrap(slotIndex, 0, slotOrder.Count - 1);
          _activeSlot = slotOrder[slotIndex];
          m_lastSelectionTime = ScreenManager.getElapsedTime();
        }
        else if (input.wasLeftPressed() == true)
        {
          slotIndex--;
          slotIndex = Functions.wrap(slotIndex, 0, slotOrder.Count - 1);
          _activeSlot = slotOrder[slotIndex];
          m_lastSelectionTime = ScreenManager.getElapsedTime();
        }

        // Up and down swap within the passive pairs 4/5 and 6/7. On an active slot they change
        // nothing but still reset the delay timer.
        if (input.wasUpPressed() == true)
        {
          // If we are on a passive slot flip to the other of the passive slots.
          if (_activeSlot == 4)
          {
            _activeSlot = 5;
          }
          else if (_activeSlot == 5)
          {
            _activeSlot = 4;
          }
          else if (_activeSlot == 6)
          {
            _activeSlot = 7;
          }
          else if (_activeSlot == 7)
          {
            _activeSlot = 6;
          }

          m_lastSelectionTime = ScreenManager.getElapsedTime();
        }
        else if (input.wasDownPressed() == true)
        {
          if (_activeSlot == 4)
          {
            _activeSlot = 5;
          }
          else if (_activeSlot == 5)
          {
            _activeSlot = 4;
          }
          else if (_activeSlot == 6)
          {
            _activeSlot = 7;
          }
          else if (_activeSlot == 7)
          {
            _activeSlot = 6;
          }

          m_lastSelectionTime = ScreenManager.getElapsedTime();
        }

        // Hover is worked out again each frame, and only the first hit in this order counts. A
        // select press while hovering also selects that slot.
        _mouseOverSlot = -1;
        if (ConfigOptions.UseMouse)
        {
          if (AButtonSlot.isUnderCursor())
          {
            _mouseOverSlot = 0;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
          else if (BButtonSlot.isUnderCursor())
          {
            _mouseOverSlot = 1;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
          else if (XButtonSlot.isUnderCursor())
          {
            _mouseOverSlot = 2;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
          else if (YButtonSlot.isUnderCursor())
          {
            _mouseOverSlot = 3;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
          else if (PassiveOneIcon.isUnderCursor())
          {
            _mouseOverSlot = 4;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
          else if (PassiveTwoIcon.isUnderCursor())
          {
            _mouseOverSlot = 5;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
          else if (PassiveThreeIcon.isUnderCursor())
          {
            _mouseOverSlot = 6;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
          else if (PassiveFourIcon.isUnderCursor())
          {
            _mouseOverSlot = 7;
            if (input.wasSelectPressed())
            {
              _activeSlot = _mouseOverSlot;
            }
          }
        }

        // Keeps the selection among the unlocked places, for example 0..5 with four active and two
        // passive places.
        _activeSlot = Functions.wrap(_activeSlot, 0, maxActiveSlotSize + maxPassiveSlotSize - 1);
      }
      else
      {
        // Without a card, only the selection name and description are shown.
        SelectionName.FadeTarget = 1;
        SelectionType.FadeTarget = 0;

        SelectionDescription.FadeTarget = 1;
      }

      if (_activeSlot != currentSlot)
      {
        // The sound plays for any change this frame, whether from keys, stick or mouse.
        AudioManager.PlayCue(Data.SelectionSound);
      }

      // Every description panel starts hidden each frame and is shown again below by ShowText for
      // whatever applies.
      ActiveDescriptionTitle.FadeTarget = 0;
      ActiveDescription.FadeTarget = 0;

      UpgradeOneDescriptionTitle.FadeTarget = 0;
      UpgradeOneDescription.FadeTarget = 0;

      UpgradeTwoDescriptionTitle.FadeTarget = 0;
      UpgradeTwoDescription.FadeTarget = 0;

      // The upgrade-two title uses the locked text id when the slot's base limit is below 2. Both
      // titles take their ids from UpgradeOneDescriptionTitle's data.
      int upgradeLimit = Card.CalcUpgardeLimit(null, _activeSlot);
      UpgradeOneDescriptionTitle.ShowText(GameDataManager.getDisplayName(UpgradeOneDescriptionTitle.Data.HelpTextId));
      if (upgradeLimit >= 2)
      {
        UpgradeTwoDescriptionTitle.ShowText(GameDataManager.getDisplayName(UpgradeOneDescriptionTitle.Data.HelpTextId));
      }
      else
      {
        UpgradeTwoDescriptionTitle.ShowText(GameDataManager.getDisplayName(UpgradeOneDescriptionTitle.Data.AlternateHelpTextId));
      }

      // Show the info about what each slot currently contains.
      Weapon defaultWeapon = PlayerManager.getFirstPlayerUnit().getDefaultWeapon((Weapon.SlotType)_activeSlot);
      if (defaultWeapon != null)
      {
        List<Card> activeCardStack = null;
        if (_activeSlot >= 0 && _activeSlot < maxActiveSlotSize)
          activeCardStack = _handScreen.Deck.Active[_activeSlot];

        if (activeCardStack != null)
        {
          // Describes what the stack already holds. The base card goes in the active panel.
          // Upgrades at positions 1 and 2 go in the upgrade panels, with the weapon's name as the
          // first parameter.
          foreach (Card card in activeCardStack)
          {
            int cardIndex = activeCardStack.IndexOf(card);

            if (cardIndex == 0)
            {
              ActiveDescriptionTitle.ShowText(GameDataManager.getDisplayName(card.Name));
              ActiveDescription.ShowText(GameDataManager.GetAdditionalDescription(card.Name));
              ActiveIcon.UseDefaultGraphic();
              UpgradeOneIcon.FadeTarget = 1;
              UpgradeTwoIcon.FadeTarget = 1;
            }
            else if (cardIndex == 1)
            {
              UpgradeData upgradeData = defaultWeapon.getUpgradeData(card.Name);
              if (upgradeData != null)
              {
                UpgradeOneDescriptionTitle.ShowText(GameDataManager.getDisplayName(card.Name));
                UpgradeOneDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
                UpgradeOneDescription.AddFirstParam(GameDataManager.getDisplayName(defaultWeapon.getName()));
              }
            }
            else if (cardIndex == 2)
            {
              UpgradeData upgradeData = defaultWeapon.getUpgradeData(card.Name);
              if (upgradeData != null)
              {
                UpgradeTwoDescriptionTitle.ShowText(GameDataManager.getDisplayName(card.Name));
                UpgradeTwoDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
                UpgradeTwoDescription.AddFirstParam(GameDataManager.getDisplayName(defaultWeapon.getName()));
              }
            }
          }
        }
      }

      // For a passive slot, for example slot 5 with four active places (index 1), the upgrade
      // titles are hidden. An occupied passive's description, from the owner unit's upgrade data,
      // fills the active panel.
      int passiveSlot = _activeSlot - maxActiveSlotSize;
      if (passiveSlot >= 0 && passiveSlot < maxPassiveSlotSize)
      {
        UpgradeOneDescriptionTitle.FadeTarget = 0;
        UpgradeTwoDescriptionTitle.FadeTarget = 0;
        Card passive = _handScreen.Deck.Passive[passiveSlot];
        if (passive != null)
        {
          UpgradeData upgradeData = _handScreen.Deck.Owner.getUnit().getUpgradeData(passive.Name);
          if (upgradeData != null)
          {
            ActiveDescriptionTitle.ShowText(GameDataManager.getDisplayName(passive.Name));
            ActiveDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
            ActiveDescription.stopFlashing();
            ActiveDescriptionTitle.stopFlashing();
            ActiveIcon.UseAlternateGraphic();
            UpgradeOneIcon.FadeTarget = 0;
            UpgradeTwoIcon.FadeTarget = 0;
          }
        }
      }

      // With nothing to place, confirm is disabled and cancel is shown and flashes. The hand
      // screen's own discard button is shown, and this dialog's is disabled.
      if (_cardSlot.Card == null)
      {
        ConfirmButton.disable();
        CancelButton.UseDefaultText();
        CancelButton.ShowAndEnable();
        CancelButton.DefaultFlash();
        _handScreen.XButton.ShowAndEnable();
        XButton.disable();
      }
      else
      {
        SelectionImage.setTexture(_cardSlot.Card.GetIconName());
        SelectionImageCost.setTexture(_cardSlot.CostImage.TextureName);

        // Every connector is cleared; below, only the one leading to the next free upgrade place
        // is lit.
        AButtonUpgradeOneConnector.FadeTarget = 0;
        BButtonUpgradeOneConnector.FadeTarget = 0;
        XButtonUpgradeOneConnector.FadeTarget = 0;
        YButtonUpgradeOneConnector.FadeTarget = 0;
        AButtonUpgradeTwoConnector.FadeTarget = 0;
        BButtonUpgradeTwoConnector.FadeTarget = 0;
        XButtonUpgradeTwoConnector.FadeTarget = 0;
        YButtonUpgradeTwoConnector.FadeTarget = 0;

        List<Card> activeCardStack = null;
        if (_activeSlot >= 0 && _activeSlot < maxActiveSlotSize)
          activeCardStack = _handScreen.Deck.Active[_activeSlot];

        if (_activeSlot >= 0 && _activeSlot < maxActiveSlotSize)
        {
          SelectionName.FadeTarget = 1;
          SelectionType.setText(GameDataManager.getDisplayName(_cardSlot.TypeId));
          SelectionType.FadeTarget = 1;

          string cardStackName = null;
          // Default description for the card. It is replaced below when the card is an upgrade for
          // this slot's weapon.
          SelectionDescription.setText(GameDataManager.GetShortDescription(_cardSlot.TextId));

          if (defaultWeapon != null)
          {
            // The reticle starts in its normal colour; the full-stack branch below turns it red.
            UpdateReticleState(false);

            if (activeCardStack != null && activeCardStack.Count > 0)
            {
              cardStackName = activeCardStack[0].Name;
            }

            // A non-null result means the card is an upgrade for this slot's weapon. The name then
            // reads "weapon + upgrade" and the description names the weapon.
            UpgradeData upgradeData = defaultWeapon.getUpgradeData(_cardSlot.Card.Name);
            if (upgradeData != null)
            {
              SelectionName.setText(GameDataManager.getDisplayName(cardStackName));
              SelectionName.addText(" + ");
              SelectionName.addText(GameDataManager.getDisplayName(_cardSlot.TextId));
              SelectionType.setText(GameDataManager.getDisplayName("HandScreenSlotDialog_UpgradeType"));
              SelectionDescription.setText(upgradeData.GetShortDescription());
              SelectionDescription.AddFirstParam(GameDataManager.getDisplayName(cardStackName));
            }

            // Room check: the stack count minus the base card against the limit. With limit 2 and
            // a weapon plus one upgrade, 1 < 2, so the new upgrade goes to position 2. An empty
            // stack also passes but matches neither count branch below.
            if (activeCardStack.Count - 1 < upgradeLimit)
            {
              if (upgradeData != null)
              {
                // The confirm text and its enabling change only when no cannot-equip banner is up.
                if (CannotEquipTitleText.FadeTarget <= 0)
                {
                  ConfirmButton.setText(GameDataManager.getDisplayName("HandScreenSlot_PlaceUpgrade"));
                  ConfirmButton.enable();
                }

                // Count 1: the preview goes to the first upgrade place (upgrade index 0), with its
                // connector lit. The text goes to the upgrade-one panel, or to the banner's
                // description when a banner is up.
                if (activeCardStack.Count == 1)
                {
                  if (_activeSlot == 0)
                  {
                    AButtonUpgradeOneConnector.FadeTarget = 1;
                  }
                  else if (_activeSlot == 1)
                  {
                    BButtonUpgradeOneConnector.FadeTarget = 1;
                  }
                  else if (_activeSlot == 2)
                  {
                    XButtonUpgradeOneConnector.FadeTarget = 1;
                  }
                  else if (_activeSlot == 3)
                  {
                    YButtonUpgradeOneConnector.FadeTarget = 1;
                  }

                  ActiveDescriptionTitle.stopFlashing();
                  ActiveDescription.stopFlashing();
                  UpgradeTwoDescriptionTitle.stopFlashing();
                  UpgradeTwoDescription.stopFlashing();

                  if (CannotEquipTitleText.FadeTarget <= 0)
                  {
                    UpgradeOneDescriptionTitle.ShowText(GameDataManager.getDisplayName(_cardSlot.Card.Name));
                    UpgradeOneDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
                    UpgradeOneDescription.AddFirstParam(GameDataManager.getDisplayName(defaultWeapon.getName()));
                    UpgradeOneDescriptionTitle.DefaultFlash();
                    UpgradeOneDescription.DefaultFlash();
                  }
                  else
                  {
                    CannotEquipDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
                    CannotEquipDescription.AddFirstParam(GameDataManager.getDisplayName(defaultWeapon.getName()));
                    CannotEquipDescription.DefaultFlash();
                    CannotEquipDescription.SyncFlashTiming(CannotEquipTitleText);
                  }

                  GUIComponentImage slot = GetSlotImage(_activeSlot, 0);
                  if (slot != null)
                  {
                    slot.ShowTexture(_cardSlot.Card.GetIconName());
                    // The preview flashes at the slot's data speed and range. When a banner shows,
                    // the slot follows the banner's flash timing, and the panel text follows the
                    // slot.
                    slot.continueFlashing(Color.White, slot.Data.FlashSpeed);
                    slot.setFlashRange(slot.Data.FlashMin, slot.Data.FlashMax);

                    if (CannotEquipTitleText.FadeTarget > 0)
                    {
                      slot.SyncFlashTiming(CannotEquipTitleText);
                    }

                    UpgradeOneDescriptionTitle.SyncFlashTiming(slot);
                    UpgradeOneDescription.SyncFlashTiming(slot);
                  }
                }
                else if (activeCardStack.Count == 2)
                {
                  if (_activeSlot == 0)
                  {
                    AButtonUpgradeTwoConnector.FadeTarget = 1;
                  }
                  else if (_activeSlot == 1)
                  {
                    BButtonUpgradeTwoConnector.FadeTarget = 1;
                  }
                  else if (_activeSlot == 2)
                  {
                    XButtonUpgradeTwoConnector.FadeTarget = 1;
                  }
                  else if (_activeSlot == 3)
                  {
                    YButtonUpgradeTwoConnector.FadeTarget = 1;
                  }

                  ActiveDescriptionTitle.stopFlashing();
                  ActiveDescription.stopFlashing();
                  UpgradeOneDescriptionTitle.stopFlashing();
                  UpgradeOneDescription.stopFlashing();
                  UpgradeTwoDescriptionTitle.stopFlashing();
                  UpgradeTwoDescription.stopFlashing();

                  if (CannotEquipTitleText.FadeTarget <= 0)
                  {
                    UpgradeTwoDescriptionTitle.ShowText(GameDataManager.getDisplayName(_cardSlot.Card.Name));
                    UpgradeTwoDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
                    UpgradeTwoDescription.AddFirstParam(GameDataManager.getDisplayName(defaultWeapon.getName()));
                    UpgradeTwoDescriptionTitle.DefaultFlash();
                    UpgradeTwoDescription.DefaultFlash();
                  }
                  else
                  {
                    CannotEquipDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
                    CannotEquipDescription.AddFirstParam(GameDataManager.getDisplayName(defaultWeapon.getName()));
                    CannotEquipDescription.DefaultFlash();
                    CannotEquipDescription.SyncFlashTiming(CannotEquipTitleText);
                  }

                  GUIComponentImage slot = GetSlotImage(_activeSlot, 1);
                  if (slot != null)
                  {
                    slot.ShowTexture(_cardSlot.Card.GetIconName());
                    slot.continueFlashing(Color.White, slot.Data.FlashSpeed);
                    slot.setFlashRange(slot.Data.FlashMin, slot.Data.FlashMax);

                    if (CannotEquipTitleText.FadeTarget > 0)
                    {
                      slot.SyncFlashTiming(CannotEquipTitleText);
                    }

                    UpgradeTwoDescriptionTitle.SyncFlashTiming(slot);
                    UpgradeTwoDescription.SyncFlashTiming(slot);
                  }
                }
              }
            }
            else
            {
              // Stack full. The name shows only the base card, a slot-full banner carries the
              // upgrade's description, and the reticle turns red.
              if (activeCardStack.Count > 0)
              {
                cardStackName = activeCardStack[0].Name;
              }
              SelectionName.setText(GameDataManager.getDisplayName(cardStackName));
              if (upgradeData != null)
              {
                CannotEquipTitleText.ShowText(GameDataManager.getDisplayName("HandScreenSlotDialog_CannotEquip_SlotFullPlural"));
                CannotEquipTitleText.DefaultFlash();
                CannotEquipTitleIcon.FadeTarget = 1;
                CannotEquipDescription.ShowText(upgradeData.GetAdditionalOrShortDescription());
                CannotEquipDescription.AddFirstParam(GameDataManager.getDisplayName(defaultWeapon.getName()));
                CannotEquipDescription.DefaultFlash();
                CannotEquipDescription.SyncFlashTiming(CannotEquipTitleText);

                ActiveDescriptionTitle.stopFlashing();
                ActiveDescription.stopFlashing();
                UpgradeOneDescriptionTitle.stopFlashing();
                UpgradeOneDescription.stopFlashing();
                UpgradeTwoDescriptionTitle.stopFlashing();
                UpgradeTwoDescription.stopFlashing();
              }
              UpdateReticleState(true);
            }
          }
          else
          {
            // No default weapon for this slot: the card is offered as a power to place. A
            // weapon-upgrade card shows the empty-slot text instead of its own description.
            SelectionName.setText(GameDataManager.getDisplayName(_cardSlot.TextId));
            if (CannotEquipTitleText.FadeTarget <= 0)
            {
              ConfirmButton.setText(GameDataManager.getDisplayName("HandScreenSlot_PlacePower"));
            }

            if (_cardSlot.Card.Type == Card.CardType.WEAPON_UPGRADE)
            {
              SelectionDescription.setText(GameDataManager.getDisplayName("Empty_Slot_Upgrade"));
            }
            else
            {
              SelectionDescription.setText(GameDataManager.GetShortDescription(_cardSlot.TextId));
              SelectionType.setText(GameDataManager.getDisplayName("HandScreenSlotDialog_WeaponType"));
            }

            UpgradeOneDescriptionTitle.stopFlashing();
            UpgradeOneDescription.stopFlashing();
            UpgradeTwoDescriptionTitle.stopFlashing();
            UpgradeTwoDescription.stopFlashing();

            if (CannotEquipTitleText.FadeTarget <= 0)
            {
              ActiveDescriptionTitle.ShowText(GameDataManager.getDisplayName(_cardSlot.TextId));
              ActiveDescription.ShowText(GameDataManager.GetAdditionalDescription(_cardSlot.TextId));
              ActiveIcon.UseDefaultGraphic();
              ActiveDescriptionTitle.DefaultFlash();
              ActiveDescription.DefaultFlash();
            }
            else
            {
              CannotEquipDescription.ShowText(GameDataManager.GetAdditionalDescription(_cardSlot.TextId));
              CannotEquipDescription.DefaultFlash();
              CannotEquipDescription.SyncFlashTiming(CannotEquipTitleText);
            }

            // With no upgrade index, GetSlotImage gives the slot's weapon image, so the preview
            // fills the base place.
            GUIComponentImage slot = GetSlotImage(_activeSlot);
            if (slot != null)
            {
              slot.ShowTexture(_cardSlot.Card.GetIconName());
              slot.continueFlashing(Color.White, slot.Data.FlashSpeed);
              slot.setFlashRange(slot.Data.FlashMin, slot.Data.FlashMax);

              if (CannotEquipTitleText.FadeTarget > 0)
              {
                slot.SyncFlashTiming(CannotEquipTitleText);
              }

              ActiveDescriptionTitle.SyncFlashTiming(slot);
              ActiveDescription.SyncFlashTiming(slot);
            }

            UpdateReticleState(false);
          }

          SelectionDescription.FadeTarget = 1;
        }
        else
        {
          // Passive place: for example, with four active places, slot 7 is index 3. The texts come
          // from the owner unit's upgrade data for the card.
          int passiveIndex = _activeSlot - maxActiveSlotSize;
          UpgradeData upgradeData = _handScreen.Deck.Owner.getUnit().getUpgradeData(_cardSlot.Card.Name);

          if (upgradeData != null)
          {
            SelectionName.setText(upgradeData.GetDisplayName());
            SelectionType.setText(GameDataManager.getDisplayName("HandScreenSlotDialog_PassiveType"));
            SelectionType.FadeTarget = 1;
            SelectionDescription.setText(upgradeData.GetShortDescription());

            SelectionName.FadeTarget = 1;
            SelectionDescription.FadeTarget = 1;
          }

          // An empty passive place gets a preview and offers placement. An occupied one posts the
          // slot-full banner and turns the reticle red.
          if (_handScreen.Deck.Passive[passiveIndex] == null)
          {
            if (upgradeData != null)
            {
              if (CannotEquipTitleText.FadeTarget <= 0)
              {
                ActiveDescriptionTitle.ShowText(GameDataManager.getDisplayName(_cardSlot.TextId));
                ActiveDescription.ShowText(upgradeData.GetAdditionalDescription());
                ActiveIcon.UseAlternateGraphic();
                UpgradeOneIcon.FadeTarget = 0;
                UpgradeTwoIcon.FadeTarget = 0;

                ActiveDescriptionTitle.DefaultFlash();
                ActiveDescription.DefaultFlash();
              }
              else
              {
                CannotEquipDescription.ShowText(upgradeData.GetAdditionalDescription());
                CannotEquipDescription.DefaultFlash();
                CannotEquipDescription.SyncFlashTiming(CannotEquipTitleText);
              }

              if (CannotEquipTitleText.FadeTarget <= 0)
              {
                ConfirmButton.setText(GameDataManager.getDisplayName("HandScreenSlot_PlacePassive"));
                ConfirmButton.enable();
              }

              GUIComponentImage slot = GetSlotImage(_activeSlot);
              if (slot != null)
              {
                slot.ShowTexture(_cardSlot.Card.GetIconName());
                // The preview is forced visible at scale 1, because Update fades empty passive
                // icons and hover can change their scale.
                slot.DefaultFlash();
                slot.FadeTarget = 1;
                slot.ScaleTarget = 1;

                if (CannotEquipTitleText.FadeTarget > 0)
                {
                  slot.SyncFlashTiming(CannotEquipTitleText);
                }

                 ActiveDescriptionTitle.SyncFlashTiming(slot);
                 ActiveDescription.SyncFlashTiming(slot);
              }

              UpdateReticleState(false);
            }
          }
          else
          {
            // Shows the name of the passive already in the place.
            SelectionName.setText(GameDataManager.getDisplayName(_handScreen.Deck.Passive[passiveIndex].Name));
            CannotEquipTitleText.ShowText(GameDataManager.getDisplayName("HandScreenSlotDialog_CannotEquip_SlotFull"));
            CannotEquipTitleText.DefaultFlash();
            CannotEquipTitleIcon.FadeTarget = 1;

            if (upgradeData != null)
            {
              CannotEquipDescription.ShowText(upgradeData.GetAdditionalDescription());
              CannotEquipDescription.DefaultFlash();
            }
            UpdateReticleState(true);
          }
        }
      }
    }

    /// <summary>
    /// Maps a slot and an optional upgrade index to its image. For slots 0–3, index 0 gives the
    /// upgrade-one icon, 1 the upgrade-two icon, and anything else the weapon image. Slots 4–7 give
    /// the passive icons whatever upgradeSlot is, and any other slot gives null.
    /// </summary>
    private GUIComponentImage GetSlotImage(int slot, int upgradeSlot = -1)
    {
      switch (slot)
      {
        case 0:
        {
          if (upgradeSlot == 0)
          {
            return AButtonUpgradeOneIcon;
          }
          else if (upgradeSlot == 1)
          {
            return AButtonUpgradeTwoIcon;
          }

          return AButtonWeaponImage;
        }

        case 1:
        {
          if (upgradeSlot == 0)
          {
            return BButtonUpgradeOneIcon;
          }
          else if (upgradeSlot == 1)
          {
            return BButtonUpgradeTwoIcon;
          }

          return BButtonWeaponImage;
        }

        case 2:
        {
          if (upgradeSlot == 0)
          {
            return XButtonUpgradeOneIcon;
          }
          else if (upgradeSlot == 1)
          {
            return XButtonUpgradeTwoIcon;
          }

          return XButtonWeaponImage;
        }

        case 3:
        {
          if (upgradeSlot == 0)
          {
            return YButtonUpgradeOneIcon;
          }
          else if (upgradeSlot == 1)
          {
            return YButtonUpgradeTwoIcon;
          }

          return YButtonWeaponImage;
        }

        case 4: return PassiveOneIcon;
        case 5: return PassiveTwoIcon;
        case 6: return PassiveThreeIcon;
        case 7: return PassiveFourIcon;
      }

      return null;
    }

    /// <summary>
    /// Returns Vector2.Zero for a slot with no image. HandleInput and UpdateReticle read zero as no
    /// slot.
    /// </summary>
    private Vector2 getSlotLocation( int slot )
    {
      GUIComponentImage slotImage = GetSlotImage(slot);

      if (slotImage != null)
        return slotImage.getLocation();

      return Vector2.Zero;
    }

    /// <summary>
    /// Clears the hand screen's selection, resetting the active choice only when there was no card.
    /// It then releases the slot's BeingSlotted flag and exits.
    /// </summary>
    private void onCancel()
    {
      bool resetActive = false;

      if (_cardSlot.Card == null)
        resetActive = true;

      _handScreen.setSelection(null, resetActive);
      _cardSlot.BeingSlotted = false;
      Exit();
    }
    
    /// <summary>
    /// Called by the confirm button and by every slot's double-click. It does nothing without a
    /// card; otherwise it asks the hand screen to place the card into _activeSlot.
    /// </summary>
    private void onConfirm()
    {
      Card card = _cardSlot.Card;
      if (card == null)
      {
        return;
      }

      Card.SlotResult result = _handScreen.attemptPurchase(_cardSlot, _activeSlot);
      if (result == Card.SlotResult.SUCCESS)
      {
        // On success, every slot image is rebuilt from the deck so the new card appears in its
        // place.
        SetupWeaponImage(AButtonWeaponImage, 0);
        SetupWeaponImage(BButtonWeaponImage, 1);
        SetupWeaponImage(XButtonWeaponImage, 2);
        SetupWeaponImage(YButtonWeaponImage, 3);

        SetupPassiveImage(PassiveOneIcon, 0);
        SetupPassiveImage(PassiveTwoIcon, 1);
        SetupPassiveImage(PassiveThreeIcon, 2);
        SetupPassiveImage(PassiveFourIcon, 3);

        // The message depends on what was placed: a passive for slots above 3, a weapon when the
        // stack now holds one card, otherwise an upgrade.
        if (_activeSlot > 3)
        {
          SelectionName.setText(GameDataManager.getDisplayName("HandScreenSlotDialog_PostPassiveInstall"));
          SelectionDescription.setText(GameDataManager.getDescription("HandScreenSlotDialog_PostPassiveInstall"));
        }
        else if (_handScreen.Deck.Active[_activeSlot].Count == 1)
        {
          SelectionName.setText(GameDataManager.getDisplayName("HandScreenSlotDialog_PostWeaponInstall"));
          SelectionDescription.setText(GameDataManager.getDescription("HandScreenSlotDialog_PostWeaponInstall"));
        }
        else
        {
          SelectionName.setText(GameDataManager.getDisplayName("HandScreenSlotDialog_PostUpgradeInstall"));
          SelectionDescription.setText(GameDataManager.getDescription("HandScreenSlotDialog_PostUpgradeInstall"));
        }

        Vector2 slotLocation = getSlotLocation(_activeSlot);
        SlotFx.setLocation(slotLocation);

        // The effect follows the new stack size, read from the player's deck. Size 1 plays at full
        // scale on the weapon image. Sizes 2 and 3 shift by the upgrades-back offset plus the
        // first or second upgrade icon offset, at half scale. Slot 0's offsets are used for every
        // slot.
        if (_activeSlot <= 3)
        {
          Player player = PlayerManager.getPlayer();
          int cardStackSize = player.Deck.Active[_activeSlot].Count;
          if (cardStackSize == 1)
          {
            SlotFx.setScale(1);
          }
          else if (cardStackSize == 2)
          {
            SlotFx.shiftLocation(AButtonUpgradesBack.Data.GetOffset() + AButtonUpgradeOneIcon.Data.GetOffset());
            SlotFx.setScale(0.5f);
          }
          else if (cardStackSize == 3)
          {
            SlotFx.shiftLocation(AButtonUpgradesBack.Data.GetOffset() + AButtonUpgradeTwoIcon.Data.GetOffset());
            SlotFx.setScale(0.5f);
          }

          SlotFx.PlayAlternateAnimation();
        }
        else
        {
          // Passive places play the effect at 0.6 scale on the icon.
          SlotFx.PlayAlternateAnimation();
          SlotFx.setScale(0.6f);
        }

        // After a success the selection is cleared with reset, while the dialog itself stays open.
        _handScreen.setSelection(null, true);
      }
      else
      {
        // A supply failure flashes the supply meter once. Every failure reports the card's name to
        // the script manager.
        if (result == Card.SlotResult.NOT_ENOUGH_SUPPLY)
        {
          _handScreen.SupplyUsedImage.FreshDefaultFlash();
          _handScreen.SupplyUsedImage.FlashExpireAfterCycle();
          _handScreen.SupplyUsedText.FreshDefaultFlash();
          _handScreen.SupplyUsedText.FlashExpireAfterCycle();
          _handScreen.SupplyUsedText.FlashAsColorLerp();

          ScriptManager.OnCardFailedToPlay(card.Name);

        }
        else
        {
          ScriptManager.OnCardFailedToPlay(card.Name);
        }
      }
    }

    /// <summary>
    /// Counts the uninstall and applies the no-recycle penalty when that limiter rank or lock is
    /// on. It then discards the selected slot through the deck and plays the discard effect there.
    /// </summary>
    private void DiscardSlot()
    {
      ProgressManager.IncrementCounter(ProgressManager.CounterSet.GENERAL, ProgressManager.UNINSTALLS);

      int nonLifeSupplyPenalty = -1;
      if (ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, "Limiter_NoRecycles") >= 1 || HandScreen.NoRecycleLock)
      {
        // The penalty needs more than four available cards and applies only outside the sandbox.
        // The slot's base card, or its passive, is announced in the info panel and made unplayable
        // for 2 turns.
        if(_handScreen.Deck.CalcNumAvailableCards() > 4 && !Map.InSandbox())
        {
          if (_activeSlot <= 3)
          {
            List<Card> cardStack = _handScreen.Deck.Active[_activeSlot];

            if (cardStack.Count > 0)
            {
              AudioManager.PlayCue(XButton.Data.ActionSound);
              displayInfoPanel(string.Empty, true, 0f);
              InfoText.setText(GameDataManager.getDisplayName("LifeLost_DiscardPrefix"));
              InfoText.addText(" ");
              InfoText.addText(GameDataManager.getDisplayName(cardStack[0].Name));
              InfoText.addText(" ");
              InfoText.addText(GameDataManager.getDisplayName("LifeLost_DiscardSuffix"));
              cardStack[0].UnplayableTurns = 2;
            }
          }
          else
          {
            // The passive index uses the active array length; for example, slot 5 with four stacks
            // is Passive[1].
            int passiveIndex = _activeSlot - _handScreen.Deck.Active.Length;
            Card passive = _handScreen.Deck.Passive[passiveIndex];
            if (passive != null)
            {
              AudioManager.PlayCue(XButton.Data.ActionSound);
              displayInfoPanel(string.Empty, true, 0f);
              InfoText.setText(GameDataManager.getDisplayName("LifeLost_DiscardPrefix"));
              InfoText.addText(" ");
              InfoText.addText(GameDataManager.getDisplayName(passive.Name));
              InfoText.addText(" ");
              InfoText.addText(GameDataManager.getDisplayName("LifeLost_DiscardSuffix"));
              passive.UnplayableTurns = 2;
            }
          }
        }
      }
      // The discard runs whether or not the penalty applied, with -1 as the non-life supply
      // penalty.
      _handScreen.Deck.DiscardSlot(_activeSlot, true, true, nonLifeSupplyPenalty);

      // A static flag on HandScreen recording that a recycle took place.
      HandScreen.HasRecycled = true;

      Vector2 slotLocation = getSlotLocation(_activeSlot);
      SlotFx.setLocation(slotLocation);

      // The effect plays at the slot's location: scale 1 on an active slot, 0.6 on a passive.
      if (_activeSlot <= 3)
      {
        SlotFx.PlayTertiaryAnimation();
        SlotFx.setScale(1);
      }
      else
      {
        SlotFx.PlayTertiaryAnimation();
        SlotFx.setScale(0.6f);
      }
    }

    /// <summary>
    /// Leaves the screen and shows the HUD hidden by the constructor. DrawOverScreens stays true.
    /// </summary>
    private void Exit()
    {
      ExitScreen();
      InGameUI.DrawOverScreens = true;
      InGameUI.m_weaponUI.show();
      InGameUI.m_healthUI.show();
    }

    public override void Draw(GameTime gameTime)
    {
      // Only the info panel is drawn here, over the UI.
      DrawInfoPanelOverUI(gameTime);
    }

    /// <summary>
    /// Draws the given texture at the screen's draw location, scaled uniformly by the X
    /// scaled-to-native ratio. Opacity is 1 - TransitionPosition, so at 0.25 the texture is 75%
    /// opaque.
    /// </summary>
    public override void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture)
    {
      float ScaleConstant = GUIConstants.SCALED_TO_NATIVE_RATIO.X;
      Vector2 origin = Vector2.Zero;
      float rotation = 0.0f;
      Vector2 location = getDrawLocation();

      Drawable drawable;
      DrawManager.getDrawable(out drawable);
      drawable.Texture = texture;
      drawable.Location = location;
      drawable.Rotation = rotation;
      drawable.Origin = origin;
      drawable.ScaleVector = new Vector2(ScaleConstant);
      drawable.SpriteEffect = this.FullscreenSpriteEffect;
      drawable.MeshType = (RenderMeshType)1;
      drawable.Color = Functions.setOpacity(Color.White, 1.0f - TransitionPosition);
      drawable.ScreenSpace = true;

      // The drawable gets its own Begin/End pass with alpha blending.
      DrawManager.Begin(spriteBatch, BlendState.AlphaBlend, null, null);
      DrawManager.Draw(spriteBatch, ref drawable, null);
      DrawManager.End();
    }
  }
}
