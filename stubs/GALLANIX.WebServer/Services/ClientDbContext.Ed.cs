// Stand-in for the web server's CommServe database contexts of clients and workflows: case-manager clients, holds, definitions, rule sets and workflow engines over the store.
using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Services
{
    public partial interface ICVClientDbContext
    {
        GetEDiscoveryClientPropertiesResponse AppGetCaseManagerClientProperties(int clientId, int userId);
        CMCaseDetailsResp CMGetHoldDetails(int caseId);
        CMDefinitionResp CMDefinitionOperations(CMDefinitionReq request);
        void AppEntityExtractionRulesGet(int userId, int localeId, int propertyLevel, int getDisabled, out string containerInfo, out int masterVersion, out string errInfo);
    }

    public partial interface IWorkflowDbContext
    {
        WorkflowMsg.GetClientForWorkflowResp getClientForWorkflow(CvEntitiesMsg.WorkflowEntity workflow, int userId, bool includeDisabled);
    }

    public partial class CVClientDbContext : ICVClientDbContext
    {
        /// <summary>The case-manager clients (clients of that eDiscovery subtype): the one given, or all when clientId is 0.</summary>
        public GetEDiscoveryClientPropertiesResponse AppGetCaseManagerClientProperties(int clientId, int userId)
        {
            return new GetEDiscoveryClientPropertiesResponse
            {
                eDiscoveryClientProps = Store.Rows("clients")
                    .Where(c => (string)c["eDiscoverySubType"] == EDiscoverySubType.EDiscoveryCaseManager.ToString() && (clientId == 0 || (int)c["clientId"] == clientId))
                    .Select(c => new EDiscoveryClientProp
                    {
                        eDiscoveryClient = new CvEntitiesMsg.ClientEntity { clientId = (int)c["clientId"], clientName = (string)c["clientName"] },
                        eDiscoverySubType = EDiscoverySubType.EDiscoveryCaseManager,
                        description = (string)c["description"]
                    }).ToList()
            };
        }

        /// <summary>The holds of a case: its subclients that have a hold type, with the agent's name.</summary>
        public CMCaseDetailsResp CMGetHoldDetails(int caseId)
        {
            List<JObject> appTypes = Store.Rows("apptypes");
            return new CMCaseDetailsResp
            {
                holdInfo = Store.Rows("subclients").Where(s => (int?)s["clientId"] == caseId && s["holdType"] != null).Select(s => new CMHold
                {
                    holdType = (CMHoldType)(int)s["holdType"],
                    subclientId = (int)s["subclientId"],
                    appName = (string)appTypes.FirstOrDefault(a => (int?)a["appType"] == (int?)s["applicationId"])?["name"]
                }).ToList()
            };
        }

        /// <summary>Creates, edits, hard-deletes or reads case definitions (the store's definitions rows).</summary>
        public CMDefinitionResp CMDefinitionOperations(CMDefinitionReq request)
        {
            CMDefinitionEntity def = request?.cmDef;
            if (def == null)
            {
                return new CMDefinitionResp { result = (int)com.pelvevel.biz.Ediscovery.RespStatusCode.CM_RESP_ERR_BAD_REQUEST, errorString = "No definition given" };
            }
            lock (Store.Sync)
            {
                List<JObject> rows = Store.Table("definitions");
                JObject existing = rows.FirstOrDefault(r => (int)r["id"] == def.id && (def.caseId == 0 || (int)r["caseId"] == def.caseId));
                switch ((CMDefinitionOpType)request.mode)
                {
                    case CMDefinitionOpType.CM_DEFINITION_OP_CREATE:
                        if (rows.Any(r => (int)r["caseId"] == def.caseId && (string)r["name"] == def.name))
                        {
                            return new CMDefinitionResp { result = (int)com.pelvevel.biz.Ediscovery.RespStatusCode.CM_RESP_ERROR, errorString = "Definition [" + def.name + "] exists" };
                        }
                        JObject row = JObject.FromObject(def);
                        Store.Insert("definitions", row);
                        return Result(row);
                    case CMDefinitionOpType.CM_DEFINITION_OP_EDIT:
                        if (existing == null)
                        {
                            break;
                        }
                        JObject edited = JObject.FromObject(def);
                        edited["caseId"] = existing["caseId"];
                        rows[rows.IndexOf(existing)] = edited;
                        return Result(edited);
                    case CMDefinitionOpType.CM_DEFINITION_OP_DELETE_CASE_HARD:
                        if (existing == null)
                        {
                            break;
                        }
                        rows.Remove(existing);
                        return Result(existing);
                    case CMDefinitionOpType.CM_DEFINITION_OP_GET_DETAILS:
                        return new CMDefinitionResp
                        {
                            cmDef = rows.Where(r => (def.id == 0 || (int)r["id"] == def.id) && (def.caseId == 0 || (int)r["caseId"] == def.caseId))
                                .Select(r => r.ToObject<CMDefinitionEntity>()).ToList()
                        };
                }
            }
            return new CMDefinitionResp { result = (int)com.pelvevel.biz.Ediscovery.RespStatusCode.CM_RESP_ERROR, errorString = "Definition [" + def.id + "] not found", cmDef = new List<CMDefinitionEntity>() };
        }

        /// <summary>The rule set of a property level: the XML of its entityextractionrules row (a disabled set only when asked for).</summary>
        public void AppEntityExtractionRulesGet(int userId, int localeId, int propertyLevel, int getDisabled, out string containerInfo, out int masterVersion, out string errInfo)
        {
            JObject row = Store.Rows("entityextractionrules")
                .FirstOrDefault(r => (int)r["propertyLevel"] == propertyLevel && (getDisabled != 0 || !((bool?)r["disabled"] ?? false)));
            containerInfo = (string)row?["containerXml"] ?? string.Empty;
            masterVersion = (int?)row?["masterVersion"] ?? 0;
            errInfo = row == null ? "No rule set for property level " + propertyLevel : string.Empty;
        }

        private static CMDefinitionResp Result(JObject row)
        {
            return new CMDefinitionResp { result = 0, errorString = string.Empty, cmDef = new List<CMDefinitionEntity> { row.ToObject<CMDefinitionEntity>() } };
        }
    }

    public partial class WorkflowDbContext : IWorkflowDbContext
    {
        /// <summary>The client that runs the workflow (its workflows row's engine client).</summary>
        public WorkflowMsg.GetClientForWorkflowResp getClientForWorkflow(CvEntitiesMsg.WorkflowEntity workflow, int userId, bool includeDisabled)
        {
            JObject row = Store.Rows("workflows").FirstOrDefault(w => (int?)w["workflowId"] == workflow.workflowId
                || string.Equals((string)w["workflowName"], workflow.workflowName, StringComparison.OrdinalIgnoreCase));
            JObject client = row == null ? null : Store.Rows("clients").FirstOrDefault(c => (int?)c["clientId"] == (int?)row["clientId"]);
            return new WorkflowMsg.GetClientForWorkflowResp
            {
                client = client == null ? null : new CvEntitiesMsg.ClientEntity { clientId = (int)client["clientId"], clientName = (string)client["clientName"] }
            };
        }
    }
}
