// Stand-in for the data-cube index engine (Solr): answers Solr query parameters (q, fq, start, rows, fl, sort, facet fields, json.facet) from documents rows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CommServe
{
    public static partial class DataCube
    {
        /// <summary>The query parameters the engine reads, in a search of one data source or of several.</summary>
        public static readonly string[] SearchParams = { "q", "fq", "start", "rows", "fl", "sort", "facet", "facet.field", "facet.mincount", "json.facet" };

        /// <summary>The pairs of a URL query string ("a=1&b=2", with or without the leading '?').</summary>
        public static List<KeyValuePair<string, string>> ParseQuery(string queryString)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            foreach (string part in (queryString ?? string.Empty).TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = HttpUtility.UrlDecode(eq < 0 ? part : part.Substring(0, eq));
                pairs.Add(new KeyValuePair<string, string>(key, eq < 0 ? string.Empty : HttpUtility.UrlDecode(part.Substring(eq + 1))));
            }
            return pairs;
        }

        public static string Get(List<KeyValuePair<string, string>> prms, string key, string fallback = null)
        {
            return prms.Where(p => p.Key == key).Select(p => p.Value).LastOrDefault() ?? fallback;
        }

        /// <summary>The rows that q and every fq (but those tagged with one of excludeTags) match.</summary>
        public static List<JObject> Match(IEnumerable<JObject> rows, List<KeyValuePair<string, string>> prms, ICollection<string> excludeTags = null)
        {
            string q = Get(prms, "q", "*:*");
            List<string> filters = prms.Where(p => p.Key == "fq" && (excludeTags == null || !excludeTags.Contains(Tag(p.Value)))).Select(p => p.Value).ToList();
            return rows.Where(row => Matches(q, row) && filters.All(f => Matches(f, row))).ToList();
        }

        /// <summary>A Solr select: the matching rows, paged, sorted and limited to fl, with their facets.</summary>
        public static JObject Select(IEnumerable<JObject> rows, List<KeyValuePair<string, string>> prms)
        {
            List<JObject> all = rows.ToList();
            List<JObject> hits = Match(all, prms);
            int start = int.TryParse(Get(prms, "start"), out int s) ? Math.Max(0, s) : 0;
            int count = int.TryParse(Get(prms, "rows"), out int r) ? r : 10;
            List<string> fl = (Get(prms, "fl") ?? "*").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            JObject echo = new JObject();
            foreach (IGrouping<string, KeyValuePair<string, string>> g in prms.GroupBy(p => p.Key))
            {
                echo[g.Key] = g.Count() == 1 ? (JToken)g.First().Value : new JArray(g.Select(p => p.Value));
            }
            // QTime and status are fixed at 0 in this stub, while Solr reports the real elapsed
            // milliseconds in QTime and a nonzero status when a request fails.
            JObject result = new JObject
            {
                ["responseHeader"] = new JObject { ["status"] = 0, ["QTime"] = 0, ["params"] = echo },
                ["response"] = new JObject
                {
                    ["numFound"] = hits.Count,
                    ["start"] = start,
                    ["docs"] = new JArray(Sort(hits, Get(prms, "sort")).Skip(start).Take(Math.Max(0, count)).Select(d => Fields(d, fl)))
                }
            };
            if (Get(prms, "facet") == "true")
            {
                int mincount = int.TryParse(Get(prms, "facet.mincount"), out int m) ? m : 1;
                JObject fields = new JObject();
                foreach (string field in prms.Where(p => p.Key == "facet.field").Select(p => p.Value))
                {
                    // No facet.limit, facet.sort or facet.offset is read, so every value is
                    // listed, while Solr cuts each facet field to 100 values by default.
                    fields[field] = new JArray(Values(hits, field).GroupBy(v => v).Where(v => v.Count() >= mincount)
                        .OrderByDescending(v => v.Count()).ThenBy(v => v.Key, StringComparer.Ordinal).SelectMany(v => new JToken[] { v.Key, v.Count() }));
                }
                // facet_queries is always empty and facet.query is never read. Solr also returns
                // facet_ranges, facet_intervals and facet_heatmaps sections, which this stub
                // leaves out.
                result["facet_counts"] = new JObject { ["facet_queries"] = new JObject(), ["facet_fields"] = fields };
            }
            string jsonFacet = Get(prms, "json.facet");
            if (!string.IsNullOrWhiteSpace(jsonFacet))
            {
                // Solr takes relaxed JSON: bare words as values are quoted before parsing.
                jsonFacet = Regex.Replace(jsonFacet, @"(?<=[:{,]\s*)(?!(?:true|false|null)\s*[,}])([A-Za-z_][\w.]*)(?=\s*[,}])", "\"$1\"");
                JObject facets = Facets(hits, JObject.Parse(jsonFacet), all, prms);
                facets.AddFirst(new JProperty("count", hits.Count));
                result["facets"] = facets;
            }
            return result;
        }

        private static JObject Fields(JObject doc, List<string> fl)
        {
            if (fl.Contains("*"))
            {
                return (JObject)doc.DeepClone();
            }
            // fl names match case-insensitively here, while Solr field names are case-sensitive.
            // Pseudo-fields such as score, or functions in fl, give nothing in this stub.
            return new JObject(doc.Properties().Where(p => fl.Any(f => string.Equals(f, p.Name, StringComparison.OrdinalIgnoreCase))).Select(p => new JProperty(p.Name, p.Value.DeepClone())));
        }

        private static IEnumerable<JObject> Sort(List<JObject> hits, string sort)
        {
            IOrderedEnumerable<JObject> ordered = null;
            foreach (string clause in (sort ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = clause.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bool desc = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<JObject, JObject, int> cmp = (a, b) => CompareValues(First(a, parts[0]), First(b, parts[0]));
                IComparer<JObject> comparer = Comparer<JObject>.Create((a, b) => cmp(a, b));
                ordered = ordered == null ? (desc ? hits.OrderByDescending(h => h, comparer) : hits.OrderBy(h => h, comparer))
                    : (desc ? ordered.ThenByDescending(h => h, comparer) : ordered.ThenBy(h => h, comparer));
            }
            // With no sort the rows keep store order and no relevance score is computed, unlike
            // Solr, which sorts by score desc by default.
            return ordered ?? (IEnumerable<JObject>)hits;
        }

        // Facets of the JSON facet API: statistics ("min(f)", "max(f)", "sum(f)", "avg(f)", "unique(f)") and terms or range buckets.
        private static JObject Facets(List<JObject> hits, JObject request, List<JObject> all, List<KeyValuePair<string, string>> prms)
        {
            JObject result = new JObject();
            foreach (JProperty facet in request.Properties())
            {
                if (facet.Value.Type == JTokenType.String)
                {
                    result[facet.Name] = Statistic(hits, (string)facet.Value);
                    continue;
                }
                JObject def = (JObject)facet.Value;
                List<JObject> domain = hits;
                List<string> exclude = def["domain"]?["excludeTags"]?.Values<string>().ToList();
                if (exclude != null && exclude.Count > 0)
                {
                    domain = Match(all, prms, exclude);
                }
                string field = (string)def["field"];
                int mincount = (int?)def["mincount"] ?? ((string)def["type"] == "range" ? 0 : 1);
                int limit = (int?)def["limit"] ?? 10;
                JObject sub = def["facet"] as JObject;
                List<Tuple<JToken, List<JObject>>> buckets = (string)def["type"] == "range" ? Ranges(domain, field, def) : Terms(domain, field, def);
                List<Tuple<JToken, List<JObject>>> kept = buckets.Where(b => b.Item2.Count >= mincount).ToList();
                JArray list = new JArray();
                foreach (Tuple<JToken, List<JObject>> bucket in (limit >= 0 && (string)def["type"] != "range" ? kept.Take(limit) : kept))
                {
                    JObject item = new JObject { ["val"] = bucket.Item1, ["count"] = bucket.Item2.Count };
                    if (sub != null)
                    {
                        item.Merge(Facets(bucket.Item2, sub, bucket.Item2, new List<KeyValuePair<string, string>>()));
                    }
                    list.Add(item);
                }
                JObject value = new JObject { ["buckets"] = list };
                if ((bool?)def["numBuckets"] == true)
                {
                    value["numBuckets"] = kept.Count;
                }
                result[facet.Name] = value;
            }
            return result;
        }

        private static List<Tuple<JToken, List<JObject>>> Terms(List<JObject> rows, string field, JObject def)
        {
            IEnumerable<IGrouping<string, JObject>> groups = rows.SelectMany(r => Values(new[] { r }, field).Distinct().Select(v => new { v, r })).GroupBy(x => x.v, x => x.r);
            string sort = (string)def["sort"] ?? "count desc";
            groups = sort.StartsWith("index") ? (sort.EndsWith("desc") ? groups.OrderByDescending(g => g.Key, StringComparer.Ordinal) : groups.OrderBy(g => g.Key, StringComparer.Ordinal))
                : groups.OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal);
            return groups.Select(g => Tuple.Create((JToken)g.Key, g.ToList())).ToList();
        }

        /// <summary>Buckets [low, low + gap) from start to end; the last one also holds end when include names "edge" or "upper".</summary>
        private static List<Tuple<JToken, List<JObject>>> Ranges(List<JObject> rows, string field, JObject def)
        {
            List<Tuple<JToken, List<JObject>>> buckets = new List<Tuple<JToken, List<JObject>>>();
            string include = ((string)def["include"] ?? "lower").ToLowerInvariant();
            DateTime? startDate = Date(def["start"]);
            Match gap = Regex.Match((string)def["gap"] ?? string.Empty, @"^\+?(\d+)(YEAR|MONTH|DAY|HOUR|MINUTE|SECOND)S?$", RegexOptions.IgnoreCase);
            if (startDate.HasValue && gap.Success)
            {
                DateTime end = Date(def["end"]) ?? startDate.Value;
                int n = int.Parse(gap.Groups[1].Value);
                Func<DateTime, DateTime> step = d => Add(d, gap.Groups[2].Value.ToUpperInvariant(), n);
                for (DateTime low = startDate.Value; low < end || (low == end && buckets.Count == 0); low = step(low))
                {
                    DateTime high = step(low);
                    bool last = high >= end;
                    buckets.Add(Tuple.Create((JToken)Iso(low), rows.Where(r => Dates(r, field).Any(d => d >= low && (d < high || (last && d == end && (include.Contains("edge") || include.Contains("upper")))))).ToList()));
                }
                return buckets;
            }
            double? start = Number(def["start"]), stop = Number(def["end"]), width = Number(def["gap"]);
            for (double low = start ?? 0; width > 0 && low < (stop ?? 0); low += width.Value)
            {
                double high = low + width.Value;
                bool last = high >= stop;
                buckets.Add(Tuple.Create((JToken)low, rows.Where(r => Numbers(r, field).Any(d => d >= low && (d < high || (last && d == stop && (include.Contains("edge") || include.Contains("upper")))))).ToList()));
            }
            return buckets;
        }

        internal static DateTime Add(DateTime d, string unit, int n)
        {
            switch (unit)
            {
                case "YEAR": return d.AddYears(n);
                case "MONTH": return d.AddMonths(n);
                case "DAY": return d.AddDays(n);
                case "HOUR": return d.AddHours(n);
                case "MINUTE": return d.AddMinutes(n);
                default: return d.AddSeconds(n);
            }
        }

        private static JToken Statistic(List<JObject> rows, string function)
        {
            if (function.Trim() == "count")
            {
                return rows.Count;
            }
            // Only a function of one bare field is understood. Nested functions such as
            // sum(mul(a,b)) give null here, while Solr evaluates them.
            Match m = Regex.Match(function, @"^\s*(\w+)\((\w+)\)\s*$");
            if (!m.Success)
            {
                return null;
            }
            string field = m.Groups[2].Value;
            List<DateTime> dates = rows.SelectMany(r => Dates(r, field)).ToList();
            List<double> numbers = rows.SelectMany(r => Numbers(r, field)).ToList();
            bool isDate = dates.Count > 0 && numbers.Count == 0;
            switch (m.Groups[1].Value.ToLowerInvariant())
            {
                case "unique":
                case "hll":
                    return Values(rows, field).Distinct().Count();
                case "min":
                    return isDate ? (JToken)Iso(dates.Min()) : numbers.Count > 0 ? (JToken)numbers.Min() : null;
                case "max":
                    return isDate ? (JToken)Iso(dates.Max()) : numbers.Count > 0 ? (JToken)numbers.Max() : null;
                case "avg":
                    return numbers.Count > 0 ? numbers.Average() : 0;
                // Any other function name, such as percentile, sumsq or countvals, falls back to a
                // sum here, while Solr computes those or rejects the request.
                default:
                    return numbers.Sum();
            }
        }

        /// <summary>Does a Solr query (boolean clauses, field:value, field:(a OR b), ranges, wildcards, phrases) match the row?</summary>
        public static bool Matches(string query, JObject row)
        {
            // Local parameters such as {!tag=...} or {!parser} are stripped and otherwise ignored,
            // so a query parser Solr would switch to is never applied.
            query = Regex.Replace(query ?? string.Empty, @"^\s*\{![^}]*\}", string.Empty).Trim();
            if (query.Length == 0 || query == "*:*" || query == "*")
            {
                return true;
            }
            List<string> tokens = Tokens(query);
            int pos = 0;
            return Or(tokens, ref pos, row, null);
        }

        private static string Tag(string filter)
        {
            Match m = Regex.Match(filter ?? string.Empty, @"^\s*\{!tag=([^ }]+)");
            return m.Success ? m.Groups[1].Value : null;
        }

        private static List<string> Tokens(string query)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < query.Length)
            {
                char c = query[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '(' || c == ')')
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else
                {
                    int j = i;
                    while (j < query.Length && !char.IsWhiteSpace(query[j]) && query[j] != '(' && query[j] != ')')
                    {
                        char open = query[j];
                        char close = open == '"' ? '"' : open == '[' ? ']' : open == '{' ? '}' : '\0';
                        if (close != '\0')
                        {
                            int k = query.IndexOf(close, j + 1);
                            j = k < 0 ? query.Length : k + 1;
                        }
                        else
                        {
                            j += open == '\\' ? 2 : 1;
                        }
                    }
                    tokens.Add(query.Substring(i, Math.Min(j, query.Length) - i));
                    i = j;
                }
            }
            return tokens;
        }

        private static bool Or(List<string> tokens, ref int pos, JObject row, string field)
        {
            bool result = And(tokens, ref pos, row, field);
            while (pos < tokens.Count && tokens[pos] != ")")
            {
                if (tokens[pos] == "OR" || tokens[pos] == "||")
                {
                    pos++;
                }
                bool next = And(tokens, ref pos, row, field);
                result = result || next;
            }
            return result;
        }

        private static bool And(List<string> tokens, ref int pos, JObject row, string field)
        {
            bool result = Unary(tokens, ref pos, row, field);
            // A "+" clause is ANDed with what comes before it, so "a +b" needs both here. Under
            // Solr's default OR operator, that query needs only b, and a only affects the score.
            while (pos < tokens.Count && (tokens[pos] == "AND" || tokens[pos] == "&&" || tokens[pos].StartsWith("+") || tokens[pos].StartsWith("-") || tokens[pos] == "NOT"))
            {
                if (tokens[pos] == "AND" || tokens[pos] == "&&")
                {
                    pos++;
                }
                bool next = Unary(tokens, ref pos, row, field);
                result = result && next;
            }
            return result;
        }

        private static bool Unary(List<string> tokens, ref int pos, JObject row, string field)
        {
            if (pos >= tokens.Count)
            {
                return true;
            }
            string token = tokens[pos];
            if (token == "NOT")
            {
                pos++;
                return !Unary(tokens, ref pos, row, field);
            }
            if (token.Length > 1 && (token[0] == '-' || token[0] == '+'))
            {
                tokens[pos] = token.Substring(1);
                return token[0] == '-' ? !Unary(tokens, ref pos, row, field) : Unary(tokens, ref pos, row, field);
            }
            pos++;
            if (token == "(")
            {
                bool inner = Or(tokens, ref pos, row, field);
                pos++;
                return inner;
            }
            int colon = FieldColon(token);
            if (colon > 0)
            {
                string name = token.Substring(0, colon);
                string value = token.Substring(colon + 1);
                if (value.Length == 0 && pos < tokens.Count && tokens[pos] == "(")
                {
                    pos++;
                    bool inner = Or(tokens, ref pos, row, name);
                    pos++;
                    return inner;
                }
                return Term(row, name, value);
            }
            return Term(row, field, token);
        }

        private static int FieldColon(string token)
        {
            for (int i = 0; i < token.Length; i++)
            {
                if (token[i] == '\\')
                {
                    i++;
                }
                else if (token[i] == ':')
                {
                    return i;
                }
                else if (token[i] == '"' || token[i] == '[' || token[i] == '{')
                {
                    return -1;
                }
            }
            return -1;
        }

        private static bool Term(JObject row, string field, string value)
        {
            value = value.Replace("\\", string.Empty);
            bool phrase = value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\"");
            value = phrase ? value.Substring(1, value.Length - 2) : value;
            if (field == null || field == "*")
            {
                // A term without a field matches as a substring of any string field, while Solr
                // searches only the default field (df) and matches analysed terms.
                string pattern = phrase || !(value.Contains('*') || value.Contains('?')) ? "*" + value + "*" : value;
                return value == "*" || row.Properties().Any(p => p.Value.Type == JTokenType.String && IndexServer.ValueMatches(p.Value, pattern));
            }
            if (value == "*")
            {
                return IndexServer.Field(row, field) != null;
            }
            return IndexServer.ValueMatches(IndexServer.Field(row, field), value);
        }

        private static JToken First(JObject row, string field)
        {
            JToken value = IndexServer.Field(row, field);
            return value is JArray array ? array.FirstOrDefault() : value;
        }

        private static int CompareValues(JToken a, JToken b)
        {
            string x = IndexServer.Text(a), y = IndexServer.Text(b);
            if (x == null || y == null)
            {
                return (x == null ? 1 : 0) - (y == null ? 1 : 0);
            }
            double? m = Number(a), n = Number(b);
            return m.HasValue && n.HasValue ? m.Value.CompareTo(n.Value) : string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<string> Values(IEnumerable<JObject> rows, string field)
        {
            foreach (JObject row in rows)
            {
                JToken value = IndexServer.Field(row, field);
                foreach (JToken item in value is JArray array ? (IEnumerable<JToken>)array : new[] { value })
                {
                    string text = item?.Type == JTokenType.Date ? Iso((DateTime)item) : IndexServer.Text(item);
                    if (text != null)
                    {
                        yield return text;
                    }
                }
            }
        }

        private static IEnumerable<DateTime> Dates(JObject row, string field)
        {
            return Values(new[] { row }, field).Where(v => !Number(v).HasValue).Select(v => Date(v)).Where(d => d.HasValue).Select(d => d.Value);
        }

        private static IEnumerable<double> Numbers(JObject row, string field)
        {
            return Values(new[] { row }, field).Select(v => Number(v)).Where(n => n.HasValue).Select(n => n.Value);
        }

        private static DateTime? Date(JToken value)
        {
            if (value != null && value.Type == JTokenType.Date)
            {
                return ((DateTime)value).ToUniversalTime();
            }
            string text = value == null ? null : IndexServer.Text(value);
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime d) ? d : (DateTime?)null;
        }

        private static double? Number(JToken value)
        {
            string text = value == null ? null : IndexServer.Text(value);
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : (double?)null;
        }

        private static string Iso(DateTime d)
        {
            return d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }
    }
}
