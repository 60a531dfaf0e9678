namespace FENRELIX.Code.GUI.Input
{
    using Microsoft.Xna.Framework.Input;
    using KeyModifier = FENRELIX.Debug.KeyModifier;

    public partial class KeyboardHandler
    {
        /// <summary>
        /// The character key types through ConsoleKeyMap, or '\0' when it types none. A key with no
        /// shifted character types its plain one; with Control or Alt it types nothing.
        /// </summary>
        public static char GetChar(Keys key, bool shift, bool control, bool alt)
        {
            char ch = '\0';
            if (control || alt)
            {
                return ch;
            }
            if (!shift || !ConsoleKeyMap.GetCharacter(key, KeyModifier.Shift, ref ch))
            {
                ConsoleKeyMap.GetCharacter(key, KeyModifier.None, ref ch);
            }
            return ch;
        }
    }
}
