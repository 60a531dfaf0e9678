using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Platform;
using FENRELIX.Code.Players;
using FENRELIX.Code.Systems;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    /// <summary>
    /// The running match. It holds the map, the world clock and frame count, the active things
    /// by id, the thing managers and per-component systems, the groups and the delayed events.
    ///
    /// Flow: a menu calls RequestBegin (or the launch screen loads a map), Reset clears the old
    /// world, Map.Load and PostLoad create the map's things from its data, BeginWorld starts the
    /// map's scripts and start() sets the clock running. Each frame the gameplay screen calls
    /// Update (clock, delayed events, managers, effects, world animations, systems, sort scores,
    /// range activation, camera) and Draw (terrain, every visible thing by group and sort score,
    /// then the world animations); Camera.DrawOverlays goes over that.
    /// </summary>
    public static class World
    {
        public enum BeginRequest
        {
            NORMAL,
            NOLOAD,
            WITHLOAD,
        }

        public enum System
        {
            Text,
            Physics,
            Magnetism,
            Metering,
            Particle,
            Shake,
            Vacuum,
            Wrap,
        }

        public static bool IN_EDITOR;

        public static readonly Dictionary<int, Thing> s_activeThings = new Dictionary<int, Thing>();

        private static readonly GroupManager s_groupManager = new GroupManager();
        private static readonly List<ThingManager> s_managers = new List<ThingManager>
        {
            new UnitManager(), new ObstacleManager(), new ProjectileManager(), new MapAreaManager(), new DamageFieldManager(),
        };
        private static readonly Dictionary<System, ThingSystem> s_systems = new Dictionary<System, ThingSystem>();
        private static readonly SortScoreSystem s_sortScores = new SortScoreSystem();
        private static readonly List<VisualFx> s_visualFx = new List<VisualFx>();
        private static readonly List<VisualFx> s_visualFxUpdating = new List<VisualFx>();
        private static readonly List<GameEvent> s_delayedEvents = new List<GameEvent>();
        private static readonly List<MapThing> s_inactiveMapThings = new List<MapThing>();
        private static readonly Dictionary<string, List<IRenderComponent>> s_drawLists = new Dictionary<string, List<IRenderComponent>>();
        private static Map s_map;
        private static int s_frame;
        private static bool s_running;
        private static bool s_paused;
        private static bool s_stepFrame;
        private static bool s_inProgress;
        private static bool s_preDrawThreadEnabled = true;
        private static bool s_poolsReady;
        private static string s_beginMapName;
        private static BeginRequest s_beginType;
        private static bool s_hasBeginRequest;
        private static bool s_beginSaveOnLoad;
        private static bool s_beginRemoveScreens;
        private static bool s_beginResetProgress;

        public static float ElapsedTime { get; private set; }
        public static float SpeedModifier { get; set; }
        public static int SpecialRandomSeed { get; set; }

        static World()
        {
            SpeedModifier = 1f;
        }

        public static GroupManager GroupManager
        {
            get { return s_groupManager; }
        }

        public static Map getMap()
        {
            if (s_map == null) s_map = new Map(null, new MapBackground(), Vector2.Zero);
            return s_map;
        }

        #region Clock and state

        public static int getFrame()
        {
            return s_frame;
        }

        public static bool isTimePast(float time)
        {
            return ElapsedTime >= time;
        }

        public static void LoadClocks(float elapsedTime)
        {
            ElapsedTime = elapsedTime;
        }

        public static void start()
        {
            s_running = true;
            s_paused = false;
        }

        public static void stop()
        {
            s_running = false;
        }

        public static void resume()
        {
            s_running = true;
            s_paused = false;
        }

        public static void unpause()
        {
            s_paused = false;
        }

        public static void TogglePause()
        {
            s_paused = !s_paused;
        }

        /// <summary>
        /// While paused, lets exactly one more frame run.
        /// </summary>
        public static void StepFrame()
        {
            s_stepFrame = true;
        }

        public static bool isRunning()
        {
            return s_running && !s_paused;
        }

        public static bool isPaused()
        {
            return s_paused;
        }

        public static bool isInProgress()
        {
            return s_inProgress;
        }

        public static void DisablePreDrawThread()
        {
            s_preDrawThreadEnabled = false;
        }

        public static void EnablePreDrawThread()
        {
            s_preDrawThreadEnabled = true;
        }

        #endregion

        #region Begin requests

        /// <summary>
        /// Asks for a map to (re)start at the next opportunity: NORMAL and WITHLOAD load it through
        /// the launch screen (LoadRequestedMap), NOLOAD restarts the current map from its data.
        /// </summary>
        public static void RequestBegin(string mapPath, BeginRequest type, bool saveOnLoad = true, bool removeScreens = false, bool resetProgress = false)
        {
            s_beginMapName = mapPath;
            s_beginType = type;
            s_hasBeginRequest = true;
            s_beginSaveOnLoad = saveOnLoad;
            s_beginRemoveScreens = removeScreens;
            s_beginResetProgress = resetProgress;
        }

        public static bool HasBeginRequest
        {
            get { return s_hasBeginRequest; }
        }

        /// <summary>
        /// Takes the pending request's map path, clearing the request; null when none.
        /// </summary>
        public static string StealBeginRequest()
        {
            if (!s_hasBeginRequest) return null;
            s_hasBeginRequest = false;
            return s_beginMapName;
        }

        /// <summary>
        /// Takes a NORMAL or WITHLOAD request in game: the menus go first if it asked, then a new
        /// game's progress if it asked, and the launch screen loads the map (saving once loaded
        /// if it asked); the world begins when that screen exits.
        /// </summary>
        private static void LoadRequestedMap()
        {
            ScreenManager screenManager = App.GetScreenManager();
            if (s_beginRemoveScreens) screenManager.removeAllNonGameplayScreens(true);
            if (s_beginResetProgress) ProgressManager.Reset();
            Code.GUI.LaunchScreen.s_saveOnLoad = s_beginSaveOnLoad;
            string mapName = Path.GetFileNameWithoutExtension(StealBeginRequest());
            screenManager.AddScreen(Code.GUI.LaunchScreen.CreateMapLoad(screenManager, mapName));
        }

        #endregion

        #region Loading and reset

        private static void EnsureSystems()
        {
            if (s_systems.Count > 0) return;
            s_systems[System.Text] = new TextSystem();
            s_systems[System.Physics] = new PhysicsSystem();
            s_systems[System.Magnetism] = new MagnetismSystem();
            s_systems[System.Metering] = new MeteringSystem();
            s_systems[System.Particle] = new ParticleSystem();
            s_systems[System.Shake] = new ShakeSystem();
            s_systems[System.Vacuum] = new VacuumSystem();
            s_systems[System.Wrap] = new WrapSystem();
        }

        private static void EnsurePools()
        {
            if (s_poolsReady) return;
            s_poolsReady = true;
            Weapon.InitPools();
            ProjectileManager.InitPool();
            VisualFxFactory.initPool();
            TextVisualFx.initPool();
            FlasherFactory.init();
            GridManager.initPools();
            OffsetHelper.initPool(); TransitionHelper.initPool(); DelayedGameEvent.initPool(); PersistentGameEvent.InitPool(); UpdateGameEvent.InitPool();
        }

        public static void Reset()
        {
            Reset(true);
        }

        /// <summary>
        /// Empties the world: every manager, system, effect and delayed event, the active things
        /// and the sort data. With full, the clock and frame count restart as well, and the map
        /// resets its grids, backdrop and camera effects for the next map's load.
        /// </summary>
        public static void Reset(bool full)
        {
            EnsurePools();
            EnsureSystems();
            s_running = false;
            s_paused = false;
            s_inProgress = false;
            foreach (ThingManager manager in s_managers) manager.Reset();
            foreach (VisualFx fx in s_visualFx) fx.Dispose();
            s_visualFx.Clear();
            foreach (ThingSystem system in s_systems.Values) system.Reset();
            s_sortScores.Reset();
            s_activeThings.Clear();
            s_inactiveMapThings.Clear();
            foreach (GameEvent evt in s_delayedEvents) evt.Dispose();
            s_delayedEvents.Clear();
            ThingManager.AutoLockable.Clear();
            Terrain.reset();
            foreach (Player player in PlayerManager.Players)
            {
                if (player != null) player.OnWorldReset();
            }
            if (full)
            {
                ElapsedTime = 0f;
                s_frame = 0;
                SpeedModifier = 1f;
                getMap().Reset();
            }
        }

        /// <summary>
        /// Builds the loaded map: groups (with imposters), terrain, background and every map
        /// thing; things set to activate at range wait until a player unit comes near.
        /// </summary>
        public static void PostLoad(MapData mapData)
        {
            EnsurePools();
            EnsureSystems();
            Map map = getMap();
            if (map.Data != mapData) map.Load(mapData);
            // A restart of the loaded map (NOLOAD) puts back the backdrop that the map's reset cleared.
            else map.Background.Load(mapData);
            s_groupManager.Init(mapData.ThingGroups, mapData.Imposters);
            LiveEditor.RecordThingGroups(mapData.ThingGroups);
            Terrain.load(mapData);
            foreach (MapThing mapThing in mapData.getAllThings())
            {
                if (mapThing.ActivateAtRange && !IN_EDITOR) s_inactiveMapThings.Add(mapThing);
                else if (mapThing.Active || IN_EDITOR) CreateThing(mapThing, false, true);
            }
            foreach (Player player in PlayerManager.Players)
            {
                if (player != null) player.PostLoad();
            }
            PlayerUnit first = PlayerManager.GetFirstPlayerUnit();
            if (first != null)
            {
                Camera.moveTo(first.getLocation());
                Camera.SwapTether(null, first, 0f);
            }
            else if (mapData.TimeLapseCameraLocation != Vector2.Zero)
            {
                Camera.moveTo(mapData.TimeLapseCameraLocation);
            }
            // A restored save puts back the player's place, the clocks and the camera.
            ProgressManager.PostScriptLoad();
        }

        /// <summary>
        /// Starts the loaded map: its scripts and weapons begin.
        /// </summary>
        public static void BeginWorld()
        {
            s_inProgress = true;
            foreach (Unit unit in UnitManager.GetAll()) unit.Arsenal.onWorldStart();
            getMap().Begin();
            // A new game (no save file yet, or --reset) saves once its first map's load scripts
            // have run; a damaged save is left for its error dialog.
            if (ProfileManager.ActiveSaveFilePath == null && ProfileManager.canSaveLoad() && (App.CommandLineReset || !ProgressManager.HasSave(ProfileManager.ActiveProfile)))
                Log.Info("New game save: {0}", ProgressManager.save(ProfileManager.ActiveProfile));

            // A networked match (ServerAddress set): the game listening at that address serves
            // the map, any other joins it.
            if (ConfigOptions.Server != null && !Code.Network.Server.IsServer && Code.Network.Client.State == Code.Network.ClientState.Disconnected)
            {
                if (PlatformNetwork.IsLocalAddress(ConfigOptions.Server))
                    Code.Network.Server.Start(getMap().getName());
                else
                    Code.Network.Client.Connect(ConfigOptions.Server, PlayerManager.GetPlayer().DraftPicks);
            }
        }

        #endregion

        /// <summary>
        /// What became of one map's things: the ids of its map things no longer alive. Saves
        /// before version 4 stored one per visited map; they are still read (and dropped) when
        /// such a save loads.
        /// </summary>
        public class State
        {
            public string MapName { get; private set; }
            public List<int> RemovedIds { get; private set; }

            /// <summary>
            /// The state of map now (its map things neither active nor waiting to activate), or an
            /// empty state with no map.
            /// </summary>
            public State(Map map)
            {
                RemovedIds = new List<int>();
                if (map == null || map.Data == null) return;
                MapName = map.getName();
                foreach (MapThing mapThing in map.Data.getAllThings())
                {
                    if (GetActiveThing(mapThing.Id) == null && !s_inactiveMapThings.Contains(mapThing)) RemovedIds.Add(mapThing.Id);
                }
            }

            public void load(ILoadData loadData)
            {
                MapName = loadData.loadString();
                int count = loadData.loadInt();
                RemovedIds.Clear();
                for (int i = 0; i < count; i++) RemovedIds.Add(loadData.loadInt());
            }
        }

        #region Things

        /// <summary>
        /// Creates the thing a map thing describes (unit, obstacle, area, effect) and registers
        /// it. With restore, a live thing of the same id is removed first.
        /// </summary>
        public static Thing CreateThing(MapThing mapThing, bool restore, bool register)
        {
            if (restore)
            {
                Thing existing = GetActiveThing(mapThing.Id);
                if (existing != null) existing.Delete();
            }
            Thing thing = null;
            switch (mapThing.DataType)
            {
                case GameData.Type.UNIT:
                    UnitData unitData = GameDataManager.getUnitData(mapThing.Name);
                    if (unitData != null) thing = UnitManager.Create(unitData, mapThing.Location, mapThing, mapThing.GroupNames);
                    break;
                case GameData.Type.AREA:
                    MapArea area = new MapArea(mapThing);
                    MapAreaManager.add(area);
                    GridManager.AddMapArea(area);
                    thing = area;
                    break;
                case GameData.Type.OBSTACLE:
                case GameData.Type.TOPDOWNTILE:
                case GameData.Type.CUSTOM:
                    ObstacleData obstacleData = GameDataManager.getObstacleData(mapThing.Name);
                    Handle handle = obstacleData != null
                        ? ObstacleManager.Create(obstacleData, mapThing.Location, mapThing.GroupNames, mapThing)
                        : ObstacleManager.CreateCustom(mapThing);
                    thing = ObstacleManager.Get(handle);
                    break;
                default:
                    if (mapThing.UseAsFx || mapThing.DataType == GameData.Type.MISC)
                    {
                        VisualFx fx = VisualFxFactory.createMapFx(mapThing);
                        AddVisualFx(fx);
                        thing = fx;
                    }
                    break;
            }
            if (thing != null)
            {
                if (register) RegisterThing(thing);
                if (mapThing.drawWithTerrain()) Terrain.addThing(thing);
            }
            return thing;
        }

        /// <summary>
        /// Makes a thing findable by id and puts it into the systems its components need.
        /// </summary>
        public static void RegisterThing(Thing thing)
        {
            s_activeThings[thing.Id] = thing;
            RefreshSystems(thing);
            if (thing.Interaction != null) UseableManager.Add(thing);
            MarkSortScoreChanged(thing);
        }

        private static void RefreshSystems(Thing thing)
        {
            EnsureSystems();
            foreach (ThingSystem system in s_systems.Values)
            {
                bool wants = !thing.IsDisposed;
                foreach (Type type in system.ComponentTypes)
                {
                    if (!thing.HasComponent(type)) wants = false;
                }
                bool has = system.Things.Contains(thing);
                if (wants && !has) system.Add(thing);
                else if (!wants && has) system.Remove(thing);
            }
        }

        /// <summary>
        /// The thing's components changed; its system membership is brought up to date.
        /// </summary>
        public static void MarkDirty(Thing thing)
        {
            if (thing != null && s_activeThings.ContainsKey(thing.Id)) RefreshSystems(thing);
        }

        public static void MarkPhysicsActive(Thing thing)
        {
            MarkDirty(thing);
        }

        public static void OnDisposed(Thing thing)
        {
            Thing registered;
            if (s_activeThings.TryGetValue(thing.Id, out registered) && registered == thing) s_activeThings.Remove(thing.Id);
            foreach (ThingSystem system in s_systems.Values) system.Remove(thing);
            s_sortScores.Remove(thing);
            UseableManager.Remove(thing);
            Terrain.removeThing(thing);
        }

        public static void OnDisposed(Light light)
        {
            s_sortScores.Remove(light);
        }

        public static Thing GetActiveThing(int id)
        {
            Thing thing;
            return s_activeThings.TryGetValue(id, out thing) && !thing.IsDisposed ? thing : null;
        }

        /// <summary>
        /// The active things in a group, or null when it has none.
        /// </summary>
        public static HashSet<Thing> GetActiveMapThingGroup(string groupName)
        {
            HashSet<Thing> result = null;
            foreach (Thing thing in s_activeThings.Values)
            {
                if (thing.IsDisposed || !thing.hasGroupName(groupName)) continue;
                if (result == null) result = new HashSet<Thing>();
                result.Add(thing);
            }
            return result;
        }

        /// <summary>
        /// Adds to result the active things in any of the groups or with any of the ids, leaving
        /// out those whose kind is excludeType.
        /// </summary>
        public static void getActiveMapThings(List<string> groups, List<int> ids, PooledSet<Thing> result, string excludeType)
        {
            foreach (Thing thing in s_activeThings.Values)
            {
                if (thing.IsDisposed) continue;
                if (!string.IsNullOrEmpty(excludeType) && (thing.GetType().Name == excludeType || (thing.MapThing != null && thing.MapThing.DataType.ToString() == excludeType))) continue;
                if ((groups != null && thing.hasGroupName(groups)) || (ids != null && ids.Contains(thing.Id))) result.Add(thing);
            }
        }

        /// <summary>
        /// Creates every map thing still waiting to be activated at range.
        /// </summary>
        public static void ActivateAllInactiveMapThings()
        {
            foreach (MapThing mapThing in s_inactiveMapThings.ToArray()) CreateThing(mapThing, false, true);
            s_inactiveMapThings.Clear();
        }

        private static void ActivateInRange()
        {
            if (s_inactiveMapThings.Count == 0) return;
            List<PlayerUnit> players = UnitManager.GetPlayerControlled();
            for (int i = s_inactiveMapThings.Count - 1; i >= 0; i--)
            {
                MapThing mapThing = s_inactiveMapThings[i];
                foreach (PlayerUnit unit in players)
                {
                    if (!unit.isAlive()) continue;
                    if (Functions.distanceSqrd(unit.getLocation(), mapThing.Location) <= Functions.sqr(mapThing.ActivationRange))
                    {
                        s_inactiveMapThings.RemoveAt(i);
                        CreateThing(mapThing, false, true);
                        break;
                    }
                }
            }
        }

        public static void AddVisualFx(VisualFx fx)
        {
            if (fx != null && !s_visualFx.Contains(fx)) s_visualFx.Add(fx);
        }

        public static ThingSystem GetSystem(System system)
        {
            EnsureSystems();
            return s_systems[system];
        }

        #endregion

        #region Groups

        public static MapThingGroupId CreateOrGetGroup(string groupName)
        {
            s_groupManager.Add(groupName);
            return new MapThingGroupId(s_groupManager.GetIndex(groupName), groupName);
        }

        public static int GetGroupIndex(string groupName)
        {
            return s_groupManager.GetIndex(groupName);
        }

        /// <summary>
        /// Whether a group is shown; a thing in no known group counts as shown.
        /// </summary>
        public static bool GroupVisible(string groupName)
        {
            return groupName == null || s_groupManager.Get(groupName) == null || s_groupManager.IsVisible(groupName);
        }

        public static string GetImposterGroup(string groupName)
        {
            return s_groupManager.GetImposterGroup(groupName);
        }

        #endregion

        #region Delayed events

        public static void AddDelayedGameEvent(float delay, Action action)
        {
            s_delayedEvents.Add(DelayedGameEvent.Create(delay, action));
        }

        /// <summary>
        /// Runs each delayed event's clock; one that has run its action is disposed back to its pool.
        /// </summary>
        private static void RunDelayedEvents(float elapsed)
        {
            for (int i = 0; i < s_delayedEvents.Count; i++)
            {
                GameEvent evt = s_delayedEvents[i];
                if (evt.Update(elapsed) != LifeStatus.DEAD) continue;
                s_delayedEvents.Remove(evt);
                i--;
                evt.Dispose();
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// One world frame while running: advances the clock (scaled by SpeedModifier), runs due
        /// delayed events, every manager, the visual effects, the component systems, the sort
        /// scores and range activation, then moves the camera. A NOLOAD begin request restarts
        /// the map here; any other hands the map to the launch screen.
        /// </summary>
        public static void Update(float elapsedSeconds)
        {
            if (s_hasBeginRequest && s_beginType == BeginRequest.NOLOAD && getMap().Data != null)
            {
                s_hasBeginRequest = false;
                MapData data = getMap().Data;
                Reset(false);
                ProgressManager.PreScriptLoad();
                PostLoad(data);
                BeginWorld();
                start();
            }
            else if (s_hasBeginRequest && s_beginType != BeginRequest.NOLOAD)
            {
                LoadRequestedMap();
                return;
            }
            if (!s_running) return;
            if (s_paused && !s_stepFrame) return;
            s_stepFrame = false;
            float elapsed = elapsedSeconds * SpeedModifier;
            ElapsedTime += elapsed;
            s_frame++;

            RunDelayedEvents(elapsed);
            foreach (ThingManager manager in s_managers) manager.Update(elapsed);
            UpdateVisualFx(elapsed);
            AnimationManager.World.Update(elapsed);
            Terrain.Update(elapsed);
            foreach (ThingSystem system in s_systems.Values) system.Update(elapsed);
            ActivateInRange();
            App.GetLightSystem().Update();
            s_sortScores.Update();
            Camera.update(elapsedSeconds);
            if (s_preDrawThreadEnabled) GatherDrawLists();
        }

        private static void UpdateVisualFx(float elapsedSeconds)
        {
            s_visualFxUpdating.Clear();
            s_visualFxUpdating.AddRange(s_visualFx);
            foreach (VisualFx fx in s_visualFxUpdating)
            {
                if (fx.Update(elapsedSeconds) == LifeStatus.DEAD)
                {
                    s_visualFx.Remove(fx);
                    fx.Dispose();
                }
            }
            s_visualFxUpdating.Clear();
        }

        public static void MarkSortScoreChanged(Thing thing)
        {
            s_sortScores.MarkChanged(thing);
        }

        public static void MarkSortScoreChanged(Obstacle obstacle)
        {
            s_sortScores.MarkChanged(obstacle);
        }

        public static void MarkSortScoreChanged(Light light)
        {
            s_sortScores.MarkChanged(light);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Files a render component under its draw group's name.
        /// </summary>
        public static void AddToDrawList(IRenderComponent component, Dictionary<string, List<IRenderComponent>> drawLists)
        {
            Thing thing = component as Thing;
            string group = s_groupManager.GetDrawGroupName(thing != null ? thing.getFirstGroupName() : component.DrawGroup.Name);
            if (!GroupVisible(group)) return;
            List<IRenderComponent> list;
            if (!drawLists.TryGetValue(group, out list))
            {
                list = new List<IRenderComponent>();
                drawLists[group] = list;
            }
            list.Add(component);
        }

        private static void GatherDrawLists()
        {
            foreach (List<IRenderComponent> list in s_drawLists.Values) list.Clear();
            foreach (ThingManager manager in s_managers) manager.GatherThingsToDraw(s_drawLists);
            foreach (VisualFx fx in s_visualFx)
            {
                if (fx.isVisible()) AddToDrawList(fx, s_drawLists);
            }
            foreach (List<IRenderComponent> list in s_drawLists.Values)
            {
                foreach (IRenderComponent component in list) component.UpdateSortScore();
                list.Sort((a, b) => a.CompareTo(b));
            }
        }

        /// <summary>
        /// Draws the world: terrain, then each visible group in the group manager's order (groups
        /// it does not know last), each group's things by sort score, then the camera's overlays.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            if (!s_preDrawThreadEnabled || !s_running) GatherDrawLists();
            DrawManager.SetCameraData(Camera.getLocation(), Camera.Zoom);
            // World units are 1920x1080 screen pixels (Camera.WIDTH), scaled to the window.
            DrawManager.Begin(spriteBatch, BlendState.AlphaBlend, useResolutionScale: true);
            getMap().Background.drawBackdrop(spriteBatch);
            Terrain.Draw(spriteBatch);
            HashSet<string> drawn = new HashSet<string>();
            foreach (MapThingGroup group in s_groupManager.Groups)
            {
                List<IRenderComponent> list;
                if (group.Visible && s_drawLists.TryGetValue(group.Name, out list))
                {
                    // A group with another blend mode (set by the live editor tool) gets a batch of its own.
                    BlendState blend = group.BlendMode > 0 && group.BlendMode < s_groupBlendStates.Length ? s_groupBlendStates[group.BlendMode] : null;
                    if (blend != null) DrawManager.Begin(spriteBatch, blend, useResolutionScale: true);
                    DrawList(spriteBatch, list);
                    if (blend != null) DrawManager.Begin(spriteBatch, BlendState.AlphaBlend, useResolutionScale: true);
                }
                drawn.Add(group.Name);
            }
            foreach (KeyValuePair<string, List<IRenderComponent>> entry in s_drawLists)
            {
                if (!drawn.Contains(entry.Key)) DrawList(spriteBatch, entry.Value);
            }
            AnimationManager.World.Draw(spriteBatch);
            Camera.DrawOverlays(spriteBatch);
            DrawManager.End();
        }

        /// <summary>
        /// The blend of each MapThingGroup.BlendMode: 0 alpha blend, 1 additive, 2 multiplicative.
        /// </summary>
        private static readonly BlendState[] s_groupBlendStates =
        {
            BlendState.AlphaBlend,
            new BlendState { ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.One },
            RenderingStates.Multiplicative2x,
        };

        private static void DrawList(SpriteBatch spriteBatch, List<IRenderComponent> list)
        {
            foreach (IRenderComponent component in list)
            {
                Thing thing = component as Thing;
                if (thing != null)
                {
                    if (thing.IsDisposed) continue;
                    thing.PrepDraw(thing.Color);
                    thing.SubmitDraw(spriteBatch, 1f);
                    continue;
                }
                Light light = component as Light;
                if (light != null) light.Draw(1f);
            }
        }

        /// <summary>
        /// Debug view of the sort: outlines each drawn thing's sort bounds, coloured by draw
        /// order; returns offset moved down one line per group drawn.
        /// </summary>
        public static Vector2 DebugDrawSorting(IPlatformEffect effect, Vector2 offset)
        {
            List<Vector2> points = new List<Vector2>();
            foreach (List<IRenderComponent> list in s_drawLists.Values)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    points.Clear();
                    Bounds.ToHexagon(list[i].Bounds, points);
                    for (int p = 0; p < points.Count; p++) points[p] = Functions.worldToScreenLocation(points[p]);
                    float order = list.Count > 1 ? i / (float)(list.Count - 1) : 0f;
                    Color color = new Color(order, 0f, 1f - order);
                    DrawManager.DrawPolygon(null, AssetManager.GetBlankTexture(), points, color, 0, false);
                }
                offset.Y += 16f;
            }
            return offset;
        }

        #endregion
    }
}
