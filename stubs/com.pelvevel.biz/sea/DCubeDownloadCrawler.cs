// Stand-in for com.pelvevel.biz.sea.DCubeDownloadCrawler: the crawler packages a user downloads for a data source.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class DCubeDownloadCrawler
    {
        public DCubeDownloadCrawler getInstance(DCubeDownloadCrawlerType type)
        {
            throw new NotImplementedException();
        }

        public Error DoDownload(int userId, int datasourceId, string webConsoleUrl)
        {
            throw new NotImplementedException();
        }
    }
}

namespace com.pelvevel.biz.sea
{
    public enum DCubeDownloadCrawlerType
    {
        FileSystemCrawler = 1
    }
}
