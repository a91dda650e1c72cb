// Stand-in for com.pelvevel.biz.cloud: index-server and Content Analyzer clouds (the store's ciservers rows), their roles and nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CommonMsg;
using CommServe;
using DM2WebLib;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.cloud
{
    public static partial class CloudConfigurationFactory
    {
        public static CloudConfiguration GetInstance(CloudInfo cloudInfo)
        {
            return new CloudConfiguration();
        }

        public static CloudConfiguration GetInstance(RoleOperation roleOperation)
        {
            return new CloudConfiguration();
        }

        public static CloudConfiguration GetInstance(NodeOperation nodeOperation)
        {
            return new CloudConfiguration();
        }
    }

    /// <summary>A cloud is a ciservers row: cloudID, engineName, serverType, isIndexServer, roles, nodes (client ids) and clientId (its first node).</summary>
    public partial class CloudConfiguration
    {
        public const string Table = "ciservers";

        public CloudOperationResp UpdateCloudInfo(int userId, CloudInfo cloudInfo, bool commit)
        {
            CloudOperationResp resp = new CloudOperationResp();
            if (cloudInfo.opType == OperationType.OP_CREATE)
            {
                if (string.IsNullOrWhiteSpace(cloudInfo.cloudName))
                {
                    throw new CustomException(1001, "Cloud name is missing");
                }
                if (Store.Rows(Table).Any(c => string.Equals((string)c["engineName"], cloudInfo.cloudName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new CustomException(12701, "A cloud named [" + cloudInfo.cloudName + "] exists already");
                }
                JObject row = new JObject
                {
                    ["engineName"] = cloudInfo.cloudName,
                    ["serverType"] = cloudInfo.serverType.ToString(),
                    ["isIndexServer"] = cloudInfo.serverType != CloudServerType.OS_CONTENTANALYZER,
                    ["siteModes"] = new JArray()
                };
                SetNodes(row, cloudInfo.nodes ?? new List<CvEntitiesMsg.ClientEntity>());
                row["roles"] = new JArray((cloudInfo.roles ?? new List<string>()).Distinct());
                resp.cloudId = Store.Insert(Table, row, "cloudID");
                return resp;
            }
            JObject cloud = Find(cloudInfo.cloudId);
            lock (Store.Sync)
            {
                if (cloudInfo.opType == OperationType.OP_DELETE)
                {
                    Store.Table(Table).Remove(cloud);
                }
                else
                {
                    cloud["engineName"] = string.IsNullOrWhiteSpace(cloudInfo.cloudName) ? cloud["engineName"] : cloudInfo.cloudName;
                    if (cloudInfo.nodes != null)
                    {
                        SetNodes(cloud, cloudInfo.nodes);
                    }
                    if (cloudInfo.roles != null)
                    {
                        cloud["roles"] = new JArray(cloudInfo.roles.Distinct());
                    }
                }
            }
            resp.cloudId = cloudInfo.cloudId;
            return resp;
        }

        /// <summary>Configures the cloud anew: its nodes and roles become those of the request.</summary>
        public GenericResp ReconfigureCloud(int userId, CloudInfo cloudInfo)
        {
            JObject cloud = Find(cloudInfo.cloudId);
            lock (Store.Sync)
            {
                SetNodes(cloud, cloudInfo.nodes ?? new List<CvEntitiesMsg.ClientEntity>());
                cloud["roles"] = new JArray((cloudInfo.roles ?? new List<string>()).Distinct());
            }
            return new GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        /// <summary>Adds (OP_CREATE), removes (OP_DELETE) or replaces (OP_EDIT) roles of the cloud.</summary>
        public GenericResp UpdateRoles(int userId, RoleOperation roleOperation)
        {
            JObject cloud = Find(roleOperation.cloudId);
            lock (Store.Sync)
            {
                cloud["roles"] = new JArray(Change(cloud["roles"]?.Values<string>(), roleOperation.roles ?? new List<string>(), roleOperation.opType));
            }
            return new GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        /// <summary>Adds (OP_CREATE), removes (OP_DELETE) or replaces (OP_EDIT) nodes of the cloud.</summary>
        public GenericResp UpdateNodeOperation(int userId, NodeOperation nodeOperation)
        {
            JObject cloud = Find(nodeOperation.cloudId);
            List<int> ids = (nodeOperation.nodes ?? new List<CvEntitiesMsg.ClientEntity>()).Select(ClientId).ToList();
            lock (Store.Sync)
            {
                List<int> nodes = Change(cloud["nodes"]?.Values<int>(), ids, nodeOperation.opType);
                cloud["nodes"] = new JArray(nodes);
                cloud["clientId"] = nodes.FirstOrDefault();
            }
            return new GenericResp { errorCode = 0, errorMessage = string.Empty };
        }

        private static List<T> Change<T>(IEnumerable<T> current, List<T> given, OperationType opType)
        {
            IEnumerable<T> list = current ?? Enumerable.Empty<T>();
            return (opType == OperationType.OP_CREATE ? list.Concat(given) : opType == OperationType.OP_DELETE ? list.Except(given) : given).Distinct().ToList();
        }

        public static JObject Find(int cloudId)
        {
            return Store.Rows(Table).FirstOrDefault(c => (int?)c["cloudID"] == cloudId)
                ?? throw new CustomException(12702, "Cloud [" + cloudId + "] not found");
        }

        private static void SetNodes(JObject cloud, List<CvEntitiesMsg.ClientEntity> nodes)
        {
            List<int> ids = nodes.Select(ClientId).Distinct().ToList();
            cloud["nodes"] = new JArray(ids);
            cloud["clientId"] = ids.FirstOrDefault();
        }

        /// <summary>The id of a client given by id or name; an unknown client is an error.</summary>
        public static int ClientId(CvEntitiesMsg.ClientEntity client)
        {
            JObject row = Store.Rows("clients").FirstOrDefault(c => (client.clientId > 0 && (int?)c["clientId"] == client.clientId)
                || (client.clientId <= 0 && string.Equals((string)c["clientName"], client.clientName, StringComparison.OrdinalIgnoreCase)));
            return (int?)row?["clientId"] ?? throw new CustomException(12712, "Client [" + (client.clientName ?? client.clientId.ToString()) + "] not found");
        }
    }

    public partial class CloudUtils
    {
        /// <summary>The package a client needs to host each server type.</summary>
        private static readonly Dictionary<CloudServerType, string> Packages = new Dictionary<CloudServerType, string>
        {
            { CloudServerType.OS_INDEXSERVER, "Index Store" }, { CloudServerType.CLUSTER_INDEXSERVER, "Index Store" }, { CloudServerType.OS_CONTENTANALYZER, "Content Analyzer" }
        };

        /// <summary>The clients with the server type's package (clients rows' packages), without those already in a cloud unless asked.</summary>
        public GetClientPropertiesResponse GetCloudClients(int userId, CloudServerType serverType, bool includeConfigured)
        {
            HashSet<int> configured = new HashSet<int>(Store.Rows(CloudConfiguration.Table).SelectMany(c => (c["nodes"]?.Values<int>() ?? Enumerable.Empty<int>()).Append((int?)c["clientId"] ?? 0)));
            return new GetClientPropertiesResponse
            {
                clientProperties = Store.Rows("clients")
                    .Where(c => c["packages"]?.Values<string>().Contains(Packages[serverType]) == true && (includeConfigured || !configured.Contains((int?)c["clientId"] ?? 0)))
                    .Select(c => c.ToObject<CvEntitiesMsg.ClientEntity>()).ToList()
            };
        }

        /// <summary>Configures a cluster index server (by id, else by name, created when new): its nodes and their index locations, disks and network.</summary>
        public CloudOperationResp IndexServerConfigure(int userId, IndexServerInfo info)
        {
            JObject cloud = Store.Rows(CloudConfiguration.Table).FirstOrDefault(c => (info.cloudId > 0 && (int?)c["cloudID"] == info.cloudId)
                || (info.cloudId <= 0 && string.Equals((string)c["engineName"], info.cloudName, StringComparison.OrdinalIgnoreCase)));
            if (cloud == null && (info.cloudId > 0 || string.IsNullOrWhiteSpace(info.cloudName)))
            {
                throw new CustomException(12702, "Index server [" + (info.cloudName ?? info.cloudId.ToString()) + "] not found");
            }
            List<JObject> nodes = (info.nodes ?? new List<IndexServerNodeInfo>()).Select(n => new JObject
            {
                ["clientId"] = CloudConfiguration.ClientId(new CvEntitiesMsg.ClientEntity { clientName = n.clientName }),
                ["indexLocation"] = n.indexLocation,
                ["diskCapacity"] = n.diskCapacity,
                ["networkInterface"] = n.networkInterface
            }).ToList();
            if (cloud == null)
            {
                cloud = new JObject { ["engineName"] = info.cloudName, ["isIndexServer"] = true, ["siteModes"] = new JArray(), ["roles"] = new JArray() };
                Store.Insert(CloudConfiguration.Table, cloud, "cloudID");
            }
            lock (Store.Sync)
            {
                cloud["serverType"] = CloudServerType.CLUSTER_INDEXSERVER.ToString();
                cloud["nodeProperties"] = new JArray(nodes);
                cloud["nodes"] = new JArray(nodes.Select(n => n["clientId"]));
                cloud["clientId"] = cloud["clientId"] ?? nodes.Select(n => (int)n["clientId"]).FirstOrDefault();
            }
            return new CloudOperationResp { cloudId = (int)cloud["cloudID"] };
        }
    }
}
