// Stand-in for com.pelvevel.biz.downloadCenter.SearchImplDownloadCenter: package searches on the Download Center's engine,
// whose index is the store's packagedocuments table (one row per package, fields named as the index fields).
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using com.pelvevel.biz.common;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.downloadCenter
{
    public partial class SearchImplDownloadCenter
    {
        internal const string Index = "packagedocuments";

        /// <summary>Index fields and the package members they fill.</summary>
        private static readonly Dictionary<string, string> PackageFields = new Dictionary<string, string>
        {
            { "PKG_ID", "packageId" }, { "PKG_NAME", "name" }, { "CATEGORY", "category" }, { "SUBCATEGORY", "subCategory" }, { "PKG_VERSION", "productVersion" }
        };

        /// <summary>
        /// The Download Center role server in the cloud of the Download Center's index-server client (global parameter), else of this
        /// web server's client (of any cloud when the client has none); null when there is none.
        /// </summary>
        public static DM2ContentIndexingEngine DownloadCenterEngine
        {
            get
            {
                object indexClient = new DM2WebDB.dmGlobalParam().GetGlobalParam(DM2WebLib.dmConstants.DGParams.DOWNLOAD_CENTER_INDEX_SERVER_CLIENTID.ToString());
                int cloudId = int.TryParse(indexClient?.ToString(), out int id) && id > 0 ? AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(id)
                    : AnalyticsEngineImpl.GetCloudIdByClientId(global::pelvevel.utils.WebUtilities.getDestinationClientID(false)).FirstOrDefault();
                CIServer server = AnalyticsEngineImpl.GetServers("Download Center", cloudId)?.First();
                JObject row = server == null ? null : Store.Rows("ciservers").First(r => (int?)r["cloudID"] == server.cloudID && (int?)r["clientId"] == server.clientId);
                return row == null ? null : new DM2ContentIndexingEngine { clientId = server.clientId, cIServerURL = server.cIServerURL, context = (string)row["context"] };
            }
        }

        /// <summary>The packages matching the request, paged; only the fields of RESPONSE_FIELD_LIST when it is given.</summary>
        public CVDownloadCenterResp Search(CVSearchReq request)
        {
            JObject req = IndexServer.ToJson(request);
            List<JObject> hits = Store.Rows(Index).Where(row => IndexServer.Matches(req, row)).ToList();
            int offset = Math.Max(0, request.searchProcessingInfo?.resultOffset ?? 0);
            long pageSize = request.searchProcessingInfo?.pageSize ?? 0;
            IEnumerable<JObject> page = hits.Skip(offset);
            string fieldList = request.searchProcessingInfo?.queryParams?.FirstOrDefault(p => p.param == "RESPONSE_FIELD_LIST")?.value;
            List<string> fields = string.IsNullOrEmpty(fieldList) ? PackageFields.Keys.ToList() : fieldList.Split(',').Select(f => f.Trim()).ToList();
            return new CVDownloadCenterResp
            {
                proccessingInfo = new GProcessingInfo { totalHits = hits.Count },
                searchResult = new GDownloadCenterResultItems
                {
                    packages = (pageSize > 0 ? page.Take((int)pageSize) : page).Select(row => Package(row, fields)).ToList()
                }
            };
        }

        private static AppMsg.DCPackage Package(JObject row, List<string> fields)
        {
            JObject package = new JObject();
            foreach (KeyValuePair<string, string> field in PackageFields.Where(f => fields.Contains(f.Key, StringComparer.OrdinalIgnoreCase)))
            {
                package[field.Value] = IndexServer.Field(row, field.Key);
            }
            return IndexServer.ToMessage<AppMsg.DCPackage>(package);
        }

        /// <summary>The index row of a package: searched as packageid, returned as PKG_ID.</summary>
        internal static JObject Document(JObject package)
        {
            return new JObject
            {
                ["CONTENTID"] = "dcpkg-" + package["packageId"],
                ["PACKAGEID"] = package["packageId"],
                ["PKG_ID"] = package["packageId"],
                ["PKG_NAME"] = package["name"],
                ["CATEGORY"] = package["category"],
                ["SUBCATEGORY"] = package["subCategory"],
                ["PKG_VERSION"] = package["productVersion"],
                ["MODIFIEDTIME"] = package["modifiedTime"] ?? 0
            };
        }
    }
}
