// Stand-in for com.pelvevel.biz.sea.SearchAndUpdateJobManager: the tagging job that links or unlinks tags on the documents a search matched.
using System.Collections.Generic;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using TMMsgMsg;

namespace com.pelvevel.biz.sea
{
    public partial class SearchAndUpdateJobManager
    {
        private readonly int userId;

        public SearchAndUpdateJobManager(int userId)
        {
            this.userId = userId;
        }

        public List<CIServer> SolrServers { get; set; }
        public string UserGuid { get; set; }
        public CommonMsg.OperationType TagOpType { get; set; }
        public int DestinationClientId { get; set; }
        public string Query { get; set; }
        public List<string> TagGuids { get; set; }

        /// <summary>The task whose only sub task carries the search-and-update options.</summary>
        public TaskInfo GetTask()
        {
            SearchAndUpdateReq options = new SearchAndUpdateReq { query = Query, userGuid = UserGuid, tagGuids = TagGuids, opType = TagOpType, solrServers = SolrServers };
            return new TaskInfo
            {
                taskInfo = new TaskInfoDetail
                {
                    subTasks = new List<SubTask> { new SubTask { options = new TaskOptions { adminOpts = new AdminOpts { analyticsRequestOption = new AnalyticsRequestOption { searchAndUpdateOptions = options } } } } }
                }
            };
        }

        /// <summary>Starts the tagging job on the destination client: a jobs row, which runs the update and records its outcome.</summary>
        public CreateTaskResp LauchJob()
        {
            JObject job = new JObject
            {
                ["jobType"] = "SearchAndUpdate",
                ["userId"] = userId,
                ["clientId"] = DestinationClientId,
                ["operation"] = TagOpType.ToString(),
                ["status"] = "Running"
            };
            int jobId = Store.Insert("jobs", job, "jobId");
            AnalyticsResponse resp = new global::com.pelvevel.biz.search.SearchImpl().DoSearchAndUpdate(GetTask().taskInfo.subTasks[0].options.adminOpts.analyticsRequestOption.searchAndUpdateOptions);
            lock (Store.Sync)
            {
                job["status"] = resp.errors.Count == 0 ? "Completed" : "Failed";
                job["numUpdated"] = resp.numUpdated;
            }
            return new CreateTaskResp { jobIds = new List<string> { jobId.ToString() } };
        }
    }
}
