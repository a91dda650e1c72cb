// Stand-in for com.pelvevel.biz.sea.DatasourceHandler's data-source property readers.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>The named properties of the data source (its properties list, else its row's field of that name).</summary>
        public Dictionary<string, string> GetDataSourceProperties(int dataSourceId, List<string> names)
        {
            return names.ToDictionary(n => n, n => GetDataSourceProperty(dataSourceId, n));
        }

        public static string GetPropertyUtil(Dictionary<string, string> properties, string name)
        {
            return properties != null && properties.TryGetValue(name, out string value) ? value : null;
        }

        public string GetDataSourceProperty(int dataSourceId, string name)
        {
            JObject row = CommServe.Store.Rows("datasources").FirstOrDefault(d => (int?)d["datasourceId"] == dataSourceId);
            JToken property = row?["properties"]?.FirstOrDefault(p => string.Equals((string)p["propertyName"], name, StringComparison.OrdinalIgnoreCase))?["propertyValue"];
            return (string)(property ?? row?.GetValue(name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
