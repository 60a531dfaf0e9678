using System.Collections.Generic;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// One wave of a spawn point: its spawns come out one at a time, MinInterval..MaxInterval
    /// seconds apart (the first after FirstSpawnMin..MaxInterval). A wave repeats RepeatTimes
    /// times and may then loop back to wave LoopToWave.
    /// </summary>
    public class SpawnWaveData : IPackageInfo
    {
        private const int VERSION = 1;

        /// <summary>
        /// Scales a wave's spawn counts and intervals together.
        /// </summary>
        public class ScalarData
        {
            public float CountScalar = 1f;
            public float IntervalScalar = 1f;
        }

        public List<SpawnData> m_spawns = new List<SpawnData>();
        public float MinInterval = 1f;
        public float MaxInterval = 1f;
        public float FirstSpawnMinInterval;
        public float FirstSpawnMaxInterval;
        public int LoopToWave;
        public int RepeatTimes = 1;
        public ScalarData Scalar = new ScalarData();

        public void addSpawn(SpawnData spawn)
        {
            m_spawns.Add(spawn);
        }

        /// <summary>
        /// Writes the fields in the order load reads them back.
        /// </summary>
        public void save(ISaveData saveData)
        {
            saveData.saveInt("Version", VERSION);
            saveData.saveFloat("MinInterval", MinInterval);
            saveData.saveFloat("MaxInterval", MaxInterval);
            saveData.saveFloat("FirstSpawnMinInterval", FirstSpawnMinInterval);
            saveData.saveFloat("FirstSpawnMaxInterval", FirstSpawnMaxInterval);
            saveData.saveInt("LoopToWave", LoopToWave);
            saveData.saveInt("RepeatTimes", RepeatTimes);
            saveData.saveFloat("CountScalar", Scalar.CountScalar);
            saveData.saveFloat("IntervalScalar", Scalar.IntervalScalar);
            saveData.saveInt("SpawnsCount", m_spawns.Count);
            foreach (SpawnData spawn in m_spawns)
            {
                spawn.save(saveData);
            }
        }

        public void load(ILoadData loadData)
        {
            loadData.loadInt();
            MinInterval = loadData.loadFloat();
            MaxInterval = loadData.loadFloat();
            FirstSpawnMinInterval = loadData.loadFloat();
            FirstSpawnMaxInterval = loadData.loadFloat();
            LoopToWave = loadData.loadInt();
            RepeatTimes = loadData.loadInt();
            Scalar.CountScalar = loadData.loadFloat();
            Scalar.IntervalScalar = loadData.loadFloat();
            int count = loadData.loadInt();
            for (int i = 0; i < count; ++i)
            {
                SpawnData spawn = new SpawnData();
                spawn.load(loadData);
                m_spawns.Add(spawn);
            }
        }

        /// <summary>
        /// Gathers the resources of every unit the wave spawns.
        /// </summary>
        public void GetResources(Dictionary<string, ResourceInfo> resources, HashSet<IPackageInfo> visited)
        {
            if (!visited.Add(this)) return;
            foreach (SpawnData spawn in m_spawns)
            {
                GameDataManager.GetResources(GameDataType.Unit, spawn.Name, resources, visited);
            }
        }
    }
}
