// Stand-in for com.pelvevel.biz.downloadCenter.SearchImplDownloadCenter: package searches on the Download Center's search engine.
using System;

namespace com.pelvevel.biz.downloadCenter
{
    public partial class SearchImplDownloadCenter
    {
        public static DM2ContentIndexingMsg.DM2ContentIndexingEngine DownloadCenterEngine
        {
            get { throw new NotImplementedException(); }
        }

        public DM2ContentIndexingMsg.CVDownloadCenterResp Search(DM2ContentIndexingMsg.CVSearchReq request)
        {
            throw new NotImplementedException();
        }
    }
}
