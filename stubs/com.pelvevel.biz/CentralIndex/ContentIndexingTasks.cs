// Stand-in for com.pelvevel.biz.com.pelvevel.biz.CentralIndex: content-indexing tasks and index-based content indexing.
using System;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public partial class ContentIndexingTasks
    {
        public static AppMsg.CITaskMsgResp CreateCITask(AppMsg.CITaskMsgReq req)
        {
            throw new NotImplementedException();
        }

        public static AppMsg.CITaskMsgResp DoCITask(AppMsg.CITaskMsgReq req)
        {
            throw new NotImplementedException();
        }

        public static AppMsg.CITaskMsgResp EndCITask(AppMsg.CITaskMsgReq req)
        {
            throw new NotImplementedException();
        }
    }

    public partial class IndexBasedCI
    {
        private readonly string role;

        public IndexBasedCI(string role)
        {
            this.role = role;
        }

        public AppMsg.IndexBasedCIResp IndexContent(AppMsg.CVCentralIndexItemReq req)
        {
            throw new NotImplementedException();
        }
    }
}
