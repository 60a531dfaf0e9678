/*
 * Gives every game statistic a fixed integer slot and a name string, all built from the enums
 * below when the class is first used. The static constructor fills the weapon-name lookup and the
 * base offset for each category. It then runs IterateStats with OnEachStatInitializeCache, which
 * for each stat computes its slot with GetStatIndex and formats its name with CalcStatName. That
 * name is scrambled with GarbleName unless it is a terminal stat, then stored in
 * s_statNamesByIndex, which GetStatName reads back by the same slot arithmetic. StatDataAttribute
 * tags enum members with a description, a per-run change limit and an increment-only flag, read
 * through GetStatData. Storing and changing values is left to subclasses, and StubStatsManager
 * implements all of that as no-ops.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;


namespace FENRELIX.Code.Players
{
    /// <summary>
    /// Named field arguments such as MaxChange = 10 in the enums below go through the parameterless
    /// constructor, so Description stays null there and GetStatData later fills it in from the
    /// member name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StatDataAttribute : Attribute
    {
        // description properties
        public string Description;       // Description of the stat.
        public int MaxChange = 1;        // Max that can be added in one game execution.
        public bool IncrementOnly = true;// Whether or not the stat can be decremented.

        public StatDataAttribute(string description)
        {
            Description = description;
        }

        public StatDataAttribute()
        {
        }

        /// <summary>
        /// Copies MaxChange and IncrementOnly but replaces the description; GetStatData uses this
        /// when an attribute sets limits without a description.
        /// </summary>
        public StatDataAttribute(StatDataAttribute other, string overrideDesc)
        {
            this.MaxChange = other.MaxChange;
            this.Description = overrideDesc;
            this.IncrementOnly = other.IncrementOnly;
        }
    }

    public abstract class IStatsManager
    {
        /// <summary>
        /// With COUNT at 0, IterateStats registers no achievement slots, so GetStatName throws for
        /// any achievement; TABLECOUNT 20 still fits 1050 to 1069 below the Terminal4 base at 1100.
        /// </summary>
        public enum Achievement
        {
            COUNT = 0, // Disables achievement stats
            TABLECOUNT = 20, // Number of achievements to reserve space for
        }


        /// <summary>
        /// Each member below COUNT gets slot 20 plus its value, so the ten members here occupy 20
        /// to 29; past 80 members they would reach the Weapon base at 100.
        /// </summary>
        public enum GlobalStat
        {
            EncountersCompleted,

            [StatData(MaxChange = 10)]
            AllPowersUses,
            AllPowersEncountersCompletedAsActive,
            AllPowersEncountersCompletedAsUpgrade,
            AllPowersEncountersCompletedAsPassive,

            [StatData(MaxChange = 100000)]
            DamageDealt,

            [StatData(MaxChange = 100000)]
            DamageDealtRealTime,

            [StatData(MaxChange = 100000)]
            DamageDealtFocus,

            [StatData(MaxChange = 10000)]
            CellsRespawned,

            [StatData(MaxChange = 1000)]
            FocusExecutes,

            COUNT
        }

        public enum InterfaceStat
        {
            ClickedSoundtrack,
            ClickedWebsite,
            ClickedTwitter,
            ClickedFacebook,
            LaunchedGame,

            COUNT
        }

        /// <summary>
        /// Only values below COUNT (16 weapons) get stats; TABLECOUNT 20 is the per-active-weapon
        /// stride in the WeaponPair block, so no more than 20 weapons fit there.
        /// </summary>
        public enum Weapon
        {
            Slam,

            Snipe,

            [StatData(Description="Clusterbomb")]
            ClusterbombGP,

            Blink,

            Bomb,

            Sidearm,

            Orb,

            Uppercut,

            Hook,

            Heal,

            Hide,

            Might,

            Jumper,

            Tracker,

            Charm,

            Summon,

            COUNT,
            TABLECOUNT = 20,
        }

        /// <summary>
        /// TABLECOUNT 7 is the stride per weapon in the Weapon block (slot = 100 + weapon * 7 +
        /// stat), so COUNT must stay at or below 7; for example Uses (0) of Blink (3) is slot 121.
        /// </summary>
        public enum WeaponStat     // A collection of stats based on weapons.
        {
            Uses,
            EncountersCompletedAsActive,
            EncountersCompletedAsUpgrade,
            EncountersCompletedAsPassive,
            COUNT,
            TABLECOUNT = 7,
        }


        /// <summary>
        /// IterateStats compares against TABLECOUNT here, and since that is 1, only
        /// EncountersCompleted gets slots.
        /// </summary>
        public enum WeaponPairStat
        {
            EncountersCompleted,
            COUNT,
            TABLECOUNT = 1,
        }


        /// <summary>
        /// TABLE_COUNT equals COUNT, so every encounter listed gets slots; with 53 encounters and a
        /// stride of 3 the block spans 600 to 757, below the Enemy base 1000.
        /// </summary>
        public enum Encounter
        {
            Welcome01_EnemyL,
            Welcome01_EnemyG,
            Welcome01_EnemyM,
            Welcome01_EnemyO,
            Welcome01_EnemyN,
            Welcome01_EnemyP,

            Goldwalk01_EnemyA,
            Goldwalk01_EnemyB,
            Goldwalk01_EnemyD,
            Goldwalk01_EnemyF,

            Goldwalk03_EnemyE,

            Stage01_EnemyA,

            Stage02_EnemyB,

            Doors01_EnemyA,
            Doors01_EnemyB,
            Doors01_EnemyC,

            Canals01_EnemyA,
            Canals01_EnemyB,
            Canals01_EnemyC,
            Canals01_EnemyD,
            Canals01_EnemyF,

            Elevators01_EnemyA,
            Elevators01_EnemyB,
            Elevators01_EnemyC,
            Elevators01_EnemyD,
            Elevators01_EnemyE,
            Elevators01_EnemyF,

            Monster01_EnemyA,
            Monster01_EnemyB,
            Monster01_EnemyE,
            Monster01_EnemyD,

            Rooftops01_EnemyA,
            Rooftops01_EnemyZ,

            Rooftops02_EnemyB,
            Rooftops02_EnemyC,
            Rooftops02_EnemyD,

            Rooftops03_EnemyK,
            Rooftops03_EnemyL,
            Rooftops03_EnemyM,
            Rooftops03_EnemyN,

            Rooftops04_EnemyO,

            ReturnToStage01_EnemyA,
            ReturnToStage01_EnemyB,
            ReturnToStage01_EnemyC,
            ReturnToGoldwalk01_EnemyR,
            ReturnToGoldwalk01_EnemyM,
            ReturnToWelcome01_EnemyA,
            ReturnToWelcome01_EnemyR,

            Fairview01_EnemyA,
            Fairview01_EnemyB,
            Fairview01_EnemyC,
            Fairview01_EnemyD,
            Fairview01_EnemyE,

            COUNT,
            TABLE_COUNT = COUNT,
        }

        /// <summary>
        /// TABLECOUNT 3 matches the literal stride 3 in GetStatIndex; COUNT above 3 would make
        /// neighbouring encounters share slots. Example: VictoriesWithoutDamage (1) of
        /// Welcome01_EnemyG (1) is 600 + 3 + 1 = 604.
        /// </summary>
        public enum EncounterStat // A collection of stats based on encounters.
        {
            VictoriesWithoutDeath,
            VictoriesWithoutDamage,
            COUNT,
            TABLECOUNT = 3,
        }

        /// <summary>
        /// Each enemy takes 3 slots from base 1000, so these ten occupy 1000 to 1027; TABLECOUNT 15
        /// keeps 1000 + 15 * 3 = 1045 below the Achievement base 1050.
        /// </summary>
        public enum Enemy
        {
            Speeder,
            Suppressor,
            Popper,
            Demolisher,
            Priest,
            Shielder,
            Zoner,
            Lobber,
            Flusher,
            Haunter,
            COUNT,
            TABLECOUNT = 15
        }

        public enum EnemyStat // A collection of stats based on enemies.
        {
            [StatData(MaxChange = 100)]
            Kills,
            COUNT,
            TABLECOUNT = 3,
        }

        /// <summary>
        /// Adding a type needs a base offset in the static constructor, cases in CalcStatName and
        /// GetStatIndex (both throw on unknown types) and a loop in IterateStats.
        /// </summary>
        public enum StatType // The type of stat - determines parameters for GetStatIndex().
        {
            Global,
            Interface,
            Weapon,
            WeaponPair,
            Encounter,
            Terminal2,
            Terminal4,
            Enemy,
            Achievement,
            COUNT
        }


        /// <summary>
        /// Each question has two channel slots at 1200 + question * 2 + channel; for example
        /// MonsterOutOfOrder (3) channel 1 is 1207, and these names are stored unscrambled.
        /// </summary>
        public enum Terminal2
        {
            WelcomeWeather,
            StageHeadliner,
            ElevatorsReloPoll,
            MonsterOutOfOrder,
            ReturnToWelcomeWeather,

            COUNT
        }

        /// <summary>
        /// Each question has four channel slots at 1100 + question * 4 + channel, so these five
        /// span 1100 to 1119.
        /// </summary>
        public enum Terminal4
        {
            GoldwalkFoodOrder,
            CanalsSkyColor,
            MonsterSymptoms,
            ReturnToGoldwalkJansClosed,
            ReturnToWelcomeAdminAccess,

            COUNT
        }

        /// <summary>
        /// Receives the same key arguments that GetStatIndex takes; categories with fewer keys
        /// leave item2 and item3 at 0.
        /// </summary>
        public delegate void OnEachStat(StatType type, int item1, int item2 = 0, int item3 = 0);

        /// <summary>
        /// Used only as the initial capacity of the name cache, which still grows if more stats are
        /// registered.
        /// </summary>
        public const int ROUGH_MAX_STATS = 1200;

        /// <summary>
        /// Subclasses define all storage and behaviour, addressing stats with the same (type,
        /// item1, item2, item3) keys as GetStatIndex.
        /// </summary>
        public abstract void Update();
        public abstract void PushData();
        public abstract void IncrementStat(int amount, StatType type, int item1, int item2 = 0, int item3 = 0);
        public abstract int GetStat(StatType type, int item1, int item2 = 0, int item3 = 0);
        public abstract long GetStatGlobal(StatType type, int item1, int item2 = 0, int item3 = 0);
        public abstract bool HaveGlobalStats();

        public abstract bool ResetAllStats(int achievementsToo);

        // Caches of useful values.
        static Dictionary<string, Weapon> s_weaponIndices = new Dictionary<string, Weapon>(16);
        /// <summary>
        /// One base per StatType, indexed by its int value; the blocks are not in enum order, for
        /// example Terminal4 at 1100 comes before Terminal2 at 1200.
        /// </summary>
        static int[] s_statBaseIndex = new int[(int)StatType.COUNT + 1];
        /// <summary>
        /// s_statCount and s_statMaxIndex are filled during static initialization: the number of
        /// registered stats and the highest slot used.
        /// </summary>
        protected static int s_statCount = 0;
        protected static int s_statMaxIndex = 0;
        /// <summary>
        /// Maps slot to stored name, scrambled for all types except the two terminal ones.
        /// </summary>
        protected static Dictionary<int, string> s_statNamesByIndex = new Dictionary<int, string>(ROUGH_MAX_STATS);


        /// <summary>
        /// Returns the member's attribute when it has a description; otherwise the description is
        /// made by putting a space before each capital that follows a lowercase letter, so
        /// DamageDealtRealTime gives "Damage Dealt Real Time". Members without the attribute get
        /// MaxChange 1 and IncrementOnly true. A numeric value with no declared name makes GetField
        /// return null, and the next call throws.
        /// </summary>
        public static StatDataAttribute GetStatData(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());

            StatDataAttribute[] attributes = (StatDataAttribute[])fi.GetCustomAttributes(typeof(StatDataAttribute), false);

            if (attributes.Length > 0)
            {
                StatDataAttribute data = attributes[0];
                if (String.IsNullOrEmpty(data.Description))
                {
                    // The attribute sets limits but no text, so its limits are kept with a
                    // description generated from the name.
                    return new StatDataAttribute(data, s_descSplit.Replace(value.ToString(), " $1"));
                }
                else
                {
                    return attributes[0];
                }
            }
            else
            {
                return new StatDataAttribute(s_descSplit.Replace(value.ToString(), " $1"));
            }
        }

        /// <summary>
        /// Static field initializers, including s_descSplit and s_statNameInitSB further down, run
        /// before this body, so both exist when IterateStats calls back. If two stats map to the
        /// same slot, Dictionary.Add throws here and the type fails to initialize, so every later
        /// use of IStatsManager throws.
        /// </summary>
        static IStatsManager()
        {
            //
            // Initialize the global caches we need.
            //
            foreach (Weapon w in Enum.GetValues(typeof(Weapon)))
            {
                // Keys are the exact member names, matched case-sensitively; COUNT and TABLECOUNT
                // are added too, since this loop does not filter them.
                s_weaponIndices[w.ToString()] = w;
            }
            s_statBaseIndex[(int)StatType.Interface] = 1;
            s_statBaseIndex[(int)StatType.Global] = 20;
            s_statBaseIndex[(int)StatType.Weapon] = 100;
            s_statBaseIndex[(int)StatType.WeaponPair] = 250;
            s_statBaseIndex[(int)StatType.Encounter] = 600;
            s_statBaseIndex[(int)StatType.Terminal2] = 1200;
            s_statBaseIndex[(int)StatType.Terminal4] = 1100;
            s_statBaseIndex[(int)StatType.Enemy] = 1000;
            s_statBaseIndex[(int)StatType.Achievement] = 1050;
            s_statBaseIndex[(int)StatType.COUNT] = 1240;
            // Must run after the base offsets above, since GetStatIndex reads them for every stat.
            IterateStats(new OnEachStat(OnEachStatInitializeCache));
        }

        /// <summary>
        /// The lookbehind keeps the lowercase letter in place, and the replacement " $1" puts a
        /// space before the captured capital.
        /// </summary>
        static Regex s_descSplit = new Regex(@"(?<=[a-z])([A-Z])", RegexOptions.Compiled); // capital preceded by a lowercase letter
        static StringBuilder s_statNameInitSB = new StringBuilder(256);

        /// <summary>
        /// An unknown name logs an error and returns Weapon.COUNT instead of throwing.
        /// </summary>
        public static Weapon GetWeaponFromName(string weaponName)
        {
            Weapon weapon;
            if (!s_weaponIndices.TryGetValue(weaponName, out weapon))
            {
                Debug.logError("StatsManager could not find weapon by name {0}", weaponName);
                return Weapon.COUNT;
            }
            return weapon;
        }

        // A mild attempt at humanly unreadable stat names.
        public static string GarbleName(StringBuilder sb, bool ungarble = false)
        {
            // Rotates each letter within its own case and each digit within 0 to 9 by a shift that
            // depends on string length and position; underscores and other characters are left
            // alone. The length never changes, so running again with ungarble true restores the
            // input. Example "ab": seed is 26, the shift at i=0 is 26 and leaves 'a', and the
            // shift at i=1 is 26 + 442 + 7 = 475, so 'b' (1) becomes 476 mod 26 = 8, 'i'. The
            // builder is rewritten in place as well as returned.
            int seed = sb.Length * 13;
            for (int i = 0; i < sb.Length; ++i)
            {
                char c = sb[i];
                bool shouldChange = false;
                int value = seed + i * seed * 17 + i * 7;
                char baseChar = 'A';
                int maxLetter = 26;
                if (c >= 'A' && c <= 'Z')
                {
                    shouldChange = true;
                    baseChar = 'A';
                }
                else if (c >= 'a' && c <= 'z')
                {
                    shouldChange = true;
                    baseChar = 'a';
                }
                else if (c >= '0' && c <= '9')
                {
                    shouldChange = true;
                    baseChar = '0';
                    maxLetter = 10;
                }

                if (shouldChange)
                {
                    int subChange = c - baseChar;
                    if (ungarble)
                    {
                        // C# remainder keeps the sign of the dividend, so the second "+ maxLetter,
                        // % maxLetter" maps a negative difference back into 0 to maxLetter - 1.
                        subChange = ((subChange - value - maxLetter) % maxLetter + maxLetter) % maxLetter;
                    }
                    else
                    {
                        // value is never negative here, so the plain remainder already lands in
                        // range.
                        subChange = (subChange + value) % maxLetter;
                    }
                    sb[i] = (char)(baseChar + subChange);
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Only finds slots registered during static initialization, so an achievement (while COUNT
        /// is 0) or an out-of-range item throws; the name returned is the stored, possibly
        /// scrambled, form.
        /// </summary>
        public static string GetStatName(StatType type, int item1, int item2 = 0, int item3 = 0 )
        {
            int index = GetStatIndex(type, item1, item2, item3);
            string str;
            bool inCache = s_statNamesByIndex.TryGetValue(index, out str);

            if (inCache)
            {
                return str;
            }
            else
            {
                throw new Exception("Can't find stat name!");
            }
        }

        /// <summary>
        /// Clears the builder first so the shared s_statNameInitSB can be reused. Enum values print
        /// as member names, for example "wpn_Uses_Slam", while terminal channels print as plain
        /// numbers, for example "term2_WelcomeWeather_1".
        /// </summary>
        static void CalcStatName(StringBuilder sb, StatType type, int item1, int item2 = 0, int item3 = 0)
        {
            sb.Clear();

            switch (type)
            {
                case StatType.Global:
                    sb.AppendFormat("g_{0}", (GlobalStat)item1);
                    break;
                case StatType.Interface:
                    sb.AppendFormat("i_{0}", (InterfaceStat)item1);
                    break;
                case StatType.Weapon:
                    sb.AppendFormat("wpn_{0}_{1}", (WeaponStat)item1, (Weapon)item2);
                    break;
                case StatType.WeaponPair:
                    sb.AppendFormat("wpnpr_{0}_{1}_{2}", (WeaponStat)item1, (Weapon)item2, (Weapon)item3);
                    break;
                case StatType.Encounter:
                    sb.AppendFormat("enc_{0}_{1}", (EncounterStat)item1, (Encounter)item2);
                    break;
                case StatType.Terminal2:
                    sb.AppendFormat("term2_{0}_{1}", (Terminal2)item1, item2);
                    break;
                case StatType.Terminal4:
                    sb.AppendFormat("term4_{0}_{1}", (Terminal4)item1, item2);
                    break;
                case StatType.Enemy:
                    sb.AppendFormat("enemy_{0}_{1}", (EnemyStat)item1, (Enemy)item2);
                    break;
                case StatType.Achievement:
                    sb.AppendFormat("ach_{0}", (Achievement)item1);
                    break;
                default:
                    throw new Exception("StatManager: Unknown stat type!");
            }
        }

        /// <summary>
        /// Pure arithmetic with no range checks, so callers must pass item values below each enum's
        /// COUNT; for example Global DamageDealt (5) is 20 + 5 = 25.
        /// </summary>
        public static int GetStatIndex(StatType type, int item1, int item2 = 0, int item3 = 0)
        {
            switch (type)
            {
                case StatType.Global:
                    return s_statBaseIndex[(int)StatType.Global] + item1;
                case StatType.Interface:
                    return s_statBaseIndex[(int)StatType.Interface] + item1;
                case StatType.Weapon:
                    return s_statBaseIndex[(int)StatType.Weapon] + (item2 * (int)WeaponStat.TABLECOUNT) + item1;
                case StatType.WeaponPair:
                    // Active weapon times 20 (Weapon.TABLECOUNT) plus passive weapon: Orb (6) with
                    // Hook (8) gives 250 + 120 + 8 = 378, and Summon with Summon gives 565, still
                    // under the Encounter base 600.
                    return s_statBaseIndex[(int)StatType.WeaponPair] + item2 * 20 + item3 + item1;
                case StatType.Encounter:
                    return s_statBaseIndex[(int)StatType.Encounter] + item2 * 3 + item1;
                case StatType.Terminal2:
                    {
                        int terminalIndex = 0;
                        terminalIndex = s_statBaseIndex[(int)StatType.Terminal2] + item1 * 2 + item2;
                        return terminalIndex;
                    }
                case StatType.Terminal4:
                    {
                        int terminalIndex = 0;
                        terminalIndex = s_statBaseIndex[(int)StatType.Terminal4] + item1 * 4 + item2;
                        return terminalIndex;
                    }
                case StatType.Enemy:
                    // Stride 3 matches EnemyStat.TABLECOUNT: Kills (0) of Priest (4) is 1000 + 12
                    // = 1012.
                    return s_statBaseIndex[(int)StatType.Enemy] + item2 * 3 + item1;
                case StatType.Achievement:
                    return s_statBaseIndex[(int)StatType.Achievement] + item1;
                default:
                    throw new Exception("StatManager: Unknown stat type!");
            }
        }

        /// <summary>
        /// Uses the shared s_statNameInitSB, so a second call while one is running would overwrite
        /// the name being built.
        /// </summary>
        static void OnEachStatInitializeCache(StatType type, int item1, int item2 = 0, int item3 = 0)
        {
            s_statNameInitSB.Clear();
            int statIndex = GetStatIndex(type, item1, item2, item3);

            CalcStatName(s_statNameInitSB, type, item1, item2, item3);

            string garbleName;
            // Terminal names stay readable; every other type is scrambled before storage.
            if (type == StatType.Terminal2 || type == StatType.Terminal4)
            {
                garbleName = s_statNameInitSB.ToString();
            }
            else
            {
                garbleName = GarbleName(s_statNameInitSB);
            }
            // Add rather than the indexer, so two stats on the same slot throw instead of one
            // silently replacing the other.
            s_statNamesByIndex.Add(statIndex, garbleName);

            s_statCount++;
            if (statIndex > s_statMaxIndex)
            {
                s_statMaxIndex = statIndex;
            }
        }

        /// <summary>
        /// Visits stats in a fixed order: interface, global, weapon, weapon pair, encounter,
        /// Terminal2, Terminal4, enemy, achievement. Each callback gets the item arguments that
        /// GetStatIndex expects. Enum.GetValues also yields the COUNT and TABLECOUNT members, so
        /// every loop filters values against the bound before calling back.
        /// </summary>
        public static void IterateStats(OnEachStat callback)
        {
            //
            // Stats that are real (not 0 count) get called.
            //

            // Browse interface stats.
            foreach (InterfaceStat field in Enum.GetValues(typeof(InterfaceStat)))
            {
                if ((int)field < (int)InterfaceStat.COUNT)
                {
                    callback(StatType.Interface, (int)field);
                }
            }

            // Global stats.
            foreach (GlobalStat field in Enum.GetValues(typeof(GlobalStat)))
            {
                if ((int)field < (int)GlobalStat.COUNT)
                {
                    callback(StatType.Global, (int)field);
                }
            }

            foreach (WeaponStat field in Enum.GetValues(typeof(WeaponStat)))
            {
                if ((int)field < (int)WeaponStat.COUNT)
                {
                    foreach (Weapon weapon in Enum.GetValues(typeof(Weapon)))
                    {
                        if ((int)weapon < (int)Weapon.COUNT)
                        {
                            callback(StatType.Weapon, (int)field, (int)weapon);
                        }
                    }
                }
            }

            foreach (WeaponPairStat field in Enum.GetValues(typeof(WeaponPairStat)))
            {
                // Bounded by TABLECOUNT instead of COUNT; both are 1 for this enum.
                if ((int)field < (int)WeaponPairStat.TABLECOUNT)
                {
                    foreach (Weapon weaponActive in Enum.GetValues(typeof(Weapon)))
                    {
                        if ((int)weaponActive < (int)Weapon.COUNT)
                        {
                            // Full grid of active and passive weapons, including a weapon paired
                            // with itself: 16 by 16 gives 256 pair stats.
                            foreach (Weapon weaponPassive in Enum.GetValues(typeof(Weapon)))
                            {
                                if ((int)weaponPassive < (int)Weapon.COUNT)
                                {
                                    callback(StatType.WeaponPair, (int)field, (int)weaponActive, (int)weaponPassive);
                                }
                            }
                        }
                    }
                }
            }

            foreach (EncounterStat field in Enum.GetValues(typeof(EncounterStat)))
            {
                if ((int)field < (int)EncounterStat.COUNT)
                {
                    foreach (Encounter enc in Enum.GetValues(typeof(Encounter)))
                    {
                        if ((int)enc < (int)Encounter.TABLE_COUNT)
                        {
                            callback(StatType.Encounter, (int)field, (int)enc);
                        }
                    }
                }
            }

            foreach (Terminal2 field in Enum.GetValues(typeof(Terminal2)))
            {
                if ((int)field < (int)Terminal2.COUNT)
                {
                    // The channel count 2 must match the stride 2 used by GetStatIndex.
                    for (int channel = 0; channel < 2; ++channel)
                    {
                        callback(StatType.Terminal2, (int)field, channel);
                    }
                }
            }

            foreach (Terminal4 field in Enum.GetValues(typeof(Terminal4)))
            {
                if ((int)field < (int)Terminal4.COUNT)
                {
                    // The channel count 4 must match the stride 4 used by GetStatIndex.
                    for (int channel = 0; channel < 4; ++channel)
                    {
                        callback(StatType.Terminal4, (int)field, channel);
                    }
                }
            }

            foreach (EnemyStat field in Enum.GetValues(typeof(EnemyStat)))
            {
                if ((int)field < (int)EnemyStat.COUNT)
                {
                    foreach (Enemy enemy in Enum.GetValues(typeof(Enemy)))
                    {
                        if ((int)enemy < (int)Enemy.COUNT)
                        {
                            callback(StatType.Enemy, (int)field, (int)enemy);
                        }
                    }
                }
            }

            foreach (Achievement field in Enum.GetValues(typeof(Achievement)))
            {
                // Achievement.COUNT is 0, so this callback currently never runs.
                if ((int)field < (int)Achievement.COUNT)
                {
                    callback(StatType.Achievement, (int)field);
                }
            }
        }
    }

    /// <summary>
    /// Every operation does nothing: reads return 0, and HaveGlobalStats and ResetAllStats return
    /// false, so callers see an empty store that never changes.
    /// </summary>
    public class StubStatsManager : IStatsManager
    {
        public override void Update() { }
        public override void PushData() { }

        public override void IncrementStat(int amount, StatType type, int item1, int item2 = 0, int item3 = 0) { }

        public override int GetStat(StatType type, int item1, int item2 = 0, int item3 = 0) { return 0; }

        public override long GetStatGlobal(StatType type, int item1, int item2 = 0, int item3 = 0) { return 0; }

        public override bool HaveGlobalStats() { return false; }

        public override bool ResetAllStats(int achievementsToo) { return false; }
    }
}
