// Stand-in for the Bink video runtime (BinkLib.Bink.Movie): no movie can be played, so a movie
// has no frames and reports no cache use, and none is ever made.
namespace BinkLib.Bink
{
    public sealed class Movie
    {
        public string Name { get; }

        public static int ActiveMovieCount => 0;

        /// <summary>
        /// Would finish decoding the next frame; there is none.
        /// </summary>
        public void EndGoto()
        {
        }

        public void OnTextureUsedInDraw()
        {
        }

        public static void GetBufferCacheStats(out long bufferMemoryInBytes, out int allocatedBufferCount, out int maxSimultaneousCount)
        {
            bufferMemoryInBytes = 0;
            allocatedBufferCount = 0;
            maxSimultaneousCount = 0;
        }

        public static void GetStreamCacheStats(out uint streamCacheMemory, out uint streamCacheSize)
        {
            streamCacheMemory = 0;
            streamCacheSize = 0;
        }
    }
}
