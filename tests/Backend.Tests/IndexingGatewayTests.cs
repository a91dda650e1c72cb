/*
 * Checks the indexing gateway handler's answers, which are mostly plain-text values, against the
 * shared in-process host. The Text, Json and Status helpers all send through HostFixture with the
 * admin token. Only the last test inspects status codes; the other helpers read the body whatever
 * the status is.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class IndexingGatewayTests
    {
        private const string Gateway = "/IndexingGatewayHandler/";
        private readonly HostFixture host;

        public IndexingGatewayTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Returns the raw body without checking the status code, so an error page would only show
        /// up as a failed comparison.
        /// </summary>
        private async Task<string> Text(string pathAndQuery)
        {
            return await (await host.Get(Gateway + pathAndQuery)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Sends a GET when no body is given and a POST otherwise, then parses the answer as JSON.
        /// </summary>
        private async Task<JToken> Json(string pathAndQuery, string body = null)
        {
            return await HostFixture.Json(body == null ? await host.Get(Gateway + pathAndQuery) : await host.Post(Gateway + pathAndQuery, body));
        }

        private async Task<HttpStatusCode> Status(string pathAndQuery)
        {
            return (await host.Get(Gateway + pathAndQuery)).StatusCode;
        }

        [Fact]
        public async Task IG_1_SubclientFactsComeFromTheStore()
        {
            // The same subclient answers different facts depending on operationType, 0 through 3,
            // some as plain values and some as XML fragments.
            Assert.Equal("33", await Text("PerformOperationForSubclient?subclientId=6103&operationType=0"));
            Assert.Contains("cloudID=\"6401\"", await Text("PerformOperationForSubclient?subclientId=6103&operationType=1"));
            Assert.Equal("6203", await Text("PerformOperationForSubclient?subclientId=6103&operationType=2"));
            Assert.Contains("datasourceName=\"hr6501\"", await Text("PerformOperationForSubclient?subclientId=6103&operationType=3"));
            JToken details = await Json("GetSubclientDetails?subclientId=6103");
            Assert.Equal(new[] { 6003, 6401 }, new[] { (int)details["clientId"], (int)details["cloudId"] });
            // The answers are lowercase "true" or "false" text, and an unknown subclient gives
            // "false" rather than an error.
            Assert.Equal("true", await Text("IsSubclientValid?subclientId=6103"));
            Assert.Equal("false", await Text("IsSubclientValid?subclientId=6199"));
            // Returns the cycle start time for the given end time as a plain number string.
            Assert.Equal("1767000000", await Text("GetBkpJobCycleStartTime?subclientId=6102&endTime=1767050000"));
        }

        [Fact]
        public async Task IG_2_ClientDetailsGiveNameAndGuid()
        {
            JToken client = await Json("GetClientDetails?clientId=3000");
            Assert.Equal(new[] { "webserver3000", "30003000-0000-0000-0000-000000003000" }, new[] { (string)client["clientName"], (string)client["clientGUID"] });
        }

        [Fact]
        public async Task IG_3_EnginesRolesAndLanguageOfClouds()
        {
            Assert.Contains(6401, (await Json("GetAllCIServers"))["listOfCIServer"].Select(c => (int)c["cloudID"]));
            // Filtering by status 1 is expected to leave exactly one engine.
            Assert.Equal(new[] { "indexnode6004" }, (await Json("GetAnalyticsEnginesInfo?status=1"))["nodes"].Select(n => (string)n["clientName"]));
            Assert.Equal(new[] { "FileSystem Index" }, (await Json("GetAnalyticsRolesInfo?ignoreSystemRoles=true"))["roles"].Select(r => (string)r["roleName"]));
            // Including system roles adds one role to the single role returned when they are
            // ignored.
            Assert.Equal(2, (await Json("GetAnalyticsRolesInfo?ignoreSystemRoles=false"))["roles"].Count());
            Assert.Equal("2", await Text("GetCloudLanguage?cloudId=6401"));
        }

        [Fact]
        public async Task IG_4_ValidArchiveFilesOfAJob()
        {
            Assert.Equal(new[] { "61=2048" }, (await Json("GetValidArchInfoForJob?jobId=6301&commcellId=2"))["nameValues"].Select(n => (string)n["name"] + "=" + (string)n["value"]));
        }

        [Fact]
        public async Task IG_5_GlobalParameterValue()
        {
            Assert.Equal("cs.test.local", await Text("GetGlobalParam?paramName=CommServHostName"));
            // An unknown parameter gives an empty body, not an error status.
            Assert.Equal(string.Empty, await Text("GetGlobalParam?paramName=NoSuchParam"));
        }

        [Fact]
        public async Task IG_6_UserGuidsForSmtpAddresses()
        {
            JToken users = await Json("GetGuidsForSMTPs", "{\"users\":[{\"smtpAddress\":\"jdoe@test.local\"},{\"smtpAddress\":\"nobody@test.local\"}]}");
            // The answer keeps the input order, with one entry per address, and an unknown address
            // gets a null userGuid.
            Assert.Equal(new[] { "22222222-2222-2222-2222-222222222222", null }, users["users"].Select(u => (string)u["userGuid"]));
        }

        [Fact]
        public async Task IG_7_StoredProceduresReadTheirTable()
        {
            // This stored-procedure call takes and returns XML, even though Post labels the body
            // as JSON.
            string xml = await (await host.Post(Gateway + "ExecuteAppMgrSP?messageId=2", "<GetReq clientId=\"6003\"/>")).Content.ReadAsStringAsync();
            Assert.Contains("subclientId=\"6103\"", xml);
            // Filters rows by the given name/value pairs and returns each row as a nameValues
            // list, read here for its clientId.
            JToken rows = await Json("ExecuteDBHandler?messageId=1", "{\"nameValues\":[{\"name\":\"clientName\",\"value\":\"canode6006\"}]}");
            Assert.Equal("6006", (string)rows["nameValueMaps"].Single()["nameValues"].Single(n => (string)n["name"] == "clientId")["value"]);
        }

        [Fact]
        public async Task IG_8_PreviewLocationOfSubclient()
        {
            // An empty userGuid leaves the subclient id alone to decide the preview path.
            Assert.Equal("/previews/laptop6003", await Text("GetPreviewPathBySubclientOrUserId?subclientId=6103&userGuid="));
        }

        [Fact]
        public async Task IG_9_DiscoveryFilterQueryOfASearchRequest()
        {
            string req = "{\"advSearchGrp\":{\"cvSearchKeyword\":{\"keyword\":\"budget\"},\"commonFilter\":[{\"filter\":{\"interFilterOP\":1,\"filters\":[{\"field\":\"CLIENTID\",\"fieldValues\":{\"values\":[\"2\",\"3\"]}},{\"field\":\"FOLDER\",\"fieldValues\":{\"values\":[\"Sent Items\"]}}]}}]}}";
            // Traced: the keyword becomes "(budget)", each filter ORs its values under its field
            // name, a value containing a space is quoted, with interFilterOP 1 the two filter
            // groups are joined by OR, and the result is ANDed with the keyword.
            Assert.Equal("(budget) AND ((CLIENTID:2 OR CLIENTID:3) OR (FOLDER:\"Sent Items\"))", await (await host.Post(Gateway + "RetrieveDiscoveryFilterQuery", req)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task IG_10_DataClassificationPlanSettings()
        {
            Assert.Equal("1", await Text("GetPlanBasedEEInfo?planId=6601"));
            Assert.Equal("6601", await Text("GetDcPlanFromDCPolicy?DCpolicyID=dcp-6601"));
            // With planId 0, passing subclient 6103 still answers "1".
            Assert.Equal("1", await Text("GetPlanBasedEnableExactSearch?planId=0&subclientId=6103"));
        }

        [Fact]
        public async Task IG_11_ExchangeRetentionTagsOfAContainer()
        {
            Assert.Equal(new[] { "Keep 1 year=365" }, (await Json("GetExchangeRetentionTagsInfo?containerId=6801"))["nameValues"].Select(n => (string)n["name"] + "=" + (string)n["value"]));
        }

        [Fact]
        public async Task InvalidSubclientAnswers400AndFailures500()
        {
            // Subclient id 0 is rejected with 400, while unknown ids, a non-numeric id and an
            // unknown message id all end in 500.
            Assert.Equal(HttpStatusCode.BadRequest, await Status("PerformOperationForSubclient?subclientId=0&operationType=2"));
            Assert.Equal(HttpStatusCode.InternalServerError, await Status("GetCloudLanguage?cloudId=6999"));
            Assert.Equal(HttpStatusCode.InternalServerError, await Status("GetBkpJobCycleStartTime?subclientId=abc&endTime=1"));
            Assert.Equal(HttpStatusCode.InternalServerError, await Status("ExecuteDBHandler?messageId=99"));
        }
    }
}
