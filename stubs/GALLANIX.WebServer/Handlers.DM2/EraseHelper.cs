// Stand-in for the DM2 handlers' EraseHelper: reads and extends erase requests and collects their errors.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public static partial class EraseHelper
    {
        /// <summary>The app types named by the request's APPTYPE filters.</summary>
        public static List<int> ExtractAppTypesFromRequest(CVSearchReq req)
        {
            return com.pelvevel.biz.search.SearchUtils.FieldValues(req)
                .Where(fv => string.Equals(fv.field, "APPTYPE", StringComparison.OrdinalIgnoreCase))
                .SelectMany(fv => fv.fieldValues?.values ?? new List<string>())
                .Select(v => int.TryParse(v, out int appType) ? appType : 0)
                .Where(appType => appType > 0)
                .Distinct()
                .ToList();
        }

        /// <summary>The client kinds of the app types (the store's apptypes rows) as CVClientType bits; 0 when none is known.</summary>
        public static int GetAppTypesBitmapVal(List<int> appTypes)
        {
            List<JObject> rows;
            lock (Store.Sync)
            {
                rows = Store.Table("apptypes").Where(r => appTypes?.Contains((int?)r["appType"] ?? 0) ?? false).ToList();
            }
            return rows.Aggregate(0, (bits, r) => Enum.TryParse((string)r["clientType"], out DM2WebLib.CVClientType kind) ? bits | (int)kind : bits);
        }

        public static void AddQueryParameterInSearchReq(CVSearchReq req, string param, string value)
        {
            req.searchProcessingInfo = req.searchProcessingInfo ?? new SearchProcessingInfo();
            req.searchProcessingInfo.queryParams = req.searchProcessingInfo.queryParams ?? new List<SearchParameters>();
            req.searchProcessingInfo.queryParams.Add(new SearchParameters { param = param, value = value });
        }

        /// <summary>Limits the request to the items in the content-indexing states of the result type (the store's cistates rows).</summary>
        public static void AddCIStatesInSearchReq(CVSearchReq req, CIResultType resultType)
        {
            List<string> states = new com.pelvevel.biz.search.SearchWrapper().GetCIState(resultType).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (states.Count == 0)
            {
                return;
            }
            req.advSearchGrp = req.advSearchGrp ?? new CvAdvancedSearchGroup();
            req.advSearchGrp.commonFilter = req.advSearchGrp.commonFilter ?? new List<CVSearchGroup>();
            req.advSearchGrp.commonFilter.Add(new CVSearchGroup
            {
                filter = new CVSearchFilter
                {
                    interFilterOP = IRBooleanOperator.eCVBinaryBooleanOperator_And,
                    filters = new List<FieldValue> { new FieldValue { field = "CISTATE", intraFieldOp = IRBooleanOperator.OR, fieldValues = new Value { values = states } } }
                }
            });
        }

        public static void AddEraseError(CVSimpleSearchResp resp, int errorCode, string errLogMessage)
        {
            resp.errList = resp.errList ?? new List<Error>();
            resp.errList.Add(new Error { errorCode = errorCode, errLogMessage = errLogMessage });
        }

        /// <summary>The app type (APPTYPE), backup set (BACKUPSETID) and subclient (APPID) the group's filters name; 0 when not named.</summary>
        public static void ExtractClientInfo(CVSearchGroup searchGroup, out int domainID, out int directoryID, out int clientId)
        {
            Func<string, int> first = field => GroupValues(searchGroup, field).Select(v => int.TryParse(v, out int id) ? id : 0).FirstOrDefault();
            domainID = first("APPTYPE");
            directoryID = first("BACKUPSETID");
            clientId = first("APPID");
        }

        /// <summary>The browse paths of the items the group's LINKS filters name.</summary>
        public static List<databrowseMsg.BrowsePath> ExtractFilesToErase(CVSearchGroup searchGroup)
        {
            return GroupValues(searchGroup, "LINKS").Where(v => !string.IsNullOrEmpty(v)).Distinct().Select(v => new databrowseMsg.BrowsePath { path = v }).ToList();
        }

        /// <summary>An erase browse of the paths in the subclient (clientId) of the backup set (directoryID) and app type (domainID).</summary>
        public static databrowseMsg.BrowseRequest CreateBrowseRequestForErase(int directoryID, int clientId, int domainID, List<databrowseMsg.BrowsePath> paths)
        {
            return new databrowseMsg.BrowseRequest
            {
                opType = databrowseMsg.BrowseOperation.ERASE,
                entity = new CvEntitiesMsg.GenericEntity { _type_ = CvEntitiesMsg.EntityType.SUBCLIENT, subclientId = clientId, backupsetId = directoryID, applicationId = domainID },
                paths = paths
            };
        }

        public static void ProcessBrowseRespErrors(databrowseMsg.BrowseResponseList browseResp, CVSimpleSearchResp resp)
        {
            foreach (databrowseMsg.BrowseError error in browseResp?.browseResponses?.Where(r => r?.messages != null).SelectMany(r => r.messages) ?? Enumerable.Empty<databrowseMsg.BrowseError>())
            {
                if (error.errorCode != databrowseMsg.BrowseErrorCode.none)
                {
                    AddEraseError(resp, (int)error.errorCode, error.errorMessage);
                }
            }
        }

        private static IEnumerable<string> GroupValues(CVSearchGroup searchGroup, string field)
        {
            return new[] { searchGroup?.filter }.Concat(searchGroup?.filters ?? new List<CVSearchFilter>())
                .Where(f => f?.filters != null).SelectMany(f => f.filters)
                .Where(fv => string.Equals(fv?.field, field, StringComparison.OrdinalIgnoreCase))
                .SelectMany(fv => fv.fieldValues?.values ?? new List<string>());
        }
    }
}
