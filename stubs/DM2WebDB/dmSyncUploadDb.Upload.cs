// Stand-in for DM2WebDB.dmSyncUploadDb: the sync-upload cache table, one "uploads" row per upload request, closed once its file is moved.
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmSyncUploadDb
    {
        public long AddCacheInfo(JObject row)
        {
            return Store.Insert("uploads", row, "requestId");
        }

        /// <summary>The row of a request that is still open; null when there is none.</summary>
        public JObject GetCacheRow(long requestId)
        {
            return Store.Rows("uploads").FirstOrDefault(r => (long?)r["requestId"] == requestId && !((bool?)r["closed"] ?? false));
        }

        public void CloseCacheInfo(long requestId)
        {
            GetCacheRow(requestId)["closed"] = true;
        }

        /// <summary>The cache row of a request still being uploaded or copied; no path when there is none.</summary>
        public void GetCacheInfo(long requestId, ref int appId, ref int clientId, ref string destPath, ref string machGUID, ref long fileSize, ref long modTime, ref int flags)
        {
            JObject row = GetCacheRow(requestId);
            if (row != null)
            {
                appId = (int)row["appId"];
                clientId = (int)row["clientId"];
                destPath = (string)row["destPath"];
                machGUID = new dmClient().GetClientGUID(clientId);
                fileSize = (long)row["fileSize"];
                modTime = (long?)row["modTime"] ?? 0;
                flags = (int)row["flags"];
            }
        }

        public void GetCacheInfo(long requestId, out int flag, out int totalPass, out string path, out int completedPass, out long uploadedBytes, out long operationStart, out int clientId)
        {
            JObject row = GetCacheRow(requestId);
            flag = (int?)row?["flags"] ?? 0;
            totalPass = completedPass = (int?)row?["completedPass"] ?? 0;
            path = (string)row?["destPath"];
            uploadedBytes = (long?)row?["uploadedBytes"] ?? 0;
            operationStart = (long?)row?["operationStart"] ?? 0;
            clientId = (int?)row?["clientId"] ?? 0;
        }
    }
}
