/*
 * Implements ISocketConnector by serializing each response and handing the result to the web
 * abstraction layer.
 */
using RALROZA.Controllers;
using RALROZA.Interfaces;

namespace Controllers.Utilities
{
    public class WALSocketConnector : ISocketConnector
    {
        private IWebAbstractionLayer WebView;
        private IRequestSerializer Serializer;

        public WALSocketConnector(IWebAbstractionLayer webView, IRequestSerializer serializer)
        {
            this.WebView = webView;
            this.Serializer = serializer;
        }

        public WALSocketConnector() { }

        public bool Send(ISocketResponse response)
        {
            // Needs the two-argument constructor. With the parameterless one, both fields stay
            // null.
            this.WebView.SendResponse(this.Serializer.SerializeResponse(response, true));
            return true;
        }
    }
}
