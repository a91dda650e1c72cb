// Stand-in for the CommServe's saved-query table: the store's "queries" rows as the query reader's DataTable.
using System;
using System.Data;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmQuery
    {
        /// <summary>The user's queries of the query set (all his queries when no set is named), latest first, paged when startIndex and pageSize are not negative.</summary>
        private static DataTable RecentSearches(string userGuid, string containerGuid, int startIndex, int pageSize, out int totalRows)
        {
            var rows = Store.Rows("queries").Where(q => string.Equals((string)q["userGuid"], userGuid, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(containerGuid) || string.Equals((string)q["containerGuid"], containerGuid, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(q => (DateTime)q["execTime"]).ToList();
            totalRows = rows.Count;
            DataTable table = new DataTable();
            foreach (Columns column in Enum.GetValues(typeof(Columns)))
            {
                table.Columns.Add(column.ToString());
            }
            var page = startIndex >= 0 && pageSize > 0 ? rows.Skip(startIndex).Take(pageSize) : rows;
            foreach (JObject q in page)
            {
                DataRow row = table.Rows.Add();
                row[Columns.QSEARCH_TERMS.ToString()] = (string)q["searchTerms"];
                row[Columns.QUERY_XML.ToString()] = (string)q["queryXml"];
                row[Columns.QUERY_ID.ToString()] = (string)q["queryId"];
                row[Columns.QUERY_TOT_HITS.ToString()] = (long?)q["totalHits"] ?? 0;
                row[Columns.EXEC_TIME.ToString()] = ((DateTime)q["execTime"]).ToString("s");
            }
            return table;
        }
    }
}
