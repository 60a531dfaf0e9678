namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// Save target path parts (container, directory, file) plus title, subtitle, detail and icon
    /// path.
    /// </summary>
    public struct SaveParams
    {
        public string Container;
        public string Directory;
        public string FileName;
        public string Title;
        public string SubTitle;
        public string Detail;
        public string IconPath;
    }
}
