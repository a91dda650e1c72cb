// Stand-in for com.pelvevel.biz.sea.DatasourceHandler: data sources of the data-cube engine (the store's datasources table) and searches of their index.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        public partial class AuditServerInfo
        {
            public int cloudId;
            public string auditCoreName;
            public string auditURL;
        }

        public partial class AuditCoreDetails
        {
            public AuditServerInfo auditServerInfo;
        }

        /// <summary>Searches the data source's documents, through its handler of that name when one is given.</summary>
        public Error PerformSearch(int userId, int datasourceId, string handler, string query, DCubeSearchRequest request, out string response)
        {
            response = null;
            JObject datasource = SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault();
            Error error = Check(userId, datasource, datasourceId);
            if (error != null)
            {
                return error;
            }
            JObject handlerRow = string.IsNullOrEmpty(handler) ? null
                : Store.Rows("handlers").FirstOrDefault(h => (int?)h["datasourceId"] == datasourceId && string.Equals((string)h["handlerName"], handler, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(handler) && handlerRow == null)
            {
                return new Error { errorCode = SeaStore.NotFound, errLogMessage = $"Handler [{handler}] not found for data source [{datasourceId}]" };
            }
            if (handlerRow != null)
            {
                string result = null;
                error = new DCubeSearch().getInstance(DCubeSearch.DCubeSearchType.Handler).PerformSearch(userId, (int)handlerRow["handlerId"], handler, query, request, ref result);
                response = result;
                return error;
            }
            List<KeyValuePair<string, string>> prms = DataCube.ParseQuery(query);
            prms.AddRange((request?.searchParams ?? new List<NameValuePair>()).Select(p => new KeyValuePair<string, string>(p.key, p.value)));
            prms.Add(new KeyValuePair<string, string>("fq", "SourceId:" + datasourceId));
            response = DataCube.Select(Store.Rows(IndexServer.Table), prms).ToString(Formatting.None);
            return null;
        }

        /// <summary>Luke-style description of the data source's index: document count and, per field (those of fl when given), its type and how many documents hold it.</summary>
        public Error PerformLukeHandler(int userId, int datasourceId, string query, out string response)
        {
            response = null;
            JObject datasource = SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault();
            Error error = Check(userId, datasource, datasourceId);
            if (error != null)
            {
                return error;
            }
            List<KeyValuePair<string, string>> prms = DataCube.ParseQuery(query);
            List<string> fl = DataCube.Get(prms, "fl")?.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            List<JObject> docs = DataCube.Match(Store.Rows(IndexServer.Table), new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("fq", "SourceId:" + datasourceId) });
            JObject fields = new JObject();
            foreach (IGrouping<string, JProperty> field in docs.SelectMany(d => d.Properties()).GroupBy(p => p.Name).Where(g => fl == null || fl.Contains(g.Key)))
            {
                JToken sample = field.First().Value is JArray a ? a.FirstOrDefault() : field.First().Value;
                string type = sample?.Type == JTokenType.Integer ? "plong" : sample?.Type == JTokenType.Float ? "pdouble" : sample?.Type == JTokenType.Date ? "pdate" : sample?.Type == JTokenType.Boolean ? "boolean" : "string";
                fields[field.Key] = new JObject { ["type"] = type, ["multiValued"] = field.Any(p => p.Value is JArray), ["docs"] = field.Count() };
            }
            response = new JObject
            {
                ["responseHeader"] = new JObject { ["status"] = 0, ["QTime"] = 0 },
                ["index"] = new JObject { ["numDocs"] = docs.Count, ["maxDoc"] = docs.Count },
                ["fields"] = fields
            }.ToString(Formatting.None);
            return null;
        }

        /// <summary>Searches the audit core of the data source's client and subclient.</summary>
        public Error PopulateAuditCoreDetails(int userId, int datasourceId, DCubeSearchRequest request, out string response)
        {
            response = null;
            GetCvEntityFromAuditDS(datasourceId, out string clientId, out string subclientId);
            JObject audit = AuditDatasource(clientId, subclientId);
            if (audit == null)
            {
                return new Error { errorCode = SeaStore.NotFound, errLogMessage = $"No audit core for data source [{datasourceId}]" };
            }
            return PerformSearch(userId, (int)audit["datasourceId"], null, string.Empty, request, out response);
        }

        public void GetCvEntityFromAuditDS(int datasourceId, out string clientId, out string subclientId)
        {
            JObject datasource = SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault();
            clientId = (string)datasource?["clientId"];
            subclientId = (string)datasource?["subclientId"];
        }

        /// <summary>The audit core (the AUDIT data source) of a client and subclient, and the URL of its search server.</summary>
        public AuditCoreDetails GetAuditCoreDetails(int userId, string clientId, string subclientId)
        {
            JObject audit = AuditDatasource(clientId, subclientId);
            if (audit == null)
            {
                return new AuditCoreDetails();
            }
            int cloudId = (int?)audit["cloudId"] ?? 0;
            string url = SeaStore.Servers(new[] { cloudId }).FirstOrDefault()?.cIServerURL;
            return new AuditCoreDetails
            {
                auditServerInfo = new AuditServerInfo { cloudId = cloudId, auditCoreName = (string)audit["coreName"], auditURL = url == null ? null : url.TrimEnd('/') + "/solr/" + (string)audit["coreName"] }
            };
        }

        private static JObject AuditDatasource(string clientId, string subclientId)
        {
            return Store.Rows("datasources").FirstOrDefault(d => (string)d["datasourceType"] == SEDSType.AUDIT.ToString() && (string)d["clientId"] == clientId && (string)d["subclientId"] == subclientId);
        }

        private static Error Check(int userId, JObject datasource, int datasourceId)
        {
            if (datasource == null)
            {
                return new Error { errorCode = SeaStore.NotFound, errLogMessage = $"Data source [{datasourceId}] not found" };
            }
            return SeaStore.CanUse(userId, datasource) ? null : new Error { errorCode = SeaStore.Forbidden, errLogMessage = $"User has no access to data source [{datasourceId}]" };
        }
   
        public GetCollectionsResp CreateDatasource(CreateDataSourceReq request, int userId)
        {
            throw new NotImplementedException();
        }

        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int datasourceType, int summary, bool retrieveOnlyIfHandlerExists, bool ignoreFedSearch, bool isEdit)
        {
            throw new NotImplementedException();
        }

        public DataSourceBasicInfo GetDataSourcesBasicInfo(int userId, int datasourceId, int coreId, SEDSType type, int cloudId, bool retrieveSolrUrl, DCubeCapability capability, bool retrieveOnlyIfHandlersExist)
        {
            throw new NotImplementedException();
        }

        public static SEDSType ParseDataSourceType(string type)
        {
            throw new NotImplementedException();
        }

        public int GetDataSourceByCloudId(int cloudId, string propName, string propValue)
        {
            throw new NotImplementedException();
        }

        public Error isDataSourceNameExists(int userId, string datasourceName)
        {
            throw new NotImplementedException();
        }

        public SEDataSource GetApplicationDetails(string datasourceType)
        {
            throw new NotImplementedException();
        }

        public GetCollectionsResp UpdateSchedule(int userId, SEDataSource request)
        {
            throw new NotImplementedException();
        }

        public DataSourceHistoryResp GetDataSourceHistory(int userId, int datasourceId)
        {
            throw new NotImplementedException();
        }

        public Error DeleteDatasource(int userId, int datasourceId, bool forceDelete = false)
        {
            throw new NotImplementedException();
        }

        public Error DeleteDatasourceData(int userId, int datasourceId, string deleteQuery, bool deleteByDataSourceId)
        {
            throw new NotImplementedException();
        }

        public GetConnectionPropertyResp UpdateConnection(SEConnectionProperty request, int userId)
        {
            throw new NotImplementedException();
        }

        public GetConnectionPropertyResp Getconnections(int userId, int connectionId)
        {
            throw new NotImplementedException();
        }

        public SEJobResp JobOperation(int userId, int datasourceId, bool isJobStop, int jobId, string jobOp, JobRequestParams jobRequestParams = null)
        {
            throw new NotImplementedException();
        }

        public SEJobResp GetStatus(int userId, int datasourceId, string jobId)
        {
            throw new NotImplementedException();
        }

        public Error SetStatus(int datasourceId, int userId, string status)
        {
            throw new NotImplementedException();
        }

        public Error GetPushCounter(int userId, int datasourceId)
        {
            throw new NotImplementedException();
        }

        public SEGetUploadInfoResp GetUploadInfoPath(int userId, int cloudId, int datasourceId, bool parentFolder)
        {
            throw new NotImplementedException();
        }

        public SESearchViewGenericResp GetHandlerByHandlerName(int userId, int datasourceId, string handlerName)
        {
            throw new NotImplementedException();
        }

        public List<int> GetReportHandlers(int reportId)
        {
            throw new NotImplementedException();
        }

        public List<GenericEntityResponse> SharingCVApp(int userId, UpdateSecurityAssociationRequest request)
        {
            throw new NotImplementedException();
        }

        public List<GenericEntityResponse> SharingDataSource(int userId, UpdateSecurityAssociationRequest request)
        {
            throw new NotImplementedException();
        }

        public List<GenericEntityResponse> SharingHandler(int userId, UpdateSecurityAssociationRequest request)
        {
            throw new NotImplementedException();
        }

        public List<GenericEntityResponse> SharingReport(int userId, UpdateSecurityAssociationRequest request)
        {
            throw new NotImplementedException();
        }


        public EntityDetailsResp GetEntity(int userId, int entityId, bool getDisabled = false, int entityMode = 0)
        {
            throw new NotImplementedException();
        }

        public EntitiesBySensitivity GetEntitiesBySensitivity()
        {
            throw new NotImplementedException();
        }

        public SEMathAnalyticsResp CreateMathAnalyticsJob(int userId, AnalyticsJobRequest request)
        {
            throw new NotImplementedException();
        }

        public SEMathAnalyticsResp EditMathAnalyticsJob(int userId, AnalyticsJobRequest request)
        {
            throw new NotImplementedException();
        }

        public SEMathAnalyticsResp DeleteMathAnalyticsJob(int userId, int datasourceId, string jobId)
        {
            throw new NotImplementedException();
        }

        public SEMathAnalyticsResp GetMathAnalyticsJobConfig(int userId, int datasourceId, string jobId)
        {
            throw new NotImplementedException();
        }

        public SEMathAnalyticsResp GetMathAnalyticsJobDetails(int userId, int datasourceId)
        {
            throw new NotImplementedException();
        }

        public SEMathAnalyticsResp GetMathAnalyticsJobStatus(int userId, int datasourceId, string jobId)
        {
            throw new NotImplementedException();
        }

        public SEMathAnalyticsResp StartMathAnalyticsJob(int userId, int datasourceId, string jobId)
        {
            throw new NotImplementedException();
        }
    }
}
