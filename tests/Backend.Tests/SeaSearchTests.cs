/*
 * Integration tests that drive the search endpoints under /SeaMessagesHandler/ through the shared
 * HostFixture and check the engine answers against the seeded data. Query builds the searchParams
 * JSON body. Get and Post prefix the handler path and send the admin token unless told otherwise.
 * Answer unwraps the engine answer from the Response string, and Ids turns it into a sorted list
 * of CONTENTID values so assertions don't depend on result order. Error cases either read a status
 * field from the JSON body or, where the endpoint fails at the HTTP level, call host directly and
 * check the HTTP status.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// xUnit runs every test class in the "host" collection against one shared HostFixture and does
    /// not run them in parallel with each other.
    /// </summary>
    [Collection("host")]
    public class SeaSearchTests
    {
        /// <summary>
        /// Get and Post prepend this prefix; tests that call host directly prepend it themselves.
        /// </summary>
        private const string Handler = "/SeaMessagesHandler/";
        /// <summary>
        /// Passed in place of HostFixture.AdminToken to check that a user without the needed access
        /// is refused.
        /// </summary>
        private const string JdoeToken = "QSDK jdoe-token";
        /// <summary>
        /// The TagIds value the search in SEA_5 filters on, so that test relies on tag id 5001
        /// being stored under this value.
        /// </summary>
        private const string ConfidentialTag = "5001aaaa-0000-0000-0000-000000005001";
        private readonly HostFixture host;

        public SeaSearchTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Each tuple becomes one key/value object, in argument order: Query(("q",
        /// "Employee:Carol")) gives {"searchParams":[{"key":"q","value":"Employee:Carol"}]}, and no
        /// arguments give an empty array.
        /// </summary>
        private static string Query(params (string key, string value)[] prms)
        {
            return new JObject { ["searchParams"] = new JArray(prms.Select(p => new JObject { ["key"] = p.key, ["value"] = p.value })) }.ToString();
        }

        private async Task<JToken> Get(string pathAndQuery, string token = HostFixture.AdminToken)
        {
            // HostFixture.Json parses the body whatever the HTTP status, so callers check status
            // fields inside the JSON.
            return await HostFixture.Json(await host.Get(Handler + pathAndQuery, token));
        }

        private async Task<JToken> Post(string pathAndQuery, string json, string token = HostFixture.AdminToken)
        {
            return await HostFixture.Json(await host.Post(Handler + pathAndQuery, json, token));
        }

        /// <summary>The engine answer inside a DcubeSearchResp.</summary>
        private static JObject Answer(JToken resp)
        {
            // The engine answer is stored as a JSON string and needs a second parse. Error replies
            // carry a null Response, so error tests read Statuscode from the raw reply instead of
            // calling this.
            return JObject.Parse((string)resp["Response"]);
        }

        private static IEnumerable<string> Ids(JObject answer)
        {
            // Sorting makes the comparison independent of engine order; ids such as "sea-5001"
            // sort the same way as their numbers because they share a prefix and length.
            return answer["response"]["docs"].Select(d => (string)d["CONTENTID"]).OrderBy(i => i);
        }

        [Fact]
        public async Task SEA_1_HandlerAndFederatedSearchesReturnTheMatchesAndTheirCount()
        {
            // The handler is picked by name because handlerIdStr is empty. The sort parameter is
            // URL encoded ("%20" is the space before desc).
            JObject byName = Answer(await Get("PerformHandlerSearch?handlerIdStr=&handler=hr-default&q=*:*&sort=Employee%20desc"));
            // numFound counts all three matches, while the assertion below expects only two docs,
            // so the hr-default handler returns fewer rows than it finds.
            Assert.Equal(3, (long)byName["response"]["numFound"]);
            Assert.Equal(new[] { "Carol", "Bob" }, byName["response"]["docs"].Select(d => (string)d["Employee"]));
            // Selecting the handler by numeric id. The HR filter leaves two documents.
            JToken byId = await Get("PerformHandlerSearchById?handlerId=5001&q=Department:HR");
            Assert.Equal(new[] { "sea-5001", "sea-5002" }, Ids(Answer(byId)));
            // The wrapper also reports which engine servers answered, and the first one's URL is
            // checked.
            Assert.Equal("http://127.0.0.1:5194", (string)byId["SolrServers"][0]["cIServerURL"]);
            // The POST variant takes q from the searchParams body instead of the query string.
            JObject posted = Answer(await Post("PerformHandlerSearchByPostById?handlerIdStr=5001", Query(("q", "Employee:Carol"))));
            Assert.Equal(new[] { "sea-5003" }, Ids(posted));
            // rows=10 is above the five expected matches, so no result is cut off.
            JObject federated = Answer(await Get("PerformFederatedSearch?handlerIdStr=5001&handler=&rows=10"));
            Assert.Equal(new[] { "sea-5001", "sea-5002", "sea-5003", "sea-5004", "sea-5005" }, Ids(federated));
            // The range [200 TO *] has an inclusive lower bound and no upper bound, and only one
            // document across the two federated sources reaches it.
            JObject federatedPost = Answer(await Post("PerformFederatedSearchByPost?handlerIdStr=&handler=hr-and-sales", Query(("q", "Amount:[200 TO *]"))));
            Assert.Equal(new[] { "sea-5005" }, Ids(federatedPost));
        }

        [Fact]
        public async Task SEA_1_UnknownHandlerAndUserWithoutAccessGetErrorStatus()
        {
            JToken missing = await Get("PerformHandlerSearch?handlerIdStr=&handler=no-such-handler");
            // A missing handler is reported through the Statuscode field of the JSON body, not as
            // an exception.
            Assert.Equal((int)HttpStatusCode.NotFound, (int)missing["Statuscode"]);
            Assert.Null((string)missing["Response"]);
            // Same handler as the successful search above, so the Forbidden result comes from the
            // user and not from the handler.
            JToken denied = await Get("PerformHandlerSearchById?handlerId=5001", JdoeToken);
            Assert.Equal((int)HttpStatusCode.Forbidden, (int)denied["Statuscode"]);
        }

        [Fact]
        public async Task SEA_2_DynamicFederatedSearchCoversEachEntitysDocuments()
        {
            // The shared path ends in "&" so each call can append its entityType and entityId
            // pair.
            string path = "PerformDynamicFederatedSearch?handler=default&dsTypeId=0&applyExtendedFileSecurityFilter=false&isVirtualServerData=false&";
            // entityId accepts a comma list. The body sends only rows and no q, and all four
            // documents of the two data sources come back.
            JObject listed = Answer(await Post(path + "entityType=DATASOURCE&entityId=5002,5003", Query(("rows", "10"))));
            Assert.Equal(new[] { "sea-5004", "sea-5005", "sea-5006", "sea-5007" }, Ids(listed));
            // "*" and, below, "ALL" both select every entity. Seven documents exist in total.
            JObject all = Answer(await Post(path + "entityType=DATASOURCE&entityId=*", Query(("q", "*:*"))));
            Assert.Equal(7, (long)all["response"]["numFound"]);
            // entityType is also accepted in numeric form.
            JObject client = Answer(await Post(path + "entityType=3&entityId=ALL", Query(("q", "Operation:*"))));
            Assert.Equal(2, (long)client["response"]["numFound"]);
            // Only dsTypeId changes, and it narrows the result to two documents.
            JObject byType = Answer(await Post(path.Replace("dsTypeId=0", "dsTypeId=15") + "entityType=DATASOURCE&entityId=ALL", Query(("q", "*:*"))));
            Assert.Equal(new[] { "sea-5004", "sea-5005" }, Ids(byType));
        }

        [Fact]
        public async Task SEA_2_EntitiesWithoutPermissionOrUnknownTypeAreRefused()
        {
            string path = "PerformDynamicFederatedSearch?handler=default&dsTypeId=0&applyExtendedFileSecurityFilter=false&isVirtualServerData=false&";
            // This request is refused in the body even with the admin token.
            JToken denied = await Post(path + "entityType=CLIENT&entityId=5001,5004", Query(("q", "*:*")));
            Assert.Equal((int)HttpStatusCode.Forbidden, (int)denied["Statuscode"]);
            // An unknown entity type fails as a real HTTP 500, so the raw response is used and
            // Handler is prefixed by hand.
            HttpResponseMessage unknown = await host.Post(Handler + path + "entityType=NOSUCHTYPE&entityId=1", Query(("q", "*:*")));
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
        }

        [Fact]
        public async Task SEA_3_ReportSearchReturnsThatReportsRows()
        {
            // reportType selects the report, and entityId and nodeClientId give the scope. Each
            // report kind is expected to return exactly one row.
            JObject client = Answer(await Post("PerformReportSearch?reportType=clientreport&entityId=5004&nodeClientId=0", Query(("q", "*:*"))));
            Assert.Equal(new[] { "sea-5008" }, Ids(client));
            JObject node = Answer(await Post("PerformReportSearch?reportType=IndexServerReport&entityId=*&nodeClientId=5005", Query(("q", "*:*"))));
            Assert.Equal(new[] { "sea-5009" }, Ids(node));
            JObject commcell = Answer(await Post("PerformReportSearch?reportType=CommCellReport&entityId=ALL&nodeClientId=0", Query(("q", "*:*"))));
            Assert.Equal(new[] { "sea-5010" }, Ids(commcell));
            // As with unknown entity types, an unknown report type is a real HTTP 500.
            HttpResponseMessage bad = await host.Post(Handler + "PerformReportSearch?reportType=NoReport&entityId=1&nodeClientId=0", Query(("q", "*:*")));
            Assert.Equal(HttpStatusCode.InternalServerError, bad.StatusCode);
        }

        [Fact]
        public async Task SEA_4_IndexingStatsGivesTheHistogramWithTimeGroupAndGap()
        {
            // IndexingStats returns the engine JSON directly, without the Response wrapper, so the
            // content is parsed here instead of going through Get and Answer.
            JObject monthly = JObject.Parse(await (await host.Get(Handler + "IndexingStats?cvApp=fs&cvEntityType=client&cvEntityIdStr=5001&mode=metadata&interval=monthly&filterQuery=Department:HR")).Content.ReadAsStringAsync());
            Assert.Equal("monthly", (string)monthly["response"]["timeGroup"]);
            Assert.Equal("+1MONTH", (string)monthly["response"]["gap"]);
            JArray buckets = (JArray)monthly["facets"]["timestamp"]["buckets"];
            // Json.NET reads the bucket values as DateTime, so they are formatted back to the ISO
            // text. The two buckets are one month apart, matching the monthly gap.
            Assert.Equal(new[] { "2026-01-05T10:00:00Z", "2026-02-05T10:00:00Z" }, buckets.Select(b => ((DateTime)b["val"]).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")));
            // Sum_Size is the per-bucket total, one value per bucket in bucket order.
            Assert.Equal(new[] { 10.0, 20.0 }, buckets.Select(b => (double)b["Sum_Size"]));
        }

        [Fact]
        public async Task SEA_4_AutoGapFollowsTheSpanAndDistinctValues()
        {
            // With interval=auto, entity 5001 has few timestamps, so no grouping is chosen and
            // each of its three distinct values gets its own bucket.
            JObject few = JObject.Parse(await (await host.Get(Handler + "IndexingStats?cvApp=fs&cvEntityType=client&cvEntityIdStr=5001&mode=metadata&interval=auto&filterQuery=")).Content.ReadAsStringAsync());
            Assert.Equal("none", (string)few["response"]["timeGroup"]);
            Assert.Equal(3, few["facets"]["timestamp"]["buckets"].Count());
            // Entity 5003's data leads auto mode to group by year, giving forty yearly buckets.
            JObject many = JObject.Parse(await (await host.Get(Handler + "IndexingStats?cvApp=fs&cvEntityType=client&cvEntityIdStr=5003&mode=metadata&interval=auto&filterQuery=")).Content.ReadAsStringAsync());
            Assert.Equal("year", (string)many["response"]["timeGroup"]);
            Assert.Equal("+1YEAR", (string)many["response"]["gap"]);
            Assert.Equal(40, many["facets"]["timestamp"]["buckets"].Count());
        }

        [Fact]
        public async Task SEA_4_InvalidEntityTypeIsABadRequest()
        {
            // Unlike the search endpoints, a bad entity type here is an HTTP 400.
            HttpResponseMessage resp = await host.Get(Handler + "IndexingStats?cvApp=fs&cvEntityType=bogus&cvEntityIdStr=5001&mode=metadata&interval=auto&filterQuery=");
            Assert.Equal(HttpStatusCode.BadRequest, resp.StatusCode);
        }

        [Fact]
        public async Task SEA_5_TagOperationLinksAndUnlinksTheMatchingDocuments()
        {
            // The shared path fixes the tag (5001) and data source and ends in "&" for the
            // operation type and async flag.
            string path = "TagOperation?entityType=DATASOURCE&entityId=5001&handler=default&dsTypeId=0&applyExtendedFileSecurityFilter=false&tagids=5001&";
            // A synchronous link of every document that matches the HR filter.
            await Post(path + "tagOpType=link&isAsync=false", Query(("q", "Department:HR")));
            // A search over all data sources filtered with fq on TagIds shows which documents now
            // carry the tag.
            JObject tagged = Answer(await Post("PerformDynamicFederatedSearch?entityType=DATASOURCE&entityId=ALL&handler=default&dsTypeId=0&applyExtendedFileSecurityFilter=false&isVirtualServerData=false", Query(("fq", "TagIds:" + ConfidentialTag))));
            Assert.Equal(new[] { "sea-5001", "sea-5002" }, Ids(tagged));
            // The asynchronous unlink returns a positive JobId. The search after it already
            // expects the unlink to be applied, so the test relies on the job finishing before
            // that search.
            JToken job = await Post(path + "tagOpType=unlink&isAsync=true", Query(("q", "Employee:Alice")));
            Assert.True((int)job["JobId"] > 0);
            tagged = Answer(await Post("PerformDynamicFederatedSearch?entityType=DATASOURCE&entityId=ALL&handler=default&dsTypeId=0&applyExtendedFileSecurityFilter=false&isVirtualServerData=false", Query(("fq", "TagIds:" + ConfidentialTag))));
            Assert.Equal(new[] { "sea-5002" }, Ids(tagged));
        }

        [Fact]
        public async Task SEA_5_UnknownTagsAndOtherUsersTagsAreRefused()
        {
            string path = "TagOperation?entityType=DATASOURCE&entityId=5001&handler=default&dsTypeId=0&applyExtendedFileSecurityFilter=false&tagOpType=link&isAsync=false&";
            // An unknown tag id is a 400, another user's tag is a 403 even for the admin, and the
            // admin's own tag is a 403 for JdoeToken.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.Post(Handler + path + "tagids=5999", Query(("q", "*:*")))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await host.Post(Handler + path + "tagids=5002", Query(("q", "*:*")))).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await host.Post(Handler + path + "tagids=5001", Query(("q", "*:*")), JdoeToken)).StatusCode);
        }

        [Fact]
        public async Task SEA_6_RawSearchLukeAndAuditCoreAnswerFromTheDataSource()
        {
            // PerformSearch returns engine JSON without the wrapper. fl limits each doc to
            // Employee, so the compact text must be exactly one property.
            JToken raw = await Get("PerformSearch?datasourceIdStr=5001&handler=&q=Employee:Bob&fl=Employee");
            Assert.Equal("{\"Employee\":\"Bob\"}", raw["response"]["docs"].Single().ToString(Newtonsoft.Json.Formatting.None));
            // With no q, the named handler's defaults decide the result, which is two docs.
            JToken viaHandler = await Get("PerformSearch?datasourceIdStr=5001&handler=hr-default");
            Assert.Equal(2, viaHandler["response"]["docs"].Count());
            JToken posted = await Post("PerformSearchByPost?datasourceIdStr=5002&handler=", Query(("q", "Region:EMEA")));
            Assert.Equal(1, (long)posted["response"]["numFound"]);
            // The Luke reply gives index statistics, and fl limits its field list to the one field
            // asked for.
            JToken luke = await Get("PerformLukeHandler?datasourceIdStr=5001&fl=Employee");
            Assert.Equal(3, (int)luke["index"]["numDocs"]);
            Assert.Equal(new[] { "Employee" }, ((JObject)luke["fields"]).Properties().Select(p => p.Name));
            // The query runs against the data source's audit core, and the single Delete entry is
            // expected to name the user that made it.
            JToken audit = await Post("PopulateAuditCoreDetails?datasourceIdStr=5001", Query(("q", "Operation:Delete")));
            Assert.Equal("jdoe", (string)audit["response"]["docs"].Single()["User"]);
        }

        [Fact]
        public async Task SEA_6_SearchOfADataSourceWithoutAccessGivesTheError()
        {
            // An access error comes back as text containing the code and no search result, so the
            // raw body is checked as a string.
            string text = await (await host.Get(Handler + "PerformSearch?datasourceIdStr=5001&handler=", JdoeToken)).Content.ReadAsStringAsync();
            Assert.Contains("10553", text);
            Assert.DoesNotContain("numFound", text);
        }

        [Fact]
        public async Task SEA_7_ExportsWriteTheMatchesToCsvAndReportDone()
        {
            // When errorCode is 0, errLogMessage carries the export token. GetExportStatus takes
            // that token and returns the CSV path in its own errLogMessage.
            JToken started = await Post("ExportCSV?handlerIdStr=5001&searchType=handler", Query(("q", "*:*"), ("fl", "Employee,Department")));
            Assert.Equal(0, (int)started["errorCode"]);
            // The status is read straight away, so the test expects the export to finish before
            // ExportCSV returns.
            JToken status = await Get("GetExportStatus?handlerIdStr=5001&token=" + (string)started["errLogMessage"]);
            Assert.Equal(0, (int)status["errorCode"]);
            // The header comes out as Department,Employee even though fl listed Employee first.
            Assert.Equal(new[] { "Department,Employee", "HR,Alice", "HR,Bob", "Finance,Carol" }, File.ReadAllLines((string)status["errLogMessage"]));
            JToken dynamic = await Post("ExportDynamicFederatedCSV?entityType=DATASOURCE&entityId=5002&handler=default&dsTypeId=0&applyExtendedFileSecurityFilter=false&isVirtualServerData=false", Query(("fl", "Region")));
            // Dynamic and audit exports have no handler, so their status is looked up with
            // handlerIdStr=0.
            status = await Get("GetExportStatus?handlerIdStr=0&token=" + (string)dynamic["errLogMessage"]);
            Assert.Equal(new[] { "Region", "EMEA", "APAC" }, File.ReadAllLines((string)status["errLogMessage"]));
            JToken audit = await Post("ExportAuditDetails?datasourceIdStr=5001", Query(("fl", "Operation,User")));
            status = await Get("GetExportStatus?handlerIdStr=0&token=" + (string)audit["errLogMessage"]);
            Assert.Equal(new[] { "Operation,User", "Login,admin", "Delete,jdoe" }, File.ReadAllLines((string)status["errLogMessage"]));
        }

        [Fact]
        public async Task SEA_7_AuditExportWithoutAuditCoreAndUnknownTokenGiveErrors()
        {
            // Data source 5002 has no audit core, so its audit export fails with this code.
            Assert.Equal(11602, (int)(await Post("ExportAuditDetails?datasourceIdStr=5002", Query(("q", "*:*"))))["errorCode"]);
            // An unknown token gives a non-zero code, whatever its value.
            Assert.NotEqual(0, (int)(await Get("GetExportStatus?handlerIdStr=5001&token=no-such-token"))["errorCode"]);
        }
    }
}
