using FENRELIX.Code.Platform;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// An error to show the player (ScreenManager.AddError): ErrorCode is the text id of its
    /// title and description; the rest says what failed.
    /// </summary>
    public class ErrorInfo
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string Container { get; set; }
        public string FileName { get; set; }
        public IPlatformSaveDevice SaveDevice { get; set; }
    }
}
