// Stand-in for com.pelvevel.biz.CaseManager.CaseManager: cases, their custodians and jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.CaseManager
{
    /// <summary>
    /// A `cases` row: caseId, caseName, description, status, createdBy (user name), refCopyClientId (the client that keeps
    /// the case's copy and runs its jobs), custodians (user names) and supportedAgents (app types).
    /// </summary>
    public partial class CaseManager
    {
        private readonly CvEntitiesMsg.UserEntity user;

        public CaseManager(CvEntitiesMsg.UserEntity user)
        {
            this.user = user;
        }

        /// <summary>The cases (one, those of the id list, or all), sorted on the paging field and paged unless exported.</summary>
        public CaseOperation getCaseManagerList(PagingConfig pagingConfig, int caseId, bool isExport, string caseIdList)
        {
            List<string> ids = (caseIdList ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            IEnumerable<JObject> rows = Store.Rows("cases").Where(c => (caseId <= 0 || (int)c["caseId"] == caseId)
                && (ids.Count == 0 || ids.Contains((string)c["caseId"])));
            string sortField = string.IsNullOrEmpty(pagingConfig?.sortField) ? "caseName" : pagingConfig.sortField;
            Func<JObject, string> key = c => IndexServer.Text(IndexServer.Field(c, sortField));
            rows = pagingConfig?.sortDirection == SortDir.DESCENDING ? rows.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : rows.OrderBy(key, StringComparer.OrdinalIgnoreCase);
            List<JObject> all = rows.ToList();
            if (!isExport && pagingConfig != null && pagingConfig.pageSize > 0)
            {
                rows = all.Skip(pagingConfig.offset).Take(pagingConfig.pageSize);
            }
            return new CaseOperation { totalCount = all.Count, cases = rows.Select(ToCaseInfo).ToList(), errors = new List<Error>() };
        }

        /// <summary>
        /// Creates, edits or deletes the request's cases (opType CREATE, EDIT, DELETE); custodians gets one entry per custodian
        /// added (ACTIVE) or removed (REMOVE), with the custodian in caseCreatedBy.
        /// </summary>
        public CaseOperation PerformCaseOperation(CaseOperation req, DM2WebLib.HandleXMLReqInterface handleXmlRequest, out List<BasicCaseInfo> custodians)
        {
            custodians = new List<BasicCaseInfo>();
            CaseOperation resp = new CaseOperation { opType = req?.opType, cases = new List<CaseInfo>(), errors = new List<Error>() };
            foreach (CaseInfo caseInfo in req?.cases ?? new List<CaseInfo>())
            {
                BasicCaseInfo basic = caseInfo.basicCaseInfo ?? new BasicCaseInfo();
                JObject row = Store.Rows("cases").FirstOrDefault(c => (int)c["caseId"] == basic.caseId);
                List<string> before = row?["custodians"]?.Values<string>().ToList() ?? new List<string>();
                List<string> after = caseInfo.custodians?.Select(c => c.userName).ToList() ?? before;
                switch ((req.opType ?? string.Empty).ToUpperInvariant())
                {
                    case "CREATE":
                        if (string.IsNullOrWhiteSpace(basic.caseName) || Store.Rows("cases").Any(c => string.Equals((string)c["caseName"], basic.caseName, StringComparison.OrdinalIgnoreCase)))
                        {
                            resp.errors.Add(new Error { errorCode = 3031, errLogMessage = "Case name [" + basic.caseName + "] is empty or already used" });
                            continue;
                        }
                        SetDefaultSupportedAgents(caseInfo);
                        row = new JObject
                        {
                            ["caseName"] = basic.caseName,
                            ["description"] = basic.description,
                            ["status"] = CaseStatus.ACTIVE.ToString(),
                            ["createdBy"] = user?.userName,
                            ["refCopyClientId"] = basic.refCopyClientId,
                            ["custodians"] = new JArray(after),
                            ["supportedAgents"] = new JArray(caseInfo.supportedAgents)
                        };
                        Store.Insert("cases", row, "caseId");
                        before = new List<string>();
                        break;
                    case "EDIT":
                    case "DELETE":
                        if (row == null)
                        {
                            resp.errors.Add(new Error { errorCode = 3030, errLogMessage = "Case [" + basic.caseId + "] not found" });
                            continue;
                        }
                        lock (Store.Sync)
                        {
                            if (req.opType.ToUpperInvariant() == "DELETE")
                            {
                                Store.Table("cases").Remove(row);
                                after = new List<string>();
                            }
                            else
                            {
                                row["caseName"] = basic.caseName ?? (string)row["caseName"];
                                row["description"] = basic.description ?? (string)row["description"];
                                row["custodians"] = new JArray(after);
                                row["supportedAgents"] = caseInfo.supportedAgents != null ? new JArray(caseInfo.supportedAgents) : row["supportedAgents"];
                            }
                        }
                        break;
                    default:
                        resp.errors.Add(new Error { errorCode = 1001, errLogMessage = "Unknown case operation [" + req.opType + "]" });
                        continue;
                }
                string caseName = (string)row["caseName"];
                custodians.AddRange(after.Except(before, StringComparer.OrdinalIgnoreCase).Select(u => Custodian(caseName, u, CaseStatus.ACTIVE)));
                custodians.AddRange(before.Except(after, StringComparer.OrdinalIgnoreCase).Select(u => Custodian(caseName, u, CaseStatus.REMOVE)));
                resp.cases.Add(ToCaseInfo(row));
            }
            resp.totalCount = resp.cases.Count;
            return resp;
        }

        /// <summary>Asks the CommServe (through the XML request callback) to start the case's job for the app types.</summary>
        public JobStatusResponse runJob(int caseId, string appTypes, DM2WebLib.HandleXMLReqInterface handleXmlRequest)
        {
            JObject row = Store.Rows("cases").FirstOrDefault(c => (int)c["caseId"] == caseId);
            if (row == null)
            {
                return new JobStatusResponse { errList = new List<Error> { new Error { errorCode = 3030, errLogMessage = "Case [" + caseId + "] not found" } } };
            }
            XElement request = new XElement("CaseManager_RunJobReq", new XAttribute("caseId", caseId), new XAttribute("appTypes", appTypes ?? string.Empty),
                new XAttribute("clientId", (int?)row["refCopyClientId"] ?? 0));
            CVGuiMsg.GenericResp error = new CVGuiMsg.GenericResp();
            string reply = handleXmlRequest("runJob", request.ToString(), 0, ref error, string.Empty);
            if (error.errorCode != 0)
            {
                return new JobStatusResponse { errList = new List<Error> { new Error { errorCode = error.errorCode, errLogMessage = error.errorMessage } } };
            }
            return new JobStatusResponse { jobIds = new List<int> { (int)XElement.Parse(reply).Attribute("jobId") }, errList = new List<Error>() };
        }

        /// <summary>Without supported agents of its own a case covers every app type the CommServe knows.</summary>
        public static void SetDefaultSupportedAgents(CaseInfo caseInfo)
        {
            if (caseInfo.supportedAgents == null || caseInfo.supportedAgents.Count == 0)
            {
                caseInfo.supportedAgents = Store.Rows("apptypes").Select(a => (int)a["appType"]).ToList();
            }
        }

        private static BasicCaseInfo Custodian(string caseName, string userName, CaseStatus status)
        {
            return new BasicCaseInfo { caseName = caseName, status = status, caseCreatedBy = new UserInfo { userName = userName } };
        }

        internal static CaseInfo ToCaseInfo(JObject row)
        {
            return new CaseInfo
            {
                basicCaseInfo = new BasicCaseInfo
                {
                    caseId = (int)row["caseId"],
                    caseName = (string)row["caseName"],
                    description = (string)row["description"],
                    status = Enum.Parse<CaseStatus>((string)row["status"] ?? "ACTIVE"),
                    refCopyClientId = (int?)row["refCopyClientId"] ?? 0,
                    caseCreatedBy = new UserInfo { userName = (string)row["createdBy"] }
                },
                custodians = row["custodians"]?.Values<string>().Select(u => new UserInfo { userName = u }).ToList(),
                supportedAgents = row["supportedAgents"]?.Values<int>().ToList()
            };
        }
    }
}
