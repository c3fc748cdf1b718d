using System;
using System.Collections;

namespace Phantom
{
    /// <summary>
    /// Asks the balancer which services serve this client version. The balancer's address is
    /// the setting BALANCER_URL (an environment variable), by default this machine. It answers
    /// {"result":"OK","servicesUrl":"http://..."} or {"result":"NO_SERVER_FOUND"} (the client is
    /// too old); any other outcome is CONNECTION_FAILED.
    /// </summary>
    public static class BalancerService
    {
        public const string BALANCER_URL_SETTING = "BALANCER_URL";
        public const string DEFAULT_BALANCER_URL = "http://127.0.0.1:8787/api/balancer";

        public static void GetServicesUrl(string clientVersion, Action<BalancerServiceResult, string> callback)
        {
            PhantomRequest request = new PhantomRequest(GetBalancerUrl(), PhantomMethods.POST, (req, res) =>
            {
                Hashtable reply = res.StatusCode == 0 ? null : MiniJsonExtensions.hashtableFromJson(res.DataAsText);
                BalancerServiceResult result;

                if (reply == null || reply["result"] == null ||
                    !Enum.TryParse(reply["result"].ToString(), true, out result) || !Enum.IsDefined(typeof(BalancerServiceResult), result))
                {
                    callback(BalancerServiceResult.CONNECTION_FAILED, null);
                }
                else if (result == BalancerServiceResult.OK)
                {
                    string servicesUrl = reply["servicesUrl"] as string;
                    callback(string.IsNullOrEmpty(servicesUrl) ? BalancerServiceResult.CONNECTION_FAILED : BalancerServiceResult.OK, servicesUrl);
                }
                else
                {
                    callback(result, null);
                }
            });

            request.AddField("version", clientVersion);
            request.Send();
        }

        private static string GetBalancerUrl()
        {
            string url = Environment.GetEnvironmentVariable(BALANCER_URL_SETTING);
            return string.IsNullOrEmpty(url) ? DEFAULT_BALANCER_URL : url;
        }
    }
}
