// Stand-in for com.pelvevel.biz.Ediscovery.EDiscoverySvc: projects (clients of an eDiscovery subtype), nodes, security, summaries and index-server facts over the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AppMsg;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;
using GenericResp = AppMsg.GenericResp;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EDiscoverySvc
    {
        /// <summary>The projects of the subtype, as the XML of a client-properties response.</summary>
        public string GetEDiscoveryClients(EDiscoverySubType subType)
        {
            return XmlManagedMsg.XMLEncoder.encode(new GetEDiscoveryClientPropertiesResponse
            {
                eDiscoveryClientProps = Store.Rows("clients").Where(c => (string)c["eDiscoverySubType"] == subType.ToString()).Select(ToProp).ToList()
            });
        }

        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId)
        {
            EDiscoveryClientProp prop = ToProp(Project(clientId));
            prop.securityAssociations = Store.Rows("permissions").Where(p => (string)p["entityType"] == "CLIENT" && (int?)p["entityId"] == clientId)
                .Select(p => new SecurityAssociation { userId = (int?)p["userId"] ?? 0, userGroupId = (int?)p["userGroupId"] ?? 0, permissionName = (string)p["permissionName"] }).ToList();
            return new GetEDiscoveryClientPropertiesResponse { eDiscoveryClientProps = new List<EDiscoveryClientProp> { prop } };
        }

        /// <summary>Saves the project's name and description; the answer is the XML of a generic response.</summary>
        public string SetEDiscoveryClientProperties(SetEDiscoveryClientPropertiesRequest request)
        {
            JObject project = Project(request.eDiscoveryClientProp.eDiscoveryClient.clientId);
            lock (Store.Sync)
            {
                project["description"] = request.eDiscoveryClientProp.description ?? (string)project["description"];
                project["clientName"] = request.eDiscoveryClientProp.eDiscoveryClient.clientName ?? (string)project["clientName"];
            }
            return XmlManagedMsg.XMLEncoder.encode(new GenericResp { errorCode = 0 });
        }

        /// <summary>Creates the project's pseudo client on the CommServe (SubmitCreatePseudoClient).</summary>
        public CreatePseudoClientResponse CreateEdiscoveryClient(CreatePseudoClientRequest request)
        {
            if (string.IsNullOrWhiteSpace(request?.entity?.clientName))
            {
                HttpStatusCode = HttpStatusCode.BadRequest;
                throw new ArgumentException("Project name is missing");
            }
            CreatePseudoClientEventArgs args = new CreatePseudoClientEventArgs { ConfigRequest = request };
            SubmitCreatePseudoClient?.Invoke(this, args);
            return (CreatePseudoClientResponse)XmlManagedMsg.XMLDecoder.ReadXml(args.CreateClientResponse, new CreatePseudoClientResponse());
        }

        /// <summary>Deletes the project through the Datacube client-delete event.</summary>
        public DeleteClientResponse EDiscoveryDeleteClient(int clientId)
        {
            Project(clientId);
            ClientDeleteEventArgs args = new ClientDeleteEventArgs
            {
                Associations = new Associations { entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { _type_ = CvEntitiesMsg.EntityType.CLIENT, clientId = clientId } } },
                UserId = user.userId, LocaleId = localeId, ForceDelete = true
            };
            StaticEventUtilities.DcubeEventHandler?.Invoke(this, args);
            GenericResp resp = args.IsSuccessful ? (GenericResp)XmlManagedMsg.XMLDecoder.ReadXml(args.DeleteResponse, new GenericResp()) : new GenericResp { errorCode = 1, errorMessage = args.ErrorMsg };
            return new DeleteClientResponse
            {
                response = new List<GenericEntityResponse> { new GenericEntityResponse { errorCode = resp.errorCode, errorString = resp.errorMessage, entity = new CvEntitiesMsg.GenericEntity { clientId = clientId } } }
            };
        }

        /// <summary>The clients that have an archive backup set.</summary>
        public JobManagerDataContract.EDiscoveryArchClientInfoResponse GetArchivedClients()
        {
            List<int> ids = Store.Rows("backupsets").Where(b => (string)b["backupsetName"] == "ActivateArchiveSet").Select(b => (int)b["clientId"]).ToList();
            return new JobManagerDataContract.EDiscoveryArchClientInfoResponse
            {
                clients = Store.Rows("clients").Where(c => ids.Contains((int)c["clientId"])).Select(c => new CvEntitiesMsg.ClientEntity { clientId = (int)c["clientId"], clientName = (string)c["clientName"] }).ToList()
            };
        }

        /// <summary>Clients that can host data sources: of a data-source type, in a group, by name; sorted by name and paged.</summary>
        public EDiscoveryNodeInfoList GetEdiscoveryClients(string datasourceType, int clientGroup, int offset, int limit, string clientNameFilter, int clientGroupFilter, int sortBy, int sortDir)
        {
            IEnumerable<JObject> clients = Store.Rows("clients").Where(c => c["eDiscoverySubType"] == null
                && (string.IsNullOrEmpty(datasourceType) || (c["datasourceTypes"]?.Values<string>().Contains(datasourceType) ?? false))
                && (clientGroup <= 0 || InGroup(c, clientGroup)) && (clientGroupFilter <= 0 || InGroup(c, clientGroupFilter))
                && (string.IsNullOrEmpty(clientNameFilter) || ((string)c["clientName"]).Contains(clientNameFilter, StringComparison.OrdinalIgnoreCase)));
            clients = sortDir == 1 ? clients.OrderByDescending(c => (string)c["clientName"]) : clients.OrderBy(c => (string)c["clientName"]);
            return Page(clients.Select(c => new EDiscoveryNodeInfo { clientId = (int)c["clientId"], clientName = (string)c["clientName"] }).ToList(), offset, limit);
        }

        /// <summary>The data sources of a client, by type, display name and crawl type, with their document counts when asked.</summary>
        public EDiscoveryNodeInfoList GetEdiscoveryClientDetails(int clientId, int includeDocCount, int offset, int limit, string datasourceType, string dsDisplayNameFilter, string planNameFilter, string crawlType, int sortBy, int sortDir)
        {
            IEnumerable<JObject> sources = Store.Rows("datasources").Where(d => (int?)d["clientId"] == clientId
                && (string.IsNullOrEmpty(datasourceType) || (string)d["datasourceType"] == datasourceType)
                && (string.IsNullOrEmpty(dsDisplayNameFilter) || ((string)d["datasourceName"] ?? string.Empty).Contains(dsDisplayNameFilter, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(planNameFilter) || ((string)d["planName"] ?? string.Empty).Contains(planNameFilter, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(crawlType) || Property(d, "crawltype") == crawlType));
            sources = sortDir == 1 ? sources.OrderByDescending(d => (string)d["datasourceName"]) : sources.OrderBy(d => (string)d["datasourceName"]);
            return Page(sources.Select(d => new EDiscoveryNodeInfo
            {
                clientId = clientId, datasourceId = (int)d["datasourceId"], datasourceName = (string)d["datasourceName"], datasourceType = (string)d["datasourceType"],
                docCount = includeDocCount != 0 ? Documents((int)d["datasourceId"]).Count : 0
            }).ToList(), offset, limit);
        }

        /// <summary>The clients of a group, with their document counts when asked.</summary>
        public EDiscoveryNodeInfoList GetEdiscoveryClientGroupDetails(int clientGroupId, int includeDocCount)
        {
            return Page(Store.Rows("clients").Where(c => InGroup(c, clientGroupId)).Select(c => new EDiscoveryNodeInfo
            {
                clientId = (int)c["clientId"], clientName = (string)c["clientName"],
                docCount = includeDocCount != 0 ? Store.Rows(IndexServer.Table).Count(d => (int?)d["CLIENTID"] == (int)c["clientId"]) : 0
            }).ToList(), 0, 0);
        }

        /// <summary>The client's proxy role, and whether it is a proxy of the filer.</summary>
        public ProxyRoleResp getProxyRole(int clientId, string filerName, bool isPseudoClient)
        {
            JObject client = Store.Rows("clients").FirstOrDefault(c => (int)c["clientId"] == clientId);
            return new ProxyRoleResp
            {
                clientId = clientId, roleName = (string)client?["proxyRole"],
                isProxy = client?["proxyFor"]?.Values<string>().Contains(filerName, StringComparer.OrdinalIgnoreCase) ?? false
            };
        }

        /// <summary>Adds or (remove) takes away the users' and groups' permissions on the project.</summary>
        public GenericResponse EditSecurity(UpdateSecurityAssociationRequest request, int appType)
        {
            Project(request.entityId);
            DM2WebDB.UserDirectory.SetPermissions("CLIENT", request.entityId, request.associations ?? new List<SecurityAssociation>());
            return new GenericResponse
            {
                response = new List<GenericEntityResponse> { new GenericEntityResponse { errorCode = 0, entity = new CvEntitiesMsg.GenericEntity { clientId = request.entityId } } }
            };
        }

        /// <summary>Counts of projects, data sources, their documents, requests and inventories.</summary>
        public ActivateSummaryResponse getEDiscoverySummary(string summaryType)
        {
            List<int> sources = Store.Rows("datasources").Select(d => (int)d["datasourceId"]).ToList();
            return Summary(summaryType,
                ("projects", Store.Rows("clients").Count(c => c["eDiscoverySubType"] != null)),
                ("datasources", sources.Count),
                ("documents", Store.Rows(IndexServer.Table).Count(d => sources.Select(s => s.ToString()).Contains((string)d["DATASOURCEID"]))),
                ("requests", Store.Rows(TaskManager.TaskTable).Count),
                ("inventories", Store.Rows("inventories").Count));
        }

        /// <summary>Counts of the given cases, their holds and definitions.</summary>
        public ActivateSummaryResponse getCaseManagerSummary(string summaryType, GetEDiscoveryClientPropertiesResponse clients)
        {
            List<int> cases = clients?.eDiscoveryClientProps?.Select(c => c.eDiscoveryClient.clientId).ToList() ?? new List<int>();
            return Summary(summaryType,
                ("cases", cases.Count),
                ("holds", Store.Rows("subclients").Count(s => s["holdType"] != null && cases.Contains((int)s["clientId"]))),
                ("definitions", Store.Rows("definitions").Count(d => cases.Contains((int)d["caseId"]))));
        }

        /// <summary>Index and search engines whose client has the package installed (its installedpackages rows).</summary>
        public GetCIServerResp GetAllAnalyticsEngineWithSimPackageInstalledType(int simPackageId, ContentIndexing_Target_App targetApp)
        {
            return new GetCIServerResp
            {
                ErrList = new List<Error>(),
                listOfCIServer = Store.Rows("ciservers").Where(c => Store.Rows("installedpackages").Any(p => (int?)p["clientId"] == (int?)c["clientId"] && (int?)p["simPackageId"] == simPackageId)).Select(c => IndexServer.ToMessage<CIServer>(c)).ToList()
            };
        }

        /// <summary>The index servers that eDiscovery can use.</summary>
        public SearchHandlerInfoResp GetSupportedServers()
        {
            return new SearchHandlerInfoResp
            {
                error = new Error(),
                servers = Store.Rows("ciservers").Where(c => (bool?)c["isIndexServer"] ?? false).Select(c => IndexServer.ToMessage<CIServer>(c)).ToList()
            };
        }

        private JObject Project(int clientId)
        {
            JObject project = Store.Rows("clients").FirstOrDefault(c => (int)c["clientId"] == clientId && c["eDiscoverySubType"] != null);
            if (project == null)
            {
                HttpStatusCode = HttpStatusCode.NotFound;
                throw new KeyNotFoundException("Project [" + clientId + "] not found");
            }
            return project;
        }

        private static EDiscoveryClientProp ToProp(JObject client)
        {
            return new EDiscoveryClientProp
            {
                eDiscoveryClient = new CvEntitiesMsg.ClientEntity { clientId = (int)client["clientId"], clientName = (string)client["clientName"], _type_ = CvEntitiesMsg.EntityType.CLIENT_ENTITY },
                eDiscoverySubType = Enum.Parse<EDiscoverySubType>((string)client["eDiscoverySubType"]),
                description = (string)client["description"]
            };
        }

        private static bool InGroup(JObject client, int clientGroupId)
        {
            return client["clientGroupIds"]?.Values<int>().Contains(clientGroupId) ?? false;
        }

        private static EDiscoveryNodeInfoList Page(List<EDiscoveryNodeInfo> nodes, int offset, int limit)
        {
            IEnumerable<EDiscoveryNodeInfo> page = nodes.Skip(Math.Max(0, offset));
            return new EDiscoveryNodeInfoList { error = new Error(), totalCount = nodes.Count, nodes = (limit > 0 ? page.Take(limit) : page).ToList() };
        }

        private static ActivateSummaryResponse Summary(string summaryType, params (string name, int count)[] counts)
        {
            return new ActivateSummaryResponse
            {
                summaryType = summaryType,
                summary = new NameValueMaps { nameValues = counts.Select(c => new NameValueMap { name = c.name, value = c.count.ToString() }).ToList() }
            };
        }
    }
}
