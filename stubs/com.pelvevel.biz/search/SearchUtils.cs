// Stand-in for com.pelvevel.biz.search.SearchUtils: reads filters of search requests; keeps the user information of a session.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public partial class SearchUtils
    {
        private static readonly ConcurrentDictionary<string, UserInfo> userInfos = new ConcurrentDictionary<string, UserInfo>();

        public static UserInfo GetUserInfo(string sessionId)
        {
            return sessionId != null && userInfos.TryGetValue(sessionId, out UserInfo info) ? info : null;
        }

        public static void SetUserInfo(string sessionId, UserInfo userInfo)
        {
            if (sessionId != null)
            {
                userInfos[sessionId] = userInfo;
            }
        }

        /// <summary>The field values of the request's filter groups (common, file, email).</summary>
        internal static IEnumerable<FieldValue> FieldValues(CVSearchReq req)
        {
            IEnumerable<CVSearchGroup> groups = (req?.advSearchGrp?.commonFilter ?? new List<CVSearchGroup>())
                .Concat(req?.advSearchGrp?.fileFilter ?? new List<CVSearchGroup>())
                .Concat(req?.advSearchGrp?.emailFilter ?? new List<CVSearchGroup>());
            return groups.Where(g => g != null)
                .SelectMany(g => new[] { g.filter }.Concat(g.filters ?? new List<CVSearchFilter>()))
                .Where(f => f?.filters != null)
                .SelectMany(f => f.filters)
                .Where(fv => fv != null);
        }

        /// <summary>The first field value of each asked field in the common filter.</summary>
        public static Dictionary<string, FieldValue> getFieldValuesFromCommonFilter(CVSearchReq req, List<string> fields)
        {
            Dictionary<string, FieldValue> found = new Dictionary<string, FieldValue>(StringComparer.OrdinalIgnoreCase);
            IEnumerable<FieldValue> common = (req?.advSearchGrp?.commonFilter ?? new List<CVSearchGroup>())
                .Where(g => g != null)
                .SelectMany(g => new[] { g.filter }.Concat(g.filters ?? new List<CVSearchFilter>()))
                .Where(f => f?.filters != null)
                .SelectMany(f => f.filters);
            foreach (FieldValue fv in common)
            {
                if (fv?.field != null && fields.Contains(fv.field, StringComparer.OrdinalIgnoreCase) && !found.ContainsKey(fv.field))
                {
                    found[fv.field] = fv;
                }
            }
            return found;
        }

        public static bool IsFilterPresentInRequest(CVSearchReq req, string field)
        {
            return FieldValues(req).Any(fv => string.Equals(fv.field, field, StringComparison.OrdinalIgnoreCase));
        }

        public static CheckCredentialResp getCaseClientAppTypeInfo(int caseId)
        {
            Newtonsoft.Json.Linq.JObject row = CommServe.Store.Rows("cases").FirstOrDefault(c => (int)c["caseId"] == caseId) ?? throw new DM2WebLib.CustomException(3030, "Case [" + caseId + "] not found");
            CaseInfo caseInfo = new DM2WebDB.dmCaseManager().getCaseUserClients(new CaseInfo { basicCaseInfo = new BasicCaseInfo { caseId = caseId }, supportedAgents = row["supportedAgents"]?.Values<int>().ToList() });
            return new CheckCredentialResp
            {
                errList = new List<Error>(),
                clientList = new GSearchClients
                {
                    searchClient = caseInfo.clients.Select(c => new GSearchClient
                    {
                        id = c.clientId,
                        name = c.clientName,
                        clientHostName = c.hostName,
                        appTypes = CommServe.Store.Rows("subclients").Where(s => (int)s["clientId"] == c.clientId).Select(s => (int?)s["applicationId"] ?? 0)
                            .Where(caseInfo.supportedAgents.Contains).Distinct().ToList()
                    }).ToList()
                }
            };
        }
    }
}
