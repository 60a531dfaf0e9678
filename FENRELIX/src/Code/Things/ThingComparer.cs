namespace FENRELIX.Code.Things
{
    /// <summary>
    /// Orders things for drawing: by sort score, then by id so equal scores keep a stable order.
    /// </summary>
    public static class ThingComparer
    {
        public static int DefaultCompare(Thing a, Thing b)
        {
            if (ReferenceEquals(a, b)) return 0;
            a.UpdateSortScore();
            b.UpdateSortScore();
            int result = a.SortScore.Value.CompareTo(b.SortScore.Value);
            return result != 0 ? result : a.Id.CompareTo(b.Id);
        }
    }
}
