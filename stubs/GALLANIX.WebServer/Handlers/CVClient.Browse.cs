// Stand-in for the CommServe client and subclient handlers' calls that archiving makes (CVClient, CVSubclient).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient
    {
        /// <summary>Checks that the client to be set up for indexing exists; its row.</summary>
        public object ProcessEntityForIndexingSetup(DM2ContentIndexingMsg.EdiscoveryArchiveReq request)
        {
            return CommServe.Store.Rows("clients").FirstOrDefault(c => (int)c["clientId"] == request.clientId)
                ?? throw new ArgumentException("Client [" + request.clientId + "] not found");
        }

        /// <summary>The backup sets (backupsets rows) of the associated clients and agents.</summary>
        public AppMsg.GetBackupsetPropertiesResponse GetBackupsetList(AppMsg.GetBackupsetPropertiesRequest request)
        {
            List<CvEntitiesMsg.GenericEntity> entities = request?.association?.entity ?? new List<CvEntitiesMsg.GenericEntity>();
            return new AppMsg.GetBackupsetPropertiesResponse
            {
                backupsetProperties = CommServe.Store.Rows("backupsets")
                    .Where(b => entities.Any(e => e.clientId == (int)b["clientId"] && (e.applicationId == 0 || e.applicationId == (int?)b["applicationId"])))
                    .Select(b => new AppMsg.BackupSetInfo
                    {
                        backupSetEntity = b.ToObject<CvEntitiesMsg.BackupSetEntity>(),
                        commonBackupSet = new AppMsg.CommonBackupSetProps { isArchivingEnabled = (bool?)b["isArchivingEnabled"] ?? false }
                    }).ToList()
            };
        }
    }

    public partial class CVSubclient
    {
        /// <summary>Creates the subclient in its backup set (a subclients row); archiving rules are handed to the archiver through the Datacube event.</summary>
        public AppMsg.CreateSubClientResponse CreateSubclient(AppMsg.CreateSubClientRequest request)
        {
            CvEntitiesMsg.SubClientEntity entity = request?.subClientProperties?.subClientEntity;
            Newtonsoft.Json.Linq.JObject backupset = CommServe.Store.Rows("backupsets").FirstOrDefault(b => (int)b["backupsetId"] == (entity?.backupsetId ?? 0));
            if (backupset == null || string.IsNullOrEmpty(entity.subclientName))
            {
                return new AppMsg.CreateSubClientResponse { response = new AppMsg.ResponseInfo { errorCode = 1, errorString = "No backup set [" + entity?.backupsetId + "] or subclient name" } };
            }
            Newtonsoft.Json.Linq.JObject row = Newtonsoft.Json.Linq.JObject.FromObject(new
            {
                clientId = (int)backupset["clientId"], applicationId = (int?)backupset["applicationId"] ?? 0, backupsetId = entity.backupsetId, subclientName = entity.subclientName,
                planId = request.subClientProperties.planEntity?.planId ?? 0, content = request.subClientProperties.content
            });
            int subclientId = CommServe.Store.Insert("subclients", row, "subclientId");
            SetRules(subclientId, request.subClientProperties.fsSubClientProp?.diskCleanupRules);
            return new AppMsg.CreateSubClientResponse { response = new AppMsg.ResponseInfo { errorCode = 0, entity = new CvEntitiesMsg.GenericEntity { subclientId = subclientId, backupsetId = entity.backupsetId } } };
        }

        public AppMsg.GetSubClientPropertiesResponse GetSubclientProperties(AppMsg.Associations association, int userId, int localeId)
        {
            List<int> ids = association?.entity?.Select(e => e.subclientId).ToList() ?? new List<int>();
            return new AppMsg.GetSubClientPropertiesResponse
            {
                subClientProperties = CommServe.Store.Rows("subclients").Where(s => ids.Contains((int)s["subclientId"])).Select(s => new AppMsg.SubClientInfo
                {
                    subClientEntity = new CvEntitiesMsg.SubClientEntity { subclientId = (int)s["subclientId"], subclientName = (string)s["subclientName"] },
                    content = s["content"]?.ToObject<List<AppMsg.SubClientContents>>()
                }).ToList()
            };
        }

        /// <summary>Sets the subclient's plan, content and the archiving rules given (values left unset keep theirs).</summary>
        public AppMsg.UpdateSubClientPropertiesResponse SetSubclientProperties(AppMsg.UpdateSubClientPropertiesRequest request, int userId, int localeId)
        {
            int subclientId = request?.subClientProperties?.subClientEntity?.subclientId ?? 0;
            Newtonsoft.Json.Linq.JObject row = DM2WebDB.dmClient.Find(subclientId);
            if (row == null)
            {
                return new AppMsg.UpdateSubClientPropertiesResponse { response = new List<AppMsg.ResponseInfo> { new AppMsg.ResponseInfo { errorCode = 1, errorString = "Subclient [" + subclientId + "] not found" } } };
            }
            lock (CommServe.Store.Sync)
            {
                if (request.subClientProperties.planEntity != null)
                {
                    row["planId"] = request.subClientProperties.planEntity.planId;
                }
                if (request.subClientProperties.content != null)
                {
                    row["content"] = Newtonsoft.Json.Linq.JArray.FromObject(request.subClientProperties.content);
                }
            }
            SetRules(subclientId, request.subClientProperties.fsSubClientProp?.diskCleanupRules);
            return new AppMsg.UpdateSubClientPropertiesResponse { response = new List<AppMsg.ResponseInfo> { new AppMsg.ResponseInfo { errorCode = 0 } } };
        }

        private static void SetRules(int subclientId, AppMsg.RulesInformation rules)
        {
            if (rules == null)
            {
                return;
            }
            lock (CommServe.Store.Sync)
            {
                Newtonsoft.Json.Linq.JObject row = DM2WebDB.dmClient.Find(subclientId);
                Newtonsoft.Json.Linq.JObject stored = (Newtonsoft.Json.Linq.JObject)(row["diskCleanupRules"] ?? (row["diskCleanupRules"] = new Newtonsoft.Json.Linq.JObject()));
                foreach (Newtonsoft.Json.Linq.JProperty rule in Newtonsoft.Json.Linq.JObject.FromObject(rules).Properties().Where(p => p.Value.Type != Newtonsoft.Json.Linq.JTokenType.Null && p.Value.ToString() != "0" && p.Value.ToString() != "False"))
                {
                    stored[rule.Name] = rule.Value;
                }
            }
            if (rules.enableArchivingWithRules)
            {
                com.pelvevel.biz.Ediscovery.StaticEventUtilities.DcubeEventHandler?.Invoke(null, new com.pelvevel.biz.Ediscovery.SetArchivingPropertiesEventArgs
                {
                    Request = new CVIMWSDataContract.SetArchivingPropertiesReq
                    {
                        archivingDataSource = new CVIMWSDataContract.ArchivingDataSource { subclientInfo = new CVIMWSDataContract.SubclientInfo { subclientId = subclientId }, adHocRules = rules.adHocRules }
                    }
                });
            }
        }
    }
}
