// Stand-in for com.pelvevel.biz.sea.PostDataHandler: rows pushed into a data source's index (documents rows) as CSV or JSON.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class PostDataHandler
    {
        /// <summary>Indexes the CSV rows (a header line names the fields; the "delimiter" parameter, ',' without it); error 0 carries the count.</summary>
        public Error PostCSVData(int userId, int datasourceId, string csvData, NameValueCollection queryParams)
        {
            string delimiter = Regex.Escape(queryParams?["delimiter"] ?? ",");
            List<List<string>> lines = (csvData ?? string.Empty).Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0)
                .Select(l => Regex.Matches(l, "(?<=^|" + delimiter + ")(\"(?:[^\"]|\"\")*\"|[^" + delimiter + "]*)").Select(m => m.Value.StartsWith("\"") ? m.Value.Substring(1, m.Value.Length - 2).Replace("\"\"", "\"") : m.Value).ToList()).ToList();
            if (lines.Count < 2)
            {
                return SeaStore.Fail(SeaStore.BadInput, "CSV data needs a header line and rows");
            }
            List<JObject> rows = lines.Skip(1).Select(values => new JObject(lines[0].Zip(values, (name, value) => new JProperty(name, Value(value))))).ToList();
            return Index(userId, datasourceId, rows);
        }

        /// <summary>Indexes the JSON documents (an array, one object, or {"docs": [...]}).</summary>
        public SEJobResp PostJSONData(int userId, int datasourceId, string jsonData, NameValueCollection queryParams)
        {
            JToken data = JToken.Parse(jsonData ?? "[]");
            IEnumerable<JObject> rows = data is JArray array ? array.Children<JObject>() : data["docs"] is JArray docs ? docs.Children<JObject>() : new[] { (JObject)data };
            return new SEJobResp { error = Index(userId, datasourceId, rows.ToList()) };
        }

        private static JToken Value(string text)
        {
            return long.TryParse(text, out long n) ? new JValue(n) : double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? new JValue(d) : new JValue(text);
        }

        /// <summary>Adds the rows as documents of the data source (CONTENTID ds-n, SourceId, ClientId) and counts them in its pushCounter.</summary>
        private static Error Index(int userId, int datasourceId, List<JObject> rows)
        {
            JObject ds = SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault();
            if (!SeaStore.CanUse(userId, ds))
            {
                return SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found");
            }
            lock (Store.Sync)
            {
                int counter = SeaStore.Int(ds, "pushCounter");
                foreach (JObject row in rows)
                {
                    row["CONTENTID"] = $"ds{datasourceId}-{++counter}";
                    row["SourceId"] = datasourceId;
                    row["ClientId"] = SeaStore.Int(ds, "clientId");
                    Store.Table(IndexServer.Table).Add(row);
                }
                ds["pushCounter"] = counter;
            }
            return new Error { errLogMessage = rows.Count.ToString() };
        }
    }
}
