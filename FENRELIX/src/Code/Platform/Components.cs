/*
 * Declares two enums: the launcher kinds the game can start from, and the platforms it can run
 * under.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers.Serialization;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Platform
{
    public enum PlatformLauncher
    {
        Exe,
        Store,
        StoreInvalid,
    }

    public enum Platform
    {
        Steam,
        Diesel,
        Rail,
        Origin,
        Default,
    }
}
