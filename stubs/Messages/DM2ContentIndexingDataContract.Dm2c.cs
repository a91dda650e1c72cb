// Stand-in for the product's DM2ContentIndexingDataContract classes: the members of web-analytics sites, analyzers, analytics applications and time zones.
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public partial class WARegisterSiteData
    {
        public string siteName;
        public string siteTitle;
        public string siteUrl;
        public List<string> domains;
        public List<string> viewOnlyUsers;
        public int engineClientId;
    }

    public partial class WARegisteredSitesResp
    {
        public List<WARegisterSiteData> sites;
    }

    public partial class ContentAnalyzer
    {
        public string clientName;
    }

    public partial class CEConfigParam
    {
        public string inputText;
        public List<DM2ContentIndexingMsg.EntityDetailsResp> entities;
    }

    public partial class AnalyticsApplicationsResponse
    {
        public List<AnalyticsApplication> applications;
    }

    public partial class AnalyticsApplication
    {
        public int appId;
        public string appName;
        public string appUrl;
    }

    public partial class TimeZoneList
    {
        public List<CommServTimeZone> timeZones;
    }

    public partial class CommServTimeZone
    {
        public int timeZoneId;
        public string timeZoneName;
        public int offsetMinutes;
    }
}
