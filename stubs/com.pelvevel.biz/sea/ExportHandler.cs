// Stand-in for com.pelvevel.biz.sea.ExportHandler: writes the documents a data-cube search matches to a CSV file and reports the export.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommServe;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea.ExportHandler
{
    public partial class ExportHandler
    {
        private static readonly NameValuePair AllRows = new NameValuePair { key = "rows", value = int.MaxValue.ToString() };

        /// <summary>Exports every match of a handler, federated, entity or report search.</summary>
        public Error exportCSV(int userId, string userGuid, int handlerId, DCubeSearchRequest request, DCubeSearch.DCubeSearchType searchType, object dataObject)
        {
            DCubeSearch.BaseSearch search = new DCubeSearch().getInstance(searchType);
            search.init(dataObject);
            string result = null;
            Error error = search.PerformSearch(userId, handlerId, null, string.Empty, WithAllRows(request), ref result);
            return error ?? Write(userId, handlerId, JObject.Parse(result));
        }

        /// <summary>Exports every match in the core of that name on the search server at solrUrl (a data source's core).</summary>
        public Error exportCSV(int userId, string userGuid, string solrUrl, string coreName, DCubeSearchRequest request, object dataObject)
        {
            JObject datasource = Store.Rows("datasources").FirstOrDefault(d => SeaStore.Str(d, "coreName") == coreName
                && SeaStore.Servers(new[] { SeaStore.Int(d, "cloudId") }).Any(s => (s.cIServerURL ?? string.Empty).TrimEnd('/') == solrUrl.TrimEnd('/')));
            if (datasource == null)
            {
                return new Error { errorCode = SeaStore.NotFound, errLogMessage = $"Core [{coreName}] not found on [{solrUrl}]" };
            }
            List<KeyValuePair<string, string>> prms = WithAllRows(request).searchParams.Select(p => new KeyValuePair<string, string>(p.key, p.value)).ToList();
            prms.Add(new KeyValuePair<string, string>("fq", "SourceId:" + SeaStore.Int(datasource, "datasourceId")));
            return Write(userId, 0, DataCube.Select(Store.Rows(IndexServer.Table), prms));
        }

        /// <summary>The export of that token: error 0 with the file once it is written.</summary>
        public Error getExportStatus(int userId, int handlerId, string token)
        {
            JObject export = Store.Rows("exports").FirstOrDefault(e => (string)e["token"] == token && (int?)e["userId"] == userId && (handlerId <= 0 || (int?)e["handlerId"] == handlerId));
            if (export == null)
            {
                return new Error { errorCode = SeaStore.NotFound, errLogMessage = $"Export [{token}] not found" };
            }
            return new Error { errorCode = (string)export["status"] == "Completed" ? 0 : 1, errLogMessage = (string)export["filePath"] };
        }

        private static DCubeSearchRequest WithAllRows(DCubeSearchRequest request)
        {
            List<NameValuePair> prms = (request?.searchParams ?? new List<NameValuePair>()).Where(p => p?.key != null && p.key != "start").ToList();
            prms.Add(AllRows);
            return new DCubeSearchRequest { searchParams = prms };
        }

        /// <summary>Writes the answer's documents as CSV (a column per field, values of multi-valued fields joined by ';'); error 0 carries the export token.</summary>
        private static Error Write(int userId, int handlerId, JObject answer)
        {
            List<JObject> docs = answer["response"]["docs"].Children<JObject>().ToList();
            List<string> columns = docs.SelectMany(d => d.Properties().Select(p => p.Name)).Distinct().ToList();
            StringBuilder csv = new StringBuilder(string.Join(",", columns.Select(Quote))).Append('\n');
            foreach (JObject doc in docs)
            {
                csv.Append(string.Join(",", columns.Select(c => Quote(doc[c] is JArray a ? string.Join(";", a.Select(IndexServer.Text)) : IndexServer.Text(doc[c]) ?? string.Empty)))).Append('\n');
            }
            string token = Guid.NewGuid().ToString();
            string folder = Store.Setting("DCubeExportFolder") ?? Path.Combine(Path.GetTempPath(), "dcube-exports");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, token + ".csv");
            File.WriteAllText(file, csv.ToString());
            Store.Insert("exports", new JObject { ["token"] = token, ["userId"] = userId, ["handlerId"] = handlerId, ["filePath"] = file, ["numRows"] = docs.Count, ["status"] = "Completed" });
            return new Error { errorCode = 0, errLogMessage = token };
        }

        private static string Quote(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
