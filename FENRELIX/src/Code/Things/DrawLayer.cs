/*
 * Draw layers; COUNT, last at 12, equals the number of layers before it, so it can size per-layer
 * arrays.
 */
namespace FENRELIX.Code.Things
{
    public enum DrawLayer
    {
        BACKGROUND,
        BACKGROUND_HIGH,
        SUBTERRAIN,
        TERRAIN,
        DECAL,
        DECAL_HIGH,
        GROUND,
        FLYING,
        OVERLAY,
        SUBTITLES,
        CUSTOM,
        UNKNOWN,
        COUNT,
    }
}
