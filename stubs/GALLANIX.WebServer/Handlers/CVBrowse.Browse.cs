// Stand-in for the CommServe browse service (CVBrowse): mailbox and Azure AD browses go to the browse converters the host hands in, others list the store's documents by path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using CommServe;
using databrowseMsg;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVBrowse : CVWebHandlerBase
    {
        /// <summary>Set by the host at start: the browse converters' answer to a browse, null when none serves its application.</summary>
        public static Func<BrowseRequest, CvEntitiesMsg.UserEntity, BrowseResponseList> ConvertedBrowse;

        /// <summary>Set by the host at start: the browse converters' point-in-time compare, null when none serves its application.</summary>
        public static Func<PITCompareBrowseRequest, CvEntitiesMsg.UserEntity, int, Stream> ConvertedCompare;

        public Stream PITCompareBrowse(PITCompareBrowseRequest request, int outputType)
        {
            try
            {
                return ConvertedCompare?.Invoke(request, LoggedInUser, outputType)
                    ?? throw new HandlerException(HttpStatusCode.BadRequest, (int)BrowseErrorCode.generalError, "No point-in-time compare for this application", null);
            }
            catch (DM2WebLib.CustomException ex)
            {
                throw new HandlerException(HttpStatusCode.BadRequest, ex.ErrorCode, ex.Message, null);
            }
        }

        /// <summary>The session's user, or null without a login.</summary>
        private CvEntitiesMsg.UserEntity LoggedInUser => WebSessionUser?.userId > 0 ? WebSessionUser : null;

        private BrowseResponseList Browse(BrowseRequest request)
        {
            try
            {
                return ConvertedBrowse?.Invoke(request, LoggedInUser) ?? BrowseDocuments(request);
            }
            catch (DM2WebLib.CustomException ex)
            {
                return Answer(null, (BrowseErrorCode)ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Write(Services.Severity.Warning, ex);
                return Answer(null, BrowseErrorCode.generalError, ex.Message);
            }
        }

        /// <summary>The documents in the request's folders (all of the entity without paths), on the clients the user may browse.</summary>
        private BrowseResponseList BrowseDocuments(BrowseRequest request)
        {
            CvEntitiesMsg.UserEntity user = LoggedInUser;
            if (user == null)
            {
                return Answer(null, BrowseErrorCode.indexaccessdenied, "No logged-in user");
            }
            List<string> folders = request?.paths?.Select(p => p.path?.TrimEnd('/', '\\')).Where(p => !string.IsNullOrEmpty(p)).ToList() ?? new List<string>();
            int subclientId = request?.entity?.subclientId ?? 0, clientId = request?.entity?.clientId ?? 0;
            List<JObject> rows = Store.Rows(IndexServer.Table).Where(r =>
                (subclientId <= 0 || IndexServer.ValueMatches(IndexServer.Field(r, "APPID"), subclientId.ToString()))
                && (clientId <= 0 || IndexServer.ValueMatches(IndexServer.Field(r, "CLIENTID"), clientId.ToString()))
                && (folders.Count == 0 || folders.Any(f => string.Equals(IndexServer.Text(IndexServer.Field(r, "FOLDER")), f, StringComparison.OrdinalIgnoreCase)))).ToList();
            EvSecurityMgrCppSharp.EvSecurityCheckCppSharp security = new EvSecurityMgrCppSharp.EvSecurityCheckCppSharp(0);
            List<BrowseData> items = rows.Where(r => security.canBrowse((uint)user.userId, 0, (uint)((int?)IndexServer.Field(r, "CLIENTID") ?? 0), 0, 0, 0, 0, false, ""))
                .Select(r => new BrowseData
                {
                    name = IndexServer.Text(IndexServer.Field(r, "FILE_NAME")),
                    path = IndexServer.Text(IndexServer.Field(r, "FOLDER")),
                    flags = new BrowseItemFlags { ItemType = IndexServer.Text(IndexServer.Field(r, "DATA_TYPE")) == "4" ? itemType.FOLDER : itemType.FILE },
                    advancedData = new BrowseAdvancedData { objectGuid = IndexServer.Text(IndexServer.Field(r, "CONTENTID")) }
                }).ToList();
            return Answer(items, BrowseErrorCode.none, null);
        }

        private static BrowseResponseList Answer(List<BrowseData> items, BrowseErrorCode errorCode, string errorMessage)
        {
            BrowseResponse response = new BrowseResponse { browseResult = new BrowseResult { totalItemsFound = items?.Count ?? 0, dataResultSet = items } };
            if (errorCode != BrowseErrorCode.none)
            {
                response.messages = new List<BrowseError> { new BrowseError { errorCode = errorCode, errorMessage = errorMessage } };
            }
            return new BrowseResponseList { browseResponses = new List<BrowseResponse> { response } };
        }
    }
}
