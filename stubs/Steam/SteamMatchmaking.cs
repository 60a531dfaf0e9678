// Stand-in for the Steam lobby and matchmaking service: Steam is not running, so there are no
// lobbies to find or join.
namespace FENRELIX.Code.Platform
{
    public sealed class SteamMatchmaking : PlatformMatchmaking
    {
    }
}
