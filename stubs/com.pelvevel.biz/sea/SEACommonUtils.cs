// Stand-in for com.pelvevel.biz.sea.SEACommonUtils: the analytics engines (ciservers rows) and their URLs.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public static partial class SEACommonUtils
    {
        public static List<CIServer> getListOfSEAServersForUser(int userId)
        {
            throw new NotImplementedException();
        }

        public static List<CIServer> getListOfSEAServers()
        {
            throw new NotImplementedException();
        }

        public static string getRestBaseURL(string url)
        {
            throw new NotImplementedException();
        }

        public static string getSolrCoreAdminPingURL(string baseUrl, string core)
        {
            throw new NotImplementedException();
        }
    }
}
