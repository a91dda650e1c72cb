/*
 * Exposes eDiscovery and case-manager operations to the web server. Most public methods pass a
 * request to the client database context, or to an EDiscoverySvc or TaskManager built for that
 * call. Failures come back either as an error field in the response or as a HandlerException
 * carrying an HTTP status. Case definitions with several holds are split per hold type. Before a
 * definition is saved, holds without a subclient get agent properties created and their subclient
 * ids written back, and saved definitions are audited. Archive requests are validated, turned into
 * a search query, tied to an archive backupset and subclient created on demand, and optionally
 * launched as a job. The helper region wires the service's and task manager's events to web-server
 * calls such as work-queue messages, workflow submission, browsing and backupset or subclient
 * creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using com.pelvevel.biz.common;
using com.pelvevel.biz.Ediscovery;
using static com.pelvevel.biz.Ediscovery.TaskManager;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.DM2Audit;

using GALLANIX.WebServer.Handlers.Plan;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.Edge;

using DM2ContentIndexingMsg;
using DM2ContentIndexingDataContract;
using EvExternalCppSharp;
using AppMgrCppSharp;
using CvEntitiesMsg;
using ApiMsg;
using AppMsg;
using IdaMsg;
using WebReportMsg;
using WorkflowMsg;
using JobManagerDataContract;
using JobStatusResponse = DM2ContentIndexingDataContract.JobStatusResponse;

namespace GALLANIX.WebServer.Handlers.DM2
{
    /******************************************** eDiscovery *******************************************/

    public class EdiscoveryHandler : DcubeBaseHandler
    {
        /// <summary>
        /// Resolved once in the constructor. Case manager properties, hold details, definition
        /// operations and entity extraction rules all go through this context.
        /// SetAgentInfoForCaseManager reads hold details through it again after it creates agent
        /// properties, to pick up the new subclient ids.
        /// </summary>
        readonly ICVClientDbContext clientDbContext;
        /// <summary>
        /// Used only by BuildBasicWorkflowEntity, which looks up the client that should run a named
        /// workflow before the start message is built.
        /// </summary>
        protected IWorkflowDbContext WorkflowDbContext { get; private set; }
        /// <summary>
        /// Both contexts come from the provider given to the base handler. The eDiscovery service
        /// and the task manager are not cached on the handler; the helpers at the end of the class
        /// rebuild them for each call.
        /// </summary>
        public EdiscoveryHandler(IServiceProvider provider) : base(provider)
        {
            this.clientDbContext = GetService<ICVClientDbContext>();
            this.WorkflowDbContext = GetService<IWorkflowDbContext>();
        }

        /// <summary>
        /// Fetches Edisocvery client properties 
        /// </summary>        
        /// <returns></returns>
        public ProcessingInfoBase GetCaseManagerClientProperties(int clientId)
        {
            // The request is logged at trace level before the lookup, so the client id appears in
            // the log even when the database call fails.
            Logger.Write(Severity.Trace, string.Format("GetCaseManagerClientProperties = {0}", clientId));

            // The session user's id is passed along with the client id, so the database call knows
            // which user is asking.
            return this.clientDbContext.AppGetCaseManagerClientProperties(clientId, WebSessionUser.userId);
        }

        /// <summary>
        /// Fetches Case manager client holds configurations
        /// </summary>        
        /// <returns></returns>
        public ProcessingInfoBase GetCaseManagerHold(int caseId)
        {
            Logger.Write(Severity.Trace, string.Format("GetCaseManagerHold = {0}", caseId));

            // Reads hold details keyed by case id. SetAgentInfoForCaseManager makes the same call
            // after creating agent properties, to read back the subclient ids of the holds.
            return this.clientDbContext.CMGetHoldDetails(caseId);
        }

        /// <summary>
        /// Case definition handler
        /// </summary>
        /// <param name="definitionReq"></param>
        /// <returns></returns>
        public ProcessingInfoBase CaseDefinitions(CMDefinitionReq definitionReq)
        {
            // The whole request is XML-encoded into the trace log before any checks, so requests
            // that later fail agent setup still appear in the log.
            Logger.Write(Severity.Trace, "CaseDefinitions = " + XmlManagedMsg.XMLEncoder.encode(definitionReq));

            CMDefinitionResp outDefinitionResp = new CMDefinitionResp();
            // The integer mode is cast once and reused by both phases below. Casting an integer
            // the enum does not name does not throw; the value simply matches none of the create
            // or edit checks.
            CMDefinitionOpType mode = (CMDefinitionOpType)definitionReq.mode;
            string sErrorString = "";

            // Phase one runs only for create or edit requests that carry at least one hold. It
            // runs before any split so that the subclient ids SetAgentInfoForCaseManager writes
            // into definitionReq are copied into every per-hold clone made below.
            if (definitionReq.iscmDefSet
                && definitionReq.cmDef.isdefXmlSet
                && definitionReq.cmDef.defXml.isholdInfoSet
                && definitionReq.cmDef.defXml.holdInfo.Count > 0)
            {
                if (mode == CMDefinitionOpType.CM_DEFINITION_OP_CREATE || mode == CMDefinitionOpType.CM_DEFINITION_OP_EDIT)
                {
                    // If agent setup fails, no definition is saved. The error text from the setup
                    // is returned with CM_RESP_ERROR.
                    if (!SetAgentInfoForCaseManager(out sErrorString, ref definitionReq))
                    {
                        outDefinitionResp.result = (int)RespStatusCode.CM_RESP_ERROR;
                        outDefinitionResp.errorString = sErrorString;
                        Logger.Write(Severity.Error, outDefinitionResp.errorString);
                        return outDefinitionResp;
                    }
                }
            }

            // Phase two splits the request only when creating with two or more holds. Edits,
            // deletes and single-hold creates take the else branch and are saved as one request.
            if (definitionReq.iscmDefSet
               && definitionReq.cmDef.isdefXmlSet
               && definitionReq.cmDef.defXml.isholdInfoSet
               && definitionReq.cmDef.defXml.holdInfo.Count > 1
               && mode == CMDefinitionOpType.CM_DEFINITION_OP_CREATE)
            {
                // A separate definition is created for each hold type.
                var uniqueHolds  = new List<string>();
                // Used when the request has no case name. For example, an unnamed hold of type
                // cmHoldTypeEFS gives cmHoldTypeEFS-definition; with case name CaseA the same hold
                // gives CaseA_cmHoldTypeEFS.
                string suffix = "-definition";

                // Holds whose type flag is unset never start a definition of their own.
                foreach (var holdInfo in definitionReq.cmDef.defXml.holdInfo)
                {
                    if (holdInfo.isholdTypeSet)
                    {
                        // This fires when there are exactly two holds and either one is FS or NAS.
                        // The whole original request is then saved as one definition and the
                        // method returns. The test does not depend on the current hold, so it
                        // fires on the first hold that has a type. FS plus MailBox is saved
                        // together, while FS, MailBox and EFS are split into three.
                        if (definitionReq.cmDef.defXml.holdInfo.Count == 2
                            && definitionReq.cmDef.defXml.holdInfo.Exists(h => h.isholdTypeSet && (h.holdType == CMHoldType.cmHoldTypeFS || h.holdType == CMHoldType.cmHoldTypeNAS)))
                        {
                            return CaseManagerDefinitionHandler(mode, definitionReq);
                        }

                        // uniqueHolds records the types already saved. A second hold of the same
                        // type therefore does not create a second definition; the gathering loop
                        // below puts it into the first one instead.
                        if (!uniqueHolds.Contains(holdInfo.holdType.ToString()))
                        {
                            Logger.Write(Severity.Trace, "creating a definition for holdType [" + holdInfo.holdType.ToString() + "]");

                            // A deep clone is taken so the per-type edits to name, filters,
                            // associations and hold list leave definitionReq unchanged. Later
                            // iterations still read definitionReq.
                            CMDefinitionReq holdRequest = GenericUtils.DeepClone<CMDefinitionReq>(definitionReq);

                            if (definitionReq.cmDef.isnameSet
                                && !string.IsNullOrEmpty(definitionReq.cmDef.name))
                            {
                                // With a case name, the hold name is appended when set, otherwise
                                // the enum name of the type. For example, case CaseA with a hold
                                // named Sales gives CaseA_Sales.
                                holdRequest.cmDef.name = definitionReq.cmDef.name + "_" + (holdInfo.isholdNameSet ? holdInfo.holdName : holdInfo.holdType.ToString());
                            }
                            else
                            {
                                holdRequest.cmDef.name = holdInfo.isholdNameSet ? holdInfo.holdName + suffix : holdInfo.holdType.ToString() + suffix;
                            }

                            // MailBox365, MailBox and EFS definitions drop the file filters from
                            // the cloned search request. Their email filters stay.
                            if (holdInfo.holdType == CMHoldType.cmHoldTypeMailBox365
                                || holdInfo.holdType == CMHoldType.cmHoldTypeMailBox
                                || holdInfo.holdType == CMHoldType.cmHoldTypeEFS)
                            {
                                if (holdRequest.cmDef.defXml.issearchReqSet
                                    && holdRequest.cmDef.defXml.searchReq.isadvSearchGrpSet
                                    && holdRequest.cmDef.defXml.searchReq.advSearchGrp.isfileFilterSet)
                                {
                                    // Clear the file filters for mailbox holds
                                    holdRequest.cmDef.defXml.searchReq.advSearchGrp.fileFilter = new List<CVSearchGroup>();
                                }
                            }

                            // FS and NAS definitions drop the email filters from the cloned search
                            // request. Their file filters stay.
                            if (holdInfo.holdType == CMHoldType.cmHoldTypeFS
                               || holdInfo.holdType == CMHoldType.cmHoldTypeNAS)
                            {
                                if (holdRequest.cmDef.defXml.issearchReqSet
                                    && holdRequest.cmDef.defXml.searchReq.isadvSearchGrpSet
                                    && holdRequest.cmDef.defXml.searchReq.advSearchGrp.isemailFilterSet)
                                {
                                    // Clear the email filters for file system holds
                                    holdRequest.cmDef.defXml.searchReq.advSearchGrp.emailFilter = new List<CVSearchGroup>();
                                }
                            }


                            // Associations are kept only on the FS definition. Every other type,
                            // NAS included, gets an empty association list.
                            if (holdInfo.holdType != CMHoldType.cmHoldTypeFS)
                            {
                                // Certain configuration such as file groups cannot be overwritten
                                holdRequest.cmDef.defXml.associations = new List<GenericEntity>();
                            }

                            // Collects every hold from the original request whose type has the
                            // same enum name, compared case-insensitively. For example, holds
                            // MailBox, FS, EFS, MailBox give the MailBox definition both mailbox
                            // holds.
                            List<CMHold> archHoldInfo = new List<CMHold>();

                            foreach (CMHold info in definitionReq.cmDef.defXml.holdInfo)
                            {
                                if (holdInfo.holdType.ToString().ToLower() == info.holdType.ToString().ToLower())
                                {
                                    archHoldInfo.Add(info);
                                }
                            }

                            holdRequest.cmDef.defXml.holdInfo = archHoldInfo;

                            // Each clone is saved and audited on its own by
                            // CaseManagerDefinitionHandler. If the definition is new, the id
                            // assigned by the database is written into the clone.
                            outDefinitionResp = CaseManagerDefinitionHandler(mode, holdRequest);

                            // The first failure stops the loop and is returned. Definitions
                            // already created for earlier hold types are left in place.
                            if (outDefinitionResp.result > 0)
                            {
                                Logger.Write(Severity.Error, outDefinitionResp.errorString);
                                return outDefinitionResp;
                            }

                            // A type is marked as done only after its definition has been saved.
                            uniqueHolds.Add(holdInfo.holdType.ToString());
                        }
                    }
                }
            }
            else
            {
                // Edits, deletes and single-hold or unsplit creates go through as one request with
                // the original mode.
                outDefinitionResp = CaseManagerDefinitionHandler(mode, definitionReq);
            }

            // After a split this is the response of the last definition saved. If no hold had a
            // type set, the initial empty response is returned and nothing is saved.
            return outDefinitionResp;
        }

        /// <summary>
        /// Wraps the database operation with auditing. For edit and hard case delete, it first
        /// fetches the stored definition so the audit can compare old and new. After a successful
        /// create, edit or hard delete, it writes an audit entry under the session user's id.
        /// </summary>
        private CMDefinitionResp CaseManagerDefinitionHandler(CMDefinitionOpType mode, CMDefinitionReq definitionReq)
        {
            // Captured before the save. CaseManagerDefinitionOperations writes a newly created id
            // into this same entity object, so the create audit sees the new id.
            var recvdDefinitionEntity = definitionReq?.cmDef;

            CMDefinitionEntity previousDefEntity = null;

            if (mode == CMDefinitionOpType.CM_DEFINITION_OP_EDIT || mode == CMDefinitionOpType.CM_DEFINITION_OP_DELETE_CASE_HARD)
            {
                // The lookup request carries only id and case id in GET_DETAILS mode. In
                // CaseManagerDefinitionOperations this mode only queries, so the lookup starts no
                // custodian work.
                CMDefinitionReq getLatestRequest = new CMDefinitionReq()
                {
                    mode = (int)CMDefinitionOpType.CM_DEFINITION_OP_GET_DETAILS,
                    cmDef = new CMDefinitionEntity()
                    {
                        id = definitionReq.cmDef.id,
                        caseId = definitionReq.cmDef.caseId
                    }
                };
                CMDefinitionResp currentDef = CaseManagerDefinitionOperations(getLatestRequest);

                // If nothing comes back, previousDefEntity stays null and the audit is written
                // without a prior state.
                if (currentDef?.cmDef?.Count > 0)
                {
                    previousDefEntity = currentDef.cmDef[0];
                }
            }

            CMDefinitionResp resp = CaseManagerDefinitionOperations(definitionReq);

            // Failed operations are not audited. Modes other than create, edit and hard delete are
            // not audited either, even on success.
            if (resp.result == (int)RespStatusCode.CM_RESP_SUCCESS)
            {
                switch (mode)
                {
                    case CMDefinitionOpType.CM_DEFINITION_OP_CREATE:
                    case CMDefinitionOpType.CM_DEFINITION_OP_EDIT:
                    case CMDefinitionOpType.CM_DEFINITION_OP_DELETE_CASE_HARD:
                        {
                            XMLAudit outAuditXML = new XMLAudit();
                            outAuditXML.CaseAuditXML(mode, previousDefEntity, recvdDefinitionEntity, this.WebSessionUser.userId);
                        }
                        break;
                }
            }

            return resp;
        }

        /// <summary>
        /// Every mode goes to the database here. Only create and edit go on to send the custodian
        /// message.
        /// </summary>
        private CMDefinitionResp CaseManagerDefinitionOperations(CMDefinitionReq definitionReq)
        {
            Logger.Write(Severity.Trace, "definitionReq = " + XmlManagedMsg.XMLEncoder.encode(definitionReq));

            // The response is returned whatever its result code. The custodian step below runs for
            // create and edit even when the database reported an error.
            CMDefinitionResp definitionResp = this.clientDbContext.CMDefinitionOperations(definitionReq);
            if (definitionReq.mode == (int)CMDefinitionOpType.CM_DEFINITION_OP_CREATE || definitionReq.mode == (int)CMDefinitionOpType.CM_DEFINITION_OP_EDIT)
            {
                // If add mode, add newly created client Id, caseId No. to definitionReq 
                if (definitionReq.mode == (int)CMDefinitionOpType.CM_DEFINITION_OP_CREATE && definitionResp.cmDef.Count > 0)
                {
                    // On create, the id assigned by the database is copied onto the request. The
                    // background message, and the audit in CaseManagerDefinitionHandler, both read
                    // that same object. If the response lists no definitions, the id stays as
                    // sent.
                    definitionReq.cmDef.id = definitionResp.cmDef[0].id;
                }

                // Call backend procedure to create custodians table
                Logger.Write(Severity.Trace, string.Format("Invoke the call to populate custodian tables, request mode = {0}", definitionReq.mode));

                // The custodian population is sent on a thread-pool task. The database response is
                // returned without waiting, and the outcome of that task is not part of the
                // response.
                Task.Run(() =>
                {
                    this.Logger.Write(Severity.Trace, "Starting the populate custodian in a separate thread");

                    this.ProcessMessage(definitionReq, true, WebSessionUser.userId, WebSessionLocale.localeId);
                });
            }
            return definitionResp;
        }

        /// <summary>
        /// Sets client properties and agent properties
        /// </summary>
        /// <param name="sErrorString"></param>
        /// <param name="definitionReq"></param>
        /// <returns></returns>
        private bool SetAgentInfoForCaseManager(out string sErrorString, ref CMDefinitionReq definitionReq)
        {
            // Returns true with an empty message when no hold needs an agent. Otherwise it creates
            // agent properties for holds that lack a subclient and writes the resulting subclient
            // ids into definitionReq's holds. Any failure, including an exception, returns false
            // with a message.
            sErrorString = "";

            try
            {
                int clientId = 0;
                List<CMHoldInfo> holdInfoList = new List<CMHoldInfo>();

                if (definitionReq.iscmDefSet && definitionReq.cmDef.iscaseIdSet)
                {
                    // The case id is used as the client id, both for the agent and for the
                    // hold-detail lookup. A missing case id, or a case id of 0, fails the request
                    // before any hold is examined.
                    clientId = definitionReq.cmDef.caseId;
                }

                if (clientId == 0)
                {
                    sErrorString = "caseId is not provided.";
                    return false;
                }

                foreach (CMHold hold in definitionReq.cmDef.defXml.holdInfo)
                {
                    int holdTypeId = 0;

                    if (hold.isholdTypeSet)
                    {
                        holdTypeId = (int)hold.holdType;
                    }

                    // Only holds without a positive subclient id need an agent. Holds that already
                    // have one are skipped here and again in the matching loop below.
                    if (hold.issubclientIdSet == false || hold.subclientId <= 0)
                    {
                        if (holdTypeId > 0)
                        {
                            int appTypeId = 0;
                            string holdAppName = hold.isappNameSet ? hold.appName : "";

                            // Maps hold type to application type. MailBox365, MailBox and EFS give
                            // 137. FS and NAS give 29 when the app name is exactly Linux File
                            // System and 33 otherwise, including an empty name. Any other type
                            // leaves 0, and that hold is not added.
                            switch (hold.holdType)
                            {
                                case CMHoldType.cmHoldTypeMailBox365:
                                    appTypeId = 137;

                                    break;
                                case CMHoldType.cmHoldTypeMailBox:
                                    appTypeId = 137;

                                    break;
                                case CMHoldType.cmHoldTypeEFS:
                                    appTypeId = 137;

                                    break;

                                // Linux file system, Windows file system applications share the common app name, fs instances differs at the instance level
                                case CMHoldType.cmHoldTypeFS:
                                case CMHoldType.cmHoldTypeNAS:
                                    // This is a case-sensitive exact match, so a lower-case
                                    // spelling of the same name gets 33.
                                    if (holdAppName == "Linux File System")
                                    {
                                        appTypeId = 29;
                                    }
                                    else  
                                    {
                                        appTypeId = 33;
                                    }

                                    break;
                            }
                            if (holdTypeId > 0 && appTypeId > 0)
                            {
                                CMHoldInfo holdInfo = new CMHoldInfo() { appTypeId = appTypeId, holdType = holdTypeId };

                                holdInfoList.Add(holdInfo);
                            }
                        }
                    }
                }

                // Holds that already have subclients, or whose types map to no application, leave
                // the list empty. In that case nothing is created and the request goes on
                // unchanged.
                if (holdInfoList.Count == 0)
                {
                    // No hold is using subclient capable agent, no need to create agent's properties
                    return true;
                }

                // All collected holds go into one agent-properties object, but its application id
                // comes from the first listed hold only. For example, MailBox then FS creates the
                // agent under application 137, with both holds in its hold list.
                IDAInfo agentProperties = new IDAInfo()
                {
                    idaEntity = new IDAEntity()
                    {                        
                        applicationId = holdInfoList[0].appTypeId,
                        clientId = clientId
                    },

                    eDiscoveryInfo = new EDiscoveryInfo()
                    {
                        eDiscoverySubType = EDiscoverySubType.EDiscoveryCaseManager,
                        holdInfo = holdInfoList
                    }
                };

                // Agent creation has to succeed before hold details are read, because the
                // subclient ids are taken from what the database reports afterwards.
                if (!SetAgentPropertiesForCaseManager(out sErrorString, clientId, holdInfoList[0].appTypeId, agentProperties))
                {
                    return false;
                }

                // Agent's properties have been set successfully, now we can set the subclients Id in the parent request
                CMCaseDetailsResp holdDetails = clientDbContext.CMGetHoldDetails(clientId);

                // If the details carry no hold info, no ids are filled in and the method still
                // returns true.
                if (holdDetails.isholdInfoSet)
                {
                    foreach (CMHold hold in definitionReq.cmDef.defXml.holdInfo)
                    {
                        if (hold.issubclientIdSet == false || hold.subclientId <= 0)
                        {
                            if (hold.isholdTypeSet && (int)hold.holdType > 0)
                            {
                                int matchingSubclientId = 0;

                                // Each request hold is compared against every stored hold until
                                // the first match. The matched id is written into the request
                                // hold.
                                foreach (CMHold currentHold in holdDetails.holdInfo)
                                {
                                    if (hold.holdType == CMHoldType.cmHoldTypeFS || hold.holdType == CMHoldType.cmHoldTypeNAS)
                                    {
                                        // For FS holds, there can be multiple instances - identified with the instance name
                                        string holdAppName = hold.isappNameSet ? hold.appName : "";
                                        string currentHoldAppName = currentHold.isappNameSet ? currentHold.appName : "";

                                        // FS and NAS holds match only by app name, compared
                                        // case-insensitively, and a blank name on either side
                                        // never matches. For example, Windows File System matches
                                        // windows file system but never matches an empty name.
                                        if (String.IsNullOrWhiteSpace(holdAppName) || String.IsNullOrWhiteSpace(currentHoldAppName) || holdAppName.ToLower() != currentHoldAppName.ToLower())
                                        {
                                            continue;
                                        }
                                    }

                                    // The stored hold must have a positive subclient id and the
                                    // same hold type. For FS and NAS this is checked after the
                                    // name test above.
                                    if (currentHold.issubclientIdSet && currentHold.subclientId > 0 && currentHold.isholdTypeSet && hold.holdType == currentHold.holdType)
                                    {
                                        matchingSubclientId = hold.subclientId = currentHold.subclientId;

                                        break;
                                    }
                                }

                                // A hold that found no match fails the whole request, with its app
                                // name in the message. Holds matched before it keep the subclient
                                // ids already written.
                                if (matchingSubclientId == 0)
                                {
                                    sErrorString = string.Format("Failed to create a subclient for {0}", hold.appName);
                                    return false;
                                }
                                else
                                {
                                    hold.subclientId = matchingSubclientId;
                                }
                            }
                        }
                    }
                }

                Logger.Write(Severity.Trace, "SetAgentInfoForCaseManager - definitionReq = " + XmlManagedMsg.XMLEncoder.encode(definitionReq));
                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception becomes a false result. The exception text is used unless it is
                // empty.
                sErrorString = ex.Message.Length > 0 ? ex.Message : "Failed to set agent properties for case manager.";
                return false;
            }
        }

        /// <summary>
        /// Sends one SetAgentPropertiesRequest with createAgent set and reads only the first entry
        /// of the reply. A missing response list, or a non-zero error code on the first entry,
        /// counts as failure.
        /// </summary>
        private bool SetAgentPropertiesForCaseManager(out string sErrorString, int clientId, int appTypeId, IDAInfo agentProperties)
        {
            sErrorString = "";
            try
            {
                SetAgentPropertiesRequest agentPropertiesRequest = new SetAgentPropertiesRequest();

                agentPropertiesRequest.createAgent = true;
                agentPropertiesRequest.agentProperties = agentProperties;

                GenericEntity clientEntity = new GenericEntity();
                clientEntity.clientId = clientId;
                clientEntity.applicationId = appTypeId;
                // The single association is an application-type entity of this client and
                // application, naming where the agent properties apply.
                clientEntity._type_ = EntityType.APPTYPE_ENTITY;
                agentPropertiesRequest.association = new Associations();
                agentPropertiesRequest.association.entity = new List<GenericEntity>();
                agentPropertiesRequest.association.entity.Add(clientEntity);

                Logger.Write(Severity.Trace, "Set agent properties for case manager request: " + XmlManagedMsg.XMLEncoder.encode(agentPropertiesRequest));
                // The call is made synchronously with the session user and locale, and both
                // request and reply are trace-logged.
                SetAgentPropertiesResponse resp = new CVWebHandlerAgent().UpdateAgentProperties(agentPropertiesRequest, WebSessionUser.userId, WebSessionLocale.localeId);
                Logger.Write(Severity.Trace, "Set agent properties for case manager response: " + XmlManagedMsg.XMLEncoder.encode(resp));

                if ((resp.isresponseSet == false || resp.response[0].errorCode != 0))
                {
                    // The reply's own error string is preferred. When it is absent or empty, a
                    // generic message with the client id is used.
                    if (resp.isresponseSet && resp.response[0].iserrorStringSet && resp.response[0].errorString.Length > 0)
                    {
                        sErrorString = resp.response[0].errorString;
                    }
                    else
                    {
                        sErrorString = string.Format("Failed to set agent properties for case manager {0}", clientId);
                    }

                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                // Exceptions from building or sending the request become a false result, with the
                // exception text or a generic message with the client id.
                sErrorString = ex.Message.Length > 0 ? ex.Message : string.Format("Failed to set agent properties for case manager {0}", clientId);
                return false;
            }
        }

        /// <summary>
        /// Gets the Advance search rule template xml
        /// </summary>
        /// <param name="propertyLevel"></param>
        /// <param name="getDisabled"></param>
        /// <returns></returns>
        public ContainerTypes GetEntityExtractionRulesSet(ListPropertyLevels propertyLevel, bool getDisabled = false)
        {
            // getDisabled is sent to the database as 1 or 0 through Convert.ToInt32. propertyLevel
            // is sent as its integer value.
            Logger.Write(Severity.Trace, string.Format("GetEntityExtractionRulesSet ( propertyLevel = {0}, getDisabled = {1} ", propertyLevel.ToString(), getDisabled));
                                    
            clientDbContext.AppEntityExtractionRulesGet(WebSessionUser.userId, WebSessionLocale.localeId, (int)propertyLevel, 
                Convert.ToInt32(getDisabled), out string containerInfo, out int Masterversion, out string errInfo);
            
            // The rules arrive as an XML string and are deserialized into ContainerTypes. The
            // method name is passed along to the converter.
            return XMLHelper.ConvertToObject<ContainerTypes>(containerInfo, true, "GetEntityExtractionRulesSet");
        }

        /// <summary>
        /// This function performs the data sanitity operation on the request & then
        /// forwards the request to the underlying service layer
        /// </summary>
        /// <param name="request"></param>
        /// <returns> CommcellProfileResp</returns>
        public CommcellProfileResp CreateEDiscoveryTask(EDiscoveryCreateTaskReq request)
        {
            // Create and configure share ProcessTaskRequest and differ only in the request type
            // passed. This one passes GdprSubmit.
            return ProcessTaskRequest(request, GdprRequestType.GdprSubmit);
        }

        /// <summary>
        /// This function performs the data sanitity operation on the request & then
        /// forwards the request to the underlying service layer
        /// </summary>
        /// <param name="request"></param>
        /// <returns> CommcellProfileResp</returns>
        public CommcellProfileResp ConfigureEDiscoveryTask(EDiscoveryCreateTaskReq request)
        {
            // Same path as CreateEDiscoveryTask, with GdprConfigure as the request type.
            return ProcessTaskRequest(request, GdprRequestType.GdprConfigure);
        }


        /// <summary>
        /// Gets ediscovery clients of the given subtype
        /// </summary>
        /// <param name="ediscoverySubType"></param>      
        /// <returns></returns>
        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClients(string ediscoverySubType)
        {
            // Declared before the try so the catch can tell whether the service was built and, if
            // so, reuse its HTTP status.
            EDiscoverySvc eDiscoverySvc = null;
            GetEDiscoveryClientPropertiesResponse outClientsInfoResp = new GetEDiscoveryClientPropertiesResponse();
            try
            {
                EDiscoverySubType eDiscoverySubType;

                // Enum.TryParse also accepts numeric strings, so a number parses even when the
                // enum has no name for it. Any text that does not parse gives a 400.
                if (Enum.TryParse<EDiscoverySubType>(ediscoverySubType, out eDiscoverySubType))

                {
                    eDiscoverySvc = InitializeEdiscoverySvcObj();

                    string clientInfo = eDiscoverySvc.GetEDiscoveryClients(eDiscoverySubType);

                    // An empty XML reply leaves the response with its default values.
                    if (!String.IsNullOrEmpty(clientInfo))
                    {
                        XmlManagedMsg.XMLDecoder.ReadXml(clientInfo, outClientsInfoResp);
                    }
                }
                else
                {
                    throw new HandlerException(HttpStatusCode.BadRequest, "Invalid ediscovery subtype: [" + ediscoverySubType + "]");
                }
            }
            catch (Exception ex) when (!(ex is HandlerException))
            {
                // The exception filter lets the 400 thrown above pass through unchanged. Every
                // other exception is logged and rewrapped here. The status is the service's own
                // when it was built and is not OK, and 500 otherwise.
                Logger.Write(Severity.Error, ex);
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                       (int)eDiscoverySvc.HttpStatusCode : 500),
                        "Failed to get projects: [" + ex.Message + "]");
            }
            return outClientsInfoResp;
        }

        /// <summary>
        /// Gets ediscovery client properties with detailed information
        /// </summary>
        /// <param name="clientId"></param> 
        /// <returns></returns>
        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId)
        {
            // Delegates to the two-argument overload with detailedInfo set to true.
            return GetEDiscoveryClientProperties(clientId, true);
        }

        /// <summary>
        /// Gets ediscovery client properties with option of detailed information
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="detailedInfo"></param>
        /// <returns></returns>
        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId, bool detailedInfo)
        {
            EDiscoverySvc eDiscoverySvc = null;
            GetEDiscoveryClientPropertiesResponse outClientDetailResp = null;
            try
            {
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                // There is no exception filter here, so every exception is rewrapped. The status
                // follows the same rule as in GetEDiscoveryClients.
                outClientDetailResp = eDiscoverySvc.GetEDiscoveryClientProperties(clientId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                       (int)eDiscoverySvc.HttpStatusCode : 500),
                        "Failed to get project details: [" + ex.Message + "]");
            }
            return outClientDetailResp;
        }

        /// <summary>
        /// Gets datasource status
        /// </summary>
        /// <returns></returns>
        public GDPRDatasourceStatsResp GetEDiscoveryDatasourceStats(int id, int type, int start, int count, string search)
        {
            EDiscoverySvc eDiscoverySvc = null;
            // The pre-built response is replaced by the service's result when the call succeeds.
            GDPRDatasourceStatsResp outSourceResp = new GDPRDatasourceStatsResp()
            {
                statusResp = new GetCollectionsResp()
                {
                    error = new DM2ContentIndexingMsg.Error()
                }
            };

            try
            {
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                outSourceResp = eDiscoverySvc.GetEDiscoveryDatasourceStats(id, type, start, count, search);
            }
            catch (Exception ex)
            {
                outSourceResp.statusResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outSourceResp.statusResp.error.errLogMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
                // The failure leaves as a HandlerException, with the datasource id in the message.
                // The status is the service's when it is not OK, and 500 otherwise.
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                       (int)eDiscoverySvc.HttpStatusCode : 500),
                        string.Format("Failed to get datasource [{0}] status: [{1}]", id, ex.Message));
            }
            return outSourceResp;
        }

        public InventoryResponse ListInventories()
        {
            EDiscoverySvc eDiscoverySvc = null;
            // The pre-built response is replaced by the service's result on success. On failure a
            // HandlerException is thrown, using the same status rule as the other service calls.
            InventoryResponse outResp = new InventoryResponse()
            {
                errorResp = new ApiMsg.GenericResp()
            };
            try
            {
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                outResp = eDiscoverySvc.ListInventories();
            }
            catch (Exception ex)
            {
                outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorResp.errorMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                       (int)eDiscoverySvc.HttpStatusCode : 500),
                        "Failed to list inventory: [" + ex.Message + "]");
            }
            return outResp;
        }

        public InventoryResponse InventoryDetails(int inventoryId)
        {
            InventoryResponse outResp = new InventoryResponse()
            {
                errorResp = new ApiMsg.GenericResp()
            };
            try
            {
                // Unlike ListInventories, errors here go into errorResp instead of being thrown. A
                // non-positive id gives BAD_REQUEST without calling the service.
                if (inventoryId > 0)
                {
                    outResp = InitializeEdiscoverySvcObj().InventoryDetails(inventoryId);
                }
                else
                {
                    outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                    outResp.errorResp.errorMessage = string.Format("Invalid request passed: Inventory Id [{0}]", inventoryId);
                }
            }
            catch (Exception ex)
            {
                // If the service threw, outResp is still the pre-built object, so errorResp is not
                // null when it is written here.
                outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorResp.errorMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
            }
            return outResp;
        }

        public GetEntityAuditDetailResp AuditById(int entityId, int entityType)
        {
            GetEntityAuditDetailResp outResp = new GetEntityAuditDetailResp()
            {
                status = new AppMsg.GenericResp()
                {
                    errorCode = 0
                }
            };

            try
            {
                // Client entities, task entities and case configuration objects are read as
                // ENTITY_UPDATE audits. Any other type throws a CreateTaskException, which the
                // catch below turns into BAD_REQUEST.
                switch (entityType)
                {
                    case (int)EntityType.CLIENT_ENTITY:
                    case (int)EntityType.TASK_ENTITY:
                    case (int)AuditObjType.cvuiObjCaseConfig:
                        // The audit result replaces outResp, so on success its status comes from
                        // GetAuditInfo.
                        outResp = new EDiscoveryAudit().GetAuditInfo((short)AuditType.ENTITY_UPDATE, entityType, entityId);
                        break;

                    default:
                        throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, string.Format("Undefined entity type :{0}", entityType));
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Takes the code from a CreateTaskException when that is what was thrown. Any
                // other exception becomes UNEXPECTED, and the message is always the exception
                // text.
                outResp.status.errorCode = (ex as CreateTaskException)?.errorCode ?? (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.status.errorMessage = ex.Message;
            }
            return outResp;
        }


        public JobStatusResponse GetBulkJobStatus(string entityId, int entityType)
        {
            JobStatusResponse outResp = new JobStatusResponse();
            try
            {
                // Only task entities are supported. Other types get a single BAD_REQUEST entry in
                // errList, and the task manager is not called.
                if (entityType == (int)EntityType.TASK_ENTITY)
                {
                    outResp = InitializeTaskManager().GetBulkJobOperationStatus(entityId);
                }
                else
                {
                    outResp.errList = new List<DM2ContentIndexingDataContract.Error>() { new DM2ContentIndexingDataContract.Error() { errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, errLogMessage = "Invalid entity type received" } };
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Uses the CreateTaskException code and message when available. Otherwise it uses
                // UNEXPECTED with a message pointing to the log files.
                outResp.errList = new List<DM2ContentIndexingDataContract.Error>() { new DM2ContentIndexingDataContract.Error() { errorCode = (ex as CreateTaskException)?.errorCode ?? (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, 
                                                                    errLogMessage = (ex as CreateTaskException)?.errorMessage ?? "Unknown error. Please check log files for detail information" } };
            }
            return outResp;
        }

        public string SetEDiscoveryClientProperties(int clientId, SetEDiscoveryClientPropertiesRequest request)
        {
            EDiscoverySvc eDiscoverySvc = null;
            string respXml = string.Empty;

            try
            {
                // The session user and locale are stamped onto the request, replacing any
                // processing info it came with.
                request.processinginstructioninfo = new ProcessingInstructionInfo
                {
                    user = new UserEntity() { userId = WebSessionUser.userId },
                    locale = new LocaleEntity() { localeId = WebSessionLocale.localeId }
                };

                // The client id from the route is filled in only when the body has no client, or a
                // client without a positive id. The lifted comparison is false for null, so both
                // cases enter. A body clientId of 12 wins over a route id of 7; a body clientId of
                // 0 is replaced by 7.
                if (!(request.eDiscoveryClientProp.eDiscoveryClient?.clientId > 0))
                {
                    request.eDiscoveryClientProp.eDiscoveryClient = new ClientEntity
                    {
                        clientId = clientId,
                        _type_ = EntityType.CLIENT_ENTITY
                    };
                }

                eDiscoverySvc = InitializeEdiscoverySvcObj();
                // The service returns the reply as an XML string, which is passed back unchanged.
                respXml = eDiscoverySvc.SetEDiscoveryClientProperties(request);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Failures are rewrapped as a HandlerException, using the same status rule as the
                // other service calls.
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                       (int)eDiscoverySvc.HttpStatusCode : 500),
                        "Failed to save project details: [" + ex.Message + "]");
            }
            return respXml;
        }

        public GetCIServerResp GetAllAnalyticsEngineWithSimPackageInstalledType(int simPackageId, int appType = 0)
        {
            GetCIServerResp outCiResp = new GetCIServerResp();

            // appType defaults to 0 and is cast to the target app enum. The cast never fails, even
            // for values the enum does not name.
            ContentIndexing_Target_App targetApp = (ContentIndexing_Target_App)appType;
            try
            {
                outCiResp = InitializeEdiscoverySvcObj().GetAllAnalyticsEngineWithSimPackageInstalledType(simPackageId, targetApp);
            }
            catch (Exception ex)
            {
                // Exceptions replace ErrList on the default response with one UNEXPECTED entry
                // holding the exception text.
                outCiResp.ErrList = new List<DM2ContentIndexingMsg.Error>() {
                        new DM2ContentIndexingMsg.Error()
                    {
                        errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, errLogMessage = ex.Message

                    }
                };

                Logger.Write(Severity.Error, ex);
            }
            return outCiResp;
        }

        /// <summary>
        /// Gets the supported servers.
        /// </summary>
        /// <returns></returns>
        public SearchHandlerInfoResp GetSupportedServers()
        {
            SearchHandlerInfoResp outCiResp = null;
            try
            {
                outCiResp = InitializeEdiscoverySvcObj().GetSupportedServers();
            }
            catch (Exception ex)
            {
                // outCiResp is still null when the service threw, so a new response is created
                // before the error is attached.
                if (outCiResp == null)
                {
                    outCiResp = new SearchHandlerInfoResp();
                }
                outCiResp.error = utils.AddMsgError((int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, ex.Message, nameof(GetSupportedServers));
                Logger.Write(Severity.Error, ex);
            }
            return outCiResp;
        }

        /// <summary>Gets the archived clients.</summary>
        /// <returns>JobManagerDataContract.EDiscoveryArchClientInfoResponse.</returns>
        public EDiscoveryArchClientInfoResponse GetArchivedClients()
        {
            // There is no error handling here, so exceptions from building or calling the service
            // reach the caller.
            return InitializeEdiscoverySvcObj().GetArchivedClients();
        }

        public EDiscoveryNodeInfoList GetEdiscoveryClients(string datasourceType, int clientGroup, int offset = 0, int limit = 0, string clientNameFilter = "", int clientGroupFilter = 0, int sortBy = 0, int sortDir = 0)
        {
            // A pass-through. Paging, filter and sort values go to the service unchanged, with 0
            // and empty strings as the defaults.
            return InitializeEdiscoverySvcObj().GetEdiscoveryClients(datasourceType, clientGroup, offset, limit, clientNameFilter, clientGroupFilter, sortBy, sortDir);
        }

        public EDiscoveryNodeInfoList GetEdiscoveryClientDetails(int clientId, int includeDocCount, int offset = 0, int limit = 0, string datasourceType = "", string dsDisplayNameFilter = "", string planNameFilter = "", string crawlType = "", int sortBy = 0, int sortDir = 0)
        {
            EDiscoveryNodeInfoList respEDiscoveryNodes = new EDiscoveryNodeInfoList();

            // Only a client id of exactly 0 is rejected here. Any other value, negative ones
            // included, is sent to the service.
            if (clientId == 0)
            {
                if (respEDiscoveryNodes.error == null)
                {
                    respEDiscoveryNodes.error = new DM2ContentIndexingMsg.Error();
                }
                respEDiscoveryNodes.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                respEDiscoveryNodes.error.errLogMessage = string.Format("Invalid client Id passed [{0}].", clientId);
            }
            else
            {
                respEDiscoveryNodes = InitializeEdiscoverySvcObj().GetEdiscoveryClientDetails(clientId, includeDocCount, offset, limit, datasourceType, dsDisplayNameFilter, planNameFilter, crawlType, sortBy, sortDir);
            }
            return respEDiscoveryNodes;
        }

        public EDiscoveryNodeInfoList GetEdiscoveryClientGroupDetails(int clientGroupId, int includeDocCount)
        {
            EDiscoveryNodeInfoList respEDiscoveryNodes = new EDiscoveryNodeInfoList();
            // As with client details, only a group id of 0 is rejected before the service call.
            // Exceptions from the service reach the caller.
            if (clientGroupId == 0)
            {
                if (respEDiscoveryNodes.error == null)
                {
                    respEDiscoveryNodes.error = new DM2ContentIndexingMsg.Error();
                }
                respEDiscoveryNodes.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                respEDiscoveryNodes.error.errLogMessage = string.Format("Invalid client group Id passed [{0}].", clientGroupId);
            }
            else
            {
                respEDiscoveryNodes = InitializeEdiscoverySvcObj().GetEdiscoveryClientGroupDetails(clientGroupId, includeDocCount);

            }
            return respEDiscoveryNodes;
        }

        /// <summary>
        /// Creates a pseudo client for edisovery workflow
        /// </summary>
        /// <param name="request">Create pseudo client request</param>
        /// <returns>The create pseudo client response</returns>
        public CreatePseudoClientResponse CreateEdiscoveryClient(CreatePseudoClientRequest request)
        {
            CreatePseudoClientResponse outResp = new CreatePseudoClientResponse();
            try
            {
                // If the service throws, outResp is still the empty response created above. The
                // catch fills its response entity with UNEXPECTED and the exception text.
                outResp = InitializeEdiscoverySvcObj().CreateEdiscoveryClient(request);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                if (outResp.response == null)
                {
                    outResp.response = new GenericEntityResponse();
                }
                outResp.response.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.response.errorString = ex.Message;
            }
            return outResp;
        }

        public DeleteClientResponse EDiscoveryDeleteClient(int clientId)
        {
            DeleteClientResponse outResp = new DeleteClientResponse()
            {
                response = new List<GenericEntityResponse>()
            }; ;
            try
            {
                // A non-positive id adds a BAD_REQUEST entry to the response list instead of
                // calling the service.
                if (clientId > 0)
                {
                    outResp = InitializeEdiscoverySvcObj().EDiscoveryDeleteClient(clientId);
                }
                else
                {
                    outResp.response.Add(new GenericEntityResponse()
                    {
                        errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST,
                        errorString = string.Format("Invalid project Id: [{0}]", clientId)
                    });
                }

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Exceptions are appended as another entry. If the service threw, the list is the
                // pre-built empty one.
                outResp.response.Add(new GenericEntityResponse
                {
                    errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED,
                    errorString = ex.Message
                });
            }
            return outResp;
        }

        public AppMsg.GenericResp EDiscoveryCrawl(int clientId, int type, int datasourceId, int operation)
        {
            AppMsg.GenericResp outResp = new AppMsg.GenericResp();
            try
            {
                // The integer operation is cast straight to StartCrawlOption, so a value the enum
                // does not name is passed on as it is.
                com.pelvevel.biz.Ediscovery.StartCrawlOption crawlOption = (com.pelvevel.biz.Ediscovery.StartCrawlOption)operation;
                outResp = InitializeEdiscoverySvcObj().EDiscoveryCrawl(clientId, type, datasourceId, crawlOption);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMessage = ex.Message;
            }
            return outResp;
        }

        public DataSourceHistoryResp EDiscoveryCrawlHistory(int clientId, int type, int datasourceId)
        {
            DataSourceHistoryResp outResp = null;
            EDiscoverySvc eDiscoverySvc = null;
            try
            {
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                // Only the datasource id reaches the service call.
                outResp = eDiscoverySvc.EDiscoveryCrawlHistory(datasourceId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Failures are rewrapped as a HandlerException, using the service status rule. The
                // message carries the exception text and the datasource id.
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                       (int)eDiscoverySvc.HttpStatusCode : 500),
                        string.Format("Failed to get datasource job history: [{0}], datasourceId: [{1}]", ex.Message, datasourceId));
            }
            return outResp;
        }

        public SEJobResp EDiscoveryStatus(int clientId, int type, int datasourceId)
        {
            SEJobResp outResp = new SEJobResp();
            EDiscoverySvc eDiscoverySvc = null;
            try
            {
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                outResp = eDiscoverySvc.EDiscoveryStatus(datasourceId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Same handling as the crawl history call: service errors become a
                // HandlerException that names the datasource.
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                       (int)eDiscoverySvc.HttpStatusCode : 500),
                        string.Format("Failed to get datasource job status: [{0}], datasourceId: [{1}]", ex.Message, datasourceId));
            }
            return outResp;
        }

        public GetCollectionsResp CreateEDiscoveryDatasource(ClientDatasource request)
        {

            // The pre-built response has one collection with an empty datasource list. If the
            // service throws, the caller still gets that shape with the error filled in.
            GetCollectionsResp outResp = new GetCollectionsResp()
            {
                error = new DM2ContentIndexingMsg.Error(),
                collections = new List<SECollectionInfo>() { new SECollectionInfo { datasources = new List<SEDataSource>() } }
            };

            try
            {
                outResp = InitializeEdiscoverySvcObj().CreateEDiscoveryDatasource(request);

            }
            catch (Exception ex)
            {

                Logger.Write(Severity.Error, ex);
                outResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.error.errLogMessage = ex.Message;
            }
            return outResp;
        }

        public GetCollectionsResp EditEDiscoveryDatasource(ClientDatasource request)
        {

            // Same fallback shape as datasource creation: one empty collection plus the error when
            // the service throws.
            GetCollectionsResp outResp = new GetCollectionsResp()
            {
                error = new DM2ContentIndexingMsg.Error(),
                collections = new List<SECollectionInfo>() { new SECollectionInfo { datasources = new List<SEDataSource>() } }

            };

            try
            {
                outResp = InitializeEdiscoverySvcObj().EditEDiscoveryDatasource(request);
            }
            catch (Exception ex)
            {

                Logger.Write(Severity.Error, ex);
                outResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.error.errLogMessage = ex.Message;
            }
            return outResp;
        }

        public ApiMsg.GenericResp UpdateDocuments(string datasourceId, CVCentralIndexItemReq request)
        {
            ApiMsg.GenericResp outResp = new ApiMsg.GenericResp();
            try
            {
                // Runs through a task manager built for this call. The datasource id stays a
                // string all the way to the task manager.
                outResp = InitializeTaskManager().UpdateDocuments(datasourceId, request);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMessage = ex.Message;
            }
            return outResp;
        }

        /// <summary>Deletes the task.</summary>
        /// <param name="TaskId">The task identifier.</param>
        /// <returns>WebReportMsg.CommcellProfileResp.</returns>
        public CommcellProfileResp DeleteTask(string TaskId)
        {
            CommcellProfileResp outResp = null;

            try
            {
                // A null response is replaced in both catch blocks, so the caller always gets a
                // response with msg set when the call throws.
                outResp = InitializeTaskManager().DeleteTask(TaskId);
            }
            catch (CreateTaskException tEx)
            {
                // Task errors keep their own code and message. Any other exception falls to the
                // next catch and becomes UNEXPECTED.
                Logger.Write(Severity.Error, "Failed to delete task " + TaskId + ", error: " + tEx.errorMessage);
                Logger.Write(Severity.Error, tEx);
                outResp = new CommcellProfileResp()
                {
                    msg = new AppMsg.GenericResp()
                    {
                        errorCode = tEx.errorCode,
                        errorMessage = tEx.errorMessage
                    }
                };
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp = new CommcellProfileResp()
                {
                    msg = new AppMsg.GenericResp()
                    {
                        errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED,
                        errorMessage = ex.Message
                    }
                };
            }

            return outResp;
        }

        /// <summary>
        /// Delete items added to a task
        /// </summary>
        /// <param name="TaskId">taskId</param>
        /// <returns></returns>
        public EDiscoveryDeleteItemResp DeleteByTaskId(string TaskId)
        {
            EDiscoveryDeleteItemResp outResp = new EDiscoveryDeleteItemResp();
            try
            {
                // A CreateTaskException keeps its code and message on the response. Other
                // exceptions become UNEXPECTED with the exception text.
                outResp = InitializeTaskManager().DeleteByTaskId(TaskId);
            }
            catch (CreateTaskException tEx)
            {
                Logger.Write(Severity.Error, "Failed to delete item by taskId: [" + TaskId + "]. Failure:[" + tEx.Message + "]");
                Logger.Write(Severity.Error, tEx);
                outResp.errorCode = tEx.errorCode;
                outResp.errorMessage = tEx.errorMessage;
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMessage = ex.Message;
            }
            return outResp;
        }

        /// <summary>
        /// Delete ediscovery datasource
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        public AppMsg.GenericResp DeleteEDiscoveryDatasource(int clientId, int datasourceId)
        {
            AppMsg.GenericResp outResp = new AppMsg.GenericResp();
            EDiscoverySvc eDiscoverySvc = null;
            try
            {
                // Built before the registry check because the backupset lookup and the delete both
                // use this same service object.
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                int backupsetId = 0;
                // The backupset is removed together with the datasource only when this web search
                // registry setting is true. It defaults to false.
                if (DM2WebLib.dmConf.GetWebSearchServerRegistrySettingAsBoolean("sEnableDeleteBackupsetOnDatasourceDelete", false))
                {
                    //If forensic/case manager datasource and Non Incremental, delete backupset
                    com.pelvevel.biz.sea.DatasourceHandler handler = new com.pelvevel.biz.sea.DatasourceHandler();
                    // The datasource type is read for the session user, and the crawl type is read
                    // as a string property.
                    DM2ContentIndexingMsg.SEDSType datasourceType = handler.GetDataSourceInfo(WebSessionUser.userId, datasourceId, true).dataSourceType;
                    string crawlType = handler.GetDataSourceProperty(datasourceId, "crawltype");
                    DM2ContentIndexingMsg.DCubeCrawlType incrementalType = DM2ContentIndexingMsg.DCubeCrawlType.DCUBED_CRAWLTYPE_INCREMENTAL;
                    // TryParse overwrites incrementalType, so only a crawltype string that parses
                    // to NONINCREMENTAL qualifies, and only for a case manager datasource. An
                    // unparsable or incremental value leaves backupsetId at 0.
                    if (Enum.TryParse<DM2ContentIndexingMsg.DCubeCrawlType>(crawlType, out incrementalType) && incrementalType == DM2ContentIndexingMsg.DCubeCrawlType.DCUBED_CRAWLTYPE_NONINCREMENTAL
                        && datasourceType == DM2ContentIndexingMsg.SEDSType.DM2_CLIENTTYPE_EDISCMANAGER)
                    {
                        // The backupset id is looked up before the datasource is deleted. It is
                        // acted on only after that delete succeeds, so a failed datasource delete
                        // leaves the backupset untouched.
                        backupsetId = eDiscoverySvc.GetBakupSetIdWithNoJobs(datasourceId);
                    }
                }
                outResp = eDiscoverySvc.DeleteEDiscoveryDatasource(clientId, datasourceId);
                // Any non-success code from the service is reported as a database access error
                // with a fixed message. The original code is not kept.
                if (outResp.errorCode != (int)RespStatusCode.CM_RESP_SUCCESS)
                {
                    outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_DB_ACCESS_EXCEPTION;
                    outResp.errorMessage = "Error occurred while deleting datasource";
                    Logger.Write(Severity.Error, string.Format("Error occurred while deleting datasource [{0}]", datasourceId));
                }
                else
                {
                    Logger.Write(Severity.Trace, string.Format("Deleted datasource [{0}]", datasourceId));
                    // Backupset deletion runs only when a backupset id was found above.
                    if (backupsetId > 0)
                    {
                        Logger.Write(Severity.Trace, string.Format("Deleting backupset... [{0}]", backupsetId));
                        var deleteBackupsetReqResp = DeleteBakupsetforDatasource(backupsetId, datasourceId);
                        // A response with at least one entry counts as a successful backupset
                        // delete. A null or empty response sets the database access error, even
                        // though the datasource itself is already gone.
                        if (deleteBackupsetReqResp != null
                            && deleteBackupsetReqResp.response != null
                            && deleteBackupsetReqResp.response.Count > 0)
                        {
                            outResp.errorCode = (int)RespStatusCode.CM_RESP_SUCCESS;
                            Logger.Write(Severity.Trace, string.Format("Bakupset [{0}] for datasource [{1} got deleted succesfully]", backupsetId, datasourceId));
                        }
                        else
                        {
                            outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_DB_ACCESS_EXCEPTION;
                            outResp.errorMessage = "Error occurred while deleting backupset";
                            Logger.Write(Severity.Error, string.Format("Delete Backupset request processing failed for backupset: [{0}] , datasource [{1} ]", backupsetId, datasourceId));
                        }
                    }
                    else
                    {
                        // When no backupset applies, the outcome is success, with a trace note
                        // that the backupset was kept.
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_SUCCESS;
                        Logger.Write(Severity.Trace, "Backupset for datasource was not deleted.");
                    }
                }
            }
            catch (Exception ex)
            {
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
                // Exceptions are rethrown as a HandlerException, using the service status rule.
                // The message carries the datasource id and the exception text.
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                        (int)eDiscoverySvc.HttpStatusCode : 500),
                        string.Format("Error occurred while delete datasource [{0}] status: [{1}]", datasourceId, ex.Message));
            }
            return outResp;
        }

        /// <summary>
        /// Deletes the backupset of a datasource.
        /// </summary>
        /// <param name="backupsetId">Backupset Id to be deleted.</param>
        /// <param name="datasourceId">Datasource Id the backupset belongs to.</param>
        /// <returns>AppMsg.GenericResponse.</returns>
        private GenericResponse DeleteBakupsetforDatasource(int backupsetId, int datasourceId)
        {
            // Builds a delete request with a single backupset entity carrying only the id.
            // datasourceId is not part of the request.
            Associations outAssociations = new Associations();

            List<GenericEntity> entityList = new List<GenericEntity>();

            GenericEntity eDiscoveryEntity = new GenericEntity();
            eDiscoveryEntity._type_ = EntityType.BACKUPSET_ENTITY;
            eDiscoveryEntity.backupsetId = backupsetId;

            entityList.Add(eDiscoveryEntity);
            outAssociations.entity = entityList;

            DeleteBackupsetsRequest delBackupSetReq = new DeleteBackupsetsRequest()
            {
                association = outAssociations,
            };

            // Sent through the base ProcessMessage as the session user, with the locale argument
            // fixed at -1. A null or empty reply is treated as failure by
            // DeleteEDiscoveryDatasource.
            return this.ProcessMessage<GenericResponse>(delBackupSetReq, false, WebSessionUser.userId, -1);
        }

        public InventoryResponse DeleteInventory(int inventoryId)
        {
            InventoryResponse outResp = new InventoryResponse()
            {
                errorResp = new ApiMsg.GenericResp()
            };
            EDiscoverySvc eDiscoverySvc = null;
            try
            {
                // A non-positive id returns BAD_REQUEST without calling the service. Exceptions
                // are thrown as HandlerException, unlike InventoryDetails.
                if (inventoryId > 0)
                {
                    eDiscoverySvc = InitializeEdiscoverySvcObj();
                    outResp = eDiscoverySvc.DeleteInventory(inventoryId);
                }
                else
                {
                    outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                    outResp.errorResp.errorMessage = "Invalid request passed";
                }
            }
            catch (Exception ex)
            {
                outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorResp.errorMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                        (int)eDiscoverySvc.HttpStatusCode : 500),
                        string.Format("Failed to delete inventory [{0}] status: [{1}]", inventoryId, ex.Message));
            }
            return outResp;
        }

        /// <summary>Updates the task.</summary>
        /// <param name="strTaskId">The string task identifier.</param>
        /// <param name="request">The request.</param>
        /// <returns>ApiMsg.GenericResp.</returns>
        public ApiMsg.GenericResp UpdateTask(string strTaskId, NameValueMaps request)
        {
            ApiMsg.GenericResp outResp = new ApiMsg.GenericResp();
            try
            {
                // Exceptions become UNEXPECTED on the response instead of propagating.
                outResp = InitializeTaskManager().UpdateTask(strTaskId, request);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMessage = ex.Message;
            }
            return outResp;
        }

        public InventoryResponse EditInventory(InventoryInfo request)
        {
            InventoryResponse outResp = new InventoryResponse()
            {
                errorResp = new ApiMsg.GenericResp()
            };
            EDiscoverySvc eDiscoverySvc = null;
            try
            {
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                outResp = eDiscoverySvc.EditInventory(request);
            }
            catch (InvalidOperationException ex)
            {
                // The service signals a name clash with InvalidOperationException, which becomes a
                // 400. The HandlerException thrown from this catch is not caught by the catch
                // below, since sibling catch clauses do not handle each other's exceptions.
                outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_DATASOURCE_NAME_EXISTS;
                outResp.errorResp.errorMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
                throw new HandlerException(HttpStatusCode.BadRequest, "Datasource name already exists"); ;
            }
            catch (Exception ex)
            {
                outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorResp.errorMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
                // Any other failure becomes a HandlerException, using the service status rule.
                throw new HandlerException((HttpStatusCode)(eDiscoverySvc != null && eDiscoverySvc.HttpStatusCode != HttpStatusCode.OK ?
                        (int)eDiscoverySvc.HttpStatusCode : 500),
                        "Failed to add inventory asset: [" + ex.Message + "]");
            }
            return outResp;
        }


        /// <summary>
        /// Adds the assets.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public CreatePseudoClientResponse AddObjectStoreAssets(int inventoryId, CreatePseudoClientRequest request)
        {
            CreatePseudoClientResponse outResp = new CreatePseudoClientResponse();
            try
            {
                // A non-positive inventory id returns BAD_REQUEST without creating anything.
                if (inventoryId > 0)
                {
                    // The pattern match fails both for a null result and for a different response
                    // type. Either way, control falls through to the failure response below.
                    if (new CVClient().CreateClient(request) is CreatePseudoClientResponse createClientRes)
                    {
                        outResp = createClientRes;

                        // Only a created client with a positive id is added to the inventory.
                        // Otherwise the creation response is kept and its entity is overwritten
                        // with the failure below.
                        if (createClientRes?.response?.entity?.clientId > 0)
                        {
                            int clientId = createClientRes.response.entity.clientId;

                            // The instance type is read from the request's cloud connector
                            // properties. It is sent as its integer value in the asset properties.
                            CloudAppsInstanceType instanceType = request.clientInfo.cloudClonnectorProperties.instanceType;

                            // The asset describes the new client by name and id. For example,
                            // client store1 with id 42 gives name=store1, ClientId=42 and
                            // dNSHostName=store1, plus the cloud apps application id and the
                            // instance type.
                            InventoryInfo objectStoreInventoryReq = new InventoryInfo()
                            {
                                inventoryId = inventoryId,
                                assets = new List<InventoryAsset>()
                                {
                                    new InventoryAsset()
                                    {
                                        type = EntityType.CLIENT_ENTITY,
                                        propertyValues = new NameValueMaps()
                                        {
                                            nameValues = new List<NameValueMap>()
                                            {
                                                new NameValueMap() {name = "name", value = request.entity.clientName },
                                                new NameValueMap() {name = "ApplicationId", value = DM2WebLib.APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS.ToString()},
                                                new NameValueMap() {name = "InstanceType", value = ((int)instanceType).ToString()},
                                                new NameValueMap() {name = "ClientId", value = clientId.ToString() },
                                                new NameValueMap() {name = "dNSHostName", value = request.entity.clientName }
                                            }
                                        }
                                    }
                                }

                            };

                            var inventoryResp = InitializeEdiscoverySvcObj().EditInventory(objectStoreInventoryReq);

                            // If adding the asset fails, the client stays created. The response
                            // then carries the inventory error in place of the creation result.
                            if (inventoryResp.errorResp?.errorCode > 0)
                            {
                                outResp.response = new GenericEntityResponse() { errorCode = inventoryResp.errorResp.errorCode, errorString = inventoryResp.errorResp.errorMessage };
                                return outResp;
                            }

                            Logger.Write(Severity.Trace, "Done adding a new asset to inventory");
                            return outResp;
                        }
                    }

                    // Reached when creation produced no usable client. The response entity is
                    // replaced with a generic UNEXPECTED failure.
                    Logger.Write(Severity.Error, "Failed to create object store client");
                    if (outResp == null)
                    {
                        outResp = new CreatePseudoClientResponse();
                    }
                    outResp.response = new GenericEntityResponse()
                    {
                        errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED,
                        errorString = "Failed to create a new object store"
                    };
                }
                else
                {
                    outResp.response = new GenericEntityResponse() { errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, errorString = string.Format("Invalid Inventory Id: [{0}]", inventoryId) };
                }
            }
            catch (Exception ex)
            {
                if (outResp == null)
                {
                    outResp = new CreatePseudoClientResponse();
                }
                outResp.response = new GenericEntityResponse() { errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, errorString = ex.Message };
                Logger.Write(Severity.Error, ex);
            }

            return outResp;
        }

        public InventoryResponse RemoveAssets(int inventoryId, InventoryInfo request)
        {
            InventoryResponse outResp = new InventoryResponse()
            {
                errorResp = new ApiMsg.GenericResp()
            };
            try
            {

                // A non-positive id returns BAD_REQUEST. Service exceptions become UNEXPECTED in
                // errorResp and are not rethrown.
                if (inventoryId > 0)
                {
                    outResp = InitializeEdiscoverySvcObj().RemoveAssets(inventoryId, request);
                }
                else
                {
                    outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                    outResp.errorResp.errorMessage = string.Format("Invalid Inventory Id: [{0}]", inventoryId);
                }
            }
            catch (Exception ex)
            {
                outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorResp.errorMessage = ex.Message;
                Logger.Write(Severity.Error, ex);
            }
            return outResp;
        }

        /// <summary>
        /// Returns the download file url
        /// </summary>
        /// <param name="TaskId">The taskId to download the file</param>
        /// <returns></returns>
        public DownloadResp ExportByTaskId(string TaskId)
        {
            DownloadResp outResp = null;
            try
            {
                // outResp starts as null. Both catch blocks create a new DownloadResp, so a
                // failure always returns one error entry.
                outResp = InitializeTaskManager().ExportByTaskId(TaskId);
            }
            catch (CreateTaskException tEx)
            {
                Logger.Write(Severity.Error, "Failed to export item by taskId: [" + TaskId + "]. Failure:[" + tEx.errorMessage + "]");
                Logger.Write(Severity.Error, tEx);
                outResp = new DownloadResp();
                // Task errors keep their code and message. AddError replaces errList with that
                // single entry.
                AddError(outResp, tEx.errorCode, tEx.errorMessage);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp = new DownloadResp();
                AddError(outResp, (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, ex.Message);
            }
            return outResp;
        }

        /// <summary>Proceeds the by task identifier.</summary>
        /// <param name="TaskId">The task identifier.</param>
        /// <returns>AppMsg.EDiscoveryActionResp.</returns>
        public EDiscoveryActionResp ProceedByTaskId(string TaskId)
        {
            EDiscoveryActionResp outResp = new EDiscoveryActionResp();
            try
            {
                // A non-numeric or non-positive id is turned into 0 and then rejected. For
                // example, abc and -3 both give BAD_REQUEST before the task manager is built.
                int iTaskId = int.TryParse(TaskId, out int localitaskId) ? localitaskId : 0;
                if (iTaskId <= 0)
                {
                    throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "Invalid taskId: [" + TaskId + "]");
                }
                outResp = InitializeTaskManager().ProceedByTaskId(iTaskId);
            }
            catch (CreateTaskException tEx)
            {
                Logger.Write(Severity.Error, "Failed to process item by taskId: [" + TaskId + "]. Failure:[" + tEx.errorMessage + "]");
                Logger.Write(Severity.Error, tEx);
                outResp.errorCode = tEx.errorCode;
                outResp.errorMsg = tEx.errorMessage;
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMsg = ex.Message;
            }
            return outResp;
        }

        public InventoryResponse CreateInventoryV2(InventoryInfo request)
        {
            // The pre-built response has an empty inventory list and an error holder. It is
            // returned with UNEXPECTED only when the service throws.
            InventoryResponse outResp = new InventoryResponse()
            {
                inventoryList = new List<InventoryInfo>(),
                errorResp = new ApiMsg.GenericResp()
            };
            try
            {
                outResp = InitializeEdiscoverySvcObj().CreateInventoryV2(request);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorResp.errorMessage = ex.Message;
            }
            return outResp;
        }

        /// <summary>
        /// Browse ediscovery asset
        /// </summary>
        /// <param name="inventoryId"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public EDiscoveryBrowseResp BrowseAsset(int inventoryId, EDiscoveryBrowseReq request)
        {
            EDiscoveryBrowseResp outResp = new EDiscoveryBrowseResp();
            try
            {
                // A null request is reported as an ordinary exception, so it comes back as
                // UNEXPECTED, not BAD_REQUEST.
                if (request == null)
                {
                    throw new Exception("Empty request received");
                }
                outResp = InitializeEdiscoverySvcObj().BrowseAsset(request);
            }
            catch (Exception ex)
            {
                outResp.error = new DM2ContentIndexingMsg.Error()
                {
                    errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED,
                    errLogMessage = ex.Message
                };
                Logger.Write(Severity.Error, ex);
            }
            return outResp;
        }


        /// <summary>
        /// Updates the archive ediscovery security.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public GenericResponse EditSecurity(UpdateSecurityAssociationRequest request,int appType)
        {
            GenericResponse outResp = new GenericResponse()
            {
                response = new List<GenericEntityResponse>()
            };
            try
            {
                // A null request adds one BAD_REQUEST entry. Exceptions add an UNEXPECTED entry to
                // the same list.
                if (request != null)
                {
                    outResp = InitializeEdiscoverySvcObj().EditSecurity(request, appType);
                }
                else
                {
                    outResp.response.Add(new GenericEntityResponse()
                    {
                        errorString = "Invalid request",
                        errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.response.Add(new GenericEntityResponse()
                {
                    errorString = ex.Message,
                    errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED
                });
            }
            return outResp;
        }

        /// <summary>Invokes the workflow.</summary>
        /// <param name="TaskId">The task identifier.</param>
        /// <returns>AppMsg.EDiscoveryActionResp.</returns>
        public EDiscoveryActionResp InvokeWorkflow(string TaskId)
        {
            EDiscoveryActionResp outResp = new EDiscoveryActionResp();
            try
            {
                // The workflow to run is selected by the fixed name ExtraCopy, passed with the
                // task id.
                outResp = InitializeTaskManager().InvokeWorkflow(TaskId, "ExtraCopy");
            }
            catch (CreateTaskException tEx)
            {
                Logger.Write(Severity.Error, "Failed to invoke workflow by taskId: [" + TaskId + "]. Failure:[" + tEx.errorMessage + "]");
                Logger.Write(Severity.Error, tEx);
                outResp.errorCode = tEx.errorCode;
                // Both failure paths wrap the error in an approval-workflow message that names the
                // task id.
                outResp.errorMsg = string.Format("Failed to execute approval workflow for task [{0}]. Failure: {1}", TaskId, tEx.errorMessage);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMsg = string.Format("Failed to execute approval workflow for task [{0}]. Message: [{1}]", TaskId, ex.Message);
            }
            return outResp;
        }

        private CommcellProfileResp ProcessTaskRequest(EDiscoveryCreateTaskReq request, GdprRequestType type)
        {
            // Unlike most methods here, every failure leaves as a HandlerException, so callers get
            // either a response or an HTTP error.
            CommcellProfileResp outResp = null;

            try
            {
                if (request == null)
                {
                    // A null request is a 400. The filter on the last catch lets this
                    // HandlerException pass through unchanged.
                    throw new HandlerException(HttpStatusCode.BadRequest,
                                               (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST,
                                               "Empty request");
                }

                // The third argument is passed as true for both submit and configure.
                outResp = InitializeTaskManager().ProcessTaskRequest(request, type, true);
            }
            catch (CreateTaskException tEx)
            {
                Logger.Write(Severity.Error, "Failed to " + type.ToString() + " task: " + tEx.errorMessage + " ");
                Logger.Write(Severity.Error, tEx);
                // The task error code is mapped to an HTTP status by GetHttpErrorCodeFromExitCode
                // and is also kept in the exception with its message.
                throw new HandlerException(eDiscovery.GetHttpErrorCodeFromExitCode(tEx.errorCode),
                                tEx.errorCode,
                                tEx.errorMessage);
            }
            catch (Exception ex) when (!(ex is HandlerException))
            {
                // Any other exception becomes a 500 with UNEXPECTED. The message tells the caller
                // to check the logs and carries the exception text.
                Logger.Write(Severity.Error, ex);
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                            (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED,
                                            "Unknown error. Please check log files for detail information: Error : [" + ex.Message + "]");
            }
            return outResp;
        }

        /// <summary>
        /// Gets the summary
        /// </summary>
        /// <param name="summaryType"></param> 
        /// <returns></returns>
        public ActivateSummaryResponse getEDiscoverySummary(string summaryType)
        {
            EDiscoverySvc eDiscoverySvc = null;
            ActivateSummaryResponse outResp = null;
            try
            {
                eDiscoverySvc = InitializeEdiscoverySvcObj();
                // The summary type is compared case-sensitively. Only the exact string CaseManager
                // first loads case manager client properties, with client id 0 for the session
                // user, and passes them to the case manager summary.
                if ("CaseManager".Equals(summaryType))
                {
                    GetEDiscoveryClientPropertiesResponse clientDetailResp = this.clientDbContext.AppGetCaseManagerClientProperties(0, WebSessionUser.userId);
                    outResp = eDiscoverySvc.getCaseManagerSummary(summaryType, clientDetailResp);
                }
                else
                {
                    outResp = eDiscoverySvc.getEDiscoverySummary(summaryType);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Every failure, including one from the properties lookup, becomes a 500 with
                // UNEXPECTED and the exception text.
                throw new HandlerException(HttpStatusCode.InternalServerError, (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, ex.Message);
            }
            return outResp;
        }

        /// <summary>
        /// Gets request list
        /// </summary>
        /// <param name="statusType"></param> 
        /// <returns></returns>
        public CommcellProfileResp getRequestList(string statusType)
        {
            // A pass-through with no error handling; exceptions reach the caller.
            return InitializeEdiscoverySvcObj().getRequestList(statusType);
        }

        public IndexServerNodeDiskResp GetIndexServerNodeStats(bool fetchStatsByRole, int indexServerClientId)
        {
            // Goes straight to the database layer for the session user, without the eDiscovery
            // service.
            return new DM2WebDB.sea.dbEdiscovery().GetIndexServerNodeStats(WebSessionUser.userId, fetchStatsByRole, indexServerClientId);
        }

        /// <summary>
        /// Get archived datasources
        /// </summary>
        /// <returns></returns>
        public DataSourceBasicInfo GetArchAssociatedDatasources()
        {
            DataSourceBasicInfo outResp = null;
            try
            {
                outResp = InitializeEdiscoverySvcObj().GetArchAssociatedDatasources();
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // A CustomException keeps its own error code. Any other exception is reported as a
                // database access error.
                outResp = new DataSourceBasicInfo()
                {
                    error = new DM2ContentIndexingMsg.Error()
                    {
                        errorCode = ex is DM2WebLib.CustomException ? (ex as DM2WebLib.CustomException).ErrorCode : (int)RespStatusCode.CM_RESP_ERR_DB_ACCESS_EXCEPTION,
                        errLogMessage = ex.Message
                    }
                };
            }
            return outResp;
        }

        /// <summary>
        /// Gets the archiving subclients of a datasource
        /// </summary>
        /// <param name="datasourceId"></param> 
        /// <returns></returns>
        public GetSubClientPropertiesResponse GetArchivingSubclientsInfo(int datasourceId)
        {
            GetSubClientPropertiesResponse outResp = null;
            try
            {
                outResp = InitializeEdiscoverySvcObj().GetArchivingSubclientsInfo(datasourceId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Exceptions come back as a single EXCEPTION entry in the errors list of a new
                // response.
                outResp = new GetSubClientPropertiesResponse()
                {
                    errors = new List<GenericEntityResponse> ()
                    {
                        new GenericEntityResponse
                        {
                            errorCode = (int)RespStatusCode.CM_RESP_ERR_EXCEPTION,
                            errorString = ex.Message
                        }
                    }

                };
            }
            return outResp;
        }

        public ProxyRoleResp GetProxyRole(int clientId, string filerName, bool isPseudoClient)
        {
            // A pass-through; exceptions reach the caller.
            return InitializeEdiscoverySvcObj().getProxyRole(clientId, filerName, isPseudoClient);
        }

        /// <summary>Performs the ediscovery action launch task.</summary>
        /// <param name="req">The req.</param>
        /// <returns>AppMsg.EDiscoveryActionResp.</returns>
        public EDiscoveryActionResp PerformEDiscoveryActionLaunchTask(EDiscoveryActionReq req)
        {
            EDiscoveryActionResp outResp = new EDiscoveryActionResp();

            try
            {
                Logger.Write(Severity.Info, "Received request to invoke FileOperations workflow");

                // The task manager's response replaces the default on success.
                outResp = InitializeTaskManager().PerformEDiscoveryActionLaunchTask(req);

            }
            catch (CreateTaskException tEx)
            {
                Logger.Write(Severity.Error, string.Format("Failed to perform action. Errorcode [{0}], ErrorMessage [{1}]", tEx.errorCode, tEx.errorMessage));
                outResp.errorCode = tEx.errorCode;
                // The task error code is kept, and its message is wrapped with a
                // failed-to-perform-action prefix.
                outResp.errorMsg = string.Format("Failed to perform action [{0}]", tEx.errorMessage);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMsg = string.Format("Failed to perform action: [{0}]", ex.Message);
            }

            return outResp;
        }


        /// <summary>
        /// Performs the ediscovery action.
        /// </summary>
        /// <param name="req">The request.</param>
        /// <returns></returns>
        public EDiscoveryActionResp PerformEDiscoveryRequest(EDiscoveryActionReq req)
        {
            // Starts as success, and the task manager call returns nothing that is kept. The
            // response therefore changes only when that call throws.
            EDiscoveryActionResp outResp = new EDiscoveryActionResp()
            {
                errorCode = (int)RespStatusCode.CM_RESP_SUCCESS

            };

            try
            {
                Logger.Write(Severity.Info, "Received request to invoke FileOperations workflow");

                InitializeTaskManager().PerformEDiscoveryRequest(req);

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // A CreateTaskException supplies its own code and message. Anything else gives
                // UNEXPECTED with a generic message.
                outResp.errorCode = (ex as CreateTaskException)?.errorCode ?? (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.errorMsg = (ex as CreateTaskException)?.errorMessage ?? "Failed to perform action";
            }
            return outResp;
        }
        /// <summary>
        /// Checks fields in a fixed order and reports only the first one missing: client, plan,
        /// application, OS name, then for NAS the datasource and access nodes. When all pass, the
        /// response is left as created, which ArchiveData reads through errorCode &gt; 0.
        /// </summary>
        private AppMsg.GenericResp validateInputData(EdiscoveryArchiveReq request)
        {
            AppMsg.GenericResp outResp = new AppMsg.GenericResp();

            if (request.clientId <= 0)
            {
                Logger.Write(Severity.Error, "ClientId not provided in request!");
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                outResp.errorMessage = "ClientId not provided in request!";
            }
            else if (request.planId <= 0)
            {
                Logger.Write(Severity.Trace, string.Format("PlanId not provided in request for Client - [{0}]", request.clientId));
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                outResp.errorMessage = "PlanId not provided in request!";
            }
            else if (request.applicationId <= 0)
            {
                Logger.Write(Severity.Trace, string.Format("ApplicationId not provided in request for Client - [{0}]", request.clientId));
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                outResp.errorMessage = "ApplicationId not provided in request!";
            }
            else if (string.IsNullOrEmpty(request.osName))
            {
                Logger.Write(Severity.Trace, string.Format("OS type not provided in request for Client - [{0}]", request.clientId));
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                outResp.errorMessage = "OS type not provided in request!";
            }
            else if (request.osName.Equals("NAS"))
            {
                // The OS name comparison is case-sensitive. Only the exact value NAS triggers the
                // datasource and access node checks.
                if (request.dataSourceId <= 0)
                {
                    Logger.Write(Severity.Trace, string.Format("DataSourceId not provided in request for NAS Client - [{0}]", request.clientId));
                    outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                    outResp.errorMessage = "DataSourceId not provided in request!";
                }
                else if (request.accessNodes == null || request.accessNodes.Count == 0)
                {
                    Logger.Write(Severity.Trace, string.Format("AccessNode info not provided in request for NAS Client - [{0}]", request.clientId));
                    outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                    outResp.errorMessage = "AccessNode info not provided in request!";
                }
            }
            return outResp;
        }


        /// <summary>
        /// Archive Ediscovery Data
        /// </summary>
        /// <param name="request"></param> 
        /// <returns></returns>
        public AppMsg.GenericResp ArchiveData(EdiscoveryArchiveReq request)
        {
            // The service and helper are created before the try, so an exception while building
            // the service reaches the caller instead of becoming an error response.
            AppMsg.GenericResp outResp = new AppMsg.GenericResp();
            EDiscoverySvc outEdisManager = InitializeEdiscoverySvcObj();
            EdiscoveryArchiveHelper outArchiveHelper = new EdiscoveryArchiveHelper();
            int subClientId = 0;

            try
            {
                if (request != null)
                {
                    // Validation failures return immediately, with its BAD_REQUEST code and
                    // message.
                    outResp = validateInputData(request);
                    if (outResp.errorCode > 0)
                    {
                        return outResp;
                    }

                    // The archive criteria are turned into a search query first. An empty query
                    // stops the request before any backupset or subclient is touched.
                    string searchQuery = buildSolrQueryFromSearchRequest(request.archiveRequest);
                    if (string.IsNullOrEmpty(searchQuery))
                    {
                        Logger.Write(Severity.Error, "Invalid criteria !");
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                        outResp.errorMessage = "Invalid archive criteria!";
                        return outResp;
                    }

                    // Finds the archive backupset for this client and application. A non-positive
                    // result means none exists yet.
                    int archiveBackupSetId = outArchiveHelper.checkForArchiveBackupset(request.clientId, request.applicationId);
                    if (archiveBackupSetId <= 0)
                    {
                        Logger.Write(Severity.Trace, string.Format("Archiving backupset does not exists for client - {0}, creating new Archiving backup set...", request.clientId));
                        GenericResponse createBackupSetResponse = outArchiveHelper.createArchiveBackupSet(request);
                        // Only the first reply entry is checked. If creation fails,
                        // archiveBackupSetId stays non-positive, subClientId stays 0, and the
                        // request ends with INVALID_SUBCLIENT.
                        if (createBackupSetResponse?.response?.Count > 0 && createBackupSetResponse.response[0].errorCode == 0)
                        {
                            archiveBackupSetId = createBackupSetResponse.response[0].entity.backupsetId;
                            Logger.Write(Severity.Trace, string.Format("Created Archiving backupset [{0}]  for client - {1} ", archiveBackupSetId, request.clientId));
                            // set the default subclient properties - default subclient gets created along with backupset
                            // and is used for creating plan for archiving
                            outArchiveHelper.setDefaultSubclientProp(archiveBackupSetId, request);

                        }
                    }

                    // Both archive modes need a backupset. Everything below works against this id.
                    if (archiveBackupSetId > 0)
                    {
                        Logger.Write(Severity.Trace, string.Format("Archiving backupset [{0}] exists for client - {1} ", archiveBackupSetId, request.clientId));
                        // The unfiltered subclient list is used by the one-time path. The
                        // continuous path reloads the list filtered by the datasource's source
                        // subclient.
                        List<ArchivingSubclientInfo> lstSubclients = getArchiveSubClients(archiveBackupSetId, request.clientId, null);

                        // A one-time archive reuses a single subclient with the default archiving
                        // name. It updates that subclient's rule if it exists and creates it
                        // otherwise.
                        if (!request.continuousArchive)
                        {
                            // for one time archive, we are using a default subclient (created with plan configuration)
                            // check if the subclient exists for the backupset.
                            // if subclient doesnt exists, use the plan configured for edisovery for creating the default subclient.
                            Logger.Write(Severity.Trace, "Request is for One time Archiving");
                            if (lstSubclients != null && lstSubclients.Count > 0)
                            {
                                // The match is on the exact subclient name. The first subclient
                                // with that name is used.
                                int mathingIndex = lstSubclients.FindIndex(item => item.subClientEntity?.subclientName == EdiscoveryArchiveHelper.ActivateArchivngDefaultSubclient);
                                if (mathingIndex >= 0)
                                {
                                    subClientId = lstSubclients[mathingIndex].subClientEntity?.subclientId ?? 0;
                                    Logger.Write(Severity.Trace, string.Format("ActivateArchivngDefaultSubclient [{0}] exists for client - {1} ", subClientId, request.clientId));

                                    // A matching name with no positive id is only logged.
                                    // subClientId then stays 0, and the request ends with
                                    // INVALID_SUBCLIENT.
                                    if (subClientId > 0)
                                    {
                                        outArchiveHelper.updateSubClientProperties(archiveBackupSetId, subClientId, request, searchQuery);
                                        Logger.Write(Severity.Trace, string.Format("Updated adHoc rule propery for ActivateArchiving subclient - [{0}]", subClientId));
                                    }
                                    else
                                    {
                                        Logger.Write(Severity.Error, "Error retrieving ActivateArchiving subclient");
                                    }
                                }
                                else
                                {
                                    // No subclient has the default name yet, so one is created
                                    // with the search query as its rule.
                                    subClientId = outArchiveHelper.createArchiveSubclient(request, archiveBackupSetId, EdiscoveryArchiveHelper.ActivateArchivngDefaultSubclient, searchQuery);
                                }
                            }
                            else
                            {
                                // No archive subclients exist at all, so the default-named
                                // subclient is created.
                                subClientId = outArchiveHelper.createArchiveSubclient(request, archiveBackupSetId, EdiscoveryArchiveHelper.ActivateArchivngDefaultSubclient, searchQuery);
                            }

                        }
                        else
                        {
                            Logger.Write(Severity.Trace, "Request is for Continous Archiving");

                            // For continuous archive
                            // first step - check if the subclient with this search criteria/rule already exists - if exists reuse it
                            // else create a new subclient.
                            string searchStr = request.archiveRequest?.searchRequest ?? request.archiveRequest?.files;
                            // A continuous archive looks only at subclients tied to the
                            // datasource's source subclient. It reuses one whose rule matches the
                            // archive name and query, and creates a subclient named after the
                            // archive otherwise.
                            lstSubclients = getArchiveSubClients(archiveBackupSetId, request.clientId, outArchiveHelper.getSourceSubclientIdForDS(request.dataSourceId));

                            // The matching subclient entity is null when no rule matches. That
                            // leads to a new subclient named request.archiveName.
                            CvEntitiesMsg.SubClientEntity matchingSubClient = outArchiveHelper.checkifArchivingRuleExists(lstSubclients, request.clientId, request.archiveName, searchQuery).subClientInfo?.subClientEntity;
                            if (matchingSubClient == null)
                            {
                                Logger.Write(Severity.Trace, string.Format("Archiving rule does not exists for client - {0} , creating new subclient", request.clientId));
                                subClientId = outArchiveHelper.createArchiveSubclient(request, archiveBackupSetId, request.archiveName, searchQuery);
                            }
                            else
                            {
                                Logger.Write(Severity.Trace, string.Format("Archiving rule already exists for client - {0} , reusing sublient - {1}", request.clientId, matchingSubClient.subclientName));
                                outArchiveHelper.updateSubClientProperties(archiveBackupSetId, matchingSubClient.subclientId, request, searchQuery);
                                Logger.Write(Severity.Trace, string.Format("ActivateArchiving subclient updated - [{0}]", subClientId));
                                subClientId = matchingSubClient.subclientId;
                            }
                        }
                    }


                    // A positive subclient id is needed to launch or schedule. Any path that
                    // failed to obtain one ends with INVALID_SUBCLIENT.
                    if (subClientId > 0)
                    {
                        // A job is launched now for every one-time archive, and for a continuous
                        // archive that asks for immediate execution. The launch result's code and
                        // message become this response.
                        if (!request.continuousArchive || (request.continuousArchive && request.executeJobImmediately))
                        {
                            // for one time archive or if immediate execution for continous archive, system will submit a task as soonas subclient is created
                            Logger.Write(Severity.Trace, string.Format("Submitting Archive job request for client - {0}.", request.clientId));
                            EDiscoveryActionResp archiveTaskResp = launchAdhocArhiveJob(subClientId, request.archiveRequest);
                            outResp.errorCode = archiveTaskResp.errorCode;
                            outResp.errorMessage = archiveTaskResp.errorMsg;
                        }
                        else
                        {
                            // else the request is from scheduler, thus all new docs will be archived in new subclient as per the defined plan/schedule
                            Logger.Write(Severity.Trace, "Archive job request is continuous but not immediate and will be submitted as per schedule");
                            // A continuous archive without immediate execution returns success
                            // without a job. Later runs follow the plan's schedule.
                            outResp.errorCode = (int)RespStatusCode.CM_RESP_SUCCESS;
                            outResp.errorMessage = "Archive job request is continuous but not immediate and will be submitted as per schedule";
                        }
                    }
                    else
                    {
                        Logger.Write(Severity.Trace, string.Format("SubclientId not valid. Failed to launch archive job for client - {0}.", request.clientId));
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_INVALID_SUBCLIENT;
                        outResp.errorMessage = "SubclientId not valid. Failed to launch archive job for client";
                    }

                }
                else
                {
                    outResp.errorMessage = "Invalid request";
                    outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorMessage = ex.Message;
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
            }
            return outResp;
        }

        private List<DM2ContentIndexingMsg.ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, int clientId, string sourceSubClientId)
        {
            // ArchiveData passes null for one-time archives. Continuous archives and
            // GetArchivingSubclientForRule pass the datasource's source subclient id.
            return InitializeEdiscoverySvcObj().getArchiveSubClients(backupSetId, clientId, sourceSubClientId);
        }

        private EDiscoveryActionResp launchAdhocArhiveJob(int subclientId, EDiscoveryActionReq req)
        {
            EDiscoveryActionResp actionResp = null;

            try
            {
                // The subclient id is written into the caller's action request before launching,
                // so request.archiveRequest carries it afterwards.
                req.subClientId = subclientId;
                actionResp = InitializeTaskManager().PerformEDiscoveryActionLaunchTask(req);
            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.Error, ex);
                actionResp = new EDiscoveryActionResp();
                // Exceptions become an error response instead of propagating. The
                // CreateTaskException code and message are used when present.
                actionResp.errorCode = (ex as CreateTaskException)?.errorCode ?? (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                actionResp.errorMsg = (ex as CreateTaskException)?.errorMessage ?? ex.Message;
            }

            return actionResp;
        }

        /// <summary>
        /// checks if archiving rule/subclient exists for the input search criteria
        /// </summary>
        /// <param name="request">Create Archival Request</param>
        /// <returns>Archive subclient information</returns>
        public ArchivingSubclientInfoResp GetArchivingSubclientForRule(EdiscoveryArchiveReq request)
        {
            // The error holder is created up front so every return path can set a code without a
            // null check.
            ArchivingSubclientInfoResp outResp = new ArchivingSubclientInfoResp();
            outResp.error = new DM2ContentIndexingMsg.Error();
            int clientId = request.clientId;
            int applicationId = request.applicationId;
            string searchStr = request.archiveRequest?.searchRequest ?? request.archiveRequest?.files;

            try
            {
                EdiscoveryArchiveHelper outArchiveHelper = new EdiscoveryArchiveHelper();
                int archiveBackupSetId = outArchiveHelper.checkForArchiveBackupset(clientId, applicationId);
                // With no archive backupset, the result is success with a message that the rule
                // does not exist, and subClientInfo is not set.
                if (archiveBackupSetId > 0)
                {
                    List<ArchivingSubclientInfo> lstSubclients = getArchiveSubClients(archiveBackupSetId, clientId, outArchiveHelper.getSourceSubclientIdForDS(request.dataSourceId));

                    // The query is built after the subclients are loaded. An empty query returns
                    // BAD_REQUEST.
                    string searchQuery = buildSolrQueryFromSearchRequest(request.archiveRequest);

                    if (string.IsNullOrEmpty(searchQuery))
                    {
                        Logger.Write(Severity.Error, "Invalid criteria !");
                        outResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                        outResp.error.errLogMessage = "Invalid archive criteria or search request!";
                        return outResp;
                    }

                    // The client id is checked only after the backupset and query lookups. A
                    // non-positive id returns BAD_REQUEST.
                    if (clientId > 0)
                    {
                        // The helper's response replaces outResp. Its subClientInfo carries the
                        // matching subclient when one exists.
                        outResp = outArchiveHelper.checkifArchivingRuleExists(lstSubclients, clientId, request.archiveName, searchQuery);
                    }
                    else
                    {
                        Logger.Write(Severity.Trace, "Client ID for Searchrequest is empty!");
                        outResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                        outResp.error.errLogMessage = "Client ID for Searchrequest is empty";
                        return outResp;
                    }

                }
                else
                {
                    Logger.Write(Severity.Trace, string.Format("Selected rule does not exists for client - {0}", clientId));
                    outResp.error.errorCode = (int)RespStatusCode.CM_RESP_SUCCESS;
                    outResp.error.errLogMessage = "Selected rule does not exists for client";
                }
            }
            catch (Exception)
            {
                // The exception itself is not logged or returned. The caller gets UNEXPECTED with
                // a fixed message.
                Logger.Write(Severity.Error, "Error while fetching subclient information to check if archive rule exists");
                outResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                outResp.error.errLogMessage = "Error while fetching subclient information to check if archive rule exists";
            }

            return outResp;
        }

        public string buildSolrQueryFromSearchRequest(EDiscoveryActionReq actionRequest)
        {
            // The user id comes from the session info service, not from WebSessionUser. The query
            // is built for that user.
            GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out string userGuid, out int userId, out string userName);

            // An empty result is treated as invalid criteria by every caller in this class.
            return InitializeEdiscoverySvcObj().buildSolrQueryFromSearchRequest(userId, actionRequest);
        }

        /// <summary>
        /// Gets the archive rule of a subclient
        /// </summary>
        /// <param name="subCLientId">Archive subclient id</param>
        /// <returns>Archive subclient information</returns>
        public ArchivingSubclientInfoResp GetArchiveRule(int subCLientId)
        {
            var eDiscoSvc = InitializeEdiscoverySvcObj();
            ArchivingSubclientInfoResp outResp = new ArchivingSubclientInfoResp();
            outResp.error = new DM2ContentIndexingMsg.Error();

            // A non-positive subclient id is rejected before the service is asked.
            if (subCLientId <= 0)
            {
                Logger.Write(Severity.Error, string.Format("Archive Rule Not Found for Subclient  - [{0}]", subCLientId));
                outResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                outResp.error.errLogMessage = "Invalid Subclient Id passed in request!";
                return outResp;
            }
            ArchivingSubclientInfo subClientInfo = eDiscoSvc.getArchiveRule(subCLientId);
            // A missing subclient, or one with an empty ad hoc rule property, is reported as
            // INVALID_SUBCLIENT.
            if(subClientInfo == null || string.IsNullOrEmpty(subClientInfo.adHocRuleProp) )
            {
                Logger.Write(Severity.Error, string.Format("Archive Rule Not Found for Subclient  - [{0}]", subCLientId));
                outResp.error.errorCode = (int)RespStatusCode.CM_RESP_ERR_INVALID_SUBCLIENT;
                outResp.error.errLogMessage = "Archive Rule Not Found for Subclient!";
                return outResp;
            }
            else
            {
                Logger.Write(Severity.Debug, string.Format("Archive Rule for Subclient [{0}], is: [{1}]", subCLientId, subClientInfo.adHocRuleProp));
                outResp.subClientInfo = subClientInfo;
            }
            return outResp;
        }

        public AppMsg.GenericResp UpdateArchiveData(EdiscoveryArchiveReq request)
        {
            AppMsg.GenericResp outResp = new AppMsg.GenericResp();
            EDiscoverySvc outEdisManager = InitializeEdiscoverySvcObj();
            EdiscoveryArchiveHelper outArchiveHelper = new EdiscoveryArchiveHelper();

            try
            {
                // Both the request and its archiveRequest must be present. The subclient id to
                // update comes from archiveRequest, not from the top-level request.
                if (request != null && request.archiveRequest != null)
                {
                    // step 1 - get the subclient Id for updating subclient properties.
                    if (request.archiveRequest.subClientId <= 0)
                    {
                        Logger.Write(Severity.Error, "Invalid SubClient ID !");
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                        outResp.errorMessage = "Invalid SubClient ID!";
                        return outResp;
                    }

                    // step 2 - create solr query.
                    string searchQuery = buildSolrQueryFromSearchRequest(request.archiveRequest);
                    if (string.IsNullOrEmpty(searchQuery))
                    {
                        Logger.Write(Severity.Error, "Invalid criteria !");
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                        outResp.errorMessage = "Invalid archive criteria!";
                        return outResp;
                    }

                    int subClientId = request.archiveRequest.subClientId;
                    // The backupset lookup uses the top-level client and application ids. No
                    // backupset means BAD_REQUEST, and nothing is updated.
                    int archiveBackupSetId = outArchiveHelper.checkForArchiveBackupset(request.clientId, request.applicationId);
                    if (archiveBackupSetId <= 0)
                    {
                        Logger.Write(Severity.Error, string.Format("Archive backupset for subclient - [{0}] does not exists !", subClientId));
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                        outResp.errorMessage = "Archive backupset for subclient does not exists";
                        return outResp;
                    }

                    // The helper returns false on failure, which is reported as a database access
                    // error. True gives success.
                    if (outArchiveHelper.updateArchiveSubClientProperties(archiveBackupSetId, subClientId, request, searchQuery))
                    {
                        Logger.Write(Severity.Trace, string.Format("ActivateArchiving subclient updated - [{0}]", subClientId));
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_SUCCESS;
                        outResp.errorMessage = "ActivateArchiving subclient updated !";
                    }
                    else
                    {
                        Logger.Write(Severity.Error, string.Format("Error updating archive subclient properties for subclient - [{0}]", subClientId));
                        outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_DB_ACCESS_EXCEPTION;
                        outResp.errorMessage = "Error updating archive subclient properties for subclient !";
                    }
                }
                else
                {
                    Logger.Write(Severity.Error, "Invalid Input! Request is empty!");
                    outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST;
                    outResp.errorMessage = "Invalid Input. Request is empty!";
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                outResp.errorMessage = ex.Message;
                outResp.errorCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
            }
            return outResp;
        }

        /// <summary>
        /// Gets data sources
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <param name="coreId"></param>
        /// <param name="datasourcetype"></param>
        /// <param name="summary"></param>
        /// <returns></returns>
        public GetCollectionsResp GetDataSources(int datasourceId, int coreId, int datasourcetype, int summary, string retrieveOnlyIfHandlerExists, string ignoreFedSearch, string isEditStr)
        {
            string methodName = nameof(GetDataSources);

            GetCollectionsResp getCollectionsResp = null;
            try
            {
                // The string flags are true only when they equal True, ignoring case. For example,
                // true and TRUE give true, while yes, 1, null and empty give false.
                getCollectionsResp = new com.pelvevel.biz.sea.DatasourceHandler()
                                        .GetDataSources(WebSessionUser.userId,
                                                        datasourceId,
                                                        coreId,
                                                        datasourcetype,
                                                        summary,
                                                        bool.TrueString.Equals(retrieveOnlyIfHandlerExists, StringComparison.InvariantCultureIgnoreCase),
                                                        bool.TrueString.Equals(ignoreFedSearch, StringComparison.InvariantCultureIgnoreCase),
                                                        bool.TrueString.Equals(isEditStr, StringComparison.InvariantCultureIgnoreCase));

                // Mailbox counts are added only when a datasource type was requested and a
                // response came back.
                if (datasourcetype > 0 && getCollectionsResp != null)
                {
                    var collInfoList = getCollectionsResp.collections;
                    if (collInfoList != null)
                    {
                        foreach (var collInfo in collInfoList)
                        {
                            var dataSData = collInfo.datasources;
                            if (dataSData != null)
                            {
                                foreach (var ds in dataSData)
                                {
                                    // Each Exchange-type datasource gets a mailboxcount property.
                                    // One service call is made per datasource, so three Exchange
                                    // datasources mean three calls.
                                    if (DM2ContentIndexingMsg.SEDSType.DM2_CLIENTTYPE_EDISCEXCHANGE == ds.datasourceType)
                                    {
                                        var propertiesInfoList = ds.properties;
                                        // The count is computed for the session user and stored as
                                        // a string property. For example, 250 mailboxes add
                                        // mailboxcount=250.
                                        int mbCount = this.GetMailBoxCount(ds.datasourceId, WebSessionUser.userId);
                                        var property = new DM2ContentIndexingMsg.SEProperty();
                                        property.propertyName = "mailboxcount";
                                        property.propertyValue = mbCount.ToString();
                                        propertiesInfoList.Add(property);
                                        Logger.Write(Severity.Debug, string.Format("Mailbox count property added to datasource [{0}]", datasourceId));
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                if (getCollectionsResp == null)
                {
                    getCollectionsResp = new GetCollectionsResp();
                }
                // Any failure replaces the error with UNEXPECTED on the response. A new response
                // is created if none exists yet.
                getCollectionsResp.error = utils.AddMsgError((int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, ex.Message, methodName);
                Logger.Write(Severity.Debug, ex);
            }
            return getCollectionsResp;
        }

        public int GetMailBoxCount(int datasourceId, int userId)
        {
            // Builds a new service for each call, which GetDataSources does once per Exchange
            // datasource.
            int mbCount = InitializeEdiscoverySvcObj().getMailBoxCount(datasourceId, userId);
            Logger.Write(Severity.Debug, string.Format("Mailbox count for datasource [{0}], is: [{1}]", datasourceId, mbCount));

            return mbCount;
        }

        public DM2ContentIndexingDataContract.GenericResp RetryRequestManagerAction(GetCommcellProfileReq request)
        {
            var methodName = nameof(RetryRequestManagerAction);
            DM2ContentIndexingDataContract.GenericResp outResp = new DM2ContentIndexingDataContract.GenericResp();
            List<DM2ContentIndexingDataContract.Error> errList = new List<DM2ContentIndexingDataContract.Error>();
            try
            {
                // The task id must be positive. A null request, properties, task info or id fails
                // the check through the lifted comparison.
                if (!(request?.taskBasicprop?.taskInfo?.taskId > 0))
                {
                    Logger.Write(Severity.Error, string.Format("Invalid or Empty TaskId for user [{0}].", WebSessionUser.userId));
                    errList.Add(utils.AddError((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "Invalid or Empty TaskId.", methodName));
                }
                else
                {
                    var taskId = request.taskBasicprop.taskInfo.taskId;
                    // Only the task's owner may retry. The owner id is fetched through a task
                    // manager built for this call.
                    if (InitializeTaskManager().GetTaskOwnerId(taskId) != WebSessionUser.userId)
                    {
                        Logger.Write(Severity.Error, "Operation not allowed as only owner of task can perform a retry action for the request.");
                        errList.Add(utils.AddError((int)RespStatusCode.CM_RESP_ERR_DENIED_BY_OWNERSHIP, "Operation not allowed as user is not the owner of task.", methodName));
                    }
                    else
                    {
                        // retrying the task that failed for action type export or action class edit
                        var actionTypeProp = request.taskBasicprop.taskProps?.Find(i => i.attrName == "type");
                        // The action is taken from the task property named type. A missing
                        // property gives BAD_REQUEST.
                        if (actionTypeProp != null)
                        {
                            var actionType = actionTypeProp.attrVal;

                            // export and delete match ignoring case. Any value starting with
                            // action, matched case-sensitively, reruns the task through
                            // ProceedByTaskId.
                            if (actionType != null && string.Equals(actionType, "export", StringComparison.OrdinalIgnoreCase))
                            {
                                var exportResp = this.ExportByTaskId(taskId.ToString());
                                // ExportByTaskId reports errors through errList instead of
                                // throwing. Only its first error is copied here.
                                if (exportResp.errList?.Count > 0)
                                {
                                    errList.Add(utils.AddError(exportResp.errList[0].errorCode, exportResp.errList[0].errLogMessage, methodName));
                                }
                                else
                                {
                                    outResp.messageName = "Export request submitted";
                                }
                            }
                            else if (actionType != null && string.Equals(actionType, "delete", StringComparison.OrdinalIgnoreCase))
                            {
                                var deleteItemsResp = this.DeleteByTaskId(taskId.ToString());
                                if (deleteItemsResp.errorCode > 0)
                                {
                                    errList.Add(utils.AddError(deleteItemsResp.errorCode, deleteItemsResp.errorMessage, methodName));
                                }
                                else
                                {
                                    outResp.messageName = "Delete request submitted";
                                }
                            }
                            else if (actionType != null && actionType.StartsWith("action"))
                            {
                                // ProceedByTaskId parses the id string again. A positive id from
                                // above always parses.
                                var proceedResp = this.ProceedByTaskId(taskId.ToString());
                                if (proceedResp.errorCode > 0)
                                {
                                    errList.Add(utils.AddError(proceedResp.errorCode, proceedResp.errorMsg, methodName));
                                }
                                else
                                {
                                    outResp.messageName = "Action request submitted";
                                }
                            }
                            else
                            {
                                errList.Add(utils.AddError((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, 
                                    string.Format("Invalid or Empty Action type for user[{0}]", WebSessionUser.userId), methodName));
                                Logger.Write(Severity.Error, string.Format("Invalid or Empty Action type for user [{0}].", WebSessionUser.userId));
                            }
                        }
                        else
                        {
                            errList.Add(utils.AddError((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, string.Format("Invalid or Empty Action type for user [{0}]", WebSessionUser.userId), methodName));
                            Logger.Write(Severity.Error, string.Format("Invalid or Empty Action type for user [{0}].", WebSessionUser.userId));
                        }
                    }
                }
                // errList is always assigned. It is empty on success, and messageName then tells
                // which action was submitted.
                outResp.errList = errList;
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, "Retry request for action failed.");
                Logger.Write(Severity.Error, ex.StackTrace);
                // The exception message is not returned. The caller gets a fixed UNEXPECTED entry.
                errList.Add(utils.AddError((int)RespStatusCode.CM_RESP_ERR_UNEXPECTED, "Retry request for action failed", methodName));
                outResp.errList = errList;
            }
            return outResp;
        }


        private void AddError(DownloadResp exportResp, int errorCode, string errorMessage)
        {
            DM2ContentIndexingDataContract.Error err = new DM2ContentIndexingDataContract.Error();
            err.errorCode = errorCode;
            err.errLogMessage = errorMessage;
            // Replaces any existing error list, so the response holds only this one error.
            exportResp.errList = new List<DM2ContentIndexingDataContract.Error>();
            exportResp.errList.Add(err);
        }

        #region helpers
        private TaskManager InitializeTaskManager()
        {
            // New native wrappers and a new task manager are built on every call. The handlers
            // below close over them, so nothing is shared between calls.
            WorkQueueRequestManagedCppSharp workQueue = new WorkQueueRequestManagedCppSharp();
            WorkflowControlerManagedCppSharp workFlow = new WorkflowControlerManagedCppSharp();
            ShareHandler edgeShare = new ShareHandler();
            var outTaskManager = new TaskManager(WebSessionUser, WebSessionLocale.localeId);
            outTaskManager.SendWorkQueue += (s, a) =>
            {
                Logger.Write(Severity.Info, $"Sending request to clientId [{a.ClientId}], reqXml [{a.WQReqXML}], token [{a.WorkToken.ToString()}]");
                // The result is handed back through the event args. The work token is mapped to
                // the native token value by GetWorkToken.
                a.EventResult = workQueue.SendWorkQueueMessageManaged(a.WQReqXML, a.ClientId, GetWorkToken(a.WorkToken));
            };

            outTaskManager.SubmitWorkflow += (s, a) =>
            {
                // BuildBasicWorkflowEntity throws a HandlerException when no client can run the
                // workflow. That exception leaves this handler.
                var workflowMsg = BuildBasicWorkflowEntity(a.WorkflowName, a.UserId, a.WorkflowInput, a.WaitForResponse);
                Logger.Write(Severity.Info, $"Workflow [{a.WorkflowName}] with target client #[{workflowMsg.client.clientId}], userId [{a.UserId}]");

                // The message is sent as the session user, while the workflow's processing info
                // carries a.UserId. An errorCode of 0 only means the message was handled; the
                // outcome is read from the reply type.
                var (errorCode, respMsg) = CommServRef.HandleMessage(workflowMsg, WebSessionUser.userId, WebSessionLocale.localeId);

                if (errorCode == 0)
                {
                    // Sort out the response  
                    if (respMsg is WorkflowCompletionResponse completionResponse)
                    {
                        // A completion reply supplies code, message and job id. A generic reply
                        // supplies only code and message.
                        a.ErrorCode = completionResponse.errorCode;
                        a.ErrorMessage = completionResponse.errorMessage;
                        a.JobId = completionResponse.jobId;
                    }
                    else if (respMsg is EVGuiMsg.GenericResp webGenericResp)
                    {
                        a.ErrorCode = webGenericResp.errorCode;
                        a.ErrorMessage = webGenericResp.errorMessage;
                    }
                    else
                    {
                        // Any other reply type is treated as a submitted job, and the error code
                        // is left as it was.
                        a.ErrorMessage = "Successfully submitted a job.";
                    }
                }
                else
                {
                    // A transport failure copies the code and puts the workflow name and encoded
                    // reply into the message.
                    a.ErrorCode = errorCode;
                    a.ErrorMessage = $"Error: Failed to start workflow [{a.WorkflowName}], error Code [{errorCode}], response [{XmlManagedMsg.XMLEncoder.encodeForLogging(respMsg)}]";
                    Logger.Write(Severity.Trace, $"Error: Failed to start workflow [{a.WorkflowName}], error Code [{errorCode}], response [{XmlManagedMsg.XMLEncoder.encodeForLogging(respMsg)}]");
                }
            };
            outTaskManager.ShareFile += (s, a) =>
            {
                // File sharing is handled by the edge ShareHandler created for this task manager.
                a.ShareFileResp = edgeShare.CreateShare(a.ShareFileReq);
            };
            return outTaskManager;
        }

        private int GetWorkToken(com.pelvevel.biz.Ediscovery.WorkToken workToken)
        {
            // Only the two tokens shown are mapped. Any other token gives -1.
            switch (workToken)
            {
                case com.pelvevel.biz.Ediscovery.WorkToken.CVMGR:
                    return (int)EvExternalCppSharp.WorkToken.WQ_TOKEN_CVMGR;
                case com.pelvevel.biz.Ediscovery.WorkToken.CVWEBSERVER:
                    return (int)EvExternalCppSharp.WorkToken.WQ_TOKEN_WEBSERVER;
            }
            return -1;
        }

        private WorkflowMsg.StartWorkflow BuildBasicWorkflowEntity(string workflowName, int userId, string input, bool waitForResponse)
        {
            CvEntitiesMsg.WorkflowEntity workflowEntity = new CvEntitiesMsg.WorkflowEntity();
            workflowEntity.workflowName = workflowName;
            // Id 0 with a name means the workflow is looked up by name.
            workflowEntity.workflowId = 0;

            // The client is resolved for the given user, with the last argument false.
            WorkflowMsg.GetClientForWorkflowResp clientResp = this.WorkflowDbContext.getClientForWorkflow(workflowEntity, userId, false);

            // Without a positive client id the workflow cannot be targeted, so this throws a 500
            // with a database access error.
            if (!(clientResp?.client?.clientId > 0))
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, (int)RespStatusCode.CM_RESP_ERR_DB_ACCESS_EXCEPTION, "Unable to retrieving client to execute workflow");
            }

            // The start message names the workflow and its client, asks for XML output, carries
            // input as the options, and runs as the given user.
            return new WorkflowMsg.StartWorkflow()
            {
                workflow = new CvEntitiesMsg.WorkflowEntity() { workflowName = workflowName },
                client = new CvEntitiesMsg.ClientEntity() { clientId = clientResp.client.clientId, clientName = clientResp.client.clientName },
                outputFormat = WorkflowMsg.OutputFormat.Xml,
                options = input,
                processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
                {
                    user = new CvEntitiesMsg.UserEntity() { userId = userId }
                },
                waitForResponse = waitForResponse
            };
        }

        private int GetWorkflowResponseDetail(string workFlowName, string resp, out long jobId, out string errorMessage)
        {
            // The outputs start empty and at 0. Each branch below overwrites what it needs.
            jobId = 0;
            errorMessage = string.Empty;
            int outExitCode = 0;

            try
            {
                // getTagType names the message type found in the XML. The branches compare its
                // hash code with fixed values, and each one reads the XML into the message class
                // it handles.
                System.Enum respType = XmlManagedMsg.XMLDecoder.getTagType(resp);
                if (respType != null)
                {
                    if (respType.GetHashCode() == 673478018)
                    {

                        WorkflowMsg.StartWorkflowResponse workflowResp = new WorkflowMsg.StartWorkflowResponse();
                        XmlManagedMsg.XMLDecoder.ReadXml(resp, workflowResp);
                        // A start reply counts as success only with a non-zero job id. Otherwise
                        // CM_RESP_ERROR is returned, and errorMessage is left empty.
                        if (workflowResp == null || workflowResp.jobId == 0)
                        {
                            outExitCode = (int)RespStatusCode.CM_RESP_ERROR;
                            Logger.Write(Severity.Trace, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                        }
                        else
                        {
                            Logger.Write(Severity.Debug, string.Format("Workflow [{0}], jobId [{1}]", workFlowName, workflowResp.jobId));
                            jobId = workflowResp.jobId;
                            outExitCode = 0;
                        }
                    }
                    else if (respType.GetHashCode() == 683155068)
                    {
                        WorkflowMsg.WorkflowCompletionResponse execWFResp = new WorkflowMsg.WorkflowCompletionResponse();
                        XmlManagedMsg.XMLDecoder.ReadXml(resp, execWFResp);
                        if (execWFResp == null || execWFResp.jobId == 0)
                        {
                            // Without a job id, the reply's own non-zero code is used, or
                            // CM_RESP_ERROR if it is 0. With a job id, the code and message are
                            // still passed back, so a started job can report a non-zero code.
                            outExitCode = execWFResp == null ? (int)RespStatusCode.CM_RESP_ERROR : (execWFResp.errorCode != 0 ? execWFResp.errorCode : (int)RespStatusCode.CM_RESP_ERROR);
                            errorMessage = string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, execWFResp != null ? execWFResp.errorMessage : string.Empty);
                            Logger.Write(Severity.Error, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                        }
                        else
                        {
                            Logger.Write(Severity.Debug, string.Format("Workflow [{0}], jobId [{1}]", workFlowName, execWFResp.jobId));
                            jobId = execWFResp.jobId;
                            outExitCode = execWFResp.errorCode;
                            errorMessage = execWFResp.errorMessage;
                        }
                    }
                    else if (respType.GetHashCode() == 234012199)
                    {

                        // Each generic reply branch copies errorCode and errorMessage from its
                        // message class. Each one logs at error level whatever the code is.
                        EVGuiDataContract.GenericResp execActionResp = new EVGuiDataContract.GenericResp();
                        XmlManagedMsg.XMLDecoder.ReadXml(resp, execActionResp);
                        outExitCode = execActionResp.errorCode;
                        errorMessage = execActionResp.errorMessage;
                        Logger.Write(Severity.Error, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                    }
                    else if (respType.GetHashCode() == 16778224)
                    {
                        CVGuiMsg.GenericResp webGenericResp = new CVGuiMsg.GenericResp();
                        XmlManagedMsg.XMLDecoder.ReadXml(resp, webGenericResp);
                        outExitCode = webGenericResp.errorCode;
                        errorMessage = webGenericResp.errorMessage;
                        Logger.Write(Severity.Error, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                    }
                    else if (respType.GetHashCode() == 686997031)
                    {
                        WorkflowDataContract.GenericResp webGenericResp = new WorkflowDataContract.GenericResp();
                        XmlManagedMsg.XMLDecoder.ReadXml(resp, webGenericResp);
                        outExitCode = webGenericResp.errorCode;
                        errorMessage = webGenericResp.errorMessage;
                        Logger.Write(Severity.Error, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                    }
                    else if (respType.GetHashCode() == 519224871)
                    {
                        AppMsg.GenericResp webGenericResp = new AppMsg.GenericResp();
                        XmlManagedMsg.XMLDecoder.ReadXml(resp, webGenericResp);
                        outExitCode = webGenericResp.errorCode;
                        errorMessage = webGenericResp.errorMessage;
                        Logger.Write(Severity.Error, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                    }
                    else
                    {
                        // A reply type not handled above returns CM_RESP_ERROR, with the raw reply
                        // in the message.
                        outExitCode = (int)RespStatusCode.CM_RESP_ERROR;
                        errorMessage = string.Format("Could not send workflow request because of error [{0}]", resp);
                        Logger.Write(Severity.Error, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                    }
                }
                else
                {
                    // XML with no recognizable tag is treated the same as an unhandled reply type.
                    outExitCode = (int)RespStatusCode.CM_RESP_ERROR;
                    errorMessage = string.Format("Could not send workflow request because of error [{0}]", resp);
                    Logger.Write(Severity.Error, string.Format("Error: Failed to start workflow [{0}], error Code [{1}]. [{2}]", workFlowName, outExitCode, resp));
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // A parsing exception returns UNEXPECTED, and the exception text goes into the
                // message.
                outExitCode = (int)RespStatusCode.CM_RESP_ERR_UNEXPECTED;
                errorMessage = string.Format("Failed to parse workflow response. [{0}]", ex.Message);
            }
            return outExitCode;
        }

        private EDiscoverySvc InitializeEdiscoverySvcObj()
        {
            // A new service and new helper objects are built on every call. The handlers below
            // close over these locals, so each service instance uses its own helpers.
            CVClient cvclient = new CVClient();
            CVSubclient cvsubclient = new CVSubclient();
            EdgeUserContext edge = new EdgeUserContext();
            CVBrowse cvBrowse = new CVBrowse();
            CVEdgePlanV2 edgeplan = new CVEdgePlanV2();
            CVSecurity cvSecurity = new CVSecurity();
            var outEdiscoveryService = new EDiscoverySvc(WebSessionUser, WebSessionLocale.localeId);
            var workQueue = new WorkQueueRequestManagedCppSharp();
            var cvUser = new CVUser();

            // The file system browse result is returned as XML-encoded text of the machine data
            // string.
            outEdiscoveryService.BrowseFSClient += (object s, BrowseFSClientEventArgs a) =>
             {
                 string machineData = cvclient.BrowseClientFS(a.ClientId,
                                                             a.Path,
                                                             a.ShowFloppyDrives,
                                                             a.ShowCDROMDrives,
                                                             a.ShowNetworkDrives,
                                                             a.ShowFloppyDrives,
                                                             a.IsNasShareBrowse,
                                                             a.InterfacePath);

                 a.MachineResp = XmlManagedMsg.XMLEncoder.encode(machineData);
             };
            // Edge drive configuration runs for the user id given in the event.
            outEdiscoveryService.ConfigureEdge += (object s, EdgeDriveEventArgs a) =>
            {
                a.configureResp = edge.ConfigureEdgeDrive(a.UserId);
            };
            // The service sends XML. It is decoded into a CreateBackupSetRequest and sent to the
            // CommServe expecting a GenericResponse. The encoded reply is handed back, and the
            // service judges the result from it.
            outEdiscoveryService.CreateBackupSet += (object s, CreateBackupSetEventArgs a) =>
            {
                CreateBackupSetRequest createReq = new CreateBackupSetRequest();
                XmlManagedMsg.XMLDecoder.ReadXml(a.CreateReqXml, createReq);
                var (errorCode, respMsg) = CommServRef.HandleMessage(createReq,
                                                                     typeof(GenericResponse),
                                                                     WebSessionUser.userId,
                                                                     WebSessionLocale.localeId);
                a.CreateResponse = XmlManagedMsg.XMLEncoder.encode(respMsg);
            };

            outEdiscoveryService.CreateSubclient += (object s, CreateSubclientEventArgs a) =>
            {
                CreateSubClientRequest createReq = new CreateSubClientRequest();
                XmlManagedMsg.XMLDecoder.ReadXml(a.CreateReqXml, createReq);
                // Subclient creation goes through the base ProcessMessage instead of CommServRef,
                // and the typed reply is encoded back to XML.
                var createResp = ProcessMessage<CreateSubClientResponse>(createReq);
                a.CreateResponse = XmlManagedMsg.XMLEncoder.encode(createResp);
            };

            outEdiscoveryService.DeleteBackupSet += (object s, EdiscoveryBackupSetDeleteEventArgs a) =>
            {
                // The backupset id is resolved from client, agent and backupset names. When no
                // positive id is found nothing is sent, and the delete reply is not passed back to
                // the service.
                GenericEntity backupSetInfo = cvSecurity.GetEntityId(a.ClientName, a.Agent, null, a.BackupSetName);
                if (backupSetInfo != null && backupSetInfo.backupsetId > 0)
                {
                    Logger.Write(Severity.Debug, string.Format("Deleting backsetup id [{0}] name [{1}]", backupSetInfo.backupsetId, a.BackupSetName));
                    Associations associations = CVWebUtil.GetAssociationEntity(entityType: EntityType.BACKUPSET_ENTITY,
                                                                               backupSetId: backupSetInfo.backupsetId,
                                                                               backupSetName: a.BackupSetName);

                    DeleteBackupsetsRequest delBackupSetReq = new DeleteBackupsetsRequest()
                    {
                        association = associations
                    };

                    CommServRef.HandleMessage(delBackupSetReq, typeof(GenericResponse), WebSessionUser.userId, WebSessionLocale.localeId);
                }
            };

            outEdiscoveryService.DeleteSubclient += (object s, DeleteSubclientEventArgs a) =>
            {
                // The delete reply is encoded to XML for the service.
                a.DeleteResponse = XmlManagedMsg.XMLEncoder.encode(cvsubclient.DeleteSubclient(a.Associations,
                                                                                               a.UserId,
                                                                                               a.LocaleId));
            };

            outEdiscoveryService.DoBrowse += (object s, BrowseCloudAppsEventArgs a) =>
            {
                // Browse requests and replies cross between the data-contract and message forms of
                // the browse types through GenericConverter. The event's auth-token flag is passed
                // to DoBrowse.
                databrowseMsg.BrowseRequest request = (databrowseMsg.BrowseRequest)com.pelvevel.biz.common.GenericConverter.Convert(a.BrowseRequest,
                                                                            typeof(databrowseDataContract.BrowseRequest),
                                                                            typeof(databrowseMsg.BrowseRequest));

                var browseResp = cvBrowse.DoBrowse(request, true, a.PassAuthToken);
                a.BrowseResponse =
                    (databrowseDataContract.BrowseResponseList)com.pelvevel.biz.common.GenericConverter.Convert(browseResp,
                                                                                                                 typeof(databrowseMsg.BrowseResponseList),
                                                                                                                 typeof(databrowseDataContract.BrowseResponseList));
            };

            outEdiscoveryService.SharepointV2Browse += (object s, SharepointV2EventArgs a) =>
             {
                 // Search, All and DetailInfo share one path. AccessNodes reads the member servers
                 // instead, and any other type sets nothing.
                 switch (a.Type)
                 {
                     case SharepointBrowseEventType.Search:
                     case SharepointBrowseEventType.All:
                     case SharepointBrowseEventType.DetailInfo:
                         {
                             var detail = new CVOffice365().GetOffice365ClientInfo(a.BackupSetId, WebSessionUser.userId);
                             // Only clients whose Office 365 info has a positive subclient id get
                             // a content response. Otherwise ContentResp stays unset.
                             if (detail?.office365ClientInfo?.subclientEntity?.subclientId > 0)
                             {
                                 GetCloudAppPolicyAssociationReq req = new GetCloudAppPolicyAssociationReq()
                                 {
                                     discoverByType = CloudAppDiscoverByType.CLOUD_APP_DISCOVER_BY_SUBCLIENT,
                                     bIncludeDeleted = false,
                                     cloudAppAssociation = new CloudAppPolicyAssociation
                                     {
                                         subclientEntity = detail.office365ClientInfo.subclientEntity
                                     },
                                     searchInfo = new IdaMsg.SearchInfo
                                     {
                                         isSearch = a.Type == SharepointBrowseEventType.Search ? 1 : 0,
                                         searchKey = a.SearchKey
                                     },
                                     sortInfo = new IdaMsg.SortInfo()
                                     {
                                         sortColumn = FilterO365Field.FILTER_SHAREPOINT_COL_DISPLAYNAME,
                                         sortOrder = 1
                                     },
                                     filterInfoList = new List<FilterInfo>()
                                                    {
                                                        new FilterInfo()
                                                        {
                                                            // The site-type filter is 2 for All and 1 for Search
                                                            // and DetailInfo. Results are sorted by display
                                                            // name, with the search key applied only for Search.
                                                            filterColumn = FilterO365Field.FILTER_SHAREPOINT_COL_SITE_TYPE,
                                                            filterString = a.Type == SharepointBrowseEventType.All ? "2" : "1"
                                                        }
                                                    }
                                 };
                                 a.ContentResp = new CVOffice365().GetCloudAppsUserPolicyAssociation(req,
                                                                                                     WebSessionUser.userId,
                                                                                                     WebSessionLocale.localeId) as GetCloudAppAssociationsResp;
                             }
                         }
                         break;

                     case SharepointBrowseEventType.AccessNodes:
                         // The member servers reply is cast with as, so a different reply type
                         // leaves AccessNodesResp null.
                         a.AccessNodesResp = new CVWebHandlerCommServe().GetSPMemberServers() as GetSPMemberServersResponse;
                         break;
                 }
             };
            outEdiscoveryService.GetPlanDetail += (object s, PlanEventArgs a) =>
            {
                ApiMsg.GenericResp ediscRespMsg = new ApiMsg.GenericResp();

                // ediscRespMsg collects any status from GetPlanObject, but only PlanResponse is
                // handed back to the service.
                a.PlanResponse = edgeplan.GetPlanObject(a.PlanId,
                                                        a.PlanClass,
                                                        a.PlanType,
                                                        a.PlanSubType,
                                                        a.Level,
                                                        ref ediscRespMsg,
                                                        a.UserId,
                                                        a.LocaleId);
            };
            // Gives the service the web server's role name on request.
            outEdiscoveryService.GetWebServerRoleName = () =>
            {
                return WebServerConstants.roleName;
            };

            outEdiscoveryService.SubmitCreatePseudoClient += (s, a) =>
            {
                // The pseudo-client request is sent to the CommServe as the session user. The
                // reply is encoded as XML; the cast gives null if the reply has a different type.
                var (errorCode, respMsg) = CommServRef.HandleMessage(a.ConfigRequest,
                                                                     typeof(CreatePseudoClientResponse),
                                                                     WebSessionUser.userId,
                                                                     WebSessionLocale.localeId);
                a.CreateClientResponse = XmlManagedMsg.XMLEncoder.encode(respMsg as CreatePseudoClientResponse);
            };
            outEdiscoveryService.SubmitWorkQueue += (s, a) =>
             {
                 // The mapped token is cast back to the native enum, so an unmapped token becomes
                 // -1. The result returns through the event args.
                 a.EventResult = workQueue.SubmitWorkQueueRequestManaged((EvExternalCppSharp.WorkToken)GetWorkToken(a.WorkToken), a.ClientId, a.ClientGroupId, a.SentInfo);
             };
            outEdiscoveryService.BrowseCloudStorage += (s, a) =>
            {
                // Cloud storage browsing uses the same client helper as file system browsing, with
                // the session user and locale.
                a.BrowseResponse = cvclient.MachineBrowse(a.BrowseRequest, WebSessionUser.userId, WebSessionLocale.localeId);
            };
            // The service is returned with all handlers attached, so it must be used before the
            // helpers it captured are dropped.
            return outEdiscoveryService;
        }
        #endregion
    }
}
