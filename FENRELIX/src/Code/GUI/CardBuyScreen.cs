/*
 * Runs an in-level store screen that halts the world and the player unit, offers a capped row of
 * purchasable items and applies the one the player buys. The constructor fills CardPane from up to
 * three sources in turn, all sharing one STORE_CHOICES cap. Update fades the items in one after
 * another and refreshes the description panel from the selection every frame. BuyCard applies the
 * purchase and starts a two-step finish held in _doInfoPanel, _doExit and _exitCountdown. After
 * about a second HandleInput shows the purchase info panel, and on a later pass it calls exit,
 * which rotates the store, restores audio, resumes the world and checks achievements.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI.Input;

namespace FENRELIX.Code.GUI
{
    public class CardBuyScreen : MenuScreen
    {
        /// <summary>
        /// Seconds left before the purchase info panel appears. It starts at -1, BuyCard sets it to
        /// 1 and every Update subtracts the frame time, so it only matters while _doInfoPanel is
        /// set.
        /// </summary>
        private float _exitCountdown = -1F;

        /// <summary>
        /// Second step of the purchase finish: set once the info panel has been shown, so the next
        /// input pass that gets through calls exit.
        /// </summary>
        private bool _doExit = false;
        /// <summary>
        /// First step of the purchase finish, set by BuyCard. While it is set, HandleInput only
        /// waits for _exitCountdown, and Update stops fading items in.
        /// </summary>
        private bool _doInfoPanel = false;

        /// <summary>
        /// Decor and list header. Like every component below, it is created with default or zero
        /// values before the constructor calls Load on the screen's XML.
        /// </summary>
        public GUIComponentImage BackgroundTriangle { get; set; }
        public GUIComponentImage BackgroundLineArt { get; set; }
        public GUIComponentText LevelText { get; set; }
        public GUIComponentImage CardListTitleIcon { get; set; }
        public GUIComponentImage CardListTitleLine { get; set; }
        public GUIComponentText CardListTitleText { get; set; }
        public GUIComponentHorizontalScrollPane CardPane { get; set; }

        /// <summary>
        /// Description panel for the selected item, refilled by showInfo on every Update.
        /// </summary>
        public GUIComponentImage DescriptionTitleIcon { get; set; }
        public GUIComponentImage DescriptionTitleLine { get; set; }
        public GUIComponentText DescriptionTitleText { get; set; }
        public GUIComponentImage DescriptionPanel { get; set; }
        public GUIComponentText SelectionName { get; set; }
        public GUIComponentText SelectionType { get; set; }
        public GUIComponentImage SelectionImage { get; set; }
        public GUIComponentText SelectionDescriptionTitle { get; set; }
        public GUIComponentTextBox SelectionDescription { get; set; }

        /// <summary>
        /// Three optional detail sections. showInfo sets each one's FadeTarget to 1 or 0 according
        /// to the selected item's ItemType.
        /// </summary>
        public GUIComponentText ActiveDescriptionTitle { get; set; }
        public GUIComponentTextBox ActiveDescription { get; set; }
        public GUIComponentImage ActiveIcon { get; set; }
        public GUIComponentText UpgradeDescriptionTitle { get; set; }
        public GUIComponentTextBox UpgradeDescription { get; set; }
        public GUIComponentImage UpgradeIcon { get; set; }
        public GUIComponentText PassiveDescriptionTitle { get; set; }
        public GUIComponentTextBox PassiveDescription { get; set; }
        public GUIComponentImage PassiveIcon { get; set; }

        /// <summary>
        /// Connector art between the selected item and the description panel. Update moves only
        /// ElbowLineStart and ElbowLineHorizontal and stretches the horizontal piece.
        /// </summary>
        public GUIComponentImage ElbowLineEnd { get; set; }
        public GUIComponentImage ElbowLineVertical { get; set; }
        public GUIComponentImage ElbowLineHorizontal { get; set; }
        public GUIComponentImage ElbowLineStart { get; set; }

        /// <summary>
        /// Played by BuyCard at the bought item's location.
        /// </summary>
        public GUIComponentAnimation ConfirmAnim { get; set; }

        /// <summary>
        /// Order matters: items are added before Load, LevelText.Data is read only after Load, and
        /// the world and unit are stopped last.
        /// </summary>
        public CardBuyScreen(ScreenManager screenManager) : base(screenManager)
        {
            CreateBack();
            CreateBackground();

            addComponent(BackgroundLineArt = new GUIComponentImage());
            addComponent(BackgroundTriangle = new GUIComponentImage());

            addComponent(LevelText = new GUIComponentText());

            addComponent(CardListTitleIcon = new GUIComponentImage());
            addComponent(CardListTitleLine = new GUIComponentImage());
            addComponent(CardListTitleText = new GUIComponentText());
            TitleText = MenuScreen.createTitleText(this);

            addComponent(CardPane = new GUIComponentHorizontalScrollPane(Vector2.Zero, 0, 0, Rectangle.Empty, null));
            // Scrolling is off, so only items that fit the pane's row are meant to be shown, which
            // the maxMembers cap below enforces.
            CardPane.CanScroll = false;

            // Undone by exit, which calls SetPauseEffects(false).
            AudioManager.SetPauseEffects(true);

            // One cap shared by all three sources. For example, with a cap of 3 and five store
            // cards, the first three cards fill the pane, and the upgrade loops below break on
            // their first check without adding anything.
            int maxMembers = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.STORE_CHOICES);

            if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.STORE_DISPLAY_WEAPONS))
            {
                Deck deck = PlayerManager.getPlayer().Deck;
                // Source one: cards in the deck's store, in store order.
                foreach (Card card in deck.Store)
                {
                    // Checked before adding, so the pane never holds more than maxMembers items; a
                    // cap of 0 leaves it empty.
                    if (CardPane.getItems().Count >= maxMembers)
                        break;
                    InventoryComponent squad = new InventoryComponent(card.Name, card.GetIconName(), Vector2.Zero);
                    squad.Name = "Card";
                    squad.ItemType = "WeaponType";
                    squad.OnActivated = BuyCard;
                    squad.RequireDoubleClick = true;
                    CardPane.addItem(squad);
                    // Every part starts invisible with a fade target of 0. Update raises the
                    // targets one item at a time, and HandleInput ignores the list until all icons
                    // reach full opacity.
                    squad.ItemBackground.FadeOpacity = 0;
                    squad.IconBack.FadeOpacity = 0;
                    squad.Icon.FadeOpacity = 0;
                    squad.AnimatedIcon.FadeOpacity = 0;
                    squad.IconFront.FadeOpacity = 0;
                    squad.NameText.FadeOpacity = 0;
                    squad.ItemDescription.FadeOpacity = 0;
                    squad.TextHighlight.FadeOpacity = 0;

                    int cost = card.GetCost();
                    // The cost picks the icon texture by number; a cost of 3 gives
                    // "GUI\\Icons\\Iconographic\\icon_mem_3".
                    squad.CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost);

                    squad.SetFadeTarget(0);

                    // Without weapon data the item keeps its default description text.
                    WeaponData wd = GameDataManager.getWeaponData(card.Name);
                    if (wd != null)
                        squad.ItemDescription.setText(GameDataManager.GetShortDescription(wd.GenericHelpTextId));
                }
            }

            if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.STORE_DISPLAY_LIMITERS))
            {
                // Source two: purchasable upgrades ordered by age. Only counters above 0 are
                // shown, and BuyCard sets the counter to 0, so a bought upgrade does not reappear.
                List<KeyValuePair<String, ProgressManager.Counter>> upgradesBeingPurchased = ProgressHelper.getCounterSetSortedByAge(ProgressManager.CounterSet.UPGRADES_PURCHASABLE);
                if (upgradesBeingPurchased != null)
                {
                    // Upgrade definitions are looked up in one fixed unit's data, by the counter's
                    // key.
                    UnitData upgradeUnitData = GameDataManager.getUnitData("1_BaseAttacker");

                    foreach (KeyValuePair<String, ProgressManager.Counter> kvp in upgradesBeingPurchased)
                    {
                        String id= kvp.Key;
                        ProgressManager.Counter counter = kvp.Value;
                        if (counter.Value > 0)
                        {
                            if (CardPane.getItems().Count >= maxMembers)
                                break;
                            UpgradeData upgrade = upgradeUnitData.getUpgradeData(id);
                            if (upgrade != null)
                            {
                                // The Lua factor becomes a whole percent by truncation; 0.25 gives
                                // "25%" and 0.257 gives "25%".
                                double xpModifier = ScriptManager.LuaInterface.GetNumber("XP_BONUS_FACTORS." + upgrade.m_name);
                                InventoryComponent squad = new InventoryComponent(upgrade.m_name, upgrade.Graphic, Vector2.Zero, 1.0F);
                                squad.AddDescriptionParam("XPBONUSPERCENT", ((int)(xpModifier*100)).ToString() + "%");
                                squad.Name = "Idol";
                                squad.ItemType = "Idol";
                                squad.OnActivated = BuyCard;
                                squad.RequireDoubleClick = true;
                                CardPane.addItem(squad);
                                squad.ItemBackground.FadeOpacity = 0;
                                squad.IconBack.FadeOpacity = 0;
                                squad.Icon.FadeOpacity = 0;
                                squad.AnimatedIcon.FadeOpacity = 0;
                                squad.IconFront.FadeOpacity = 0;
                                squad.NameText.FadeOpacity = 0;
                                squad.ItemDescription.FadeOpacity = 0;
                                squad.TextHighlight.FadeOpacity = 0;
                                squad.SetFadeTarget(0);
                            }
                        }
                    }
                }
            }

            if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.STORE_DISPLAY_UPGRADES))
            {
                // Source three: purchasable meta upgrades ordered by age. BuyCard only decrements
                // their counter, so an id whose counter was above 1 is still listed on the next
                // visit.
                List<KeyValuePair<string, ProgressManager.Counter>> metaUpgradesBeingPurchased = ProgressHelper.getCounterSetSortedByAge(ProgressManager.CounterSet.META_UPGRADES_PURCHASABLE);
                if (metaUpgradesBeingPurchased != null)
                {
                    foreach (KeyValuePair<string, ProgressManager.Counter> kvp in metaUpgradesBeingPurchased)
                    {
                        String id = kvp.Key;
                        ProgressManager.Counter counter = kvp.Value;
                        if (counter.Value > 0)
                        {
                            if (CardPane.getItems().Count >= maxMembers)
                                break;
                            // The id is used as both item name and icon name.
                            InventoryComponent squad = new InventoryComponent(id, id, Vector2.Zero);
                            squad.Name = "MetaUpgrade";
                            squad.ItemType = "MetaUpgrade";
                            squad.OnActivated = BuyCard;
                            squad.RequireDoubleClick = true;
                            CardPane.addItem(squad);
                            squad.ItemBackground.FadeOpacity = 0;
                            squad.IconBack.FadeOpacity = 0;
                            squad.Icon.FadeOpacity = 0;
                            squad.AnimatedIcon.FadeOpacity = 0;
                            squad.IconFront.FadeOpacity = 0;
                            squad.NameText.FadeOpacity = 0;
                            squad.ItemDescription.FadeOpacity = 0;
                            squad.TextHighlight.FadeOpacity = 0;
                            squad.SetFadeTarget(0);
                        }
                    }
                }
            }

            addComponent(DescriptionTitleIcon = new GUIComponentImage(Vector2.Zero));
            addComponent(DescriptionTitleLine = new GUIComponentImage(Vector2.Zero));
            addComponent(DescriptionTitleText = new GUIComponentText(Vector2.Zero));
            addComponent(DescriptionPanel = new GUIComponentImage(Vector2.Zero));
            addComponent(SelectionName = new GUIComponentText(Vector2.Zero));
            addComponent(SelectionType = new GUIComponentText(Vector2.Zero));
            addComponent(SelectionImage = new GUIComponentImage(Vector2.Zero));
            addComponent(SelectionDescriptionTitle = new GUIComponentText(Vector2.Zero));
            addComponent(SelectionDescription = new GUIComponentTextBox(Vector2.Zero));

            addComponent(ActiveDescriptionTitle = new GUIComponentText(Vector2.Zero));
            addComponent(ActiveDescription = new GUIComponentTextBox(Vector2.Zero));
            addComponent(ActiveIcon = new GUIComponentImage(Vector2.Zero));
            addComponent(UpgradeDescriptionTitle = new GUIComponentText(Vector2.Zero));
            addComponent(UpgradeDescription = new GUIComponentTextBox(Vector2.Zero));
            addComponent(UpgradeIcon = new GUIComponentImage(Vector2.Zero));
            addComponent(PassiveDescriptionTitle = new GUIComponentText(Vector2.Zero));
            addComponent(PassiveDescription = new GUIComponentTextBox(Vector2.Zero));
            addComponent(PassiveIcon = new GUIComponentImage(Vector2.Zero));

            addComponent(ElbowLineEnd = new GUIComponentImage(Vector2.Zero));
            addComponent(ElbowLineVertical = new GUIComponentImage(Vector2.Zero));
            addComponent(ElbowLineHorizontal = new GUIComponentImage(Vector2.Zero));
            addComponent(ElbowLineStart = new GUIComponentImage(Vector2.Zero));

            addComponent(ConfirmAnim = new GUIComponentAnimation(Vector2.Zero));

            ConfirmButton = createConfirmButtonOnly(this);
            // The confirm button buys the current selection, the same as a double-click on an
            // item.
            ConfirmButton.OnActivated = BuyCard;
            CancelButton = createCancelButton(this);
            // The cancel button is cleared and disabled. Apart from buying, the screen can only be
            // left through the cancel input when AllowLockedMenuEscape is set.
            CancelButton.clear();
            CancelButton.disable();

            setupInfoPanel();

            Load("Content\\Game\\GUI\\CardBuyScreen.xml");

            // Builds the level label as the display name, a space and the Lua currentLevel
            // truncated to int; with currentLevel 4 it ends in " 4".
            LevelText.setText(GameDataManager.getDisplayName(LevelText.Data.HelpTextId));
            LevelText.addText(" ");
            LevelText.addNumber((int)ScriptManager.LuaInterface.GetNumber("currentLevel"));

            // Gameplay stays frozen until exit calls World.resume.
            World.stop();
            PlayerUnit unit = PlayerManager.getFirstPlayerUnit();
            unit.cancelWeaponActivity();
			unit.stop();
        }

        /// <summary>
        /// Gates input in stages: the info panel, a half-second delay after opening, the item
        /// fade-in, then the purchase finish steps, and only then normal list navigation.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            // A false result means the info panel has consumed this input.
            if (!HandleInfoPanelInput(input))
                return;

            // Ignores input for the first half second so a press held over from gameplay cannot
            // buy an item straight away.
            if (!ScreenManager.isTimePast(OpenTime + .5F))
                return;

            // No input is taken until every item's icon is fully opaque. This wait is skipped
            // during a purchase, because BuyCard fades the other items back to 0 and the wait
            // would never end.
            if (!_doInfoPanel && !_doExit)
            {
                foreach (GUIComponent squad in CardPane.getItems())
                {
                    InventoryComponent item = squad as InventoryComponent;
                    if (item.Icon.FadeOpacity < 1)
                        return;
                }
            }

            InventoryComponent selectedItem = CardPane.getSelected() as InventoryComponent;

            if (_doInfoPanel)
            {
                // Waits about one second of Update time after the purchase so the confirm
                // animation and fade-out can play before the panel opens. The panel text key is
                // built from the bought item's name.
                if (_exitCountdown <= 0)
                {
                    displayInfoPanel(GameDataManager.getDisplayName("CardBuyScreen_Info_Purchase_" + selectedItem.ItemName));
                    _doExit = true;
                    _doInfoPanel = false;
                }

                return;
            }

            // Reached on a pass after the info panel has been shown and has let input through
            // again.
            if (_doExit)
            {
                exit();
                return;
            }

            base.HandleInput(input);

            // Leaves without buying. exit still sends every listed item to the back of the store.
            if (ConfigOptions.AllowLockedMenuEscape && input.wasCancelPressed())
            {
                exit();
                return;
            }

            if (ConfigOptions.UseMouse)
            {
                CardPane.UpdateMouseOver(input.getMenuCursorLocation());
                if (input.wasSelectPressed())
                {
                    CardPane.OnClicked(input.getMenuCursorLocation());
                }
            }

            // Keyboard or gamepad navigation runs on every pass that gets this far, including
            // passes where the mouse is also in use.
            handleListScrolling(input, CardPane, selectedItem);
        }

        /// <summary>
        /// Runs on a double-click on an item or on the confirm button. It applies the purchase
        /// according to the item's Name tag, fades the other items out, starts the confirm
        /// animation and begins the finish that HandleInput completes.
        /// </summary>
        private void BuyCard()
        {
            InventoryComponent selectedItem = CardPane.getSelected() as InventoryComponent;
            if (selectedItem == null)
                return;

            // Name is the source tag set in the constructor ("Card", "Idol" or "MetaUpgrade"), not
            // the item's id, which is ItemName.
            if (selectedItem.Name == "Card")
                PlayerManager.getPlayer().Deck.Buy(selectedItem.ItemName);
            else if (selectedItem.Name == "Idol")
            {
                // Moves the upgrade from purchasable to unlocked. The counter is set to 0, which
                // keeps the constructor's Value > 0 filter from listing it again.
                ProgressManager.removeFlag(ProgressManager.FlagSet.UPGRADES_PURCHASABLE, selectedItem.ItemName);
                ProgressManager.setFlag(ProgressManager.FlagSet.LIMITERS_UNLOCKED, selectedItem.ItemName, true);
                ProgressManager.setCounter(ProgressManager.CounterSet.UPGRADES_PURCHASABLE, selectedItem.ItemName, 0);
            }
            else if (selectedItem.Name == "MetaUpgrade")
            {
                ProgressManager.removeFlag(ProgressManager.FlagSet.META_UPGRADES_PURCHASABLE, selectedItem.ItemName);
                // Decremented rather than cleared, so a meta upgrade held more than once stays
                // purchasable.
                ProgressManager.DecrementCounter(ProgressManager.CounterSet.META_UPGRADES_PURCHASABLE, selectedItem.ItemName);
                // Slot upgrades open a dialog on top of this screen to pick the slot.
                if (selectedItem.ItemName.Contains("Meta_UpgradeSlot"))
                {
                    SlotSelectionDialog dialog = new SlotSelectionDialog(this.ScreenManager);
                    this.ScreenManager.AddScreen(dialog);
                }
            }

            // Every other item fades out at speed 1.5. The bought item stays visible, only its
            // text highlight fades, and it anchors the confirm animation.
            foreach (InventoryComponent squad in CardPane.getItems())
            {
                if (squad != selectedItem)
                {
                    squad.SetFadeSpeed(1.5F);
                    squad.SetFadeTarget(0);
                }
                else
                {
                    squad.TextHighlight.FadeTarget = 0;
                    ConfirmAnim.setAnimation(ConfirmAnim.Data.AlternateGraphic);
                    ConfirmAnim.setLocation(squad.getLocation());
                }
            }
            // The script hook gets the item id for all three kinds of item.
            ScriptManager.OnCardBought(selectedItem.ItemName);
            // These two assignments start the finish: HandleInput now waits for the countdown to
            // pass 0.
            _doInfoPanel = true;
            _exitCountdown = 1.0f;

            AudioManager.PlayCue(ConfirmButton.Data.ActionSound);
        }

        /// <summary>
        /// Runs every frame: it advances the purchase countdown, keeps the description panel and
        /// connector lines on the selected item, and drives the staggered fade-in.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The menu audio filter follows the screen transition and reaches full strength when
            // TransitionPosition is 0.
            AudioManager.SetMenuFilterIntensity(1 - TransitionPosition);

            // Decremented every frame whether a purchase is under way or not; BuyCard resets it to
            // 1, so earlier frames have no effect.
            _exitCountdown -= elapsed;

            InventoryComponent selectedItem = CardPane.getSelected() as InventoryComponent;
            if (selectedItem != null)
            {
                selectedItem.Highlight = true;
                // The panel is refreshed every frame, so anything showInfo sets is rewritten while
                // the selection stays the same.
                showInfo(selectedItem);

                ElbowLineStart.setLocation(selectedItem.getLocation() + ElbowLineStart.Data.GetOffset());
                ElbowLineHorizontal.setLocation(selectedItem.getLocation() + ElbowLineHorizontal.Data.GetOffset());
                // Horizontal stretch comes from the gap between item and panel in hundreds of
                // pixels, less 40. An item at X 640 and a panel at X 200 give (640 - 200 - 40) /
                // 100 = 4.
                float stretch = (selectedItem.getLocation().X - DescriptionPanel.getLocation().X - 40) / 100;
                ElbowLineHorizontal.StretchX = stretch;
            }

            // Staggered fade-in: each frame the first item whose icon is below 0.8 opacity is
            // given target 1 and the loop stops. The next item therefore starts only when the one
            // before it is at least 80% visible.
            if (TransitionPosition <= 0 && !_doInfoPanel && !_doExit)
            {
                foreach (GUIComponent squad in CardPane.getItems())
                {
                    InventoryComponent item = squad as InventoryComponent;
                    if (item.Icon.FadeOpacity < .8F)
                    {
                        item.SetFadeTarget(1);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Both handlers only close the screen. They skip the store rotation, audio restore and
        /// World.resume that exit performs.
        /// </summary>
        private void onCancel()
        {
            ExitScreen();
        }

        private void onConfirm()
        {
            ExitScreen();
        }

        /// <summary>
        /// Fills the description panel for one item. The item's ItemType chooses which of the
        /// active, upgrade and passive sections are shown and where their text comes from.
        /// </summary>
        private void showInfo(InventoryComponent item)
        {
            if (item.ItemName == null)
            {
                showEmptyInfo();
                return;
            }
            Player player = PlayerManager.getPlayer();
            PlayerUnit unit = player.getUnit();

            SelectionName.setText(GameDataManager.getDisplayName(item.ItemName));
            SelectionType.setText(GameDataManager.getDisplayName(item.ItemType));
            // The item's description parameters, such as XPBONUSPERCENT, are copied first so that
            // they apply to the text set next.
            SelectionDescription.CopyParams(item.ItemDescription);
            SelectionDescription.setText(GameDataManager.getDescription(item.ItemName));

            if (item.ItemType == "WeaponType")
            {
                ActiveDescriptionTitle.FadeTarget = 1;
                ActiveDescription.FadeTarget = 1;
                ActiveDescription.setText(GameDataManager.GetShortDescription(item.ItemName));
                // The base power label becomes the first parameter of the weapon's short
                // description.
                ActiveDescription.AddFirstParam(GameDataManager.getDisplayName("BasePower"));
                WeaponData weaponData = GameDataManager.getWeaponData(item.ItemName);
                // With weapon data, the selection text switches to the weapon's generic help, and
                // the upgrade section shows its upgrade help. Without it, both sections get empty
                // text.
                if (weaponData != null)
                {
                    SelectionDescription.setText(GameDataManager.GetShortDescription(weaponData.GenericHelpTextId));
                    UpgradeDescriptionTitle.FadeTarget = 1;
                    UpgradeDescription.FadeTarget = 1;
                    UpgradeDescription.setText(GameDataManager.GetShortDescription(weaponData.UpgradeHelpTextId));
                }
                else
                {
                    ActiveDescription.setText(String.Empty);
                    UpgradeDescription.setText(String.Empty);
                }
                PassiveDescriptionTitle.FadeTarget = 0;
                PassiveIcon.FadeTarget = 0;
                // The passive section is shown only if passive slots exist and the player unit's
                // own upgrade list has an entry named after this weapon. Otherwise the title and
                // icon keep target 0.
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE) > 0)
                {
                    foreach (UpgradeData upgradeData in unit.getData().Upgrades)
                    {
                        if (upgradeData.m_name == item.ItemName)
                        {
                            PassiveDescriptionTitle.FadeTarget = 1;
                            PassiveDescription.FadeTarget = 1;
                            PassiveDescription.setText(upgradeData.GetShortDescription());
                            PassiveIcon.FadeTarget = 1;
                            break;
                        }
                    }
                }
            }
            else if (item.ItemType == "MetaUpgrade")
            {
                SelectionDescription.setText(GameDataManager.GetShortDescription(item.ItemName));
                ActiveDescriptionTitle.FadeTarget = 0;
                ActiveDescription.FadeTarget = 0;
                ActiveIcon.FadeTarget = 0;
                UpgradeDescriptionTitle.FadeTarget = 0;
                UpgradeDescription.FadeTarget = 0;
                UpgradeIcon.FadeTarget = 0;
                PassiveDescriptionTitle.FadeTarget = 0;
                PassiveDescription.FadeTarget = 0;
                PassiveIcon.FadeTarget = 0;

                // After every section has been hidden, the active section is reused with its
                // alternate title, the additional description and the alternate icon.
                ActiveDescriptionTitle.ShowText(GameDataManager.getDisplayName(ActiveDescriptionTitle.Data.AlternateHelpTextId));
                ActiveDescription.ShowText(GameDataManager.GetAdditionalDescription(item.ItemName));
                ActiveIcon.FadeTarget = 1;
                ActiveIcon.UseAlternateGraphic();
            }
            else if (item.ItemType == "Idol")
            {
                SelectionDescription.setText(GameDataManager.GetShortDescription(item.ItemName));
                // Idols reuse the active section under a limiter title, with the tertiary icon and
                // the same truncated XP percent that the constructor computes.
                ActiveDescriptionTitle.ShowText(GameDataManager.getDisplayName("CardBuyScreen_LimiterDescriptionTitle"));
                ActiveDescription.ShowText(GameDataManager.GetAdditionalDescription(item.ItemName));
                ActiveIcon.UseTertiaryGraphic();

                double xpModifier = ScriptManager.LuaInterface.GetNumber("XP_BONUS_FACTORS." + item.ItemName);
                ActiveDescription.AddParam("XPBONUSPERCENT", ((int)(xpModifier*100)).ToString() + "%");
                UpgradeDescriptionTitle.FadeTarget = 0;
                UpgradeDescription.FadeTarget = 0;
                UpgradeIcon.FadeTarget = 0;
                PassiveDescriptionTitle.FadeTarget = 0;
                PassiveDescription.FadeTarget = 0;
                PassiveIcon.FadeTarget = 0;
            }
            else
            {
                // Items of any other type show only the name, type and main description.
                ActiveDescriptionTitle.FadeTarget = 0;
                ActiveDescription.FadeTarget = 0;
                UpgradeDescriptionTitle.FadeTarget = 0;
                UpgradeDescription.FadeTarget = 0;
                PassiveDescriptionTitle.FadeTarget = 0;
                PassiveDescription.FadeTarget = 0;
            }
        }

        /// <summary>
        /// Placeholder panel for an item with no ItemName: the image is cleared and a fixed
        /// empty-slot text is shown.
        /// </summary>
        private void showEmptyInfo()
        {
            SelectionName.setText(GameDataManager.getDisplayName("Empty"));
            SelectionName.clear();
            SelectionImage.clear();
            SelectionDescription.setText(GameDataManager.getDisplayName("EmptySpiritSlotInfo"));
        }

        /// <summary>
        /// Ends the screen. Every listed item, including the bought one and non-card items, is sent
        /// to the back of the deck's store by ItemName; then audio and the world are restored and
        /// the unlock achievements are checked.
        /// </summary>
        public void exit()
        {
            Deck deck = PlayerManager.getPlayer().Deck;
            foreach (InventoryComponent squad in CardPane.getItems())
            {
                deck.SendToBackOfStore(squad.ItemName);
            }
            ExitScreen();
            // Reverses the constructor's audio changes before gameplay resumes.
            AudioManager.SetMenuFilterIntensity(0F);
            AudioManager.SetPauseEffects(false);
            World.resume();

            // check for achievements
            if (deck.CalcNumUniqueCards() >= 16)
                ProgressHelper.UnlockAchievement("AchUnlockAllFunctions");
            if (EnemyUpgradeScreen.CalcNumUnlocked() >= 10)
                ProgressHelper.UnlockAchievement("AchUnlockAllLimiters");
            // The slot achievement needs both counts at 4 or more; 4 upgrade slots with 3 passive
            // slots does not qualify.
            if (Card.NumUpgradeSlots() >= 4 && ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE) >= 4)
                ProgressHelper.UnlockAchievement("AchUnlockAllSlots");
            if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.SUPPLY_BONUS) >= 16)
                ProgressHelper.UnlockAchievement("AchUnlockAllMem");
        }

        /// <summary>
        /// Draws the screen's render texture as one screen-space quad at native scale. Its opacity
        /// is 1 - TransitionPosition, so a transition position of 0.25 gives 75% opacity.
        /// </summary>
        public override void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture)
        {
            float scale = GUIConstants.SCALED_TO_NATIVE_RATIO.X;
            Vector2 origin = Vector2.Zero;
            float rotation = 0;
            Vector2 drawLocation = getDrawLocation();

            Drawable drawable;
            DrawManager.getDrawable(out drawable);

            drawable.Texture = texture;
            drawable.Location = drawLocation;
            drawable.Rotation = rotation;
            drawable.Origin = origin;
            drawable.ScaleVector = new Vector2(scale);
            drawable.SpriteEffect = FullscreenSpriteEffect;
            drawable.MeshType = RenderMeshType.SimpleQuad;
            drawable.Color = Functions.setOpacity(Color.White, 1 - TransitionPosition);
            drawable.ScreenSpace = true;
            DrawManager.Begin(spriteBatch, BlendState.AlphaBlend);
            DrawManager.Draw(spriteBatch, ref drawable);
            DrawManager.End();
        }
    }
}
