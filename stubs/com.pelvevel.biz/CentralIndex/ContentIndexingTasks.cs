// Stand-in for com.pelvevel.biz.com.pelvevel.biz.CentralIndex: content-indexing tasks (the store's `citasks` rows) and index-based content indexing.
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using IndexMaintenance = global::com.pelvevel.biz.search.IndexMaintenance;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public partial class ContentIndexingTasks
    {
        private const string Table = "citasks";

        /// <summary>Creates a task for the client and app; its items come in later through DoCITask.</summary>
        public static AppMsg.CITaskMsgResp CreateCITask(AppMsg.CITaskMsgReq req)
        {
            JObject task = new JObject { ["taskType"] = req.taskType, ["clientId"] = req.clientId, ["appId"] = req.appId, ["state"] = "Created", ["itemsProcessed"] = 0 };
            Store.Insert(Table, task, "taskId");
            return Resp(task);
        }

        /// <summary>Content-indexes the request's items for the task (adds them to the index, CISTATE 1).</summary>
        public static AppMsg.CITaskMsgResp DoCITask(AppMsg.CITaskMsgReq req)
        {
            JObject task = Open(req);
            req.items?.ForEach(i => (i.fields = i.fields ?? new System.Collections.Generic.List<AppMsg.NameValueMap>()).Add(new AppMsg.NameValueMap { name = "CISTATE", value = "1" }));
            int count = IndexMaintenance.Insert((int)task["clientId"], (int)task["appId"], req.items);
            lock (Store.Sync)
            {
                task["state"] = "Running";
                task["itemsProcessed"] = (int)task["itemsProcessed"] + count;
            }
            return Resp(task);
        }

        public static AppMsg.CITaskMsgResp EndCITask(AppMsg.CITaskMsgReq req)
        {
            JObject task = Open(req);
            task["state"] = "Completed";
            return Resp(task);
        }

        /// <summary>The task row, when it exists and has not ended.</summary>
        private static JObject Open(AppMsg.CITaskMsgReq req)
        {
            JObject task = Store.Rows(Table).FirstOrDefault(t => (int?)t["taskId"] == req.taskId);
            if (task == null || (string)task["state"] == "Completed")
            {
                throw new DM2WebLib.CustomException(3018, string.Format("CI task {0} not found or already ended", req.taskId));
            }
            return task;
        }

        private static AppMsg.CITaskMsgResp Resp(JObject task)
        {
            return new AppMsg.CITaskMsgResp
            {
                taskId = (int)task["taskId"],
                state = (string)task["state"],
                itemsProcessed = (int)task["itemsProcessed"],
                status = new AppMsg.GenericResp { errorCode = 0 }
            };
        }
    }

    public partial class IndexBasedCI
    {
        private readonly string role;

        public IndexBasedCI(string role)
        {
            this.role = role;
        }

        /// <summary>Marks the named items content indexed (CISTATE 1) by this engine role, taking the item's fields (e.g. CONTENT) into the row.</summary>
        public AppMsg.IndexBasedCIResp IndexContent(AppMsg.CVCentralIndexItemReq req)
        {
            var rows = IndexMaintenance.Named(req);
            IndexMaintenance.Change(rows, row =>
            {
                string id = IndexServer.Text(IndexServer.Field(row, "CONTENTID"));
                req.items?.Where(i => string.Equals(i.contentId, id, StringComparison.OrdinalIgnoreCase)).SelectMany(i => i.fields ?? new System.Collections.Generic.List<AppMsg.NameValueMap>())
                    .ToList().ForEach(f => row[f.name] = f.value);
                row["CISTATE"] = Pelvevel.InfoRetrieval.Constants.Constants.CI_STATE_SUCCESS_EXCHANGE;
                row["CI_ROLE"] = role;
            });
            return new AppMsg.IndexBasedCIResp { items = rows.Select(IndexMaintenance.Item).ToList(), error = IndexMaintenance.Count(rows.Count) };
        }
    }
}
