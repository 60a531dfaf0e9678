namespace FENRELIX
{
    /// <summary>
    /// Names of the GENERAL counters and FLAGS flags that the deck, hand and store screens keep,
    /// and counter steps.
    /// </summary>
    public static partial class ProgressManager
    {
        // GENERAL counters
        public const string MAX_ACTIVE_SIZE = "MAX_ACTIVE_SIZE";
        public const string MAX_PASSIVE_SIZE = "MAX_PASSIVE_SIZE";
        public const string MAX_HAND_SIZE = "MAX_HAND_SIZE";
        public const string SUPPLY_BONUS = "SUPPLY_BONUS";
        public const string STORE_CHOICES = "STORE_CHOICES";
        public const string UNINSTALLS = "UNINSTALLS";
        public const string ENCOUNTERS_COMPLETED = "ENCOUNTERS_COMPLETED";
        public const string ONE_LIMITER_COMPLETIONS = "ONE_LIMITER_COMPLETIONS";
        public const string FIVE_LIMITER_COMPLETIONS = "FIVE_LIMITER_COMPLETIONS";
        public const string TEN_LIMITER_COMPLETIONS = "TEN_LIMITER_COMPLETIONS";

        // FLAGS
        public const string NO_DRAWS = "NO_DRAWS";
        public const string UNLIMITED_DRAWS = "UNLIMITED_DRAWS";
        public const string SHRINE_UNLOCKED = "SHRINE_UNLOCKED";
        public const string STORE_DISPLAY_WEAPONS = "STORE_DISPLAY_WEAPONS";
        public const string STORE_DISPLAY_UPGRADES = "STORE_DISPLAY_UPGRADES";
        public const string STORE_DISPLAY_LIMITERS = "STORE_DISPLAY_LIMITERS";

        /// <summary>
        /// Adds one and returns the new value (1 for a counter not yet set).
        /// </summary>
        public static int IncrementCounter(CounterSet set, string name)
        {
            return changeCounter(set, name, 1);
        }

        public static int DecrementCounter(CounterSet set, string name)
        {
            return changeCounter(set, name, -1);
        }
    }
}
