/*
 * Splits texture names into a root and a sibling kind by suffix, and rebuilds full names from the
 * two. A match on Suffixes at index i gives the SiblingTextureType with value i + 1, so the array
 * order must follow the enum. For example, "Rock_NORMAL" matches "_normal" case-insensitively,
 * giving value 1 and root "Rock"; GetSiblingTextureName("Rock", that type) then gives
 * "Rock_normal".
 */
namespace FENRELIX
{
    using System;
    using System.Globalization;

    internal static class SiblingTextureData
    {
        public static readonly string[] Suffixes = new string[] { "_normal", "_mask", "_bink"};

        public static SiblingTextureType GetSiblingTextureType(string textureName, out string rootName)
        {

            for (int idx = 0; idx < Suffixes.Length; ++idx)
            {
                string suffix = Suffixes[idx];
                // Suffixes are tried in array order and the first match wins; the comparison
                // ignores case using the current culture.
                if (textureName.EndsWith(suffix, true, CultureInfo.CurrentCulture))
                {
                    rootName = textureName.Substring(0, textureName.Length - suffix.Length);
                    return (SiblingTextureType) (byte) (idx + 1);
                }
            }
            // Without a match the whole name counts as the root.
            rootName = textureName;
            return SiblingTextureType.None;
        }
        public static SiblingTextureType GetSiblingTextureType(string textureName)
        {

            for (int idx = 0; idx < Suffixes.Length; ++idx)
            {
                string suffix = Suffixes[idx];
                if (textureName.EndsWith(suffix, true, CultureInfo.CurrentCulture))
                {
                    return (SiblingTextureType)(byte)(idx + 1);
                }
            }
            return SiblingTextureType.None;
        }
        public static string GetSiblingTextureName(string rootName, SiblingTextureType type)
        {
            int index = (byte)type;
            // Values outside 1 to COUNT - 1 return the root unchanged. COUNT - 1 must not exceed
            // Suffixes.Length, or the lookup below runs off the array.
            if (index <= 0 || index >= (int)SiblingTextureType.COUNT)
                return rootName;
            return rootName + Suffixes[index - 1];
        }
    }
}
