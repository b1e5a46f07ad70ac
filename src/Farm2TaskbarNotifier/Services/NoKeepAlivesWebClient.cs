/*
 * A WebClient that turns off keep-alive on each HTTP request it builds, so every connection closes
 * after its response. Other request types pass through unchanged.
 */
using System;
using System.Net;

namespace Farm2TaskbarNotifier.Services
{
    public class NoKeepAlivesWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var req = base.GetWebRequest(address);
            if (req is HttpWebRequest)
                ((HttpWebRequest) req).KeepAlive = false;
            return req;
        }
    }
}
