namespace RALROZA.Interfaces
{
    /// <summary>
    /// Delivers socket pushes to the client. Send returns false when it could not deliver, so the
    /// socket queues the response for the client to pull later.
    /// </summary>
    public interface ISocketConnector
    {
        bool Send(ISocketResponse response);
    }
}
