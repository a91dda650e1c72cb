// Stand-in for com.pelvevel.biz.search.SearchImpl: searches, erases and browses the index (CommServe.IndexServer over the `documents` table).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        public bool needAudit { get; set; }

        public CVSearchResp Search(CVSearchReq req)
        {
            IndexSearchResult result = IndexServer.Search(req);
            return SearchResults.Response<CVSearchResp>(result, result.Page);
        }

        public CVSearchResp GetStatistics(CVSearchReq req)
        {
            IndexSearchResult result = IndexServer.Search(req);
            return SearchResults.Response<CVSearchResp>(result, null);
        }

        public CVSimpleSearchResp SearchEx(CVSearchReq req, SearchType searchType)
        {
            CVSimpleSearchResp resp = new CVSimpleSearchResp();
            switch (searchType)
            {
                case SearchType.RssView:
                    resp.searchResult = Rss(req, IndexServer.Search(req).Page);
                    break;
                case SearchType.EraseDocs:
                    resp.searchResult = IndexServer.Delete(req).Count.ToString();
                    break;
                default:
                    throw new NotImplementedException();
            }
            return resp;
        }

        /// <summary>An RSS 2.0 document whose items are the matching documents; links open the preview.</summary>
        private static string Rss(CVSearchReq req, List<JObject> hits)
        {
            string prefix = req.searchProcessingInfo?.queryParams?.FirstOrDefault(p => p.param == "RSS_PREVIEW_URL_PREFIX")?.value ?? string.Empty;
            XElement channel = new XElement("channel",
                new XElement("title", "Search results"),
                new XElement("description", req.advSearchGrp?.cvSearchKeyword?.keyword ?? string.Empty));
            foreach (JObject hit in hits)
            {
                string id = IndexServer.Text(IndexServer.Field(hit, "CONTENTID"));
                channel.Add(new XElement("item",
                    new XElement("title", IndexServer.Text(IndexServer.Field(hit, "FILE_NAME")) ?? IndexServer.Text(IndexServer.Field(hit, "EMAIL_SUBJECT"))),
                    new XElement("link", prefix + id),
                    new XElement("guid", id),
                    new XElement("description", IndexServer.Text(IndexServer.Field(hit, "FOLDER")) ?? string.Empty)));
            }
            return new XDocument(new XElement("rss", new XAttribute("version", "2.0"), channel)).ToString();
        }

        public List<string> SearchSuggestions(string prefix, string userName, int siteMode, object filter, string cloudID, int? subclient)
        {
            return IndexServer.Terms(prefix, null, false, SearchResults.Scope(userName, siteMode, subclient));
        }

        public KeywordSuggestion SearchSuggestions(string field, string prefix, string userName, int siteMode, object filter, string cloudID, bool findAny, int? subclient)
        {
            KeywordSuggestion suggestion = new KeywordSuggestion();
            suggestion.originalString = prefix;
            suggestion.suggestedStrings = IndexServer.Terms(prefix, field, findAny, SearchResults.Scope(userName, siteMode, subclient));
            return suggestion;
        }

        /// <summary>The items of a folder (FOLDER field), paged.</summary>
        public CVSearchResp GetDataForFolder(string user, int mode, string folder, int start, int rows)
        {
            JObject req = SearchResults.Request(user, mode);
            req["advSearchGrp"] = new JObject { ["commonFilter"] = new JArray(SearchResults.Group("FOLDER", folder)) };
            req["searchProcessingInfo"] = new JObject { ["resultOffset"] = start, ["pageSize"] = rows };
            IndexSearchResult result = IndexServer.Search(req);
            return SearchResults.Response<CVSearchResp>(result, result.Page);
        }

        public BrowseData GetFolders(string loginName, int mode, string root, string delegateName)
        {
            return SearchResults.Folders(string.IsNullOrEmpty(delegateName) ? loginName : delegateName, mode, root);
        }

        public BrowseData BrowseFolderDataWithDelegates(string filter, BrowseEntityType entityType, string root, string login, int mode, object delegates)
        {
            return SearchResults.Folders(login, mode, root);
        }

        public AppMsg.CVCentralIndexItemResp GetAllNodes(AppMsg.CVCentralIndexItemReq req, string mapParentField, string mapChildField,
            bool includeCurrentItem, bool topToBottom, bool includeDeletedItems)
        {
            return SearchResults.AllNodes(req, mapParentField, mapChildField, includeCurrentItem, topToBottom, includeDeletedItems);
        }

        public AppMsg.GenericResp EraseItems(AppMsg.CVCentralIndexItemReq req)
        {
            return SearchResults.EraseItems(req, false);
        }

        public AppMsg.GenericResp PruneDeletedItems(AppMsg.CVCentralIndexItemReq req)
        {
            return SearchResults.EraseItems(req, true);
        }

        public AppMsg.GenericResp EraseByQuery(CVSearchReq req)
        {
            int erased = IndexServer.Delete(req).Count;
            return new AppMsg.GenericResp { errorCode = 0, errorMessage = erased.ToString() };
        }

        public static List<CIServer> GetCIServer(int subclientId, int cloudId, string role, AppMsg.IndexCoreType coreType, CIServers ciServers, int includeSearchEngine)
        {
            return global::com.pelvevel.biz.dataService.CIServerTable.Find(subclientId, cloudId, role, coreType.ToString(), includeSearchEngine != 0);
        }

        public AppMsg.GenericResp EnableInheritance(AppMsg.CVCentralIndexItemReq req)
        {
            return IndexMaintenance.EnableInheritance(req);
        }

        public AppMsg.GenericResp InsertExtents(AppMsg.CVCentralIndexItemReq req)
        {
            return IndexMaintenance.InsertItems(req);
        }

        public AppMsg.GenericResp InsertNewItems(AppMsg.CVCentralIndexItemReq req, bool commit)
        {
            return IndexMaintenance.InsertItems(req);
        }

        public AppMsg.GenericResp ProcessExchangeIdxRetentionRules(AppMsg.CVExchangeIndexItemReq req)
        {
            return IndexMaintenance.Retention(req.clientId, req.appId, req.retentionDays);
        }

        public AppMsg.GenericResp ProcessExchangeIdxReparation(AppMsg.ExchangeIdxReparationReq req)
        {
            return IndexMaintenance.Reparation(req);
        }

        public AppMsg.GenericResp processExchangeIdxStatsReq(IndexingMsg.ExchangeIdxStatsReq req)
        {
            return IndexMaintenance.Stats(req.clientId, req.appId);
        }

        public AppMsg.GenericResp ProcessIdxRetentionRules(AppMsg.IdxRetentionReq req)
        {
            return IndexMaintenance.Retention(req.clientId, req.appId, req.retentionDays);
        }

        public AppMsg.GenericResp populateIdxStatsReq(IndexingMsg.PopulateIdxStatsReq req)
        {
            return IndexMaintenance.Stats(req.clientId, req.appId);
        }

        public AppMsg.GenericResp StartSpaceReclamation(IndexingMsg.StartSpaceReclamationReq req)
        {
            return IndexMaintenance.Reclaim(req.clientId, req.appId);
        }

        public Stream ExportSearchResults(CVSearchReq req, int writer)
        {
            return new MemoryStream(ExportWriter.Write(IndexServer.Search(req).Hits, writer));
        }

        public Stream CompareResults(PITCompareSearchReq req, int outputType)
        {
            return new MemoryStream(ExportWriter.Compare(req, outputType));
        }

        public List<int> GetSubClientListForUser(uint searchMode, string userName)
        {
            JObject user = DM2WebDB.UserDirectory.UserByName(userName);
            HashSet<int> clients = DM2WebDB.UserDirectory.PermissionsOf((int?)user?["userId"] ?? 0, "CLIENT", (int)CvEntitiesMsg.EntityType.CLIENT, null).Select(p => (int)p["entityId"]).ToHashSet();
            string mode = ((ComplianceSearchMode)searchMode).ToString();
            return Store.Rows("subclients").Where(s => clients.Contains((int)s["clientId"]) && (s["searchModes"]?.Values<string>().Contains(mode) ?? false))
                .Select(s => (int)s["subclientId"]).ToList();
        }

        public AppMsg.CVCentralIndexItemResp PollCollectStatus(AppMsg.CVCentralIndexItemReq req)
        {
            return IndexMaintenance.Collect(req, false);
        }

        public AppMsg.CVCentralIndexItemResp ProcessCollect(AppMsg.CVCentralIndexItemReq req)
        {
            return IndexMaintenance.Collect(req, true);
        }

        public AsyncTaskResp BeginAsyncTask(AsyncTaskReq req)
        {
            return AsyncTasks.Begin(req);
        }

        public AsyncTaskResp PollAsyncTaskStatus(AsyncTaskReq req)
        {
            return AsyncTasks.Poll(req);
        }

        public AsyncTaskResp EndAsyncTask(AsyncTaskReq req)
        {
            return AsyncTasks.End(req);
        }

        public AppMsg.GenericAsyncResp ProcessCIPreviewRetention(AppMsg.CVCentralIndexItemReq req)
        {
            return IndexMaintenance.PreviewRetention(req);
        }
    }
}
