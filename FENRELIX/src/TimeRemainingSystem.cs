/*
 * Counts down each entity's TimeRemaining value by its frame time. The four queries split
 * TimeRemaining entities by whether they also have ModifiedTime and PlaySpeedMultiplier, so each
 * entity falls into exactly one query and is decremented once per call. Entities with ModifiedTime
 * use the value TimeModifierSystem wrote this frame, which is why SystemsManager runs that system
 * first. Values can go below zero, since nothing here clamps them.
 */
namespace FENRELIX
{
	public struct TimeRemaining : IComponentValue
	{
		public float Value;
		/// <summary>
		/// Static type handle for this component, the same pattern ZLocation follows when its type
		/// is passed to the command buffer.
		/// </summary>
		public static ComponentType ComponentType = typeof( TimeRemaining );
	}

    public class TimeRemainingSystem
    {
        public EntityManager Manager { get; private set; }
        private ComponentType[] _timeRemainingQuery = new ComponentType[] { typeof(TimeRemaining), ComponentType.Exclude<ModifiedTime>(), ComponentType.Exclude<PlaySpeedMultiplier>() }; // if there is no time modifier we just go off normal delta
		private ComponentType[] _timeRemainingModifiedQuery = new ComponentType[] { typeof(TimeRemaining), typeof(ModifiedTime), ComponentType.Exclude<PlaySpeedMultiplier>() }; // if there is a time modifier, generated from time modifier system
		private ComponentType[] _timeRemainingMultipliedQuery = new ComponentType[] { typeof(TimeRemaining), ComponentType.Exclude<ModifiedTime>(), typeof(PlaySpeedMultiplier) }; // if there is no time modifier we just go off normal delta
		private ComponentType[] _timeRemainingModifiedAndMultipliedQuery = new ComponentType[] { typeof(TimeRemaining), typeof(ModifiedTime), typeof(PlaySpeedMultiplier) }; // if there is a time modifier, generated from time modifier system

        public TimeRemainingSystem(EntityManager manager)
        {
            Manager = manager;
        }

        public void RunJobs(float elapsedSeconds)
        {
            // This plain pass subtracts the frame's elapsed seconds unchanged.
            var tr = new TimeRemainingJob{ElapsedSeconds = elapsedSeconds};
            var query = Manager.Query(_timeRemainingQuery);
            for(int i = 0; i < query.Chunks.Count; i++)
            {
                var chunk = query.Chunks[i];
                var timeRemainingChunk = chunk.Get< TimeRemaining >(_timeRemainingQuery[0]);

                for(int j = 0; j < timeRemainingChunk.Count; j++)
                {
                    tr.Run(ref timeRemainingChunk.Value[j]);
                }
            }

            // No elapsed time is passed to this job because ModifiedTime already holds the scaled
            // frame time.
            var trMod = new TimeRemainingModifiedJob();
            var trModQuery = Manager.Query(_timeRemainingModifiedQuery);
            for(int i = 0; i < trModQuery.Chunks.Count; i++)
            {
                var chunk = trModQuery.Chunks[i];
                var timeRemainingChunk = chunk.Get< TimeRemaining >(_timeRemainingModifiedQuery[0]);
                var modifiedTimeChunk = chunk.Get< ModifiedTime >(_timeRemainingModifiedQuery[1]);

                for(int j = 0; j < timeRemainingChunk.Count; j++)
                {
                    trMod.Run(ref timeRemainingChunk.Value[j], ref modifiedTimeChunk.Value[j]);
                }
            }

            var trMult = new TimeRemainingMultipliedJob{ElapsedSeconds = elapsedSeconds};
            var trMultQuery = Manager.Query(_timeRemainingMultipliedQuery);
            for(int i = 0; i < trMultQuery.Chunks.Count; i++)
            {
                var chunk = trMultQuery.Chunks[i];
                var timeRemainingChunk = chunk.Get< TimeRemaining >(_timeRemainingMultipliedQuery[0]);
                // Index 2 is used because index 1 of this query is the ModifiedTime exclusion, not
                // a column present in the chunk.
                var psm = chunk.Get< PlaySpeedMultiplier >(_timeRemainingMultipliedQuery[2]);

                for(int j = 0; j < timeRemainingChunk.Count; j++)
                {
                    trMult.Run(ref timeRemainingChunk.Value[j], ref psm.Value[j]);
                }
            }

            var trMultMod = new TimeRemainingModifiedAndMultipliedJob();
            var trMultModQuery = Manager.Query(_timeRemainingModifiedAndMultipliedQuery);
            for(int i = 0; i < trMultModQuery.Chunks.Count; i++)
            {
                var chunk = trMultModQuery.Chunks[i];
                var timeRemainingChunk = chunk.Get< TimeRemaining >(_timeRemainingModifiedAndMultipliedQuery[0]);
                var modifiedTimeChunk = chunk.Get< ModifiedTime >(_timeRemainingModifiedAndMultipliedQuery[1]);
                var psm = chunk.Get< PlaySpeedMultiplier >(_timeRemainingModifiedAndMultipliedQuery[2]);

                // The same index j addresses every column, which relies on the columns of one
                // chunk holding their entities in the same order.
                for(int j = 0; j < timeRemainingChunk.Count; j++)
                {
                    trMultMod.Run(ref timeRemainingChunk.Value[j], ref modifiedTimeChunk.Value[j], ref psm.Value[j]);
                }
            }
        }

        public struct TimeRemainingJob
        {
            public float ElapsedSeconds;
            
            public void Run(ref TimeRemaining tr)
            {
                tr.Value -= ElapsedSeconds;
            }
        }

		public struct TimeRemainingModifiedJob
		{
			public void Run(ref TimeRemaining tr, ref ModifiedTime mt)
			{
				tr.Value -= mt.Value;
			}
		}

		public struct TimeRemainingMultipliedJob
		{
            public float ElapsedSeconds;

			public void Run(ref TimeRemaining tr, ref PlaySpeedMultiplier psm)
			{
				// Example: 0.016 elapsed seconds with a multiplier of 2 removes 0.032 a frame, so
				// a value of 1 drops below zero on the 32nd frame.
				tr.Value -= ElapsedSeconds * psm.Value;
			}
		}

		public struct TimeRemainingModifiedAndMultipliedJob
		{
			public void Run(ref TimeRemaining tr, ref ModifiedTime mt, ref PlaySpeedMultiplier psm)
			{
				// Both factors apply: a ModifiedTime of 0.032 with a multiplier of 0.5 removes
				// 0.016.
				tr.Value -= mt.Value * psm.Value;
			}
		}
    }
}
