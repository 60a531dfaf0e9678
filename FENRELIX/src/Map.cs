/*
 * Represents the current map: its data, placement origin, background, and an ambient light colour
 * that can fade over time. The constructor resets the background, grids, camera and debug state.
 * Load then swaps in new MapData and reinitialises the grid, draw grid, useable, light and fluid
 * systems against the new area, and Begin snapshots progress and starts the map's scripts. The
 * remaining methods answer bounds, size and name queries. Without data they fall back to a 1 by 1
 * area or a null name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.Helpers;

using FENRELIX.Code.Things;
using FENRELIX.Code.DataStructures;


namespace FENRELIX
{
    public partial class Map
    {
        /// <summary>
        /// The intro and hub names are the same string, so isIntro and isHub both return true for
        /// that map.
        /// </summary>
        public const string INTRO_MAP_NAME = "Campaign";
        public const string HUB_MAP_NAME = "Campaign";
        public const string END_MAP_NAME = "Epilogue";

        public MapData Data { get; private set; }

        private Vector2 m_origin;
        public bool Loaded { get; private set; }
        public MapBackground Background { get; private set; }
        public string PreviousMapName { get; private set; }

        private TransitionHelper<Vector3> _ambientLightColor;
        public Vector3 AmbientLightColor
        {
            get
            {
                return _ambientLightColor.Value;
            }
        }

        /// <summary>
        /// The result is the default map path, then the map name, then the .map_text extension.
        /// </summary>
        public static string getFullName(string mapName)
        {
            return MapData.getDefaultMapPath() + mapName + ".map_text";
        }

        public Map(MapData mapData, MapBackground background, Vector2 origin)
        {
            Background = background;
            m_origin = origin;
            Data = mapData;
            // The colour starts at the zero vector with no transition; Load and Begin later snap
            // it to the map's colour.
            _ambientLightColor = new TransitionHelper<Vector3>(Vector3.Lerp, default(Vector3), default(Vector3), 0f);
            // Reset calls Background.Reset, so the background passed in must not be null.
            Reset();
        }

        public void Load(MapData mapData)
        {
            // Captured before Data is replaced, so it holds the name of the map being left, or
            // null when no data was set before.
            PreviousMapName = getName();
            Data = mapData;

            // These calls come after Data is assigned because getArea reads the new map's size.
            GridManager.OnMapLoad(this);
            DrawGridManager.Initialize(getArea());
            UseableManager.Initialize(getArea());
            if (!World.IN_EDITOR)
            {
                App.GetLightSystem().Initialize(getArea());
                // Fluid simulation is switched off only on the intro map.
                App.getFluidGridComponent().Enabled = getName() != Map.INTRO_MAP_NAME;
            }
            Background.Load(Data);

            LoadContent();

            // Snaps the ambient colour to the map's value with zero duration, cancelling any fade
            // left from the previous map.
            _ambientLightColor.Reset(Data.AmbientLightColor, Data.AmbientLightColor, 0f);
            Loaded = true;
        }

        private void LoadContent()
        {
            AudioManager.LoadLevelSounds(Data.Name);
        }

        public void wipeProgress()
        {
            // Restoring empty counter and flag sets clears all recorded progress.
            List<ProgressManager.CounterSet> counterSets = new List<ProgressManager.CounterSet>();
            List<ProgressManager.FlagSet> flagData = new List<ProgressManager.FlagSet>();
            ProgressManager.restoreSnapshot(counterSets, flagData);
        }

        public void Begin()
        {
            // The snapshot is taken before the load scripts run, so changes those scripts make are
            // not part of it.
            ProgressManager.takeSnapshot();
            ScriptManager.OnAnyLoad();
            ScriptManager.OnLoad();

            ScriptManager.StartUpdates();

            _ambientLightColor.Reset(Data.AmbientLightColor, Data.AmbientLightColor, 0f);
        }

        public void Reset()
        {
            Background.Reset();
            GridManager.Reset();
            DrawGridManager.Reset();
            Camera.OnMapReset();
            Debug.onWorldReset();
        }

        //Access Stuff
        public bool isInBounds(Vector2 location)
        {
            // Only this overload guards against missing data; the Rectangle overloads rely on
            // getArea's 1 by 1 fallback.
            if (Data == null)
            {
                return false;
            }
            else if (getArea().Contains(location.getPoint()))
            {
                return true;
            }
            return false;
        }

        public bool isInBounds(Rectangle area)
        {
            if (getArea().Contains(area))
            {
                return true;
            }
            return false;
        }

        public bool isAnyPartInBounds(Rectangle area)
        {
            if (getArea().Intersects(area))
            {
                return true;
            }
            return false;
        }

        public Rectangle getArea()
        {
            int x = (int)m_origin.X;
            int y = (int)m_origin.Y;
            return new Rectangle(x, y, getWidth(), getHeight());
        }

        public Vector2 getCenter()
        {
            // Measured from zero, not from m_origin: an 800 by 600 map gives (400, 300) whatever
            // its origin is.
            return new Vector2(getWidth() / 2.0f, getHeight() / 2.0f);
        }

        public String getName()
        {
            if (Data == null)
            {
                return null;
            }
            return Data.Name;
        }

        public static bool isHub(string name)
        {
            return Map.HUB_MAP_NAME.Equals(name);
        }

        public static bool isIntro(string name)
        {
            return Map.INTRO_MAP_NAME.Equals(name);
        }

        public bool isHub()
        {
            return Map.isHub(getName());
        }

        public bool isIntro()
        {
            return Map.isIntro(getName());
        }

        public string getDisplayName()
        {
            return GameDataManager.GetDisplayName(getName());
        }

        public int getWidth()
        {
            if (Data == null)
            {
                return 1;
            }
            return Data.Size.X;
        }
        public int getHeight()
        {
            if (Data == null)
            {
                return 1;
            }
            return Data.Size.Y;
        }

        public void AdjustAmbientLightColor(Vector3 lightColor, float duration)
        {
            // Fades from whatever colour is current, even partway through a transition, toward
            // lightColor over duration, with Vector3.Lerp as the interpolator.
            _ambientLightColor.Reset(_ambientLightColor.Value, lightColor, duration);
        }
    }
}
