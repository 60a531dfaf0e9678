/*
 * Compares DrawLayer values with == and hashes each one as its int cast, and supplies one shared
 * comparer instance through Default, which creates it on first access.
 */
namespace FENRELIX.Code.Things
{
using System.Collections.Generic;

public class DrawLayerEqualityComparer : IEqualityComparer<DrawLayer>
{
    private static DrawLayerEqualityComparer defaultInstance;
    
	public static DrawLayerEqualityComparer Default {
		get {
			if (defaultInstance == null) defaultInstance = new DrawLayerEqualityComparer ();
			return defaultInstance;
		}
	}

    public bool Equals(DrawLayer x, DrawLayer y)
    {
        return x == y;
    }

    public int GetHashCode(DrawLayer obj)
    {
        return (int)obj;
    }
}
} // namespace
