namespace FENRELIX
{
    /// <summary>
    /// Marker for the struct values stored in an entity's components. ComponentData&lt;T&gt; keeps
    /// one array of T per chunk; values are copied in and out by value.
    /// </summary>
    public interface IComponentValue
    {
    }
}
