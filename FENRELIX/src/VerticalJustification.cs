namespace FENRELIX
{
    /// <summary>
    /// Where a text's lines sit vertically relative to its location.
    /// </summary>
    public enum VerticalJustification
    {
        TOP,
        CENTER,
        BOTTOM,
    }
}
