/*
 * Builds the parts of a faceted search request for the DCube search service and reads its facet
 * results back. The response key map from BuildMinMaxQuery lets ParseFacetResponse return the min,
 * max and distinct count of a field under the keys that AutoCalculateGap and SetDateRange read.
 * GetRangeGap turns those statistics into a bucket gap. PrepareJsonFacetQuery then makes a
 * JSONFacet into either a date range facet or a terms facet. The Build* helpers gather query
 * parameters in a NameValueCollection, and CreateSearchParams flattens them together with the
 * serialized facet. The only state shared between calls is the read-only interval table and the
 * constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using System.IO;
using com.pelvevel.biz.common;
using com.pelvevel.biz.sea;
using ManagementAgent;
using DM2ContentIndexingMsg;

using pelvevel.utils;
using DM2WebDB;
using DM2WebLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DCubeDataContract = com.pelvevel.biz.sea.DCubeDataContract;

namespace GALLANIX.WebServer.Handlers
{
    public class DCubeQueryBuilder : CVWebHandlerBase
    {
        /// <summary>
        /// Candidate gap multipliers for each time unit. AutoCalculateGap tries the units in the
        /// order the dictionary enumerates them, which for entries that are only ever added is the
        /// order written here, finest first. Within a unit it takes the first multiplier that keeps
        /// the bucket count at or below DEFAULT_MAX_INTERVAL. A multiplier of 0 must never appear,
        /// because List.Find returning 0 is read as no match.
        /// </summary>
        static Dictionary<string, List<int>> intervalsObj = new Dictionary<string, List<int>>()
        {
          { "second", new List<int> {30} },
          { "minute", new List<int> {1,30 } },
          { "hour", new List<int> {1,12} },
          { "day", new List<int> {1,7} },
          { "month", new List<int> {1,6} },
          { "year" , new List<int> {1} }
        };

        /// <summary>
        /// Upper bound on the bucket count for an automatic gap. It is also the distinct-value
        /// count at or below which no range gap is chosen.
        /// </summary>
        const long DEFAULT_MAX_INTERVAL = 30;
        /// <summary>
        /// Keys of the statistics dictionary shared by BuildMinMaxQuery, ParseFacetResponse,
        /// AutoCalculateGap and SetDateRange. COUNT is also the name of the count field read from
        /// the facet response.
        /// </summary>
        const string MIN = "min";
        const string MAX = "max";
        const string UNIQUE = "unique";
        const string COUNT = "count";
        const string FACET = "facet";
        /// <summary>
        /// Top-level response property that holds the facet results.
        /// </summary>
        const string FACET_RESP = "facets";
        /// <summary>
        /// Field prefixes returned by GetFilterTypeByEntity; each ends in a colon, in field:value
        /// query form.
        /// </summary>
        const string CLIENTID = "ClientId:";
        const string APPLICATIONID = "ApplicationId:";
        const string SOURCEID = "SourceId:";

        /// <summary>
        /// Serialized by Json.NET into one Solr JSON facet definition. The defaults describe a
        /// range facet that returns up to 15 buckets, each with at least one document, sorted by
        /// bucket value, with the bucket total requested and edge inclusion set. Properties marked
        /// NullValueHandling.Ignore are left out of the JSON when they are null.
        /// </summary>
        public class JSONFacet
        {
            public string type { get; set; } = "range";
            [JsonProperty("domain", NullValueHandling = NullValueHandling.Ignore)]
            public JSONFacetDomain domain { get; set; }
            public string field { get; set; }
            [JsonProperty("start", NullValueHandling = NullValueHandling.Ignore)]
            public object start { get; set; }
            [JsonProperty("gap", NullValueHandling = NullValueHandling.Ignore)]
            public object gap { get; set; }
            [JsonProperty("end", NullValueHandling = NullValueHandling.Ignore)]
            public object end { get; set; }
            public bool numBuckets { get; set; } = true;
            public int mincount { get; set; } = 1;
            public int limit { get; set; } = 15;
            [JsonProperty("hardened", NullValueHandling = NullValueHandling.Ignore)]
            public bool hardened { get; set; } = true;
            public string sort { get; set; } = "index asc";
            [JsonProperty("include", NullValueHandling = NullValueHandling.Ignore)]
            public string include { get; set; } = "edge";
            /// <summary>
            /// Extension data is written as extra properties of this same facet object, so each key
            /// becomes a sibling of type and field, such as a nested facet block or a named
            /// aggregation like Min_Size: min(Size). The setters in this class replace the whole
            /// dictionary.
            /// </summary>
            [JsonExtensionData]
            public Dictionary<string, object> flexible { get; set; }
        }

        /// <summary>
        /// Holds named facet definitions under a single jsonFacet property.
        /// </summary>
        public class JSONFacetWrapper
        {
            public Dictionary<string, JSONFacet> jsonFacet { get; set;}
        }

        /// <summary>
        /// Domain change for a facet. Filter queries carrying any listed tag are ignored when Solr
        /// computes this facet, so its buckets still show values that those filters exclude.
        /// </summary>
        public class JSONFacetDomain
        {
            public List<string> excludeTags { get; set; }
        }

        /// <summary>
        /// Maps an entity type name, ignoring case, to its filter prefix. Any type other than
        /// client, subclient and ds, including clientgrp and project, gives null. A null argument
        /// throws from ToLower.
        /// </summary>
        public string GetFilterTypeByEntity(string cvEntityType)
        {
            string filterType = null;
            switch (cvEntityType.ToLower())
            {
                case "client":
                    filterType = CLIENTID;
                    break;
                case "subclient":
                    filterType = APPLICATIONID;
                    break;
                case "ds":
                    filterType = SOURCEID;
                    break;
            }
            return filterType;
        }


        /// <summary>
        /// Returns the integer value of the matching CVEntityType member as a string, for example
        /// the SUBCLIENT value for "subclient". Unknown names give null.
        /// </summary>
        public string GetCvEntityType(string cvApp, string cvEntityType)
        {
            string cvType = null;
            switch (cvEntityType.ToLower())
            {
                case "client":
                    cvType = ((int)CVEntityType.CLIENT).ToString();
                    break;
                case "subclient":
                    cvType = ((int)CVEntityType.SUBCLIENT).ToString();
                    break;
                case "clientgrp":
                    cvType = ((int)CVEntityType.CLIENTGROUP).ToString();
                    break;
                case "project":
                    cvType = ((int)CVEntityType.PROJECT).ToString();
                    break;
                case "ds":
                    cvType = ((int)CVEntityType.DATASOURCE).ToString();
                    break;
            }
            return cvType;
        }

        /// <summary>
        /// Returns (source type, sub type, role name) for an application name. Only exchange fills
        /// all three; fs leaves the sub type null, activate sets only the role, and any other name
        /// gives three nulls. The role string is what GetRangeField compares against.
        /// </summary>
        public Tuple<string, string, string> GetSourceType(string cvApp)
        {
            string sType = null;
            string sSubType = null;
            string role = null;
            switch (cvApp.ToLower())
            {
                case "exchange":
                    sType = CloudSourceType.EXCHANGE_SOURCE.ToString();
                    sSubType = DM2ContentIndexingMsg.CloudSubSourceType.EXCHANGE_INFORMATION_STORE.ToString();
                    role = "Exchange Index";
                    break;
                case "fs":
                    sType = CloudSourceType.FileSystem.ToString();
                    role = "FileSystem Index";
                    break;
                case "activate":
                    role = "Data Analytics";
                    break;
            }
            return Tuple.Create(sType, sSubType, role);
        }

        /// <summary>
        /// Chooses the date field the range query runs on. ci mode uses ExtractedAt. metadata mode
        /// uses IndexTime for the Exchange Index role, matched exactly and case-sensitively, and
        /// timestamp otherwise. Other modes return null, and roleName must not be null in metadata
        /// mode.
        /// </summary>
        public string GetRangeField(string mode, string roleName)
        {
            string queryRangeField = null;
            switch (mode.ToLower())
            {
                case "ci":
                    queryRangeField = "ExtractedAt";
                    break;
                case "metadata":
                    if (roleName.Equals("Exchange Index"))
                    {
                        queryRangeField = "IndexTime";
                    }
                    else
                    {
                        queryRangeField = "timestamp";
                    }
                    break;
            }
            return queryRangeField;
        }

        /// <summary>
        /// Turns the facet into a terms facet over fieldName that returns every bucket, each with a
        /// sum of Size.
        /// </summary>
        public void SetTermsFacet(JSONFacet oJsonFacet, 
            string fieldName)
        {
            string sumFieldName = "Size";
            string tagName = string.Format("tag_{0}", fieldName);

            // Excludes filters tagged tag_<field>, so that selecting a value of this field does
            // not shrink this field's own list of choices.
            oJsonFacet.domain = new JSONFacetDomain();
            oJsonFacet.domain.excludeTags = new List<string>();
            oJsonFacet.domain.excludeTags.Add(tagName);
            oJsonFacet.field = fieldName;
            
            // A limit of -1 asks Solr for all buckets instead of the default 15.
            oJsonFacet.limit = -1;
            // Null removes include from the JSON, since that option belongs to range facets.
            oJsonFacet.include = null;
            oJsonFacet.type = "terms";
            // Replaces any earlier extension data, so aggregations set on the same object by
            // BuildMinMaxQuery do not survive.
            oJsonFacet.flexible = new Dictionary<string, object>();
            oJsonFacet.flexible.Add(FACET, new Dictionary<string, string>
            {
                { $"Sum_{sumFieldName}", $"sum({sumFieldName})" }
            });
        }

        /// <summary>
        /// Configures a range facet that starts at min, ends at max and steps by gap, for example
        /// +12HOUR. It keeps the default range type and edge inclusion, and adds the same tag
        /// exclusion, unlimited buckets and per-bucket Size sum as SetTermsFacet.
        /// </summary>
        public void SetDateRange(JSONFacet oJsonFacet, 
            string fieldName, 
            string gap,
            Dictionary<string, object> rangeValues)
        {
            object minObj = "";
            object maxObj = "";
            string sumFieldName = "Size";

            // A missing min or max leaves null in the out variable, so start or end is then
            // omitted from the JSON. The empty-string initial values never reach the facet.
            rangeValues.TryGetValue(MIN, out minObj);
            oJsonFacet.start = minObj;
            oJsonFacet.gap = gap;
            rangeValues.TryGetValue(MAX, out maxObj);
            oJsonFacet.end = maxObj;
            string tagName = string.Format("tag_{0}", fieldName);

            oJsonFacet.domain = new JSONFacetDomain();
            oJsonFacet.domain.excludeTags = new List<string>();
            oJsonFacet.domain.excludeTags.Add(tagName);
            oJsonFacet.field = fieldName;
            oJsonFacet.limit = -1;
            oJsonFacet.flexible = new Dictionary<string, object>();
            oJsonFacet.flexible.Add(FACET, new Dictionary<string, string>
            {
                { $"Sum_{sumFieldName}", $"sum({sumFieldName})" }
            });
        }

        /// <summary>
        /// Picks a time unit and gap so that a date range yields no more than DEFAULT_MAX_INTERVAL
        /// buckets when possible, returning (unit, gap) such as ("hour", "+12HOUR"). With 30 or
        /// fewer distinct values it returns ("none", null), and PrepareJsonFacetQuery then builds a
        /// terms facet. The catch returns whatever unit and gap were set when the exception was
        /// thrown. For example, a missing unique gives ("none", null), and a min or max that is not
        /// a date gives ("none", "+1YEAR").
        /// </summary>
        private Tuple<string, string> AutoCalculateGap(Dictionary<string, object> rangeValues)
        {
            object minObj = "";
            object maxObj = "";
            object uniqueObj = "";
            object countObj = "";

            string timeGap = null;
            string timeGroup = "none";

            try
            {
                rangeValues.TryGetValue(MIN, out minObj);
                rangeValues.TryGetValue(MAX, out maxObj);
                rangeValues.TryGetValue(UNIQUE, out uniqueObj);
                rangeValues.TryGetValue(COUNT, out countObj);

                long lUnique = Convert.ToInt64(uniqueObj.ToString());
                Convert.ToInt64(countObj.ToString());

                if (lUnique > DEFAULT_MAX_INTERVAL)
                {
                    timeGap = "+1YEAR";
                    List<string> sKeys = new List<string>(intervalsObj.Keys);
                    double diff = 0;
                    int gap = 1;
                    // Best distance found so far between the distinct count and a candidate's
                    // bucket count. Starting at lUnique means a fallback must come closer than
                    // that.
                    long minDiff = lUnique;
                    string fallBackGroup = null;

                    // From is the later bound (max) and To the earlier one (min).
                    DateTime From = Convert.ToDateTime(maxObj);
                    DateTime To = Convert.ToDateTime(minObj);
                    DateTime Unimin = DateTime.MinValue;

                    for (int i = 0; i < sKeys.Count(); i++)
                    {
                        timeGroup = sKeys[i];

                        // Spans are compared in UTC. The absolute values below make the order of
                        // min and max irrelevant for every unit except year, where a negative span
                        // makes Unimin + tSpan throw into the catch.
                        TimeSpan tSpan = From.ToUniversalTime() - To.ToUniversalTime();

                        switch (timeGroup)
                        {
                            case "second":
                                diff = Math.Abs(tSpan.TotalSeconds);
                                break;
                            case "minute":
                                diff = Math.Abs(tSpan.TotalMinutes);
                                break;
                            case "hour":
                                diff = Math.Abs(tSpan.TotalHours);
                                break;
                            case "day":
                                diff = Math.Abs(tSpan.TotalDays);
                                break;
                            case "month":
                                // Months are counted by calendar and ignore days, so the last day
                                // of one month to the first day of the next counts as 1.
                                int fromMonths = ((From.Year * 12) + From.Month);
                                int toMonths = ((To.Year * 12) + To.Month);
                                double monthsApart = fromMonths - toMonths;
                                diff = Math.Abs(monthsApart);
                                break;
                            case "year":
                                // Adds the span to DateTime.MinValue, which is year 1, and counts
                                // completed years. A 400-day span lands in year 2, giving 1.
                                DateTime yearSpan = Unimin + tSpan;
                                double years = yearSpan.Year - 1;
                                
                                diff = Math.Abs(years);
                                break;
                        }

                        // First multiplier that keeps the bucket count within the cap; List.Find
                        // returns 0 when none fits. For example, with min and max ten days apart,
                        // seconds and minutes fail. Hours give 240, and 240/1 is too many, but
                        // ceil(240/12) = 20 fits, so the result is +12HOUR.
                        int count = intervalsObj[timeGroup].Find(time => Math.Ceiling(diff / time) <= DEFAULT_MAX_INTERVAL);

                        if (count != 0)
                        {
                            gap = count;
                            timeGap = $"+{gap}{timeGroup.ToUpper()}";
                            fallBackGroup = timeGroup;
                            break;
                        }

                        // When no multiplier fits this unit, keep the one whose bucket count is
                        // nearest the distinct count, but only if it beats the best of the earlier
                        // units. With 500 distinct values over ten days, 30 minutes gives 480
                        // buckets, 20 away. It is kept until the hour unit fits outright.
                        List<int> fallBackCounts = intervalsObj[timeGroup].FindAll(time => minDiff > Math.Abs(lUnique - Math.Ceiling(diff / time)));

                        if (fallBackCounts != null && fallBackCounts.Count() > 0)
                        {
                            gap = fallBackCounts.OrderBy(time => Math.Abs(lUnique - Math.Ceiling(diff / time))).First();
                            minDiff = (long)Math.Abs(lUnique - Math.Ceiling(diff / gap));

                            timeGap = $"+{gap}{timeGroup.ToUpper()}";
                            fallBackGroup = timeGroup;
                        }
                    }
                    // If no unit fits within the cap, the nearest fallback unit is reported. If
                    // there is no fallback either, timeGroup ends as the last unit tried and
                    // timeGap stays +1YEAR.
                    timeGroup = fallBackGroup ?? timeGroup;
                }
            }
            catch (Exception)
            {
                Logger.Level2("Unable to construct range query");
            }
            return Tuple.Create(timeGroup, timeGap);
        }

        /// <summary>
        /// Maps a named interval to (group name, gap). auto computes both from the statistics. The
        /// fixed names give pairs such as ("weekly", "+7DAYS"), with -ly group names unlike auto's
        /// unit names. Anything else gives ("none", null), which leads PrepareJsonFacetQuery to a
        /// terms facet. A null interval throws.
        /// </summary>
        public Tuple<string, string> GetRangeGap(string interval, Dictionary<string, object> rangeValues)
        {
            Tuple<string, string> timeGroup = null;

            switch (interval.ToLower())
            {
                case "auto":
                    timeGroup = AutoCalculateGap(rangeValues);
                    break;
                case "hourly":
                    timeGroup = Tuple.Create("hourly", "+1HOUR");
                    break;
                case "daily":
                    timeGroup = Tuple.Create("daily", "+1DAY");
                    break;
                case "weekly":
                    timeGroup = Tuple.Create("weekly", "+7DAYS");
                    break;
                case "monthly":
                    timeGroup = Tuple.Create("monthly", "+1MONTH");
                    break;
                case "yearly":
                    timeGroup = Tuple.Create("yearly", "+1YEAR");
                    break;
                default:
                    timeGroup = Tuple.Create("none", (string)null);
                    break;
            }

            return timeGroup;
        }

        /// <summary>
        /// Replaces the facet's extension data with min, max and distinct-count aggregations over
        /// fieldName. It returns a map from the MIN, MAX and UNIQUE keys to the response names, for
        /// example max to Max_IndexTime, so ParseFacetResponse can read them back.
        /// </summary>
        public Dictionary<string, string> BuildMinMaxQuery(JSONFacet oJsonFacet,
            string fieldName)
        {
            Dictionary<string, string> respKeys = new Dictionary<string, string>();
            oJsonFacet.flexible = new Dictionary<string, object>();
            string minStr = $"Min_{fieldName}";
            oJsonFacet.flexible.Add(minStr, $"min({fieldName})");
            respKeys.Add(MIN, minStr);

            string maxStr = $"Max_{fieldName}";
            oJsonFacet.flexible.Add(maxStr, $"max({fieldName})");
            respKeys.Add(MAX, maxStr);

            string uniqueStr = $"CountDistinct_{fieldName}";
            oJsonFacet.flexible.Add(uniqueStr, $"unique({fieldName})");
            respKeys.Add(UNIQUE, uniqueStr);

            return respKeys;
        }

        public void BuildKeywordFilter(NameValueCollection queryParams,string keyword)
        {
            queryParams.Add("q", keyword);
        }

        /// <summary>
        /// Adds shards only when there are two or more, so one shard or none leaves the collection
        /// unchanged. shards.tolerant lets Solr return partial results when a shard fails.
        /// </summary>
        public void BuildShards(NameValueCollection queryParams, List<string> shards)
        {
            if(shards != null && shards.Any() && shards.Count() > 1)
            {
                queryParams.Add("shards", string.Join(",", shards));
                queryParams.Add("shards.tolerant", "true");
            }
        }

        /// <summary>
        /// Adds each filter as a separate fq value after URL-decoding it. A null list throws.
        /// </summary>
        public void BuildFiterQuery(NameValueCollection queryParams, List<string> filterQuery)
        {
            foreach (var filter in filterQuery)
            {
                queryParams.Add("fq", HttpUtility.UrlDecode(filter));
            }
        }

        /// <summary>
        /// Flattens the parameters into name-value pairs, one pair per value, so repeated keys such
        /// as fq stay separate. It then appends wt=json, rows=0 so that no documents come back and
        /// only facets are returned, the serialized facet as json.facet, and useDCubeReq=true.
        /// </summary>
        public List<DCubeDataContract.NameValuePair> CreateSearchParams(NameValueCollection queryParams,
            string jsonFacetStr)
        {
            var parmList = new List<DCubeDataContract.NameValuePair>();

            foreach (var key in queryParams)
            {
                foreach (var value in queryParams.GetValues((string)key))
                {
                    parmList.Add(new DCubeDataContract.NameValuePair()
                    {
                        key = (string)key,
                        value = value
                    });
                }
            }

            parmList.Add(new DCubeDataContract.NameValuePair()
            {
                key = "wt",
                value = "json",
            });

            parmList.Add(new DCubeDataContract.NameValuePair()
            {
                key = "rows",
                value = "0",
            });

            parmList.Add(new DCubeDataContract.NameValuePair()
            {
                key = "json.facet",
                value = jsonFacetStr
            });

            parmList.Add(new DCubeDataContract.NameValuePair()
            {
                key = "useDCubeReq",
                value = "true"
            });

            return parmList;
        }

        /// <summary>
        /// A non-null gap from GetRangeGap gives a date range facet. A null gap, as returned for
        /// few distinct values or an unknown interval, gives a terms facet.
        /// </summary>
        public void PrepareJsonFacetQuery(JSONFacet oJsonFacet,
            string queryFieldName,
            string interval,
            string rangeGap,
            Dictionary<string, object> rangeValues)
        {
            if (rangeGap != null)
            {
                SetDateRange(oJsonFacet,
                    queryFieldName,
                    rangeGap,
                    rangeValues);
            }
            else
            {
                SetTermsFacet(oJsonFacet, queryFieldName);
            }
        }

        /// <summary>
        /// Reads the facets object of a search response. Null or empty input, or a response without
        /// facets, returns null, and invalid JSON throws from JObject.Parse. Each responseKeys
        /// entry copies the named facet value under its logical key, or null when the value is
        /// absent. The facet count is then added under count.
        /// </summary>
        public Dictionary<string, object> ParseFacetResponse(string respString, 
            Dictionary<string, string> responseKeys = null)
        {
            Dictionary<string, object> solrResponse = null;
            if (!string.IsNullOrEmpty(respString))
            {
                JObject resp = JObject.Parse(respString);
                if(resp != null && resp[FACET_RESP] != null)
                {
                    var facetResult = resp[FACET_RESP];

                    solrResponse = new Dictionary<string, object>();

                    if (responseKeys != null)
                    {
                        foreach(var pair in responseKeys)
                        {
                            string key = pair.Key;
                            string value = pair.Value;
                            object oValue = facetResult.Value<object>(value);
                            solrResponse.Add(key, oValue);
                        }
                    }

                    long count = facetResult.Value<long>(COUNT);
                    solrResponse.Add(COUNT, count);
                }
            }
            return solrResponse;
        }

        /// <summary>
        /// Writes the chosen group and gap into the response object of a search result, for example
        /// timeGroup hour and gap +12HOUR; a null tuple writes nulls. The JSON must have a
        /// top-level response object, or the indexer yields null and the assignment throws.
        /// </summary>
        public string ParseSearchRespAndAddGroupingInfo(string searchResp,
            Tuple<string, string> timeGroup)
        {
            JObject oSearchResp = JObject.Parse(searchResp);
            if(oSearchResp != null)
            {
                oSearchResp["response"]["timeGroup"] = timeGroup?.Item1;
                oSearchResp["response"]["gap"] = timeGroup?.Item2;
            }
            return oSearchResp.ToString();
        }
    }
}
