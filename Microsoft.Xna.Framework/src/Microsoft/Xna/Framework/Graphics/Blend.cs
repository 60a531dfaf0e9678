/*
 * Blend factors for source and destination colours; each member has a fixed integer value, so
 * casting to int yields exactly these numbers.
 */
#region using


#endregion

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend
    {
        Zero = 0,
        One = 1,
        /// <summary>
        /// After Zero and One, the values run consecutively from 768 up to 778 without gaps.
        /// </summary>
        SourceColor = 768,
        InverseSourceColor = 769,
        SourceAlpha = 770,
        InverseSourceAlpha = 771,
        DestinationAlpha = 772,
        InverseDestinationAlpha = 773,
        DestinationColor = 774,
        InverseDestinationColor = 775,
        SourceAlphaSaturation = 776,
        BlendFactor = 777,
        InverseBlendFactor = 778
    }

}
