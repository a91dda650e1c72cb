// Stand-in for the CommServe's download and container readers: download rows, container ids, search templates, analytics servers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmDownload
    {
        /// <summary>The id of the container (download set) the download belongs to; null when either is unknown.</summary>
        public int? GetDownloadsetContainerId(string downloadId)
        {
            JObject download = global::com.pelvevel.biz.restore.Downloads.Find(downloadId);
            return (int?)global::com.pelvevel.biz.container.ContainerStore.Find(0, (string)download?["containerGuid"])?["containerId"];
        }

        public void InsertDownloadOptions(string downloadId, string options)
        {
            lock (Store.Sync)
            {
                JObject download = global::com.pelvevel.biz.restore.Downloads.Find(downloadId) ?? throw new DM2WebLib.CustomException(3018, "Download not found");
                download["options"] = options;
            }
        }
    }

    public partial class dmContainer
    {
        public enum Container_Access
        {
            View = 1,
            Edit = 2
        }

        public int? GetContainerId(string containerGuid)
        {
            return (int?)global::com.pelvevel.biz.container.ContainerStore.Find(0, containerGuid)?["containerId"];
        }
    }

    public partial class dmQuery
    {
        /// <summary>The stored queries of the user and container (the null GUID for both gives the shared search templates), with their names.</summary>
        public DataTable Select(string userGuid, DMQueryAttributes opt, string containerGuid)
        {
            DataTable table = new DataTable();
            table.Columns.Add(Columns.QueryName.ToString());
            table.Columns.Add(Columns.QueryXml.ToString());
            foreach (JObject q in Store.Rows("queries").Where(q => string.Equals((string)q["userGuid"], userGuid, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)q["containerGuid"], containerGuid, StringComparison.OrdinalIgnoreCase)))
            {
                table.Rows.Add((string)q["queryName"], (string)q["queryXml"]);
            }
            return table;
        }
    }

    public partial class dmClient
    {
        /// <summary>
        /// The analytics servers of the cloud (any when 0) and type (1 index server, 2 search engine, 0 any) that have the roles (comma list;
        /// all of them when roleOp is AND, else any) and on whose client the user holds the permission.
        /// </summary>
        public AppMsg.IndexServerListResp AnalyticsServersWithPermission(int userId, int permissionId, int cloudId, int cloudType, string roleIds, string roleOp)
        {
            List<string> roles = (roleIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToList();
            Func<JObject, bool> hasRoles = row =>
            {
                List<string> own = row["roles"]?.Values<string>().ToList() ?? new List<string>();
                Func<string, bool> has = r => own.Contains(r, StringComparer.OrdinalIgnoreCase);
                return roles.Count == 0 || (string.Equals(roleOp, "AND", StringComparison.OrdinalIgnoreCase) ? roles.All(has) : roles.Any(has));
            };
            return new AppMsg.IndexServerListResp
            {
                indexServers = Store.Rows("ciservers").Where(r => (cloudId <= 0 || (int?)r["cloudID"] == cloudId)
                        && (cloudType <= 0 || ((bool?)r["isIndexServer"] == true) == (cloudType == 1))
                        && hasRoles(r)
                        && UserDirectory.PermissionsOf(userId, "CLIENT", (int)CvEntitiesMsg.EntityType.CLIENT, (int?)r["clientId"] ?? 0).Any(p => (int?)p["permissionId"] == permissionId))
                    .Select(r => CommServe.IndexServer.ToMessage<DM2ContentIndexingMsg.CIServer>(r)).ToList()
            };
        }
    }
}
