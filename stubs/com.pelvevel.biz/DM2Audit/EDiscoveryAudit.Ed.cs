// Stand-in for com.pelvevel.biz.DM2Audit: audit records of eDiscovery entities (the store's audits rows).
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.DM2Audit
{
    public enum AuditType
    {
        ENTITY_UPDATE = 1
    }

    public enum AuditObjType
    {
        cvuiObjCaseConfig = 160
    }

    public partial class XMLAudit
    {
        /// <summary>Records the change of a case definition: the operation, the definition before and as received.</summary>
        public void CaseAuditXML(CMDefinitionOpType mode, CMDefinitionEntity previous, CMDefinitionEntity received, int userId)
        {
            Store.Insert("audits", new JObject
            {
                ["auditType"] = (int)AuditType.ENTITY_UPDATE,
                ["entityType"] = (int)AuditObjType.cvuiObjCaseConfig,
                ["entityId"] = received?.id ?? previous?.id ?? 0,
                ["userId"] = userId,
                ["operation"] = mode.ToString(),
                ["details"] = "<CaseDefinitionAudit>" + (previous == null ? string.Empty : XmlManagedMsg.XMLEncoder.encode(previous))
                    + (received == null ? string.Empty : XmlManagedMsg.XMLEncoder.encode(received)) + "</CaseDefinitionAudit>",
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            }, "auditId");
        }
    }

    public partial class EDiscoveryAudit
    {
        /// <summary>The audit records of an entity of the given audit type (entity updates when a row names none), oldest first.</summary>
        public AppMsg.GetEntityAuditDetailResp GetAuditInfo(short auditType, int entityType, int entityId)
        {
            return new AppMsg.GetEntityAuditDetailResp
            {
                status = new AppMsg.GenericResp { errorCode = 0 },
                auditDetails = Store.Rows("audits")
                    .Where(a => ((int?)a["auditType"] ?? (int)AuditType.ENTITY_UPDATE) == auditType && (int?)a["entityType"] == entityType && (int?)a["entityId"] == entityId)
                    .Select(a => new AppMsg.EntityAuditDetail
                    {
                        auditId = (int)a["auditId"], userId = (int?)a["userId"] ?? 0, operation = (string)a["operation"],
                        details = (string)a["details"], time = (long?)a["time"] ?? 0
                    })
                    .ToList()
            };
        }
    }
}
