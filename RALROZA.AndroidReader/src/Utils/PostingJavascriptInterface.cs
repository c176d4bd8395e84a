/*
 * Export and JavascriptInterface expose Post to page JavaScript; each message is passed unchanged
 * to the owning layer's PostMessage.
 */
using Android.Webkit;
using Java.Interop;
using Java.Lang;

namespace RALROZA.AndroidReader.Src.Utils;

internal class PostingJavascriptInterface : Java.Lang.Object
{
    WebAbstractionLayer Layer;

    public PostingJavascriptInterface(WebAbstractionLayer layer)
    {
        Layer = layer;
    }

    [Export]
    [JavascriptInterface]
    public void Post(string message)
    {
        Layer.PostMessage(message);
    }
}
