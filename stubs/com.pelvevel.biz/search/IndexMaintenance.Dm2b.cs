// Stand-in for the index server's ingestion and maintenance calls: adds, changes, counts and removes rows of the `documents` table.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    internal static partial class IndexMaintenance
    {
        /// <summary>Adds each item as a row (CONTENTID, the request's client and app, the item's fields), replacing a row of the same CONTENTID.</summary>
        public static int Insert(int clientId, int appId, List<AppMsg.CVCentralIndexItem> items)
        {
            if (items == null || items.Count == 0)
            {
                throw new DM2WebLib.CustomException(3009, "No items provided");
            }
            lock (Store.Sync)
            {
                List<JObject> rows = Store.Table(IndexServer.Table);
                foreach (AppMsg.CVCentralIndexItem item in items)
                {
                    JObject row = new JObject { ["CONTENTID"] = item.contentId ?? Guid.NewGuid().ToString() };
                    if (clientId > 0)
                    {
                        row["CLIENTID"] = clientId;
                    }
                    if (appId > 0)
                    {
                        row["APPID"] = appId;
                    }
                    foreach (AppMsg.NameValueMap field in item.fields ?? new List<AppMsg.NameValueMap>())
                    {
                        row[field.name] = field.value;
                    }
                    rows.RemoveAll(r => string.Equals(IndexServer.Text(IndexServer.Field(r, "CONTENTID")), (string)row["CONTENTID"], StringComparison.OrdinalIgnoreCase));
                    rows.Add(row);
                }
            }
            return items.Count;
        }

        /// <summary>The rows of the named items (all rows of the request's client and app when it names none).</summary>
        public static List<JObject> Named(AppMsg.CVCentralIndexItemReq req)
        {
            List<string> ids = req?.items?.Select(i => i.contentId).ToList() ?? new List<string>();
            return Store.Rows(IndexServer.Table).Where(r => ids.Count > 0
                ? ids.Any(id => string.Equals(IndexServer.Text(IndexServer.Field(r, "CONTENTID")), id, StringComparison.OrdinalIgnoreCase))
                : Of(req?.clientId ?? 0, req?.appId ?? 0)(r)).ToList();
        }

        /// <summary>Rows of the client and app (any when 0).</summary>
        public static Func<JObject, bool> Of(int clientId, int appId)
        {
            return r => (clientId <= 0 || IndexServer.ValueMatches(IndexServer.Field(r, "CLIENTID"), clientId.ToString()))
                && (appId <= 0 || IndexServer.ValueMatches(IndexServer.Field(r, "APPID"), appId.ToString()));
        }

        public static int Change(IEnumerable<JObject> rows, Action<JObject> change)
        {
            lock (Store.Sync)
            {
                List<JObject> list = rows.ToList();
                list.ForEach(change);
                return list.Count;
            }
        }

        public static int Remove(Func<JObject, bool> match)
        {
            lock (Store.Sync)
            {
                return Store.Table(IndexServer.Table).RemoveAll(r => match(r));
            }
        }

        /// <summary>Rows of the client and app whose MODIFIEDTIME lies more than the retention days back.</summary>
        public static int ApplyRetention(int clientId, int appId, int retentionDays)
        {
            if (retentionDays <= 0)
            {
                throw new DM2WebLib.CustomException(1001, "Retention days must be positive");
            }
            long cutoff = DateTimeOffset.UtcNow.AddDays(-retentionDays).ToUnixTimeSeconds();
            return Remove(r => Of(clientId, appId)(r) && (long?)IndexServer.Field(r, "MODIFIEDTIME") < cutoff);
        }

        /// <summary>Counts the rows of the client and app and records the count and size in the idxstats table.</summary>
        public static AppMsg.GenericResp Stats(int clientId, int appId)
        {
            List<JObject> rows = Store.Rows(IndexServer.Table).Where(Of(clientId, appId)).ToList();
            Store.Insert("idxstats", new JObject
            {
                ["clientId"] = clientId,
                ["appId"] = appId,
                ["items"] = rows.Count,
                ["sizeInKB"] = rows.Sum(IndexServer.SizeInKB),
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            });
            return Count(rows.Count);
        }

        public static AppMsg.GenericResp Count(int count)
        {
            return new AppMsg.GenericResp { errorCode = 0, errorMessage = count.ToString() };
        }

        public static AppMsg.CVCentralIndexItem Item(JObject row)
        {
            return new AppMsg.CVCentralIndexItem
            {
                contentId = IndexServer.Text(IndexServer.Field(row, "CONTENTID")),
                fields = row.Properties().Where(p => IndexServer.Text(p.Value) != null).Select(p => new AppMsg.NameValueMap { name = p.Name, value = IndexServer.Text(p.Value) }).ToList()
            };
        }

        public static AppMsg.GenericResp Error(Exception ex)
        {
            return new AppMsg.GenericResp { errorCode = (ex as DM2WebLib.CustomException)?.ErrorCode ?? 1003, errorMessage = ex.Message };
        }

        private static AppMsg.GenericResp Run(Func<int> work)
        {
            try
            {
                return Count(work());
            }
            catch (DM2WebLib.CustomException ex)
            {
                return Error(ex);
            }
        }

        public static AppMsg.GenericResp InsertItems(AppMsg.CVCentralIndexItemReq req)
        {
            return Run(() => Insert(req?.clientId ?? 0, req?.appId ?? 0, req?.items));
        }

        /// <summary>The named items inherit their parent's permissions again (INHERIT_PERMISSIONS).</summary>
        public static AppMsg.GenericResp EnableInheritance(AppMsg.CVCentralIndexItemReq req)
        {
            return Run(() => Change(Named(req), r => r["INHERIT_PERMISSIONS"] = true));
        }

        public static AppMsg.GenericResp Retention(int clientId, int appId, int retentionDays)
        {
            return Run(() => ApplyRetention(clientId, appId, retentionDays));
        }

        /// <summary>The mailbox's items are set back to "not content indexed" (CISTATE 0), so that they are indexed again.</summary>
        public static AppMsg.GenericResp Reparation(AppMsg.ExchangeIdxReparationReq req)
        {
            return Run(() => Change(Store.Rows(IndexServer.Table).Where(Of(req.clientId, req.appId)), r => r["CISTATE"] = "0"));
        }

        /// <summary>Removes the soft-deleted items of the client and app.</summary>
        public static AppMsg.GenericResp Reclaim(int clientId, int appId)
        {
            string[] deleted = { Pelvevel.InfoRetrieval.Constants.Constants.CI_STATE_SOFT_DELETED, Pelvevel.InfoRetrieval.Constants.Constants.CI_STATE_RECURSIVE_SOFT_DELETED };
            return Run(() => Remove(r => Of(clientId, appId)(r) && deleted.Contains(IndexServer.Text(IndexServer.Field(r, "CISTATE")))));
        }

        /// <summary>The named items with their fields; a collect also marks them COLLECTED.</summary>
        public static AppMsg.CVCentralIndexItemResp Collect(AppMsg.CVCentralIndexItemReq req, bool collect)
        {
            List<JObject> rows = Named(req);
            if (collect)
            {
                Change(rows, r => r["COLLECTED"] = true);
            }
            return new AppMsg.CVCentralIndexItemResp { items = rows.Select(Item).ToList(), error = Count(rows.Count) };
        }

        /// <summary>Drops the stored preview text (CONTENT) of the named items.</summary>
        public static AppMsg.GenericAsyncResp PreviewRetention(AppMsg.CVCentralIndexItemReq req)
        {
            int count = Change(Named(req), r => r.Remove("CONTENT"));
            return new AppMsg.GenericAsyncResp { errorCode = 0, errorMessage = count.ToString() };
        }
    }
}
