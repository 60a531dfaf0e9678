using System.Collections.Generic;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// The map's lighting: the lit area, the map's brightness applied to its ambient light, and
    /// the lights that moved since the last update, whose draw order is refreshed then. While
    /// SuppressUpdates is set (during a load) marked lights wait for the next update.
    /// </summary>
    public class LightSystem
    {
        private readonly HashSet<Light> m_marked = new HashSet<Light>();

        public Rectangle Area { get; private set; }
        public bool SuppressUpdates { get; set; }

        public void Initialize(Rectangle area)
        {
            Area = area;
            lock (m_marked)
                m_marked.Clear();
        }

        public void MarkForUpdate(Light light)
        {
            lock (m_marked)
                m_marked.Add(light);
        }

        /// <summary>
        /// Scales the loaded map's ambient colour by brightness at once.
        /// </summary>
        public void AdjustToBrightness(float brightness)
        {
            Map map = World.getMap();
            if (map.Data != null)
                map.AdjustAmbientLightColor(map.Data.AmbientLightColor * brightness, 0f);
        }

        public void Update()
        {
            if (SuppressUpdates)
                return;
            lock (m_marked)
            {
                foreach (Light light in m_marked)
                    World.MarkSortScoreChanged(light);
                m_marked.Clear();
            }
        }
    }
}
