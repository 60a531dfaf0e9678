using System.Text;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// The live editor's panel about the thing under the cursor: its name, id, location, angle,
    /// animation and map thing, drawn as lines of debug text on a dark box at a screen location, into the caller's batch.
    /// </summary>
    public class DebugInfoPanel
    {
        private const float LineHeight = 20f;
        private const float Padding = 8f;

        private readonly GUIComponentText m_text = new GUIComponentText(Vector2.Zero);

        public DebugInfoPanel()
        {
            m_text.setFont(Fonts.Debug);
            m_text.setTextColor(Color.White);
        }

        public void Draw(Thing thing, Vector2 location, float width)
        {
            if (thing == null) return;
            var lines = new StringBuilder();
            lines.Append(thing.GetName()).Append(" (").Append(thing.Id).Append(")\\n");
            Vector2 at = thing.getLocation();
            lines.Append("Location ").Append(at.X.ToString("0.0")).Append(", ").Append(at.Y.ToString("0.0")).Append("\\n");
            lines.Append("Angle ").Append(MathHelper.ToDegrees(thing.getAngle()).ToString("0.0")).Append("\\n");
            lines.Append("Animation ").Append(thing.getAnimationName());
            if (thing.MapThing != null) lines.Append("\\nMap thing ").Append(thing.MapThing.getID());
            m_text.setText(lines.ToString());
            int count = thing.MapThing != null ? 5 : 4;

            DrawManager.DrawRectangle(new RectangleF(location.X, location.Y, width, count * LineHeight + Padding * 2f), new Color(0, 0, 0, 180));
            m_text.setLocation(location + new Vector2(Padding, Padding));
            m_text.Draw(App.GetScreenManager().SpriteBatch);
        }
    }
}
