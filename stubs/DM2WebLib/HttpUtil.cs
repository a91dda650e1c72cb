// Stand-in for DM2WebLib.HttpUtil: plain HTTP calls to other servers (the URLs come from the caller, from the store or settings).
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace DM2WebLib
{
    public partial class HttpUtil
    {
        public class HttpReq
        {
            public string inputUrl;
            public string contentType;
            public string clientName;
            public string bodyData;
            public int timeOut;
            public NameValueCollection urlParams;
            public NameValueCollection headerParams;
            public NetworkClientType networkClientType;
            public bool logResp;
            public bool logReq;
            public bool supressExceptionStack;
        }

        public class HttpResp
        {
            public HttpStatusCode statusCode;
            public string responseString;
            public string exceptionStr;
        }

        public static int GetDefaultPingTimeOut
        {
            get { return 30000; }
        }

        public static string CombineUrl(string baseUrl, string relative)
        {
            return (baseUrl ?? string.Empty).TrimEnd('/') + "/" + (relative ?? string.Empty).TrimStart('/');
        }

        public static HttpResp HttpGet(HttpReq req)
        {
            string query = req.urlParams == null || req.urlParams.Count == 0 ? string.Empty
                : (req.inputUrl.Contains('?') ? "&" : "?") + string.Join("&", req.urlParams.AllKeys.Select(k => Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(req.urlParams[k] ?? string.Empty)));
            return Send(req, new HttpRequestMessage(HttpMethod.Get, req.inputUrl + query));
        }

        public static HttpResp HttpPostCollection(HttpReq req)
        {
            FormUrlEncodedContent content = new FormUrlEncodedContent((req.urlParams?.AllKeys ?? new string[0])
                .Select(k => new System.Collections.Generic.KeyValuePair<string, string>(k, req.urlParams[k])));
            return Send(req, new HttpRequestMessage(HttpMethod.Post, req.inputUrl) { Content = content });
        }

        public static HttpResp HttpPostString(HttpReq req)
        {
            StringContent content = new StringContent(req.bodyData ?? string.Empty, Encoding.UTF8, req.contentType ?? "application/xml");
            return Send(req, new HttpRequestMessage(HttpMethod.Post, req.inputUrl) { Content = content });
        }

        public static bool PingCheck(HttpReq req)
        {
            return HttpGet(req).statusCode == HttpStatusCode.OK;
        }

        private static HttpResp Send(HttpReq req, HttpRequestMessage message)
        {
            HttpResp resp = new HttpResp();
            try
            {
                foreach (string key in req.headerParams?.AllKeys ?? new string[0])
                {
                    message.Headers.TryAddWithoutValidation(key, req.headerParams[key]);
                }
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(req.timeOut > 0 ? req.timeOut : GetDefaultPingTimeOut) })
                using (HttpResponseMessage response = client.SendAsync(message).GetAwaiter().GetResult())
                {
                    resp.statusCode = response.StatusCode;
                    resp.responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                resp.statusCode = HttpStatusCode.ServiceUnavailable;
                resp.exceptionStr = req.supressExceptionStack ? ex.Message : ex.ToString();
            }
            return resp;
        }
    }
}
