using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// A visual effect with text: an icon over a unit (thought bubbles) with a caption line and a
    /// line of text on the icon itself, both drawn in the world at the effect's location.
    /// </summary>
    public class TextVisualFx : VisualFx
    {
        private static Pool<TextVisualFx> s_pool = new Pool<TextVisualFx>(16, p => new TextVisualFx(p));

        public GUIComponentText VisualText { get; private set; }
        public GUIComponentText IconText { get; private set; }
        public float TextScale { get; set; }

        private TextVisualFx(Pool<TextVisualFx> pool) : base(null)
        {
            m_textPool = pool;
        }

        private readonly Pool<TextVisualFx> m_textPool;

        public static void initPool()
        {
            s_pool = new Pool<TextVisualFx>(16, p => new TextVisualFx(p));
            PoolManager.Add(s_pool);
        }

        /// <summary>
        /// An icon graphic attached to owner, raised by AttachOffsetZ, with empty texts.
        /// </summary>
        public static TextVisualFx create(string iconName, Thing owner, float angle)
        {
            TextVisualFx fx = s_pool.Fetch();
            fx.init(iconName, owner, angle);
            fx.VisualText = new GUIComponentText();
            fx.IconText = new GUIComponentText();
            fx.TextScale = 1f;
            return fx;
        }

        public override void PrepDraw(Color color, int part = 0)
        {
            base.PrepDraw(color, part);
            Vector2 location = new Vector2(getLocation().X, getLocation().Y - Functions.calcZShift(getZLocation()));
            if (VisualText != null)
            {
                VisualText.setLocation(location + VisualText.Offset * Scale);
                VisualText.FadeOpacity = Opacity;
            }
            if (IconText != null)
            {
                IconText.setLocation(location);
                IconText.FadeOpacity = Opacity;
            }
        }

        public override void SubmitDraw(SpriteBatch spriteBatch, float w)
        {
            base.SubmitDraw(spriteBatch, w);
            if (VisualText != null) VisualText.Draw(spriteBatch);
            if (IconText != null) IconText.Draw(spriteBatch);
        }

        protected override void Dispose(bool disposing)
        {
            VisualText = null;
            IconText = null;
            base.Dispose(disposing);
            m_textPool.Release(this);
        }
    }
}
