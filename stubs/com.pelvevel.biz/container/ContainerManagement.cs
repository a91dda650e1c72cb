// Stand-in for com.pelvevel.biz.container: containers (review sets, query sets, export sets) and their items.
using System;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.container
{
    public partial class ContainerManagement
    {
        public ContainerDO.GetContainersResp getContainers(ContainerDO.GetContainersReq req)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.GetUserAndGroupListForSharingResp getSharedObjectsOnEntity(ContainerDO.GetUserAndGroupListForSharingReq req)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.ContainerOperationResp performContainerOperation(ContainerDO.ContainerOperationReq req)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.GenericResp PerformContainerItemOperation(ContainerDO.ContainerItemOpearationReq req, bool resend)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.GenericResp deleteContainers(ContainerDO.ContainerDeleteRequest req)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.GetContainerItemResp GetItems(ContainerDO.GetContainerItemReq req)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.GetAllUserAndGroupListResp getUserAndGroupsForSharing(ContainerDO.GetAllUserAndGroupListReq req, ContainerDO.SiteMode mode)
        {
            throw new NotImplementedException();
        }
    }
}

namespace com.pelvevel.biz.container.type
{
    public partial class ReviewSet
    {
        public DM2ContentIndexingMsg.GenericResp analyseReviewSetData(DM2ContentIndexingMsg.AnalyzeDataReq req, string userGuid)
        {
            throw new NotImplementedException();
        }
    }

    public partial class QuerySet
    {
        public DM2ContentIndexingMsg.GenericResp UpdateSearchQuery(DM2ContentIndexingMsg.SearchQuery searchQuery)
        {
            throw new NotImplementedException();
        }
    }

    public partial class AsyncExportSet
    {
        public string GetContainerGuid(string userGuid)
        {
            throw new NotImplementedException();
        }
    }
}
