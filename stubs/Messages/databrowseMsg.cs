// Stand-in for the product's databrowseMsg message classes (browse requests and responses, facet statistics).
using System.Collections.Generic;

namespace databrowseMsg
{
    public enum BrowseErrorCode
    {
        none = 0,
        generalError = 1,
        indexnotexist = 2,
        indexnotsearchable = 3,
        invalidquerygroup = 4,
        indexaccessdenied = 5
    }

    public partial class BrowseRequest
    {
        public List<BrowsePath> paths;
    }

    public partial class BrowsePath
    {
        public string path;
    }

    public partial class BrowseResponseList
    {
        public List<BrowseResponse> browseResponses;
    }

    public partial class BrowseResponse
    {
        public BrowseResult browseResult;
        public List<BrowseError> messages;
    }

    public partial class BrowseResult
    {
        public long totalItemsFound;
        public List<BrowseData> dataResultSet;
    }

    public partial class BrowseData
    {
        public string name;
        public string path;
    }

    public partial class BrowseError
    {
        public BrowseErrorCode errorCode;
        public string errorMessage;
    }

    public partial class FacetRequests
    {
        public List<StatsInfo> statsRequest;
    }

    public partial class StatsInfo
    {
        public string statsField;
        public List<string> responseFields;
        public Stats statistics;
        public List<StatsGroup> statsGroup;
        public List<StatsDateParameter> dateParameter;
        public List<StatsRangeParameter> rangeParameter;
        public List<StatsStringParameter> stringParameter;
    }

    public partial class StatsGroup
    {
        public string groupName;
        public int offset;
        public int count;
        public List<GroupItem> groupItem;
    }

    public partial class GroupItem
    {
        public string groupItemName;
        public Stats statistics;
    }

    public partial class Stats
    {
        public long count;
        public double sum;
    }

    public partial class StatsDateParameter
    {
        public string displayName;
        public long startUnixDate;
        public Stats statistics;
        public List<StatsGroup> statsGroup;
    }

    public partial class StatsRangeParameter
    {
        public string displayName;
        public string start;
        public Stats statistics;
        public List<StatsGroup> statsGroup;
    }

    public partial class StatsStringParameter
    {
        public string displayName;
        public string name;
        public Stats statistics;
        public List<StatsGroup> statsGroup;
    }
}
