using System;
using System.Collections.Generic;

namespace FENRELIX
{
    /// <summary>
    /// Game-logic random numbers drawn from generator slot 0 of RandomNumberGenerator, so the same
    /// seed replays the same game. The request number on each call names the call site; with
    /// ConfigOptions.LogRandomDebug on, every draw is logged with it to find where two runs part.
    /// </summary>
    public static class Deterministic
    {
        private const int GeneratorId = 0;

        /// <summary>
        /// Request numbers for call sites that use names rather than literals.
        /// </summary>
        public static class Key
        {
            public const int SCRIPTARGS_DURATION = 4001;
            public const int PATHFIND_MOVE_COVER = 4002;
            public const int MOVE_RANDOM_DIRECTION = 4003;
            public const int MOVE_RANDOM_TURN = 4004;
        }

        static Deterministic()
        {
            // A fixed first seed makes runs repeatable until a game sets its own seed.
            RandomNumberGenerator.Seed(0, GeneratorId);
        }

        public static void RandomSeed(int seed)
        {
            RandomNumberGenerator.Seed(seed, GeneratorId);
        }

        /// <summary>
        /// A value from min to max, both included; min when max is below min.
        /// </summary>
        public static int RandomInt(int min, int max, int request = 0)
        {
            int value = max <= min ? min : RandomNumberGenerator.RandomInt(min, max, GeneratorId);
            LogDraw(request, value);
            return value;
        }

        /// <summary>
        /// An index from 0 to count - 1; 0 when count is 0 or less.
        /// </summary>
        public static int RandomInt(int count, int request = 0)
        {
            return RandomInt(0, count - 1, request);
        }

        /// <summary>
        /// A value from min up to, but not including, max.
        /// </summary>
        public static float RandomFloat(float min, float max, int request = 0)
        {
            float value = min + (float)RandomNumberGenerator.RandomDouble(GeneratorId) * (max - min);
            LogDraw(request, value);
            return value;
        }

        public static float RandomBetween(float min, float max, int request = 0)
        {
            return RandomFloat(min, max, request);
        }

        /// <summary>
        /// An angle from 0 up to 2 pi.
        /// </summary>
        public static float RandomAngle(int request = 0)
        {
            return RandomFloat(0f, Constants.TWO_PI_F, request);
        }

        /// <summary>
        /// 1 or -1 with equal chance.
        /// </summary>
        public static float RandomSignFlip(int request = 0)
        {
            return RandomInt(0, 1, request) == 0 ? 1f : -1f;
        }

        /// <summary>
        /// One element of the list; the default value when it is null or empty.
        /// </summary>
        public static T RandomItem<T>(IList<T> items, int request = 0)
        {
            if (items == null || items.Count == 0)
            {
                return default(T);
            }
            return items[RandomInt(items.Count, request)];
        }

        private static void LogDraw(int request, object value)
        {
            if (ConfigOptions.LogRandomDebug)
            {
                Log.Info("Random {0}: {1}", request, value);
            }
        }
    }
}
