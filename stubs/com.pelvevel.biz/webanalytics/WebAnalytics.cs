// Stand-in for com.pelvevel.biz.webanalytics.WebAnalytics: web-analytics sites, views and engines.
using System;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.webanalytics
{
    public partial class WebAnalytics
    {
        public string getMAUrlAndClientName(string siteId, ref string endUrl, ref string clientName)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.Error addViewOnlyUser(ContainerDO.WARegisterSiteData siteData, int userId)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.WARegisterSiteData getDomains(string guid)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.WARegisterSiteData getSiteData(string guid)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.WARegisterSiteData getSiteTitle(string guid, string email, int userId)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.WARegisterSiteData getViewOnlyUser(string guid)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.WARegisteredSitesResp getSites(string email, int userId)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.Error addSite(ContainerDO.WARegisterSiteData siteData)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.Error updateSite(ContainerDO.WARegisterSiteData siteData)
        {
            throw new NotImplementedException();
        }

        public ContainerDO.Error configureAnalyticsRole(int clientId, string indexPath, int roleType, string userGuid, string userName, int memory)
        {
            throw new NotImplementedException();
        }

        public static ContainerDO.Error DoPost(string url, string data, string contentType, ref string endUrl)
        {
            throw new NotImplementedException();
        }

        public static ContainerDO.Error DoGet(string url, string getUrl, ref string endUrl)
        {
            throw new NotImplementedException();
        }

        public static ContainerDO.Error getAnalyticsEngineByType(string type, int userId)
        {
            throw new NotImplementedException();
        }
    }
}
