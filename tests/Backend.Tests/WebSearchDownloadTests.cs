/*
 * Tests of download, restore and web search endpoints under /DM2DownloadHandler/,
 * /DM2MessagesHandler/ and /WebSearch/: restore jobs, download sets and their callbacks, item
 * metadata, analytics server lookups, SOAP conversion, client name suggestions, legal holds,
 * review sets, the logged-in user and template searches. Post and Get send JSON with the admin
 * token unless told otherwise. JdoeDownload creates a download as the second user and adds the id
 * of that user's download set. Downloads builds the containerOpReq body that lists a set's
 * downloads for a given user GUID.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class WebSearchDownloadTests
    {
        private const string JdoeToken = "QSDK jdoe-token";
        /// <summary>
        /// The user GUID expected for JdoeToken, used to list that user's downloads and to check
        /// getLoggedInUserInfo.
        /// </summary>
        private const string Jdoe = "22222222-2222-2222-2222-222222222222";
        /// <summary>
        /// A SOAP search for the keyword quokka, used both for conversion and for adding search
        /// results to a review set.
        /// </summary>
        private const string Soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><search><req><advSearchGrp>"
            + "<cvSearchKeyword><keyword>quokka</keyword></cvSearchKeyword></advSearchGrp></req></search></soapenv:Body></soapenv:Envelope>";
        private readonly HostFixture host;

        public WebSearchDownloadTests(HostFixture host)
        {
            this.host = host;
        }

        private async Task<JToken> Post(string path, string json, string token = HostFixture.AdminToken)
        {
            return await HostFixture.Json(await host.Post(path, json, token));
        }

        private async Task<JToken> Get(string path, string token = HostFixture.AdminToken)
        {
            return await HostFixture.Json(await host.Get(path, token));
        }

        private async Task<JObject> JdoeDownload(string contentId)
        {
            // The Download reply gives downloadId and jobId. The container is then found through
            // GetContainers, and Single fails unless the user has exactly one download set.
            JObject dl = (JObject)await Post("/DM2MessagesHandler/Download", "{\"listOfItems\":{\"resultItem\":[{\"ResultItemID\":\"" + contentId + "\"}]}}", JdoeToken);
            JToken sets = (await Post("/DM2MessagesHandler/GetContainers", "{\"containerType\":\"DOWNLOADSET\"}", JdoeToken))["containers"];
            dl["containerId"] = sets.Single()["containerId"];
            return dl;
        }

        private static string Downloads(int containerId, string userGuid)
        {
            // The container id is embedded as a JSON number, and the user GUID decides whose
            // downloads are listed.
            return "{\"containerOpReq\":{\"userGuid\":\"" + userGuid + "\",\"container\":{\"containerId\":" + containerId + "}}}";
        }

        private static IEnumerable<string> Ids(JToken items, string field = "ResultItemID")
        {
            // The field name varies by reply shape, so callers pass documentId or clientName where
            // needed.
            return items.Select(i => (string)i[field]);
        }

        [Fact]
        public async Task DL_1_RestoreAllStartsOneJobForAllMatchingItems()
        {
            // A restore over all items matching the keyword starts one job with a positive id.
            JToken resp = await Post("/DM2DownloadHandler/RestoreAll", "{\"searchReq\":{\"advSearchGrp\":{\"cvSearchKeyword\":{\"keyword\":\"quokka\"}}},\"destinationPath\":\"/restore\"}");
            Assert.True((int)resp["jobId"] > 0);
            JToken none = await Post("/DM2DownloadHandler/RestoreAll", "{\"searchReq\":{\"advSearchGrp\":{\"cvSearchKeyword\":{\"keyword\":\"nosuchword\"}}}}");
            // When nothing matches, no job is started and errList reports 3009.
            Assert.Equal(3009, (int)none["errList"][0]["errorCode"]);
        }

        [Fact]
        public async Task DL_2_3_5_DownloadSetListsDownloadsThatCallbackAndOptionsChange()
        {
            JObject dl = await JdoeDownload("doc-1502");
            string id = (string)dl["downloadId"];
            JToken items = (await Post("/DM2DownloadHandler/GetDownloads", Downloads((int)dl["containerId"], Jdoe)))["downloadItems"]["items"];
            // The admin lists the set by the owner's GUID and finds the new download with status
            // 2.
            Assert.Equal(2, (int)items.Single(i => (string)i["downLoadID"] == id)["status"]);
            // The same set listed under a different user GUID gives 1010.
            Assert.Equal(1010, (int)(await Post("/DM2DownloadHandler/GetDownloads", Downloads((int)dl["containerId"], "11111111-1111-1111-1111-111111111111")))["errList"][0]["errorCode"]);

            // A completion callback reporting Failed has no errors, and isDownloadComplete then
            // answers with the plain text "3".
            Assert.Empty((await Post("/DM2DownloadHandler/OnDownloadJobCompleted", "{\"jobId\":" + dl["jobId"] + ",\"status\":\"Failed\"}"))["errList"]);
            Assert.Equal("3", await (await host.Get("/DM2MessagesHandler/isDownloadComplete?downloadId=" + id)).Content.ReadAsStringAsync());
            // A callback for an unknown job id gives 3018.
            Assert.Equal(3018, (int)(await Post("/DM2DownloadHandler/OnDownloadJobCompleted", "{\"jobId\":99999}"))["errList"][0]["errorCode"]);

            // Only the owner may change options (the admin gets 4003), and an unknown id gives
            // 4503.
            Assert.Equal(0, (int)(await Post("/DM2DownloadHandler/EditDownload?downloadId=" + id, "{\"options\":{\"fileFormat\":\"PST\"}}", JdoeToken))["errorCode"]);
            Assert.Equal(4003, (int)(await Post("/DM2DownloadHandler/EditDownload?downloadId=" + id, "{\"options\":{\"fileFormat\":\"CSV\"}}"))["errorCode"]);
            Assert.Equal(4503, (int)(await Post("/DM2DownloadHandler/EditDownload?downloadId=none", "{\"options\":{}}", JdoeToken))["errorCode"]);
            items = (await Post("/DM2DownloadHandler/GetDownloads", Downloads((int)dl["containerId"], Jdoe)))["downloadItems"]["items"];
            // Options are stored as a JSON string, so they are parsed again to read the new
            // fileFormat.
            Assert.Equal("PST", (string)JObject.Parse((string)items.Single(i => (string)i["downLoadID"] == id)["options"])["fileFormat"]);
        }

        [Fact]
        public async Task DL_4_MetadataOfTheNamedItem()
        {
            JToken item = (await Post("/DM2DownloadHandler/GetDataContractResultItemsMetaData", "{\"itemId\":\"doc-1503\"}"))["resultItem"].Single();
            // All four fields are compared in one tuple, so a mismatch shows them side by side.
            Assert.Equal(("quokka-b.txt", "/q1501", 4L, 1769904000L), ((string)item["fileName"], (string)item["filePath"], (long)item["sizeKB"], (long)item["modifiedTime"]));
        }

        [Fact]
        public async Task WS_1_2_AnalyticsServersByCloudClientRoleAndPermission()
        {
            // Only cloud ids below 1000 are compared, so servers with larger ids do not affect the
            // check.
            Assert.Equal(new[] { 10, 20 }, (await Get("/WebSearch/GetAnalyticsServers"))["listOfCIServer"].Select(s => (int)s["cloudID"]).Where(id => id < 1000));
            Assert.Equal(new[] { 20 }, (await Get("/WebSearch/GetAnalyticsServerById?cloudId=20"))["listOfCIServer"].Select(s => (int)s["cloudID"]));
            Assert.Equal(new[] { 10 }, (await Get("/WebSearch/GetAnalyticsServerByIndexServerClientId?indexserverClientId=5"))["listOfCIServer"].Select(s => (int)s["cloudID"]));
            Assert.Empty((await Get("/WebSearch/GetAnalyticsServerByRoleAndId?rolename=OtherRole&cloudId=10"))["listOfCIServer"]);
            // Asks for servers that have permission 31 and the EdgeRole role. Only cloudType is
            // appended per call.
            string query = "/WebSearch/AnalyticsServersWithPermission?permissionId=31&cloudId=0&roleIds=EdgeRole&roleOp=AND&cloudType=";
            // For JdoeToken with cloudType 0 only server 20 qualifies. Type 1 returns none, and so
            // does the admin with type 0.
            Assert.Equal(new[] { 20 }, (await Get(query + "0", JdoeToken))["indexServers"].Select(s => (int)s["cloudID"]));
            Assert.Empty((await Get(query + "1", JdoeToken))["indexServers"]);
            Assert.Empty((await Get(query + "0"))["indexServers"]);
        }

        [Fact]
        public async Task WS_3_SoapEnvelopeGivesTheSearchRequest()
        {
            // The envelope is sent as text/plain with no Authtoken header and comes back as the
            // search request JSON.
            JToken req = await HostFixture.Json(await host.Client.PostAsync("/WebSearch/convertSOAPXml", new StringContent(Soap, Encoding.UTF8, "text/plain")));
            Assert.Equal("quokka", (string)req["advSearchGrp"]["cvSearchKeyword"]["keyword"]);
        }

        [Fact]
        public async Task WS_4_ClientNameSuggestionsByPrefixPagedOrExact()
        {
            // An empty name with a page size of 100 lists all suggestions for the paging check
            // below.
            string[] all = Ids((await Get("/WebSearch/getClientNameSuggestions?siteModeVal=9&name=&offset=0&pageSize=100&exactMatch=0"))["galaxyEntity"], "clientName").ToArray();
            Assert.Contains("fileserver01", all);
            // offset 1 and pageSize 2 must equal the second and third entries of the full list, so
            // the order is expected to stay the same between calls.
            Assert.Equal(all.Skip(1).Take(2), Ids((await Get("/WebSearch/getClientNameSuggestions?siteModeVal=9&name=&offset=1&pageSize=2&exactMatch=0"))["galaxyEntity"], "clientName"));
            // The prefix match ignores case. An exact match of "scr" finds nothing because no
            // client is named that.
            Assert.Equal(new[] { "scratch01" }, Ids((await Get("/WebSearch/getClientNameSuggestions?siteModeVal=9&name=SCR&offset=0&pageSize=5&exactMatch=0"))["galaxyEntity"], "clientName"));
            Assert.Empty((await Get("/WebSearch/getClientNameSuggestions?siteModeVal=9&name=scr&offset=0&pageSize=5&exactMatch=1"))["galaxyEntity"]);
        }

        [Fact]
        public async Task WS_5_LegalHoldJobHoldsTheItems()
        {
            JToken resp = await Post("/WebSearch/submitLegalHoldJob", "{\"operationType\":\"ADD\",\"container\":{\"legalHold\":{\"id\":\"hold-1501\"}},\"resultItems\":{\"resultItem\":[{\"ResultItemID\":\"doc-1504\"}]}}");
            // The job id comes back as a string in genericRespObject.
            Assert.True(int.Parse((string)resp["genericRespObject"]) > 0);
            // Searching for the hold id shows the item is now held.
            JToken held = await Post("/DM2MessagesHandler/processSearchRequest", "{\"advSearchGrp\":{\"cvSearchKeyword\":{\"keyword\":\"LEGALHOLD:hold-1501\"}}}");
            Assert.Equal(new[] { "doc-1504" }, Ids(held["searchResult"]["resultItem"], "documentId"));
            // With no operation type and no hold id the job is refused with 5007.
            Assert.Equal(5007, (int)(await Post("/WebSearch/submitLegalHoldJob", "{\"container\":{},\"resultItems\":{\"resultItem\":[{\"ResultItemID\":\"doc-1504\"}]}}"))["errList"][0]["errorCode"]);
        }

        [Fact]
        public async Task WS_6_9_ReviewSetGetsTemplateOrSoapResultsAsAJob()
        {
            // A template search fills the new review set "Quokka 1570", and the job id is reported
            // in errList as a customMap entry named JobId.
            JToken resp = await Get("/WebSearch/addItemsToReviewSet?templatename=FilesOfClient&keyword=quokka&containerName=Quokka%201570&clientid=1501");
            Assert.Equal("JobId", (string)resp["errList"][0]["customMap"]["name"]);
            // An extra unknown parameter makes the request fail with 3027.
            Assert.Equal(3027, (int)(await Get("/WebSearch/addItemsToReviewSet?templatename=FilesOfClient&keyword=quokka&containerName=Quokka%201572&clientid=1501&bogus=1"))["errList"][0]["errorCode"]);
            // The set is found by name, so Single needs the name to be unique among the admin's
            // containers.
            int id = (int)(await Post("/DM2MessagesHandler/GetContainers", "{}"))["containers"].Single(c => (string)c["containerName"] == "Quokka 1570")["containerId"];
            string items = "{\"containerOpReq\":{\"container\":{\"containerId\":" + id + "}}}";
            Assert.Equal(new[] { "doc-1501", "doc-1502", "doc-1503", "doc-1504" }, Ids((await Post("/WebSearch/GetContainerItems", items))["resultItems"]["resultItem"]));
            // Another user reading the admin's set gets 1003.
            Assert.Equal(1003, (int)(await Post("/WebSearch/GetContainerItems", items, JdoeToken))["errList"][0]["errorCode"]);

            // With isSoapXML=true the body is taken as the SOAP envelope rather than JSON.
            HttpResponseMessage soap = await host.Client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/WebSearch/addSearchResultsToReviewSet?containerName=Quokka%201571&isSoapXML=true")
            {
                Content = new StringContent(Soap, Encoding.UTF8, "text/plain"),
                Headers = { { "Authtoken", HostFixture.AdminToken } }
            });
            Assert.Equal("JobId", (string)(await HostFixture.Json(soap))["errList"][0]["customMap"]["name"]);
        }

        [Fact]
        public async Task WS_7_LoggedInUserComesFromTheToken()
        {
            // The user is resolved from the token alone. With no token the reply body is empty.
            Assert.Equal(Jdoe, (string)(await Get("/WebSearch/getLoggedInUserInfo", JdoeToken))["userGuid"]);
            Assert.Equal("jdoe", (string)(await Get("/WebSearch/getLoggedInUserFromContext", JdoeToken))["sessionDetail"]["userName"]);
            Assert.Equal(string.Empty, await (await host.Get("/WebSearch/getLoggedInUserInfo", null)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task WS_8_TemplateSearchFillsTheTemplateParameters()
        {
            // With offset 1 and pagesize 2, totalHits still counts all four matches while only two
            // items are returned.
            HttpResponseMessage ok = await host.Get("/WebSearch/TemplateSearch?templatename=FilesOfClient&keyword=quokka&offset=1&pagesize=2&clientid=1501");
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            JToken resp = await HostFixture.Json(ok);
            Assert.Equal((4L, 2), ((long)resp["proccessingInfo"]["totalHits"], resp["searchResult"]["resultItem"].Count()));
            // An unknown template gives 3025, and a call with no token gives 3029.
            Assert.Equal(3025, (int)(await Get("/WebSearch/TemplateSearch?templatename=None&keyword=x&offset=0&pagesize=2"))["errList"][0]["errorCode"]);
            Assert.Equal(3029, (int)(await Get("/WebSearch/TemplateSearch?templatename=FilesOfClient&keyword=x&offset=0&pagesize=2&clientid=1", null))["errList"][0]["errorCode"]);
            // An unknown extra parameter is an HTTP 400 with exactly one error, 3027.
            HttpResponseMessage bogus = await host.Get("/WebSearch/TemplateSearch?templatename=FilesOfClient&keyword=quokka&offset=0&pagesize=2&clientid=1501&bogus=1");
            Assert.Equal(HttpStatusCode.BadRequest, bogus.StatusCode);
            Assert.Equal(3027, (int)(await HostFixture.Json(bogus))["errList"].Single()["errorCode"]);
        }

        [Fact]
        public async Task WS_8_RawQueryOfATemplateNarrowsTheSearch()
        {
            // rawquery is added on top of the keyword and leaves two documents, sorted before
            // comparing.
            JToken resp = await Get("/WebSearch/TemplateSearch?templatename=RawQuery&keyword=quokka&offset=0&pagesize=10&rawquery=FILE_NAME:quokka-b.txt");
            Assert.Equal(new[] { "doc-1502", "doc-1503" }, resp["searchResult"]["resultItem"].Select(i => (string)i["documentId"]).OrderBy(d => d));
        }
    }
}
