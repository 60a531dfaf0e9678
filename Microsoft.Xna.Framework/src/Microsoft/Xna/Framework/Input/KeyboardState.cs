/*
 * Represents a keyboard snapshot as the array of keys held down, answering key queries by a linear
 * scan of that array.
 */
using System;

namespace Microsoft.Xna.Framework.Input
{
   
    public struct KeyboardState
    {
        private Keys[] _keys;

        public KeyboardState(params Keys[] keys)
        {
            this._keys = keys;
        }

        public override bool Equals(Object obj)
        {
            return GetHashCode() == obj.GetHashCode();
        }

        /// <summary>
        /// Equality compares hash codes, and an array's hash code follows its identity rather than
        /// its contents, so two states match when they share one array instance. A state with no
        /// array hashes to -1.
        /// </summary>
        public override int GetHashCode()
        {
            if (this._keys != null)
                return this._keys.GetHashCode();
            return -1;
        }

        public Keys[] GetPressedKeys()
        {
            // A default state has no array, so an empty one is stored and callers never receive
            // null.
            if (this._keys == null)
                this._keys = new Keys[0];
            return this._keys;
        }

        public bool IsKeyDown(Keys key)
        {
            if (this._keys != null)
                foreach (Keys k in this._keys)
                {
                    if (k == key)
                        return true;
                }
            return false;
        }

        public bool IsKeyUp(Keys key)
        {
            if (this._keys != null)
                foreach (Keys k in this._keys)
                {
                    if (k == key)
                        return false;
                }
            return true;
        }

        /// <summary>
        /// Down if the key appears in the array, otherwise Up.
        /// </summary>
        public KeyState this[Keys key]
        {
            get
            {
                if (IsKeyDown(key))
                    return KeyState.Down;
                return KeyState.Up;
            }
        }

        public static bool operator ==(KeyboardState first, KeyboardState second)
        {
            return first.GetHashCode() == second.GetHashCode();
        }

        public static bool operator !=(KeyboardState first, KeyboardState second)
        {
            return !(first.GetHashCode() == second.GetHashCode());
        }
    }
}
