/*
 * Builds the list of clients a user may access by running a credential check through
 * _Login.GetUserAuthorization and reshaping its client list into one of two response types.
 * isFLAClientListRequest picks the shape: a laptop client list whose entries carry id, host name
 * and name, or a GSearchClients list carrying only id and host name. When the credential response
 * holds errors, that response object itself is returned. When it is null, an empty
 * ProcessingInfoBase is returned. Any exception raised while building either shape surfaces as a
 * HandlerException with status 500.
 */
using GALLANIX.WebServer.Services;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public class ClientDetails : CVWebHandlerBase
    {

        /// <summary>
        /// siteMode is used only in log messages; credentialReq is passed unchanged to the
        /// authorization call and its username, domain and login flag are logged.
        /// </summary>
        public ProcessingInfoBase GetClientList(CheckCredentialReq credentialReq, int siteMode, bool isFLAClientListRequest = false)
        {
            // Result left in place when the credential check returns null: a bare
            // ProcessingInfoBase with nothing set.
            ProcessingInfoBase clientListResp = new ProcessingInfoBase();

            if (isFLAClientListRequest)
            {
                AppMsg.LapTopClientLstResp gLapTopClientLstResp = new AppMsg.LapTopClientLstResp();
                List<AppMsg.LapTopClientInfo> laptopClientInfoList = new List<AppMsg.LapTopClientInfo>();
                _Login _objLogin = new _Login();

                try
                {
                    CheckCredentialResp credResp = _objLogin.GetUserAuthorization(credentialReq);

                    if (credResp != null)
                    {
                        // A null or empty errList means the check succeeded, and only then is the
                        // client list read.
                        if (credResp.errList == null || credResp.errList.Count == 0)
                        {
                            if (credResp.clientList != null && credResp.clientList.searchClient != null && credResp.clientList.searchClient.Count > 0)
                            {
                                foreach (GSearchClient x in credResp.clientList.searchClient)
                                {
                                    // Null entries are skipped in this branch.
                                    if (x != null)
                                    {
                                        AppMsg.LapTopClientInfo lapTopClientInfo = new AppMsg.LapTopClientInfo();
                                        lapTopClientInfo.client = new CvEntitiesMsg.ClientEntity();
                                        // The id goes through Convert.ToInt32, so a value that
                                        // cannot be converted throws and becomes a 500 through the
                                        // catch below.
                                        lapTopClientInfo.client.clientId = Convert.ToInt32(x.id);
                                        lapTopClientInfo.client.hostName = x.clientHostName;
                                        lapTopClientInfo.client.clientName = x.name;
                                        laptopClientInfoList.Add(lapTopClientInfo);
                                        Logger.Write(Severity.Info, string.Format("ClientID : {0}, ClientName : {1}", x.id, x.clientHostName), "GetClientList");
                                    }
                                }

                                gLapTopClientLstResp.clientsFileSystem = laptopClientInfoList;
                            }
                            else
                            {
                                // A missing or empty client list is reported as error 3013 inside
                                // the laptop response, not as a failure of the call.
                                gLapTopClientLstResp.error = new AppMsg.GenericResp();
                                gLapTopClientLstResp.error.errorCode = 3013;
                                gLapTopClientLstResp.error.errorMessage = "No clients are associated for the specified user";
                                Logger.Write(Severity.Info, string.Format("No clients are associated for the specified user with userName={0} domain={1} siteMode={2} comcellLogin?={3}", credentialReq.username, credentialReq.domain, siteMode, credentialReq.isCommCellLogin), "GetClientList");
                            }

                            // Assigned whether clients were found or error 3013 was set.
                            clientListResp = gLapTopClientLstResp;
                        }
                        else
                        {
                            Logger.Write(Severity.Info, string.Format("No credential respomse for userName={0} domain={1} siteMode={2} comcellLogin?={3}", credentialReq.username, credentialReq.domain, siteMode, credentialReq.isCommCellLogin), "GetClientList");

                            if (credResp.errList != null)
                            {
                                foreach (DM2ContentIndexingMsg.Error err in credResp.errList)
                                {
                                    Logger.Write(Severity.Info, string.Format("ErrCode : {0} ErrMsg : {1}", err.errorCode, err.errLogMessage), "GetClientList");
                                }

                                // The credential response is returned in place of a client list,
                                // so the caller receives the authorization errors.
                                clientListResp = credResp;
                            }
                        }
                    }
                    else
                    {
                        Logger.Write(Severity.Info, string.Format("No credential respomse for userName={0} domain={1} siteMode={2} comcellLogin?={3}", credentialReq.username, credentialReq.domain, siteMode, credentialReq.isCommCellLogin), "GetClientList");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from this branch, including one from GetUserAuthorization, is
                    // rethrown as a 500 HandlerException that is passed the original exception.
                    throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex, "GetClientList");
                }
            }
            else
            {
                GSearchClients gSearchClients = new GSearchClients();
                List<GSearchClient> searchClients = new List<GSearchClient>();
                _Login _objLogin = new _Login();
                try
                {
                    CheckCredentialResp credResp = _objLogin.GetUserAuthorization(credentialReq);
                    if (credResp != null)
                    {
                        if (credResp.errList == null || credResp.errList.Count == 0)
                        {
                            if (credResp.clientList != null && credResp.clientList.searchClient != null && credResp.clientList.searchClient.Count > 0)
                            {
                                foreach (GSearchClient x in credResp.clientList.searchClient)
                                {
                                    // Only host name and id are copied; the client name and any
                                    // other fields of the source entry are dropped.
                                    GSearchClient searchClient = new GSearchClient();
                                    searchClient.clientHostName = x.clientHostName;
                                    searchClient.id = x.id;
                                    searchClients.Add(searchClient);
                                    Logger.Write(Severity.Info, string.Format("ClientID : {0}, ClientName : {1}", x.id, x.clientHostName), "GetClientList");
                                }

                                gSearchClients.searchClient = searchClients;
                            }
                            else
                            {
                                // Unlike the laptop branch, no error is set here; the caller gets
                                // a GSearchClients whose searchClient was not assigned by this
                                // method.
                                Logger.Write(Severity.Info, string.Format("No client list found for userName={0} domain={1} siteMode={2} comcellLogin?={3}", credentialReq.username, credentialReq.domain, siteMode, credentialReq.isCommCellLogin), "GetClientList");
                            }

                            clientListResp = gSearchClients;
                        }
                        else
                        {
                            Logger.Write(Severity.Info, string.Format("No credential respomse for userName={0} domain={1} siteMode={2} comcellLogin?={3}", credentialReq.username, credentialReq.domain, siteMode, credentialReq.isCommCellLogin), "GetClientList");

                            if (credResp.errList != null)
                            {
                                foreach (DM2ContentIndexingMsg.Error err in credResp.errList)
                                {
                                    Logger.Write(Severity.Info, string.Format("ErrCode : {0} ErrMsg : {1}", err.errorCode, err.errLogMessage), "GetClientList");
                                }

                                // As in the laptop branch, the error-bearing credential response
                                // is returned instead of a client list.
                                clientListResp = credResp;
                            }
                        }
                    }
                    else
                    {
                        Logger.Write(Severity.Info, string.Format("No credential respomse for userName={0} domain={1} siteMode={2} comcellLogin?={3}", credentialReq.username, credentialReq.domain, siteMode, credentialReq.isCommCellLogin), "GetClientList");
                    }
                }
                catch (Exception ex)
                {
                    // Same wrapping as the laptop branch: every exception becomes a 500
                    // HandlerException.
                    throw new HandlerException(HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex, "GetClientList");
                }
            }

            // The result is the laptop list, the GSearchClients list, the CheckCredentialResp
            // carrying errors, or the empty default.
            return clientListResp;
        }

    }

}
