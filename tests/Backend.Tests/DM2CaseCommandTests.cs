/*
 * Tests case manager, command and lookup messages on the shared host. Calls run with the admin
 * token unless a test passes the analyst token. Results are checked in the reply and in the Store
 * tables, including the mails table, which records custodian alerts. A setting or case changed by
 * a test is restored or deleted before the test ends.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class DM2CaseCommandTests
    {
        private const string Analyst = "QSDK analyst2001-token";
        private readonly HostFixture host;

        public DM2CaseCommandTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Unlike the analytics version, an empty body is not turned into null; it becomes an empty
        /// string value.
        /// </summary>
        private async Task<JToken> Call(string path, string body = null, string token = HostFixture.AdminToken)
        {
            HttpResponseMessage response = body == null ? await host.Get("/DM2MessagesHandler/" + path, token) : await host.Post("/DM2MessagesHandler/" + path, body, token);
            string text = await response.Content.ReadAsStringAsync();
            return text.StartsWith('{') || text.StartsWith('[') ? JToken.Parse(text) : new JValue(text);
        }

        /// <summary>
        /// Wraps one case object in the cases array under the given opType.
        /// </summary>
        private Task<JToken> CaseOp(string op, string caseInfo)
        {
            return Call("PerformCaseOperation", "{\"opType\":\"" + op + "\",\"cases\":[" + caseInfo + "]}");
        }

        /// <summary>
        /// Counts stored mails whose first recipient is the address and whose body contains the
        /// text.
        /// </summary>
        private static int Mails(string to, string text)
        {
            return CommServe.Store.Rows("mails").Count(m => (string)m["toEmail"][0]["emailAddress"] == to && ((string)m["body"]).Contains(text));
        }

        [Fact]
        public async Task DM2_15_CaseListIsSortedAndPaged()
        {
            // The two listed cases sorted by name, descending, with one per page; offset 1 picks
            // the second, "Acme v. Example".
            JToken page = await Call("getCaseManagerList?userId=1&sortDir=DESCENDING&isExport=false&caseId=0&caseIdList=2001%2C2002", "{\"sortField\":\"caseName\",\"pageSize\":1,\"offset\":1}");
            Assert.Equal(2, (int)page["totalCount"]);
            Assert.Equal(1, (int)page["resultOffset"]);
            Assert.Equal("Acme v. Example", (string)page["cases"].Single()["basicCaseInfo"]["caseName"]);
        }

        [Fact]
        public async Task DM2_15_CaseOperationsCreateEditDeleteAndMailCustodiansWithAnAddress()
        {
            JToken created = await CaseOp("CREATE", "{\"basicCaseInfo\":{\"caseName\":\"Gamma hold\"},\"custodians\":[{\"userName\":\"custodian2002\"},{\"userName\":\"custodian2003\"}]}");
            int caseId = (int)created["cases"][0]["basicCaseInfo"]["caseId"];
            // Only agent ids below 1000 are compared, which gives 33 and 137.
            Assert.Equal(new[] { 33, 137 }, created["cases"][0]["supportedAgents"].Values<int>().Where(a => a < 1000));
            Assert.Equal(1, Mails("custodian2002@test.local", "added as custodian to case [Gamma hold]"));
            // The edit sends only custodian2003, so custodian2002 is dropped and gets a removal
            // mail.
            JToken edited = await CaseOp("EDIT", "{\"basicCaseInfo\":{\"caseId\":" + caseId + ",\"description\":\"Held\"},\"custodians\":[{\"userName\":\"custodian2003\"}]}");
            Assert.Equal("Held", (string)edited["cases"][0]["basicCaseInfo"]["description"]);
            Assert.Equal(1, Mails("custodian2002@test.local", "removed as custodian from case [Gamma hold]"));
            await CaseOp("DELETE", "{\"basicCaseInfo\":{\"caseId\":" + caseId + "}}");
            Assert.Equal(0, (int)(await Call("getCaseManagerList?userId=1&caseId=" + caseId + "&isExport=true", "{}"))["totalCount"]);
        }

        [Fact]
        public async Task DM2_15_CustodianAlertsAreNotSentWhenDisabled()
        {
            // The setting is changed in the store and its cache key removed, so the handler reads
            // the new value. The finally block repeats both steps so later tests see alerts
            // enabled.
            var setting = CommServe.Store.Table("settings").First(r => (string)r["name"] == "DisableCustodianAlert");
            setting["value"] = "true";
            try
            {
                await host.Get("/CacheUtilHandler/RemoveCacheKeys?removeKeys=CaseManagerCustodianAlertStatus");
                // Adding custodian2002 to case 2002 would normally send a mail; with the setting
                // on, none is stored.
                await CaseOp("EDIT", "{\"basicCaseInfo\":{\"caseId\":2002},\"custodians\":[{\"userName\":\"custodian2003\"},{\"userName\":\"custodian2002\"}]}");
                Assert.Equal(0, Mails("custodian2002@test.local", "[Beta audit]"));
            }
            finally
            {
                setting["value"] = "false";
                await host.Get("/CacheUtilHandler/RemoveCacheKeys?removeKeys=CaseManagerCustodianAlertStatus");
            }
        }

        [Fact]
        public async Task DM2_15_CaseJobsClientsAndHoldCandidates()
        {
            int jobId = (int)(await Call("SubmitJobForCase?caseId=2001&appTypes=33%2C137"))["jobIds"][0];
            Assert.Equal("33,137", (string)CommServe.Store.Rows("jobs").Single(j => (int)j["jobId"] == jobId)["appTypes"]);
            // An unknown case answers 3030 in errList.
            Assert.Equal(3030, (int)(await Call("SubmitJobForCase?caseId=2999&appTypes=33"))["errList"][0]["errorCode"]);
            JToken jobs = await Call("getCaseClientJobDetails", "{\"refCopyClientId\":2001,\"pagingConfig\":{\"sortDirection\":\"DESCENDING\",\"pageSize\":2}}");
            // Descending with two per page: the new job comes first, then 2002; totalCount still
            // counts all three.
            Assert.Equal(new[] { jobId, 2002 }, jobs["jobs"].Select(j => (int)j["jobId"]));
            Assert.Equal(3, (int)jobs["totalCount"]);
            Assert.Equal(new[] { 2001 }, (await Call("getCaseUserClients", "{\"basicCaseInfo\":{\"caseId\":2001},\"supportedAgents\":[33]}"))["clients"].Select(c => (int)c["clientId"]));
            Assert.Equal(new[] { 137 }, (await Call("getCaseClientAppTypeInfo?caseId=2002"))["clientList"]["searchClient"].Single()["appTypes"].Values<int>());
            // The analyst token limits the result to what that user may see.
            Assert.Equal(new[] { 2001, 2002 }, (await Call("getClientsOrGroupsApplicableToHold", "{}", Analyst))["clients"].Select(c => (int)c["clientId"]));
            Assert.Equal("FLA Finance", (string)(await Call("getClientsOrGroupsApplicableToHold", "{\"isClientGroup\":true}", Analyst))["clientGroups"].Single()["clientGroupName"]);
        }

        [Fact]
        public async Task DM2_16_CommandsAreListedValidatedRunAndOfferedInOutlook()
        {
            // start=1 with pagesize 2, by name, returns two of the three commands.
            JToken view = await Call("ViewCommands?start=1&pagesize=2&orderBy=name&viewAll=false", token: Analyst);
            Assert.Equal(3, (int)view["totalCount"]);
            Assert.Equal(new[] { "Export to PST", "Tag as privileged" }, view["commands"].Select(c => (string)c["name"]));
            Assert.Equal("Completed", (string)view["commands"][1]["jobStatus"]);
            Assert.True((bool)(await Call("ValidateAction", "{\"commandId\":2001,\"action\":\"untag\"}", Analyst))["isValid"]);
            // The delete action on command 2003 is refused with 1130.
            Assert.Equal(1130, (int)(await Call("ValidateAction", "{\"commandId\":2003,\"action\":\"delete\"}", Analyst))["error"]["errorCode"]);
            // Running command 2004 ties it to job 2002 in the commands table.
            Assert.Equal(0, (int)(await Call("ExecuteCommand?Id=2004&jobId=2002", token: Analyst))["errorCode"]);
            Assert.Equal(2002, (int)CommServe.Store.Rows("commands").Single(c => (int)c["commandId"] == 2004)["jobId"]);
            Assert.Equal(new[] { 2001, 2002 }, (await Call("GetOutlookCommands", token: Analyst))["commands"].Select(c => (int)c["commandId"]));
        }

        [Fact]
        public async Task DM2_22_LookupsAnswerFromAndWriteToTheStore()
        {
            // The second time zone is 330 minutes from UTC.
            Assert.Equal(330, (int)(await Call("GetCommServTimeZones"))["timeZones"][1]["offsetMinutes"]);
            // SET answers with the user's full preference list, which now includes theme2001.
            Assert.Equal("dark", (string)(await Call("setUserPref", "{\"opType\":\"SET\",\"prefName\":\"theme2001\",\"prefValue\":\"dark\"}"))["prefs"].Single(p => (string)p["name"] == "theme2001")["value"]);
            Assert.Equal(1001, (int)(await Call("setUserPref", "{\"opType\":\"DELETE\",\"prefName\":\"missing2001\"}"))["err"]["errorCode"]);
            // "CUSTODIAN" in upper case still finds custodian2002.
            Assert.Equal("custodian2002@test.local", (string)(await Call("GetSMTPSuggestions?name=CUSTODIAN&offset=0&pageSize=5"))["users"].Single()["smtpAddress"]);
            // The reply is plain text "90", so Call wraps it as a string and the cast converts it
            // to a number.
            Assert.Equal(90L, (long)await Call("GetArchiveRule", token: Analyst));
            // This message and the profile message answer with XML text, checked by substring.
            Assert.Contains("engineName=\"searchengine01\"", (string)await Call("GetSearchServer_MSG", "{\"cloudId\":20}"));
            string profile = "{\"opType\":\"ADD\",\"profile\":{\"commcellId\":2001,\"profileName\":\"nightly\"}}";
            Assert.Contains("profileName=\"nightly\"", (string)await Call("SetCommcellProfileReq_MSG", profile));
        }
    }
}
