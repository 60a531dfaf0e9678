/*
 * Keeps up to 64 separately seeded System.Random streams in static arrays addressed by a slot id,
 * so callers can hold independent, repeatable sequences. Seed creates or replaces a slot's
 * generator and resets that slot's bookkeeping. The draw methods reject slots that were never
 * seeded and count every underlying draw. Gaussian values come in pairs from the polar method, and
 * the spare is cached per slot until the next Gaussian draw or a reseed. Slot 1 also records its
 * latest seed for display.
 */
using Microsoft.Xna.Framework;
using System;
using System.Diagnostics;

namespace FENRELIX
{
    public static class RandomNumberGenerator
    {
        private const int MaxRandomNumberGenerators = 64;

        /// <summary>
        /// Passing this id to Seed means "take the first slot never seeded".
        /// </summary>
        private const int UnitializedId = -1;
        private const int LuaGlobalRngId = 1;
        /// <summary>
        /// Written only when slot 1 is seeded.
        /// </summary>
        static int LastLuaSeed = 0;
        /// <summary>
        /// Rises only on a slot's first seeding, so it always equals the number of nonzero
        /// Generations entries.
        /// </summary>
        static int Count = 0;
        static readonly Random[] Rngs = new Random[MaxRandomNumberGenerators];
        /// <summary>
        /// Times each slot has been seeded; zero marks a free slot.
        /// </summary>
        static int[] Generations = new int[MaxRandomNumberGenerators];
        /// <summary>
        /// Underlying draws since the slot was last seeded; a rejected Gaussian pair still adds
        /// two.
        /// </summary>
        static int[] SequenceIndex = new int[MaxRandomNumberGenerators];
        /// <summary>
        /// Second value of the latest polar-method pair, handed out by the next RandomGaussian call
        /// on that slot.
        /// </summary>
        static readonly double?[] NextNextGaussian = new double?[MaxRandomNumberGenerators];
        public static void Init(int seed)
        {
            // On a fresh table this claims slot 0, the default id of RandomInt and RandomDouble.
            Seed(seed, UnitializedId);
        }

        [Conditional("DEBUG")]
        private static void Log(string fmt, params object[] args)
        {
            FENRELIX.Log.Info(fmt,args);
        }

        public static int Seed(int seed, int id = 0)
        {
            if(id == LuaGlobalRngId)
            {
                LastLuaSeed = seed;
            }
            if(id == UnitializedId)
            {
                // Because Count matches the used slots exactly, passing this check guarantees the
                // scan below stops at a free slot.
                if(Count >= MaxRandomNumberGenerators)
                {
                    throw new Exception("Exceeded max number of random number generators: "+ MaxRandomNumberGenerators);
                }
                id = 0;
                while(id < MaxRandomNumberGenerators && Generations[id] > 0)
                {
                    id++;
                }
                Rngs[id] = new Random(seed);
                NextNextGaussian[id] = null;
                Generations[id]++;
                SequenceIndex[id] = 0;
                Count++;
            }
            else if(id >= 0 && id < MaxRandomNumberGenerators)
            {
                // The generator is replaced outright, so reseeding with the same value restarts
                // the same sequence; the generation grows while Count rises only the first time.
                Rngs[id] = new Random(seed);
                if(Generations[id] == 0)
                {
                    Count ++;
                }
                NextNextGaussian[id] = null;
                Generations[id]++;
                SequenceIndex[id] = 0;
            }
            else
            {
                // Reached by negative ids other than -1 and by ids of 64 or more.
                throw new ArgumentOutOfRangeException(nameof(id), id, $@"{id} out of range 0 - {Count}");
            }
            return id;
        }

        public static int RandomInt(int low, int high, int id = 0)
        {
            // Validity is judged by whether the slot has been seeded, so ids may be claimed in any
            // order.
            if(id < 0 || id >= MaxRandomNumberGenerators || Rngs[id] == null)
            {
                throw new ArgumentOutOfRangeException(nameof(id), id, $@"{id} out of range 0 - {Count}");
            }
            // Adding one makes high inclusive: RandomInt(1, 6) returns 1 through 6. high must stay
            // below int.MaxValue, since high + 1 would wrap and Next would then throw.
            var value = Rngs[id].Next(low, high + 1);
            SequenceIndex[id]++;
            LogRandomDebug(id, value);
            return value;
        }

        public static double RandomDouble(int id = 0)
        {
            if(id < 0 || id >= MaxRandomNumberGenerators || Rngs[id] == null)
            {
                throw new ArgumentOutOfRangeException(nameof(id), id, $@"{id} out of range 0 - {Count}");
            }
            // Gives a value in [0, 1).
            var value = Rngs[id].NextDouble();
            SequenceIndex[id]++;
            LogRandomDebug(id, value);
            return value;
        }

        /// <summary>
        /// Generates random value, using Marsaglia-Bray method.. its a polar method. 
        /// </summary>
        /// <returns>The gaussian.</returns>
        public static double RandomGaussian(int id)
        {
            if(id < 0 || id >= MaxRandomNumberGenerators || Rngs[id] == null)
            {
                throw new ArgumentOutOfRangeException(nameof(id), id, $@"{id} out of range 0 - {Count}");
            }
            // A cached spare is returned without touching the Random, so only every other call
            // consumes draws.
            if(NextNextGaussian[id].HasValue)
            {
                double v2 = NextNextGaussian[id].Value;
                if(ConfigOptions.LogRandomDebug)
                {
                }
                NextNextGaussian[id] = null;
                return v2;
            }

            var rng = Rngs[id];

            double x1, x2, w;

            do
            {
                double r1 = rng.NextDouble();
                SequenceIndex[id]++;
                LogRandomDebug(id, r1);
                double r2 = rng.NextDouble();
                SequenceIndex[id]++;
                LogRandomDebug(id, r2);
                // Maps each [0, 1) draw onto [-1, 1).
                x1 = 2.0 * r1 - 1.0;
                x2 = 2.0 * r2 - 1.0;
                // Pairs with w of 1 or more lie outside the unit circle and are redrawn, and w of
                // zero is excluded because Math.Log(0) would make the weight below non-finite.
                w = x1 * x1 + x2 * x2;
            } while(w >= 1.0 || w == 0.0);

            // Example: r1 0.75 and r2 0.5 give x1 0.5, x2 0 and w 0.25, so the weight is sqrt(-2
            // ln 0.25 / 0.25), about 3.330. This returns about 1.665 and caches 0.
            double weight = Math.Sqrt(-2.0 * Math.Log(w) / w);
            NextNextGaussian[id] = x2 * weight;
            return x1 * weight;
        }


        private static void LogRandomDebug(int id, double value)
        {
            var b = System.BitConverter.DoubleToInt64Bits(value);
            LogRandomDebug(id, b);
        }

        private static void LogRandomDebug(int id, long value)
        {
            if(ConfigOptions.LogRandomDebug)
            {
            }
        }

        /// <summary>
        /// Generates random value, using Marsaglia-Bray method, then computes a normal distribution.
        /// </summary>
        /// <returns>The gaussian.</returns>
        /// <param name="mean">Mean.</param>
        /// <param name="stddev">Standard Deviation</param>
        public static double RandomNormal(double mean, double stddev, int id = 0)
        {
            // Scales a standard normal value: mean 10, stddev 2 and a draw of 1.665 give 13.33.
            // Unlike RandomGaussian, id defaults to 0 here.
            double rand_normal = RandomGaussian(id);
            return mean + rand_normal * stddev;
        }

        public static string GetLastLuaSeed()
        {
            // Tests the generation rather than LastLuaSeed, since zero is a valid seed.
            if(Generations[LuaGlobalRngId] > 0)
            {
                return LastLuaSeed.ToString();
            }
            return "Not yet seeded.";
        }
    }
}
