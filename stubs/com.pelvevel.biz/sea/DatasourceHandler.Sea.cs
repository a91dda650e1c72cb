// Stand-in for com.pelvevel.biz.sea.DatasourceHandler: data sources of the data-cube engine (the store's datasources table) and searches of their index.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using GenericEntityResponse = AppMsg.GenericEntityResponse;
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
                : Store.Rows("handlers").FirstOrDefault(h => SeaStore.Int(h, "datasourceId") == datasourceId && string.Equals((string)h["handlerName"], handler, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(handler) && handlerRow == null)
            {
                return new Error { errorCode = SeaStore.NotFound, errLogMessage = $"Handler [{handler}] not found for data source [{datasourceId}]" };
            }
            if (handlerRow != null)
            {
                string result = null;
                error = new DCubeSearch().getInstance(DCubeSearch.DCubeSearchType.Handler).PerformSearch(userId, SeaStore.Int(handlerRow, "handlerId"), handler, query, request, ref result);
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
            return PerformSearch(userId, SeaStore.Int(audit, "datasourceId"), null, string.Empty, request, out response);
        }

        public void GetCvEntityFromAuditDS(int datasourceId, out string clientId, out string subclientId)
        {
            JObject datasource = SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault();
            clientId = SeaStore.Str(datasource, "clientId");
            subclientId = SeaStore.Str(datasource, "subclientId");
        }

        /// <summary>The audit core (the AUDIT data source) of a client and subclient, and the URL of its search server.</summary>
        public AuditCoreDetails GetAuditCoreDetails(int userId, string clientId, string subclientId)
        {
            JObject audit = AuditDatasource(clientId, subclientId);
            if (audit == null)
            {
                return new AuditCoreDetails();
            }
            int cloudId = SeaStore.Int(audit, "cloudId");
            string url = SeaStore.Servers(new[] { cloudId }).FirstOrDefault()?.cIServerURL;
            return new AuditCoreDetails
            {
                auditServerInfo = new AuditServerInfo { cloudId = cloudId, auditCoreName = SeaStore.Str(audit, "coreName"), auditURL = url == null ? null : url.TrimEnd('/') + "/solr/" + SeaStore.Str(audit, "coreName") }
            };
        }

        private static JObject AuditDatasource(string clientId, string subclientId)
        {
            return Store.Rows("datasources").FirstOrDefault(d => SeaStore.Str(d, "datasourceType") == SEDSType.AUDIT.ToString() && SeaStore.Str(d, "clientId") == clientId && SeaStore.Str(d, "subclientId") == subclientId);
        }

        private static Error Check(int userId, JObject datasource, int datasourceId)
        {
            if (datasource == null)
            {
                return new Error { errorCode = SeaStore.NotFound, errLogMessage = $"Data source [{datasourceId}] not found" };
            }
            return SeaStore.CanUse(userId, datasource) ? null : new Error { errorCode = SeaStore.Forbidden, errLogMessage = $"User has no access to data source [{datasourceId}]" };
        }

        /// <summary>Adds the data source (owned by the user, its core named after it) and has its client configured through the Datacube event.</summary>
        public GetCollectionsResp CreateDatasource(CreateDataSourceReq request, int userId)
        {
            SEDataSource ds = request.dataSource;
            if (string.IsNullOrWhiteSpace(ds?.datasourceName))
            {
                return new GetCollectionsResp { error = SeaStore.Fail(SeaStore.BadInput, "Data source name is empty") };
            }
            if (isDataSourceNameExists(userId, ds.datasourceName).errorCode != 0)
            {
                return new GetCollectionsResp { error = SeaStore.Fail(SeaStore.Exists, $"Data source [{ds.datasourceName}] already exists") };
            }
            if (ds.clientId > 0)
            {
                global::com.pelvevel.biz.Ediscovery.ConfigureNewDataSourceEventArgs configure = new global::com.pelvevel.biz.Ediscovery.ConfigureNewDataSourceEventArgs
                {
                    Request = new CVIMWSDataContract.ConfigureDataSourceReq { dataSource = new CVIMWSDataContract.DataSource { client = new CvEntitiesMsg.ClientEntity { clientId = ds.clientId }, datasourceName = ds.datasourceName } }
                };
                if (!SeaStore.Raise(configure))
                {
                    return new GetCollectionsResp { error = SeaStore.Fail(SeaStore.BadInput, "Data source client could not be configured: " + configure.ErrorMsg) };
                }
                ds.subclientId = configure.Response.subclientId;
            }
            ds.ownerId = userId;
            ds.status = "Created";
            JObject row = JObject.FromObject(ds);
            int id = Store.Insert("datasources", row, "datasourceId");
            lock (Store.Sync)
            {
                row["coreId"] = id;
                row["coreName"] = ds.coreName ?? ds.datasourceName + "_" + id;
            }
            if (request.connection != null)
            {
                request.connection.connectionId = UpdateConnection(request.connection, userId).connections[0].connectionId;
                lock (Store.Sync)
                {
                    row["connectionId"] = request.connection.connectionId;
                }
            }
            return GetDataSources(userId, id, 0, 0, 0, false, false, false);
        }

        /// <summary>The data sources the user may use, grouped by core; one, a core's or a type's when given.</summary>
        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int datasourceType, int summary, bool retrieveOnlyIfHandlerExists, bool ignoreFedSearch, bool isEdit)
        {
            List<SEDataSource> list = Usable(userId).Where(d => (datasourceId <= 0 || SeaStore.Int(d, "datasourceId") == datasourceId) && (coreId <= 0 || SeaStore.Int(d, "coreId") == coreId)
                    && (datasourceType <= 0 || (int)ParseDataSourceType(SeaStore.Str(d, "datasourceType")) == datasourceType)
                    && (!retrieveOnlyIfHandlerExists || Store.Rows("handlers").Any(h => SeaStore.Int(h, "datasourceId") == SeaStore.Int(d, "datasourceId"))))
                .Select(d => d.ToObject<SEDataSource>()).ToList();
            return new GetCollectionsResp
            {
                collections = list.GroupBy(d => d.coreId).Select(g => new SECollectionInfo { coreId = g.Key, coreName = g.First().coreName, cloudId = g.First().cloudId, datasources = g.ToList() }).ToList()
            };
        }

        public DataSourceBasicInfo GetDataSourcesBasicInfo(int userId, int datasourceId, int coreId, SEDSType type, int cloudId, bool retrieveSolrUrl, DCubeCapability capability, bool retrieveOnlyIfHandlersExist)
        {
            DataSourceBasicInfo info = new DataSourceBasicInfo();
            foreach (SEDataSource ds in GetDataSources(userId, datasourceId, coreId, (int)type, 0, retrieveOnlyIfHandlersExist, false, false).collections.SelectMany(c => c.datasources).Where(d => cloudId <= 0 || d.cloudId == cloudId))
            {
                SEDataSource basic = new SEDataSource { datasourceId = ds.datasourceId, datasourceName = ds.datasourceName, datasourceType = ds.datasourceType, coreId = ds.coreId, coreName = ds.coreName, cloudId = ds.cloudId };
                string url = retrieveSolrUrl ? SeaStore.Servers(new[] { ds.cloudId }).FirstOrDefault()?.cIServerURL : null;
                if (url != null)
                {
                    basic.properties.Add(new SEProperty { propertyName = "solrUrl", propertyValue = url.TrimEnd('/') + "/solr/" + ds.coreName });
                }
                info.dataSources.Add(basic);
            }
            return info;
        }

        public static SEDSType ParseDataSourceType(string type)
        {
            return Enum.TryParse(type, true, out SEDSType parsed) ? parsed : SEDSType.None;
        }

        /// <summary>The data source on the cloud whose property has that value; 0 when there is none.</summary>
        public int GetDataSourceByCloudId(int cloudId, string propName, string propValue)
        {
            return Store.Rows("datasources").Where(d => SeaStore.Int(d, "cloudId") == cloudId && d.ToObject<SEDataSource>().properties.Any(p => p.propertyName == propName && p.propertyValue == propValue))
                .Select(d => SeaStore.Int(d, "datasourceId")).FirstOrDefault();
        }

        /// <summary>Error 0 when no data source has the name; an error naming it otherwise.</summary>
        public Error isDataSourceNameExists(int userId, string datasourceName)
        {
            bool exists = Store.Rows("datasources").Any(d => string.Equals(SeaStore.Str(d, "datasourceName"), datasourceName, StringComparison.OrdinalIgnoreCase));
            return exists ? SeaStore.Fail(SeaStore.Exists, $"Data source [{datasourceName}] already exists") : new Error();
        }

        /// <summary>The application of a data-source type (apptypes row of that name): its type and default properties.</summary>
        public SEDataSource GetApplicationDetails(string datasourceType)
        {
            SEDSType type = ParseDataSourceType(datasourceType);
            JObject app = Store.Rows("apptypes").FirstOrDefault(a => string.Equals(SeaStore.Str(a, "datasourceType"), type.ToString(), StringComparison.OrdinalIgnoreCase));
            return app == null ? null : new SEDataSource { datasourceType = type, datasourceName = SeaStore.Str(app, "name"), properties = app["properties"]?.ToObject<List<SEProperty>>() ?? new List<SEProperty>() };
        }

        /// <summary>Stores the data source's schedule and sets it on its client through the Datacube event (the schedule's job row).</summary>
        public GetCollectionsResp UpdateSchedule(int userId, SEDataSource request)
        {
            JObject row = Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == request.datasourceId);
            if (row == null)
            {
                return new GetCollectionsResp { error = SeaStore.Fail(SeaStore.NotFound, $"Data source [{request.datasourceId}] not found") };
            }
            global::com.pelvevel.biz.Ediscovery.ConfigureAnalyticsScheduleEventArgs schedule = new global::com.pelvevel.biz.Ediscovery.ConfigureAnalyticsScheduleEventArgs
            {
                DsClient = new CvEntitiesMsg.ClientEntity { clientId = SeaStore.Int(row, "clientId") },
                NMAClientId = SeaStore.Int(row, "clientId"),
                JobSchedule = request.schedule,
                DeleteSchedule = string.IsNullOrEmpty(request.schedule)
            };
            if (!SeaStore.Raise(schedule))
            {
                return new GetCollectionsResp { error = SeaStore.Fail(SeaStore.BadInput, "Schedule could not be set: " + schedule.ErrorMsg) };
            }
            lock (Store.Sync)
            {
                row["schedule"] = request.schedule;
            }
            return GetDataSources(userId, request.datasourceId, 0, 0, 0, false, false, false);
        }

        public DataSourceHistoryResp GetDataSourceHistory(int userId, int datasourceId)
        {
            return new DataSourceHistoryResp { jobs = Jobs(datasourceId).Select(j => j.ToObject<SEJob>()).ToList() };
        }

        /// <summary>Removes the data source with its handlers and documents; a running job stops it unless forced.</summary>
        public Error DeleteDatasource(int userId, int datasourceId, bool forceDelete = false)
        {
            JObject row = Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == datasourceId);
            if (row == null)
            {
                return SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found");
            }
            if (!forceDelete && Jobs(datasourceId).Any(j => (string)j["status"] == "Running"))
            {
                return SeaStore.Fail(SeaStore.Busy, $"Data source [{datasourceId}] has a running job");
            }
            if (SeaStore.Int(row, "subclientId") > 0)
            {
                SeaStore.Raise(new global::com.pelvevel.biz.Ediscovery.ResetSubclientToCoreAssociationEventArgs { SubClientId = SeaStore.Int(row, "subclientId") });
            }
            lock (Store.Sync)
            {
                Store.Table("datasources").Remove(row);
                Store.Table("handlers").RemoveAll(h => SeaStore.Int(h, "datasourceId") == datasourceId);
                Store.Table(IndexServer.Table).RemoveAll(d => SeaStore.Int(d, "SourceId") == datasourceId);
            }
            return new Error();
        }

        /// <summary>Removes the data source's documents that the query matches (all of them when deleting by data source).</summary>
        public Error DeleteDatasourceData(int userId, int datasourceId, string deleteQuery, bool deleteByDataSourceId)
        {
            Error error = Check(userId, SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault(), datasourceId);
            if (error != null)
            {
                return error;
            }
            if (!deleteByDataSourceId && string.IsNullOrWhiteSpace(deleteQuery))
            {
                return SeaStore.Fail(SeaStore.BadInput, "Delete query is empty");
            }
            int removed;
            lock (Store.Sync)
            {
                removed = Store.Table(IndexServer.Table).RemoveAll(d => SeaStore.Int(d, "SourceId") == datasourceId && (deleteByDataSourceId || DataCube.Matches(deleteQuery, d)));
            }
            return new Error { errLogMessage = removed.ToString() };
        }

        /// <summary>Adds (id 0) or changes a connection of the user (connections rows).</summary>
        public GetConnectionPropertyResp UpdateConnection(SEConnectionProperty request, int userId)
        {
            JObject row = JObject.FromObject(request);
            row["ownerId"] = userId;
            if (request.connectionId <= 0)
            {
                request.connectionId = Store.Insert("connections", row, "connectionId");
            }
            else
            {
                lock (Store.Sync)
                {
                    List<JObject> rows = Store.Table("connections");
                    int index = rows.FindIndex(c => SeaStore.Int(c, "connectionId") == request.connectionId && SeaStore.Int(c, "ownerId") == userId);
                    if (index < 0)
                    {
                        return new GetConnectionPropertyResp { error = SeaStore.Fail(SeaStore.NotFound, $"Connection [{request.connectionId}] not found") };
                    }
                    rows[index] = row;
                }
            }
            return new GetConnectionPropertyResp { connections = new List<SEConnectionProperty> { request } };
        }

        /// <summary>The user's connections; the one of that id when given.</summary>
        public GetConnectionPropertyResp Getconnections(int userId, int connectionId)
        {
            return new GetConnectionPropertyResp
            {
                connections = Store.Rows("connections").Where(c => SeaStore.Int(c, "ownerId") == userId && (connectionId <= 0 || SeaStore.Int(c, "connectionId") == connectionId)).Select(c => c.ToObject<SEConnectionProperty>()).ToList()
            };
        }

        /// <summary>Starts a crawl job (a jobs row) of the data source, or stops the job.</summary>
        public SEJobResp JobOperation(int userId, int datasourceId, bool isJobStop, int jobId, string jobOp, JobRequestParams jobRequestParams = null)
        {
            JObject ds = Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == datasourceId);
            if (ds == null)
            {
                return new SEJobResp { error = SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found") };
            }
            JObject job;
            if (isJobStop)
            {
                job = Jobs(datasourceId).LastOrDefault(j => (jobId <= 0 || SeaStore.Int(j, "jobId") == jobId) && (string)j["status"] == "Running");
                if (job == null)
                {
                    return new SEJobResp { error = SeaStore.Fail(SeaStore.NotFound, $"No running job [{jobId}] of data source [{datasourceId}]") };
                }
                lock (Store.Sync)
                {
                    job["status"] = "Killed";
                    job["endTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
            }
            else
            {
                job = new JObject
                {
                    ["jobType"] = "DataSourceCrawl",
                    ["datasourceId"] = datasourceId,
                    ["operation"] = jobOp ?? jobRequestParams?.crawlType ?? DCubeCrawlType.FULL.ToString(),
                    ["status"] = "Running",
                    ["startTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                };
                Store.Insert("jobs", job, "jobId");
            }
            return new SEJobResp { job = job.ToObject<SEJob>(), status = (string)job["status"] };
        }

        /// <summary>The job of that id (the data source's last one without it) and the data source's status.</summary>
        public SEJobResp GetStatus(int userId, int datasourceId, string jobId)
        {
            JObject ds = Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == datasourceId);
            if (ds == null)
            {
                return new SEJobResp { error = SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found") };
            }
            JObject job = Jobs(datasourceId).LastOrDefault(j => string.IsNullOrEmpty(jobId) || SeaStore.Str(j, "jobId") == jobId);
            return new SEJobResp { job = job?.ToObject<SEJob>(), status = SeaStore.Str(ds, "status"), pushCounter = SeaStore.Int(ds, "pushCounter") };
        }

        /// <summary>Sets the data source's status from JSON {"status": ...}; 10551 for bad input, 10627 for an unknown data source.</summary>
        public Error SetStatus(int datasourceId, int userId, string status)
        {
            JObject ds = Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == datasourceId);
            if (ds == null)
            {
                return SeaStore.Fail(SeaStore.UnknownDatasource, $"Data source [{datasourceId}] not found");
            }
            string value;
            try
            {
                value = (string)JObject.Parse(status)["status"];
            }
            catch (JsonException)
            {
                value = null;
            }
            if (string.IsNullOrEmpty(value))
            {
                return SeaStore.Fail(SeaStore.BadInput, "Status is missing");
            }
            lock (Store.Sync)
            {
                ds["status"] = value;
            }
            return new Error();
        }

        /// <summary>The number of documents pushed into the data source (error 0 carries it).</summary>
        public Error GetPushCounter(int userId, int datasourceId)
        {
            JObject ds = Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == datasourceId);
            return ds == null ? SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found") : new Error { errLogMessage = SeaStore.Int(ds, "pushCounter").ToString() };
        }

        /// <summary>The folder files of the data source are uploaded to ("DCubeUploadFolder" setting, one folder per cloud and data source).</summary>
        public SEGetUploadInfoResp GetUploadInfoPath(int userId, int cloudId, int datasourceId, bool parentFolder)
        {
            JObject ds = Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == datasourceId && SeaStore.Int(d, "cloudId") == cloudId);
            if (ds == null)
            {
                return new SEGetUploadInfoResp { error = SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found on cloud [{cloudId}]") };
            }
            string root = System.IO.Path.Combine(Store.Setting("DCubeUploadFolder") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dcube-uploads"), cloudId.ToString());
            return new SEGetUploadInfoResp { uploadPath = parentFolder ? root : System.IO.Path.Combine(root, datasourceId.ToString()) };
        }

        public SESearchViewGenericResp GetHandlerByHandlerName(int userId, int datasourceId, string handlerName)
        {
            JObject handler = Store.Rows("handlers").FirstOrDefault(h => SeaStore.Int(h, "datasourceId") == datasourceId && string.Equals(SeaStore.Str(h, "handlerName"), handlerName, StringComparison.OrdinalIgnoreCase));
            if (handler == null || !SeaStore.CanUse(userId, SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault()))
            {
                return new SESearchViewGenericResp { error = SeaStore.Fail(SeaStore.NotFound, $"Handler [{handlerName}] not found") };
            }
            return new SESearchViewGenericResp { handler = handler.ToObject<SearchHandlerInfo>() };
        }

        /// <summary>The handlers a report view runs on.</summary>
        public List<int> GetReportHandlers(int reportId)
        {
            JObject view = Store.Rows("searchviews").FirstOrDefault(v => SeaStore.Int(v, "viewId") == reportId && SeaStore.Str(v, "viewType") == "Report");
            return view?["handlerIds"]?.Values<int>().ToList() ?? new List<int>();
        }

        public List<GenericEntityResponse> SharingCVApp(int userId, UpdateSecurityAssociationRequest request)
        {
            return Share(userId, "CVAPP", request);
        }

        public List<GenericEntityResponse> SharingDataSource(int userId, UpdateSecurityAssociationRequest request)
        {
            return Share(userId, "SE_DATASOURCE", request);
        }

        public List<GenericEntityResponse> SharingHandler(int userId, UpdateSecurityAssociationRequest request)
        {
            return Share(userId, "SE_HANDLER", request);
        }

        public List<GenericEntityResponse> SharingReport(int userId, UpdateSecurityAssociationRequest request)
        {
            return Share(userId, "SE_REPORT", request);
        }

        /// <summary>Adds or removes the permission rows of the associations on the entity; only a user who may use the data source, handler or report view may share it.</summary>
        private static List<GenericEntityResponse> Share(int userId, string entityType, UpdateSecurityAssociationRequest request)
        {
            GenericEntityResponse resp = new GenericEntityResponse { entityId = request.entityId, entityType = entityType };
            if ((entityType == "SE_DATASOURCE" && !SeaStore.CanUse(userId, SeaStore.Rows("datasources", "datasourceId", request.entityId).FirstOrDefault()))
                || (entityType == "SE_HANDLER" && !SeaStore.CanUseHandler(userId, SeaStore.Rows("handlers", "handlerId", request.entityId).FirstOrDefault()))
                || (entityType == "SE_REPORT" && !SeaStore.CanUseView(userId, SeaStore.Rows("searchviews", "viewId", request.entityId).FirstOrDefault(v => SeaStore.Str(v, "viewType") == "Report"))))
            {
                resp.errorCode = SeaStore.Forbidden;
                resp.errorString = $"User may not share {entityType} [{request.entityId}]";
                return new List<GenericEntityResponse> { resp };
            }
            DM2WebDB.UserDirectory.SetPermissions(entityType, request.entityId, request.associations);
            return new List<GenericEntityResponse> { resp };
        }

        /// <summary>One entity (id &gt; 0) or all, the disabled ones only when asked, of one entity mode when given.</summary>
        public EntityDetailsResp GetEntity(int userId, int entityId, bool getDisabled = false, int entityMode = 0)
        {
            List<EntityDetails> entities = Store.Rows("entities").Where(e => (entityId <= 0 || SeaStore.Int(e, "entityId") == entityId)
                && (getDisabled || (bool?)e["enabled"] != false) && (entityMode <= 0 || SeaStore.Int(e, "entityMode") == entityMode)).Select(e => e.ToObject<EntityDetails>()).ToList();
            return new EntityDetailsResp { entityDetails = entities, err = entityId > 0 && entities.Count == 0 ? SeaStore.Fail(ENTITY_NOT_FOUND, $"Entity [{entityId}] not found.") : null };
        }

        /// <summary>The enabled entities grouped by their sensitivity (high, medium, low).</summary>
        public EntitiesBySensitivity GetEntitiesBySensitivity()
        {
            List<EntityDetails> entities = GetEntity(0, 0, false, 0).entityDetails;
            Func<string, List<EntityDetails>> of = level => entities.Where(e => string.Equals(e.sensitivity, level, StringComparison.OrdinalIgnoreCase)).ToList();
            return new EntitiesBySensitivity { high = of("high"), medium = of("medium"), low = of("low") };
        }

        public SEMathAnalyticsResp CreateMathAnalyticsJob(int userId, AnalyticsJobRequest request)
        {
            if (Usable(userId).All(d => SeaStore.Int(d, "datasourceId") != request.datasourceId))
            {
                return new SEMathAnalyticsResp { error = SeaStore.Fail(SeaStore.NotFound, $"Data source [{request.datasourceId}] not found") };
            }
            JObject row = JObject.FromObject(request);
            row["status"] = "Configured";
            request.jobId = Store.Insert("analyticsjobs", row, "jobId");
            return AnalyticsJobs(userId, request.datasourceId, request.jobId.ToString());
        }

        public SEMathAnalyticsResp EditMathAnalyticsJob(int userId, AnalyticsJobRequest request)
        {
            SEMathAnalyticsResp resp = AnalyticsJobs(userId, request.datasourceId, request.jobId.ToString());
            if (resp.error == null)
            {
                lock (Store.Sync)
                {
                    JObject row = Store.Table("analyticsjobs").First(j => SeaStore.Int(j, "jobId") == request.jobId);
                    row["jobName"] = request.jobName ?? (string)row["jobName"];
                    row["config"] = request.config ?? (string)row["config"];
                }
            }
            return resp.error == null ? AnalyticsJobs(userId, request.datasourceId, request.jobId.ToString()) : resp;
        }

        public SEMathAnalyticsResp DeleteMathAnalyticsJob(int userId, int datasourceId, string jobId)
        {
            SEMathAnalyticsResp resp = AnalyticsJobs(userId, datasourceId, jobId);
            if (resp.error == null)
            {
                lock (Store.Sync)
                {
                    Store.Table("analyticsjobs").RemoveAll(j => SeaStore.Str(j, "jobId") == jobId);
                }
            }
            return resp;
        }

        public SEMathAnalyticsResp GetMathAnalyticsJobConfig(int userId, int datasourceId, string jobId)
        {
            return AnalyticsJobs(userId, datasourceId, jobId);
        }

        public SEMathAnalyticsResp GetMathAnalyticsJobDetails(int userId, int datasourceId)
        {
            return AnalyticsJobs(userId, datasourceId, null);
        }

        public SEMathAnalyticsResp GetMathAnalyticsJobStatus(int userId, int datasourceId, string jobId)
        {
            SEMathAnalyticsResp resp = AnalyticsJobs(userId, datasourceId, jobId);
            resp.status = resp.error == null ? (string)Store.Rows("analyticsjobs").First(j => SeaStore.Str(j, "jobId") == jobId)["status"] : null;
            return resp;
        }

        /// <summary>Runs the analytics job: a jobs row on the CommServe, and the job's status Running.</summary>
        public SEMathAnalyticsResp StartMathAnalyticsJob(int userId, int datasourceId, string jobId)
        {
            SEMathAnalyticsResp resp = AnalyticsJobs(userId, datasourceId, jobId);
            if (resp.error == null)
            {
                Store.Insert("jobs", new JObject { ["jobType"] = "MathAnalytics", ["datasourceId"] = datasourceId, ["analyticsJobId"] = int.Parse(jobId), ["status"] = "Running" }, "jobId");
                lock (Store.Sync)
                {
                    Store.Table("analyticsjobs").First(j => SeaStore.Str(j, "jobId") == jobId)["status"] = "Running";
                }
                resp.status = "Running";
            }
            return resp;
        }

        /// <summary>The data source's analytics jobs (the one of that id when given), when the user may use the data source.</summary>
        private static SEMathAnalyticsResp AnalyticsJobs(int userId, int datasourceId, string jobId)
        {
            if (Usable(userId).All(d => SeaStore.Int(d, "datasourceId") != datasourceId))
            {
                return new SEMathAnalyticsResp { error = SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found") };
            }
            List<AnalyticsJobRequest> jobs = Store.Rows("analyticsjobs").Where(j => SeaStore.Int(j, "datasourceId") == datasourceId && (jobId == null || SeaStore.Str(j, "jobId") == jobId))
                .Select(j => j.ToObject<AnalyticsJobRequest>()).ToList();
            return jobId != null && jobs.Count == 0 ? new SEMathAnalyticsResp { error = SeaStore.Fail(SeaStore.NotFound, $"Analytics job [{jobId}] not found") } : new SEMathAnalyticsResp { jobs = jobs };
        }

        private static List<JObject> Usable(int userId)
        {
            return Store.Rows("datasources").Where(d => SeaStore.CanUse(userId, d)).ToList();
        }

        private static List<JObject> Jobs(int datasourceId)
        {
            return Store.Rows("jobs").Where(j => SeaStore.Int(j, "datasourceId") == datasourceId).ToList();
        }
    }
}
