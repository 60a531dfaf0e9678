using System.Collections.Generic;
using System.Linq;
using FENRELIX.Code.Players;

namespace FENRELIX
{
    /// <summary>
    /// Rules computed from saved progress: supply (the capacity cards in play cost), experience,
    /// new game plus and achievements.
    /// </summary>
    public static class ProgressHelper
    {
        /// <summary>
        /// Supply every run starts with, before SUPPLY_BONUS.
        /// </summary>
        public const int BASE_SUPPLY = 8;

        public const string SUPPLY_PENALTY_LIMITER = "Limiter_SupplyPenalty";

        /// <summary>
        /// Flag sets and counter sets a new game plus keeps; everything else starts over.
        /// </summary>
        private static readonly ProgressManager.FlagSet[] NewGamePlusFlagSets =
        {
            ProgressManager.FlagSet.FLAGS, ProgressManager.FlagSet.META_UPGRADES_UNLOCKED, ProgressManager.FlagSet.LIMITERS_UNLOCKED,
            ProgressManager.FlagSet.CARDS_VIEWED, ProgressManager.FlagSet.LIMITERS_VIEWED, ProgressManager.FlagSet.UPGRADES_VIEWED,
            ProgressManager.FlagSet.SCREENS_VIEWED, ProgressManager.FlagSet.INFO_PANELS,
        };

        private static readonly ProgressManager.CounterSet[] NewGamePlusCounterSets =
        {
            ProgressManager.CounterSet.ACTIVES_USED, ProgressManager.CounterSet.UPGRADES_USED, ProgressManager.CounterSet.PASSIVES_USED,
            ProgressManager.CounterSet.COMBOS_USED, ProgressManager.CounterSet.CARD_USAGE_VIEWED, ProgressManager.CounterSet.LIMITER_USAGE_VIEWED,
        };

        public static void setCounterIfZero(ProgressManager.CounterSet set, string name, int value)
        {
            if (ProgressManager.getCounterValue(set, name) == 0)
                ProgressManager.setCounter(set, name, value);
        }

        /// <summary>
        /// Enemy upgrades (limiters) with a rank above zero.
        /// </summary>
        public static int getNumEnemyUpgradesActive()
        {
            Dictionary<string, ProgressManager.Counter> ranks = ProgressManager.getCounterSet(ProgressManager.CounterSet.UPGRADE_RANKS);
            return ranks == null ? 0 : ranks.Values.Count(c => c.Value > 0);
        }

        /// <summary>
        /// The counters of a set, oldest change first, or null when the set does not exist.
        /// </summary>
        public static List<KeyValuePair<string, ProgressManager.Counter>> getCounterSetSortedByAge(ProgressManager.CounterSet set)
        {
            Dictionary<string, ProgressManager.Counter> counters = ProgressManager.getCounterSet(set);
            if (counters == null)
                return null;
            return counters.OrderBy(kvp => kvp.Value.LastTimeChanged).ToList();
        }

        public static int CalcSupply()
        {
            return BASE_SUPPLY + ProgressManager.getCounterValue(ProgressManager.CounterSet.GENERAL, ProgressManager.SUPPLY_BONUS);
        }

        /// <summary>
        /// Supply blocked by the supply-penalty limiter: one per rank.
        /// </summary>
        public static int CalcSupplyPenalty()
        {
            return System.Math.Max(0, ProgressManager.getCounterValue(ProgressManager.CounterSet.UPGRADE_RANKS, SUPPLY_PENALTY_LIMITER));
        }

        /// <summary>
        /// Cost of the first player's cards in play plus the penalty.
        /// </summary>
        public static int CalcSupplyUsed()
        {
            Player player = PlayerManager.getPlayer();
            int used = player != null && player.Deck != null ? player.Deck.CalcTotalSupplyUsed() : 0;
            return used + CalcSupplyPenalty();
        }

        /// <summary>
        /// Negative when more is in play than the supply allows.
        /// </summary>
        public static int CalcAvailableSupply()
        {
            return CalcSupply() - CalcSupplyUsed();
        }

        /// <summary>
        /// Whether a card of this cost fits, counting refund as supply freed by the play.
        /// </summary>
        public static bool HasEnoughSupply(int cost, int refund)
        {
            return CalcAvailableSupply() + refund >= cost;
        }

        /// <summary>
        /// Experience points, kept by the scripts in the currentXp global.
        /// </summary>
        public static int getExperience()
        {
            return ScriptManager.GetIntegerValue("currentXp");
        }

        public static PlayerData getExperienceLevel()
        {
            return new PlayerData { Level = ScriptManager.GetIntegerValue("currentLevel"), Experience = getExperience() };
        }

        public static bool InNewGamePlus()
        {
            return ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.NEW_GAME_PLUS);
        }

        /// <summary>
        /// Starts the run over for the profile: unlocks, viewed items and card usage stay, all
        /// other progress and the decks are reset, and NEW_GAME_PLUS is set.
        /// </summary>
        public static void setupNewGamePlus(string profile)
        {
            Log.Info("Setting up new game plus for {0}", profile);
            var keptFlags = NewGamePlusFlagSets.ToDictionary(s => s, s => ProgressManager.getFlagSet(s) == null ? null : new HashSet<string>(ProgressManager.getFlagSet(s)));
            var keptCounters = NewGamePlusCounterSets.ToDictionary(s => s, s => ProgressManager.getCounterSet(s) == null ? null : new Dictionary<string, ProgressManager.Counter>(ProgressManager.getCounterSet(s)));

            ProgressManager.Reset();
            foreach (var kvp in keptFlags.Where(k => k.Value != null))
            {
                foreach (string flag in kvp.Value)
                    ProgressManager.setFlag(kvp.Key, flag, false);
            }
            foreach (var kvp in keptCounters.Where(k => k.Value != null))
            {
                foreach (var counter in kvp.Value)
                    ProgressManager.setCounter(kvp.Key, counter.Key, counter.Value.Value, counter.Value.LastTimeChanged);
            }
            ProgressManager.setFlag(ProgressManager.FlagSet.FLAGS, ProgressManager.NEW_GAME_PLUS, true);

            foreach (Player player in PlayerManager.Players)
            {
                if (player != null)
                    player.Deck = new Deck(player);
            }
        }

        /// <summary>
        /// Records the achievement in the progress flags; logged on first unlock only.
        /// </summary>
        public static void UnlockAchievement(string name)
        {
            if (ProgressManager.hasFlag(ProgressManager.FlagSet.FLAGS, name))
                return;
            Log.Info("Achievement unlocked: {0}", name);
            ProgressManager.setFlag(ProgressManager.FlagSet.FLAGS, name, false);
        }

        public static string getSaveGameFileName(Profile profile)
        {
            return profile.Name;
        }
    }
}
