using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework.Graphics;

namespace Editor
{
    /// <summary>
    /// Small helpers shared by the editor windows: saving and restoring a window's place, colour
    /// conversions for the colour buttons, and map lights for the render view.
    /// </summary>
    public static class EditorHelpers
    {
        /// <summary>
        /// The window's normal bounds and state as "x,y,width,height,state", e.g.
        /// "100,50,800,600,Maximized". A minimized window is stored as Normal.
        /// </summary>
        public static string GeometryToString(Form form)
        {
            Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            FormWindowState state = form.WindowState == FormWindowState.Minimized ? FormWindowState.Normal : form.WindowState;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                bounds.X, bounds.Y, bounds.Width, bounds.Height, state);
        }

        /// <summary>
        /// Applies a string from GeometryToString. An empty or malformed string, or bounds that
        /// no screen shows, leave the window where it is.
        /// </summary>
        public static void GeometryFromString(string geometry, Form form)
        {
            if (string.IsNullOrEmpty(geometry))
            {
                return;
            }

            string[] parts = geometry.Split(',');
            int x, y, width, height;
            FormWindowState state;
            if (parts.Length != 5
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y)
                || !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out width)
                || !int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out height)
                || !Enum.TryParse(parts[4], out state)
                || width <= 0 || height <= 0)
            {
                return;
            }

            var bounds = new Rectangle(x, y, width, height);
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.WorkingArea.IntersectsWith(bounds))
                {
                    form.StartPosition = FormStartPosition.Manual;
                    form.Bounds = bounds;
                    if (state == FormWindowState.Maximized)
                    {
                        form.WindowState = FormWindowState.Maximized;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Black on light colours, white on dark ones, by perceived brightness.
        /// </summary>
        public static Color ContrastColor(Color color)
        {
            double brightness = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
            return brightness > 0.5 ? Color.Black : Color.White;
        }

        public static Microsoft.Xna.Framework.Color ToXnaColor(Color color, float alpha = 1f)
        {
            return new Microsoft.Xna.Framework.Color(color.R / 255f, color.G / 255f, color.B / 255f, alpha);
        }

        /// <summary>
        /// The map's light things as shader lights: each at its location, raised to its own Z plus
        /// LightZ, with its light colour, radius and intensity.
        /// </summary>
        public static List<LightDefinition> ToLightDefinitions(List<MapThing> lights)
        {
            return lights.ConvertAll(light => new LightDefinition
            {
                Position = new Microsoft.Xna.Framework.Vector3(light.getLocation(), light.getZLocation() + light.LightZ),
                Radius = light.LightRadius,
                Color = light.LightColor.ToVector3(),
                Intensity = light.LightIntensity,
            });
        }
    }
}
