// Stand-in for the CommServe handlers that eDiscovery calls: agents (CVWebHandlerAgent), CommServe servers, security, Office 365, web utilities and constants.
using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CommServe;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVWebHandlerAgent
    {
        /// <summary>
        /// Sets an agent's properties on a client; with createAgent, each hold of its eDiscovery info gets a subclient of the hold's
        /// agent on the client unless one of that hold type and agent is there.
        /// </summary>
        public SetAgentPropertiesResponse UpdateAgentProperties(SetAgentPropertiesRequest request, int userId, int localeId)
        {
            int clientId = request?.agentProperties?.idaEntity?.clientId ?? 0;
            lock (Store.Sync)
            {
                if (!Store.Table("clients").Any(c => (int?)c["clientId"] == clientId))
                {
                    return Response(2, "Client [" + clientId + "] not found");
                }
                if (request.createAgent)
                {
                    foreach (CMHoldInfo hold in request.agentProperties.eDiscoveryInfo?.holdInfo ?? new List<CMHoldInfo>())
                    {
                        if (!Store.Table("subclients").Any(s => (int?)s["clientId"] == clientId && (int?)s["holdType"] == hold.holdType && (int?)s["applicationId"] == hold.appTypeId))
                        {
                            Store.Insert("subclients", new JObject
                            {
                                ["clientId"] = clientId, ["applicationId"] = hold.appTypeId, ["holdType"] = hold.holdType, ["subclientName"] = "hold-" + hold.holdType + "-" + hold.appTypeId
                            }, "subclientId");
                        }
                    }
                }
            }
            return Response(0, null);
        }

        private static SetAgentPropertiesResponse Response(int errorCode, string errorString)
        {
            return new SetAgentPropertiesResponse { response = new List<AgentPropertiesError> { new AgentPropertiesError { errorCode = errorCode, errorString = errorString } } };
        }
    }
}

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVSubclient
    {
        /// <summary>Deletes the associated subclients.</summary>
        public object DeleteSubclient(Associations associations, int userId, int localeId)
        {
            List<int> ids = associations?.entity?.Select(e => e.subclientId).ToList() ?? new List<int>();
            int removed;
            lock (Store.Sync)
            {
                removed = Store.Table("subclients").RemoveAll(s => ids.Contains((int)s["subclientId"]));
            }
            return removed > 0 ? new GenericResp { errorCode = 0 } : new GenericResp { errorCode = 1, errorMessage = "Subclient not found" };
        }
    }

    public partial class CVWebHandlerCommServe
    {
        /// <summary>The SharePoint member servers (clients marked spMemberServer).</summary>
        public object GetSPMemberServers()
        {
            return new GetSPMemberServersResponse
            {
                memberServers = Store.Rows("clients").Where(c => (bool?)c["spMemberServer"] ?? false).Select(c => new CvEntitiesMsg.ClientEntity { clientId = (int)c["clientId"], clientName = (string)c["clientName"] }).ToList()
            };
        }
    }

    public partial class CVOffice365
    {
        /// <summary>The Office 365 client of the backup set: its first subclient.</summary>
        public GetOffice365ClientInfoResp GetOffice365ClientInfo(int backupSetId, int userId)
        {
            JObject subclient = Store.Rows("subclients").FirstOrDefault(s => (int?)s["backupsetId"] == backupSetId);
            return new GetOffice365ClientInfoResp
            {
                office365ClientInfo = new Office365ClientInfo
                {
                    subclientEntity = subclient == null ? null : new CvEntitiesMsg.SubClientEntity { subclientId = (int)subclient["subclientId"], subclientName = (string)subclient["subclientName"] }
                }
            };
        }

        /// <summary>The subclient's SharePoint sites (cloudappassociations rows) of the filtered site type, matching the search key when searching, sorted by name.</summary>
        public object GetCloudAppsUserPolicyAssociation(GetCloudAppPolicyAssociationReq request, int userId, int localeId)
        {
            int subclientId = request.cloudAppAssociation?.subclientEntity?.subclientId ?? 0;
            string siteType = request.filterInfoList?.FirstOrDefault(f => f.filterColumn == FilterO365Field.FILTER_SHAREPOINT_COL_SITE_TYPE)?.filterString;
            IEnumerable<CloudAppSite> sites = Store.Rows("cloudappassociations").Where(a => (int?)a["subclientId"] == subclientId)
                .Select(a => a.ToObject<CloudAppSite>())
                .Where(a => (siteType == null || a.siteType.ToString() == siteType)
                    && (request.searchInfo?.isSearch != 1 || (a.displayName ?? string.Empty).Contains(request.searchInfo.searchKey ?? string.Empty, StringComparison.OrdinalIgnoreCase)));
            sites = request.sortInfo?.sortOrder == 1 ? sites.OrderBy(a => a.displayName) : sites.OrderByDescending(a => a.displayName);
            return new GetCloudAppAssociationsResp { sites = sites.ToList() };
        }
    }

    public static partial class CVWebUtil
    {
        /// <summary>The association of one entity: the backup set given.</summary>
        public static Associations GetAssociationEntity(CvEntitiesMsg.EntityType entityType, int backupSetId, string backupSetName)
        {
            return new Associations { entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { _type_ = entityType, backupsetId = backupSetId } } };
        }
    }

    public static partial class WebServerConstants
    {
        public static string roleName = "WebServer";
    }

    public partial class CVClient
    {
        /// <summary>The folders right under the path on the client (from the folders of its indexed documents), as browse XML.</summary>
        public string BrowseClientFS(int clientId, string path, bool showFloppyDrives, bool showCDROMDrives, bool showNetworkDrives, bool showRemovableDrives, bool isNasShareBrowse, string interfacePath)
        {
            string parent = path.TrimEnd('/') + "/";
            IEnumerable<string> folders = Store.Rows(IndexServer.Table).Where(d => (int?)d["CLIENTID"] == clientId).Select(d => (string)d["FOLDER"] + "/")
                .Where(f => f.StartsWith(parent) && f.Length > parent.Length).Select(f => parent + f.Substring(parent.Length).Split('/')[0]).Distinct().OrderBy(f => f);
            return new System.Xml.Linq.XElement("BrowseResult", folders.Select(f => new System.Xml.Linq.XElement("folder", new System.Xml.Linq.XAttribute("path", f)))).ToString();
        }

        /// <summary>Browses the machine through the CommServe (its machine-browse request).</summary>
        public object MachineBrowse(object request, int userId, int localeId)
        {
            return new CommServClient().HandleMessage(request).Item2;
        }

        public object CreateClient(CreatePseudoClientRequest request)
        {
            return CommServe.Messages.Handle(request, 0, 0).resp;
        }
    }
}

namespace GALLANIX.WebServer.Handlers.Plan
{
    public partial class CVEdgePlanV2
    {
        /// <summary>The plan (its plans row); null, with the error in resp, when there is none.</summary>
        public object GetPlanObject(int planId, int planClass, int planType, int planSubType, int level, ref ApiMsg.GenericResp resp, int userId, int localeId)
        {
            JObject plan = Store.Rows("plans").FirstOrDefault(p => (int?)p["planId"] == planId);
            if (plan == null)
            {
                resp = new ApiMsg.GenericResp { errorCode = 1, errorMessage = "Plan [" + planId + "] not found" };
                return null;
            }
            return new CvEntitiesMsg.PlanEntity { planId = planId, planName = (string)plan["planName"] };
        }
    }
}
