/*
 * Gives every request this WebClient creates a 30,000 millisecond timeout, so a call that gets no
 * response fails after thirty seconds.
 */
using System;
using System.Net;

namespace RALROZA.Communication
{
    /// <summary>
    ///     Class used for commincating with the local host.
    /// </summary>
    internal class ImpatientWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest w = base.GetWebRequest(uri);
            w.Timeout = 30000;
            return w;
        }
    }
}
