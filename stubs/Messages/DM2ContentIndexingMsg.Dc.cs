// Stand-in for the product's DM2ContentIndexingMsg Download Center messages (package search responses, search engine, uploads).
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public partial class DomainInfo
    {
        public string hostName;
    }

    public partial class DM2ContentIndexingEngine
    {
        public int clientId;
        public string cIServerURL;
        public string context;
    }

    public partial class GDownloadCenterResultItems
    {
        public List<AppMsg.DCPackage> packages;
    }

    public partial class GDownloadCenterResultItemsV10
    {
        public List<AppMsg.DCPackageV10> packages;
    }

    public partial class CVDownloadCenterResp
    {
        public string enginename;
        public int currCIEngineType;
        public string queryId;
        public GProcessingInfo proccessingInfo;
        public GDownloadCenterResultItems searchResult;
        public FacetResults facetResults;
        public List<Error> errList;
    }

    public partial class CVDownloadCenterRespV10
    {
        public string enginename;
        public int currCIEngineType;
        public string queryId;
        public GProcessingInfo proccessingInfo;
        public GDownloadCenterResultItemsV10 searchResult;
        public FacetResults facetResults;
        public List<Error> errList;
    }
}
