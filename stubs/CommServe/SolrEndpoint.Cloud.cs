// Stand-in for the index server's Solr HTTP interface (/solr/{core}/select and schema/fields), answered from the `documents` table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis.Core;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace CommServe
{
    public static class SolrEndpoint
    {
        /// <summary>Serves GET /solr/{core}/select and /solr/{core}/schema/fields on the given routes.</summary>
        public static void Map(IEndpointRouteBuilder routes)
        {
            routes.MapGet("/solr/{core}/select", (HttpContext context) => Results.Content(IndexServer.SolrSelect(context.Request.Query).ToString(), "application/json"));
            routes.MapGet("/solr/{core}/schema/fields", () => Results.Content(IndexServer.SolrFields().ToString(), "application/json"));
        }
    }

    public static partial class IndexServer
    {
        public static JObject SolrFields()
        {
            IEnumerable<string> names = Store.Rows(Table).SelectMany(r => r.Properties().Select(p => p.Name)).Distinct().OrderBy(n => n, StringComparer.Ordinal);
            return new JObject { ["fields"] = new JArray(names.Select(n => new JObject { ["name"] = n })) };
        }

        /// <summary>A Solr select: q and fq (Lucene syntax, NOW date math in ranges), start, rows, json.facet terms facets with sum() and count.</summary>
        public static JObject SolrSelect(IQueryCollection query)
        {
            List<Query> queries = new[] { (string)query["q"] ?? "*:*" }.Concat(query["fq"].Select(f => (string)f)).Select(Parse).ToList();
            List<JObject> hits = Store.Rows(Table).Where(r => queries.All(q => Matches(q, r))).ToList();
            int start = int.TryParse(query["start"], out int s) ? s : 0, rows = int.TryParse(query["rows"], out int n) ? n : 10;
            JObject result = new JObject
            {
                ["responseHeader"] = new JObject { ["status"] = 0 },
                ["response"] = new JObject { ["numFound"] = hits.Count, ["start"] = start, ["docs"] = new JArray(hits.Skip(start).Take(rows)) }
            };
            string facets = query["json.facet"];
            if (!string.IsNullOrEmpty(facets))
            {
                JObject answer = new JObject { ["count"] = hits.Count };
                foreach (JProperty facet in JObject.Parse(Regex.Replace(facets, @"(?<=[:{,]\s*)([A-Za-z_][\w.]*)(?=\s*[,}])", "\"$1\"")).Properties())
                {
                    answer[facet.Name] = TermsFacet((JObject)facet.Value, hits);
                }
                result["facets"] = answer;
            }
            return result;
        }

        private static JObject TermsFacet(JObject facet, List<JObject> hits)
        {
            string field = (string)facet["field"];
            string[] sort = ((string)facet["sort"] ?? "count desc").Split(' ');
            IEnumerable<IGrouping<string, JObject>> groups = hits.Where(h => Text(Field(h, field)) != null).GroupBy(h => Text(Field(h, field)));
            groups = sort[0] == "index" ? groups.OrderBy(g => g.Key, StringComparer.Ordinal) : groups.OrderBy(g => g.Count());
            groups = sort.Length > 1 && sort[1] == "desc" ? groups.Reverse() : groups;
            int limit = (int?)facet["limit"] ?? 10;
            List<JObject> buckets = groups.Select(g =>
            {
                JObject bucket = new JObject { ["val"] = Field(g.First(), field).DeepClone(), ["count"] = g.Count() };
                foreach (JProperty stat in (facet["facet"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    Match sum = Regex.Match((string)stat.Value, @"^sum\((\w+)\)$");
                    bucket[stat.Name] = sum.Success ? g.Sum(h => Number(Field(h, sum.Groups[1].Value)) ?? 0) : g.Count();
                }
                return bucket;
            }).ToList();
            JObject answer = new JObject { ["buckets"] = new JArray(limit < 0 ? buckets : buckets.Take(limit)) };
            if ((bool?)facet["numBuckets"] == true)
            {
                answer["numBuckets"] = buckets.Count;
            }
            return answer;
        }

        private static Query Parse(string q)
        {
            QueryParser parser = new QueryParser(LuceneVersion.LUCENE_48, "_text_", new KeywordAnalyzer()) { AllowLeadingWildcard = true, LowercaseExpandedTerms = false };
            return parser.Parse(q);
        }

        private static bool Matches(Query query, JObject row)
        {
            switch (query)
            {
                case BooleanQuery boolean:
                    bool anyMust = boolean.Clauses.Any(c => c.Occur == Occur.MUST);
                    List<BooleanClause> should = boolean.Clauses.Where(c => c.Occur == Occur.SHOULD).ToList();
                    return boolean.Clauses.All(c => c.Occur != Occur.MUST || Matches(c.Query, row))
                        && boolean.Clauses.All(c => c.Occur != Occur.MUST_NOT || !Matches(c.Query, row))
                        && (anyMust || should.Count == 0 || should.Any(c => Matches(c.Query, row)));
                case TermQuery term:
                    return ValueMatches(Field(row, term.Term.Field), term.Term.Text);
                case WildcardQuery wildcard:
                    return ValueMatches(Field(row, wildcard.Field), wildcard.Term.Text);
                case PrefixQuery prefix:
                    return ValueMatches(Field(row, prefix.Field), prefix.Prefix.Text + "*");
                case TermRangeQuery range:
                    return InRange(Field(row, range.Field), Bound(range.LowerTerm), Bound(range.UpperTerm));
                case MatchAllDocsQuery _:
                    return true;
                default:
                    throw new NotSupportedException("Query [" + query + "] is not supported");
            }
        }

        /// <summary>A range bound; Solr date math (NOW, /DAY, -30DAYS ...) becomes a date as the store writes it.</summary>
        private static string Bound(BytesRef term)
        {
            string text = term?.Utf8ToString() ?? "*";
            if (!text.StartsWith("NOW", StringComparison.Ordinal))
            {
                return text;
            }
            DateTime time = DateTime.UtcNow;
            foreach (Match op in Regex.Matches(text.Substring(3), @"([-+/])(\d*)([A-Z]+?)S?(?=[-+/]|$)"))
            {
                int amount = op.Groups[1].Value == "-" ? -int.Parse(op.Groups[2].Value) : op.Groups[2].Value.Length > 0 ? int.Parse(op.Groups[2].Value) : 0;
                string unit = op.Groups[3].Value;
                if (op.Groups[1].Value == "/")
                {
                    time = unit == "YEAR" ? new DateTime(time.Year, 1, 1) : unit == "MONTH" ? new DateTime(time.Year, time.Month, 1) : unit == "DAY" ? time.Date : unit == "HOUR" ? time.Date.AddHours(time.Hour) : time;
                }
                else
                {
                    time = unit == "YEAR" ? time.AddYears(amount) : unit == "MONTH" ? time.AddMonths(amount) : unit == "DAY" ? time.AddDays(amount) : unit == "HOUR" ? time.AddHours(amount) : unit == "MINUTE" ? time.AddMinutes(amount) : time.AddSeconds(amount);
                }
            }
            return time.ToString("s", CultureInfo.InvariantCulture);
        }
    }
}
