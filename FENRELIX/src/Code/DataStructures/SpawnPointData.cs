/*
 * Describes a spawn point: its waves, offset ranges and snap flags. These are saved and loaded as
 * a versioned, position-based stream. save writes a version number and then the fields in a fixed
 * order, and load reads them back in that same order. The snap flags are read only when the stored
 * version is 2 or more. Resource gathering descends into each wave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    public class SpawnPointData : IPackageInfo
    {
        /// <summary>
        /// save writes this first, and load uses it to decide which later fields are present, so
        /// any new field belongs at the end of the stream under a higher number.
        /// </summary>
        private const int VERSION = 2; 
        
        public List<SpawnWaveData> SpawnWaves = new List<SpawnWaveData>();
        public int OffsetMinX;
        public int OffsetMaxX;
        /// <summary>
        /// The Y offsets default to -100 through 100, and the X offsets to 0 through 0.
        /// </summary>
        public int OffsetMinY = -100;
        public int OffsetMaxY = 100;
        public bool SnapHorizontal;
        public bool SnapVertical;
        public string Name;

        /// <summary>
        /// Newtonsoft.Json builds instances through this constructor and passes in the stored Name.
        /// </summary>
        [JsonConstructor]
        public SpawnPointData(string name)
        {
            this.Name = name;
        }

        public string getGraphicName()
        {
            return "SpawnIcon";
        }

        /// <summary>
        /// index must be between 0 and the current wave count, because List.Insert throws outside
        /// that range.
        /// </summary>
        public SpawnWaveData addWave(int index)
        {
            SpawnWaveData spawnWaveData = new SpawnWaveData();
            SpawnWaves.Insert(index, spawnWaveData);
            return spawnWaveData;
        }

        public void save(ISaveData saveData)
        {
            saveData.saveInt("Version", VERSION);
            saveData.saveString("Name", Name);
            saveData.saveInt("OffsetMinX", OffsetMinX);
            saveData.saveInt("OffsetMaxX", OffsetMaxX);
            saveData.saveInt("OffsetMinY", OffsetMinY);
            saveData.saveInt("OffsetMaxY", OffsetMaxY);
            saveData.saveInt("SpawnWavesCount", SpawnWaves.Count);
            foreach (SpawnWaveData spawnWave in SpawnWaves)
            {
                spawnWave.save(saveData);
            }
            saveData.saveBool("SnapHorizontal", SnapHorizontal);
            saveData.saveBool("SnapVertical", SnapVertical);
        }

        /// <summary>
        /// Reads fields in the same order save writes them. Loaded waves are appended to
        /// SpawnWaves, so this expects a freshly built instance. Data saved at version 1 leaves
        /// both snap flags false.
        /// </summary>
        public void load(ILoadData loadData)
        {
            int version = loadData.loadInt();
            if (version >= 1)
            {
                Name = loadData.loadString();
                OffsetMinX = loadData.loadInt();
                OffsetMaxX = loadData.loadInt();
                OffsetMinY = loadData.loadInt();
                OffsetMaxY = loadData.loadInt();
                int numSpawnWaves = loadData.loadInt();
                for (int i = 0; i < numSpawnWaves; ++i)
                {
                    SpawnWaveData spawnWave = new SpawnWaveData();
                    spawnWave.load(loadData);
                    SpawnWaves.Add(spawnWave);
                }
            }
            if(version >= 2)
            {
                SnapHorizontal = loadData.loadBool();
                SnapVertical = loadData.loadBool();
            }
        }

        public void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<Helpers.IPackageInfo> visited)
        {
            if (visited.Contains(this))
            {
                return;
            }
            // Marking this point first stops a repeated visit from gathering the same waves again.
            visited.Add(this);
            foreach (SpawnWaveData wave in SpawnWaves)
            {
                wave.GetResources(resources, visited);
            }
        }
    }
}
