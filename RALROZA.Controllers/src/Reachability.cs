using System;
using System.Diagnostics;
using System.Net;
using RALROZA.Interfaces;
using RALROZA.Utility.Enums;

namespace RALROZA.Controllers
{
    public class Reachability
    {
        public string Url = string.Empty;

        private DateTime lastSuccess = DateTime.MinValue;

        public NetworkStatus InternetConnectionStatus()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            NetworkStatus status = NetworkStatus.ReachableViaWiFiNetwork;

            try
            {
                //Align with mobile rule…if last success
                //was in the last 3 secs return reachable wifi and
                //don't bother checking.
                if (DateTime.UtcNow - lastSuccess < new TimeSpan(0, 0, 3))
                {
                    Service.Log?.Info("InternetConnectionStatus: Last success was less than 3 seconds ago. " +
                                      "Returning ReachableViaWiFiNetwork.");
                    return NetworkStatus.ReachableViaWiFiNetwork;
                }

                //Attempt to download something from the Url.  We'll use the root of the Auth because if
                //it can be contacted, it should at least return an empty page.  HttpWebResponse objects don't
                //implement a using correctly...but in this instance, it's safe to dispose.
                using (WebDownload client = new WebDownload(10000))
                {
                    _ = client.DownloadData(Url);
                }

                lastSuccess = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                if (ex is WebException && ex as WebException is { Response: not null } we
                    && (we.Response as HttpWebResponse).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    return NetworkStatus.ProxyAuthenticationRequired;
                }

                status = NetworkStatus.NotReachable;

                Service.Log?.Error("Could not reach the internet URL at " + Url + " with message \"" + ex.Message + "\"");

                //this next line is *intended* because we don't want another call to attempt to repeat the
                //broken call and potentially timeout.  We want to exit the offline and try again on a
                //subsequent call.
                lastSuccess = DateTime.MinValue;
            }

            Service.Log?.Info($"Reached out to {Url} to check network status. It took " +
                              $"{stopWatch.ElapsedMilliseconds} ms to respond with value {status}.");

            return status;
        }
    }
}
