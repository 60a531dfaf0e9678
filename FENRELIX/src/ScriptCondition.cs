using System;
using System.Reflection;
using FENRELIX.Code.Players;
using NLua;

namespace FENRELIX
{
    /// <summary>
    /// The queries scripts call, each named by a Condition member and registered with Lua under
    /// that name; each takes an optional argument table, e.g. HasFlag{ Name = "X" }. The Lua type a
    /// condition returns follows from its method's return type.
    /// </summary>
    public static class ScriptCondition
    {
        public enum Condition
        {
            HasFlag,
            GetCounter,
            GetMapName,
            GetHandCards,
            GetAvailableSupply,
        }

        public enum ReturnType
        {
            Bool,
            String,
            LuaTable,
            Float,
            Double,
        }

        public static ReturnType GetReturnType(Condition condition)
        {
            MethodInfo method = ScriptAction.FindScriptMethod(typeof(ScriptCondition), condition.ToString());
            Type type = method != null ? method.ReturnType : typeof(bool);
            if (type == typeof(string))
                return ReturnType.String;
            if (type == typeof(LuaTable))
                return ReturnType.LuaTable;
            if (type == typeof(float))
                return ReturnType.Float;
            if (type == typeof(double))
                return ReturnType.Double;
            return ReturnType.Bool;
        }

        [ScriptParams("Name")]
        [ScriptParams("FlagSet", IsOptional = true)]
        public static bool HasFlag(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            return ProgressManager.hasFlag(args.FlagSet, args.String("Name"));
        }

        [ScriptParams("Name")]
        [ScriptParams("Set", IsOptional = true)]
        public static double GetCounter(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            return ProgressManager.getCounterValue(args.Set, args.String("Name"));
        }

        public static string GetMapName(LuaTable table = null)
        {
            Map map = World.getMap();
            return map != null ? map.getName() : "";
        }

        /// <summary>
        /// The names of the cards in the first player's hand, as a Lua list.
        /// </summary>
        public static LuaTable GetHandCards(LuaTable table = null)
        {
            LuaTable result = ScriptManager.NewTable();
            Player player = PlayerManager.getPlayer();
            if (player != null && player.Deck != null)
            {
                for (int i = 0; i < player.Deck.Hand.Count; i++)
                    result[i + 1] = player.Deck.Hand[i].Name;
            }
            return result;
        }

        public static float GetAvailableSupply(LuaTable table = null)
        {
            return ProgressHelper.CalcAvailableSupply();
        }
    }
}
