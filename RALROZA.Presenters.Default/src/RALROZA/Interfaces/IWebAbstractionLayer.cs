namespace RALROZA.Interfaces
{
    /// <summary>
    /// The web view of the host: receives serialized replies and pushes for the page and gives its
    /// native view element.
    /// </summary>
    public interface IWebAbstractionLayer
    {
        void SendResponse(object rawResponse);

        object GetViewElement();
    }
}
