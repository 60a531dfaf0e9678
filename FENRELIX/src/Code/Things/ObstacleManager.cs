using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.DataStructures;

namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Owns every obstacle and hands out Handles to them. Obstacles are filed in the grid,
    /// updated each frame (lights, pushes, death) and removed when destroyed.
    /// </summary>
    public class ObstacleManager : ThingManager
    {
        private static readonly Dictionary<Handle, Obstacle> s_obstacles = new Dictionary<Handle, Obstacle>();
        private static readonly List<Obstacle> s_updating = new List<Obstacle>();
        private static int s_nextHandle = 1;

        /// <summary>
        /// Creates and registers an obstacle; mapThing may be null for obstacles made at run time.
        /// </summary>
        public static Handle Create(ObstacleData data, Vector2 location, List<string> groupNames, MapThing mapThing)
        {
            Obstacle obstacle = new Obstacle(data, location, mapThing);
            if (groupNames != null) obstacle.AddToGroup(groupNames);
            return Add(obstacle);
        }

        /// <summary>
        /// An obstacle built from a map thing's own data (terrain pieces placed in the editor).
        /// </summary>
        public static Handle CreateCustom(MapThing mapThing)
        {
            ObstacleData data = GameDataManager.getObstacleData(mapThing.Name);
            if (data == null)
            {
                data = new ObstacleData();
                data.Name = mapThing.Name;
                data.ThingData = mapThing.ThingData ?? new ThingData();
                data.LifeData = new LifeData();
            }
            Obstacle obstacle = new Obstacle(data, mapThing.Location, mapThing);
            return Add(obstacle);
        }

        private static Handle Add(Obstacle obstacle)
        {
            Handle handle = new Handle(s_nextHandle++);
            obstacle.Handle = handle;
            s_obstacles[handle] = obstacle;
            GridManager.UpdateObstacle(obstacle);
            if (!obstacle.Data.LifeData.Invulnerable || obstacle.HasBreakableShield()) AddAutoLockable(obstacle);
            World.RegisterThing(obstacle);
            return handle;
        }

        public static Obstacle Get(Handle handle)
        {
            Obstacle obstacle;
            return s_obstacles.TryGetValue(handle, out obstacle) ? obstacle : null;
        }

        /// <summary>
        /// The top of the parent chain the obstacle belongs to.
        /// </summary>
        public static Handle GetRoot(Handle handle)
        {
            Obstacle obstacle = Get(handle);
            while (obstacle != null && !obstacle.Parent.IsNull)
            {
                Obstacle parent = Get(obstacle.Parent);
                if (parent == null) break;
                obstacle = parent;
            }
            return obstacle != null ? obstacle.Handle : handle;
        }

        public static void Release(Obstacle obstacle)
        {
            if (obstacle == null) return;
            s_obstacles.Remove(obstacle.Handle);
            GridManager.RemoveObstacle(obstacle);
            RemoveAutoLockable(obstacle);
            obstacle.Dispose();
        }

        public static void OnObstacleMoved(Obstacle obstacle)
        {
            if (s_obstacles.ContainsKey(obstacle.Handle)) GridManager.UpdateObstacle(obstacle);
        }

        public static void MarkAllForUpdate()
        {
            foreach (Obstacle obstacle in s_obstacles.Values)
            {
                GridManager.UpdateObstacle(obstacle);
                obstacle.MarkSortScoreChanged();
            }
        }

        public override void Update(float elapsedSeconds)
        {
            s_updating.Clear();
            s_updating.AddRange(s_obstacles.Values);
            foreach (Obstacle obstacle in s_updating)
            {
                if (obstacle.Update(elapsedSeconds) == LifeStatus.DEAD) Release(obstacle);
            }
            s_updating.Clear();
        }

        public override void GatherThingsToDraw(Dictionary<string, List<IRenderComponent>> drawLists)
        {
            foreach (Obstacle obstacle in s_obstacles.Values)
            {
                if (obstacle.isVisible() && (obstacle.getMapThing() == null || !obstacle.getMapThing().drawWithTerrain())) World.AddToDrawList(obstacle, drawLists);
                // An obstacle's light (ThingData.Light) draws in its group, even when the obstacle itself is not seen.
                if (obstacle.Light != null) World.AddToDrawList(obstacle.Light, drawLists);
            }
        }

        public override void Reset()
        {
            foreach (Obstacle obstacle in new List<Obstacle>(s_obstacles.Values)) Release(obstacle);
            s_obstacles.Clear();
        }
    }
}
