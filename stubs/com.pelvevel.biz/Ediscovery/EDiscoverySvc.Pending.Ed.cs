// Stand-in for com.pelvevel.biz.Ediscovery.EDiscoverySvc: the calls of projects, data sources, inventories, crawls, archiving and summaries.
using System;
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EDiscoverySvc
    {
        public string GetEDiscoveryClients(EDiscoverySubType subType) { throw new NotImplementedException(); }
        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId) { throw new NotImplementedException(); }
        public GDPRDatasourceStatsResp GetEDiscoveryDatasourceStats(int id, int type, int start, int count, string search) { throw new NotImplementedException(); }
        public InventoryResponse ListInventories() { throw new NotImplementedException(); }
        public InventoryResponse InventoryDetails(int inventoryId) { throw new NotImplementedException(); }
        public string SetEDiscoveryClientProperties(SetEDiscoveryClientPropertiesRequest request) { throw new NotImplementedException(); }
        public GetCIServerResp GetAllAnalyticsEngineWithSimPackageInstalledType(int simPackageId, ContentIndexing_Target_App targetApp) { throw new NotImplementedException(); }
        public SearchHandlerInfoResp GetSupportedServers() { throw new NotImplementedException(); }
        public JobManagerDataContract.EDiscoveryArchClientInfoResponse GetArchivedClients() { throw new NotImplementedException(); }
        public EDiscoveryNodeInfoList GetEdiscoveryClients(string datasourceType, int clientGroup, int offset, int limit, string clientNameFilter, int clientGroupFilter, int sortBy, int sortDir) { throw new NotImplementedException(); }
        public EDiscoveryNodeInfoList GetEdiscoveryClientDetails(int clientId, int includeDocCount, int offset, int limit, string datasourceType, string dsDisplayNameFilter, string planNameFilter, string crawlType, int sortBy, int sortDir) { throw new NotImplementedException(); }
        public EDiscoveryNodeInfoList GetEdiscoveryClientGroupDetails(int clientGroupId, int includeDocCount) { throw new NotImplementedException(); }
        public CreatePseudoClientResponse CreateEdiscoveryClient(CreatePseudoClientRequest request) { throw new NotImplementedException(); }
        public DeleteClientResponse EDiscoveryDeleteClient(int clientId) { throw new NotImplementedException(); }
        public AppMsg.GenericResp EDiscoveryCrawl(int clientId, int type, int datasourceId, StartCrawlOption option) { throw new NotImplementedException(); }
        public DataSourceHistoryResp EDiscoveryCrawlHistory(int datasourceId) { throw new NotImplementedException(); }
        public SEJobResp EDiscoveryStatus(int datasourceId) { throw new NotImplementedException(); }
        public GetCollectionsResp CreateEDiscoveryDatasource(ClientDatasource request) { throw new NotImplementedException(); }
        public GetCollectionsResp EditEDiscoveryDatasource(ClientDatasource request) { throw new NotImplementedException(); }
        public int GetBakupSetIdWithNoJobs(int datasourceId) { throw new NotImplementedException(); }
        public AppMsg.GenericResp DeleteEDiscoveryDatasource(int clientId, int datasourceId) { throw new NotImplementedException(); }
        public InventoryResponse DeleteInventory(int inventoryId) { throw new NotImplementedException(); }
        public InventoryResponse EditInventory(InventoryInfo request) { throw new NotImplementedException(); }
        public InventoryResponse RemoveAssets(int inventoryId, InventoryInfo request) { throw new NotImplementedException(); }
        public InventoryResponse CreateInventoryV2(InventoryInfo request) { throw new NotImplementedException(); }
        public EDiscoveryBrowseResp BrowseAsset(EDiscoveryBrowseReq request) { throw new NotImplementedException(); }
        public GenericResponse EditSecurity(UpdateSecurityAssociationRequest request, int appType) { throw new NotImplementedException(); }
        public ActivateSummaryResponse getCaseManagerSummary(string summaryType, GetEDiscoveryClientPropertiesResponse clients) { throw new NotImplementedException(); }
        public ActivateSummaryResponse getEDiscoverySummary(string summaryType) { throw new NotImplementedException(); }
        public DataSourceBasicInfo GetArchAssociatedDatasources() { throw new NotImplementedException(); }
        public GetSubClientPropertiesResponse GetArchivingSubclientsInfo(int datasourceId) { throw new NotImplementedException(); }
        public ProxyRoleResp getProxyRole(int clientId, string filerName, bool isPseudoClient) { throw new NotImplementedException(); }
        public List<ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, int clientId, string sourceSubclientId) { throw new NotImplementedException(); }
        public string buildSolrQueryFromSearchRequest(int userId, EDiscoveryActionReq request) { throw new NotImplementedException(); }
        public ArchivingSubclientInfo getArchiveRule(int subclientId) { throw new NotImplementedException(); }
        public int getMailBoxCount(int datasourceId, int userId) { throw new NotImplementedException(); }
    }
}
