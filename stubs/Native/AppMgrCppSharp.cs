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

        public int getNetworkHostnameMangled(ref string hostName)
        {
            hostName = (string)System.Linq.Enumerable.FirstOrDefault(CommServe.Store.Rows("clients"), c => (uint)c["clientId"] == clientId)?["hostName"];
            return hostName == null ? 1 : 0;
        }
    }
}
