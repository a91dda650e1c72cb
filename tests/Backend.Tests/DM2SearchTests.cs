/*
 * Checks the search side of the DM2 messages handler: CI server lists, filtered and paged searches
 * with statistics, browsing, RSS, preview, suggestions, and the delete and erase endpoints.
 * Filters builds the commonFilter JSON most requests share, and Hits reduces a search to its total
 * count, so each delete is verified by searching again. Tests that remove rows change the shared
 * store; each targets different file names, scratch-a through scratch-e, and checks that a
 * neighbouring document survives. One test changes a setting row in CommServe.Store directly and
 * writes it back in a finally block.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class DM2SearchTests
    {
        private const string Handler = "/DM2MessagesHandler/";
        /// <summary>
        /// The officer token is used where a delete or erase is expected to pass the session check
        /// that the admin token fails.
        /// </summary>
        private const string OfficerToken = "QSDK officer-token";
        private readonly HostFixture host;

        public DM2SearchTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Each (field, value) pair becomes one filter with a one-element values array, all under a
        /// single commonFilter entry; Filters(("FILE_NAME","notes.txt")) gives
        /// {"advSearchGrp":{"commonFilter":[{"filter":{"filters":[{"field":"FILE_NAME","fieldValues":{"values":["notes.txt"]}}]}}]}}.
        /// </summary>
        private static string Filters(params (string field, string value)[] criteria)
        {
            JArray filters = new JArray(criteria.Select(c => new JObject { ["field"] = c.field, ["fieldValues"] = new JObject { ["values"] = new JArray(c.value) } }));
            return new JObject { ["advSearchGrp"] = new JObject { ["commonFilter"] = new JArray(new JObject { ["filter"] = new JObject { ["filters"] = filters } }) } }.ToString();
        }

        private async Task<JToken> Post(string method, string json, string token = HostFixture.AdminToken)
        {
            return await HostFixture.Json(await host.Post(Handler + method, json, token));
        }

        private async Task<string> Text(string pathAndQuery)
        {
            return await (await host.Get(Handler + pathAndQuery)).Content.ReadAsStringAsync();
        }

        private async Task<long> Hits(string json)
        {
            // The reply key is spelled "proccessingInfo", and totalHits is read as long.
            return (long)(await Post("processSearchRequest", json))["proccessingInfo"]["totalHits"];
        }

        [Fact]
        public async Task DM2_1_CIServerListsFollowSiteModeAndSearchEngineChoice()
        {
            // sitemode 1 lists only cloud 10, while sitemode 2 also lists cloud 20.
            JToken desktop = JToken.Parse(await Text("GetCIServerList?sitemode=1&searchmode=0"));
            JToken compliance = JToken.Parse(await Text("GetCIServerList?sitemode=2&searchmode=0"));
            Assert.Equal(new[] { 10 }, desktop["listOfCIServer"].Select(s => (int)s["cloudID"]));
            Assert.Equal(new[] { 10, 20 }, compliance["listOfCIServer"].Select(s => (int)s["cloudID"]));
            // With no ids cloud 10 is returned; an explicit cloudId with includeSearchEngine
            // returns that server, subclient 201 maps to cloud 10, and subclient 401 maps to none.
            Assert.Equal(new[] { 10 }, (await Post("GetCIServer", "{}"))["listOfCIServer"].Select(s => (int)s["cloudID"]));
            Assert.Equal(new[] { 20 }, (await Post("GetCIServer", "{\"cloudId\":20,\"includeSearchEngine\":1}"))["listOfCIServer"].Select(s => (int)s["cloudID"]));
            Assert.Equal(new[] { 10 }, (await Post("GetCIServer", "{\"subclientId\":201}"))["listOfCIServer"].Select(s => (int)s["cloudID"]));
            Assert.Empty((await Post("GetCIServer", "{\"subclientId\":401}"))["listOfCIServer"]);
        }

        [Fact]
        public async Task DM2_2_SearchReturnsMatchingDocumentsPagedAndStatisticsSumThem()
        {
            JObject req = JObject.Parse(Filters(("CLIENTNAME", "fileserver01")));
            // The keyword is added beside the client filter, and the search is expected to find 2
            // hits.
            req["advSearchGrp"]["cvSearchKeyword"] = new JObject { ["keyword"] = "budget" };
            // Offset 1 with page size 1 and FILE_NAME sort direction 1 returns only the second of
            // the two hits, doc-1001, while totalHits still reports 2.
            req["searchProcessingInfo"] = JObject.Parse("{\"resultOffset\":1,\"pageSize\":1,\"sortParams\":[{\"sortField\":\"FILE_NAME\",\"sortDirection\":1}]}");
            JToken resp = await Post("processSearchRequest", req.ToString());
            Assert.Equal(2, (long)resp["proccessingInfo"]["totalHits"]);
            Assert.Equal(new[] { "doc-1001" }, resp["searchResult"]["resultItem"].Select(i => (string)i["documentId"]));
            // Statistics reuse the same request plus a facet on SIZEINKB grouped by FOLDER;
            // totalSize is expected to be 420 and the /home/jdoe/projects group to sum to 300.
            req["facetRequests"] = JObject.Parse("{\"statsRequest\":[{\"statsField\":\"SIZEINKB\",\"statsGroup\":[{\"groupName\":\"FOLDER\"}]}]}");
            JToken stats = await Post("GetStatistics", req.ToString());
            Assert.Equal(420, (long)stats["proccessingInfo"]["totalSize"]);
            Assert.Equal(300.0, (double)stats["facetResults"]["statsResult"][0]["statsGroup"][0]["groupItem"].Single(g => (string)g["groupItemName"] == "/home/jdoe/projects")["statistics"]["sum"]);
        }

        [Fact]
        public async Task DM2_2_CriteriaGroupsCombineWithTheirOperators()
        {
            // Two FILE_NAME values in one filter group give 0 hits without interFilterOP; setting
            // it to "OR" gives 2.
            JObject req = JObject.Parse(Filters(("FILE_NAME", "roadmap.pptx"), ("FILE_NAME", "notes.txt")));
            Assert.Equal(0, await Hits(req.ToString()));
            req["advSearchGrp"]["commonFilter"][0]["filter"]["interFilterOP"] = "OR";
            Assert.Equal(2, await Hits(req.ToString()));
            // With isRange true the two values are read as bounds, 20 to 200, matching 3
            // documents.
            Assert.Equal(3, await Hits("{\"advSearchGrp\":{\"commonFilter\":[{\"filter\":{\"filters\":[{\"field\":\"SIZEINKB\",\"fieldValues\":{\"isRange\":true,\"values\":[\"20\",\"200\"]}}]}}]}}"));
        }

        [Fact]
        public async Task DM2_3_BrowseListsFilesUnderClientPathAndClientMails()
        {
            // The file browse lists names under the client's path; the email browse passes an
            // empty path and reports a total count.
            JToken files = JToken.Parse(await Text("doCIBrowse?keyword=*&user=admin&startIndex=0&pageSize=10&itemType=file&clientName=fileserver01&path=/home/jdoe/finance"));
            Assert.Equal(new[] { "budget2026.xlsx", "travel-policy.docx" }, files["browseResult"]["dataResultSet"].Select(d => (string)d["name"]));
            JToken mails = JToken.Parse(await Text("doCIBrowse?keyword=*&user=admin&startIndex=0&pageSize=10&itemType=email&clientName=mailserver01&path="));
            Assert.Equal(3, (long)mails["browseResult"]["totalItemsFound"]);
            // Folders under the root are returned as full child paths.
            JToken folders = JToken.Parse(await Text("GetFolders?loginName=jdoe&mode=1&root=/home/jdoe&delegateName="));
            Assert.Equal(new[] { "/home/jdoe/finance", "/home/jdoe/projects" }, folders["children"].Select(c => (string)c["path"]));
            JToken inbox = JToken.Parse(await Text("GetDataForFolder?user=jdoe&mode=1&folder=Inbox&start=0&rows=10"));
            Assert.Equal(new[] { "doc-2001", "doc-2003" }, inbox["searchResult"]["resultItem"].Select(i => (string)i["documentId"]));
            // Walking from doc-2001 top to bottom through PARENT_GUID and CONTENTID, leaving out
            // the item itself and deleted items, finds only doc-2003.
            JToken nodes = await Post("GetAllNodes?mapParentField=PARENT_GUID&mapChildField=CONTENTID&includeCurrentItem=false&topToBottom=true&includeDeletedItems=false", "{\"items\":[{\"contentId\":\"doc-2001\"}]}");
            Assert.Equal(new[] { "doc-2003" }, nodes["items"].Select(i => (string)i["contentId"]));
            Assert.Equal("1", await Text("GetAllCIStates"));
        }

        [Fact]
        public async Task DM2_4_RssFeedItemsAreTheUsersMatchingDocuments()
        {
            // Each item link is previewUrlPrefix followed by a document id; jdoe's "budget"
            // matches give three links in this order.
            string rss = await Text("doGetRSSFeed?keyword=budget&startIndex=0&pageSize=10&userName=jdoe&previewUrlPrefix=http://host/preview?id=");
            IEnumerable<string> links = System.Xml.Linq.XDocument.Parse(rss).Descendants("item").Select(i => (string)i.Element("link"));
            Assert.Equal(new[] { "http://host/preview?id=doc-1001", "http://host/preview?id=doc-1003", "http://host/preview?id=doc-2001" }, links);
        }

        [Fact]
        public async Task DM2_5_PreviewGivesStoredTextOnlyOfTheUsersDocument()
        {
            // jdoe gets doc-1002's stored text, but an empty body for doc-1004.
            Assert.Equal("Travel policy: economy class for flights under six hours.", await Text("GetDocPreview?user=jdoe&mode=1&docid=doc-1002&keyword=&cloudId=10"));
            Assert.Equal(string.Empty, await Text("GetDocPreview?user=jdoe&mode=1&docid=doc-1004&keyword=&cloudId=10"));
        }

        [Fact]
        public async Task DM2_6_SuggestionsAreIndexTermsWithThePrefix()
        {
            // Suggestions are index terms starting with the prefix; the field variant limits them
            // to FILE_NAME terms.
            JToken all = JToken.Parse(await Text("GetSearchSuggestions?prefix=bud&userName=admin&siteMode=2&cloudID=10"));
            Assert.Equal(new[] { "budget", "budget2026" }, all["suggestedStrings"].Values<string>());
            JToken field = JToken.Parse(await Text("GetSearchSuggestionsForField?fieldName=FILE_NAME&prefix=tr&userName=admin&siteMode=2&cloudID=10"));
            Assert.Equal(new[] { "travel" }, field["suggestedStrings"].Values<string>());
        }

        [Fact]
        public async Task DM2_7_DeleteDocumentsRemovesMatchingItems()
        {
            // The filter is wrapped under searchReq, and the count comes back under
            // "processingInfo", spelt differently from the search reply.
            JToken resp = await Post("DeleteDocuments", "{\"searchReq\":" + Filters(("FILE_NAME", "scratch-a.tmp")) + "}");
            Assert.Equal(1, (long)resp["processingInfo"]["updatedRows"]);
            Assert.Equal(0, await Hits(Filters(("FILE_NAME", "scratch-a.tmp"))));
            // roadmap.pptx still matching shows the delete removed only the filtered item.
            Assert.Equal(1, await Hits(Filters(("FILE_NAME", "roadmap.pptx"))));
        }

        [Fact]
        public async Task DM2_7_AdminDeleteErasesAllowedAppTypesForComplianceSessionOnly()
        {
            // The admin token is refused with 3012, even for app type 33, the value
            // GetAllowedAppTypesForAdminDelete returns in the user tests.
            Assert.Equal(3012, (int)(await Post("DeleteCIDocuments", Filters(("APPTYPE", "33"), ("FILE_NAME", "scratch-b.tmp"))))["errList"][0]["errorCode"]);
            // With the officer token, app type 137 gives 10356, a filter without APPTYPE gives
            // 10353, and app type 33 succeeds with searchResult "1".
            Assert.Equal(10356, (int)(await Post("DeleteCIDocuments", Filters(("APPTYPE", "137"), ("FILE_NAME", "Team lunch")), OfficerToken))["errList"][0]["errorCode"]);
            Assert.Equal(10353, (int)(await Post("DeleteCIDocuments", Filters(("FILE_NAME", "scratch-b.tmp")), OfficerToken))["errList"][0]["errorCode"]);
            Assert.Equal("1", (string)(await Post("DeleteCIDocuments", Filters(("APPTYPE", "33"), ("FILE_NAME", "scratch-b.tmp")), OfficerToken))["searchResult"]);
            Assert.Equal(0, await Hits(Filters(("FILE_NAME", "scratch-b.tmp"))));
            // Team lunch still matches because its delete was refused.
            Assert.Equal(1, await Hits(Filters(("FILE_NAME", "Team lunch"))));
        }

        [Fact]
        public async Task DM2_7_EndUserEraseFollowsEraseSettings()
        {
            // End-user erase gives 10351 for app type 137 and 10354 for app type 99, and succeeds
            // for app type 33.
            Assert.Equal(10351, (int)(await Post("EraseCIDocuments", Filters(("APPTYPE", "137"), ("FILE_NAME", "Team lunch"))))["errList"][0]["errorCode"]);
            Assert.Equal(10354, (int)(await Post("EraseCIDocuments", Filters(("APPTYPE", "99"), ("FILE_NAME", "scratch-c.tmp"))))["errList"][0]["errorCode"]);
            Assert.Equal("1", (string)(await Post("EraseCIDocuments", Filters(("APPTYPE", "33"), ("FILE_NAME", "scratch-c.tmp"))))["searchResult"]);
            Assert.Equal(0, await Hits(Filters(("FILE_NAME", "scratch-c.tmp"))));
            // The setting row is changed in place in the store, so the next request sees "true";
            // finally writes "0" back even if the assert throws.
            JObject setting = CommServe.Store.Rows("settings").Single(s => (string)s["name"] == "EnableEmailEndUserErase");
            setting["value"] = "true";
            try
            {
                // With EnableEmailEndUserErase on, erasing agenda.pdf fails with 1003.
                Assert.Equal(1003, (int)(await Post("EraseCIDocuments", Filters(("APPTYPE", "33"), ("FILE_NAME", "agenda.pdf"))))["errList"][0]["errorCode"]);
            }
            finally
            {
                setting["value"] = "0";
            }
        }

        [Fact]
        public async Task DM2_7_EraseItemsAndPruneRemoveOnlyTheirItems()
        {
            // Erasing doc-9004 and pruning client 9 leave no hits for scratch-d.tmp or
            // scratch-e.tmp, while agenda.pdf still matches.
            Assert.Equal(0, (int)(await Post("EraseItems", "{\"clientId\":9,\"items\":[{\"contentId\":\"doc-9004\"}]}"))["errorCode"]);
            Assert.Equal(0, (int)(await Post("PruneDeletedItems", "{\"clientId\":9}"))["errorCode"]);
            Assert.Equal(0, await Hits(Filters(("FILE_NAME", "scratch-d.tmp"))));
            Assert.Equal(0, await Hits(Filters(("FILE_NAME", "scratch-e.tmp"))));
            Assert.Equal(1, await Hits(Filters(("FILE_NAME", "agenda.pdf"))));
        }
    }
}
