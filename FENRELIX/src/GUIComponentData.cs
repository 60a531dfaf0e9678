/*
 * Holds one component's layout values as plain settable properties, and Defaults resets every one
 * of them to the values used when a layout leaves it out. NaN is the "not given" marker for the
 * position and FadeTarget, and null marks missing graphics, text, colours, sounds and animations.
 * The getters at the end turn those markers into usable values: Vector2.Zero for a missing
 * location, and White or the main colour for missing colour names. Components read these values in
 * their ApplyData and Draw methods, where zero widths and speeds also act as "unset".
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// Layout and look of one GUI component, read from the attributes of its element in a screen's
    /// layout file (see MenuScreen.Load). Colours are names resolved by GameDataManager.GetColor.
    /// A location or FadeTarget of NaN means the layout gave none and the component keeps its own.
    /// </summary>
    public class GUIComponentData
    {
        public string Name { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        /// <summary>
        /// Zero means unset. Buttons use their layout size for the hit area only when both Width
        /// and Height are positive, and copy Width into the label's MaxWidth only when it is
        /// positive.
        /// </summary>
        public float Width { get; set; }
        public float Height { get; set; }
        /// <summary>
        /// Gap between copies in GUIComponentImageStack, which reads and writes it through its own
        /// Spacing property.
        /// </summary>
        public float Spacing { get; set; }

        public string Graphic { get; set; }
        public string AlternateGraphic { get; set; }
        public string TertiaryGraphic { get; set; }
        public string SelectedGraphic { get; set; }
        public Material Material { get; set; }

        public string Text { get; set; }
        public string AlternateText { get; set; }
        public string Font { get; set; }
        /// <summary>
        /// Multiplies the component's total scale for text, so 1 keeps the text at the component's
        /// scale.
        /// </summary>
        public float TextScale { get; set; }
        public float MaxWidth { get; set; }
        /// <summary>
        /// Defaults to LEFT. Buttons pass it to their children in ApplyData, replacing their
        /// centred start.
        /// </summary>
        public Justification Justification { get; set; }
        public VerticalJustification VerticalJustification { get; set; }
        public bool ToUpper { get; set; }
        public string HelpTextId { get; set; }
        public string AlternateHelpTextId { get; set; }
        public string TooltipId { get; set; }
        public bool UseTooltipHeader { get; set; }
        public string InstructionId { get; set; }

        /// <summary>
        /// Colours are held as names and resolved through GameDataManager only when one of the
        /// getters below is called.
        /// </summary>
        public string Color { get; set; }
        public string BackColor { get; set; }
        public string SelectedColor { get; set; }
        public string FlashColor { get; set; }
        public string OutlineColor { get; set; }
        public float OutlineThickness { get; set; }

        public float Scale { get; set; }
        /// <summary>
        /// An extra vertical factor that GUIComponentImage multiplies into its Y scale only.
        /// </summary>
        public float ScaleY { get; set; }
        public float SelectedScale { get; set; }
        public float ScaleTarget { get; set; }
        public float ScaleSpeed { get; set; }
        public float FadeTarget { get; set; }
        public float FadeSpeed { get; set; }
        public float ColorChangeSpeed { get; set; }
        public float MoveSpeed { get; set; }
        public float FlashSpeed { get; set; }
        public float FlashMin { get; set; }
        public float FlashMax { get; set; }
        public bool Visible { get; set; }

        public float ScrollSpeed { get; set; }
        public float MouseWheelScrollSpeed { get; set; }
        /// <summary>
        /// Zero means unset; GUIComponentText then reveals 60 characters a second.
        /// </summary>
        public float RevealSpeed { get; set; }

        public SoundCue ActionSound { get; set; }
        public SoundCue ToggleOnSound { get; set; }
        public SoundCue ToggleOffSound { get; set; }
        public string FadeInAnimation { get; set; }
        public string FadeOutAnimation { get; set; }

        /// <summary>
        /// The command the component raises when activated ("CANCEL" leaves its screen).
        /// </summary>
        public string Command { get; set; }

        public float HeightLineScalar { get; set; }
        public float LerpStart { get; set; }
        public float LerpEnd { get; set; }

        public GUIComponentData()
        {
            // Running Defaults here means a new instance already has every fallback value.
            Defaults();
        }

        /// <summary>
        /// Puts every value back to what a component has when no layout names it.
        /// </summary>
        public void Defaults()
        {
            Name = null;
            // NaN for both coordinates makes HasLocation false until a layout supplies them.
            X = Y = float.NaN;
            OffsetX = OffsetY = Width = Height = Spacing = 0f;
            Graphic = AlternateGraphic = TertiaryGraphic = SelectedGraphic = null;
            Material = null;
            Text = AlternateText = Font = null;
            TextScale = 1f;
            MaxWidth = 0f;
            Justification = Justification.LEFT;
            VerticalJustification = VerticalJustification.TOP;
            ToUpper = false;
            HelpTextId = AlternateHelpTextId = TooltipId = InstructionId = null;
            UseTooltipHeader = false;
            Color = BackColor = SelectedColor = FlashColor = OutlineColor = null;
            OutlineThickness = 0f;
            // All four scales start at 1 so an unset component draws at its natural size.
            Scale = ScaleY = SelectedScale = ScaleTarget = 1f;
            ScaleSpeed = 4f;
            FadeTarget = float.NaN;
            FadeSpeed = 4f;
            ColorChangeSpeed = 4f;
            MoveSpeed = 8f;
            FlashSpeed = 1f;
            FlashMin = 0.4f;
            FlashMax = 1f;
            Visible = true;
            ScrollSpeed = 400f;
            MouseWheelScrollSpeed = 40f;
            RevealSpeed = 0f;
            ActionSound = ToggleOnSound = ToggleOffSound = null;
            FadeInAnimation = FadeOutAnimation = null;
            Command = null;
            HeightLineScalar = 1f;
            LerpStart = 0f;
            LerpEnd = 1f;
        }

        public bool HasLocation
        {
            // Both coordinates are needed: X of 10 with Y of NaN still counts as no location.
            get { return !float.IsNaN(X) && !float.IsNaN(Y); }
        }

        public Vector2 GetLocation()
        {
            // A missing or half-given location returns Vector2.Zero rather than NaN. For example,
            // (10, NaN) gives (0, 0).
            return HasLocation ? new Vector2(X, Y) : Vector2.Zero;
        }

        public Vector2 GetOffset()
        {
            return new Vector2(OffsetX, OffsetY);
        }

        public Color GetColor()
        {
            // With no colour name this returns White. The fully qualified type is needed because
            // the Color property shares the name.
            return Color == null ? Microsoft.Xna.Framework.Color.White : GameDataManager.GetColor(Color);
        }

        public Color GetBackColor()
        {
            return BackColor == null ? Microsoft.Xna.Framework.Color.White : GameDataManager.GetColor(BackColor);
        }

        public Color GetSelectedColor()
        {
            // Falls back to GetColor, so an unset SelectedColor follows Color, or White when both
            // are unset.
            return SelectedColor == null ? GetColor() : GameDataManager.GetColor(SelectedColor);
        }

        public Color GetFlashColor()
        {
            return FlashColor == null ? Microsoft.Xna.Framework.Color.White : GameDataManager.GetColor(FlashColor);
        }
    }
}
