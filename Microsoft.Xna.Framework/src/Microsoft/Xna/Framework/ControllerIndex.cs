namespace Microsoft.Xna.Framework 
{
    public enum ControllerIndex
    {
        One   = 0,
        Two   = 1,
        Three = 2,
        Four  = 3,
       
        /// <summary>
        /// None and Max take the implicit values 4 and 5, after the four real indices 0 to 3.
        /// </summary>
        None,
        Max,
        // Any controller (value 6): a player not bound to one pad.
        Any
    }

}
