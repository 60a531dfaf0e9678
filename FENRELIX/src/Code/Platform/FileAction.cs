/*
 * Callback that works on a stream; IPlatformSaveDevice.Save and Load each take one.
 */
using System.IO;

namespace FENRELIX.Code.Platform
{
    public delegate void FileAction(Stream stream);
}
