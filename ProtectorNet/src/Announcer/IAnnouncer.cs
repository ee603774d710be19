namespace ProtectorNet.Announcer
{
    /// <summary>
    /// The service that broadcasts the server's address (UDP announce packets).
    /// </summary>
    public interface IAnnouncer
    {
    }
}
