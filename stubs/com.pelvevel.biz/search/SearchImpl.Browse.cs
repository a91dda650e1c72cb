// Stand-in for com.pelvevel.biz.search.SearchImpl's point-in-time compare: the items of two time ranges, compared per item, as CSV.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        private static readonly string[] VersionFields = { "CONTENTID", "JOBID", "BACKUPTIME", "CV_TURBO_GUID" };

        /// <summary>
        /// The items the search finds backed up within each time range (the latest version per COLLAPSE_FIELD, else per item),
        /// each marked ADDED, DELETED, MODIFIED or UNCHANGED from the first range to the second; one CSV row per item with the
        /// RESPONSE_FIELD_LIST columns.
        /// </summary>
        private static Stream Compare(PITCompareSearchReq req)
        {
            JObject search = IndexServer.ToJson(req.searchReq);
            string key = IndexServer.Parameter(search, "COLLAPSE_FIELD") ?? "CONTENTID";
            Dictionary<string, JObject> first = InRange(search, req.timeRange1, key), second = InRange(search, req.timeRange2, key);
            List<string> columns = (IndexServer.Parameter(search, "RESPONSE_FIELD_LIST") ?? key + ",COMPARE_RESULT").Split(',').ToList();
            StringBuilder csv = new StringBuilder(string.Join(",", columns.Select(Csv)) + "\n");
            foreach (string id in first.Keys.Union(second.Keys).OrderBy(k => k, StringComparer.Ordinal))
            {
                first.TryGetValue(id, out JObject before);
                second.TryGetValue(id, out JObject after);
                string result = before == null ? "ADDED" : after == null ? "DELETED" : SameContent(before, after) ? "UNCHANGED" : "MODIFIED";
                JObject row = after ?? before;
                csv.Append(string.Join(",", columns.Select(c => Csv(c == "COMPARE_RESULT" ? result : IndexServer.Text(IndexServer.Field(row, c)))))).Append('\n');
            }
            return new MemoryStream(Encoding.UTF8.GetBytes(csv.ToString()));
        }

        private static Dictionary<string, JObject> InRange(JObject search, CvEntitiesMsg.CVTimeRange range, string key)
        {
            long from = range?.fromTime ?? 0, to = range?.toTime ?? 0;
            List<JObject> hits = Store.Rows(IndexServer.Table).Where(row => IndexServer.Matches(search, row)).Where(row =>
            {
                long time = (long?)IndexServer.Field(row, "BACKUPTIME") ?? 0;
                return time >= from && (to <= 0 || time <= to);
            }).ToList();
            return IndexServer.Collapse(search, hits).GroupBy(h => IndexServer.Text(IndexServer.Field(h, key)) ?? string.Empty).ToDictionary(g => g.Key, g => g.First());
        }

        private static bool SameContent(JObject before, JObject after)
        {
            Func<JObject, JObject> content = row => new JObject(row.Properties().Where(p => !VersionFields.Contains(p.Name, StringComparer.OrdinalIgnoreCase)));
            return JToken.DeepEquals(content(before), content(after));
        }

        private static string Csv(string value)
        {
            value = value ?? string.Empty;
            return value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
