namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// A value at a time on a one-axis path, with how to interpolate from it to the next point.
    /// </summary>
    public struct PathPoint
    {
        public enum Interpolation
        {
            Linear,
            Catmull,
        }

        public float Val;
        public float Time;
        public Interpolation Interp;

        public PathPoint(float value, float time, Interpolation interpolation)
        {
            Val = value;
            Time = time;
            Interp = interpolation;
        }
    }
}
