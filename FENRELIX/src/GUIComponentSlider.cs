using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    /// <summary>
    /// A value from 0 to 1 shown as a bar: the layout's Graphic filled to the value.
    /// </summary>
    public class GUIComponentSlider : GUIComponentImage
    {
        private float m_value;

        public float Value
        {
            get { return m_value; }
            set { m_value = MathHelper.Clamp(value, 0f, 1f); }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            setWidthFraction(m_value);
            base.Draw(spriteBatch);
        }
    }
}
