namespace FENRELIX.Code.DataStructures
{
    /// <summary>
    /// One entry of a spawn wave: Num units of the named unit data, each tried up to MaxAttempts
    /// times when its spot is blocked.
    /// </summary>
    public class SpawnData
    {
        public string Name { get; set; }
        public int Num { get; set; }
        public int MaxAttempts { get; set; }

        public SpawnData()
        {
            Num = 1;
            MaxAttempts = 1;
        }

        public void save(ISaveData saveData)
        {
            saveData.saveString("Name", Name);
            saveData.saveInt("Num", Num);
            saveData.saveInt("MaxAttempts", MaxAttempts);
        }

        public void load(ILoadData loadData)
        {
            Name = loadData.loadString();
            Num = loadData.loadInt();
            MaxAttempts = loadData.loadInt();
        }
    }
}
