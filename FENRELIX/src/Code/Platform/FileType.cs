namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Data is read as an ordinary file; Package is part of a multi-file package read in large
    /// asynchronous blocks.
    /// </summary>
    public enum FileType
    {
        Data,
        Package,
    }
}
