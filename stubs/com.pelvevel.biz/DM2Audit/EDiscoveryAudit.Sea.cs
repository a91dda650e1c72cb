// Stand-in for com.pelvevel.biz.DM2Audit.EDiscoveryAudit: audit trail rows (the store's audits table) of eDiscovery and classification changes.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.DM2Audit
{
    public partial class EDiscoveryAudit
    {
        public enum EDiscoveryOperationType
        {
            MODIFY,
            CUSTOM_ENTITY_ADD,
            CUSTOM_ENTITY_MODIFY,
            CUSTOM_ENTITY_DELETE
        }

        public void Audit(int userId, List<DM2ContentIndexingMsg.AuditParamDetails> auditParams, int entityType, int entityId, EDiscoveryOperationType operationType)
        {
            Store.Insert("audits", new JObject
            {
                ["userId"] = userId,
                ["entityType"] = entityType,
                ["entityId"] = entityId,
                ["operation"] = operationType.ToString(),
                ["time"] = DateTime.UtcNow,
                ["params"] = new JArray((auditParams ?? new List<DM2ContentIndexingMsg.AuditParamDetails>()).Select(p => new JObject { ["paramMsgId"] = p.paramMsgId, ["paramDatas"] = new JArray(p.paramDatas ?? new List<string>()) }))
            }, "auditId");
        }
    }
}
