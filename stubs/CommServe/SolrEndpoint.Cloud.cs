// Stand-in for the index server's Solr HTTP interface (/solr/{core}/select and schema/fields), answered from the `documents` table by the data-cube engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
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

        /// <summary>A Solr select over the whole index, answered by the data-cube engine.</summary>
        public static JObject SolrSelect(IQueryCollection query)
        {
            return DataCube.Select(Store.Rows(Table), query.SelectMany(p => p.Value.Select(v => new KeyValuePair<string, string>(p.Key, v))).ToList());
        }

        /// <summary>A range bound; Solr date math (NOW, /DAY, -30DAYS ...) becomes a date as the store writes it.</summary>
        private static string SolrDate(string text)
        {
            if (text == null || !text.StartsWith("NOW", StringComparison.Ordinal))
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
                    time = DataCube.Add(time, unit, amount);
                }
            }
            return time.ToString("s", CultureInfo.InvariantCulture);
        }
    }
}
