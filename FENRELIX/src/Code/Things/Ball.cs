namespace FENRELIX.Code.Things
{
    /// <summary>
    /// The ball: the thing whose interaction attaches it to the unit that uses it. Get returns
    /// the first such thing in the world, or null.
    /// </summary>
    public static class Ball
    {
        public static bool IsBall(Thing thing)
        {
            return thing != null && !thing.IsDisposed && thing.Interaction != null && thing.Interaction.Data.AttachOnUse;
        }

        public static Thing Get()
        {
            foreach (Thing thing in World.s_activeThings.Values)
            {
                if (IsBall(thing)) return thing;
            }
            return null;
        }
    }
}
