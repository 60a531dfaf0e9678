/*
 * Builds and runs a tabbed inspect screen for either a player card or an enemy upgrade, depending
 * on which constructor argument is non-null. The constructor creates every component, fills text
 * from GameDataManager and the player's deck, loads one of two XML layouts, then lays the combo
 * items out in a grid. HandleInput changes TabIndex and scrolls the bio text. Update reads
 * TabIndex each frame, fades every panel target to zero, then raises only the selected tab's
 * parts. SetupBioText reveals lore from saved progress flags, records how much was seen and may
 * unlock achievements.
 */
namespace FENRELIX.Code.GUI
{
    using FENRELIX.Code.GUI.Input;
    using FENRELIX.Code.Players;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The Bio tab (TabIndex 0) exists for both kinds of inspection. The Details (1) and Upgrades
    /// (2) tabs are only built for a card. Card-only components stay null otherwise, so code that
    /// touches them either checks InspectCard or runs only on tabs 1 and 2, which the enemy view
    /// never reaches.
    /// </summary>
    public class InspectScreen : MenuScreen
    {
        public GUIComponentImage TitleIcon { get; set; }

        public GUIComponentImage TitleLine { get; set; }

        public GUIComponentImage BackgroundRight { get; set; }

        /// <summary>
        /// Update moves this under the selected tab's title line. HandleInput plays its
        /// Data.ActionSound whenever a shoulder or trigger button steps the tab.
        /// </summary>
        public GUIComponentImage TabHighlight { get; set; }

        public GUIComponentTextBox TextTitleA { get; set; }

        public GUIComponentTextBox TextTitleB { get; set; }

        public GUIComponentTextBox TextSubtitleA { get; set; }

        public GUIComponentTextBox TextSubtitleB { get; set; }

        public GUIComponentTextBox TextBodyA { get; set; }

        public GUIComponentTextBox TextBodyB { get; set; }

        public GUIComponentTextBox TextCommentA { get; set; }

        public GUIComponentTextBox TextCommentB { get; set; }

        public GUIComponentTextBox TextStat { get; set; }

        public GUIComponentImage BioTabTitleIcon { get; set; }

        public GUIComponentImage BioTabTitleLine { get; set; }

        public GUIComponentText BioTabTitleText { get; set; }

        /// <summary>
        /// Shows the weapon's Portrait for a card, or the enemy upgrade's Portrait.
        /// </summary>
        public GUIComponentImage BioImage { get; set; }

        public GUIComponentTextBox BioSummary { get; set; }

        /// <summary>
        /// The only text HandleInput scrolls, whatever tab is showing. Update reads its scroll
        /// offset to decide which scroll arrows to show, and SetupBioText rebuilds its text from
        /// progress flags.
        /// </summary>
        public GUIComponentTextBox BioDetails { get; set; }

        /// <summary>
        /// Hint text chosen by SetupBioText. It flashes until the last stage is reached.
        /// </summary>
        public GUIComponentTextBox BioCompletionInstructions { get; set; }

        /// <summary>
        /// Filled and shown only for an enemy upgrade. The local count comes from ProgressManager
        /// and the global count from App.Stats.
        /// </summary>
        public GUIComponentText BioKills { get; set; }

        public GUIComponentText BioGlobalKills { get; set; }

        public GUIComponentImage BioProgressBackground { get; set; }

        public GUIComponentText BioProgressLabel { get; set; }

        /// <summary>
        /// These three icons switch to their alternate graphic on tab 0 once the matching
        /// ACTIVES_USED, UPGRADES_USED or PASSIVES_USED flag is set for the card.
        /// </summary>
        public GUIComponentImage BioProgressActive { get; set; }

        public GUIComponentImage BioProgressUpgrade { get; set; }

        public GUIComponentImage BioProgressPassive { get; set; }

        public GUIComponentImage DetailsTabTitleIcon { get; set; }

        public GUIComponentImage DetailsTabTitleLine { get; set; }

        public GUIComponentText DetailsTabTitleText { get; set; }

        public GUIComponentImage DetailsImage { get; set; }

        public GUIComponentText DetailsUsageDescription { get; set; }

        public GUIComponentText DetailsActiveTitle { get; set; }

        public GUIComponentTextBox DetailsActiveDescription { get; set; }

        /// <summary>
        /// Each of the three sections (active, upgrade, passive) has an image shown when its usage
        /// flag is set, a local usage-rate text and a global usage-rate text.
        /// </summary>
        public GUIComponentImage ActiveUsedImage { get; set; }

        public GUIComponentText ActiveUsedText { get; set; }

        public GUIComponentText GlobalActiveUsedText { get; set; }

        public GUIComponentText DetailsUpgradeTitle { get; set; }

        public GUIComponentTextBox DetailsUpgradeDescription { get; set; }

        public GUIComponentImage UpgradeUsedImage { get; set; }

        public GUIComponentText UpgradeUsedText { get; set; }

        public GUIComponentText GlobalUpgradeUsedText { get; set; }

        public GUIComponentText DetailsPassiveTitle { get; set; }

        public GUIComponentTextBox DetailsPassiveDescription { get; set; }

        public GUIComponentImage PassiveUsedImage { get; set; }

        public GUIComponentText PassiveUsedText { get; set; }

        public GUIComponentText GlobalPassiveUsedText { get; set; }

        public GUIComponentImage UpgradesTabTitleIcon { get; set; }

        public GUIComponentImage UpgradesTabTitleLine { get; set; }

        public GUIComponentText UpgradesTabTitleText { get; set; }

        /// <summary>
        /// Created only for a card. Its layout Data supplies the first grid cell's position and the
        /// cell width and height used to place UpgradeList entries.
        /// </summary>
        public GUIComponentImage UpgradeListData { get; set; }

        /// <summary>
        /// One entry per eligible combo found in the constructor. The entries are faded in only
        /// while tab 2 is selected.
        /// </summary>
        public List<InventoryComponent> UpgradeList { get; set; }

        /// <summary>
        /// Faded in by Update only while BioDetails can scroll further in their direction. Holding
        /// a mouse button over one also scrolls.
        /// </summary>
        public GUIComponentAnimation UpArrow { get; set; }

        public GUIComponentAnimation DownArrow { get; set; }

        /// <summary>
        /// Card-only tab-switch hints. Update shows them only when the mouse is not in use.
        /// </summary>
        public GUIComponentAnimation LeftArrow { get; set; }

        public GUIComponentAnimation RightArrow { get; set; }

        public GUIComponentImage LeftIcon { get; set; }

        public GUIComponentImage RightIcon { get; set; }

        /// <summary>
        /// Null when an enemy upgrade is being inspected. Most card paths read its Name.
        /// </summary>
        private FENRELIX.Code.Players.Card InspectCard { get; set; }

        /// <summary>
        /// Non-null only for enemy inspection. It selects the single-tab layout and the limiter bio
        /// text.
        /// </summary>
        private UpgradeData InspectUpgrade { get; set; }

        /// <summary>
        /// 0 = Bio, 1 = Details, 2 = Upgrades. It is set by the shoulder and trigger buttons, by
        /// clicking tab title lines, and forced to 0 for an enemy upgrade.
        /// </summary>
        private int TabIndex { get; set; }

        /// <summary>
        /// With a card, the Details and Upgrades components are created and InspectScreen.xml is
        /// loaded. With only an enemy upgrade, just the Bio tab exists and
        /// EnemyUpgradeInspectScreen.xml is loaded. Text is filled before Load, and grid placement
        /// and SetupBioText run after it.
        /// </summary>
        public InspectScreen(ScreenManager screenManager, FENRELIX.Code.Players.Card card, UpgradeData enemyUpgrade = null) : base(screenManager)
        {
            // Both references are stored first because GetName, called below for the title and
            // data lookups, reads them.
            this.InspectCard = card;
            this.InspectUpgrade = enemyUpgrade;
            this.CreateBack();
            this.addComponent(this.TitleIcon = new GUIComponentImage());
            this.addComponent(this.TitleLine = new GUIComponentImage());
            this.addComponent(this.TitleText = new GUIComponentText());
            this.CreateBackground(null);
            this.addComponent(this.BackgroundRight = new GUIComponentImage());
            this.addComponent(this.TabHighlight = new GUIComponentImage());
            this.TitleText = MenuScreen.createTitleText(this);
            this.addComponent(this.BioTabTitleIcon = new GUIComponentImage());
            this.addComponent(this.BioTabTitleLine = new GUIComponentImage());
            // Clicking a tab's title line selects that tab through OnActivated. The Details and
            // Upgrades lines get the same wiring in the card block.
            this.BioTabTitleLine.OnActivated = new Action(this.SelectTabA);
            this.addComponent(this.BioTabTitleText = new GUIComponentText());
            this.addComponent(this.BioImage = new GUIComponentImage());
            this.addComponent(this.BioSummary = new GUIComponentTextBox());
            this.addComponent(this.BioDetails = new GUIComponentTextBox());
            this.addComponent(this.BioCompletionInstructions = new GUIComponentTextBox());
            this.addComponent(this.BioKills = new GUIComponentText());
            this.addComponent(this.BioGlobalKills = new GUIComponentText());
            this.addComponent(this.TextTitleA = new GUIComponentTextBox());
            this.addComponent(this.TextTitleB = new GUIComponentTextBox());
            this.addComponent(this.TextSubtitleA = new GUIComponentTextBox());
            this.addComponent(this.TextSubtitleB = new GUIComponentTextBox());
            this.addComponent(this.TextBodyA = new GUIComponentTextBox());
            this.addComponent(this.TextBodyB = new GUIComponentTextBox());
            this.addComponent(this.TextCommentA = new GUIComponentTextBox());
            this.addComponent(this.TextCommentB = new GUIComponentTextBox());
            this.addComponent(this.TextStat = new GUIComponentTextBox());
            this.addComponent(this.BioProgressBackground = new GUIComponentImage());
            this.addComponent(this.BioProgressLabel = new GUIComponentText());
            this.addComponent(this.BioProgressActive = new GUIComponentImage());
            this.addComponent(this.BioProgressUpgrade = new GUIComponentImage());
            this.addComponent(this.BioProgressPassive = new GUIComponentImage());
            // Everything in this block belongs to the Details and Upgrades tabs or to the left and
            // right hints, so none of it exists for an enemy upgrade.
            if (this.InspectCard != null)
            {
                // ItemName comes from the card here. The enemy branch further down sets it from
                // the upgrade's m_name instead.
                this.ItemName = this.InspectCard.Name;
                this.addComponent(this.DetailsTabTitleIcon = new GUIComponentImage());
                this.addComponent(this.DetailsTabTitleLine = new GUIComponentImage());
                this.DetailsTabTitleLine.OnActivated = new Action(this.SelectTabB);
                this.addComponent(this.DetailsTabTitleText = new GUIComponentText());
                this.addComponent(this.DetailsImage = new GUIComponentImage());
                this.addComponent(this.DetailsUsageDescription = new GUIComponentText());
                this.addComponent(this.DetailsActiveTitle = new GUIComponentText());
                this.addComponent(this.DetailsActiveDescription = new GUIComponentTextBox());
                this.addComponent(this.ActiveUsedImage = new GUIComponentImage());
                this.addComponent(this.ActiveUsedText = new GUIComponentText());
                this.addComponent(this.GlobalActiveUsedText = new GUIComponentText());
                this.addComponent(this.DetailsUpgradeTitle = new GUIComponentText());
                this.addComponent(this.DetailsUpgradeDescription = new GUIComponentTextBox());
                this.addComponent(this.UpgradeUsedImage = new GUIComponentImage());
                this.addComponent(this.UpgradeUsedText = new GUIComponentText());
                this.addComponent(this.GlobalUpgradeUsedText = new GUIComponentText());
                this.addComponent(this.DetailsPassiveTitle = new GUIComponentText());
                this.addComponent(this.DetailsPassiveDescription = new GUIComponentTextBox());
                this.addComponent(this.PassiveUsedImage = new GUIComponentImage());
                this.addComponent(this.PassiveUsedText = new GUIComponentText());
                this.addComponent(this.GlobalPassiveUsedText = new GUIComponentText());
                this.addComponent(this.UpgradesTabTitleIcon = new GUIComponentImage());
                this.addComponent(this.UpgradesTabTitleLine = new GUIComponentImage());
                this.UpgradesTabTitleLine.OnActivated = new Action(this.SelectTabC);
                this.addComponent(this.UpgradesTabTitleText = new GUIComponentText());
                this.addComponent(this.UpgradeListData = new GUIComponentImage());
                // The list starts empty and is filled by the combo loop below only when weapon
                // data is found.
                this.UpgradeList = new List<InventoryComponent>();
                this.addComponent(this.LeftArrow = new GUIComponentAnimation());
                this.addComponent(this.RightArrow = new GUIComponentAnimation());
                this.addComponent(this.LeftIcon = new GUIComponentImage());
                this.addComponent(this.RightIcon = new GUIComponentImage());
            }
            // Created in both modes, because both have a scrollable BioDetails.
            this.addComponent(this.UpArrow = new GUIComponentAnimation());
            this.addComponent(this.DownArrow = new GUIComponentAnimation());
            // The confirm button is created but hidden and disabled, so the cancel button is the
            // only on-screen way to leave.
            this.ConfirmButton = MenuScreen.createConfirmButtonOnly(this);
            this.ConfirmButton.HideAndDisable();
            this.CancelButton = MenuScreen.createCancelButton(this);
            this.CancelButton.OnActivated = new Action(this.exit);
            this.setupInfoPanel();
            // The title is the display name of the card, or of the upgrade when no card is given.
            this.TitleText.ShowText(GameDataManager.getDisplayName(this.GetName()));
            // Weapon data is looked up by GetName(), but this branch then reads InspectCard.Name
            // throughout, so it expects the name to have come from a card.
            WeaponData weaponData = GameDataManager.getWeaponData(this.GetName());
            UpgradeData upgradeData;
            FENRELIX.Code.Players.Deck deck;
            FENRELIX.Code.Players.Card upgradeCard;
            InventoryComponent item;
            int cost;
            string index;
            if (weaponData != null)
            {
                this.BioImage.ShowTexture(weaponData.Portrait);
                this.BioSummary.ShowText(GameDataManager.GetShortDescription(weaponData.BioHelpTextId));
                this.BioDetails.ShowText(GameDataManager.GetAdditionalDescription(weaponData.BioHelpTextId));
                this.DetailsImage.ShowTexture(weaponData.Icon);
                this.DetailsActiveDescription.setText(GameDataManager.GetShortDescription(this.InspectCard.Name));
                // Separator string appended between the short and the additional description. The
                // same pattern is used for every multi-paragraph text on this screen.
                this.DetailsActiveDescription.addText(" \\n \\n ");
                this.DetailsActiveDescription.addText(GameDataManager.GetAdditionalDescription(this.InspectCard.Name));
                this.DetailsUpgradeDescription.setText(GameDataManager.getDescription(weaponData.UpgradeHelpTextId));
                this.DetailsUpgradeDescription.addText(" \\n \\n ");
                this.DetailsUpgradeDescription.addText(GameDataManager.getDisplayName("InspectScreen_MoreUpgrades"));
                // The upgrade data is first looked up on the first player unit. If that unit has
                // none for this card, the lookup is repeated on its Partner. The passive
                // description stays empty when neither has data.
                upgradeData = PlayerManager.getFirstPlayerUnit().getUpgradeData(this.InspectCard.Name);
                if (upgradeData == null)
                {
                    upgradeData = PlayerManager.getFirstPlayerUnit().Partner.getUpgradeData(card.Name);
                }
                if (upgradeData != null)
                {
                    this.DetailsPassiveDescription.setText(upgradeData.GetShortDescription());
                    this.DetailsPassiveDescription.addText(" \\n \\n ");
                    this.DetailsPassiveDescription.addText(upgradeData.GetAdditionalDescription());
                }
                // Builds the combo list. Each upgrade listed in the weapon data is kept only if
                // the player's deck holds a WEAPON card of that name.
                foreach (UpgradeData current in weaponData.m_upgrades)
                {
                    deck = PlayerManager.getPlayer().Deck;
                    upgradeCard = deck.GetCard(current.m_name, FENRELIX.Code.Players.Card.CardType.WEAPON);
                    if (upgradeCard != null)
                    {
                        // The inspected card can only combine with itself when the deck holds at
                        // least two copies. For example, an upgrade sharing the card's name with
                        // one copy in the deck is skipped, but with two copies it is listed.
                        if (!(upgradeCard.Name == this.InspectCard.Name) || deck.CalcNumCards(upgradeCard.Name) > 1)
                        {
                            // Each item is added both to UpgradeList, for fading and placement,
                            // and as a screen component, so it is updated and drawn with the rest.
                            item = new InventoryComponent(this.InspectCard.Name, upgradeCard.GetIconName(), Vector2.Zero);
                            item.Name = "Card";
                            item.ItemType = "WeaponType";
                            this.UpgradeList.Add(item);
                            this.addComponent(item);
                            // Every part starts fully transparent. SetFadeTarget(0f) then keeps
                            // the item hidden until tab 2 raises the target to 1.
                            item.ItemBackground.FadeOpacity = 0f;
                            item.IconBack.FadeOpacity = 0f;
                            item.Icon.FadeOpacity = 0f;
                            item.AnimatedIcon.FadeOpacity = 0f;
                            item.IconFront.FadeOpacity = 0f;
                            item.NameText.FadeOpacity = 0f;
                            item.ItemDescription.FadeOpacity = 0f;
                            item.TextHighlight.FadeOpacity = 0f;
                            item.Checkmark.FadeOpacity = 0f;
                            cost = upgradeCard.GetCost();
                            // The cost picks a texture by number. For example, cost 3 loads the
                            // path ending in icon_mem_3.
                            item.CostImage.setTexture("GUI\\Icons\\Iconographic\\icon_mem_" + cost);
                            item.SetFadeTarget(0f);
                            // " + " and the upgrade's display name are appended to whatever name
                            // text the InventoryComponent already holds.
                            item.NameText.addText(" + ");
                            item.NameText.addText(GameDataManager.getDisplayName(upgradeCard.Name));
                            item.ItemDescription.setText(current.GetShortDescription());
                            // The upgrade's short description takes the inspected card's display
                            // name as its first parameter.
                            item.ItemDescription.AddFirstParam(GameDataManager.getDisplayName(this.InspectCard.Name));
                            // The combo key joins the upgrade name, "On" and the card name. For
                            // example, upgrade A on card B gives "AOnB". The checkmark is set when
                            // COMBOS_USED holds that key.
                            index = upgradeCard.Name + "On" + this.InspectCard.Name;
                            if (ProgressManager.hasFlag(ProgressManager.FlagSet.COMBOS_USED, index))
                            {
                                item.Check = true;
                            }
                        }
                    }
                }
            }
            else if (this.InspectUpgrade != null)
            {
                // The enemy branch only fills the name, portrait and summary. Its BioDetails text
                // is written later by SetupBioText.
                this.ItemName = this.InspectUpgrade.m_name;
                this.BioImage.ShowTexture(this.InspectUpgrade.Portrait);
                this.BioSummary.ShowText(GameDataManager.getDescription(this.InspectUpgrade.BioSummaryHelpTextId));
            }
            // Load runs after every component has been added and filled, and before any code below
            // that reads layout data such as UpgradeListData.Data.
            if (this.InspectCard != null)
            {
                this.Load("Content\\Game\\GUI\\InspectScreen.xml");
            }
            else if (this.InspectUpgrade != null)
            {
                this.Load("Content\\Game\\GUI\\EnemyUpgradeInspectScreen.xml");
                // An enemy upgrade has only the Bio tab, so the index is pinned to 0.
                this.TabIndex = 0;
            }
            Vector2 location;
            int placedCount;
            // UpgradeListData is only created for a card, so the grid placement is skipped for an
            // enemy upgrade.
            if (this.UpgradeListData != null)
            {
                // Items are placed left to right from this position, four per row. For example,
                // with cell width w and height h starting at (x, y), items 1–4 go at x, x+w, x+2w
                // and x+3w. Item 5 starts a new row at Data.X, y+h.
                location = this.UpgradeListData.Data.GetLocation();
                placedCount = 0;
                foreach (InventoryComponent upgradeItem in this.UpgradeList)
                {
                    upgradeItem.setLocation(location);
                    placedCount++;
                    // After each fourth item the next row begins. X resets to Data.X and Y steps
                    // by one cell height.
                    if (placedCount % 4 == 0)
                    {
                        location.Y += this.UpgradeListData.Data.Height;
                        location.X = (float)this.UpgradeListData.Data.X;
                    }
                    else
                    {
                        location.X += this.UpgradeListData.Data.Width;
                    }
                }
            }
            // Bio text is built last, after Load, so the layout-driven components it writes to are
            // already configured.
            this.SetupBioText();
            // The scroll arrows start flashing in both modes. The left and right hints flash only
            // when they were created, which is for a card.
            this.UpArrow.DefaultFlash();
            this.DownArrow.DefaultFlash();
            if (this.InspectCard != null)
            {
                this.LeftArrow.DefaultFlash();
                this.RightArrow.DefaultFlash();
                this.LeftIcon.DefaultFlash();
                this.RightIcon.DefaultFlash();
            }
        }

        /// <summary>
        /// Returns the card's name, else the enemy upgrade's m_name, else null. The title and the
        /// weapon data lookup both go through this.
        /// </summary>
        private string GetName()
        {
            if (this.InspectCard != null)
            {
                return this.InspectCard.Name;
            }
            if (this.InspectUpgrade != null)
            {
                return this.InspectUpgrade.m_name;
            }
            return null;
        }

        /// <summary>
        /// Order matters here. The info panel may consume input first, then the screen ignores
        /// input for half a second after opening. After that it steps tabs, scrolls BioDetails,
        /// bounds TabIndex, refreshes hover state and finally hands input to the base screen.
        /// </summary>
        public override void HandleInput(InputHandler input)
        {
            // A false result from the info panel ends input handling for this frame. Nothing below
            // runs, including base.HandleInput.
            if (!this.HandleInfoPanelInput(input))
            {
                return;
            }
            // Input is ignored until 0.5 seconds after OpenTime. This stops a button press that
            // opened the screen from also acting on it.
            if (!ScreenManager.isTimePast(this.OpenTime + 0.5f))
            {
                return;
            }
            // These steps may take TabIndex out of range. It is brought back within bounds by the
            // Functions.wrap call further down in this method.
            if (input.wasButtonPressed(Buttons.LeftShoulder) || input.wasButtonPressed(Buttons.LeftTrigger))
            {
                TabIndex -= 1;
                AudioManager.PlayCue(TabHighlight.Data.ActionSound);
            }

            else if (input.wasButtonPressed(Buttons.RightShoulder) || input.wasButtonPressed(Buttons.RightTrigger))
            {
                TabIndex += 1;
                AudioManager.PlayCue(TabHighlight.Data.ActionSound);
            }
            // Scrolling comes from the up and down input, the scroll wheel, or holding a mouse
            // button over an arrow. Up is checked first, so it wins if both directions are
            // present.
            int scrollWheelChange = input.getScrollWheelChange();
            if (input.isUpPressed() || scrollWheelChange > 0 || (this.UpArrow.isUnderCursor() && input.isLeftOrRightMouseButtonDown()))
            {
                float speedScale = 1f;
                if (scrollWheelChange != 0)
                {
                    // The wheel scales scroll speed by its change divided by 10. For example, a
                    // change of 120 gives 12 times ScrollSpeed, while key or arrow scrolling uses
                    // 1 times ScrollSpeed.
                    speedScale *= (float)Math.Abs(scrollWheelChange) / 10f;
                }
                this.BioDetails.scrollUp(this.BioDetails.Data.ScrollSpeed * speedScale);
            }
            else if (input.isDownPressed() || scrollWheelChange < 0 || (this.DownArrow.isUnderCursor() && input.isLeftOrRightMouseButtonDown()))
            {
                float speedScale = 1f;
                if (scrollWheelChange != 0)
                {
                    speedScale *= (float)Math.Abs(scrollWheelChange) / 10f;
                }
                this.BioDetails.scrollDown(this.BioDetails.Data.ScrollSpeed * speedScale);
            }
            // There are three tabs for a card and one for an enemy upgrade.
            int tabCount = 3;
            if (this.InspectUpgrade != null)
            {
                tabCount = 1;
            }
            // Bounds 0 and tabCount - 1 are passed to Functions.wrap. For an enemy upgrade the
            // only allowed value is 0.
            this.TabIndex = Functions.wrap(this.TabIndex, 0, tabCount - 1);
            // Hover flags are cleared on every pass and set again only for a title line under the
            // cursor. The Details and Upgrades lines are skipped when they were never created.
            this.BioTabTitleLine.HasMouseOver = false;
            if (this.DetailsTabTitleLine != null)
            {
                this.DetailsTabTitleLine.HasMouseOver = false;
            }
            if (this.UpgradesTabTitleLine != null)
            {
                this.UpgradesTabTitleLine.HasMouseOver = false;
            }
            // The hover highlight uses the alternate graphic. Update resets each line to its
            // normal Graphic every frame, so the highlight lasts only while it is re-applied here.
            if (ConfigOptions.UseMouse)
            {
                if (this.BioTabTitleLine.isUnderCursor())
                {
                    this.BioTabTitleLine.UseAlternateGraphic();
                    this.BioTabTitleLine.HasMouseOver = true;
                }
                if (this.DetailsTabTitleLine != null)
                {
                    if (this.DetailsTabTitleLine.isUnderCursor())
                    {
                        this.DetailsTabTitleLine.UseAlternateGraphic();
                        this.DetailsTabTitleLine.HasMouseOver = true;
                    }
                }
                if (this.UpgradesTabTitleLine != null)
                {
                    if (this.UpgradesTabTitleLine.isUnderCursor())
                    {
                        this.UpgradesTabTitleLine.UseAlternateGraphic();
                        this.UpgradesTabTitleLine.HasMouseOver = true;
                    }
                }
            }
            // The base screen receives input after TabIndex has been adjusted and bounded.
            base.HandleInput(input);
        }

        /// <summary>
        /// Each frame, every tab's components get fade target 0 and the title lines their normal
        /// graphic. The branch for the current TabIndex then raises its own parts to 1. Adding a
        /// component to a tab therefore needs both the reset here and the raise in that tab's
        /// branch.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The menu audio filter strength follows the transition. It is 1 when the screen is
            // fully open (TransitionPosition 0) and falls to 0 as the screen transitions out.
            AudioManager.SetMenuFilterIntensity(1f - this.TransitionPosition);
            this.BackgroundRight.FadeTarget = 0f;
            this.BioTabTitleLine.setTexture(this.BioTabTitleLine.Data.Graphic);
            this.BioImage.FadeTarget = 0f;
            this.BioSummary.FadeTarget = 0f;
            this.BioDetails.FadeTarget = 0f;
            this.BioCompletionInstructions.FadeTarget = 0f;
            this.BioProgressBackground.FadeTarget = 0f;
            this.BioProgressLabel.FadeTarget = 0f;
            this.BioProgressActive.FadeTarget = 0f;
            this.BioProgressUpgrade.FadeTarget = 0f;
            this.BioProgressPassive.FadeTarget = 0f;
            // The Details and Upgrades components exist only for a card, so their reset is
            // guarded.
            if (this.InspectCard != null)
            {
                this.DetailsTabTitleLine.setTexture(this.DetailsTabTitleLine.Data.Graphic);
                this.DetailsImage.FadeTarget = 0f;
                this.DetailsUsageDescription.FadeTarget = 0f;
                this.DetailsActiveTitle.FadeTarget = 0f;
                this.DetailsActiveDescription.FadeTarget = 0f;
                this.DetailsUpgradeTitle.FadeTarget = 0f;
                this.DetailsUpgradeDescription.FadeTarget = 0f;
                this.DetailsPassiveTitle.FadeTarget = 0f;
                this.DetailsPassiveDescription.FadeTarget = 0f;
                foreach (InventoryComponent current in this.UpgradeList)
                {
                    current.SetFadeTarget(0f);
                }
                this.ActiveUsedImage.FadeTarget = 0f;
                this.ActiveUsedText.FadeTarget = 0f;
                this.GlobalActiveUsedText.FadeTarget = 0f;
                this.UpgradeUsedImage.FadeTarget = 0f;
                this.UpgradeUsedText.FadeTarget = 0f;
                this.GlobalUpgradeUsedText.FadeTarget = 0f;
                this.PassiveUsedImage.FadeTarget = 0f;
                this.PassiveUsedText.FadeTarget = 0f;
                this.GlobalPassiveUsedText.FadeTarget = 0f;
                this.UpgradesTabTitleLine.setTexture(this.UpgradesTabTitleLine.Data.Graphic);
            }
            this.UpArrow.FadeTarget = 0f;
            this.DownArrow.FadeTarget = 0f;
            int usedCount;
            int upgradesUsedCount;
            // Tab 0 is the Bio tab, used for both cards and enemy upgrades.
            if (this.TabIndex == 0)
            {
                // The highlight moves to the tab's title line location plus the offset from its
                // own layout data. Tabs 1 and 2 follow the same pattern.
                this.TabHighlight.InitMoveTarget(this.BioTabTitleLine.getLocation() + this.TabHighlight.Data.GetOffset());
                // Without a mouse, the selected tab's title line uses its alternate graphic, since
                // no hover highlight exists.
                if (!ConfigOptions.UseMouse)
                {
                    this.BioTabTitleLine.setTexture(this.BioTabTitleLine.Data.AlternateGraphic);
                }
                this.BioImage.FadeTarget = 1f;
                this.BioSummary.FadeTarget = 1f;
                this.BioDetails.FadeTarget = 1f;
                this.BioCompletionInstructions.FadeTarget = 1f;
                this.Background.ShowTexture(this.Background.Data.Graphic);
                this.BackgroundRight.ShowTexture(this.BackgroundRight.Data.Graphic);
                // A negative scroll offset means the text has moved up, so there is content above
                // and the up arrow shows. An offset above -max means more lies below, so the down
                // arrow shows.
                if (this.BioDetails.getScrollOffset() < 0f)
                {
                    this.UpArrow.FadeTarget = 1f;
                }
                if (this.BioDetails.getScrollOffset() > -this.BioDetails.getMaxScrollOffset())
                {
                    this.DownArrow.FadeTarget = 1f;
                }
                // An enemy upgrade shows kill counts instead of the three progress icons.
                if (this.InspectUpgrade != null)
                {
                    this.BioKills.FadeTarget = 1f;
                    // StatName is parsed case-insensitively into the Enemy enum. Enum.Parse throws
                    // if the name is not a member.
                    FENRELIX.Code.Players.IStatsManager.Enemy name = (FENRELIX.Code.Players.IStatsManager.Enemy)Enum.Parse(typeof(FENRELIX.Code.Players.IStatsManager.Enemy), this.InspectUpgrade.StatName, true);
                    int counterValue = ProgressManager.getCounterValue(ProgressManager.CounterSet.UNIT_DEATHS, this.InspectUpgrade.StatName);
                    long globalKills = App.Stats.GetStatGlobal(FENRELIX.Code.Players.IStatsManager.StatType.Enemy, 0, (int)name, 0);
                    this.BioKills.setText(GameDataManager.getDisplayName(this.BioKills.Data.HelpTextId));
                    this.BioKills.addText(" ");
                    this.BioKills.addNumber(counterValue);
                    // The global line is shown only when the global count is positive. Otherwise
                    // it keeps fade target 0.
                    if (globalKills > 0L)
                    {
                        this.BioGlobalKills.setText(GameDataManager.getDisplayName(this.BioGlobalKills.Data.HelpTextId));
                        this.BioGlobalKills.addText(" ");
                        this.BioGlobalKills.addNumber((int)globalKills);
                        this.BioGlobalKills.FadeTarget = 1f;
                    }
                    else
                    {
                        this.BioGlobalKills.FadeTarget = 0f;
                    }
                }
                else
                {
                    // For a card, the progress background, label and three icons are shown. Each
                    // icon switches to its alternate graphic once its usage flag is set.
                    this.BioProgressBackground.FadeTarget = 1f;
                    this.BioProgressLabel.FadeTarget = 1f;
                    this.BioProgressActive.FadeTarget = 1f;
                    this.BioProgressUpgrade.FadeTarget = 1f;
                    this.BioProgressPassive.FadeTarget = 1f;
                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.ACTIVES_USED, this.InspectCard.Name))
                    {
                        this.BioProgressActive.UseAlternateGraphic();
                    }
                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_USED, this.InspectCard.Name))
                    {
                        this.BioProgressUpgrade.UseAlternateGraphic();
                    }
                    if (ProgressManager.hasFlag(ProgressManager.FlagSet.PASSIVES_USED, this.InspectCard.Name))
                    {
                        this.BioProgressPassive.UseAlternateGraphic();
                    }
                    // The selected tab's title stops flashing while the other two flash.
                    // SyncFlashTiming keeps the two flashing lines in step. Tabs 1 and 2 repeat
                    // this for their own selection.
                    this.BioTabTitleLine.stopFlashing();
                    this.DetailsTabTitleLine.DefaultFlash();
                    this.UpgradesTabTitleLine.DefaultFlash();
                    this.UpgradesTabTitleLine.SyncFlashTiming(this.DetailsTabTitleLine);
                }
            }
            else if (this.TabIndex == 1)
            {
                this.TabHighlight.InitMoveTarget(this.DetailsTabTitleLine.getLocation() + this.TabHighlight.Data.GetOffset());
                if (!ConfigOptions.UseMouse)
                {
                    this.DetailsTabTitleLine.setTexture(this.DetailsTabTitleLine.Data.AlternateGraphic);
                }
                this.DetailsImage.FadeTarget = 1f;
                this.DetailsUsageDescription.FadeTarget = 1f;
                this.DetailsActiveTitle.FadeTarget = 1f;
                this.DetailsActiveDescription.FadeTarget = 1f;
                this.DetailsUpgradeTitle.FadeTarget = 1f;
                this.DetailsUpgradeDescription.FadeTarget = 1f;
                // The passive section appears only once the MAX_PASSIVE_SIZE counter is above 0.
                // Its usage texts follow this choice through DetailsPassiveTitle.FadeTarget.
                if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE) > 0)
                {
                    this.DetailsPassiveTitle.FadeTarget = 1f;
                    this.DetailsPassiveDescription.FadeTarget = 1f;
                }
                this.Background.ShowTexture(this.Background.Data.AlternateGraphic);
                this.BackgroundRight.ShowTexture(this.BackgroundRight.Data.AlternateGraphic);
                // The card name is parsed case-insensitively into the Weapon enum for the global
                // stat lookups. Enum.Parse throws if the name is not a member.
                FENRELIX.Code.Players.IStatsManager.Weapon weaponStat = (FENRELIX.Code.Players.IStatsManager.Weapon)Enum.Parse(typeof(FENRELIX.Code.Players.IStatsManager.Weapon), this.InspectCard.Name, true);
                // This is the denominator for all three local usage rates.
                int encountersCompleted = ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.ENCOUNTERS_COMPLETED);
                // This global total is the denominator for all three global usage rates.
                long globalTotal = App.Stats.GetStatGlobal(FENRELIX.Code.Players.IStatsManager.StatType.Global, 0, 0, 0);
                if (ProgressManager.hasFlag(ProgressManager.FlagSet.ACTIVES_USED, this.InspectCard.Name))
                {
                    this.ActiveUsedImage.FadeTarget = 1f;
                }
                usedCount = ProgressManager.getCounterValue(ProgressManager.CounterSet.ACTIVES_USED, this.InspectCard.Name);
                float localRate = 0f;
                if (encountersCompleted > 0)
                {
                    // The local rate is uses divided by encounters completed. For example, 3 uses
                    // over 12 encounters passes 0.25 to AddPercent. With no encounters the rate
                    // stays 0.
                    localRate = (float)usedCount / (float)encountersCompleted;
                }
                this.ActiveUsedText.setText(GameDataManager.getDisplayName(this.ActiveUsedText.Data.HelpTextId));
                this.ActiveUsedText.addText(" ");
                this.ActiveUsedText.AddPercent(localRate);
                this.ActiveUsedText.FadeTarget = 1f;
                // The second argument is 1 here, 2 for the upgrade line and 3 for the passive
                // line. The rest of the call is unchanged.
                long statGlobal = App.Stats.GetStatGlobal(FENRELIX.Code.Players.IStatsManager.StatType.Weapon, 1, (int)weaponStat, 0);
                float globalRate = 0f;
                // The global text gets fade target 1 only when the total is positive. Otherwise it
                // keeps 0 from the reset, while its text is still written with rate 0.
                if (globalTotal > 0L)
                {
                    globalRate = (float)statGlobal / (float)globalTotal;
                    this.GlobalActiveUsedText.FadeTarget = 1f;
                }
                this.GlobalActiveUsedText.setText(GameDataManager.getDisplayName(this.GlobalActiveUsedText.Data.HelpTextId));
                this.GlobalActiveUsedText.addText(" ");
                this.GlobalActiveUsedText.AddPercent(globalRate);
                if (ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_USED, this.InspectCard.Name))
                {
                    this.UpgradeUsedImage.FadeTarget = 1f;
                }
                upgradesUsedCount = ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADES_USED, this.InspectCard.Name);
                localRate = 0f;
                if (encountersCompleted > 0)
                {
                    localRate = (float)upgradesUsedCount / (float)encountersCompleted;
                }
                this.UpgradeUsedText.setText(GameDataManager.getDisplayName(this.UpgradeUsedText.Data.HelpTextId));
                this.UpgradeUsedText.addText(" ");
                this.UpgradeUsedText.AddPercent(localRate);
                this.UpgradeUsedText.FadeTarget = 1f;
                statGlobal = App.Stats.GetStatGlobal(FENRELIX.Code.Players.IStatsManager.StatType.Weapon, 2, (int)weaponStat, 0);
                globalRate = 0f;
                if (globalTotal > 0L)
                {
                    globalRate = (float)statGlobal / (float)globalTotal;
                    this.GlobalUpgradeUsedText.FadeTarget = 1f;
                }
                this.GlobalUpgradeUsedText.setText(GameDataManager.getDisplayName(this.GlobalUpgradeUsedText.Data.HelpTextId));
                this.GlobalUpgradeUsedText.addText(" ");
                this.GlobalUpgradeUsedText.AddPercent(globalRate);
                if (ProgressManager.hasFlag(ProgressManager.FlagSet.PASSIVES_USED, this.InspectCard.Name))
                {
                    this.PassiveUsedImage.FadeTarget = 1f;
                }
                usedCount = ProgressManager.getCounterValue(ProgressManager.CounterSet.PASSIVES_USED, this.InspectCard.Name);
                localRate = 0f;
                if (encountersCompleted > 0)
                {
                    localRate = (float)usedCount / (float)encountersCompleted;
                }
                this.PassiveUsedText.setText(GameDataManager.getDisplayName(this.PassiveUsedText.Data.HelpTextId));
                this.PassiveUsedText.addText(" ");
                this.PassiveUsedText.AddPercent(localRate);
                // The passive local text copies the passive title's target. It is 1 only when
                // passives are unlocked, else the 0 set at the top of Update.
                this.PassiveUsedText.FadeTarget = this.DetailsPassiveTitle.FadeTarget;
                statGlobal = App.Stats.GetStatGlobal(FENRELIX.Code.Players.IStatsManager.StatType.Weapon, 3, (int)weaponStat, 0);
                globalRate = 0f;
                if (globalTotal > 0L)
                {
                    globalRate = (float)statGlobal / (float)globalTotal;
                    // The passive global text is shown only when the global total is positive and
                    // passives are unlocked.
                    this.GlobalPassiveUsedText.FadeTarget = this.DetailsPassiveTitle.FadeTarget;
                }
                this.GlobalPassiveUsedText.setText(GameDataManager.getDisplayName(this.GlobalPassiveUsedText.Data.HelpTextId));
                this.GlobalPassiveUsedText.addText(" ");
                this.GlobalPassiveUsedText.AddPercent(globalRate);
                this.BioTabTitleLine.DefaultFlash();
                this.DetailsTabTitleLine.stopFlashing();
                this.UpgradesTabTitleLine.DefaultFlash();
                this.UpgradesTabTitleLine.SyncFlashTiming(this.BioTabTitleLine);
            }
            else if (this.TabIndex == 2)
            {
                // Tab 2 shows the combo grid over the background's TertiaryGraphic.
                this.TabHighlight.InitMoveTarget(this.UpgradesTabTitleLine.getLocation() + this.TabHighlight.Data.GetOffset());
                if (!ConfigOptions.UseMouse)
                {
                    this.UpgradesTabTitleLine.setTexture(this.UpgradesTabTitleLine.Data.AlternateGraphic);
                }
                this.Background.ShowTexture(this.Background.Data.TertiaryGraphic);
                foreach (InventoryComponent upgradeItem in this.UpgradeList)
                {
                    upgradeItem.SetFadeTarget(1f);
                }
                this.BioTabTitleLine.DefaultFlash();
                this.DetailsTabTitleLine.DefaultFlash();
                this.DetailsTabTitleLine.SyncFlashTiming(this.BioTabTitleLine);
                this.UpgradesTabTitleLine.stopFlashing();
            }
            // The left and right tab hints exist only for a card. They are hidden while the mouse
            // is in use and shown otherwise.
            if (this.InspectCard != null)
            {
                if (ConfigOptions.UseMouse)
                {
                    this.LeftArrow.hide();
                    this.LeftIcon.hide();
                    this.RightArrow.hide();
                    this.RightIcon.hide();
                    return;
                }
                this.LeftArrow.show();
                this.LeftIcon.show();
                this.RightArrow.show();
                this.RightIcon.show();
            }
        }

        /// <summary>
        /// Enemy-upgrade bio. Until the LIMITERS_USED flag is set for the upgrade, only the short
        /// detail text and the stage 1 hint are shown, and nothing is recorded. Once the flag is
        /// set, the additional text and the stage 2 hint are added, the hint stops flashing and the
        /// viewed counter is set to 1.
        /// </summary>
        private void SetupBioText(UpgradeData upgradeData)
        {
            this.BioDetails.setText(string.Empty);
            this.BioDetails.setText(GameDataManager.GetShortDescription(this.InspectUpgrade.BioDetailsHelpTextId));
            if (!ProgressManager.hasFlag(ProgressManager.FlagSet.LIMITERS_USED, upgradeData.m_name))
            {
                this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Limiter_Stage1"));
                return;
            }
            this.BioDetails.addText(" \\n \\n ");
            this.BioDetails.addText(GameDataManager.GetAdditionalDescription(this.InspectUpgrade.BioDetailsHelpTextId));
            this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Limiter_Stage2"));
            this.BioCompletionInstructions.stopFlashing();
            // Marks this upgrade as viewed. EnemyUpgradeScreen.CalcNumCompleteInspects then
            // decides whether 10 or more have been completed for the achievement check.
            ProgressManager.setCounter(ProgressManager.CounterSet.LIMITER_USAGE_VIEWED, upgradeData.m_name, 1);
            int completeInspects = EnemyUpgradeScreen.CalcNumCompleteInspects();
            if (completeInspects >= 10)
            {
                ProgressHelper.UnlockAchievement("AchInspectLimiters");
            }
        }

        /// <summary>
        /// Reveals one extra lore paragraph for each ability kind used (active, upgrade, passive),
        /// up to three. The hint text then points to the next step.
        /// </summary>
        private void SetupBioText(WeaponData weaponData)
        {
            // Counts how many of the three usage flags are set for the card, from 0 to 3. This
            // count drives the hint, the extra paragraphs and the viewed counter.
            int kindsUsed = 0;
            bool passivesUnlocked = false;
            // Passives count as unlocked once the MAX_PASSIVE_SIZE counter is above 0. This
            // changes which hint is chosen in several cases.
            if (ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.MAX_PASSIVE_SIZE) > 0)
            {
                passivesUnlocked = true;
            }
            this.BioDetails.setText(string.Empty);
            this.BioDetails.setText(GameDataManager.GetAdditionalDescription(weaponData.BioHelpTextId));
            // Each flag check below overwrites the hint chosen by the one before, so with one kind
            // used the last matching check wins. For example, upgrades used alone with passives
            // unlocked leaves Stage2a.
            if (ProgressManager.hasFlag(ProgressManager.FlagSet.ACTIVES_USED, this.InspectCard.Name))
            {
                kindsUsed++;
                if (passivesUnlocked)
                {
                    this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage2b"));
                }
                else
                {
                    this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage3b"));
                }
            }
            if (ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_USED, this.InspectCard.Name))
            {
                kindsUsed++;
                if (passivesUnlocked)
                {
                    this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage2a"));
                }
                else
                {
                    this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage3a"));
                }
            }
            if (ProgressManager.hasFlag(ProgressManager.FlagSet.PASSIVES_USED, this.InspectCard.Name))
            {
                kindsUsed++;
                this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage2c"));
            }
            // With no kind used, the hint falls back to the text id from the component's own
            // layout data.
            if (kindsUsed == 0)
            {
                this.BioCompletionInstructions.setText(GameDataManager.getDisplayName(this.BioCompletionInstructions.Data.HelpTextId));
            }
            else if (kindsUsed != 1)
            {
                // With exactly two kinds used, the hint names the missing one. For a missing
                // passive it also depends on whether passives are unlocked (Stage3c or Stage3d).
                if (kindsUsed == 2)
                {
                    if (!ProgressManager.hasFlag(ProgressManager.FlagSet.ACTIVES_USED, this.InspectCard.Name))
                    {
                        this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage3a"));
                    }
                    else if (!ProgressManager.hasFlag(ProgressManager.FlagSet.UPGRADES_USED, this.InspectCard.Name))
                    {
                        this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage3b"));
                    }
                    else if (!ProgressManager.hasFlag(ProgressManager.FlagSet.PASSIVES_USED, this.InspectCard.Name))
                    {
                        if (passivesUnlocked)
                        {
                            this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage3c"));
                        }
                        else
                        {
                            this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage3d"));
                        }
                    }
                }
                else if (kindsUsed == 3)
                {
                    // With all three used, the final hint shows and its flashing, started by
                    // SetupBioText(), stops.
                    this.BioCompletionInstructions.setText(GameDataManager.getDisplayName("InspectScreen_Bio_Stage4"));
                    this.BioCompletionInstructions.stopFlashing();
                }
            }
            // Paragraphs are added cumulatively. With 2 kinds used, BioTwo and BioThree are
            // appended after the additional description, and BioFour needs all 3.
            if (kindsUsed >= 1)
            {
                this.BioDetails.addText(" \\n \\n ");
                this.BioDetails.addText(GameDataManager.getDescription(weaponData.BioTwoHelpTextId));
            }
            if (kindsUsed >= 2)
            {
                this.BioDetails.addText(" \\n \\n ");
                this.BioDetails.addText(GameDataManager.getDescription(weaponData.BioThreeHelpTextId));
            }
            if (kindsUsed >= 3)
            {
                this.BioDetails.addText(" \\n \\n ");
                this.BioDetails.addText(GameDataManager.getDescription(weaponData.BioFourHelpTextId));
            }
            // The counter is set, not incremented, so it always holds the current kind count for
            // this card.
            ProgressManager.setCounter(ProgressManager.CounterSet.CARD_USAGE_VIEWED, this.InspectCard.Name, kindsUsed);
            int fullyViewedCards = 0;
            // Counts cards whose viewed counter has reached 3. This is checked every time a card's
            // bio is built, so achievements at 5, 10 and 16 such cards unlock on the first open
            // that crosses each threshold.
            Dictionary<string, ProgressManager.Counter> counterSet = ProgressManager.getCounterSet(ProgressManager.CounterSet.CARD_USAGE_VIEWED);
            foreach (KeyValuePair<string, ProgressManager.Counter> keyValuePair in counterSet)
            {
                if (keyValuePair.Value.Value >= 3)
                {
                    fullyViewedCards++;
                }
            }
            if (fullyViewedCards >= 5)
            {
                ProgressHelper.UnlockAchievement("AchInspectFunctionsA");
            }
            if (fullyViewedCards >= 10)
            {
                ProgressHelper.UnlockAchievement("AchInspectFunctionsB");
            }
            if (fullyViewedCards >= 16)
            {
                ProgressHelper.UnlockAchievement("AchInspectFunctionsC");
            }
        }

        /// <summary>
        /// Starts the hint flashing, then builds bio text from weapon data when the name has any.
        /// Otherwise it uses the enemy upgrade path. Auto-scroll is turned off afterwards, so
        /// BioDetails moves only through HandleInput.
        /// </summary>
        private void SetupBioText()
        {
            this.BioCompletionInstructions.DefaultFlash();
            WeaponData weaponData = GameDataManager.getWeaponData(this.GetName());
            if (weaponData != null)
            {
                this.SetupBioText(weaponData);
            }
            else if (this.InspectUpgrade != null)
            {
                this.SetupBioText(this.InspectUpgrade);
            }
            this.BioDetails.AutoScrollSpeed = 0f;
        }

        /// <summary>
        /// Closes the screen the same way exit does.
        /// </summary>
        private void onCancel()
        {
            this.ExitScreen();
        }

        private void onConfirm()
        {
            this.ExitScreen();
        }

        private void showInfo(InventoryComponent item)
        {
            Player player = PlayerManager.getPlayer();
            player.getUnit();
        }

        /// <summary>
        /// Tab selectors wired to the title lines' OnActivated. HandleInput still bounds the value
        /// afterwards.
        /// </summary>
        private void SelectTabA()
        {
            this.TabIndex = 0;
        }

        private void SelectTabB()
        {
            this.TabIndex = 1;
        }

        private void SelectTabC()
        {
            this.TabIndex = 2;
        }

        /// <summary>
        /// Bound to the cancel button in the constructor.
        /// </summary>
        public void exit()
        {
            this.ExitScreen();
        }

        /// <summary>
        /// Draws the given texture once as a full-screen, screen-space round-rect at the screen's
        /// draw location, using its own Begin and End pair with alpha blending.
        /// </summary>
        public override void CustomDraw(SpriteBatch spriteBatch, Viewport viewport, TextureHandle texture)
        {
            // The X component of the scaled-to-native ratio is used for both axes, so the texture
            // scales uniformly.
            float scale = GUIConstants.SCALED_TO_NATIVE_RATIO.X;
            Vector2 origin = Vector2.Zero;

            float rotation = 0f;
            Vector2 drawLocation = this.getDrawLocation();
            Drawable drawable;

            DrawManager.getDrawable(out drawable);
            drawable.Texture = texture;
            drawable.Location = drawLocation;
            drawable.Rotation = rotation;
            drawable.Origin = origin;
            drawable.ScaleVector = new Vector2(scale);
            drawable.SpriteEffect = this.FullscreenSpriteEffect;
            drawable.MeshType = RenderMeshType.ROUNDRECT;
            // Opacity is 1 minus TransitionPosition. It is fully opaque when the screen is open
            // and fades as the transition advances.
            drawable.Color = Functions.setOpacity(Color.White, (1f - this.TransitionPosition));
            drawable.ScreenSpace = true;
            DrawManager.Begin(spriteBatch, BlendState.AlphaBlend, null, null, null, null, null, false);
            DrawManager.Draw(spriteBatch, ref drawable, null);
            DrawManager.End();
        }
    }
}
