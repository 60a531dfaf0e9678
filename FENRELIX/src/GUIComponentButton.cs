/*
 * Builds the button from four child components (normal image, selected image, label text box and
 * top animation) that all start at the button's location and are placed again on every getArea and
 * Draw. ApplyData hands the layout's graphics, text and font to the children, and the Use… methods
 * later switch between the layout's default and alternate values. Each frame, Draw picks the image
 * to show from selection or mouse-over and SelectionDisplayType, and greys the label for that
 * frame only. Activation and selectability both depend on m_enabled, while m_selectable only
 * controls whether the button can be selected.
 */
using System;
using FENRELIX.Code.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NLua;

namespace FENRELIX
{
    /// <summary>
    /// A selectable button: a backing image (its selected texture replaces or overlays it while
    /// the button is selected or under the mouse), a text label centred on it and an optional
    /// animation on top. Its hotkey and gamepad button activate it from anywhere on its screen
    /// (MenuScreen checks them). Activation calls OnActivated and SelfOnActivated(this).
    /// </summary>
    public class GUIComponentButton : GUIComponent
    {
        /// <summary>
        /// How the selected image combines with the normal one in Draw: NONE never shows it,
        /// REPLACE draws it instead of the normal image, and OVERLAY draws the normal image with
        /// the selected one on top.
        /// </summary>
        public enum SelectionTextureType
        {
            NONE,
            REPLACE,
            OVERLAY,
        }

        /// <summary>
        /// The normal image. Whenever it has a texture, getArea uses its area as the button's hit
        /// area.
        /// </summary>
        private readonly GUIComponentImage m_image;
        private readonly GUIComponentImage m_selectedImage;
        /// <summary>
        /// Added to the selected image's position only. Draw applies it after SyncChild has placed
        /// that image on the button.
        /// </summary>
        private Vector2 m_selectedOffset;

        public GUIComponentTextBox TextBox { get; private set; }
        public GUIComponentAnimation TopAnim { get; private set; }
        public SelectionTextureType SelectionDisplayType { get; set; }
        public Action<GUIComponent> SelfOnActivated { get; set; }
        public MenuScreen Owner { get; set; }
        public string ItemName { get; set; }
        public LuaTable LuaData { get; set; }
        /// <summary>
        /// Null means no hotkey. It can only be set through setHotkey.
        /// </summary>
        public Keys? Hotkey { get; private set; }

        /// <summary>
        /// An unusable button shows its text in UnuseableTextColor.
        /// </summary>
        public bool UnuseableAppearance { get; set; }
        /// <summary>
        /// Only used while the button is disabled and UnuseableAppearance is true. It defaults to
        /// mid grey (128,128,128) in the constructor.
        /// </summary>
        public Color UnuseableTextColor { get; set; }

        /// <summary>
        /// Separate from m_enabled, so an unselectable button can still be enabled and activated.
        /// </summary>
        private bool m_selectable = true;
        /// <summary>
        /// Null means no gamepad button. setGamepadButton and ClearGamepadButton switch it on and
        /// off.
        /// </summary>
        public Buttons? GamepadButton { get; private set; }

        public GUIComponentButton() : this(Vector2.Zero)
        {
        }

        /// <summary>
        /// The owner is set only after the main constructor has built the children at Vector2.Zero.
        /// </summary>
        public GUIComponentButton(MenuScreen owner) : this(Vector2.Zero)
        {
            Owner = owner;
        }

        /// <summary>
        /// All four children are created at the same location. Images and text start
        /// centre-justified and the label is centred vertically. The default selection mode is
        /// REPLACE, and disabled buttons grey their text by default.
        /// </summary>
        public GUIComponentButton(Vector2 location) : base(location)
        {
            m_image = new GUIComponentImage(location);
            m_image.setJustification(Justification.CENTER);
            m_selectedImage = new GUIComponentImage(location);
            m_selectedImage.setJustification(Justification.CENTER);
            TextBox = new GUIComponentTextBox(location);
            TextBox.setJustification(Justification.CENTER);
            TextBox.centerVertically();
            TopAnim = new GUIComponentAnimation(location);
            SelectionDisplayType = SelectionTextureType.REPLACE;
            UnuseableAppearance = true;
            UnuseableTextColor = new Color(128, 128, 128);
        }

        public override void ApplyData()
        {
            // The base data is applied first; the lines below read the same Data to set up the
            // children.
            base.ApplyData();
            if (Data.Graphic != null) m_image.setTexture(Data.Graphic);
            if (Data.SelectedGraphic != null) m_selectedImage.setTexture(Data.SelectedGraphic);
            if (Data.Text != null) TextBox.setText(GameDataManager.GetDisplayName(Data.Text));
            if (Data.Font != null) TextBox.setFont(Data.Font);
            if (Data.Color != null) TextBox.setTextColor(Data.GetColor());
            if (Data.OutlineColor != null) TextBox.setOutlineColor(GameDataManager.GetColor(Data.OutlineColor));
            TextBox.TextScale = Data.TextScale;
            // A width of 0 leaves the label's MaxWidth alone. A positive width copies the button's
            // width into it.
            if (Data.Width > 0f) TextBox.Data.MaxWidth = Data.Width;
            if (Data.ToUpper) TextBox.toUpperAlways();
            if (Data.FadeInAnimation != null) TopAnim.setAnimation(Data.FadeInAnimation);
            // Always runs, so the layout's Justification replaces the CENTER justification the
            // constructor gave both images and the label.
            setJustification(Data.Justification);
        }

        #region Text and textures

        /// <summary>
        /// The text is used as given. Unlike UseDefaultText, it gets no GetDisplayName lookup.
        /// </summary>
        public void setText(string text)
        {
            TextBox.setText(text);
        }

        public bool HasText()
        {
            return TextBox.HasText();
        }

        public void setTextColor(Color color)
        {
            TextBox.setTextColor(color);
        }

        public void setTextScale(float scale)
        {
            TextBox.TextScale = scale;
        }

        public void UseDefaultText()
        {
            // With no layout Text, the current label is left unchanged instead of being cleared.
            if (Data.Text != null) TextBox.setText(GameDataManager.GetDisplayName(Data.Text));
        }

        public override void ResetText()
        {
            UseDefaultText();
        }

        public void UseAlternateText()
        {
            // Same rule as UseDefaultText: a missing AlternateText keeps the current label.
            if (Data.AlternateText != null) TextBox.setText(GameDataManager.GetDisplayName(Data.AlternateText));
        }

        public void setNormalTexture(string name)
        {
            m_image.setTexture(name);
        }

        /// <summary>
        /// The texture shown while selected; null shows no selection texture.
        /// </summary>
        public void setSelectedTexture(string name, SelectionTextureType type = SelectionTextureType.REPLACE, Vector2 offset = default(Vector2))
        {
            m_selectedImage.setTexture(name);
            // A null name forces NONE whatever type is passed. An empty name keeps the type but
            // loads no texture, and Draw also requires a texture before it shows the selection.
            SelectionDisplayType = name == null ? SelectionTextureType.NONE : type;
            // Replaces any earlier offset; when the argument is omitted it becomes Vector2.Zero.
            m_selectedOffset = offset;
        }

        public void UseDefaultGraphic()
        {
            // If the layout has no Graphic, this clears the texture, and getArea then falls back
            // to the layout size or the label's area.
            m_image.setTexture(Data.Graphic);
        }

        public void UseAlternateGraphic()
        {
            m_image.setTexture(Data.AlternateGraphic);
        }

        public void UseTertiaryGraphic()
        {
            m_image.setTexture(Data.TertiaryGraphic);
        }

        public void setJustification(Justification justification)
        {
            // TopAnim keeps its own justification; only the two images and the label change.
            m_image.setJustification(justification);
            m_selectedImage.setJustification(justification);
            TextBox.setJustification(justification);
        }

        #endregion

        #region Input

        public void setHotkey(Keys key)
        {
            Hotkey = key;
        }

        public void setGamepadButton(Buttons button)
        {
            GamepadButton = button;
        }

        public void ClearGamepadButton()
        {
            GamepadButton = null;
        }

        public override bool isSelectable()
        {
            // All four must hold. Once FadeTarget drops to 0, the button stops being selectable
            // even while it is still fading out and visible.
            return m_selectable && m_isVisible && m_enabled && FadeTarget > 0f;
        }

        /// <summary>
        /// Enables or disables the button, greying its text out while unusable.
        /// </summary>
        public void setUseable(bool useable)
        {
            // Only changes m_enabled. Draw greys the label only when UnuseableAppearance is also
            // true, and activate returns early while m_enabled is false.
            m_enabled = useable;
        }

        /// <summary>
        /// Leaves the button out of menu navigation; its hotkey still works.
        /// </summary>
        public void setUnselectable()
        {
            m_selectable = false;
        }

        /// <summary>
        /// A click on the button by a controller's cursor.
        /// </summary>
        public void OnClicked(ControllerIndex controllerIndex, Vector2 cursorLocation)
        {
            // Controller indices above PlayerIndex.Four's value are capped to Four. For example,
            // index 5 becomes 3 (PlayerIndex.Four).
            onClicked((PlayerIndex)Math.Min((int)controllerIndex, (int)PlayerIndex.Four));
        }

        public override void activate()
        {
            // A disabled button ignores activation completely: neither base.activate nor
            // SelfOnActivated runs.
            if (!m_enabled) return;
            base.activate();
            if (SelfOnActivated != null) SelfOnActivated(this);
        }

        #endregion

        #region Update and draw

        private bool ShowsSelection
        {
            // Mouse hover alone shows the selection image, even when the button is not Selected.
            get { return Selected || HasMouseOver; }
        }

        /// <summary>
        /// Gives a child the button's current draw location, fade opacity, Scale and ScaleModifier,
        /// then calls modifyScale with the resolution scale after those are copied. Without this
        /// step, the children would draw and measure with stale placement.
        /// </summary>
        private void SyncChild(GUIComponent child)
        {
            child.setLocation(getDrawLocation());
            child.FadeOpacity = FadeOpacity;
            child.Scale = Scale;
            child.ScaleModifier = ScaleModifier;
            child.modifyScale(m_resolutionScale);
        }

        /// <summary>
        /// Picks the first available source: the normal image's area if it has a texture; otherwise
        /// the layout size when both Width and Height are positive; otherwise the label's area
        /// grown by 8 on every side. For example, a 100×20 label gives a 116×36 area whose corner
        /// is 8 up and 8 left.
        /// </summary>
        public override Rectangle getArea()
        {
            SyncChild(m_image);
            if (!m_image.getTexture().IsNull) return m_image.getArea();
            if (Data.Width > 0f && Data.Height > 0f) return base.getArea();
            SyncChild(TextBox);
            Rectangle area = TextBox.getArea();
            area.Inflate(8, 8);
            return area;
        }

        public override void Update(float elapsedSeconds)
        {
            // The selected image and the children's placement are handled in Draw rather than
            // here.
            base.Update(elapsedSeconds);
            TextBox.Update(elapsedSeconds);
            TopAnim.Update(elapsedSeconds);
            m_image.Update(elapsedSeconds);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // An invisible or fully faded button draws nothing, including its children.
            if (!m_isVisible || FadeOpacity <= 0f) return;
            SyncChild(m_image);
            SyncChild(m_selectedImage);
            // Replaces the location SyncChild just gave the selected image with one shifted by
            // m_selectedOffset.
            m_selectedImage.setLocation(getDrawLocation() + m_selectedOffset);
            SyncChild(TextBox);
            SyncChild(TopAnim);
            m_image.setColor(m_color);
            // The label's own colour is saved so the grey tint below applies to this frame only.
            Color textColor = TextBox.getColor();
            bool greyed = !m_enabled && UnuseableAppearance;
            if (greyed) TextBox.setColor(UnuseableTextColor);
            // Showing the selection needs three things: selection or mouse-over, a mode other than
            // NONE, and a loaded selected texture. Otherwise the normal image is drawn alone.
            bool selected = ShowsSelection && SelectionDisplayType != SelectionTextureType.NONE && !m_selectedImage.getTexture().IsNull;
            // In REPLACE mode the normal image is skipped while selected. In OVERLAY mode it is
            // drawn first so the selected image lands on top of it.
            if (!selected || SelectionDisplayType == SelectionTextureType.OVERLAY) m_image.Draw(spriteBatch);
            if (selected) m_selectedImage.Draw(spriteBatch);
            TextBox.Draw(spriteBatch);
            // Restores the saved colour, so a later setUseable(true) shows the label in its normal
            // colour again.
            if (greyed) TextBox.setColor(textColor);
            // Drawn last so the animation sits above both images and the label.
            TopAnim.Draw(spriteBatch);
        }

        #endregion
    }
}
