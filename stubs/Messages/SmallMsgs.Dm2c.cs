// Stand-in for the product's WebReportMsg classes: search-server information and CommCell profiles.
using System.Collections.Generic;

namespace WebReportMsg
{
    public partial class GetSearchServerInfoReq
    {
        public int cloudId;
    }

    public partial class GetSearchServerInfoResp
    {
        public List<SearchServerInfo> searchServers;
    }

    public partial class SearchServerInfo
    {
        public int cloudID;
        public int clientId;
        public string engineName;
        public string cIServerURL;
    }

    public partial class CommcellProfileReq
    {
        public string opType;
        public CommcellProfile profile;
    }

    public partial class CommcellProfileResp
    {
        public int errorCode;
        public string errorMessage;
        public List<CommcellProfile> profiles;
    }

    public partial class CommcellProfile
    {
        public int commcellId;
        public string commcellName;
        public string profileName;
        public string description;
    }
}
