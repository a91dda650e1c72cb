// Stand-in for com.pelvevel.biz.sea.DatasourceStatusSync: brings the status of data sources up to date with their last crawl job.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceStatusSync
    {
        public GenericResp StatusSyncForUserDatasource(int userId)
        {
            int synced = Sync(Store.Rows("datasources").Where(d => SeaStore.CanUse(userId, d)));
            return new GenericResp { errList = new List<Error>(), genericRespObject = synced.ToString() };
        }

        public System.Net.HttpStatusCode StatusSync()
        {
            Sync(Store.Rows("datasources"));
            return System.Net.HttpStatusCode.OK;
        }

        /// <summary>Each data source takes the status of its last crawl job; returns how many changed.</summary>
        private static int Sync(IEnumerable<JObject> sources)
        {
            List<JObject> jobs = Store.Rows("jobs").Where(j => (string)j["jobType"] == "DataSourceCrawl").ToList();
            int changed = 0;
            lock (Store.Sync)
            {
                foreach (JObject ds in sources)
                {
                    string status = (string)jobs.LastOrDefault(j => SeaStore.Int(j, "datasourceId") == SeaStore.Int(ds, "datasourceId"))?["status"];
                    if (status != null && status != SeaStore.Str(ds, "status"))
                    {
                        ds["status"] = status;
                        changed++;
                    }
                }
            }
            return changed;
        }
    }
}
