/*
 * Reads the named arguments of a script call out of a Lua table and resolves target and
 * destination names or ids to map things. ScriptArgs holds the table and falls back to a zero,
 * empty or default value whenever the table is null, so a default ScriptArgs is usable and reports
 * HasData false. Name and id lists are read once and kept in private fields. Because ScriptArgs is
 * a struct, that cache lives only in the copy whose getter ran. GetTargetThings and
 * GetDestinationThings read those lists, map group names through World, collect matching things
 * and may add a player unit.
 */
using System;
using FENRELIX.Code.Things;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Collections;
using FENRELIX.Code.Things.Units;
using NLua;
using System.Linq;
using FENRELIX.Code.Helpers;
using System.Text;

namespace FENRELIX
{
    public static partial class ScriptAction
    {
        public enum ReturnType
        {
            Void,
            Bool,
            String,
            Object,
            Table,
            Float
        }
    }

    public struct ScriptArgs
    {
        public class ParseException : Exception
        {
            public ParseException(string message) : base(message)
            {
            }
        }

        public LuaTable Table;
        /// <summary>
        /// Lazy caches: null means not yet read, and each list getter fills its field on first
        /// access and returns that same list afterwards.
        /// </summary>
        private List<string> m_destinationNames;
        private List<string> m_targetNames;
        private List<string> m_params;
        private List<int> m_Ids;
        private List<int> m_destinationIds;
        /// <summary>
        /// Params needs its own flag because m_params can stay null after the search when the table
        /// has none of the parameter keys.
        /// </summary>
        private bool m_searchedForParams;

        /// <summary>
        /// Leaves every cache unset so that the first read of each list property consults the
        /// table.
        /// </summary>
        public ScriptArgs(LuaTable table)
        {
            Table = table;
            m_destinationNames = null;
            m_targetNames = null;
            m_params = null;
            m_Ids = null;
            m_destinationIds = null;
            m_searchedForParams = false;
        }

        public bool HasData
        {
            get { return Table != null; }
        }

        public List<string> Names
        {
            get
            {
                // The plural key wins: when both Names and Name are present, only Names is read. A
                // null table yields an empty list, so callers can iterate without a null check.
                if (m_targetNames == null)
                {
                    if (Table == null)
                        m_targetNames = new List<string>();
                    else if (HasArg("Names"))
                        m_targetNames = Table.List<string>("Names");
                    else
                        m_targetNames = Table.List<string>("Name");
                }

                return m_targetNames;
            }
        }

        public Dictionary<string, string> Properties
        {
            // This is not cached: StringDict is called on each read, and a missing table gives a
            // fresh empty dictionary.
            get { return (Table != null ? Table.StringDict("Properties") : new Dictionary<string, string>()); }
        }

        public List<int> Ids
        {
            get
            {
                if (m_Ids == null)
                {
                    // Ids is preferred over Id, the same rule as Names over Name.
                    if (Table == null)
                        m_Ids = new List<int>();
                    else if (HasArg("Ids"))
                        m_Ids = Table.IntList("Ids");
                    else
                        m_Ids = Table.IntList("Id");

                }

                return m_Ids;
            }
        }

        public List<string> DestinationNames
        {
            get
            {
                if (m_destinationNames == null)
                {
                    if (Table == null)
                        m_destinationNames = new List<string>();
                    else if (HasArg("DestinationNames"))
                        m_destinationNames = Table.List<string>("DestinationNames");
                    else
                        m_destinationNames = Table.List<string>("DestinationName");
                }

                return m_destinationNames;
            }
        }

        public List<int> DestinationIDs
        {
            get
            {
                if (m_destinationIds == null)
                {
                    // The keys read are DestinationIds and DestinationId, spelled with a
                    // lower-case d, even though the property is DestinationIDs.
                    if (Table == null)
                        m_destinationIds = new List<int>();
                    else if (HasArg("DestinationIds"))
                        m_destinationIds = Table.IntList("DestinationIds");
                    else
                        m_destinationIds = Table.IntList("DestinationId");
                }

                return m_destinationIds;
            }
        }

        public float Speed { get { return (Table != null ? Table.Float("Speed") : 0.0f); } }
        public float Distance { get { return (Table != null ? Table.Float("Distance") : 0.0f); } }
        public float Duration { get { return (Table != null ? Table.Float("Duration") : 0.0f); } }
        public float MinDuration { get { return (Table != null ? Table.Float("MinDuration") : 0.0f); } }
        public float MaxDuration { get { return (Table != null ? Table.Float("MaxDuration") : 0.0f); } }
        public float getDuration()
        {
            // A random range is used when either bound is nonzero. MinDuration 2 and MaxDuration 5
            // give RandomBetween(2, 5) under the SCRIPTARGS_DURATION key, and setting only
            // MaxDuration 5 draws between 0 and 5. When both are 0, the fixed Duration is
            // returned.
            if (MinDuration != 0.0f || MaxDuration != 0.0f)
            {
                return Deterministic.RandomBetween(MinDuration, MaxDuration, Deterministic.Key.SCRIPTARGS_DURATION);
            }

            return Duration;
        }

        public float DelaySeconds
        {
            get
            {
                if (Table == null)
                    return 0.0f;

                // The short key Delay takes precedence over DelaySeconds when both are set;
                // DelayMin and DelayMax below follow the same rule.
                if (Table["Delay"] != null)
                    return Table.Float("Delay");

                return Table.Float("DelaySeconds");
            }
        }

        public float DelaySecondsMin
        {
            get
            {
                if (Table == null)
                    return 0.0f;

                if (Table["DelayMin"] != null)
                    return Table.Float("DelayMin");

                return Table.Float("DelaySecondsMin");
            }
        }

        public float DelaySecondsMax
        {
            get
            {
                if (Table == null)
                    return 0.0f;

                if (Table["DelayMax"] != null)
                    return Table.Float("DelayMax");

                return Table.Float("DelaySecondsMax");
            }
        }

        public float Interval { get { return (Table != null ? Table.Float("Interval") : 0.0f); } }
        public float MinInterval { get { return (Table != null ? Table.Float("MinInterval") : 0.0f); } }
        public float MaxInterval { get { return (Table != null ? Table.Float("MaxInterval") : 0.0f); } }
        public float OffsetX { get { return (Table != null ? Table.Float("OffsetX") : 0.0f); } }
        public float OffsetY { get { return (Table != null ? Table.Float("OffsetY") : 0.0f); } }
        public float Fraction { get { return (Table != null ? Table.Float("Fraction") : 0.0f); } }
        public float MinFraction { get { return (Table != null ? Table.Float("MinFraction") : 0.0f); } }
        public float MaxFraction { get { return (Table != null ? Table.Float("MaxFraction") : 0.0f); } }
        public float LeftFraction { get { return (Table != null ? Table.Float("LeftFraction") : 0.0f); } }
        public float RightFraction { get { return (Table != null ? Table.Float("RightFraction") : 0.0f); } }
        public float getFraction()
        {
            // Same rule as getDuration: either nonzero bound picks a random value between
            // MinFraction and MaxFraction, drawn with the SCRIPTARGS_DURATION key. Otherwise
            // Fraction is returned.
            if (MinFraction != 0.0f || MaxFraction != 0.0f)
            {
                return Deterministic.RandomBetween(MinFraction, MaxFraction, Deterministic.Key.SCRIPTARGS_DURATION);
            }

            return Fraction;
        }

        public int Level { get { return (Table != null ? Table.Int("Level") : 0); } }
        public int Count { get { return (Table != null ? Table.Int("Count") : 0); } }
        public int Amount { get { return (Table != null ? Table.Int("Amount") : 0); } }
        public int Goal { get { return (Table != null ? Table.Int("Goal") : 0); } }
        public int Cost { get { return (Table != null ? Table.Int("Cost") : 0); } }
        /// <summary>
        /// With a table but no Angle key the default is -999999, which sets a missing angle apart
        /// from an explicit 0. Without a table the result is 0.
        /// </summary>
        public float Angle { get { return (Table != null ? Table.Float("Angle", -999999f) : 0.0f); } }
        public float LerpTime { get { return (Table != null ? Table.Float("LerpTime") : 0.0f); } }
        public bool SmoothStep { get { return (Table != null ? Table.Bool("SmoothStep") : false); } }
        public byte R { get { return (Table != null ? Table.Byte("R") : (byte)0); } }
        public byte G { get { return (Table != null ? Table.Byte("G") : (byte)0); } }
        public byte B { get { return (Table != null ? Table.Byte("B") : (byte)0); } }
        public float A { get { return (Table != null ? Table.Float("A") : 0f); } }

        public Color Color
        {
            get
            {
                // Without a table the colour is white, unlike the numeric getters, which fall back
                // to zero.
                if (Table == null)
                {
                    return Color.White;
                }
                else if (Table["Color"] != null)
                {
                    return Table.Color("Color");
                }
                else
                {
                    // Alpha is A clamped to 0..1 and scaled by 255. For example, A 0.5 gives
                    // 127.5, which the byte cast truncates to 127, and A 3 clamps to 1 and gives
                    // 255.
                    return new Color((int)R, (int)G, (int)B, (byte)(255f * MathHelper.Clamp(A, 0f, 1f)));
                }
            }
        }

        public float Intensity { get { return (Table != null ? Table.Float("Intensity") : 0.0f); } }
        public float Radius { get { return (Table != null ? Table.Float("Radius") : 0.0f); } }
        public bool BoolValue { get { return (Table != null ? Table.Bool("BoolValue") : false); } }
        public bool Enabled { get { return (Table != null ? Table.Bool("Enabled") : false); } }
        public object Value { get { return (Table != null ? Table["Value"] : null); } }
        public string Type { get { return (Table != null ? Table.String("Type") : null); } }
        public string Text { get { return (Table != null ? Table.String("Text") : null); } }
        public string Graphic { get { return (Table != null ? Table.String("Graphic") : null); } }
        /// <summary>
        /// Enum arguments return the given default when there is no table; otherwise that default
        /// is passed on to Table.Enum.
        /// </summary>
        public ScriptAction.QueueBehaviour Queue { get { return Enum<ScriptAction.QueueBehaviour>("Queue", ScriptAction.QueueBehaviour.NeverQueue); } }
        public DrawLayer Layer { get { return Enum<DrawLayer>("Layer", DrawLayer.UNKNOWN); } }
        public ProgressManager.CounterSet Set { get { return Enum<ProgressManager.CounterSet>("Set", ProgressManager.CounterSet.GENERAL); } }
        public ProgressManager.FlagSet FlagSet { get { return Enum<ProgressManager.FlagSet>("FlagSet", ProgressManager.FlagSet.FLAGS); } }
        public TargetMode TargetMode { get { return Enum<TargetMode>("Mode", TargetMode.Default); } }

        /// <summary>
        /// These generic accessors cover keys without a dedicated property. Each one returns def
        /// when the table is null and otherwise passes def on to the table's reader.
        /// </summary>
        public bool Bool(string name, bool def = false)
        {
            return Table != null ? Table.Bool(name, def) : def;
        }

        public float Float(string name, float def = 0f)
        {
            return Table != null ? Table.Float(name, def) : def;
        }

        public string String(string name, string def = null)
        {
            return Table != null ? Table.String(name, def) : def;
        }

        public int Int(string name, int def = 0)
        {
            return Table != null ? Table.Int(name, def) : def;
        }

        public LuaTable LuaTable(string name, LuaTable def = null)
        {
            return Table != null ? Table.LuaTable(name, def) : def;
        }

        public TEnum Enum<TEnum>(string name, TEnum @default) where TEnum : struct
        {
            return Table != null ? Table.Enum<TEnum>(name, @default) : @default;
        }

        /// <summary>
        /// Only a present, non-nil key is parsed as a colour; otherwise def is returned unchanged.
        /// </summary>
        public Color ColorByName(string name, Color def)
        {
            if (Table != null && Table[name] != null)
            {
                return Table.Color(name);
            }
            else
            {
                return def;
            }
        }

        public Vector2 Vector2(string name, Vector2 def)
        {
            // Table.Vector2 reports success through its return value. When it returns false, def
            // is returned and result is ignored.
            if (Table != null && Table.Vector2(name, out var result))
            {
                return result;
            }
            else
            {
                return def;
            }
        }

        public int NumTimesTriggered { get { return Table != null ? Table.Int("NumTimesTriggered") : 0; } }

        /// <summary>
        /// A key counts as present only when it maps to a non-nil value; a null table has no
        /// arguments.
        /// </summary>
        public bool HasArg(string name)
        {
            return Table != null && Table[name] != null;
        }

        /// <summary>
        /// Matches player in Names ignoring case, so Player or PLAYER also count. Reading Names
        /// here fills its cache.
        /// </summary>
        public bool UsePlayerUnit()
        {
            List<string> names = Names;
            foreach (string target in names)
            {
                if (target.Equals("player", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        public bool DestinationUsePlayerUnit()
        {
            List<string> names = DestinationNames;

            foreach (string target in names)
            {
                if (target.Equals("player", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// NormalPlayer is matched the same way, but getTargetThings consults it only when no
        /// player entry was found.
        /// </summary>
        public bool UseNormalPlayerUnit()
        {
            List<string> names = Names;
            foreach (string target in names)
            {
                if (target.Equals("NormalPlayer", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        public bool DestinationUseNormalPlayerUnit()
        {
            List<string> names = DestinationNames;
            foreach (string target in names)
            {
                if (target.Equals("NormalPlayer", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Bundles the two player flags so target and destination lookups can share
        /// getTargetThings.
        /// </summary>
        private struct TargetThingOptions
        {
            public bool UsePlayerUnit;
            public bool UseNormalPlayerUnit;
        }

        public void GetTargetThings(PooledSet<Thing> targetThings)
        {
            TargetThingOptions options = new TargetThingOptions { UsePlayerUnit = UsePlayerUnit(), UseNormalPlayerUnit = UseNormalPlayerUnit() };
            // ExcludeType applies only to targets; the destination lookup passes null.
            string excludeType = String("ExcludeType");
            getTargetThings(Names, Ids, options, targetThings, excludeType);
        }

        public void GetDestinationThings(PooledSet<Thing> destinationThings)
        {
            TargetThingOptions options = new TargetThingOptions { UsePlayerUnit = DestinationUsePlayerUnit(), UseNormalPlayerUnit = DestinationUseNormalPlayerUnit() };
            getTargetThings(DestinationNames, DestinationIDs, options, destinationThings, null);
        }

        private void getTargetThings(List<string> targetGroups, List<int> targetIDs, TargetThingOptions targetOptions, PooledSet<Thing> targetThings, string excludeType = null)
        {
            // Entries are replaced in place through World.GetImposterGroup. The list is the cached
            // Names or DestinationNames list, so later reads of that property return the mapped
            // names, and a second lookup maps them again.
            for (int i = 0; i < targetGroups.Count; ++i)
            {
                targetGroups[i] = World.GetImposterGroup(targetGroups[i]);
            }

            // Fills targetThings with active map things that match the groups or ids, passing
            // excludeType along when it is given.
            World.getActiveMapThings(targetGroups, targetIDs, targetThings, excludeType);

            // The player match wins over NormalPlayer when Names holds both.
            if (targetOptions.UsePlayerUnit)
            {
                // PlayerIndex is 1-based with a default of 1. With no key, Players[0] is used, and
                // PlayerIndex 2 selects Players[1].
                int targetPlayer = Int("PlayerIndex", 1) - 1;
                Code.Players.Player player = Code.Players.PlayerManager.Players[targetPlayer];
                if (player != null)
                    targetThings.Add(player.ActiveUnit);
            } else if (targetOptions.UseNormalPlayerUnit)
            {
                // Takes the first player unit from PlayerManager and adds nothing when it is null.
                PlayerUnit playerUnit = Code.Players.PlayerManager.GetFirstPlayerUnit();

                if (playerUnit != null)
                {
                    targetThings.Add(playerUnit);
                }
            }
        }

        public List<string> Params
        {
            get
            {
                // With a null table the result is an empty list. With a table that lacks Params,
                // Param and Param1, it stays null, so callers must expect null. A Param1 key on
                // its own also leads to reading the Param key.
                if (!m_searchedForParams)
                {
                    if (Table == null)
                        m_params = new List<string>();

                    // Params is preferred over Param.
                    if (HasArg("Params"))
                        m_params = Table.ListAsStrings("Params");
                    else if (HasArg("Param") || HasArg("Param1"))
                        m_params = Table.ListAsStrings("Param");

                    m_searchedForParams = true;
                }

                return m_params;
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Output looks like ({ Name = Door, Count = 3 }), and an empty or null table gives ({
            // }).
            stringBuilder.Append("({ ");

            if (Table != null)
            {
                int count = 0;
                foreach (object key in Table.Keys)
                {
                    // Only string keys are printed, so positional entries of the Lua table are
                    // skipped.
                    if (!(key is string name))
                        continue;

                    object valueObj = Table[key];
                    string valueAsString = valueObj.ToString();

                    if (count > 0)
                        stringBuilder.Append(", ");

                    stringBuilder.Append(name);
                    stringBuilder.Append(" = ");
                    stringBuilder.Append(valueAsString);

                    ++count;
                }
            }

            stringBuilder.Append(" })");

            return stringBuilder.ToString();
        }
    }
}
