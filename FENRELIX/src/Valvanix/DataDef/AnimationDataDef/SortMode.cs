/*
 * Sorting choices for AnimationDataDef.SortMode; Sorted is an alias that shares Isometric's value,
 * zero.
 */
namespace Valvanix.DataDef.AnimationDataDef
{
    public enum SortMode
    {
        Isometric,
        FromParent,
        Id,
        Secondary,
        PerspectiveY,
        Sorted = Isometric
    }
}
