// Stand-in for com.pelvevel.biz.sea.DCubeDownloadCrawler: the crawler package a user downloads for a file-system data source.
using System.IO;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public enum DCubeDownloadCrawlerType
    {
        FileSystemCrawler = 1
    }

    public partial class DCubeDownloadCrawler
    {
        private DCubeDownloadCrawlerType type;

        public DCubeDownloadCrawler getInstance(DCubeDownloadCrawlerType type)
        {
            return new DCubeDownloadCrawler { type = type };
        }

        /// <summary>
        /// Writes the crawler's package for the data source ("DCubeDownloadFolder" setting): its settings with the address the crawler
        /// pushes documents to through the web console; error 0 carries the package's path.
        /// </summary>
        public Error DoDownload(int userId, int datasourceId, string webConsoleUrl)
        {
            JObject ds = SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault();
            if (!SeaStore.CanUse(userId, ds) || DatasourceHandler.ParseDataSourceType(SeaStore.Str(ds, "datasourceType")) != SEDSType.FILE_SYSTEM)
            {
                return SeaStore.Fail(SeaStore.NotFound, $"No file-system data source [{datasourceId}] of the user");
            }
            if (string.IsNullOrEmpty(webConsoleUrl))
            {
                return SeaStore.Fail(SeaStore.BadInput, "The web console address is not known");
            }
            string folder = Store.Setting("DCubeDownloadFolder") ?? Path.Combine(Path.GetTempPath(), "dcube-downloads");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, $"{type}_{datasourceId}.json");
            File.WriteAllText(file, new JObject
            {
                ["crawler"] = type.ToString(),
                ["datasourceId"] = datasourceId,
                ["datasourceName"] = SeaStore.Str(ds, "datasourceName"),
                ["postUrl"] = webConsoleUrl.TrimEnd('/') + "/SeaMessagesHandler/PostJsonData?datasourceIdStr=" + datasourceId
            }.ToString());
            return new Error { errLogMessage = file };
        }
    }
}
