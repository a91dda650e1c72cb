// Stand-in for the DM2WebDB readers that the served jobs do not reach yet: case manager, entity extraction, containers, time zones, web analytics, queries, stored procedures.
using System;
using System.Data;
using System.Linq;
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
            throw new NotImplementedException();
        }

        public DM2ContentIndexingMsg.CaseInfo getCaseUserClients(DM2ContentIndexingMsg.CaseInfo caseInfo)
        {
            throw new NotImplementedException();
        }
    }

    public partial class dmEntityExtraction
    {
        public DM2ContentIndexingMsg.EntityDetailsResp GetEntityExtractorInfo(string request)
        {
            throw new NotImplementedException();
        }

        public DM2ContentIndexingDataContract.ContentAnalyzerDetails GetContentAnalyzerCloud(int userId)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
    }

    public partial class dmWebAnalytics
    {
        public DataTable deleteSite(int userId, string siteGuid)
        {
            throw new NotImplementedException();
        }

        public DataTable deleteView(string email, string siteGuid, int userId)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }
    }
}
