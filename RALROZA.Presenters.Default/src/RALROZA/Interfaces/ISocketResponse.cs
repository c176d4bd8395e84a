namespace RALROZA.Interfaces
{
    /// <summary>
    /// A response pushed through a socket; KeepAlive tells the client whether more messages follow.
    /// </summary>
    public interface ISocketResponse : IResponse
    {
        bool KeepAlive { get; set; }
    }
}
