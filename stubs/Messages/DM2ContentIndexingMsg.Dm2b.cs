// Stand-in for the product's DM2ContentIndexingMsg message classes: members of the async-task, compare, review-set analysis, download and saved-search messages.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public partial class AsyncTaskReq
    {
        public string taskId;
        public string taskType;
    }

    public partial class AsyncTaskResp
    {
        public string taskId;
        public string status;
        public int progress;
        public List<Error> errList;
    }

    public partial class PITCompareSearchReq
    {
        public CvEntitiesMsg.CVTimeRange timeRange1;
        public CvEntitiesMsg.CVTimeRange timeRange2;
    }

    public partial class AnalyzeDataReq
    {
        public string containerGuid;
        public string fieldName;
    }

    public partial class PostProcessDownloadReq
    {
        public string downloadId;
    }

    public partial class PostProcessDownloadResp
    {
        public string filePath;
    }

    public partial class SearchQuery
    {
        public string containerGuid;
    }
}

namespace CvEntitiesMsg
{
    public partial class CVTimeRange
    {
        public long fromTime;
        public long toTime;
    }
}

namespace DM2ContentIndexingMsg
{
    public enum SearchMode
    {
        REGULAR = 0,
        RAW = 1
    }

    public partial class CvAdvancedSearchGroup
    {
        public string rawQuery;
        public SearchMode modeOfQuerying;
    }

    public partial class GProcessingInfo
    {
        public string queryString;
    }

    public partial class CustodianAssetInfo
    {
        public List<CvEntitiesMsg.ClientEntity> galaxyEntity;
        public int totalCount;
    }
}
