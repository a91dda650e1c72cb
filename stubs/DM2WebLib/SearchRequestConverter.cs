// Stand-in for DM2WebLib.SearchRequestConverter: builds a search request from a keyword, user, paging and browse filters.
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace DM2WebLib
{
    public partial class SearchRequestConverter
    {
        private readonly CVSearchReq request;

        public SearchRequestConverter(string keyword, SiteMode mode, string user, int startIndex, int pageSize)
        {
            request = new CVSearchReq();
            request.mode = mode;
            request.userInformation = new UserInfo { userName = user };
            request.advSearchGrp = new CvAdvancedSearchGroup
            {
                cvSearchKeyword = new CVSearchKeyword { keyword = keyword },
                commonFilter = new List<CVSearchGroup>()
            };
            request.searchProcessingInfo = new SearchProcessingInfo
            {
                resultOffset = startIndex,
                pageSize = pageSize,
                queryParams = new List<SearchParameters>()
            };
        }

        /// <summary>Only the items of the client in the folder or below it.</summary>
        public void AddFilePath(string client, string path)
        {
            List<FieldValue> filters = new List<FieldValue> { Field("CLIENTNAME", client) };
            if (!string.IsNullOrEmpty(path))
            {
                string folder = path.TrimEnd('/', '\\');
                FieldValue folders = Field("FOLDER", folder, folder + "\\*", folder + "/*");
                folders.intraFieldOp = IRBooleanOperator.OR;
                filters.Add(folders);
            }
            AddGroup(filters);
        }

        /// <summary>Only the mails of the client.</summary>
        public void AddSearchAllEmailsForClient(string client)
        {
            AddGroup(new List<FieldValue> { Field("CLIENTNAME", client), Field("DATA_TYPE", EmailDataType) });
        }

        public void AddQueryParameters(Dictionary<string, string> queryParams)
        {
            foreach (KeyValuePair<string, string> param in queryParams)
            {
                request.searchProcessingInfo.queryParams.Add(new SearchParameters { param = param.Key, value = param.Value });
            }
        }

        public CVSearchReq getNewRequest()
        {
            return request;
        }

        /// <summary>The index's DATA_TYPE of a mail item.</summary>
        private const string EmailDataType = "2";

        private void AddGroup(List<FieldValue> filters)
        {
            request.advSearchGrp.commonFilter.Add(new CVSearchGroup
            {
                filter = new CVSearchFilter { interFilterOP = IRBooleanOperator.eCVBinaryBooleanOperator_And, filters = filters }
            });
        }

        private static FieldValue Field(string field, params string[] values)
        {
            return new FieldValue { field = field, fieldValues = new Value { values = new List<string>(values) } };
        }
    }
}
