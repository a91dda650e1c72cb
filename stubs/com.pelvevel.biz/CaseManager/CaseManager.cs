// Stand-in for com.pelvevel.biz.CaseManager.CaseManager: cases, their custodians and jobs.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.CaseManager
{
    public partial class CaseManager
    {
        private readonly CvEntitiesMsg.UserEntity user;

        public CaseManager(CvEntitiesMsg.UserEntity user)
        {
            this.user = user;
        }

        public CaseOperation getCaseManagerList(PagingConfig pagingConfig, int caseId, bool isExport, string caseIdList)
        {
            throw new NotImplementedException();
        }

        public CaseOperation PerformCaseOperation(CaseOperation req, DM2WebLib.HandleXMLReqInterface handleXmlRequest, out List<BasicCaseInfo> custodians)
        {
            throw new NotImplementedException();
        }

        public JobStatusResponse runJob(int caseId, string appTypes, DM2WebLib.HandleXMLReqInterface handleXmlRequest)
        {
            throw new NotImplementedException();
        }

        public static void SetDefaultSupportedAgents(CaseInfo caseInfo)
        {
            throw new NotImplementedException();
        }
    }
}
