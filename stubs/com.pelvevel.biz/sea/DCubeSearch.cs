// Stand-in for com.pelvevel.biz.sea.DCubeSearch: data-cube searches through a handler, a federated definition, entities or a report, answered by the index engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommServe;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class DCubeSearch
    {
        public enum DCubeSearchType
        {
            Report,
            DynamicFederated,
            Federated,
            Handler
        }

        public BaseSearch getInstance(DCubeSearchType searchType)
        {
            return new BaseSearch(searchType);
        }

        public partial class BaseSearch
        {
            private readonly DCubeSearchType searchType;
            private object dataObject;

            public BaseSearch(DCubeSearchType searchType)
            {
                this.searchType = searchType;
            }

            public HttpStatusCode HttpStatusCode { get; private set; } = HttpStatusCode.OK;

            public List<CIServer> SolrServers { get; private set; } = new List<CIServer>();

            public void init(object dataObject)
            {
                this.dataObject = dataObject;
            }

            /// <summary>The Solr query string the search would send: the request's parameters, the handler's and the scope's filters.</summary>
            public Error BuildQuery(int userId, int viewId, string handler, string queryString, DCubeSearchRequest request, ref string result)
            {
                Error error = Prepare(userId, viewId, handler, queryString, request, out List<KeyValuePair<string, string>> prms);
                if (error == null)
                {
                    result = string.Join("&", prms.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
                }
                return error;
            }

            /// <summary>Runs the search over the documents in scope; the result is the engine's JSON answer.</summary>
            public Error PerformSearch(int userId, int viewId, string handler, string queryString, DCubeSearchRequest request, ref string result)
            {
                Error error = Prepare(userId, viewId, handler, queryString, request, out List<KeyValuePair<string, string>> prms);
                if (error == null)
                {
                    result = DataCube.Select(Store.Rows(IndexServer.Table), prms).ToString(Formatting.None);
                }
                return error;
            }

            private Error Prepare(int userId, int viewId, string handler, string queryString, DCubeSearchRequest request, out List<KeyValuePair<string, string>> prms)
            {
                prms = DataCube.ParseQuery(queryString);
                prms.AddRange((request?.searchParams ?? new List<NameValuePair>()).Where(p => p?.key != null).Select(p => new KeyValuePair<string, string>(p.key, p.value ?? string.Empty)));
                List<JObject> sources;
                JObject handlerRow = null;
                switch (searchType)
                {
                    case DCubeSearchType.Handler:
                        handlerRow = SeaStore.Handler(viewId, handler, userId);
                        if (handlerRow == null)
                        {
                            return Fail(HttpStatusCode.NotFound, SeaStore.NotFound, $"Search handler [{(viewId > 0 ? viewId.ToString() : handler)}] not found");
                        }
                        string userName = (string)DM2WebDB.UserDirectory.UserById(userId)?["userName"] ?? string.Empty;
                        foreach (JToken param in handlerRow["parameters"]?.Children() ?? Enumerable.Empty<JToken>())
                        {
                            string name = (string)param["name"];
                            if (name == "fq" || DataCube.Get(prms, name) == null)
                            {
                                string value = ((string)param["value"] ?? string.Empty).Replace(DynamicVariableConsts.UserId, userId.ToString()).Replace(DynamicVariableConsts.UserName, userName);
                                prms.Add(new KeyValuePair<string, string>(name, value));
                            }
                        }
                        sources = SeaStore.Rows("datasources", "datasourceId", SeaStore.Int(handlerRow, "datasourceId"));
                        break;
                    case DCubeSearchType.Federated:
                        JObject federated = Store.Rows("federatedsearches").FirstOrDefault(f => viewId > 0 ? (int?)f["federatedId"] == viewId : string.Equals((string)f["federatedName"], handler, StringComparison.OrdinalIgnoreCase));
                        if (federated == null)
                        {
                            return Fail(HttpStatusCode.NotFound, SeaStore.NotFound, $"Federated search [{(viewId > 0 ? viewId.ToString() : handler)}] not found");
                        }
                        List<int> dsIds = federated["handlerIds"].Values<int>().Select(h => SeaStore.Int(SeaStore.Rows("handlers", "handlerId", h).FirstOrDefault(), "datasourceId")).ToList();
                        sources = Store.Rows("datasources").Where(d => dsIds.Contains(SeaStore.Int(d, "datasourceId"))).ToList();
                        break;
                    case DCubeSearchType.DynamicFederated:
                        return Entities(userId, dataObject as DynamicEntityInfo, prms);
                    default:
                        ReportSearchEntityInfo report = dataObject as ReportSearchEntityInfo;
                        if (report == null)
                        {
                            return Fail(HttpStatusCode.BadRequest, SeaStore.BadInput, "Report search entity is missing");
                        }
                        prms.Add(new KeyValuePair<string, string>("fq", "ReportType:" + report.reportSearchType));
                        if (!SeaStore.IsAll(report.entityId))
                        {
                            prms.Add(new KeyValuePair<string, string>("fq", "ClientId:" + report.entityId));
                        }
                        if (report.nodeclientId > 0)
                        {
                            prms.Add(new KeyValuePair<string, string>("fq", "NodeClientId:" + report.nodeclientId));
                        }
                        return null;
                }
                sources = sources.Where(d => SeaStore.CanUse(userId, d) || SeaStore.CanUseHandler(userId, handlerRow)).ToList();
                if (sources.Count == 0)
                {
                    return Fail(HttpStatusCode.Forbidden, SeaStore.Forbidden, "User has no access to the data sources of this search");
                }
                prms.Add(new KeyValuePair<string, string>("fq", "SourceId:(" + string.Join(" OR ", sources.Select(d => SeaStore.Int(d, "datasourceId"))) + ")"));
                SolrServers = SeaStore.Servers(sources.Select(d => SeaStore.Int(d, "cloudId")));
                return null;
            }

            /// <summary>Documents of the entities (ClientId, ApplicationId, ClientGroupId, ProjectId or SourceId field); "all" means every entity the user holds a permission on.</summary>
            private Error Entities(int userId, DynamicEntityInfo info, List<KeyValuePair<string, string>> prms)
            {
                if (info == null || !Enum.IsDefined(typeof(CVEntityType), info.entityType))
                {
                    return Fail(HttpStatusCode.BadRequest, SeaStore.BadInput, "Invalid entity type");
                }
                CVEntityType type = (CVEntityType)info.entityType;
                List<int> permitted = type == CVEntityType.DATASOURCE ? Store.Rows("datasources").Where(d => SeaStore.CanUse(userId, d)).Select(d => SeaStore.Int(d, "datasourceId")).ToList()
                    : DM2WebDB.UserDirectory.PermissionsOf(userId, type.ToString(), (int)type, null).Select(p => (int)p["entityId"]).Distinct().ToList();
                List<int> ids = SeaStore.IsAll(info.entityIds) ? permitted
                    : info.entityIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(i => int.TryParse(i, out int id) ? id : 0).ToList();
                if (ids.Count == 0 || ids.Except(permitted).Any())
                {
                    return Fail(HttpStatusCode.Forbidden, SeaStore.Forbidden, $"User has no access to {type} [{info.entityIds}]");
                }
                string field = SeaStore.EntityFields[type];
                prms.Add(new KeyValuePair<string, string>("fq", field + ":(" + string.Join(" OR ", ids) + ")"));
                List<JObject> sources = Store.Rows("datasources").Where(d => string.IsNullOrEmpty(info.DatasourceTypeName) || string.Equals(SeaStore.Str(d, "datasourceType"), info.DatasourceTypeName, StringComparison.OrdinalIgnoreCase)).ToList();
                if (!string.IsNullOrEmpty(info.DatasourceTypeName))
                {
                    prms.Add(new KeyValuePair<string, string>("fq", "SourceId:(" + string.Join(" OR ", sources.Select(d => SeaStore.Int(d, "datasourceId")).DefaultIfEmpty(0)) + ")"));
                }
                string rowField = SeaStore.RowFields[type];
                List<int> clouds = sources.Where(d => ids.Contains(SeaStore.Int(d, rowField))).Select(d => SeaStore.Int(d, "cloudId"))
                    .Concat(Store.Rows("subclients").Where(s => ids.Contains(SeaStore.Int(s, rowField))).Select(s => SeaStore.Int(s, "cloudId"))).ToList();
                SolrServers = SeaStore.Servers(clouds);
                return null;
            }

            private Error Fail(HttpStatusCode status, int code, string message)
            {
                HttpStatusCode = status;
                return new Error { errorCode = code, errLogMessage = message };
            }
        }
    }
}
