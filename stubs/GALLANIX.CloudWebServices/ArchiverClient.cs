// Stand-in for GALLANIX.CloudWebServices.Security.ArchiverClient: data-source and archiving configuration of Datacube clients on the CommServe.
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace GALLANIX.CloudWebServices.Security
{
    public partial class ArchiverClient
    {
        public bool ConfigureAnalyticsSchedule(ref CvEntitiesMsg.ClientEntity client, int nmaClientId, string jobSchedule, bool disable, bool runJobNow, bool deleteSchedule, ref AppMsg.GenericResp status)
        {
            throw new NotImplementedException();
        }

        public CVIMWSDataContract.ConfigureDataSourceResp ConfigureNewDataSource(CVIMWSDataContract.ConfigureDataSourceReq request, AppMsg.Associations associations)
        {
            throw new NotImplementedException();
        }

        /// <summary>Stores the archiving rule on the associated subclients (their archivingProperties).</summary>
        public CVIMWSDataContract.SetArchivingPropertiesResp SetArchivingProperties(CVIMWSDataContract.SetArchivingPropertiesReq request, AppMsg.Associations associations)
        {
            foreach (CvEntitiesMsg.GenericEntity entity in associations.entity)
            {
                JObject subclient = DM2WebDB.dmClient.Find(entity.subclientId) ?? throw new ArgumentException("Subclient [" + entity.subclientId + "] not found");
                lock (Store.Sync)
                {
                    subclient["archivingProperties"] = new JObject { ["adHocRules"] = request.archivingDataSource.adHocRules };
                }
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
