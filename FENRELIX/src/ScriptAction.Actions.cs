using System;
using System.Linq;
using System.Reflection;
using FENRELIX.Code.Players;
using NLua;

namespace FENRELIX
{
    /// <summary>
    /// The actions scripts call, one method per Action member, each registered with Lua under its
    /// name (and under the names of its ScriptFunctions attribute) and taking one argument table,
    /// e.g. SetFlag{ Name = "DoorOpen" }. ScriptParams lists the documented arguments.
    /// </summary>
    public static partial class ScriptAction
    {
        public enum Action
        {
            SetFlag,
            RemoveFlag,
            SetCounter,
            IncrementCounter,
            PlaySound,
            PlayMusic,
            AddCard,
            SendCardToStore,
            DestroyCard,
            LevelUpCard,
            ForceNextDraw,
            PersistVariables,
            UnlockAchievement,
        }

        /// <summary>
        /// Whether an action waits for the one before it to finish ("Queue" argument).
        /// </summary>
        public enum QueueBehaviour
        {
            NeverQueue,
            AlwaysQueue,
        }

        /// <summary>
        /// True for an Action member with no C# method: scripts implement it in Lua.
        /// </summary>
        public static bool IsUnimplementedAction(string name)
        {
            return FindScriptMethod(typeof(ScriptAction), name) == null;
        }

        /// <summary>
        /// The static method of type named name, or else the one whose ScriptFunctions attribute
        /// lists name.
        /// </summary>
        public static MethodInfo FindScriptMethod(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            MethodInfo[] methods = type.GetMethods(flags);
            return methods.FirstOrDefault(m => m.Name == name)
                ?? methods.FirstOrDefault(m => m.GetCustomAttributes(typeof(ScriptFunctionsAttribute), false).Cast<ScriptFunctionsAttribute>().Any(a => a.Functions.Contains(name)));
        }

        [ScriptParams("Name")]
        [ScriptParams("FlagSet", IsOptional = true)]
        public static void SetFlag(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            foreach (string name in args.Names)
                ProgressManager.setFlag(args.FlagSet, name);
        }

        [ScriptParams("Name")]
        [ScriptParams("FlagSet", IsOptional = true)]
        public static void RemoveFlag(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            foreach (string name in args.Names)
                ProgressManager.removeFlag(args.FlagSet, name);
        }

        [ScriptParams("Name, Amount")]
        [ScriptParams("Set", IsOptional = true)]
        public static void SetCounter(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            foreach (string name in args.Names)
                ProgressManager.setCounter(args.Set, name, args.Amount);
        }

        /// <summary>
        /// Adds Amount, or 1 when no Amount is given.
        /// </summary>
        [ScriptParams("Name")]
        [ScriptParams("Set, Amount", IsOptional = true)]
        public static void IncrementCounter(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            int amount = args.Int("Amount", 1);
            foreach (string name in args.Names)
                ProgressManager.changeCounter(args.Set, name, amount);
        }

        [ScriptParams("Name")]
        public static void PlaySound(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            foreach (string name in args.Names)
                AudioManager.PlayCue(SoundCueManager.GetSoundCue(name));
        }

        [ScriptParams("Name")]
        public static void PlayMusic(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            AudioManager.playMusic(SoundCueManager.GetSoundCue(args.String("Name")));
        }

        /// <summary>
        /// Adds Count (default 1) cards to the first player's deck. Amount is the card's effect
        /// value, e.g. how many cards a DRAW card draws.
        /// </summary>
        [ScriptParams("Name, Type, Cost")]
        [ScriptParams("Amount, Count", IsOptional = true)]
        public static void AddCard(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            Deck deck = PlayerDeck();
            if (deck == null)
                return;
            Card.CardType type = args.Enum("Type", Card.CardType.WEAPON);
            int count = args.Int("Count", 1);
            foreach (string name in args.Names)
            {
                for (int i = 0; i < count; i++)
                    deck.createCard(name, type, args.Cost, args.Amount, 0);
            }
        }

        [ScriptParams("Name")]
        public static void SendCardToStore(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            Deck deck = PlayerDeck();
            if (deck == null)
                return;
            foreach (string name in args.Names)
                deck.SendToStore(name);
        }

        [ScriptParams("Name")]
        public static void DestroyCard(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            Deck deck = PlayerDeck();
            if (deck == null)
                return;
            foreach (string name in args.Names)
                deck.DestroyCard(name);
        }

        [ScriptParams("Name")]
        public static void LevelUpCard(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            Deck deck = PlayerDeck();
            if (deck == null)
                return;
            foreach (string name in args.Names)
                deck.LevelUpCard(name);
        }

        [ScriptParams("Name")]
        public static void ForceNextDraw(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            Deck deck = PlayerDeck();
            if (deck == null)
                return;
            foreach (string name in args.Names)
                deck.ForceNextDraw(name, Card.CardType.WEAPON);
        }

        /// <summary>
        /// Names Lua globals that survive a move to another map.
        /// </summary>
        [ScriptParams("Names")]
        public static void PersistVariables(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            foreach (string name in args.Names)
            {
                if (!ScriptManager.s_variablesToPersist.Contains(name))
                    ScriptManager.s_variablesToPersist.Add(name);
            }
        }

        [ScriptParams("Name")]
        public static void UnlockAchievement(LuaTable table = null)
        {
            var args = new ScriptArgs(table);
            foreach (string name in args.Names)
                ProgressHelper.UnlockAchievement(name);
        }

        private static Deck PlayerDeck()
        {
            Player player = PlayerManager.getPlayer();
            return player != null ? player.Deck : null;
        }
    }
}
