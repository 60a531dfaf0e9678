using Microsoft.Xna.Framework;

namespace FENRELIX
{
    /// <summary>
    /// A circle for collision tests against polygons.
    /// </summary>
    public struct Circle
    {
        public Vector2 Center;
        public float Radius;

        public Circle(Vector2 center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }
}
