// Stand-in for com.pelvevel.biz.Ediscovery.EDiscoverySvc: data sources (the store's datasources rows), crawls, inventories, asset browse and archiving rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using AppMsg;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using GenericResp = AppMsg.GenericResp;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EDiscoverySvc
    {
        public GetCollectionsResp CreateEDiscoveryDatasource(ClientDatasource request)
        {
            SEDataSource source = request?.datasource;
            if (string.IsNullOrWhiteSpace(source?.datasourceName) || !Store.Rows("clients").Any(c => (int)c["clientId"] == request.clientId))
            {
                HttpStatusCode = HttpStatusCode.BadRequest;
                throw new ArgumentException("A data source needs a name and an existing client");
            }
            JObject row;
            lock (Store.Sync)
            {
                if (Store.Table("datasources").Any(d => (int?)d["clientId"] == request.clientId && (string)d["datasourceName"] == source.datasourceName))
                {
                    HttpStatusCode = HttpStatusCode.BadRequest;
                    throw new InvalidOperationException("Data source [" + source.datasourceName + "] exists");
                }
                row = new JObject
                {
                    ["datasourceName"] = source.datasourceName, ["datasourceType"] = source.datasourceType.ToString(), ["clientId"] = request.clientId, ["ownerId"] = user.userId,
                    ["properties"] = JArray.FromObject(source.properties ?? new List<SEProperty>())
                };
                Store.Insert("datasources", row, "datasourceId");
            }
            if (request.planId > 0)
            {
                PlanEventArgs plan = new PlanEventArgs { PlanId = request.planId, UserId = user.userId, LocaleId = localeId };
                GetPlanDetail?.Invoke(this, plan);
                SetSourceFields(row, ("planId", request.planId), ("planName", (plan.PlanResponse as CvEntitiesMsg.PlanEntity)?.planName));
            }
            if (source.datasourceType == SEDSType.DM2_CLIENTTYPE_EDISCMANAGER)
            {
                CreateBackupSetEventArgs backupset = new CreateBackupSetEventArgs
                {
                    CreateReqXml = XmlManagedMsg.XMLEncoder.encode(new CreateBackupSetRequest
                    {
                        backupSetInfo = new BackupSetInfo { backupSetEntity = new CvEntitiesMsg.BackupSetEntity { clientId = request.clientId, backupsetName = source.datasourceName, applicationId = 33 } }
                    })
                };
                CreateBackupSet?.Invoke(this, backupset);
                int backupsetId = ((GenericResponse)XmlManagedMsg.XMLDecoder.ReadXml(backupset.CreateResponse, new GenericResponse())).response?[0]?.entity?.backupsetId ?? 0;
                CreateSubclientEventArgs subclient = new CreateSubclientEventArgs
                {
                    CreateReqXml = XmlManagedMsg.XMLEncoder.encode(new CreateSubClientRequest
                    {
                        subClientProperties = new SubClientInfo { subClientEntity = new CvEntitiesMsg.SubClientEntity { backupsetId = backupsetId, subclientName = source.datasourceName } }
                    })
                };
                CreateSubclient?.Invoke(this, subclient);
                int subclientId = ((CreateSubClientResponse)XmlManagedMsg.XMLDecoder.ReadXml(subclient.CreateResponse, new CreateSubClientResponse())).response?.entity?.subclientId ?? 0;
                SetSourceFields(row, ("backupsetId", backupsetId), ("subclientId", subclientId));
            }
            return Collections(new[] { row });
        }

        private static void SetSourceFields(JObject row, params (string name, JToken value)[] fields)
        {
            lock (Store.Sync)
            {
                foreach ((string name, JToken value) in fields)
                {
                    row[name] = value;
                }
            }
        }

        /// <summary>Renames the data source and sets the given properties.</summary>
        public GetCollectionsResp EditEDiscoveryDatasource(ClientDatasource request)
        {
            JObject row = Source(request?.datasource?.datasourceId ?? 0);
            lock (Store.Sync)
            {
                row["datasourceName"] = request.datasource.datasourceName ?? (string)row["datasourceName"];
                JArray properties = (JArray)(row["properties"] ?? (row["properties"] = new JArray()));
                foreach (SEProperty property in request.datasource.properties ?? new List<SEProperty>())
                {
                    properties.Where(p => (string)p["propertyName"] == property.propertyName).ToList().ForEach(p => p.Remove());
                    properties.Add(JObject.FromObject(property));
                }
            }
            return Collections(new[] { row });
        }

        /// <summary>The data source's backup set when no job has run on it; 0 otherwise.</summary>
        public int GetBakupSetIdWithNoJobs(int datasourceId)
        {
            int backupsetId = (int?)Source(datasourceId)["backupsetId"] ?? 0;
            return Store.Rows("jobs").Any(j => (int?)j["backupsetId"] == backupsetId) ? 0 : backupsetId;
        }

        /// <summary>Deletes the data source, and through DeleteSubclient the subclient it keeps its content in.</summary>
        public GenericResp DeleteEDiscoveryDatasource(int clientId, int datasourceId)
        {
            int subclientId = (int?)Store.Rows("datasources").FirstOrDefault(d => (int)d["datasourceId"] == datasourceId && (int?)d["clientId"] == clientId)?["subclientId"] ?? 0;
            if (subclientId > 0)
            {
                DeleteSubclient?.Invoke(this, new DeleteSubclientEventArgs
                {
                    Associations = new Associations { entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { _type_ = CvEntitiesMsg.EntityType.SUBCLIENT, subclientId = subclientId } } },
                    UserId = user.userId, LocaleId = localeId
                });
            }
            int removed;
            lock (Store.Sync)
            {
                removed = Store.Table("datasources").RemoveAll(d => (int)d["datasourceId"] == datasourceId && (int?)d["clientId"] == clientId);
            }
            return removed > 0 ? new GenericResp { errorCode = 0 } : new GenericResp { errorCode = (int)RespStatusCode.CM_RESP_ERROR, errorMessage = "Data source [" + datasourceId + "] of client [" + clientId + "] not found" };
        }

        public int getMailBoxCount(int datasourceId, int userId)
        {
            return Store.Rows("mailboxes").Count(m => (int?)m["datasourceId"] == datasourceId);
        }

        /// <summary>Document count and size of a data source (type 1) or of a project's data sources, by name and paged.</summary>
        public GDPRDatasourceStatsResp GetEDiscoveryDatasourceStats(int id, int type, int start, int count, string search)
        {
            IEnumerable<JObject> sources = Store.Rows("datasources").Where(d => type == 1 ? (int)d["datasourceId"] == id : (int?)d["clientId"] == id)
                .Where(d => string.IsNullOrEmpty(search) || ((string)d["datasourceName"]).Contains(search, StringComparison.OrdinalIgnoreCase)).Skip(Math.Max(0, start));
            GetCollectionsResp resp = Collections(count > 0 ? sources.Take(count) : sources);
            foreach (SEDataSource source in resp.collections[0].datasources)
            {
                List<JObject> documents = Documents(source.datasourceId);
                source.properties.Add(new SEProperty { propertyName = "totalDocuments", propertyValue = documents.Count.ToString() });
                source.properties.Add(new SEProperty { propertyName = "totalSizeInKB", propertyValue = documents.Sum(IndexServer.SizeInKB).ToString() });
            }
            return new GDPRDatasourceStatsResp { statusResp = resp };
        }

        /// <summary>Starts a crawl of the data source: a work-queue request to the client (SubmitWorkQueue), whose job the data source keeps.</summary>
        public GenericResp EDiscoveryCrawl(int clientId, int type, int datasourceId, StartCrawlOption option)
        {
            JObject source = Source(datasourceId);
            SubmitWorkQueueEventArgs args = new SubmitWorkQueueEventArgs
            {
                WorkToken = WorkToken.CVMGR, ClientId = clientId, ClientGroupId = 0,
                SentInfo = "<StartCrawl datasourceId=\"" + datasourceId + "\" type=\"" + type + "\" option=\"" + option + "\"/>"
            };
            SubmitWorkQueue?.Invoke(this, args);
            if (args.EventResult <= 0)
            {
                return new GenericResp { errorCode = (int)RespStatusCode.CM_RESP_ERROR, errorMessage = "Crawl request was not queued" };
            }
            lock (Store.Sync)
            {
                Store.Table("jobs").First(j => (int)j["jobId"] == args.EventResult)["datasourceId"] = datasourceId;
            }
            return new GenericResp { errorCode = 0, errorMessage = args.EventResult.ToString() };
        }

        public DataSourceHistoryResp EDiscoveryCrawlHistory(int datasourceId)
        {
            return new DataSourceHistoryResp { error = new Error(), jobs = Jobs(Source(datasourceId)) };
        }

        /// <summary>The data source's latest crawl job.</summary>
        public SEJobResp EDiscoveryStatus(int datasourceId)
        {
            SEJob job = Jobs(Source(datasourceId)).LastOrDefault();
            return new SEJobResp { error = new Error(), job = job, status = job?.status };
        }

        public InventoryResponse ListInventories()
        {
            return Inventories(Store.Rows("inventories"));
        }

        public InventoryResponse InventoryDetails(int inventoryId)
        {
            return Inventories(new[] { Inventory(inventoryId) });
        }

        public InventoryResponse CreateInventoryV2(InventoryInfo request)
        {
            if (string.IsNullOrWhiteSpace(request?.inventoryName) || Store.Rows("inventories").Any(i => (string)i["inventoryName"] == request.inventoryName))
            {
                HttpStatusCode = HttpStatusCode.BadRequest;
                throw new InvalidOperationException("Inventory name missing or in use");
            }
            JObject row = new JObject { ["inventoryName"] = request.inventoryName, ["assets"] = JArray.FromObject(request.assets ?? new List<InventoryAsset>()) };
            Store.Insert("inventories", row, "inventoryId");
            return Inventories(new[] { row });
        }

        /// <summary>Adds the request's assets to the inventory; an asset name already there is refused.</summary>
        public InventoryResponse EditInventory(InventoryInfo request)
        {
            JObject inventory = Inventory(request.inventoryId);
            lock (Store.Sync)
            {
                JArray assets = (JArray)inventory["assets"];
                foreach (InventoryAsset asset in request.assets ?? new List<InventoryAsset>())
                {
                    if (assets.Any(a => AssetName(a.ToObject<InventoryAsset>()) == AssetName(asset)))
                    {
                        throw new InvalidOperationException("Asset [" + AssetName(asset) + "] exists");
                    }
                    assets.Add(JObject.FromObject(asset));
                }
            }
            return Inventories(new[] { inventory });
        }

        public InventoryResponse RemoveAssets(int inventoryId, InventoryInfo request)
        {
            JObject inventory = Inventory(inventoryId);
            List<string> names = request?.assets?.Select(AssetName).ToList() ?? new List<string>();
            lock (Store.Sync)
            {
                ((JArray)inventory["assets"]).Where(a => names.Contains(AssetName(a.ToObject<InventoryAsset>()))).ToList().ForEach(a => a.Remove());
            }
            return Inventories(new[] { inventory });
        }

        public InventoryResponse DeleteInventory(int inventoryId)
        {
            JObject inventory = Inventory(inventoryId);
            lock (Store.Sync)
            {
                Store.Table("inventories").Remove(inventory);
            }
            return Inventories(new JObject[0]);
        }

        /// <summary>
        /// Browses an asset: a cloud-app asset through the browse service (DoBrowse), a SharePoint backup set's sites or access nodes
        /// (SharepointV2Browse), an object-store asset (a cloud-apps client asset of an inventory) through a machine browse of its path
        /// (BrowseCloudStorage), else the folders under a path of a file server (BrowseFSClient).
        /// </summary>
        public EDiscoveryBrowseResp BrowseAsset(EDiscoveryBrowseReq request)
        {
            if (request.browseRequest != null)
            {
                BrowseCloudAppsEventArgs browse = new BrowseCloudAppsEventArgs { BrowseRequest = request.browseRequest, PassAuthToken = true };
                DoBrowse?.Invoke(this, browse);
                return new EDiscoveryBrowseResp { error = new Error(), browseResponse = browse.BrowseResponse };
            }
            if (request.backupSetId > 0)
            {
                SharepointV2EventArgs sharepoint = new SharepointV2EventArgs { Type = (SharepointBrowseEventType)request.sharepointBrowseType, BackupSetId = request.backupSetId, SearchKey = request.searchKey };
                SharepointV2Browse?.Invoke(this, sharepoint);
                return new EDiscoveryBrowseResp { error = new Error(), sites = sharepoint.ContentResp, accessNodes = sharepoint.AccessNodesResp };
            }
            if (Store.Rows("inventories").SelectMany(i => i["assets"]?.ToObject<List<InventoryAsset>>() ?? new List<InventoryAsset>())
                .Any(a => AssetValue(a, "ClientId") == request.clientId.ToString() && AssetValue(a, "ApplicationId") == DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS.ToString()))
            {
                BrowseCloudStorageEventArgs cloud = new BrowseCloudStorageEventArgs { BrowseRequest = new MachineBrowseReq { clientEntity = new CvEntitiesMsg.ClientEntity { clientId = request.clientId }, path = request.path } };
                BrowseCloudStorage?.Invoke(this, cloud);
                GenericResp failed = cloud.BrowseResponse as GenericResp;
                return new EDiscoveryBrowseResp { error = new Error { errorCode = failed?.errorCode ?? 0, errLogMessage = failed?.errorMessage }, folders = (cloud.BrowseResponse as MachineBrowseResp)?.browseItems?.Select(b => b.name).ToList() };
            }
            BrowseFSClientEventArgs args = new BrowseFSClientEventArgs { ClientId = request.clientId, Path = request.path ?? "/", IsNasShareBrowse = request.isNasShareBrowse };
            BrowseFSClient?.Invoke(this, args);
            XElement machine = XElement.Parse(XElement.Parse(args.MachineResp).Value);
            return new EDiscoveryBrowseResp { error = new Error(), folders = machine.Elements("folder").Select(f => (string)f.Attribute("path")).ToList() };
        }

        /// <summary>The Solr query of an archive rule: the listed items, or the search request's query.</summary>
        public string buildSolrQueryFromSearchRequest(int userId, EDiscoveryActionReq request)
        {
            if (!string.IsNullOrEmpty(request?.files))
            {
                return "q=CONTENTID:(" + string.Join(" OR ", request.files.Split(',').Select(f => "\"" + f.Trim() + "\"")) + ")";
            }
            return string.IsNullOrEmpty(request?.searchRequest) ? string.Empty : "q=" + request.searchRequest;
        }

        /// <summary>The archive subclients of the backup set, of the live-crawl subclient when given.</summary>
        public List<ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, int clientId, string sourceSubclientId)
        {
            return Store.Rows("subclients").Where(s => (int?)s["backupsetId"] == backupSetId && (int?)s["clientId"] == clientId
                    && (sourceSubclientId == null || (string)s["diskCleanupRules"]?["liveCrawlSubClientId"] == sourceSubclientId))
                .Select(ToArchiving).ToList();
        }

        public ArchivingSubclientInfo getArchiveRule(int subclientId)
        {
            JObject subclient = Store.Rows("subclients").FirstOrDefault(s => (int)s["subclientId"] == subclientId);
            return subclient == null ? null : ToArchiving(subclient);
        }

        /// <summary>The data sources whose live-crawl subclient has archive subclients.</summary>
        public DataSourceBasicInfo GetArchAssociatedDatasources()
        {
            List<int?> sources = Store.Rows("subclients").Select(s => (int?)s["diskCleanupRules"]?["liveCrawlSubClientId"]).Where(id => id > 0).ToList();
            return new DataSourceBasicInfo
            {
                error = new Error(),
                dataSources = Store.Rows("datasources").Where(d => sources.Contains((int?)d["subclientId"])).Select(ToSource).ToList()
            };
        }

        /// <summary>The archive subclients of a data source's live-crawl subclient, with their properties.</summary>
        public GetSubClientPropertiesResponse GetArchivingSubclientsInfo(int datasourceId)
        {
            int? source = (int?)Source(datasourceId)["subclientId"];
            return new GetSubClientPropertiesResponse
            {
                errors = new List<GenericEntityResponse>(),
                subClientProperties = Store.Rows("subclients").Where(s => source > 0 && (int?)s["diskCleanupRules"]?["liveCrawlSubClientId"] == source)
                    .Select(s => new SubClientInfo
                    {
                        subClientEntity = new CvEntitiesMsg.SubClientEntity { subclientId = (int)s["subclientId"], subclientName = (string)s["subclientName"], backupsetId = (int?)s["backupsetId"] ?? 0 },
                        fsSubClientProp = new FSSubclientProp { diskCleanupRules = s["diskCleanupRules"]?.ToObject<RulesInformation>() }
                    }).ToList()
            };
        }

        private static ArchivingSubclientInfo ToArchiving(JObject subclient)
        {
            return new ArchivingSubclientInfo
            {
                subClientEntity = new CvEntitiesMsg.SubClientEntity { subclientId = (int)subclient["subclientId"], subclientName = (string)subclient["subclientName"] },
                adHocRuleProp = (string)subclient["archivingProperties"]?["adHocRules"]
            };
        }

        private JObject Source(int datasourceId)
        {
            JObject source = Store.Rows("datasources").FirstOrDefault(d => (int)d["datasourceId"] == datasourceId);
            if (source == null)
            {
                HttpStatusCode = HttpStatusCode.NotFound;
                throw new KeyNotFoundException("Data source [" + datasourceId + "] not found");
            }
            return source;
        }

        private JObject Inventory(int inventoryId)
        {
            JObject inventory = Store.Rows("inventories").FirstOrDefault(i => (int)i["inventoryId"] == inventoryId);
            if (inventory == null)
            {
                HttpStatusCode = HttpStatusCode.NotFound;
                throw new KeyNotFoundException("Inventory [" + inventoryId + "] not found");
            }
            return inventory;
        }

        private static string AssetName(InventoryAsset asset)
        {
            return AssetValue(asset, "name");
        }

        private static string AssetValue(InventoryAsset asset, string name)
        {
            return asset?.propertyValues?.nameValues?.FirstOrDefault(n => n.name == name)?.value;
        }

        private static InventoryResponse Inventories(IEnumerable<JObject> rows)
        {
            return new InventoryResponse { errorResp = new ApiMsg.GenericResp { errorCode = 0 }, inventoryList = rows.Select(r => r.ToObject<InventoryInfo>()).ToList() };
        }

        private static List<SEJob> Jobs(JObject source)
        {
            return Store.Rows("jobs").Where(j => (int?)j["datasourceId"] == (int)source["datasourceId"])
                .Select(j => new SEJob { jobId = (int)j["jobId"], datasourceId = (int)j["datasourceId"], operation = (string)j["jobType"], status = (string)j["status"] }).ToList();
        }

        private static List<JObject> Documents(int datasourceId)
        {
            return Store.Rows(IndexServer.Table).Where(d => (string)d["DATASOURCEID"] == datasourceId.ToString()).ToList();
        }

        private static string Property(JObject source, string name)
        {
            return (string)source["properties"]?.FirstOrDefault(p => string.Equals((string)p["propertyName"], name, StringComparison.OrdinalIgnoreCase))?["propertyValue"];
        }

        private static SEDataSource ToSource(JObject row)
        {
            SEDataSource source = row.ToObject<SEDataSource>();
            source.properties = source.properties ?? new List<SEProperty>();
            return source;
        }

        /// <summary>The data sources as one collection.</summary>
        public static GetCollectionsResp Collections(IEnumerable<JObject> rows)
        {
            return new GetCollectionsResp { error = new Error(), collections = new List<SECollectionInfo> { new SECollectionInfo { datasources = rows.Select(ToSource).ToList() } } };
        }
    }
}
