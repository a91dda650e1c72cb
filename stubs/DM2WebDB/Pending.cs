// Stand-in for the DM2WebDB readers that the served jobs do not reach yet: case manager, entity extraction, containers, time zones, web analytics, queries, stored procedures.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmCaseManager
    {
        public string getCaseNamesForReviewSet(string containerGuid)
        {
            return string.Join(",", CommServe.Store.Rows("cases").Where(c => c["reviewSets"]?.Values<string>().Contains(containerGuid) ?? false).Select(c => (string)c["caseName"]));
        }

        public DM2ContentIndexingMsg.CaseJobResponse getCaseJobDetails(int refCopyClientId, DM2ContentIndexingMsg.PagingConfig pagingConfig)
        {
            List<JObject> jobs = Store.Rows("jobs").Where(j => (int?)j["clientId"] == refCopyClientId && j["caseId"] != null)
                .OrderBy(j => (pagingConfig?.sortDirection == DM2ContentIndexingMsg.SortDir.DESCENDING ? -1 : 1) * (int)j["jobId"]).ToList();
            IEnumerable<JObject> page = pagingConfig?.pageSize > 0 ? jobs.Skip(pagingConfig.offset).Take(pagingConfig.pageSize) : jobs;
            return new DM2ContentIndexingMsg.CaseJobResponse { totalCount = jobs.Count, jobs = page.Select(j => j.ToObject<DM2ContentIndexingMsg.CaseJob>()).ToList() };
        }

        public DM2ContentIndexingMsg.CaseInfo getCaseUserClients(DM2ContentIndexingMsg.CaseInfo caseInfo)
        {
            JObject row = Store.Rows("cases").FirstOrDefault(c => (int)c["caseId"] == caseInfo.basicCaseInfo.caseId);
            if (row == null)
            {
                throw new DM2WebLib.CustomException(3030, "Case [" + caseInfo.basicCaseInfo.caseId + "] not found");
            }
            DM2ContentIndexingMsg.CaseInfo stored = com.pelvevel.biz.CaseManager.CaseManager.ToCaseInfo(row);
            stored.basicCaseInfo.modifiedBy = caseInfo.basicCaseInfo.modifiedBy;
            stored.supportedAgents = caseInfo.supportedAgents;
            List<int> clientIds = stored.custodians.Select(u => (int?)UserDirectory.UserByName(u.userName)?["userId"]).Where(id => id.HasValue)
                .SelectMany(id => UserDirectory.PermissionsOf(id.Value, "CLIENT", (int)CvEntitiesMsg.EntityType.CLIENT, null)).Select(p => (int)p["entityId"]).Distinct().ToList();
            stored.clients = Store.Rows("clients").Where(c => clientIds.Contains((int)c["clientId"])
                && Store.Rows("subclients").Any(s => (int)s["clientId"] == (int)c["clientId"] && stored.supportedAgents.Contains((int?)s["applicationId"] ?? 0)))
                .Select(c => c.ToObject<CvEntitiesMsg.ClientEntity>()).ToList();
            return stored;
        }
    }

    public partial class dmEntityExtraction
    {
        public DM2ContentIndexingMsg.EntityDetailsResp GetEntityExtractorInfo(string request)
        {
            JObject row = Store.Rows("entities").FirstOrDefault(e => string.Equals((string)e["entityName"], request, StringComparison.OrdinalIgnoreCase) || (string)e["entityId"] == request);
            return row?.ToObject<DM2ContentIndexingMsg.EntityDetailsResp>() ?? throw new DM2WebLib.CustomException(1001, "Entity extractor [" + request + "] not found");
        }

        public DM2ContentIndexingDataContract.ContentAnalyzerDetails GetContentAnalyzerCloud(int userId)
        {
            return new DM2ContentIndexingDataContract.ContentAnalyzerDetails { contentAnalyzerList = Store.Rows("contentanalyzers").Select(r => r.ToObject<DM2ContentIndexingDataContract.ContentAnalyzer>()).ToList() };
        }
    }

    public partial class dmContainer
    {
        public DM2ContentIndexingDataContract.Container GetContainer(int containerId, string containerGuid)
        {
            return global::com.pelvevel.biz.container.ContainerStore.ToContainer(global::com.pelvevel.biz.container.ContainerStore.Find(containerId, containerGuid));
        }

        public DM2ContentIndexingDataContract.Container GetTagSet(int tagId)
        {
            int? tagSetId = (int?)CommServe.Store.Rows("tags").FirstOrDefault(t => (int?)t["tagId"] == tagId)?["tagSetId"];
            return GetContainer(tagSetId ?? -1, null);
        }
    }

    public partial class dmTimeZone
    {
        public DM2ContentIndexingDataContract.TimeZoneList GetListOfTimeZones()
        {
            return new DM2ContentIndexingDataContract.TimeZoneList { timeZones = Store.Rows("timezones").Select(r => r.ToObject<DM2ContentIndexingDataContract.CommServTimeZone>()).ToList() };
        }
    }

    public partial class dmWebAnalytics
    {
        public DataTable deleteSite(int userId, string siteGuid)
        {
            return com.pelvevel.biz.webanalytics.WebAnalytics.Delete(siteGuid, site => (int?)site["userID"] == userId, site => Store.Table("websites").Remove(site));
        }

        public DataTable deleteView(string email, string siteGuid, int userId)
        {
            return com.pelvevel.biz.webanalytics.WebAnalytics.Delete(siteGuid, site => (int?)site["userID"] == userId
                && (site["viewOnlyUsers"]?.Values<string>().Contains(email, StringComparer.OrdinalIgnoreCase) ?? false),
                site => site["viewOnlyUsers"] = new JArray(site["viewOnlyUsers"].Values<string>().Where(v => !string.Equals(v, email, StringComparison.OrdinalIgnoreCase))));
        }
    }

    public partial class dmPreviewEngine
    {
        /// <summary>Opens the route from the owner client to the Content Analyzer's port (a tppms row, once); 1 when the route is there.</summary>
        public int SetupCATppmPort(int ownerClientId, int caClientId, int port)
        {
            lock (CommServe.Store.Sync)
            {
                if (!CommServe.Store.Table("tppms").Exists(r => (int)r["ownerClientId"] == ownerClientId && (int)r["caClientId"] == caClientId && (int)r["port"] == port))
                {
                    CommServe.Store.Insert("tppms", new Newtonsoft.Json.Linq.JObject { ["ownerClientId"] = ownerClientId, ["caClientId"] = caClientId, ["port"] = port });
                }
            }
            return 1;
        }
    }

    public partial class dmQuery : dmInterface.IdmQuery
    {
        public enum DMQueryAttributes
        {
            RECENT_SEARCHES,
            noAttributes
        }

        public enum Columns
        {
            QSEARCH_TERMS,
            QUERY_XML,
            QUERY_ID,
            QUERY_TOT_HITS,
            EXEC_TIME,
            QueryName,
            QueryXml
        }

        public static dmInterface.IdmQuery instance()
        {
            return new dmQuery();
        }

        public DataTable Select(string userGuid, DMQueryAttributes opt, string containerGUID, int startIndex, int pageSize, out int totalRows)
        {
            return RecentSearches(userGuid, containerGUID, startIndex, pageSize, out totalRows);
        }
    }

    public enum EDMDownloadFileType : int
    {
        CSV = 1,
        JSON = 2
    }

    public enum EDMJobState : int
    {
        Running = 1,
        Completed = 2,
        Failed = 3
    }
}

namespace DM2WebDB.dmInterface
{
    public interface IdmQuery
    {
        DataTable Select(string userGuid, dmQuery.DMQueryAttributes opt, string containerGUID, int startIndex, int pageSize, out int totalRows);
    }
}

namespace DM2WebDB.WebReports.DBLayer
{
    public static partial class CommServ
    {
        public static T GetMsgObjectFromStoredProc<T>(string procName, object[] args)
        {
            return StoredProcedures.Run<T>(procName, (string)args[0]);
        }
    }
}
