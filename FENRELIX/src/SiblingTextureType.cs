namespace FENRELIX
{
    /// <summary>
    /// Kind of a sibling texture, in the order of SiblingTextureData.Suffixes (value = index + 1).
    /// </summary>
    public enum SiblingTextureType : byte
    {
        None,
        Normal,
        Mask,
        Bink,
        COUNT
    }
}
