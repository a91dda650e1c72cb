// Stand-in for the index server: answers search requests from the store's `documents` table (one row per indexed item).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace CommServe
{
    /// <summary>
    /// Search turns the request object into JSON (enums by name, nulls left out), keeps the
    /// `documents` rows that pass Matches and collapses them under Store.Sync, then sorts them,
    /// pages them by resultOffset and pageSize, and computes the facet statistics over all hits
    /// rather than over the page alone. A missing or zero pageSize gives every row from the offset
    /// on. Matches asks that the keyword and rawQuery terms pass, that each group in commonFilter,
    /// fileFilter and emailFilter passes, that at least one galaxy group passes when any are given,
    /// and, in Desktop mode with a user name, that OWNER equals that user. ValueMatches compares a
    /// field's text case-insensitively. Patterns with * or ? match as wildcards, "[low TO high]"
    /// matches as a range, and two values that both parse as numbers are compared as numbers.
    /// Delete and Document use the same rows and field lookup as Search.
    /// </summary>
    public class IndexSearchResult
    {
        public List<JObject> Hits = new List<JObject>();
        public List<JObject> Page = new List<JObject>();
        public JArray StatsResult = new JArray();
    }

    public static partial class IndexServer
    {
        public const string Table = "documents";
        private static readonly string[] SizeFields = { "SIZEINKB" };

        private static readonly JsonSerializer Writer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() }
        });

        private static readonly JsonSerializer Reader = CreateReader();

        private static JsonSerializer CreateReader()
        {
            JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            serializer.Error += (sender, e) => { e.ErrorContext.Handled = true; };
            return serializer;
        }

        /// <summary>The request as JSON, enums by name.</summary>
        public static JObject ToJson(object request)
        {
            return request == null ? new JObject() : JObject.FromObject(request, Writer);
        }

        /// <summary>A message object from JSON, leaving out what the message type does not hold.</summary>
        public static T ToMessage<T>(JToken json)
        {
            return json.ToObject<T>(Reader);
        }

        public static IndexSearchResult Search(object request)
        {
            JObject req = ToJson(request);
            IndexSearchResult result = new IndexSearchResult();
            lock (Store.Sync)
            {
                result.Hits = Collapse(req, Store.Table(Table).Where(row => Matches(req, row)).ToList());
            }
            List<JObject> sorted = Sort(req, result.Hits);
            JToken info = req["searchProcessingInfo"];
            int offset = Math.Max(0, (int?)info?["resultOffset"] ?? 0);
            int pageSize = (int?)info?["pageSize"] ?? 0;
            IEnumerable<JObject> page = sorted.Skip(offset);
            result.Page = (pageSize > 0 ? page.Take(pageSize) : page).ToList();
            result.StatsResult = Statistics(req, result.Hits);
            return result;
        }

        /// <summary>Removes the matching rows; returns them.</summary>
        public static List<JObject> Delete(object request)
        {
            JObject req = ToJson(request);
            lock (Store.Sync)
            {
                List<JObject> rows = Store.Table(Table);
                List<JObject> hits = rows.Where(row => Matches(req, row)).ToList();
                rows.RemoveAll(row => hits.Contains(row));
                return hits;
            }
        }

        public static JObject Document(string contentId)
        {
            lock (Store.Sync)
            {
                return Store.Table(Table).FirstOrDefault(row => string.Equals(Text(Field(row, "CONTENTID")), contentId, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>Distinct words of the given field (or of every text field) that begin with the prefix.</summary>
        public static List<string> Terms(string prefix, string field, bool findAny, Func<JObject, bool> scope)
        {
            prefix = (prefix ?? string.Empty).Trim().ToLowerInvariant();
            List<JObject> rows = Store.Rows(Table).Where(row => scope == null || scope(row)).ToList();
            IEnumerable<string> values = rows.SelectMany(row => string.IsNullOrEmpty(field)
                ? row.Properties().Where(p => p.Value.Type == JTokenType.String).Select(p => (string)p.Value)
                : Values(Field(row, field)));
            return values.SelectMany(v => Regex.Split(v.ToLowerInvariant(), @"[^\p{L}\p{N}_]+"))
                .Where(w => w.Length > 0 && (findAny ? w.Contains(prefix) : w.StartsWith(prefix, StringComparison.Ordinal)))
                .Distinct().OrderBy(w => w, StringComparer.Ordinal).ToList();
        }

        public static long SizeInKB(JObject row)
        {
            return SizeFields.Select(f => Number(Field(row, f))).Where(n => n.HasValue).Select(n => (long)n.Value).FirstOrDefault();
        }

        public static bool Matches(JObject req, JObject row)
        {
            JToken adv = req["advSearchGrp"];
            if (!KeywordMatches(adv?["cvSearchKeyword"], row) || !KeywordMatches(new JObject { ["keyword"] = adv?["rawQuery"] }, row))
            {
                return false;
            }
            foreach (string groupList in new[] { "commonFilter", "fileFilter", "emailFilter" })
            {
                foreach (JToken group in adv?[groupList]?.Children() ?? Enumerable.Empty<JToken>())
                {
                    if (!GroupMatches(group, row))
                    {
                        return false;
                    }
                }
            }
            JToken galaxy = adv?["galaxyFilter"];
            if (galaxy != null && galaxy.HasValues && !galaxy.Children().Any(g => GalaxyMatches(g, row)))
            {
                return false;
            }
            return OwnerMatches(req, row);
        }

        /// <summary>An end user (desktop mode) sees only the items he owns.</summary>
        private static bool OwnerMatches(JObject req, JObject row)
        {
            string user = (string)req["userInformation"]?["userName"];
            if ((string)req["mode"] != "Desktop" || string.IsNullOrEmpty(user))
            {
                return true;
            }
            return string.Equals(Text(Field(row, "OWNER")), user, StringComparison.OrdinalIgnoreCase);
        }

        private static bool GalaxyMatches(JToken group, JObject row)
        {
            List<string> apps = group["appIdList"]?.Values<string>().ToList() ?? new List<string>();
            List<string> clients = group["clients"]?.Select(c => (string)c["clientId"]).Where(c => c != null).ToList() ?? new List<string>();
            return (apps.Count == 0 || apps.Any(a => ValueMatches(Field(row, "APPID"), a)))
                && (clients.Count == 0 || clients.Any(c => ValueMatches(Field(row, "CLIENTID"), c)));
        }

        private static bool GroupMatches(JToken group, JObject row)
        {
            IEnumerable<JToken> filters = new[] { group["filter"] }.Concat(group["filters"]?.Children() ?? Enumerable.Empty<JToken>());
            return filters.Where(f => f != null && f.Type == JTokenType.Object).All(f => FilterMatches(f, row));
        }

        private static bool FilterMatches(JToken filter, JObject row)
        {
            List<JToken> fields = filter["filters"]?.Children().ToList() ?? new List<JToken>();
            if (fields.Count == 0)
            {
                return true;
            }
            string op = ((string)filter["interFilterOP"] ?? string.Empty).ToUpperInvariant();
            if (op.Contains("NOT"))
            {
                return !fields.Any(f => FieldMatches(f, row));
            }
            return op.Contains("OR") ? fields.Any(f => FieldMatches(f, row)) : fields.All(f => FieldMatches(f, row));
        }

        private static bool FieldMatches(JToken fieldValue, JObject row)
        {
            JToken value = Field(row, (string)fieldValue["field"]);
            JToken fieldValues = fieldValue["fieldValues"];
            List<string> values = fieldValues?["values"]?.Values<string>().Where(v => v != null).ToList() ?? new List<string>();
            if (values.Count == 0)
            {
                return true;
            }
            if ((bool?)fieldValues["isRange"] == true || IsRangeField(fieldValue))
            {
                return InRange(value, values[0], values.Count > 1 ? values[1] : "*");
            }
            string op = ((string)fieldValue["intraFieldOp"] ?? string.Empty).ToUpperInvariant();
            if (op.Contains("NOT"))
            {
                return !values.Any(v => ValueMatches(value, v));
            }
            return values.Any(v => ValueMatches(value, v));
        }

        /// <summary>Keywords match any text field; a "FIELD:value" term matches that field only.</summary>
        private static bool KeywordMatches(JToken keyword, JObject row)
        {
            string text = (string)keyword?["keyword"];
            List<string> terms = Regex.Matches(text ?? string.Empty, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).Where(t => t.Length > 0 && t != "*").ToList();
            if (terms.Count == 0)
            {
                return true;
            }
            bool any = ((string)keyword["keywordIntraOperator"] ?? string.Empty).ToUpperInvariant().Contains("OR");
            Func<string, bool> termMatches = term =>
            {
                int colon = term.IndexOf(':');
                if (colon > 0 && Field(row, term.Substring(0, colon)) != null)
                {
                    return ValueMatches(Field(row, term.Substring(0, colon)), term.Substring(colon + 1));
                }
                if (colon > 0 && term.Substring(colon + 1) == "*")
                {
                    return false;
                }
                string pattern = term.Contains('*') || term.Contains('?') ? term : "*" + term + "*";
                return row.Properties().Any(p => p.Value.Type == JTokenType.String && ValueMatches(p.Value, pattern));
            };
            return any ? terms.Any(termMatches) : terms.All(termMatches);
        }

        public static bool ValueMatches(JToken value, string wanted)
        {
            if (value is JArray array)
            {
                return array.Any(v => ValueMatches(v, wanted));
            }
            string text = Text(value);
            if (wanted == "*")
            {
                return !string.IsNullOrEmpty(text);
            }
            if (text == null)
            {
                return false;
            }
            Match range = Regex.Match(wanted, @"^\[(.*) TO (.*)\]$", RegexOptions.IgnoreCase);
            if (range.Success)
            {
                return InRange(value, range.Groups[1].Value.Trim(), range.Groups[2].Value.Trim());
            }
            if (wanted.Contains('*') || wanted.Contains('?'))
            {
                string pattern = "^" + Regex.Escape(wanted).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            double? a = Number(value), b = Number(wanted);
            if (a.HasValue && b.HasValue)
            {
                return a.Value == b.Value;
            }
            return string.Equals(text, wanted, StringComparison.OrdinalIgnoreCase);
        }

        private static bool InRange(JToken value, string low, string high)
        {
            if (Text(value) == null)
            {
                return false;
            }
            low = SolrDate(low);
            high = SolrDate(high);
            return (string.IsNullOrEmpty(low) || low == "*" || Compare(value, low) >= 0)
                && (string.IsNullOrEmpty(high) || high == "*" || Compare(value, high) <= 0);
        }

        private static int Compare(JToken value, string other)
        {
            double? a = Number(value), b = Number(other);
            if (a.HasValue && b.HasValue)
            {
                return a.Value.CompareTo(b.Value);
            }
            return string.Compare(Text(value), other, StringComparison.OrdinalIgnoreCase);
        }

        private static List<JObject> Sort(JObject req, List<JObject> hits)
        {
            JToken sorts = req["searchProcessingInfo"]?["sortParams"];
            if (sorts == null || !sorts.HasValues)
            {
                return hits;
            }
            IOrderedEnumerable<JObject> ordered = null;
            foreach (JToken sort in sorts.Children())
            {
                string field = (string)sort["sortField"];
                bool desc = ((string)sort["sortDirection"] ?? string.Empty).ToUpperInvariant().StartsWith("DESC");
                IComparer<JObject> comparer = Comparer<JObject>.Create((x, y) => CompareFields(Field(x, field), Field(y, field)));
                ordered = ordered == null
                    ? (desc ? hits.OrderByDescending(h => h, comparer) : hits.OrderBy(h => h, comparer))
                    : (desc ? ordered.ThenByDescending(h => h, comparer) : ordered.ThenBy(h => h, comparer));
            }
            return ordered.ToList();
        }

        private static int CompareFields(JToken x, JToken y)
        {
            if (Text(x) == null || Text(y) == null)
            {
                return (Text(x) == null ? 0 : 1) - (Text(y) == null ? 0 : 1);
            }
            return Compare(x, Text(y));
        }

        /// <summary>Statistics of the stats field over all hits, and per value of each group field (the facets).</summary>
        private static JArray Statistics(JObject req, List<JObject> hits)
        {
            JArray result = new JArray();
            foreach (JToken statsInfo in req["facetRequests"]?["statsRequest"]?.Children() ?? Enumerable.Empty<JToken>())
            {
                string statsField = (string)statsInfo["statsField"];
                JObject info = new JObject { ["statsField"] = statsField, ["statistics"] = Stats(hits, statsField) };
                JArray groups = new JArray();
                foreach (JToken group in statsInfo["statsGroup"]?.Children() ?? Enumerable.Empty<JToken>())
                {
                    string groupName = (string)group["groupName"];
                    int offset = (int?)group["offset"] ?? 0;
                    int count = (int?)group["count"] ?? 0;
                    IEnumerable<JObject> items = hits.SelectMany(h => Values(Field(h, groupName)).Select(v => new { v, h }))
                        .GroupBy(x => x.v, x => x.h)
                        .Select(g => new JObject { ["groupItemName"] = g.Key, ["statistics"] = Stats(g.ToList(), statsField) })
                        .OrderByDescending(g => (long)g["statistics"]["count"]).ThenBy(g => (string)g["groupItemName"], StringComparer.Ordinal)
                        .Skip(offset);
                    groups.Add(new JObject
                    {
                        ["groupName"] = groupName,
                        ["offset"] = offset,
                        ["count"] = count,
                        ["groupItem"] = new JArray(count > 0 ? items.Take(count) : items)
                    });
                }
                info["statsGroup"] = groups;
                result.Add(info);
            }
            return result;
        }

        private static JObject Stats(List<JObject> rows, string field)
        {
            List<double> numbers = string.IsNullOrEmpty(field) ? new List<double>()
                : rows.Select(r => Number(Field(r, field))).Where(n => n.HasValue).Select(n => n.Value).ToList();
            JObject stats = new JObject { ["count"] = (long)rows.Count, ["sum"] = numbers.Sum() };
            if (numbers.Count > 0)
            {
                stats["min"] = numbers.Min();
                stats["max"] = numbers.Max();
                stats["mean"] = numbers.Average();
            }
            return stats;
        }

        public static JToken Field(JObject row, string name)
        {
            if (row == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            return row.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<string> Values(JToken value)
        {
            if (value is JArray array)
            {
                return array.Select(Text).Where(t => t != null);
            }
            string text = Text(value);
            return text == null ? Enumerable.Empty<string>() : new[] { text };
        }

        public static string Text(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null || value is JContainer)
            {
                return null;
            }
            if (value.Type == JTokenType.Date)
            {
                return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
            }
            return value.Type == JTokenType.Boolean ? ((bool)value ? "true" : "false") : Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
        }

        private static double? Number(JToken value)
        {
            return Number(Text(value));
        }

        private static double? Number(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : (double?)null;
        }
    }
}
