/*
 * Tests the analytics message handlers against fake remote servers. RemoteServers listens on fixed
 * local ports: the ports of two remote CommCells and of a web-analytics engine share one handler,
 * and a Content Analyzer listener runs beside them. It answers with canned XML or echoes what it
 * was sent, so the tests can check how the host merges remote figures with its own and how it
 * forwards request data. The fixture starts once per test class and stops on disposal.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The other servers the jobs call, on 127.0.0.1: two remote CommCells (5184, 5186), the web-analytics engine (5185), a Content Analyzer (5187).</summary>
    public sealed class RemoteServers : IDisposable
    {
        private readonly WebApplication app;
        /// <summary>
        /// The Content Analyzer has its own builder and listens on port 5187 alone.
        /// </summary>
        private readonly WebApplication analyzer = ContentAnalyzer.Listener.Build(new[] { "--urls", "http://127.0.0.1:5187" });

        public RemoteServers()
        {
            // One application is bound to three ports. Answer tells the callers apart by the local
            // port of the connection.
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:5184", "http://127.0.0.1:5185", "http://127.0.0.1:5186");
            app = builder.Build();
            app.Run(Answer);
            // Constructors cannot await, so startup blocks until both listeners are up, before any
            // test runs.
            app.StartAsync().GetAwaiter().GetResult();
            analyzer.StartAsync().GetAwaiter().GetResult();
        }

        private static async Task Answer(HttpContext context)
        {
            HttpRequest req = context.Request;
            int port = context.Connection.LocalPort;
            // The body is read for every path but used only by the track handler, which echoes it.
            string body = await new StreamReader(req.Body).ReadToEndAsync();
            string answer = req.Path.Value switch
            {
                "/api/getAnalyticsGroups/" => $"<AnalyticsGroupResp><analyticsGroups clientGroupName=\"fla FINANCE\" sizeInBytes=\"{(port == 5184 ? 1000 : 500)}\" lastAnalyticsTime=\"{1767312000 + port}\"/>"
                    + "<analyticsGroups clientGroupName=\"FLA Legal\" sizeInBytes=\"7\"/></AnalyticsGroupResp>",
                "/api/doWebSearch" => port == 5184 ? Remote("qA", 5, 5000, ("2001", 3, 3000), ("2101", 2, 2000)) : Remote("qB", 1, 100, ("2201", 1, 100)),
                "/waengine2001/updateHandler/track" => "stored " + body,
                "/waengine2001/queryHandler/visits" => "report " + req.Query["_json"] + " " + req.Query["datatable"],
                _ => null
            };
            // Any path not listed gives 404 with an empty body.
            context.Response.StatusCode = answer == null ? 404 : 200;
            await context.Response.WriteAsync(answer ?? string.Empty);
        }

        /// <summary>
        /// Builds a search reply with the same totals and per-client group at top level and inside
        /// date, range and string facets. This lets the merge be checked per facet kind.
        /// </summary>
        private static string Remote(string queryId, long hits, long size, params (string name, long count, double sum)[] clients)
        {
            string Stats(long count, double sum) => $"<statistics count=\"{count}\" sum=\"{sum}\"/>";
            string group = "<statsGroup groupName=\"CLIENTID\">" + string.Concat(clients.Select(c => $"<groupItem groupItemName=\"{c.name}\">{Stats(c.count, c.sum)}</groupItem>")) + "</statsGroup>";
            return $"<CVSearchResp queryId=\"{queryId}\"><proccessingInfo totalHits=\"{hits}\" totalSize=\"{size}\"/><facetResults><statsResult statsField=\"SIZE_KB_ROUND\">{Stats(hits, size)}{group}"
                + $"<dateParameter displayName=\"2026\" startUnixDate=\"1767225600\">{Stats(hits, size)}{group}</dateParameter><rangeParameter displayName=\"small\" start=\"0\">{Stats(hits, size)}{group}</rangeParameter>"
                + $"<stringParameter displayName=\"docx\" name=\"docx\">{Stats(hits, size)}{group}</stringParameter></statsResult></facetResults></CVSearchResp>";
        }

        public void Dispose()
        {
            // Both listeners are stopped, so the fixed ports are free for the next class that uses
            // the fixture.
            app.StopAsync().GetAwaiter().GetResult();
            analyzer.StopAsync().GetAwaiter().GetResult();
        }
    }

    [Collection("host")]
    public class DM2AnalyticsTests : IClassFixture<RemoteServers>
    {
        private const string Analyst = "QSDK analyst2001-token";
        /// <summary>
        /// A site GUID that the web-analytics tests post to directly, without registering it first.
        /// </summary>
        private const string Site = "2001aaaa-0000-0000-0000-000000002001";
        private readonly HostFixture host;

        public DM2AnalyticsTests(HostFixture host)
        {
            this.host = host;
        }

        private async Task<JToken> Call(string path, string body = null, string token = Analyst)
        {
            HttpResponseMessage response = body == null ? await host.Get("/DM2MessagesHandler/" + path, token) : await host.Post("/DM2MessagesHandler/" + path, body, token);
            string text = await response.Content.ReadAsStringAsync();
            // An empty body becomes null, as GetWASiteData gives for a deleted site. JSON text is
            // parsed, and anything else is wrapped as a string value.
            return text.Length == 0 ? null : text.StartsWith('{') || text.StartsWith('[') ? JToken.Parse(text) : new JValue(text);
        }

        [Fact]
        public async Task DM2_17_AnalyticsGroupsCarryTheIndexedSizeOfTheirClients()
        {
            JToken finance = (await Call("GetAnalyticsGroups?siteMode=0&analyticsReqType=1&clientGrpId=2001"))["analyticsGroups"].Single();
            // 1792 is the host's own indexed size for the group's clients; the remote servers are
            // not asked for this call.
            Assert.Equal(1792, (long)finance["sizeInBytes"]);
            Assert.Equal(3013, (int)(await Call("GetAnalyticsClients?siteMode=0&clientId=2003"))["err"]["errorCode"]);
            JToken cache = await HostFixture.Json(await host.Get("/CacheUtilHandler/GetWebServerCacheInfo"));
            // The group lookup leaves a client-stats entry in the web server cache, whose key
            // starts with the group and client ids.
            Assert.Contains(cache.Children<JProperty>(), e => e.Name.StartsWith("FLA_CLIENT_STATS_20012001"));
        }

        [Fact]
        public async Task DM2_17_MultiCommCellGroupsAddTheRemoteSizesOfListedGroups()
        {
            JToken finance = (await Call("GetAnalyticsGroupsMultiCS?analyticsReqType=3"))["analyticsGroups"].Single();
            Assert.Equal("FLA Finance", (string)finance["clientGroupName"]);
            // The local 4096 plus 1000 from 5184 and 500 from 5186; "FLA Legal" is not in the
            // result. The names match despite the different case.
            Assert.Equal(4096 + 1000 + 500, (long)finance["sizeInBytes"]);
            // The latest of the remote times wins, 5186's.
            Assert.Equal(1767312000 + 5186, (long)finance["lastAnalyticsTime"]);
        }

        [Fact]
        public async Task DM2_17_FLAAggregatesMergeTheStatisticsOfAllCommCells()
        {
            // The request asks for SIZE_KB_ROUND statistics grouped by CLIENTID, filtered to
            // clients 2001 and 2002.
            string req = "{\"advSearchGrp\":{\"commonFilter\":[{\"filter\":{\"filters\":[{\"field\":\"CLIENTID\",\"fieldValues\":{\"values\":[\"2001\",\"2002\"]}}]}}]},"
                + "\"facetRequests\":{\"statsRequest\":[{\"statsField\":\"SIZE_KB_ROUND\",\"statsGroup\":[{\"groupName\":\"CLIENTID\"}]}]}}";
            JToken resp = await Call("GetFLAAggregates", req);
            JToken stats = resp["facetResults"]["statsResult"].Single();
            // 5 hits from 5184 and 1 from 5186 leave 3 from the host itself.
            Assert.Equal(9, (long)resp["proccessingInfo"]["totalHits"]);
            Assert.Equal(6892.0, (double)stats["statistics"]["sum"]);
            Dictionary<string, double> clients = stats["statsGroup"].Single()["groupItem"].ToDictionary(i => (string)i["groupItemName"], i => (double)i["statistics"]["sum"]);
            // Local sums are 1536 for 2001 and 256 for 2002 (together the 1792 above). 2001 adds
            // the remote 3000 to reach 4536, and the remote-only clients keep their own sums.
            Assert.Equal(new Dictionary<string, double> { ["2001"] = 4536, ["2002"] = 256, ["2101"] = 2000, ["2201"] = 100 }, clients);
            foreach (JToken param in new[] { "dateParameter", "rangeParameter", "stringParameter" }.Select(p => stats[p].Single()))
            {
                // The facet breakdowns hold only the remote figures, 5000 + 100, with no local
                // share.
                Assert.Equal(5100.0, (double)param["statistics"]["sum"]);
                Assert.Equal(new Dictionary<string, double> { ["2001"] = 3000, ["2101"] = 2000, ["2201"] = 100 },
                    param["statsGroup"].Single()["groupItem"].ToDictionary(i => (string)i["groupItemName"], i => (double)i["statistics"]["sum"]));
            }
        }

        [Fact]
        public async Task DM2_17_ApplicationsEnginesAndRolesAsNamed()
        {
            Assert.Equal(new[] { "File Analytics" }, (await Call("GetAnalyticsApplication"))["applications"].Select(a => (string)a["appName"]));
            // The engine's name comes back in errLogMessage rather than a named field.
            Assert.Equal("waengine2001", (string)(await Call("GetAnalyticsEngineByType?type=webanalytics"))["errLogMessage"]);
            Assert.Equal(0, (int)(await Call("configureAnalyticsRole?clientID=2003&indexPath=/var/index&roleType=2&memory=4096"))["errorCode"]);
            // The role's memory setting is written to the analyticsengines row of client 2003.
            Assert.Equal(4096, (int)CommServe.Store.Rows("analyticsengines").Single(e => (int)e["clientId"] == 2003)["memory"]);
        }

        [Fact]
        public async Task DM2_18_SitesAreRegisteredViewedAndDeleted()
        {
            async Task<int> Code(string method, string body, string token = Analyst) => (int)(await Call(method, body, token))["errorCode"];
            // Registration answers with the new site's GUID in errLogMessage.
            string guid = (string)(await Call("RegisterWASite", "{\"userID\":2001,\"siteUrl\":\"http://shop.test.local\",\"engineClientId\":2001}"))["errLogMessage"];
            string Site(string more) => "{\"siteGUID\":\"" + guid + "\"" + more + "}";
            // The same update sent under another user's token is refused with 12002.
            Assert.Equal(12002, await Code("UpdateRegisteredWASite", Site(",\"userID\":2001,\"siteTitle\":\"Other\""), "QSDK jdoe-token"));
            Assert.Equal(0, await Code("UpdateRegisteredWASite", Site(",\"userID\":2001,\"siteTitle\":\"Web shop\",\"domains\":[\"shop.test.local\"]")));
            Assert.Equal(0, await Code("addWAViewOnlyUser", Site(",\"email\":\"viewer2001@test.local\"")));
            Assert.Equal(new[] { "viewer2001@test.local" }, (await Call("GetWAViewOnlyUser?GUID=" + guid))["viewOnlyUsers"].Values<string>());
            Assert.Equal("Web shop", (string)(await Call($"GetWASiteTitle?guid={guid}&email=viewer2001@test.local&userID=0"))["siteTitle"]);
            Assert.Equal(new[] { "shop.test.local" }, (await Call("GetWADomains?guid=" + guid))["domains"].Values<string>());
            // The viewer added above now sees two sites.
            Assert.Equal(2, (await Call("GetWASites?email=viewer2001@test.local&userID=0"))["sites"].Count());
            // Deleting a view without an email answers 12008.
            Assert.Equal(12008, await Code("DeleteWAView", Site("")));
            Assert.Equal(0, await Code("DeleteWAView", Site(",\"email\":\"viewer2001@test.local\"")));
            Assert.Equal("http://shop.test.local", (string)(await Call("GetWASiteData?guid=" + guid))["siteUrl"]);
            Assert.Equal(12005, await Code("DeleteWASite", Site(",\"userID\":2001"), "QSDK jdoe-token"));
            Assert.Equal(0, await Code("DeleteWASite", Site(",\"userID\":2001")));
            // Once the site is deleted its data comes back empty, which Call turns into null.
            Assert.Null(await Call("GetWASiteData?guid=" + guid));
        }

        [Fact]
        public async Task DM2_18_SiteDataAndReportQueriesGoToTheAnalyticsEngine()
        {
            // The form body carries percent-encoded JSON. The fake engine echoes the body it
            // received, so the decoded JSON is what reaches it.
            Assert.Equal("stored {\"page\":\"/home\"}", (string)(await Call("addWAData", "id=" + Site + "&methodName=track&data=%7B%22page%22%3A%22%2Fhome%22%7D"))["errLogMessage"]);
            Assert.Equal("report {\"days\":7} daily", (string)(await Call("GetWAReports", "id=" + Site + "&methodName=visits&dataTable=daily&data=%7B%22days%22%3A7%7D"))["errLogMessage"]);
            // The "&" inside the decoded JSON must reach the engine intact in its query string,
            // not split the _json parameter.
            Assert.Equal("report {\"team\":\"R&D\"} daily", (string)(await Call("GetWAReports", "id=" + Site + "&methodName=visits&dataTable=daily&data=%7B%22team%22%3A%22R%26D%22%7D"))["errLogMessage"]);
        }

        [Fact]
        public async Task DM2_19_AnalyzerCallsReachTheAnalyzerAndReturnItsAnswer()
        {
            Assert.Equal("http://127.0.0.1:5187", (string)(await Call("getContentAnalyzerCloud"))["contentAnalyzerList"].Single()["caUrl"]);
            Assert.Equal("invoice", (string)(await Call("GetEntityExtractorInfo?strReq=invoice number"))["entityKey"]);
            // The doubled escaping in C# and then in JSON leaves the regex INV-\d{4}, so INV-99
            // does not match.
            JToken matches = await Call("ValidateRegularExpression", "{\"nameValues\":[{\"name\":\"inputText\",\"value\":\"INV-1234 and INV-99 and INV-5678\"},{\"name\":\"regularExp\",\"value\":\"INV-\\\\d{4}\"}]}");
            Assert.Equal(new[] { "INV-1234", "INV-5678" }, matches.Values<string>());
            // Analyzer calls leave a tppms row tying client 2003 to port 5187.
            Assert.Contains(CommServe.Store.Rows("tppms"), t => (int)t["caClientId"] == 2003 && (int)t["port"] == 5187);
            // Without the regularExp pair, validation answers 1003.
            Assert.Equal(1003, (int)(await Call("ValidateRegularExpression", "{\"nameValues\":[{\"name\":\"inputText\",\"value\":\"x\"}]}"))["errorCode"]);
            // The analysis result is a JSON document inside the errorMessage string, so it is
            // parsed a second time.
            JToken found = JToken.Parse((string)(await Call("InvokeDoAnalysis", "{\"inputText\":\"Pay INV-4321\",\"entities\":[{\"entityKey\":\"invoice\",\"regularExpression\":\"INV-\\\\d{4}\"}]}"))["errorMessage"]);
            Assert.Equal(new[] { "INV-4321" }, found["invoice"].Values<string>());
        }
    }
}
