namespace FENRELIX
{
    /// <summary>
    /// How a collision query tests a candidate: bounding boxes only, the query polygon as a circle,
    /// a point in a polygon, full polygons, or centre distances.
    /// </summary>
    public enum CollisionCheckType
    {
        Bounding,
        CirclePolygon,
        PointInPolygon,
        Polygon,
        CircleCircle,
    }
}
