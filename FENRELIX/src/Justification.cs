namespace FENRELIX
{
    /// <summary>
    /// Where a component's content sits horizontally relative to its location.
    /// </summary>
    public enum Justification
    {
        LEFT,
        CENTER,
        RIGHT,
    }
}
