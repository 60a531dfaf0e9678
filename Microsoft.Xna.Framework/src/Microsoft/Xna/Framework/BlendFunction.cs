/*
 * Lists the five ways the source and destination blend terms can be combined into the final
 * colour.
 */
#region using


#endregion

namespace Microsoft.Xna.Framework
{
    public enum BlendFunction
    {
        Add,
        Max,
        Min,
        ReverseSubtract,
        Subtract
    }
}
