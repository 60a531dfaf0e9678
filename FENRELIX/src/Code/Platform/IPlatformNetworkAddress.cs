namespace FENRELIX.Code.Platform
{
    /// <summary>
    /// A peer's address on the platform's network. Implementations compare and hash by the address
    /// they wrap, so addresses can key dictionaries of connections.
    /// </summary>
    public interface IPlatformNetworkAddress
    {
    }
}
