/*
 * Drives the container endpoints of the DM2 messages handler over HTTP through a shared host
 * fixture, covering a review set from creation to deletion, refusal of callers without access, tag
 * saving and saved searches. Request bodies are built by string concatenation in the small
 * helpers, and answers are read as JToken, so a misspelt field name shows up only as a server
 * error code at run time. The "host" collection puts these classes into one xUnit collection, so
 * they do not run in parallel with each other and see each other's changes to the store.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class DM2ContainerTests
    {
        private const string Handler = "/DM2MessagesHandler/";
        private const string JdoeToken = "QSDK jdoe-token";
        /// <summary>
        /// ReviewSet and QuerySet are container GUIDs that must already exist in the store:
        /// ReviewSet is used for the case-name lookup and as a container UpdateSearchQuery refuses,
        /// and QuerySet is the one whose recent searches are read.
        /// </summary>
        private const string ReviewSet = "c0001502-0000-0000-0000-000000000000";
        private const string QuerySet = "c0001503-0000-0000-0000-000000000000";
        private readonly HostFixture host;

        public DM2ContainerTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Posts to a handler method and parses the reply as JSON; the admin token is the default,
        /// so a test passes another token only where it checks what a non-admin may do.
        /// </summary>
        private async Task<JToken> Post(string method, string json, string token = HostFixture.AdminToken)
        {
            return await HostFixture.Json(await host.Post(Handler + method, json, token));
        }

        /// <summary>
        /// Issues a GET with no token argument and returns the raw body, for handler methods that
        /// answer with plain text or a bare number.
        /// </summary>
        private async Task<string> Text(string pathAndQuery)
        {
            return await (await host.Get(Handler + pathAndQuery)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// container and users are raw JSON fragments spliced in unquoted, so callers must pass a
        /// valid object and array, for example "[{\"userName\":\"jdoe\"}]".
        /// </summary>
        private Task<JToken> Operation(string op, string container, string users = "[]", string token = HostFixture.AdminToken)
        {
            return Post("PerformContainerOperation", "{\"operationType\":\"" + op + "\",\"container\":" + container + ",\"users\":" + users + "}", token);
        }

        /// <summary>
        /// items is a whole JSON member (name and value) appended after the container object, such
        /// as the output of Listed or a "searchRequest" member.
        /// </summary>
        private Task<JToken> ItemOperation(string op, int containerId, string items, string token = HostFixture.AdminToken)
        {
            return Post("PerformContainerItemOperation", "{\"operationType\":\"" + op + "\",\"container\":{\"containerId\":" + containerId + "}," + items + "}", token);
        }

        /// <summary>
        /// Listed("doc-1501","doc-1502") gives
        /// "resultItems":{"resultItem":[{"ResultItemID":"doc-1501"},{"ResultItemID":"doc-1502"}]}.
        /// </summary>
        private static string Listed(params string[] ids)
        {
            return "\"resultItems\":{\"resultItem\":[" + string.Join(",", ids.Select(id => "{\"ResultItemID\":\"" + id + "\"}")) + "]}";
        }

        /// <summary>
        /// Lists the container names visible to the given token, so sharing and deletion can be
        /// checked from one user's view.
        /// </summary>
        private async Task<string[]> Names(string token)
        {
            return (await Post("GetContainers", "{}", token))["containers"].Select(c => (string)c["containerName"]).ToArray();
        }

        [Fact]
        public async Task DM2_13_ReviewSetIsCreatedRenamedSharedFilledAndDeleted()
        {
            // The id and GUID from this first CREATE feed every later step of the test.
            JToken created = (await Operation("CREATE", "{\"containerName\":\"Review 1560\",\"containerType\":\"REVIEWSET\"}"))["container"];
            int id = (int)created["containerId"];
            // A second CREATE with the same name and type must fail with 3019 rather than produce
            // a duplicate.
            Assert.Equal(3019, (int)(await Operation("CREATE", "{\"containerName\":\"Review 1560\",\"containerType\":\"REVIEWSET\"}"))["errList"][0]["errorCode"]);
            await Operation("RENAME", "{\"containerId\":" + id + ",\"containerName\":\"Review 1561\"}");
            // Sharing happens after the rename, so jdoe's container list must show the new name,
            // not the old one.
            await Operation("SHARE", "{\"containerId\":" + id + "}", "[{\"userName\":\"jdoe\"}]");
            Assert.Contains("Review 1561", await Names(JdoeToken));
            // Passing the container id with entityType=0 lists the users it is shared with; only
            // jdoe is expected.
            Assert.Equal(new[] { "jdoe" }, JToken.Parse(await Text("getSharedObjectsOnEntity?entityId=" + id + "&entityType=0"))["users"].Select(u => (string)u["userName"]));

            // jdoe adds two documents through the shared access, and genericRespObject carries the
            // number affected; the admin then deletes one, leaving doc-1501.
            Assert.Equal("2", (string)(await ItemOperation("ADD", id, Listed("doc-1501", "doc-1502"), JdoeToken))["genericRespObject"]);
            Assert.Equal("1", (string)(await ItemOperation("DELETE", id, Listed("doc-1502")))["genericRespObject"]);
            string search = "\"searchRequest\":\"<CVSearchReq><advSearchGrp><cvSearchKeyword keyword='quokka' /></advSearchGrp></CVSearchReq>\"";
            // Adding items by a search request is expected to fail here, with an error log message
            // starting with this prefix.
            Assert.StartsWith("9901CV0X12", (string)(await ItemOperation("ADD", id, search))["errList"][0]["errLogMessage"]);
            string guid = (string)created["containerGuid"];
            // A copy from lastResultSetId 0 with batch sizes of 1 is expected to answer "0" as
            // plain text.
            Assert.Equal("0", await Text("CopyItemsFromDBToRSolr?containerGuid=" + guid + "&lastResultSetId=0&dbBatchSize=1&solrBatchSize=1"));
            JToken analysis = await Post("AnalyseReviewSetData", "{\"containerGuid\":\"" + guid + "\",\"fieldName\":\"FILE_NAME\"}");
            // The analysis counts FILE_NAME values within the review set and returns them as a
            // JSON string inside genericRespObject, so the whole string is compared.
            Assert.Equal("{\"quokka-a.txt\":1,\"quokka-b.txt\":2,\"quokka-c.txt\":1}", (string)analysis["genericRespObject"]);

            // Although the container is shared with jdoe, a delete with jdoe's token is refused
            // with 1010; the admin delete then returns an empty errList and the name disappears.
            Assert.Equal(1010, (int)(await Post("DeleteContainers", "{\"containers\":[{\"containerId\":" + id + "}]}", JdoeToken))["errList"][0]["errorCode"]);
            Assert.Empty((await Post("DeleteContainers", "{\"containers\":[{\"containerId\":" + id + "}]}"))["errList"]);
            Assert.DoesNotContain("Review 1561", await Names(HostFixture.AdminToken));
        }

        [Fact]
        public async Task DM2_13_ContainerCallsNeedAUserWhoMayUseTheContainer()
        {
            // Without a token the handler answers 401, even though the bodies are empty objects.
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Post(Handler + "GetContainers", "{}", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.Post(Handler + "PerformContainerOperation", "{}", null)).StatusCode);
            // Container 1502 is not shared with jdoe, so both an item ADD and a RENAME are refused
            // with 1010.
            Assert.Equal(1010, (int)(await ItemOperation("ADD", 1502, Listed("doc-1503"), JdoeToken))["errList"][0]["errorCode"]);
            Assert.Equal(1010, (int)(await Operation("RENAME", "{\"containerId\":1502,\"containerName\":\"x\"}", "[]", JdoeToken))["errList"][0]["errorCode"]);
            // An unknown GUID makes the copy answer "-1" instead of a count.
            Assert.Equal("-1", await Text("CopyItemsFromDBToRSolr?containerGuid=none&lastResultSetId=0&dbBatchSize=0&solrBatchSize=0"));
            Assert.Equal("Case 1501", await Text("getCaseNamesForReviewSet?containerGuid=" + ReviewSet));
            // An empty body, unlike "{}", gives 1001; this reply uses the lowercase key "errlist".
            Assert.Equal(1001, (int)(await Post("GetComplianceUsersAndGroups", ""))["errlist"][0]["errorCode"]);
            JToken users = (await Post("GetComplianceUsersAndGroups", "{}"))["users"];
            Assert.Contains("jdoe", users.Select(u => (string)u["userName"]));
            // The compliance user list must include jdoe but leave out admin.
            Assert.DoesNotContain("admin", users.Select(u => (string)u["userName"]));
        }

        [Fact]
        public async Task DM2_13_SaveTagAddsAndEditsTagsOfATagSetOnly()
        {
            // SaveTag without a tagId creates a tag in the given set; the returned tagId is then
            // sent with tagSetId=0 to rename it, so an existing tag is edited by id alone.
            JToken tag = JToken.Parse(await Text("SaveTag?tagSetId=1501&name=Urgent&description=now"));
            int tagId = (int)tag["tag"]["tagId"];
            Assert.Equal("Urgent", (string)tag["tag"]["name"]);
            Assert.Equal("Later", (string)JToken.Parse(await Text("SaveTag?tagSetId=0&name=Later&description=&tagId=" + tagId))["tag"]["name"]);
            // Expected refusals: "Hot" in set 1501 gives 3508, in set 1502 gives 3505, and an edit
            // of unknown tag 9999 gives 3506.
            Assert.Equal(3508, (int)JToken.Parse(await Text("SaveTag?tagSetId=1501&name=Hot&description="))["errList"][0]["errorCode"]);
            Assert.Equal(3505, (int)JToken.Parse(await Text("SaveTag?tagSetId=1502&name=Hot&description="))["errList"][0]["errorCode"]);
            Assert.Equal(3506, (int)JToken.Parse(await Text("SaveTag?tagSetId=0&name=Hot&description=&tagId=9999"))["errList"][0]["errorCode"]);
        }

        [Fact]
        public async Task DM2_14_SavedQueryIsTheLatestRecentSearch()
        {
            // genericRespObject of the saved search holds its query id, compared below with the
            // newest recent search.
            JToken saved = await Post("UpdateSearchQuery", "{\"containerGuid\":\"" + QuerySet + "\",\"searchTerms\":\"quokka report\",\"queryXml\":\"<CVSearchReq/>\",\"totalHits\":3}");
            // A page of size 1 from index 0 returns only the newest query, while totalHits still
            // counts all queries for the container, 2 here.
            string recent = "{\"containerOpReq\":{\"userGuid\":\"11111111-1111-1111-1111-111111111111\",\"container\":{\"containerGuid\":\"" + QuerySet + "\"}},\"pagingData\":{\"startIndex\":0,\"pageSize\":1}}";
            JToken resp = await Post("GetRecentSearches", recent);
            Assert.Equal(2, (int)resp["totalHits"]);
            JToken latest = resp["searchQueries"]["searchQueryList"].Single();
            // The tuple compares id, terms and hit count in one assert; totalHits is read as long
            // to match the literal 3L.
            Assert.Equal(((string)saved["genericRespObject"], "quokka report", 3L), ((string)latest["queryId"], (string)latest["searchTerms"], (long)latest["totalHits"]));
            Assert.True((int)latest["createTime"] > 1767225600);
            // UpdateSearchQuery against the review set container is refused with 3018.
            Assert.Equal(3018, (int)(await Post("UpdateSearchQuery", "{\"containerGuid\":\"" + ReviewSet + "\"}"))["errList"][0]["errorCode"]);
        }
    }
}
