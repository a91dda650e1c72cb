/*
 * Serves indexing and search lookups by checking simple inputs, calling data-layer objects and
 * returning what they produce. Most methods reject a non-positive id before touching the database.
 * They report failure by setting the status and description on
 * WebOperationContext.Current.OutgoingResponse rather than throwing, and return a default value
 * instead. The private helpers reached through PerformOperationForSubclient answer bad input with
 * 400, while the public methods use 500 for both bad input and exceptions. Callers must therefore
 * read the response status to tell a real zero, null or empty result from a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.common;
using GALLANIX.WebServer.Services;
using IdaMsg;
using com.pelvevel.biz.search;
using DM2ContentIndexingMsg;
using CvEntitiesMsg;
using AppMsg;
using System.ServiceModel.Web;
using System.Net;
using System.ServiceModel;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Handlers.DM2;
using DM2WebLib;
using XmlManagedMsg;

using Convert = System.Convert;

using App = GALLANIX.WebServer.Handlers.IndexingGatewayHandler;
using DM2WebDB;
using com.pelvevel.biz.indexing.util;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Nearly every method follows the same shape: seed a default result, validate, make one
    /// data-layer call inside try, and on error log and set the outgoing HTTP status. A new method
    /// that breaks this shape would let exceptions escape to the host instead.
    /// </summary>
    public class IndexingGatewayHandler : CVWebHandlerBase
    {
        /// <summary>
        /// Resolved once in the constructor through GetService, so every request handled by this
        /// instance shares the same service reference.
        /// </summary>
        protected GALLANIX.WebServer.Services.IWebSessionInfoService webSessionInfo { get; }

        /// <summary>
        /// The constructor only resolves the session service; it opens no data-layer objects, which
        /// each method creates for itself per call.
        /// </summary>
        public IndexingGatewayHandler()
        {
            webSessionInfo = GetService<GALLANIX.WebServer.Services.IWebSessionInfoService>();
        }
        
        /// <summary>
        /// PerformOperationForSubclient based on the operation type gets the required DS info for a subclient.
        /// </summary>
        public String PerformOperationForSubclient(string subclientId, string operationType)
        {
            // Stays empty when operationType matches none of the four codes. In that case the
            // caller gets an empty body and no status is set.
            string returnString = string.Empty;
            int iSubClientId, iOperation;

            // TryParse leaves 0 on failure, so "abc" or null becomes subclient 0. The helpers then
            // reject that with 400 and return 0 or an empty list.
            Int32.TryParse(subclientId, out iSubClientId);
            // A non-numeric or missing operationType also parses to 0 and so selects the app-type
            // branch, e.g. ("12", "x") returns the app type of subclient 12.
            Int32.TryParse(operationType, out iOperation);

            if (iOperation == 0)
            {
                returnString = GetAppTypeForSubclient(iSubClientId).ToString();
            }
            else if (iOperation == 1)
            {
                // Object results are XML-encoded to fit the string return. The CIServers wrapper
                // is never null here, but its list is left unset after bad input or an exception.
                returnString = XMLEncoder.encode(GetDataSourceBySubClient(iSubClientId));
            }
            else if (iOperation == 2)
            {
                // On bad input or failure the helper returns 0, so the caller receives "0"
                // together with a 400 or 500 status.
                returnString = GetBackupsetIDBySubclient(iSubClientId).ToString();
            }
            else if (iOperation == 3)
            {
                // Code 3 ignores subclientId entirely and returns every data source. The list
                // passed here is null when the data-layer call threw.
                returnString = XMLEncoder.encode(GetAllDataSourceBySubClient());
            }
            return returnString;
        }

        /// <summary>
        /// GetAllDataSourceBySubClient returns all data source info for all subclients.
        /// </summary>
        private DataSourceDetailsInfoList GetAllDataSourceBySubClient()
        {
            // Stays null if GetAllDataSources throws. That null is what
            // PerformOperationForSubclient then encodes.
            DataSourceDetailsInfoList dataSourceList = null;

            try
            {
                // Call biz layer and get required information
                dataSourceList = DataSourceImpl.GetAllDataSources();
            }
            catch (System.Exception e)
            {
                Logger.DebugLvl("IndexingGateway:GetAllDataSourceBySubClient", 1, e.Message);
                // No input check exists here, so the only failure path is an exception, reported
                // as 500 with its message.
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }

            return dataSourceList;
        }

        /// <summary>
        /// GetBackupsetIDBySubclient returns backupset id assoc with specified subclient id
        /// </summary>
        private int GetBackupsetIDBySubclient(int subclientId)
        {
            // 0 is returned both for invalid input and for a caught exception; only the response
            // status separates the two.
            int BackupSetID = 0;

            try
            {
                // Ids of zero or below never reach the database. This includes the 0 produced when
                // PerformOperationForSubclient fails to parse its input.
                if (subclientId > 0)
                {
                    // A new dmClient is created per call and not kept, so no connection state
                    // carries over between requests.
                    dmClient DBClient = new dmClient();
                    BackupSetID = DBClient.GetBackupSetIdForSubClient(subclientId);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "GetBackupsetIDBySubclient", 81);
                    // These private helpers signal bad input with 400, unlike the public methods
                    // in this class, which use 500.
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetBackupsetIDBySubclient", 88);
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return BackupSetID;
        }
        
        /// <summary>
        /// GetAppTypeForSubclient returns app type assoc with specified subclient id
        /// </summary>
        private int GetAppTypeForSubclient(int subclientId)
        {
            // 0 doubles as the result for invalid input and failure, so a caller cannot tell it
            // from a stored app type without checking the status.
            int appType = 0;

            try
            {
                if (subclientId > 0)
                {
                    dmClient DBClient = new dmClient();
                    appType = DBClient.GetAppTypeForSubClient(subclientId);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "GetAppTypeForSubclient", 108);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetAppTypeForSubclient", 115);
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return appType;
        }

        /// <summary>
        /// GetDataSourceBySubClient to get all the datasource info for a subclient.
        /// </summary>
        private CIServers GetDataSourceBySubClient(int subclientId)
        {
            // Created before validation so the method never returns null. On bad input or an
            // exception, listOfCIServer is simply left unset.
            CIServers cis = new CIServers();
            List<CIServer> listServer = null;

            try
            {
                if (subclientId > 0)
                {
                    listServer = DataSourceImpl.GetDataSourceBySubClient(subclientId);
                    // A null from the data layer is turned into an empty list. A valid subclient
                    // with no servers therefore still yields a wrapper with a present, empty list.
                    if (listServer == null)
                    {
                        listServer = new List<CIServer>();
                        Logger.Write(Severity.Debug1, "Empty. No CIservers returned by GetDataSourceBySubClient", "GetDataSourceBySubClient", 136);

                    }
                    cis.listOfCIServer = listServer;
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "GetDataSourceBySubClient", 142);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetDataSourceBySubClient", 149);
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }

            return cis;
        }

        /// <summary>
        /// GetSubclientDetails gets subclient details.
        /// </summary>
        public SubClientDetails GetSubclientDetails(int subclientId)
        {
            // Stays null on invalid input or when any of the lookups below throws, since the
            // object is only assigned after all of them succeed.
            SubClientDetails ssDetail = null;
            try
            {
                if(subclientId > 0)
                {
                    dmClient DBClient = new dmClient();
                    // The mailbox type is fetched first because backupsetType derives from it. A
                    // null type maps to 1, otherwise the enum's integer value is used.
                    MailboxType? vMbType = DBClient.GetVirtualExchangeMailBoxType(subclientId);
                    // The initializer runs the four remaining database lookups in order. If any
                    // one throws, no partial SubClientDetails is returned.
                    ssDetail = new SubClientDetails()
                    {
                        clientId = DBClient.GetClientIdBySubclient(subclientId, true),
                        cloudId = new dmFastServer().getCloudIdForSubClient(subclientId),
                        isJournal = DBClient.IsJournal(subclientId),                      
                        backupsetType = vMbType.HasValue ? (int)vMbType.Value : 1,
                        isCaseMgrSubclient = DBClient.IsCaseMgrSubclient(subclientId)
                    };
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "GetSubclientDetails", 179);
                    // Invalid input here is reported as 500 rather than 400, matching the other
                    // public methods.
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetSubclientDetails", 186);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;                
            }

            return ssDetail;
        }

        /// <summary>
        /// IIServer API to get client details.
        /// </summary>
        public ClientEntity GetClientDetails(int clientId)
        {
            // Built up front, so the caller always gets an object. Its name and GUID stay unset
            // when clientId is not positive or a lookup throws.
            ClientEntity clientEntity = new ClientEntity();
            try
            {
                if (clientId > 0)
                {
                    dmClient DBClient = new dmClient();
                    // The two lookups are separate calls. If the GUID lookup throws, the returned
                    // entity already carries the client name.
                    clientEntity.clientName = DBClient.GetClientName(clientId);
                    clientEntity.clientGUID = DBClient.GetClientGUID(clientId);     
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "GetClientDetails", 206);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetClientDetails", 213);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }

            return clientEntity;
        }

        /// <summary>
        /// GetAllCIServers returns all search engines installed in a commcell - only classic engine for now.
        /// </summary>
        public CIServers GetAllCIServers()
        {
            CIServers ENGwrapper = null;
            try
            {
                // Only the static search layer is consulted; nothing in this handler filters or
                // sorts the returned engines.
                List<CIServer> eng = SearchImpl.getAllCIServers();
                // A null list is logged but sets no response status. The caller gets null with the
                // default status, unlike the exception path, which sets 500.
                if (eng == null)
                {
                    Logger.Write(Severity.Error, "No classic search engine found", "GetAllCIServers", 228);
                }
                else
                {
                    ENGwrapper = new CIServers() { listOfCIServer = eng };
                    // The wrapper is encoded only for debug logging; the ?? guards against a null
                    // encoding result when building the log text.
                    Logger.Write(Severity.Debug, XMLEncoder.encode(ENGwrapper) ?? "", "GetAllCIServers", 233);
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetAllCIServers", 238);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return ENGwrapper;
        }

        /// <summary>
        /// Get all engines XML info from DB.
        /// </summary>
        public AnalyticsNodesInfo GetAnalyticsEnginesInfo(int status)
        {
            AnalyticsNodesInfo nodesInfo = null;
            try
            {
                dmCloud cloudDMObj = new dmCloud();
                // status is passed through unchecked, so any integer, including 0 or a negative,
                // reaches the data layer.
                nodesInfo = cloudDMObj.GetAnalyticsEngineFlatNodeInfos(status);
                // A null result is logged only. The response status is left untouched, so null
                // alone does not mean the request failed.
                if(nodesInfo == null)
                {
                    Logger.Write(Severity.Error, "Failed to get analytics engine info");
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetAnalyticsEnginesInfo", 258);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return nodesInfo;
        }

        /// <summary>
        /// GetAnalyticsRolesInfo returns roleId, roleName, roleStatus, supported language and role capacities for each role.
        /// </summary>
        public AnalyticsRolesInfo GetAnalyticsRolesInfo(bool ignoreSystemRoles)
        {
            AnalyticsRolesInfo rolesMasterInfo = null;
            try
            {
                dmCloud cloudDMObj = new dmCloud();
                // The flag is forwarded as is; whether system roles are left out is decided by the
                // data layer.
                rolesMasterInfo = cloudDMObj.GetRoleMasterInfo(ignoreSystemRoles);
                // As with engines, a null result is logged without setting an error status.
                if(rolesMasterInfo == null)
                {
                    Logger.Write(Severity.Error, "Failed to get analytics roles info");
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetAnalyticsRolesInfo", 278);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return rolesMasterInfo;
        }

        /// <summary>
        /// GetValidArchInfoForJob() Returns SIDBStoreId and CISMID for a given valid archfile in a CI format, 
        /// If it is orphan file or being deleted or job is NOT yet decoupled, then SIDBStoreId&lt;=0
        /// </summary>
        public NameValueMaps GetValidArchInfoForJob(Int64 jobId, uint commcellId)
        {
            NameValueMaps archInfo = null;
            try
            {
                // Both ids must be positive. Because commcellId is unsigned, this only rules out
                // 0, while jobId also rules out negatives.
                if (jobId > 0 && commcellId > 0)
                {
                    archInfo = dmArchiveFile.GetValidArchInfoForJob(jobId, commcellId);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "GetValidArchInfoForJob", 296);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetValidArchInfoForJob", 303);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }            
            return archInfo;
        }

        /// <summary>
        /// Common interface to get a global parameter from DB.
        /// </summary>
        public Object GetGlobalParam(string paramName)
        {
            object _param = null;
            try
            {
                // paramName is forwarded without checks, so null or unknown names are left to the
                // data layer to handle.
                _param = new dmGlobalParam().GetGlobalParam(paramName);

                // A missing parameter is logged but not reported through the response status.
                if (_param == null)
                {
                    Logger.Write(Severity.Error, "Failed to get global param " + paramName + " ");
                }
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetGlobalParam", 323);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            // A null from the lookup, or a failure, comes back as an empty string. Callers
            // therefore cannot tell a missing parameter from one stored as empty.
            return _param ?? string.Empty;
        }

        /// <summary>
        /// GetGuidForSMTP returns cvguid for proper bq name
        /// </summary>
        public CvEventUsers GetGuidsForSMTPs(CvEventUsers input)
        {
            CvEventUsers retObj = null;
            try
            {
                // The null-conditional chain yields null when input or users is null, and null > 0
                // is false. Null, missing or empty lists all go to the error branch.
                if(input?.users?.Count > 0)
                {
                    // The whole request object is passed through and the data layer builds the
                    // reply. retObj may still be null if that call returns null.
                    retObj = new dmSecurity().fetchUserGuidsBySmtp(input);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input. Input list is null or empty", "GetGuidsForSMTPs", 341);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Input list is null or empty";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetGuidsForSMTPs", 348);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return retObj;
        }

        /// <summary>
        /// Performs 'subclientId' validation
        /// </summary>
        public bool IsSubclientValid(int subclientId)
        {
            bool res = false;
            try
            {
                if (subclientId > 0)
                {
                    dmClient DBClient = new dmClient();
                    res = DBClient.IsSubclientValid(subclientId);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "IsSubclientValid", 367);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "IsSubclientValid", 374);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return res;
        }

        /// <summary>
        /// Invokes XWebDB.dll/AppMgrSPHandler.
        /// </summary>
        public String ExecuteAppMgrSP(int messageId, String inXml)
        {
            // Stays empty if DbHelper throws before writing its out parameter. In that case the
            // caller gets "" along with the 500 status.
            String outXml = "";
            try
            {
                // messageId and inXml are passed straight through with no validation in this
                // method.
                DbHelper.ExecuteAppMgrSP(messageId, inXml, out outXml);
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "ExecuteAppMgrSP", 470);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return outXml;
        }

        /// <summary>
        /// Gets cycle start time for a subclient
        /// </summary>
        public int GetBkpJobCycleStartTime(string subclientId, string endTime)
        {
            int startTime = 0;

            try
            {
                // Convert.ToInt32 returns 0 for a null string, which falls into the invalid
                // branch. Non-numeric text throws FormatException, caught below as 500.
                int subclient = Convert.ToInt32(subclientId);
                // endTime is converted the same way but not range-checked, so 0 or a negative
                // value is passed on.
                int iendTime = Convert.ToInt32(endTime);
                if (subclient > 0)
                {                    
                    startTime = new dmClient().GetBkpJobCycleStartTime(subclient, iendTime);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid subclient", "GetBkpJobCycleStartTime", 414);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetBkpJobCycleStartTime", 421);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return startTime;
        }

        /// <summary>
        /// GetPreviewPathBySubclientOrUserId gets preview path using subclientId or userGuid
        /// </summary>
        public String GetPreviewPathBySubclientOrUserId(String subclientId, String userGuid)
        {
            String path = null;
            try
            {
                int iSubclientId = 0;
                // Unlike the Convert calls above, TryParse never throws. Unparsable text becomes
                // 0, which still passes the check if a userGuid is given.
                Int32.TryParse(subclientId, out iSubclientId);

                // Either a positive subclient or a non-blank userGuid is enough. Both are sent to
                // the lookup, e.g. subclient 0 with a GUID, or subclient 7 with a null GUID.
                if (iSubclientId > 0 || !string.IsNullOrWhiteSpace(userGuid))
                {
                    dmClient DBClient = new dmClient();
                    path = DBClient.GetCIPreviewLocDetails(iSubclientId, userGuid);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid input", "GetPreviewPathBySubclientOrUserId", 442);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetPreviewPathBySubclientOrUserId", 449);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return path;
        }

        /// <summary>
        /// Direct DB API to allow UI to make direct DB calls
        /// </summary>
        public NameValueMapsList ExecuteDBHandler(Int32 messageId, NameValueMaps input)
        {
            // Seeded with an empty list so the caller gets a non-null result even when the message
            // id is rejected or the handler throws.
            NameValueMapsList outData = new NameValueMapsList();
            try
            {
                // Enum.IsDefined accepts only values that equal a declared DbMessageId member. Any
                // other integer is rejected before DbHelper is invoked.
                if(Enum.IsDefined(typeof(DbHelper.DbMessageId), messageId))
                {
                    outData = DbHelper.InvokeHandler((DbHelper.DbMessageId)messageId, input);
                }
                else
                {
                    // The exception is thrown inside the try, so it lands in the catch below,
                    // which logs it and returns 500 with this message.
                    throw new CustomException(COMMON_ERROR_CODES.INVALID_INPUT, string.Format("MessageId: [{0}] is not a valid DBMessageId", messageId));
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "ExecuteDBHandler", 472);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return outData;
        }

        /// <summary>
        /// GetDiscoveryCriteriaQuery API retrieves all search criteria
        /// </summary>
        public String RetrieveDiscoveryFilterQuery(CVSearchReq searchReq)
        {
            // searchReq is not validated here; a null request is passed to SearchImpl as is.
            string query = null;
            try
            {
                SearchImpl searchDMObj = new SearchImpl();
                query = searchDMObj.GetDiscoveryCriteriaQuery(searchReq);
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "RetrieveDiscoveryFilterQuery", 488);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return query;
        }
        /// <summary>
        /// Gets plan entity extraction policy .
        /// </summary>
        public Int32 GetPlanBasedEEInfo(int planId)
        {
            int entityExtractionPolicyFlag = 0;
            try
            {
                // Plan ids of zero or below are rejected, and 0 is then returned, the same value
                // as a failed lookup.
                if (planId > 0)
                {
                    entityExtractionPolicyFlag = new dmCloud().GetDataDataClassificationPlanEntityExtractionPolicy(planId);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid plan ID", "GetPlanBasedEEInfo", 507);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetPlanBasedEEInfo", 514);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return entityExtractionPolicyFlag;
        }

        /// <summary>
        /// Gets dc plan from dc policy.
        /// </summary>
        public Int32 GetDcPlanFromDCPolicy(String DCpolicyID)
        {
            int dataClassificationPlanId = 0;
            try
            {
                // Only null or empty ids are rejected; a whitespace-only id is still sent to the
                // lookup.
                if (!String.IsNullOrEmpty(DCpolicyID))
                {
                    dataClassificationPlanId = new dmCloud().getDcPlanIdFromDCPolicy(DCpolicyID);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid/Empty DC Policy Id", "GetDcPlanFromDCPolicy", 533);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetDcPlanFromDCPolicy", 540);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return dataClassificationPlanId;
        }

        /// <summary>
        /// Gets plan exact search flag.
        /// </summary>
        public Int32 GetPlanBasedEnableExactSearch(int planId, int subclientId)
        {
            int exactSearchFlag = 0;
            try
            {
                // Either id being positive is enough, and both go to the lookup. For example, plan
                // 0 with subclient 5 is accepted.
                if (planId > 0 || subclientId > 0)
                {
                    exactSearchFlag = new dmCloud().GetExactSearchFlagFromDCPlanId(planId, subclientId);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid plan ID", "GetPlanBasedEnableExactSearch", 558);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetPlanBasedEnableExactSearch", 565);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return exactSearchFlag;
        }

        /// <summary>
        /// Returns the language configured for an index-server cloud, or the type's default value
        /// when cloudId is not positive or the lookup throws.
        /// </summary>
        public AppMsg.IndexServerLanguage GetCloudLanguage(int cloudId)
        {
            // Seeded with default so a failure returns a defined value. The response status is
            // what marks the failure.
            AppMsg.IndexServerLanguage indexServerLang = default(AppMsg.IndexServerLanguage);
            try
            {
                if (cloudId > 0)
                {
                    indexServerLang = IndexingUtil.GetCloudLanguageProp(cloudId);
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid cloud ID", "GetCloudLanguage", 583);
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = "Invalid input";
                }
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetCloudLanguage", 590);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return indexServerLang;
        }

        /// <summary>
        /// Gets retention tags
        /// </summary>
        public AppMsg.NameValueMaps GetExchangeRetentionTagsInfo(string containerId)
        {
            // Seeded with an empty map, but the successful call replaces it with whatever the data
            // layer returns. containerId is not checked.
            AppMsg.NameValueMaps _retTagInfo = new AppMsg.NameValueMaps();
            try
            {
                dmTagging DMObj = new dmTagging();
                _retTagInfo = DMObj.getExchangeRetentionTagsInfo(containerId);
            }
            catch (System.Exception e)
            {
                Logger.Write(Severity.Error, e, "GetExchangeRetentionTagsInfo", 607);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return _retTagInfo;
        }       
    }
}
