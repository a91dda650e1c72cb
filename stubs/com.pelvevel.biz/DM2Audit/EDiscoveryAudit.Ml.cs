// Stand-in for com.pelvevel.biz.DM2Audit.EDiscoveryAudit: audit trail entries, kept as rows of the store's audits table.
using System;
using System.Collections.Generic;
using CommServe;
using DM2ContentIndexingMsg;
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

        public void Audit(int userId, List<AuditParamDetails> auditParams, int entityType, int entityId, EDiscoveryOperationType operationType)
        {
            Store.Insert("audits", new JObject
            {
                ["userId"] = userId,
                ["entityType"] = entityType,
                ["entityId"] = entityId,
                ["operation"] = operationType.ToString(),
                ["auditParams"] = JArray.FromObject(auditParams ?? new List<AuditParamDetails>()),
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            }, "auditId");
        }
    }
}
