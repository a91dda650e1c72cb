// Stand-in for DM2WebLib.HttpUtil: the DELETE call to another server.
using System.Net.Http;

namespace DM2WebLib
{
    public partial class HttpUtil
    {
        public static HttpResp HttpDelete(HttpReq req)
        {
            return Send(req, new HttpRequestMessage(HttpMethod.Delete, req.inputUrl));
        }
    }
}
