namespace FENRELIX.Code.Network
{
    /// <summary>
    /// A game event the server sends to its clients to replicate, e.g. a unit using a thing. The ids
    /// are thing ids.
    /// </summary>
    public class Event
    {
        public EventType EventType;
        public int UserId;
        public int UsedId;
    }
}
