// Stand-in for the search layer's internals: turns index rows into the search messages.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    internal static partial class SearchResults
    {
        /// <summary>Result-item members and the index fields they are read from.</summary>
        private static readonly Dictionary<string, string> ItemFields = new Dictionary<string, string>
        {
            { "documentId", "CONTENTID" }, { "fileName", "FILE_NAME" }, { "filePath", "FOLDER" }, { "appId", "APPID" },
            { "dataType", "DATA_TYPE" }, { "aFileId", "AFILEID" }, { "aFileOffset", "AFILEOFFSET" }, { "commcellNo", "COMMCELLNO" },
            { "jobId", "JOBID" }, { "backupTime", "BACKUPTIME" }, { "turboGuid", "CV_TURBO_GUID" }, { "dateDeleted", "DATE_DELETED" },
            { "clientId", "CLIENTID" }, { "size", "SIZEINKB" }
        };

        public static JObject Item(JObject row)
        {
            JObject item = new JObject();
            foreach (KeyValuePair<string, string> field in ItemFields)
            {
                JToken value = IndexServer.Field(row, field.Value);
                if (value != null)
                {
                    item[field.Key] = value.DeepClone();
                }
            }
            item["appSpecific"] = AppSpecific(row);
            return item;
        }

        /// <summary>A search response: items of the page (none for statistics only), hit count, size sum, statistics.</summary>
        public static T Response<T>(IndexSearchResult result, List<JObject> page)
        {
            JObject resp = new JObject
            {
                ["proccessingInfo"] = new JObject
                {
                    ["totalHits"] = (long)result.Hits.Count,
                    ["totalSize"] = result.Hits.Sum(IndexServer.SizeInKB)
                },
                ["facetResults"] = new JObject { ["statsResult"] = result.StatsResult }
            };
            if (page != null)
            {
                resp["searchResult"] = new JObject { ["resultItem"] = new JArray(page.Select(Item)) };
            }
            return IndexServer.ToMessage<T>(resp);
        }

        /// <summary>A request of the given user and site mode, as JSON.</summary>
        public static JObject Request(string user, int mode)
        {
            return new JObject
            {
                ["mode"] = ((SiteMode)mode).ToString(),
                ["userInformation"] = new JObject { ["userName"] = user }
            };
        }

        public static JObject Group(string field, params string[] values)
        {
            return new JObject
            {
                ["filter"] = new JObject
                {
                    ["filters"] = new JArray(new JObject { ["field"] = field, ["fieldValues"] = new JObject { ["values"] = new JArray(values) } })
                }
            };
        }

        /// <summary>The rows a user sees in a site mode, within one subclient if given.</summary>
        public static Func<JObject, bool> Scope(string user, int mode, int? subclient)
        {
            JObject req = Request(user, mode);
            if (subclient.HasValue && subclient.Value > 0)
            {
                req["advSearchGrp"] = new JObject { ["commonFilter"] = new JArray(Group("APPID", subclient.Value.ToString())) };
            }
            return row => IndexServer.Matches(req, row);
        }

        /// <summary>The folders directly under root (all top folders for an empty root or "*").</summary>
        public static BrowseData Folders(string user, int mode, string root)
        {
            Func<JObject, bool> scope = Scope(user, mode, null);
            List<JObject> rows = Store.Rows(IndexServer.Table).Where(scope).ToList();
            string parent = string.IsNullOrEmpty(root) || root == "*" ? string.Empty : root.TrimEnd('/', '\\');
            List<string> folders = rows.Select(r => ChildFolder(IndexServer.Text(IndexServer.Field(r, "FOLDER")), parent))
                .Where(f => f != null)
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            JObject data = new JObject
            {
                ["name"] = parent.Substring(parent.LastIndexOfAny(new[] { '/', '\\' }) + 1),
                ["path"] = parent,
                ["children"] = new JArray(folders.Select(f => new JObject
                {
                    ["name"] = f.Substring(f.LastIndexOfAny(new[] { '/', '\\' }) + 1),
                    ["path"] = f
                }))
            };
            return IndexServer.ToMessage<BrowseData>(data);
        }

        /// <summary>The folder one level below parent on the way to folder, or null when folder is not below parent.</summary>
        private static string ChildFolder(string folder, string parent)
        {
            char[] separators = { '/', '\\' };
            folder = folder?.TrimEnd(separators);
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            string prefix = string.Empty;
            string rest = folder;
            if (parent.Length > 0)
            {
                if (folder.Length <= parent.Length + 1 || !folder.StartsWith(parent, StringComparison.OrdinalIgnoreCase) || Array.IndexOf(separators, folder[parent.Length]) < 0)
                {
                    return null;
                }
                prefix = folder.Substring(0, parent.Length + 1);
                rest = folder.Substring(parent.Length + 1);
            }
            int end = rest.IndexOfAny(separators, parent.Length == 0 && Array.IndexOf(separators, rest[0]) >= 0 ? 1 : 0);
            return prefix + (end < 0 ? rest : rest.Substring(0, end));
        }

        /// <summary>Whether the row is in the request's scope (cloud is the whole index; client and app id when given) and, with items, is one of them.</summary>
        private static bool InScope(AppMsg.CVCentralIndexItemReq req, JObject row)
        {
            if ((req.clientId > 0 && !IndexServer.ValueMatches(IndexServer.Field(row, "CLIENTID"), req.clientId.ToString()))
                || (req.appId > 0 && !IndexServer.ValueMatches(IndexServer.Field(row, "APPID"), req.appId.ToString())))
            {
                return false;
            }
            return req.items == null || req.items.Count == 0 || req.items.Any(item => ItemMatches(item, row));
        }

        /// <summary>An item names a row by its content id and/or by field values.</summary>
        private static bool ItemMatches(AppMsg.CVCentralIndexItem item, JObject row)
        {
            if (string.IsNullOrEmpty(item?.contentId) && (item?.fields == null || item.fields.Count == 0))
            {
                return false;
            }
            return (string.IsNullOrEmpty(item.contentId) || IndexServer.ValueMatches(IndexServer.Field(row, "CONTENTID"), item.contentId))
                && (item.fields ?? new List<AppMsg.NameValueMap>()).All(f => IndexServer.ValueMatches(IndexServer.Field(row, f.name), f.value));
        }

        /// <summary>A deleted item: DATE_DELETED set, or IS_VISIBLE false.</summary>
        private static bool IsDeleted(JObject row)
        {
            long.TryParse(IndexServer.Text(IndexServer.Field(row, "DATE_DELETED")), out long dateDeleted);
            return dateDeleted > 0 || IndexServer.Text(IndexServer.Field(row, "IS_VISIBLE")) == "false";
        }

        private static AppMsg.CVCentralIndexItem IndexItem(JObject row)
        {
            return new AppMsg.CVCentralIndexItem
            {
                contentId = IndexServer.Text(IndexServer.Field(row, "CONTENTID")),
                fields = row.Properties().Where(p => IndexServer.Text(p.Value) != null)
                    .Select(p => new AppMsg.NameValueMap { name = p.Name, value = IndexServer.Text(p.Value) }).ToList()
            };
        }

        /// <summary>
        /// The items linked to the asked ones: going down, the rows whose parent field holds an item's child field;
        /// going up, the rows whose child field holds an item's parent field; repeated to the ends.
        /// </summary>
        public static AppMsg.CVCentralIndexItemResp AllNodes(AppMsg.CVCentralIndexItemReq req, string parentField, string childField,
            bool includeCurrentItem, bool topToBottom, bool includeDeletedItems)
        {
            List<JObject> rows = Store.Rows(IndexServer.Table).Where(r => includeDeletedItems || !IsDeleted(r)).ToList();
            List<JObject> start = req?.items?.Count > 0 ? rows.Where(r => InScope(req, r)).ToList() : new List<JObject>();
            string from = topToBottom ? childField : parentField;
            string to = topToBottom ? parentField : childField;
            List<JObject> found = includeCurrentItem ? new List<JObject>(start) : new List<JObject>();
            Queue<JObject> pending = new Queue<JObject>(start);
            HashSet<JObject> seen = new HashSet<JObject>(start);
            while (pending.Count > 0)
            {
                string key = IndexServer.Text(IndexServer.Field(pending.Dequeue(), from));
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
                foreach (JObject next in rows.Where(r => !seen.Contains(r) && string.Equals(IndexServer.Text(IndexServer.Field(r, to)), key, StringComparison.OrdinalIgnoreCase)))
                {
                    seen.Add(next);
                    found.Add(next);
                    pending.Enqueue(next);
                }
            }
            return new AppMsg.CVCentralIndexItemResp
            {
                items = found.Select(IndexItem).ToList(),
                error = new AppMsg.GenericResp { errorCode = 0 }
            };
        }

        /// <summary>Removes the asked items of the scope (only those marked deleted when pruning).</summary>
        public static AppMsg.GenericResp EraseItems(AppMsg.CVCentralIndexItemReq req, bool deletedOnly)
        {
            if (req == null || (!deletedOnly && (req.items == null || req.items.Count == 0)))
            {
                return new AppMsg.GenericResp { errorCode = 3009, errorMessage = "No items provided" };
            }
            lock (Store.Sync)
            {
                Store.Table(IndexServer.Table).RemoveAll(r => InScope(req, r) && (!deletedOnly || IsDeleted(r)));
            }
            return new AppMsg.GenericResp { errorCode = 0 };
        }
    }
}
