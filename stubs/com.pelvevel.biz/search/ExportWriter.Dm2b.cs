// Stand-in for the search layer's export writers, point-in-time compare and async tasks: over the `documents` and `asynctasks` tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    internal static partial class ExportWriter
    {
        public const int Json = 1;

        /// <summary>The rows as a JSON array (writer 1) or as CSV with one column per field, in the order first met.</summary>
        public static byte[] Write(List<JObject> rows, int writer)
        {
            if (writer == Json)
            {
                return Encoding.UTF8.GetBytes(new JArray(rows).ToString());
            }
            List<string> columns = rows.SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().ToList();
            StringBuilder csv = new StringBuilder(string.Join(",", columns.Select(Quote))).Append('\n');
            foreach (JObject row in rows)
            {
                csv.Append(string.Join(",", columns.Select(c => Quote(IndexServer.Text(row[c]) ?? string.Empty)))).Append('\n');
            }
            return Encoding.UTF8.GetBytes(csv.ToString());
        }

        private static string Quote(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Compares the matching items at two points in time: per path (FOLDER/FILE_NAME), the latest version (MODIFIEDTIME) within each
        /// time range; STATUS is Added, Deleted, Modified or Unchanged from the first to the second.
        /// </summary>
        public static byte[] Compare(PITCompareSearchReq req, int outputType)
        {
            if (req.timeRange1 == null || req.timeRange2 == null)
            {
                throw new DM2WebLib.CustomException(1001, "Two time ranges are needed");
            }
            JObject search = IndexServer.ToJson(req.searchReq);
            List<JObject> hits = Store.Rows(IndexServer.Table).Where(r => IndexServer.Matches(search, r)).ToList();
            string key = IndexServer.Parameter(search, "COLLAPSE_FIELD"), time = IndexServer.Parameter(search, "COLLAPSE_SORT")?.Split(' ')[0] ?? "MODIFIEDTIME";
            Dictionary<string, JObject> first = Latest(hits, req.timeRange1, key, time), second = Latest(hits, req.timeRange2, key, time);
            List<JObject> rows = first.Keys.Union(second.Keys).OrderBy(p => p, StringComparer.Ordinal).Select(path =>
            {
                first.TryGetValue(path, out JObject a);
                second.TryGetValue(path, out JObject b);
                string status = a == null ? "Added" : b == null ? "Deleted" : a == b ? "Unchanged" : "Modified";
                return new JObject
                {
                    ["PATH"] = path,
                    ["STATUS"] = status,
                    ["CONTENTID1"] = IndexServer.Text(IndexServer.Field(a, "CONTENTID")),
                    ["CONTENTID2"] = IndexServer.Text(IndexServer.Field(b, "CONTENTID"))
                };
            }).ToList();
            return Write(rows, outputType);
        }

        /// <summary>Per item (the request's COLLAPSE_FIELD, else the path), its latest version by the time field within the range.</summary>
        private static Dictionary<string, JObject> Latest(List<JObject> hits, CvEntitiesMsg.CVTimeRange range, string key, string time)
        {
            return hits.Where(h => (long?)IndexServer.Field(h, time) >= range.fromTime && (long?)IndexServer.Field(h, time) <= range.toTime)
                .GroupBy(h => key != null ? IndexServer.Text(IndexServer.Field(h, key)) : IndexServer.Text(IndexServer.Field(h, "FOLDER")) + "/" + IndexServer.Text(IndexServer.Field(h, "FILE_NAME")))
                .ToDictionary(g => g.Key, g => g.OrderByDescending(h => (long)IndexServer.Field(h, time)).First());
        }
    }

    internal static partial class AsyncTasks
    {
        private const string Table = "asynctasks";

        public static AsyncTaskResp Begin(AsyncTaskReq req)
        {
            if (string.IsNullOrEmpty(req?.taskType))
            {
                return Failed(1001, "No task type provided");
            }
            JObject row = new JObject
            {
                ["taskId"] = Guid.NewGuid().ToString(),
                ["taskType"] = req.taskType,
                ["status"] = "Running",
                ["progress"] = 0,
                ["startTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            lock (Store.Sync)
            {
                Store.Table(Table).Add(row);
            }
            return Resp(row);
        }

        public static AsyncTaskResp Poll(AsyncTaskReq req)
        {
            JObject row = Find(req);
            return row == null ? Failed(3018, "Task not found") : Resp(row);
        }

        /// <summary>Ends a running task: it is then complete.</summary>
        public static AsyncTaskResp End(AsyncTaskReq req)
        {
            JObject row = Find(req);
            if (row == null)
            {
                return Failed(3018, "Task not found");
            }
            lock (Store.Sync)
            {
                if ((string)row["status"] != "Running")
                {
                    return Failed(1001, "Task has already ended");
                }
                row["status"] = "Completed";
                row["progress"] = 100;
                row["endTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            return Resp(row);
        }

        private static JObject Find(AsyncTaskReq req)
        {
            return Store.Rows(Table).FirstOrDefault(t => (string)t["taskId"] == req?.taskId);
        }

        private static AsyncTaskResp Resp(JObject row)
        {
            return new AsyncTaskResp { taskId = (string)row["taskId"], status = (string)row["status"], progress = (int)row["progress"] };
        }

        private static AsyncTaskResp Failed(int code, string message)
        {
            return new AsyncTaskResp { errList = new List<Error> { new Error { errorCode = code, errLogMessage = message } } };
        }
    }
}
