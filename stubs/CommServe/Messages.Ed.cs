// Stand-in for the CommServe's message processing: requests sent to the CommServe act on the store; others are recorded as messages rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CommServe
{
    public static partial class Messages
    {
        /// <summary>Processes a request sent to the CommServe: an error code (0 on success) and the response.</summary>
        public static (int errorCode, object resp) Handle(object message, int userId, int localeId)
        {
            // Handle dispatches on the message's runtime type, and a null message gives error code
            // 1. Workflow starts, pseudo-client requests and backup-set creation and deletion act
            // on the store's jobs, clients, backupsets and subclients tables, and subclient
            // creation is handed to CVSubclient. Any other message is stored as a messages row
            // holding its type name, user id, XML encoding and UTC time, with code 0 and no
            // response. New ids come from Store.Insert, one above the table's largest.
            switch (message)
            {
                case null:
                    return (1, null);
                case WorkflowMsg.StartWorkflow start:
                    return (0, StartWorkflow(start, userId));
                case AppMsg.CreatePseudoClientRequest create:
                    return (0, CreatePseudoClient(create));
                case AppMsg.CreateBackupSetRequest create:
                    return (0, CreateBackupSet(create));
                case AppMsg.DeleteBackupsetsRequest delete:
                    return (0, DeleteBackupSets(delete));
                case AppMsg.CreateSubClientRequest create:
                    return (0, new GALLANIX.WebServer.Handlers.CVSubclient().CreateSubclient(create));
                default:
                    Store.Insert("messages", new JObject
                    {
                        ["messageType"] = message.GetType().Name, ["userId"] = userId, ["xml"] = XmlManagedMsg.XMLEncoder.encode(message), ["time"] = DateTime.UtcNow
                    }, "messageId");
                    return (0, null);
            }
        }

        /// <summary>Creates the pseudo client (a clients row, of the eDiscovery subtype when given); a taken name is refused.</summary>
        private static AppMsg.CreatePseudoClientResponse CreatePseudoClient(AppMsg.CreatePseudoClientRequest request)
        {
            string name = request.entity?.clientName;
            lock (Store.Sync)
            {
                if (string.IsNullOrEmpty(name) || Store.Table("clients").Any(c => string.Equals((string)c["clientName"], name, StringComparison.OrdinalIgnoreCase)))
                {
                    return new AppMsg.CreatePseudoClientResponse { response = new AppMsg.GenericEntityResponse { errorCode = 1, errorString = "Client name [" + name + "] missing or in use" } };
                }
                JObject row = new JObject { ["clientName"] = name, ["hostName"] = request.entity.hostName };
                if (request.clientInfo?.eDiscoveryInfo != null)
                {
                    row["eDiscoverySubType"] = request.clientInfo.eDiscoveryInfo.eDiscoverySubType.ToString();
                }
                int clientId = Store.Insert("clients", row, "clientId");
                return new AppMsg.CreatePseudoClientResponse { response = new AppMsg.GenericEntityResponse { errorCode = 0, entity = new CvEntitiesMsg.GenericEntity { clientId = clientId } } };
            }
        }

        /// <summary>Creates the backup set (a backupsets row) with its default subclient, which keeps the impersonated user and, encrypted, his password.</summary>
        private static AppMsg.GenericResponse CreateBackupSet(AppMsg.CreateBackupSetRequest request)
        {
            CvEntitiesMsg.BackupSetEntity entity = request.backupSetInfo?.backupSetEntity;
            if (entity == null || !Store.Rows("clients").Any(c => (int)c["clientId"] == entity.clientId))
            {
                return Response(1, "Client [" + entity?.clientId + "] not found", null);
            }
            int backupsetId = Store.Insert("backupsets", new JObject
            {
                ["backupsetName"] = entity.backupsetName, ["clientId"] = entity.clientId, ["applicationId"] = entity.applicationId,
                ["planId"] = request.backupSetInfo.planEntity?.planId ?? 0, ["isArchivingEnabled"] = request.backupSetInfo.commonBackupSet?.isArchivingEnabled ?? false
            }, "backupsetId");
            JObject subclient = new JObject
            {
                ["clientId"] = entity.clientId, ["applicationId"] = entity.applicationId, ["backupsetId"] = backupsetId, ["subclientName"] = "default", ["isDefault"] = true
            };
            AppMsg.UserPassword impersonate = request.backupSetInfo.subClientList?.FirstOrDefault()?.impersonateUser;
            if (impersonate?.password != null)
            {
                subclient["impersonateUser"] = impersonate.userName;
                subclient["impersonatePassword"] = DM2WebLib.dmConf.getEncryptedString(System.Text.Encoding.UTF8.GetString(impersonate.password));
            }
            Store.Insert("subclients", subclient, "subclientId");
            return Response(0, null, new CvEntitiesMsg.GenericEntity { clientId = entity.clientId, backupsetId = backupsetId });
        }

        /// <summary>Deletes the backup sets with their subclients.</summary>
        private static AppMsg.GenericResponse DeleteBackupSets(AppMsg.DeleteBackupsetsRequest request)
        {
            List<int> ids = request.association?.entity?.Select(e => e.backupsetId).ToList() ?? new List<int>();
            lock (Store.Sync)
            {
                int removed = Store.Table("backupsets").RemoveAll(b => ids.Contains((int)b["backupsetId"]));
                Store.Table("subclients").RemoveAll(s => ids.Contains((int?)s["backupsetId"] ?? 0));
                return removed > 0 ? Response(0, null, request.association.entity[0]) : Response(1, "Backup set not found", null);
            }
        }

        private static AppMsg.GenericResponse Response(int errorCode, string errorString, CvEntitiesMsg.GenericEntity entity)
        {
            return new AppMsg.GenericResponse { response = new List<AppMsg.GenericEntityResponse> { new AppMsg.GenericEntityResponse { errorCode = errorCode, errorString = errorString, entity = entity } } };
        }

        /// <summary>Starts the workflow on its engine client: a Workflow job.</summary>
        private static WorkflowMsg.WorkflowCompletionResponse StartWorkflow(WorkflowMsg.StartWorkflow start, int userId)
        {
            long jobId = Store.Insert("jobs", new JObject
            {
                ["jobType"] = "Workflow", ["workflowName"] = start.workflow?.workflowName, ["clientId"] = start.client?.clientId,
                ["userId"] = start.processinginstructioninfo?.user?.userId ?? userId, ["options"] = start.options, ["status"] = "Running"
            }, "jobId");
            return new WorkflowMsg.WorkflowCompletionResponse { errorCode = 0, errorMessage = string.Empty, jobId = jobId };
        }
    }
}
