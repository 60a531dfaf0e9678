using NLua;

namespace FENRELIX
{
    /// <summary>
    /// One script of a script file: a header line naming the trigger and its conditions, e.g.
    ///     OnUsed Name = "Door01" RequiredFlag = "DoorUnlocked" Once = true
    /// followed by a Lua body between a "{" and a "}" in the first column. The body runs as a
    /// coroutine when the trigger fires, with triggerArgs (triggeredById, name, value) in scope.
    /// The public properties are the header keys.
    /// </summary>
    public class Script
    {
        public enum Trigger
        {
            /// <summary>Runs once when the scripts load; defines functions and variables.</summary>
            Global,
            OnMapLoad,
            OnAnyLoad,
            OnFlag,
            OnFlagFalse,
            OnUsed,
            OnDeath,
            OnHealed,
            OnCardDrawn,
            OnCardPlayed,
            OnCardDiscarded,
            OnCardBought,
            OnCardHealed,
            OnCardFailedToPlay,
            OnActiveUnitChanged,
            OnActiveUseTarget,
            OnAutoUseQueued,
            OnControlHotSwap,
            OnPlayerMoved,
            OnComeToRest,
            OnTakeoff,
            OnRising,
            OnFalling,
            OnWrapAround,
            OnTooltipClicked,
            OnTriggerFired,
        }

        public Trigger m_trigger;

        /// <summary>"file:line" of the header, used to remember scripts that may not run again.</summary>
        public string Id;

        /// <summary>The compiled body: function(triggerArgs).</summary>
        public LuaFunction Function;

        /// <summary>
        /// Only fire for this name: the thing's name or group, the flag, card, tooltip or
        /// trigger name. Any name when empty.
        /// </summary>
        public string Name { get; set; }

        /// <summary>Only fire while this flag is set.</summary>
        public string RequiredFlag { get; set; }

        /// <summary>Only fire while this flag is not set.</summary>
        public string RequiredFalseFlag { get; set; }

        /// <summary>Fire only once per game; remembered in saves.</summary>
        public bool Once { get; set; }

        public Script(Trigger trigger)
        {
            m_trigger = trigger;
        }

        public override string ToString()
        {
            return m_trigger + (string.IsNullOrEmpty(Name) ? "" : " " + Name) + " (" + Id + ")";
        }
    }
}
