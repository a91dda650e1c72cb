// Stand-in for com.pelvevel.biz.sea.SearchHandler: search handlers, search and report views and federated definitions of the data-cube engine.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class SearchHandler
    {
        /// <summary>The data source's default handler (isDefault, else the one named "default").</summary>
        public SearchHandlerInfoResp GetDefaultHandler(int userId, int datasourceId)
        {
            List<SearchHandlerInfo> handlers = GetHandlers(userId, datasourceId, 0, 0, 0, 0).handlerInfos;
            SearchHandlerInfo handler = handlers.FirstOrDefault(h => h.isDefault) ?? handlers.FirstOrDefault(h => h.handlerName == "default");
            return handler == null ? new SearchHandlerInfoResp { error = SeaStore.Fail(SeaStore.NotFound, $"No default handler for data source [{datasourceId}]") }
                : new SearchHandlerInfoResp { handlerInfos = new List<SearchHandlerInfo> { handler } };
        }

        /// <summary>The handlers (named as asked, else the default ones) of the data sources of the entities.</summary>
        public FederatedSearchInfos getFederatedSearchInfos(int userId, DCubeDataContract.DynamicEntityInfo entityInfo)
        {
            CVEntityType type = (CVEntityType)entityInfo.entityType;
            List<string> ids = (entityInfo.entityIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            List<JObject> sources = Store.Rows("datasources").Where(d => SeaStore.CanUse(userId, d) && (SeaStore.IsAll(entityInfo.entityIds) || ids.Contains(SeaStore.Str(d, SeaStore.RowFields[type])))).ToList();
            string name = string.IsNullOrEmpty(entityInfo.handlerName) ? "default" : entityInfo.handlerName;
            List<SearchHandlerInfo> handlers = sources.SelectMany(d => Handlers(SeaStore.Int(d, "datasourceId"))).Where(h => h.handlerName == name || (name == "default" && h.isDefault)).ToList();
            return new FederatedSearchInfos { federatedSearchInfo = new List<FederatedSearchInfo> { new FederatedSearchInfo { federatedName = name, handlerIds = handlers.Select(h => h.handlerId).ToList(), handlers = handlers } } };
        }

        /// <summary>The federated definitions holding the handler (or a handler of the data source; all without either).</summary>
        public FederatedSearchInfos getFederatedSearchInfos(int userId, int datasourceId, int handlerId, out string logData, bool basicOnly)
        {
            List<int> wanted = handlerId > 0 ? new List<int> { handlerId } : datasourceId > 0 ? Handlers(datasourceId).Select(h => h.handlerId).ToList() : null;
            List<FederatedSearchInfo> infos = Store.Rows("federatedsearches").Where(f => SeaStore.CanUseSources(userId, f)).Select(f => f.ToObject<FederatedSearchInfo>()).Where(f => wanted == null || f.handlerIds.Intersect(wanted).Any()).ToList();
            foreach (FederatedSearchInfo info in infos.Where(i => !basicOnly))
            {
                info.handlers = info.handlerIds.SelectMany(h => SeaStore.Rows("handlers", "handlerId", h)).Select(h => h.ToObject<SearchHandlerInfo>()).ToList();
            }
            logData = $"{infos.Count} federated definitions";
            return new FederatedSearchInfos { federatedSearchInfo = infos };
        }

        public SearchParams GetFederatedSearchParams()
        {
            return new SearchParams { paramNames = DataCube.SearchParams.ToList() };
        }

        public SearchParams GetSearchParams()
        {
            return new SearchParams { paramNames = DataCube.SearchParams.ToList() };
        }

        /// <summary>Handlers the user may use, through their data source or a share (of one data source, handler or type when given), paged; basic info leaves out their parameters.</summary>
        public SearchHandlerInfoResp GetHandlers(int userId, int datasourceId, int handlerId, int start, int offset, int permission, SEDSType type = SEDSType.None, bool basicInfo = false)
        {
            IEnumerable<SearchHandlerInfo> handlers = Store.Rows("datasources").Where(d => (datasourceId <= 0 || SeaStore.Int(d, "datasourceId") == datasourceId)
                    && (type == SEDSType.None || DatasourceHandler.ParseDataSourceType(SeaStore.Str(d, "datasourceType")) == type))
                .SelectMany(d => SeaStore.Rows("handlers", "datasourceId", SeaStore.Int(d, "datasourceId"))).Where(h => SeaStore.CanUseHandler(userId, h)).Select(h => h.ToObject<SearchHandlerInfo>()).Where(h => handlerId <= 0 || h.handlerId == handlerId).Skip(Math.Max(0, start));
            List<SearchHandlerInfo> list = (offset > 0 ? handlers.Take(offset) : handlers).ToList();
            list.ForEach(h => h.parameters = basicInfo ? null : h.parameters);
            return new SearchHandlerInfoResp { handlerInfos = list };
        }

        public SESearchViewGenericResp GetSearchViews(int userId, int datasourceId, int viewId, int start, int offset, int permission)
        {
            return Views(userId, "Search", datasourceId, viewId, start, offset);
        }

        public SESearchViewGenericResp GetReportsViews(int userId, int datasourceId, int viewId, int start, int offset, int permission)
        {
            return Views(userId, "Report", datasourceId, viewId, start, offset);
        }

        public SESearchViewGenericResp UpdateSearchView(int userId, SESearchView view)
        {
            return SaveView(userId, "Search", view);
        }

        public SESearchViewGenericResp UpdateReportView(int userId, SESearchView view)
        {
            return SaveView(userId, "Report", view);
        }

        /// <summary>Removes a handler (of a data source the user may use) or a search or report view.</summary>
        public Error DeleteSESearchView(int userId, DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes type, int id)
        {
            int removed;
            lock (Store.Sync)
            {
                removed = type == DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.SEAH_Handler
                    ? Store.Table("handlers").RemoveAll(h => SeaStore.Int(h, "handlerId") == id && SeaStore.CanUse(userId, SeaStore.Rows("datasources", "datasourceId", SeaStore.Int(h, "datasourceId")).FirstOrDefault()))
                    : Store.Table("searchviews").RemoveAll(v => SeaStore.Int(v, "viewId") == id && SeaStore.CanUseSources(userId, v) && SeaStore.Str(v, "viewType") == (type == DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.SEAH_Report ? "Report" : "Search"));
            }
            return removed > 0 ? new Error() : SeaStore.Fail(SeaStore.NotFound, $"[{id}] not found");
        }

        /// <summary>Adds (id 0) or changes a federated definition.</summary>
        public FederatedSearchInfo saveFederatedInfo(int userId, FederatedSearchInfo info)
        {
            if (string.IsNullOrWhiteSpace(info?.federatedName) || info.handlerIds.Any(h => SeaStore.Rows("handlers", "handlerId", h).Count == 0))
            {
                return new FederatedSearchInfo { error = SeaStore.Fail(SeaStore.BadInput, "Federated search needs a name and existing handlers") };
            }
            if (!SeaStore.Rows("federatedsearches", "federatedId", info.federatedId).Prepend(JObject.FromObject(info)).All(f => SeaStore.CanUseSources(userId, f)))
            {
                return new FederatedSearchInfo { error = SeaStore.Fail(SeaStore.Forbidden, "User may not use the data sources of this federated search") };
            }
            info.handlers = null;
            info.federatedId = Save("federatedsearches", "federatedId", info.federatedId, JObject.FromObject(info));
            return info.federatedId > 0 ? info : new FederatedSearchInfo { error = SeaStore.Fail(SeaStore.NotFound, "Federated search not found") };
        }

        /// <summary>Adds (id 0) or changes a handler of a data source the user may use; names are unique within a data source.</summary>
        public SearchHandlerInfoResp saveHandlerInfo(int userId, SearchHandlerInfo info)
        {
            if (!SeaStore.CanUse(userId, SeaStore.Rows("datasources", "datasourceId", info.datasourceId).FirstOrDefault()))
            {
                return new SearchHandlerInfoResp { error = SeaStore.Fail(SeaStore.Forbidden, $"User may not change handlers of data source [{info.datasourceId}]") };
            }
            if (Handlers(info.datasourceId).Any(h => h.handlerName == info.handlerName && h.handlerId != info.handlerId))
            {
                return new SearchHandlerInfoResp { error = SeaStore.Fail(SeaStore.Exists, $"Handler [{info.handlerName}] already exists") };
            }
            info.ownerId = userId;
            info.handlerId = Save("handlers", "handlerId", info.handlerId, JObject.FromObject(info));
            return info.handlerId > 0 ? new SearchHandlerInfoResp { handlerInfos = new List<SearchHandlerInfo> { info } } : new SearchHandlerInfoResp { error = SeaStore.Fail(SeaStore.NotFound, "Handler not found") };
        }

        private static List<SearchHandlerInfo> Handlers(int datasourceId)
        {
            return SeaStore.Rows("handlers", "datasourceId", datasourceId).Select(h => h.ToObject<SearchHandlerInfo>()).ToList();
        }

        private static SESearchViewGenericResp Views(int userId, string viewType, int datasourceId, int viewId, int start, int offset)
        {
            IEnumerable<SESearchView> views = Store.Rows("searchviews").Where(v => SeaStore.Str(v, "viewType") == viewType && SeaStore.CanUseView(userId, v) && (datasourceId <= 0 || SeaStore.Int(v, "datasourceId") == datasourceId)
                && (viewId <= 0 || SeaStore.Int(v, "viewId") == viewId)).Select(v => v.ToObject<SESearchView>()).Skip(Math.Max(0, start));
            return new SESearchViewGenericResp { views = (offset > 0 ? views.Take(offset) : views).ToList() };
        }

        private static SESearchViewGenericResp SaveView(int userId, string viewType, SESearchView view)
        {
            if (string.IsNullOrWhiteSpace(view?.viewName))
            {
                return new SESearchViewGenericResp { error = SeaStore.Fail(SeaStore.BadInput, "View name is empty") };
            }
            if (!SeaStore.Rows("searchviews", "viewId", view.viewId).Prepend(JObject.FromObject(view)).All(v => SeaStore.CanUseSources(userId, v)))
            {
                return new SESearchViewGenericResp { error = SeaStore.Fail(SeaStore.Forbidden, "User may not use the data sources of this view") };
            }
            view.viewType = viewType;
            view.viewId = Save("searchviews", "viewId", view.viewId, JObject.FromObject(view));
            return view.viewId > 0 ? new SESearchViewGenericResp { views = new List<SESearchView> { view } } : new SESearchViewGenericResp { error = SeaStore.Fail(SeaStore.NotFound, "View not found") };
        }

        /// <summary>Adds the row (id 0, a new id) or replaces the row of that id; 0 when there is none.</summary>
        internal static int Save(string table, string idField, int id, JObject row)
        {
            if (id <= 0)
            {
                return Store.Insert(table, row, idField);
            }
            lock (Store.Sync)
            {
                List<JObject> rows = Store.Table(table);
                int index = rows.FindIndex(r => SeaStore.Int(r, idField) == id);
                if (index < 0)
                {
                    return 0;
                }
                rows[index] = row;
                return id;
            }
        }
    }
}
