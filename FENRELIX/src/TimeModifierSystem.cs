/*
 * Computes a scaled frame time for each entity in its ModifiedTime component. RunJobs works in
 * passes whose order matters: each ModifiedTime is first reset, to the elapsed seconds or to the
 * default value for frozen entities, and only then scaled by the world speed modifier and by any
 * attached object's multiplier. Resetting first keeps the scaling from compounding across frames.
 * All passes run on the calling thread, chunk by chunk.
 */
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using System.Runtime.CompilerServices;

namespace FENRELIX
{
    public class TimeModifierSystem
    {
        public EntityManager Manager { get; private set; }
        /// <summary>
        /// Excluding TimeFreeze here and requiring it in the next query splits ModifiedTime
        /// entities into two sets, so each one is reset exactly once.
        /// </summary>
        private ComponentType[] _modifiedTimeQuery = new ComponentType[] { typeof(ModifiedTime), ComponentType.Exclude<TimeFreeze>() };
        private ComponentType[] _modifiedFrozenTimeQuery = new ComponentType[] { typeof(ModifiedTime), typeof(TimeFreeze) };
        private ComponentType[] _timeModifierQuery = new ComponentType[] { typeof(TimeModifierFraction), typeof(ModifiedTime) };
        private ComponentType[] _attachedTimeMultiplierQuery = new ComponentType[] { typeof(AttachedToTimeMultiplier), typeof(ModifiedTime) };

        public TimeModifierSystem(EntityManager manager)
        {
            Manager = manager;
        }

		public void RunJobs(float elapsedSeconds)
        {
            var initModifiedTime = new InitModifiedTimeJob {InitValue = new ModifiedTime{ Value = elapsedSeconds}};
            var query = Manager.Query(_modifiedTimeQuery);
            for(int i = 0; i < query.Chunks.Count; i++)
            {
                var modifiedTimeChunk = query.Chunks[i].Get< ModifiedTime >(_modifiedTimeQuery[0]);
                initModifiedTime.Run(modifiedTimeChunk.Value, 0, modifiedTimeChunk.Value.Length);
            }
            
            initModifiedTime = new InitModifiedTimeJob(){InitValue = default(ModifiedTime)};
            var frozenQuery = Manager.Query(_modifiedFrozenTimeQuery);
            for(int i = 0; i < frozenQuery.Chunks.Count; i++)
            {
                var modifiedTimeChunk = frozenQuery.Chunks[i].Get< ModifiedTime >(_modifiedFrozenTimeQuery[0]);
                initModifiedTime.Run(modifiedTimeChunk.Value, 0, modifiedTimeChunk.Value.Length);
            }

            var timeMod = new TimeModifierJob{SpeedModifier = World.SpeedModifier};
            var timeModQuery = Manager.Query(_timeModifierQuery);
            for(int i = 0; i < timeModQuery.Chunks.Count; i++)
            {
                var timeModifierChunk = timeModQuery.Chunks[i].Get< TimeModifierFraction >(_timeModifierQuery[0]);
                var modifiedTimeChunk = timeModQuery.Chunks[i].Get< ModifiedTime >(_timeModifierQuery[1]);
                for(int j = 0; j < timeModifierChunk.Count; j++)
                {
                    timeMod.Run(ref timeModifierChunk.Value[j], ref modifiedTimeChunk.Value[j]);
                }
            }

            // Runs after the speed modifier pass, so the attached multiplier scales time that is
            // already modified.
            var attachedMult = new AttachedTimeMultiplierJob();
            var attachedMultQuery = Manager.Query(_attachedTimeMultiplierQuery);
            for(int i = 0; i < attachedMultQuery.Chunks.Count; i++)
            {
                var attachedChunk = attachedMultQuery.Chunks[i].Get< AttachedToTimeMultiplier >(_attachedTimeMultiplierQuery[0]);
                var modifiedTimeChunk = attachedMultQuery.Chunks[i].Get< ModifiedTime >(_attachedTimeMultiplierQuery[1]);
                for(int j = 0; j < attachedChunk.Count; j++)
                {
                    attachedMult.Run(ref attachedChunk.Value[j], ref modifiedTimeChunk.Value[j]);
                }
            }
        }

        public struct InitModifiedTimeJob
        {
            public ModifiedTime InitValue;
            
            public void Run(ModifiedTime[] time, int start, int end)
            {
                // The callers pass 0 and the column length, so every element in the chunk is
                // overwritten.
                Functions.Fill(time, ref InitValue, start, end);
            }
        }

        public struct TimeModifierJob
        {
			public float SpeedModifier;

			public void Run(ref TimeModifierFraction tm, ref ModifiedTime time)
			{
                // Example with 0.016 elapsed seconds and a SpeedModifier of 0.5: a fraction of 0
                // divides by 0.5 and gives 0.032, a fraction of 1 divides by 1 and leaves 0.016,
                // and a fraction of 0.5 divides by 0.75 and gives about 0.0213.
                float ret = MathHelper.Lerp(SpeedModifier, 1.0f, tm.Value);
                time.Value /= ret;
			}
        }

        public struct AttachedTimeMultiplierJob
        {
			public void Run(ref AttachedToTimeMultiplier mult, ref ModifiedTime time)
			{
                // The multiplier is read from the attached object on each run, so a change to it
                // takes effect on the next frame.
                time.Value *= mult.AttachedTo.ElapsedTimeMultiplier;
			}
		}


    }
}
