// Stand-in for com.pelvevel.biz.cloud.CloudSchemaManager: the schema cache of data sources (fields of their indexed items).
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using com.pelvevel.biz.indexing.datacontract;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.cloud
{
    /// <summary>A data source is a datasources row (datasourceId, cloudId, collection); its items are the documents with its DATASOURCEID.</summary>
    public partial class CloudSchemaManager
    {
        public const string CacheKeyPrefix = "CloudSchema_";

        public ErrorInfo SyncSchemaInfo(int userId, int datasourceId, bool forceSync)
        {
            JObject datasource = Store.Rows("datasources").FirstOrDefault(d => (int?)d["datasourceId"] == datasourceId);
            return datasource == null ? new ErrorInfo(1001, "Data source [" + datasourceId + "] not found") : Sync(datasourceId, forceSync, () => Fields(datasourceId));
        }

        public ErrorInfo SyncSchemaInfo(int userId, int cloudId, string collection, bool forceSync)
        {
            List<int> ids = Store.Rows("datasources").Where(d => (int?)d["cloudId"] == cloudId && string.Equals((string)d["collection"], collection, StringComparison.OrdinalIgnoreCase))
                .Select(d => (int)d["datasourceId"]).ToList();
            if (ids.Count == 0)
            {
                return new ErrorInfo(1001, "No data source of cloud [" + cloudId + "] in collection [" + collection + "]");
            }
            ids.ForEach(id => Sync(id, forceSync, () => Fields(id)));
            return new ErrorInfo();
        }

        /// <summary>Reads the schema of the data source from the given Solr (its schema/fields) into the cache.</summary>
        public ErrorInfo FetchSchemaDevMode(int userId, int datasourceId, string solrUrl)
        {
            HttpUtil.HttpResp resp = HttpUtil.HttpGet(new HttpUtil.HttpReq { inputUrl = HttpUtil.CombineUrl(solrUrl, "schema/fields?wt=json") });
            if (resp.statusCode != System.Net.HttpStatusCode.OK)
            {
                return new ErrorInfo((int)resp.statusCode, resp.responseString ?? resp.exceptionStr);
            }
            List<string> fields = JObject.Parse(resp.responseString)["fields"].Select(f => (string)f["name"]).ToList();
            return Sync(datasourceId, true, () => fields);
        }

        private static ErrorInfo Sync(int datasourceId, bool forceSync, Func<List<string>> fields)
        {
            string key = CacheKeyPrefix + datasourceId;
            if (forceSync || CacheImpl.Get(key) == null)
            {
                CacheImpl.AddWithNoExpiration(key, fields());
            }
            return new ErrorInfo();
        }

        private static List<string> Fields(int datasourceId)
        {
            return Store.Rows(IndexServer.Table).Where(d => IndexServer.ValueMatches(IndexServer.Field(d, "DATASOURCEID"), datasourceId.ToString()))
                .SelectMany(d => d.Properties().Select(p => p.Name)).Distinct().OrderBy(n => n, StringComparer.Ordinal).ToList();
        }
    }
}

namespace com.pelvevel.biz.indexing.datacontract
{
    public partial class ErrorInfo
    {
        public int errorCode;
        public string errorMessage;

        public ErrorInfo()
        {
        }

        public ErrorInfo(int errorCode, string errorMessage)
        {
            this.errorCode = errorCode;
            this.errorMessage = errorMessage;
        }
    }
}
