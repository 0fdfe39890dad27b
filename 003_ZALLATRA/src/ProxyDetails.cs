/*
 * Builds proxy settings for WebSocket and HTTP clients from the RPA configuration that
 * ZALLATRAAutomation holds, reading it again on every access through the conf property.
 * GetInstance returns one lazily created shared instance. When no configuration is loaded, the
 * getters return null and IsProxyConfigured returns false. SetProxyInWebsocket applies either the
 * configured proxy or the system default proxy for the service URL. CreateHttpClientInstance
 * returns an HttpClient with the configured proxy, optional organisation headers and a two-minute
 * timeout.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ZALLATRA
{
    class ProxyDetails
    {
        private static ProxyDetails proxyInstance;
        /// <summary>
        /// Re-read on every access, so later calls see a newly loaded configuration without
        /// recreating this object.
        /// </summary>
        RPA_Config conf
        {
            get { return ZALLATRAAutomation.GetInstance().GetRPAConfig(); }
        }

        public static ProxyDetails GetInstance()
        {
            // Created on the first call; every later call returns that same object.
            if (proxyInstance == null) { proxyInstance = new ProxyDetails(); }
            return proxyInstance;
        }
        public bool IsProxyConfigured() => conf?.proxyConfigured ?? false;

        public string GetProxyServer() => conf?.proxyServer;
        public string GetProxyPort() => conf?.proxyPort;
        public string GetProxyUsername() => conf?.proxyUsername;
        public string GetProxyPassword() => conf?.proxyPassword;
        public void SetProxyInWebsocket(WebSocketSharp.WebSocket wsclient)
        {
            if (conf?.proxyConfigured ?? false)
            {
                var proxyaddr = conf.proxyServer.Contains("http://") ? conf.proxyServer + ":" + conf.proxyPort : "http://" + conf.proxyServer + ":" + conf.proxyPort;
                wsclient.SetProxy(proxyaddr, conf.proxyUsername, conf.proxyPassword);
            }
            else
            {
                // With no proxy configured, the system default proxy for the service URL is used.
                // Without a loaded configuration there is no service URL, so the proxy is left as is.
                if (conf == null)
                    return;
                var url = new System.Uri(conf.https_url);
                // GetProxy returns the URL itself when no system proxy applies to it, so equal
                // URIs lead to the empty address below.
                var pUrl = System.Net.WebRequest.DefaultWebProxy.GetProxy(url);
                if (pUrl.AbsoluteUri != url.AbsoluteUri)
                    wsclient.SetProxy(pUrl.AbsoluteUri, null, null);
                else
                    wsclient.SetProxy(string.Empty, null, null);
            }
            return;
        }

        public HttpClient CreateHttpClientInstance(bool addheaders = true)
        {
            HttpClient client;
            if (conf?.proxyConfigured ?? false)
            {
                // This address is only server and port joined by a colon; no scheme is added on
                // this path.
                var proxyaddr = conf.proxyServer + ":" + conf.proxyPort;
                HttpClientHandler handler = new HttpClientHandler()
                {
                    Proxy = new System.Net.WebProxy(proxyaddr)
                    {
                        Credentials = new System.Net.NetworkCredential(conf.proxyUsername, conf.proxyPassword),
                    },
                    UseProxy = true,
                };
                client = new HttpClient(handler);
            }
            else
                client = new HttpClient();

            if (addheaders)
            {
                var automation = ZALLATRAAutomation.GetInstance();
                // nonUserOrgToken carries zsoid as Base64 of its UTF-8 bytes, while scope carries
                // zsoid unchanged.
                client.DefaultRequestHeaders.Add("nonUserOrgToken", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(automation.httpReqConfig.zsoid)));
                client.DefaultRequestHeaders.Add("scope", automation.httpReqConfig.zsoid);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            }
            // 120 * 1000 ms is two minutes.
            client.Timeout = System.TimeSpan.FromMilliseconds(120 * 1000);
            return client;
        }
    }
}
