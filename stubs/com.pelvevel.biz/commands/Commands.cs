// Stand-in for com.pelvevel.biz.commands.Commands: user commands on search results.
using System;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.commands
{
    public partial class Commands
    {
        public DM2CmdValidateActionResp ValidateAction(DM2CmdValidateActionReq req, CvEntitiesMsg.UserEntity user)
        {
            throw new NotImplementedException();
        }

        public DM2CmdViewResponse ViewCommands(DM2CmdViewReq req, CvEntitiesMsg.UserEntity user, DM2WebLib.HandleXMLReqInterface handleXmlRequest)
        {
            throw new NotImplementedException();
        }

        public GetAdvanceSearchGroupDataResp GetOutlookCommands(CvEntitiesMsg.UserEntity user, bool includeAll)
        {
            throw new NotImplementedException();
        }

        public Error ExecuteCommand(int commandId, int jobId, string token)
        {
            throw new NotImplementedException();
        }
    }
}
