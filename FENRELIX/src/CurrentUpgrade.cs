/*
 * Holds a named upgrade's rank, which the constructor sets to 1 and RankUp raises.
 */
namespace FENRELIX
{
    public class CurrentUpgrade
    {
        public string Name = null;
        public int Rank = 0;

        public CurrentUpgrade(string name)
        {
            Name = name;
            Rank = 1;
        }

        /// <summary>
        /// Adds one per call, with no upper limit.
        /// </summary>
        public void RankUp()
        {
            Rank++;
        }
    }
}
