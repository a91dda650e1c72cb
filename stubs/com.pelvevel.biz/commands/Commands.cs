// Stand-in for com.pelvevel.biz.commands.Commands: user commands on search results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.commands
{
    /// <summary>
    /// A `commands` row is a DM2Command: commandId, userId (owner; none for commands of every user), name, action, the actions
    /// it allows, outlook (offered in the Outlook add-in), enabled, and the job it last ran for with its status.
    /// </summary>
    public partial class Commands
    {
        /// <summary>Whether the user's command allows the action.</summary>
        public DM2CmdValidateActionResp ValidateAction(DM2CmdValidateActionReq req, CvEntitiesMsg.UserEntity user)
        {
            JObject command = Command(req.commandId, user) ?? throw new DM2WebLib.CustomException(1130, "Command [" + req.commandId + "] not found for the user");
            bool valid = (bool?)command["enabled"] != false
                && (command["actions"]?.Values<string>() ?? new[] { (string)command["action"] }).Contains(req.action, StringComparer.OrdinalIgnoreCase);
            return new DM2CmdValidateActionResp
            {
                isValid = valid,
                error = new Error { errorCode = valid ? 0 : 1131, errLogMessage = valid ? string.Empty : "Action [" + req.action + "] is not allowed" }
            };
        }

        /// <summary>The user's commands (every user's with viewAll), ordered and paged; the status of each one's job is asked of the CommServe.</summary>
        public DM2CmdViewResponse ViewCommands(DM2CmdViewReq req, CvEntitiesMsg.UserEntity user, DM2WebLib.HandleXMLReqInterface handleXmlRequest)
        {
            string orderBy = string.IsNullOrEmpty(req.orderBy) ? "commandId" : req.orderBy;
            List<JObject> rows = Store.Rows("commands").Where(c => req.viewAll || c["userId"] == null || (int)c["userId"] == user?.userId)
                .OrderBy(c => IndexServer.Text(IndexServer.Field(c, orderBy)), StringComparer.OrdinalIgnoreCase).ToList();
            List<DM2Command> commands = (req.pagesize > 0 ? rows.Skip(req.start).Take(req.pagesize) : rows.Skip(req.start)).Select(c => c.ToObject<DM2Command>()).ToList();
            foreach (DM2Command command in commands.Where(c => c.jobId > 0))
            {
                CVGuiMsg.GenericResp error = new CVGuiMsg.GenericResp();
                string reply = handleXmlRequest("ViewCommands", new XElement("JobManager_JobDetailReq", new XAttribute("jobId", command.jobId)).ToString(), 0, ref error, string.Empty);
                command.jobStatus = error.errorCode == 0 ? (string)XElement.Parse(reply).Attribute("status") : error.errorMessage;
            }
            return new DM2CmdViewResponse { totalCount = rows.Count, commands = commands, errList = new List<Error>() };
        }

        /// <summary>The commands offered in Outlook to the user: his own and those of every user; enabled ones only unless includeAll.</summary>
        public GetAdvanceSearchGroupDataResp GetOutlookCommands(CvEntitiesMsg.UserEntity user, bool includeAll)
        {
            return new GetAdvanceSearchGroupDataResp
            {
                commands = Store.Rows("commands").Where(c => (bool?)c["outlook"] == true && (c["userId"] == null || (int)c["userId"] == user.userId)
                    && (includeAll || (bool?)c["enabled"] != false)).Select(c => c.ToObject<DM2Command>()).ToList()
            };
        }

        /// <summary>Runs the command for a job: the command records the job and is running.</summary>
        public Error ExecuteCommand(int commandId, int jobId, string token)
        {
            JObject session = Store.Rows("sessions").FirstOrDefault(s => (string)s["token"] == token);
            CvEntitiesMsg.UserEntity user = new CvEntitiesMsg.UserEntity { userId = (int?)session?["userId"] ?? 0 };
            lock (Store.Sync)
            {
                JObject command = Command(commandId, user);
                if (command == null || (bool?)command["enabled"] == false)
                {
                    return new Error { errorCode = 1130, errLogMessage = "Command [" + commandId + "] not found or disabled for the user" };
                }
                command["jobId"] = jobId;
                command["status"] = "Running";
            }
            return new Error { errorCode = 0, errLogMessage = string.Empty };
        }

        private static JObject Command(int commandId, CvEntitiesMsg.UserEntity user)
        {
            return Store.Rows("commands").FirstOrDefault(c => (int)c["commandId"] == commandId && (c["userId"] == null || (int)c["userId"] == user?.userId));
        }
    }
}
