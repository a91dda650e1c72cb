// Stand-in for the native analytics wrapper ManagedCVAnalyticsOperation: starts index-server autoscale jobs (jobs rows).
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace CVCICliWrapper
{
    public partial class ManagedCVAnalyticsOperation
    {
        /// <summary>Starts the autoscale job of the cluster index server whose client is given, onto the destination node if any.</summary>
        public int StartIndexAutoscaleJob(int clusterClientId, int destinationClientId, ref ulong jobId, ref int errorCode, ref string errMsg)
        {
            JObject cluster = Store.Rows("ciservers").FirstOrDefault(c => (int?)c["clientId"] == clusterClientId && (string)c["serverType"] == "CLUSTER_INDEXSERVER");
            if (cluster == null)
            {
                errorCode = 12743;
                errMsg = "Client [" + clusterClientId + "] is not a cluster index server";
                return errorCode;
            }
            jobId = (ulong)Store.Insert("jobs", new JObject
            {
                ["jobType"] = "Index Autoscale",
                ["clientId"] = clusterClientId,
                ["cloudId"] = cluster["cloudID"],
                ["destinationClientId"] = destinationClientId,
                ["status"] = "Running",
                ["startTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            }, "jobId");
            errorCode = 0;
            errMsg = string.Empty;
            return 0;
        }
    }
}
