// Stand-in for the index server's time and size ranges and its collapsing of item versions (COLLAPSE_FIELD, COLLAPSE_SORT).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CommServe
{
    public static partial class IndexServer
    {
        /// <summary>Time and size fields: their values [low, high] (or [low]) are a range.</summary>
        private static readonly HashSet<string> RangeFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BACKUPTIME", "SIZEINKB", "EMAIL_RECEIVED_TIME", "EXTRACTING_AT"
        };

        private static bool IsRangeField(JToken fieldValue)
        {
            return RangeFields.Contains((string)fieldValue["field"] ?? string.Empty) && !((string)fieldValue["intraFieldOp"] ?? string.Empty).ToUpperInvariant().Contains("NOT");
        }

        /// <summary>The value of a search parameter (searchProcessingInfo.queryParams) of the request.</summary>
        public static string Parameter(JObject req, string name)
        {
            return (string)req["searchProcessingInfo"]?["queryParams"]?.FirstOrDefault(p => (string)p["param"] == name)?["value"];
        }

        /// <summary>One hit per value of the COLLAPSE_FIELD: the first by COLLAPSE_SORT ("FIELD asc|desc").</summary>
        public static List<JObject> Collapse(JObject req, List<JObject> hits)
        {
            string field = Parameter(req, "COLLAPSE_FIELD");
            if (string.IsNullOrEmpty(field))
            {
                return hits;
            }
            string[] sort = (Parameter(req, "COLLAPSE_SORT") ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Comparison<JObject> order = (x, y) => sort.Length == 0 ? 0 : CompareFields(Field(x, sort[0]), Field(y, sort[0])) * (sort.Length > 1 && sort[1].Equals("desc", StringComparison.OrdinalIgnoreCase) ? -1 : 1);
            return hits.GroupBy(h => Text(Field(h, field)) ?? string.Empty)
                .Select(g => g.OrderBy(h => h, Comparer<JObject>.Create(order)).First())
                .ToList();
        }
    }
}
