// Stand-in for the native AppMgrCppSharp wrappers: XML requests to the CommServe and client network names.
using System;

namespace AppMgrCppSharp
{
    public partial class XMLHandlerCppSharp
    {
        public int handleXMLRequest(uint userId, uint localeId, uint messageType, ref string xml, ref string errMsg, string features)
        {
            return CommServeXml.Handle(userId, messageType, ref xml, ref errMsg);
        }
    }

    public partial class CVClientCppSharp
    {
        private readonly uint clientId;

        public CVClientCppSharp(uint clientId)
        {
            this.clientId = clientId;
        }

        /// <summary>The client's network host name from its clients row; 0 when found, 1 when the client is unknown.</summary>
        public int getNetworkHostnameMangled(ref string hostName)
        {
            Newtonsoft.Json.Linq.JObject client = CommServe.Store.Rows("clients").Find(r => (uint?)r["clientId"] == clientId);
            hostName = (string)client?["hostName"];
            return client == null ? 1 : 0;
        }
    }
}
