/*
 * WebClient that applies a per-request timeout in milliseconds, 20000 by default, by setting
 * Timeout on each WebRequest the base class creates.
 */
using System;
using System.Net;

namespace RALROZA.Controllers
{
    public class WebDownload : WebClient
    {
        public int Timeout { get; set; }

        public WebDownload() : this(20000) { }
        public WebDownload(int timeout) { Timeout = timeout; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = Timeout;
            }

            return request;
        }
    }
}
