using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NLua;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// One tile of an item list (store cards, upgrades, calendar entries, roster characters): a
    /// stack of parts drawn about the tile's location, back to front: background, icon back, icon,
    /// animated icon, icon front, cost image, checkmark (only when Check), name highlight (only
    /// while highlighted, selected or moused over), name and description. Every part keeps its own
    /// opacity, so screens fade parts separately; SetFadeTarget and SetFadeSpeed act on them all.
    /// The parts follow the tile when it moves (for example when a scroll pane slides it) and
    /// scale with it when it is selected. An item whose name has not been viewed
    /// (ProgressManager ITEMS_VIEWED) flashes its name until markViewed.
    /// </summary>
    public class InventoryComponent : GUIComponent
    {
        public const string BACKGROUND_TEXTURE = "GUI\\Inventory\\item_background";
        public const string ICON_BACK_TEXTURE = "GUI\\Inventory\\item_icon_back";
        public const string ICON_FRONT_TEXTURE = "GUI\\Inventory\\item_icon_front";
        public const string HIGHLIGHT_TEXTURE = "GUI\\Inventory\\item_highlight";
        public const string CHECKMARK_TEXTURE = "GUI\\Icons\\Iconographic\\icon_check";

        /// <summary>The tile's size when its background has no texture.</summary>
        public static readonly Vector2 DEFAULT_SIZE = new Vector2(160f, 200f);

        private static readonly Vector2 ICON_OFFSET = new Vector2(0f, -20f);
        private static readonly Vector2 COST_OFFSET = new Vector2(55f, -75f);
        private static readonly Vector2 CHECK_OFFSET = new Vector2(55f, 35f);
        private static readonly Vector2 NAME_OFFSET = new Vector2(0f, 60f);
        private static readonly Vector2 DESCRIPTION_OFFSET = new Vector2(0f, 85f);

        private readonly List<KeyValuePair<GUIComponent, Vector2>> m_parts = new List<KeyValuePair<GUIComponent, Vector2>>();

        public string ItemName { get; set; }
        public string ItemType { get; set; }
        public int ItemIndex { get; set; }
        public LuaTable LuaData { get; set; }

        /// <summary>Marks the item viewed as soon as it is selected (default).</summary>
        public bool AutoUnmarkNew { get; set; }

        /// <summary>Shows the checkmark.</summary>
        public bool Check { get; set; }

        /// <summary>Shows the name highlight for the next draw; screens set it every frame.</summary>
        public bool Highlight { get; set; }

        public GUIComponentImage ItemBackground { get; private set; }
        public GUIComponentImage IconBack { get; private set; }
        public GUIComponentImage Icon { get; private set; }
        public GUIComponentAnimation AnimatedIcon { get; private set; }
        public GUIComponentImage IconFront { get; private set; }
        public GUIComponentImage CostImage { get; private set; }
        public GUIComponentImage Checkmark { get; private set; }
        public GUIComponentImage TextHighlight { get; private set; }
        public GUIComponentTextBox NameText { get; private set; }
        public GUIComponentTextBox ItemDescription { get; private set; }

        public InventoryComponent(string itemName, string iconName, Vector2 location)
            : this(itemName, iconName, location, 1f)
        {
        }

        public InventoryComponent(string itemName, string iconName, Vector2 location, float scale)
            : base(location)
        {
            ItemName = itemName;
            AutoUnmarkNew = true;

            ItemBackground = AddImage(BACKGROUND_TEXTURE, Vector2.Zero);
            IconBack = AddImage(ICON_BACK_TEXTURE, ICON_OFFSET);
            Icon = AddImage(iconName, ICON_OFFSET);
            AnimatedIcon = new GUIComponentAnimation(location + ICON_OFFSET);
            m_parts.Add(new KeyValuePair<GUIComponent, Vector2>(AnimatedIcon, ICON_OFFSET));
            IconFront = AddImage(ICON_FRONT_TEXTURE, ICON_OFFSET);
            CostImage = AddImage(null, COST_OFFSET);
            Checkmark = AddImage(CHECKMARK_TEXTURE, CHECK_OFFSET);
            TextHighlight = AddImage(HIGHLIGHT_TEXTURE, NAME_OFFSET);

            NameText = AddText(NAME_OFFSET);
            ItemDescription = AddText(DESCRIPTION_OFFSET);
            if (itemName != null)
            {
                // Re-read on the next update, so a name that reads Lua globals (calendar entries)
                // resolves against the globals set just before that update.
                NameText.ShowDisplayName(itemName);
                NameText.ReReadText();
                ItemDescription.setText(GameDataManager.GetShortDescription(itemName));
            }

            setScale(scale);
            foreach (KeyValuePair<GUIComponent, Vector2> part in m_parts) part.Key.setScale(scale);

            if (IsNew) NameText.DefaultFlash();
        }

        private GUIComponentImage AddImage(string texture, Vector2 offset)
        {
            GUIComponentImage image = new GUIComponentImage(m_location + offset);
            image.setJustification(Justification.CENTER);
            if (!string.IsNullOrEmpty(texture)) image.setTexture(texture);
            m_parts.Add(new KeyValuePair<GUIComponent, Vector2>(image, offset));
            return image;
        }

        private GUIComponentTextBox AddText(Vector2 offset)
        {
            GUIComponentTextBox text = new GUIComponentTextBox(m_location + offset);
            text.setJustification(Justification.CENTER);
            m_parts.Add(new KeyValuePair<GUIComponent, Vector2>(text, offset));
            return text;
        }

        /// <summary>Whether the item has not been viewed yet.</summary>
        public bool IsNew
        {
            get { return ItemName != null && !ProgressManager.hasFlag(ProgressManager.FlagSet.ITEMS_VIEWED, ItemName); }
        }

        /// <summary>Records the item as viewed and stops its name flashing.</summary>
        public void markViewed()
        {
            if (!IsNew) return;
            ProgressManager.setFlag(ProgressManager.FlagSet.ITEMS_VIEWED, ItemName, false);
            NameText.stopFlashing();
        }

        /// <summary>Fills a named parameter of the description text.</summary>
        public void AddDescriptionParam(string name, string value)
        {
            ItemDescription.AddParam(name, value);
        }

        /// <summary>Fades the tile and every part toward target.</summary>
        public void SetFadeTarget(float target)
        {
            FadeTarget = target;
            foreach (KeyValuePair<GUIComponent, Vector2> part in m_parts) part.Key.FadeTarget = target;
        }

        public void SetFadeSpeed(float speed)
        {
            FadeSpeed = speed;
            foreach (KeyValuePair<GUIComponent, Vector2> part in m_parts) part.Key.FadeSpeed = speed;
        }

        public override bool isSelectable()
        {
            return m_isVisible && m_enabled;
        }

        public override void onSelected(GUIComponent prevSelection)
        {
            base.onSelected(prevSelection);
            if (AutoUnmarkNew) markViewed();
        }

        public override Rectangle getArea()
        {
            Rectangle area = ItemBackground.getTexture().IsNull ? Rectangle.Empty : ItemBackground.getArea();
            if (area.Width > 0 && area.Height > 0) return area;
            float scale = getTotalScale();
            return AreaAround(getDrawLocation(), DEFAULT_SIZE.X * scale, DEFAULT_SIZE.Y * scale, Justification.CENTER);
        }

        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            PlaceParts();
            foreach (KeyValuePair<GUIComponent, Vector2> part in m_parts) part.Key.Update(elapsedSeconds);
        }

        /// <summary>Puts every part at the tile's location plus its offset, scaled with the tile.</summary>
        private void PlaceParts()
        {
            float modifier = ScaleModifier;
            foreach (KeyValuePair<GUIComponent, Vector2> part in m_parts)
            {
                GUIComponent component = part.Key;
                component.ScaleModifier = modifier;
                component.ScaleTarget = ScaleTarget;
                component.setLocation(m_location + part.Value * Scale * modifier);
                if (m_useWorldLocation && !component.UseWorldLocation) component.useWorldLocation();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            bool highlighted = Highlight || Selected || HasMouseOver;
            Highlight = false;
            if (!m_isVisible || FadeOpacity <= 0f) return;
            PlaceParts();
            foreach (KeyValuePair<GUIComponent, Vector2> part in m_parts)
            {
                GUIComponent component = part.Key;
                if (component == Checkmark && !Check) continue;
                if (component == TextHighlight && !highlighted) continue;
                component.Draw(spriteBatch);
            }
        }
    }
}
