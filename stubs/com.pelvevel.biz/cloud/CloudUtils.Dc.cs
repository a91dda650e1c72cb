// Stand-in for com.pelvevel.biz.cloud.CloudUtils: an analytics cloud is a ciservers row of the client.
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.cloud
{
    public partial class CloudUtils
    {
        /// <summary>Cloud type 4 is the Download Center's analytics cloud; its engine serves that role.</summary>
        private const int DownloadCenterCloudType = 4;

        /// <summary>Creates an analytics cloud (search engine) on the client, listening on the port, with its index in indexPath.</summary>
        public static AppMsg.GenericResp CreateLegacyCloud(int userId, string cloudName, int clientId, int cloudType, string indexPath, int memory, int port)
        {
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            JObject client = Store.Rows("clients").FirstOrDefault(c => (int?)c["clientId"] == clientId);
            string role = cloudType == DownloadCenterCloudType ? "Download Center" : "Analytics";
            if (client == null)
            {
                return DM2WebDB.DownloadCenter.dbDCLookupEntity.Error(resp, 10412, "Invalid client id [" + clientId + "]");
            }
            if (string.IsNullOrEmpty(indexPath) || port <= 0)
            {
                return DM2WebDB.DownloadCenter.dbDCLookupEntity.Error(resp, 10410, "Invalid index location or port number");
            }
            lock (Store.Sync)
            {
                if (Store.Table("ciservers").Any(r => (int?)r["clientId"] == clientId && (r["roles"]?.Values<string>().Contains(role) ?? false)))
                {
                    return DM2WebDB.DownloadCenter.dbDCLookupEntity.Error(resp, (int)common.IRConstants.DM2ErrorCodes.CLOUD_ALREADY_EXISTS, "Cloud already exists on client [" + clientId + "]");
                }
                Store.Insert("ciservers", new JObject
                {
                    ["clientId"] = clientId,
                    ["cIServerURL"] = "http://" + client["hostName"] + ":" + port,
                    ["engineName"] = string.IsNullOrEmpty(cloudName) ? client["clientName"] + "_" + role.Replace(" ", "") : cloudName,
                    ["isIndexServer"] = false,
                    ["roles"] = new JArray(role),
                    ["siteModes"] = new JArray(),
                    ["context"] = "downloadcenter",
                    ["indexPath"] = indexPath,
                    ["memory"] = memory,
                    ["createdBy"] = userId
                }, "cloudID");
            }
            return resp;
        }
    }
}
