/*
 * Keeps a static list of live map areas and updates them every frame. Additions and removals are
 * queued and applied only inside Update, so calls made while areas are updating never change the
 * list being looped over. Update adds pending areas, updates every live area, then removes and
 * disposes queued ones. Reset disposes both live and pending areas.
 */
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace FENRELIX.Code.Things
{
    public class MapAreaManager : ThingManager
    {
        private static List<MapArea> m_mapAreas = new List<MapArea>();
        /// <summary>
        /// Areas wait here until the next Update moves them into the live list.
        /// </summary>
        private static List<MapArea> m_toAdd = new List<MapArea>();
        /// <summary>
        /// Areas queued by remove are removed and disposed only after that frame's updates finish.
        /// </summary>
        private static List<MapArea> m_toDelete = new List<MapArea>();

        public override void Update(float ticksPerSecond)
        {
            foreach(MapArea area in m_toAdd)
            {
                m_mapAreas.Add(area);
            }

            m_toAdd.Clear();

            foreach (MapArea area in m_mapAreas)
            {
                area.Update(ticksPerSecond);
            }

            foreach (MapArea area in m_toDelete)
            {
                m_mapAreas.Remove(area);
                area.Dispose();
            }

            m_toDelete.Clear();
        }

        public override void Reset()
        {
            foreach(MapArea area in m_mapAreas)
            {
                area.Dispose();
            }

            m_mapAreas.Clear();

            foreach(MapArea area in m_toAdd)
            {
                area.Dispose();
            }

            m_toAdd.Clear();
        }

        public override void GatherThingsToDraw(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IRenderComponent>> drawLists)
        {
            
        }

        public static void add(MapArea mapArea)
        {
            m_toAdd.Add(mapArea);
        }
        
        public static void remove(MapArea mapArea)
        {
            m_toDelete.Add(mapArea);
        }

        public static List<MapArea> getAll()
        {
            // Returns the live list itself, so callers see later additions and removals.
            return m_mapAreas;
        }

        public static void HotLoad()
        {
            foreach (MapArea area in m_mapAreas)
                area.HotLoad();
        }
    }
}
