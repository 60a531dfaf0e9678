namespace FENRELIX.Code.Helpers
{
    /// <summary>
    /// Queries whether a named asset is loaded and whether loading is possible.
    /// </summary>
    public interface IAssetLoadHelper
    {
        bool IsAssetLoaded(string assetName);
        bool canLoad();
    }
}
