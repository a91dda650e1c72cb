// Stand-in for GALLANIX.CloudWebServices.Security.ArchiverClient: data-source and archiving configuration of Datacube clients on the CommServe.
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace GALLANIX.CloudWebServices.Security
{
    public partial class ArchiverClient
    {
        /// <summary>The client's analytics schedule: a jobs row (AnalyticsSchedule) set, disabled or removed; run now adds a running crawl job row.</summary>
        public bool ConfigureAnalyticsSchedule(ref CvEntitiesMsg.ClientEntity client, int nmaClientId, string jobSchedule, bool disable, bool runJobNow, bool deleteSchedule, ref AppMsg.GenericResp status)
        {
            int clientId = client.clientId;
            if (!Store.Rows("clients").Any(c => (int?)c["clientId"] == clientId))
            {
                status = new AppMsg.GenericResp { errorCode = 1001, errorMessage = $"Client [{clientId}] not found" };
                return false;
            }
            lock (Store.Sync)
            {
                Store.Table("jobs").RemoveAll(j => (string)j["jobType"] == "AnalyticsSchedule" && (int?)j["clientId"] == clientId);
            }
            if (!deleteSchedule)
            {
                Store.Insert("jobs", new JObject { ["jobType"] = "AnalyticsSchedule", ["clientId"] = clientId, ["nmaClientId"] = nmaClientId, ["schedule"] = jobSchedule, ["disabled"] = disable, ["status"] = "Scheduled" }, "jobId");
            }
            if (runJobNow)
            {
                Store.Insert("jobs", new JObject { ["jobType"] = "DataSourceCrawl", ["clientId"] = clientId, ["status"] = "Running" }, "jobId");
            }
            status = new AppMsg.GenericResp();
            return true;
        }

        /// <summary>Configures a client for a data source: a subclients row for it on that client.</summary>
        public CVIMWSDataContract.ConfigureDataSourceResp ConfigureNewDataSource(CVIMWSDataContract.ConfigureDataSourceReq request, AppMsg.Associations associations)
        {
            int clientId = associations.entity[0].clientId;
            if (!Store.Rows("clients").Any(c => (int?)c["clientId"] == clientId))
            {
                throw new InvalidOperationException($"Client [{clientId}] not found");
            }
            int subclientId = Store.Insert("subclients", new JObject { ["clientId"] = clientId, ["datasourceName"] = request.dataSource.datasourceName }, "subclientId");
            return new CVIMWSDataContract.ConfigureDataSourceResp { subclientId = subclientId };
        }

        /// <summary>Marks the subclient as archiving; an unknown subclient is an error.</summary>
        public CVIMWSDataContract.SetArchivingPropertiesResp SetArchivingProperties(CVIMWSDataContract.SetArchivingPropertiesReq request, AppMsg.Associations associations)
        {
            JObject subclient = DM2WebDB.dmClient.Find(associations.entity[0].subclientId) ?? throw new InvalidOperationException($"Subclient [{associations.entity[0].subclientId}] not found");
            lock (Store.Sync)
            {
                subclient["archiving"] = true;
            }
            return new CVIMWSDataContract.SetArchivingPropertiesResp();
        }

        /// <summary>Removes the subclient's association with its index server (its cloudId); false when there is no such subclient.</summary>
        public bool ResetSubclientToCoreAssociation(int subClientId)
        {
            JObject subclient = DM2WebDB.dmClient.Find(subClientId);
            lock (Store.Sync)
            {
                subclient?.Remove("cloudId");
            }
            return subclient != null;
        }
    }
}
