// Stand-in for com.pelvevel.biz.sea.SearchHandler: search handlers, search and report views and federated definitions of the data-cube engine.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class SearchHandler
    {
        public SearchHandlerInfoResp GetDefaultHandler(int userId, int datasourceId)
        {
            throw new NotImplementedException();
        }

        public FederatedSearchInfos getFederatedSearchInfos(int userId, DCubeDataContract.DynamicEntityInfo entityInfo)
        {
            throw new NotImplementedException();
        }

        public FederatedSearchInfos getFederatedSearchInfos(int userId, int datasourceId, int handlerId, out string logData, bool basicOnly)
        {
            throw new NotImplementedException();
        }

        public SearchParams GetFederatedSearchParams()
        {
            throw new NotImplementedException();
        }

        public SearchParams GetSearchParams()
        {
            throw new NotImplementedException();
        }

        public SearchHandlerInfoResp GetHandlers(int userId, int datasourceId, int handlerId, int start, int offset, int permission, SEDSType type = SEDSType.None, bool basicInfo = false)
        {
            throw new NotImplementedException();
        }

        public SESearchViewGenericResp GetSearchViews(int userId, int datasourceId, int viewId, int start, int offset, int permission)
        {
            throw new NotImplementedException();
        }

        public SESearchViewGenericResp GetReportsViews(int userId, int datasourceId, int viewId, int start, int offset, int permission)
        {
            throw new NotImplementedException();
        }

        public SESearchViewGenericResp UpdateSearchView(int userId, SESearchView view)
        {
            throw new NotImplementedException();
        }

        public SESearchViewGenericResp UpdateReportView(int userId, SESearchView view)
        {
            throw new NotImplementedException();
        }

        public Error DeleteSESearchView(int userId, DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes type, int id)
        {
            throw new NotImplementedException();
        }

        public FederatedSearchInfo saveFederatedInfo(int userId, FederatedSearchInfo info)
        {
            throw new NotImplementedException();
        }

        public SearchHandlerInfoResp saveHandlerInfo(int userId, SearchHandlerInfo info)
        {
            throw new NotImplementedException();
        }
    }
}
