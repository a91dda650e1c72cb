/*
 * Drives the eDiscovery HTTP handler end to end through the shared in-process host, and checks
 * each answer against rows read straight from the store. The Get and Post helpers prefix the
 * handler path, require HTTP 200 and parse the body, so business failures are asserted through
 * result or errorCode fields in a successful response. The tests change shared data by creating
 * definitions, updating and deleting tasks, and queuing messages and jobs. They therefore read
 * rows by their own ids, or take the newest matching row, rather than relying on fixed row counts
 * or positions.
 */
using System.Net;
using CommServe;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class EdiscoveryRequestTests
    {
        /// <summary>
        /// Sent in place of the admin token to act as a second user; RetryRequestManagerAction
        /// succeeds with it where the admin token is refused.
        /// </summary>
        private const string JdoeToken = "QSDK jdoe-token";
        private readonly HostFixture host;

        public EdiscoveryRequestTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Always asserts 200 before parsing, so a test that needs the raw status code, such as a
        /// 400 check, has to call host directly.
        /// </summary>
        private async Task<JToken> Get(string call, string token = HostFixture.AdminToken)
        {
            HttpResponseMessage response = await host.Get("/EdiscoveryHandler/" + call, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        /// <summary>
        /// Serializes the anonymous body with JToken.FromObject, so member names become the JSON
        /// property names the handler reads.
        /// </summary>
        private async Task<JToken> Post(string call, object body, string token = HostFixture.AdminToken)
        {
            HttpResponseMessage response = await host.Post("/EdiscoveryHandler/" + call, JToken.FromObject(body).ToString(), token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        /// <summary>
        /// Single throws when no task row or more than one row has the id, so a deleted task makes
        /// the calling test fail here.
        /// </summary>
        private static JObject Task(int taskId)
        {
            return Store.Rows("tasks").Single(t => (int)t["taskId"] == taskId);
        }

        [Fact]
        public async Task ED_1_CaseManagerClientPropertiesAndHolds()
        {
            // The client id is reused as the case id below, and the client name is expected to be
            // the case name built from it.
            JToken props = await Get("GetCaseManagerClientProperties?clientId=7001");
            Assert.Equal("case-7001", (string)props["eDiscoveryClientProps"].Single()["eDiscoveryClient"]["clientName"]);
            JToken holds = await Get("GetCaseManagerHold?caseId=7001");
            Assert.Equal(7101, (int)holds["holdInfo"].Single()["subclientId"]);
        }

        [Fact]
        public async Task ED_2_CaseDefinitionsPerHoldTypeAreEditedAndHardDeleted()
        {
            // Mode 1 creates; one request lists two hold types and is expected to produce one
            // stored definition per type.
            var create = new
            {
                mode = 1,
                cmDef = new
                {
                    caseId = 7002, name = "custodians",
                    defXml = new { holdInfo = new[] { new { holdType = 2 }, new { holdType = 5 } } }
                }
            };
            // A result of 0 means success; the refused case in the next test returns 1.
            JToken created = await Post("CaseDefinitions", create);
            Assert.Equal(0, (int)created["result"]);
            List<JObject> defs = Store.Rows("definitions").Where(d => (int)d["caseId"] == 7002).ToList();
            // Each definition is named after the request name plus a per-type suffix; the names
            // are sorted before comparing because store order isn't asserted.
            Assert.Equal(new[] { "custodians_cmHoldTypeEFS", "custodians_cmHoldTypeMailBox" }, defs.Select(d => (string)d["name"]).OrderBy(n => n));
            // Each split definition keeps exactly one holdInfo entry whose new subclient belongs
            // to client 7002, the same number as the case id.
            List<int> holdSubclients = defs.Select(d => (int)d["defXml"]["holdInfo"].Single()["subclientId"]).ToList();
            Assert.All(holdSubclients, id => Assert.Contains(Store.Rows("subclients"), s => (int)s["subclientId"] == id && (int)s["clientId"] == 7002));

            int defId = (int)defs.Single(d => (string)d["name"] == "custodians_cmHoldTypeMailBox")["id"];
            // Mode 2 edits by id, renaming the definition and pointing its single hold at the
            // first subclient created above.
            var edit = new { mode = 2, cmDef = new { id = defId, caseId = 7002, name = "mail-custodians", defXml = new { holdInfo = new[] { new { holdType = 2, subclientId = holdSubclients[0] } } } } };
            Assert.Equal(0, (int)(await Post("CaseDefinitions", edit))["result"]);
            // Mode 4 reads the definition back and returns it inside a cmDef array.
            JToken details = await Post("CaseDefinitions", new { mode = 4, cmDef = new { id = defId, caseId = 7002 } });
            Assert.Equal("mail-custodians", (string)details["cmDef"].Single()["name"]);

            // Mode 3 deletes the definition, and a later mode 4 read finds nothing, so the row is
            // removed rather than flagged.
            Assert.Equal(0, (int)(await Post("CaseDefinitions", new { mode = 3, cmDef = new { id = defId, caseId = 7002 } }))["result"]);
            Assert.Empty((await Post("CaseDefinitions", new { mode = 4, cmDef = new { id = defId, caseId = 7002 } }))["cmDef"]);
            // Assert.Equal compares sequences in order, so the audit rows for entity type 160 must
            // appear as create, edit, then hard delete.
            Assert.Equal(new[] { "CM_DEFINITION_OP_CREATE", "CM_DEFINITION_OP_EDIT", "CM_DEFINITION_OP_DELETE_CASE_HARD" },
                Store.Rows("audits").Where(a => (int)a["entityType"] == 160 && (int)a["entityId"] == defId).Select(a => (string)a["operation"]));

            // Mixing a hold type 1 entry that carries an appName with a type 2 entry is expected
            // to store one definition under the bare name, with no per-type split.
            var mixed = new { mode = 1, cmDef = new { caseId = 7002, name = "mixed", defXml = new { holdInfo = new object[] { new { holdType = 2 }, new { holdType = 1, appName = "Windows File System" } } } } };
            Assert.Equal(0, (int)(await Post("CaseDefinitions", mixed))["result"]);
            Assert.Equal(new[] { "mixed" }, Store.Rows("definitions").Where(d => ((string)d["name"]).StartsWith("mixed")).Select(d => (string)d["name"]));
        }

        [Fact]
        public async Task ED_2_CaseDefinitionWithoutCaseIsRefused()
        {
            // With no caseId the request still returns HTTP 200, but with result 1 and a fixed
            // error string.
            JToken resp = await Post("CaseDefinitions", new { mode = 1, cmDef = new { name = "nocase", defXml = new { holdInfo = new[] { new { holdType = 2 } } } } });
            Assert.Equal(1, (int)resp["result"]);
            Assert.Equal("caseId is not provided.", (string)resp["errorString"]);
        }

        [Fact]
        public async Task ED_3_EntityExtractionRuleSetOfAPropertyLevel()
        {
            JToken rules = await Get("GetEntityExtractionRulesSet?propertyLevel=1");
            // The container names must come back in exactly this order for property level 1.
            Assert.Equal(new[] { "PII-7401", "Finance-7402" }, rules["container"].Select(c => (string)c["containerName"]));
        }

        [Fact]
        public async Task ED_4_RequestIsCreatedAndConfigured()
        {
            // Admin is expected to become owner id 1, and a new task starts with status "Created"
            // in its taskProps name/value list.
            JToken created = await Post("CreateEDiscoveryTask", new { taskName = "request-7-created", type = "export", items = new[] { "doc-7601" } });
            JToken task = created["taskDetail"].Single();
            int taskId = (int)task["taskInfo"]["taskId"];
            Assert.Equal(1, (int)task["taskInfo"]["ownerId"]);
            Assert.Equal("Created", (string)task["taskProps"].Single(p => (string)p["attrName"] == "status")["attrVal"]);

            // The configured nameValues end up as keys of the stored task's properties object, and
            // the status moves to "Configured".
            var configure = new { taskId, properties = new { nameValues = new[] { new { name = "workflowName", value = "RequestAction7202" } } } };
            JToken configured = (await Post("ConfigureEDiscoveryTask", configure))["taskDetail"].Single();
            Assert.Equal("Configured", (string)configured["taskProps"].Single(p => (string)p["attrName"] == "status")["attrVal"]);
            Assert.Equal("RequestAction7202", (string)Task(taskId)["properties"]["workflowName"]);
        }

        [Fact]
        public async Task ED_4_EmptyOrNamelessRequestAnswers400()
        {
            // Covers an empty body, a create body without a taskName, and a configure body with
            // only a taskId; each must be rejected with 400 before any task is touched.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.Post("/EdiscoveryHandler/CreateEDiscoveryTask", "", HostFixture.AdminToken)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await host.Post("/EdiscoveryHandler/CreateEDiscoveryTask", "{\"type\":\"export\"}", HostFixture.AdminToken)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await host.Post("/EdiscoveryHandler/ConfigureEDiscoveryTask", "{\"taskId\":7999}", HostFixture.AdminToken)).StatusCode);
        }

        [Fact]
        public async Task ED_5_RequestsAreListedByStatusUpdatedAndDeleted()
        {
            // Task 7502 starts in Review; no other test in this class reads it, so deleting it
            // below doesn't affect the rest.
            Assert.Contains(7502, (await Get("getRequestList?statusType=Review"))["taskDetail"].Select(t => (int)t["taskInfo"]["taskId"]));
            // UpdateTask takes its id from the query string and applies every nameValue; "status"
            // moves the task between lists, and other names such as reviewer are stored as
            // properties.
            JToken updated = await Post("UpdateTask?strTaskId=7502", new { nameValues = new[] { new { name = "status", value = "Approved" }, new { name = "reviewer", value = "admin" } } });
            Assert.Equal(0, (int)updated["errorCode"]);
            Assert.DoesNotContain(7502, (await Get("getRequestList?statusType=Review"))["taskDetail"].Select(t => (int)t["taskInfo"]["taskId"]));
            Assert.Contains(7502, (await Get("getRequestList?statusType=Approved"))["taskDetail"].Select(t => (int)t["taskInfo"]["taskId"]));
            Assert.Equal("admin", (string)Task(7502)["properties"]["reviewer"]);

            // DeleteTask reports its code under msg; the second delete of the same id answers 3
            // because the task is gone.
            Assert.Equal(0, (int)(await Get("DeleteTask?TaskId=7502"))["msg"]["errorCode"]);
            Assert.DoesNotContain(Store.Rows("tasks"), t => (int)t["taskId"] == 7502);
            Assert.Equal(3, (int)(await Get("DeleteTask?TaskId=7502"))["msg"]["errorCode"]);
        }

        [Fact]
        public async Task ED_6_ExportDeleteProceedAndWorkflowActOnTheRequestItems()
        {
            // An empty errList means the export was queued; its message is the last one stored
            // with token 57.
            Assert.Empty((await Get("ExportByTaskId?TaskId=7501"))["errList"]);
            // The (int?) cast returns null for rows without a token instead of throwing, and Last
            // picks the newest because other tests can queue messages with the same token.
            JObject export = Store.Rows("messages").Last(m => (int?)m["token"] == 57);
            Assert.Equal(7001, (int)export["clientId"]);
            // The request's item ids are expected in the message XML as one comma-joined list.
            Assert.Contains("doc-7601,doc-7602", (string)export["xml"]);
            // Exporting also creates a share at a path built from the task id, granted to user 2.
            Assert.Contains(Store.Rows("shares"), s => (string)s["path"] == "/exports/request-7501" && (int)s["userId"] == 2);

            Assert.Equal(0, (int)(await Get("DeleteByTaskId?TaskId=7501"))["errorCode"]);
            // Deleting items queues a token 14 message whose XML names the task id.
            Assert.Contains("EDiscoveryDeleteItemsReq taskId=\"7501\"", (string)Store.Rows("messages").Last(m => (int?)m["token"] == 14)["xml"]);

            JToken proceeded = await Get("ProceedByTaskId?TaskId=7501");
            // Proceeding starts a Workflow job using the workflowName stored on the task and moves
            // the task to ActionSubmitted.
            JObject actionJob = Store.Rows("jobs").Single(j => (long)j["jobId"] == (long)proceeded["jobId"]);
            Assert.Equal(new object[] { "Workflow", "RequestAction7202", 7010 }, new object[] { (string)actionJob["jobType"], (string)actionJob["workflowName"], (int)actionJob["clientId"] });
            Assert.Equal("ActionSubmitted", (string)Task(7501)["status"]);

            JToken invoked = await Get("InvokeWorkflow?TaskId=7501");
            // InvokeWorkflow starts a separate job with a different workflow name from the one
            // Proceed uses.
            Assert.Equal("ExtraCopy", (string)Store.Rows("jobs").Single(j => (long)j["jobId"] == (long)invoked["jobId"])["workflowName"]);
            // A non-numeric TaskId is answered with errorCode 3 in a 200 body, not with an HTTP
            // error.
            Assert.Equal(3, (int)(await Get("ProceedByTaskId?TaskId=abc"))["errorCode"]);
        }

        [Fact]
        public async Task ED_6_RetryIsOnlyForTheOwnerAndDispatchesByType()
        {
            // Builds the retry body around task 7501, with the request type passed in as the
            // "type" attribute.
            object Retry(string type) => new { taskBasicprop = new { taskInfo = new { taskId = 7501 }, taskProps = new[] { new { attrName = "type", attrVal = type } } } };
            // Called with the admin token, the retry is refused with errorCode 8 in errList.
            Assert.Equal(8, (int)(await Post("RetryRequestManagerAction", Retry("export")))["errList"].Single()["errorCode"]);
            Assert.Equal("Export request submitted", (string)(await Post("RetryRequestManagerAction", Retry("export"), JdoeToken))["messageName"]);
            Assert.Equal("Delete request submitted", (string)(await Post("RetryRequestManagerAction", Retry("delete"), JdoeToken))["messageName"]);
            // Any type starting with "action" (here "action-move") goes to the action branch,
            // while an unknown type such as "copy" gets errorCode 3.
            Assert.Equal("Action request submitted", (string)(await Post("RetryRequestManagerAction", Retry("action-move"), JdoeToken))["messageName"]);
            Assert.Equal(3, (int)(await Post("RetryRequestManagerAction", Retry("copy"), JdoeToken))["errList"].Single()["errorCode"]);
        }

        [Fact]
        public async Task ED_7_ActionOnSearchResultsStartsAJob()
        {
            // The search request is passed as a query string, and the resulting job is tied to the
            // given subclient.
            JToken launched = await Post("PerformEDiscoveryActionLaunchTask", new { subClientId = 101, searchRequest = "q=FILE_NAME:roadmap.pptx" });
            Assert.Equal(0, (int)launched["errorCode"]);
            JObject job = Store.Rows("jobs").Single(j => (long)j["jobId"] == (long)launched["jobId"]);
            Assert.Equal(new object[] { "EDiscoveryAction", 101 }, new object[] { (string)job["jobType"], (int)job["subclientId"] });

            // The count is taken just before the call, so the check below proves that exactly one
            // job was added whatever earlier tests stored.
            int jobs = Store.Rows("jobs").Count;
            Assert.Equal(0, (int)(await Post("PerformEDiscoveryRequest", new { subClientId = 201, files = "doc-2001" }))["errorCode"]);
            Assert.Equal(jobs + 1, Store.Rows("jobs").Count);
            // An unknown subclient gets errorCode 3 and, as the asserts are written, no job.
            Assert.Equal(3, (int)(await Post("PerformEDiscoveryRequest", new { subClientId = 7999, files = "doc-2001" }))["errorCode"]);
        }

        [Fact]
        public async Task ED_8_BulkJobStatusOfATask()
        {
            // Starts a job for task 7503 first, so the bulk status has exactly one job to report.
            long jobId = (long)(await Get("ProceedByTaskId?TaskId=7503"))["jobId"];
            JToken status = await Get("GetBulkJobStatus?entityId=7503&entityType=69");
            Assert.Equal(new[] { jobId }, status["jobs"].Select(j => (long)j["jobId"]));
            Assert.Equal("Running", (string)status["jobs"][0]["status"]);
            // The same entity id with entity type 3 is rejected with errorCode 3 instead of
            // returning an empty list.
            Assert.Equal(3, (int)(await Get("GetBulkJobStatus?entityId=7503&entityType=3"))["errList"].Single()["errorCode"]);
        }

        [Fact]
        public async Task ED_9_UpdateDocumentsChangesTheDataSourceDocuments()
        {
            // Each item names a document by contentId and lists the fields to set on it.
            var request = new { items = new[] { new { contentId = "doc-7601", fields = new[] { new { name = "TAGS", value = "reviewed" } } } } };
            Assert.Equal(0, (int)(await Post("UpdateDocuments?datasourceId=7701", request))["errorCode"]);
            // The new value is read back from the index document itself, not from the handler's
            // answer.
            Assert.Equal("reviewed", (string)IndexServer.Document("doc-7601")["TAGS"]);
            // The same request against datasource 7702 fails with errorCode 3.
            Assert.Equal(3, (int)(await Post("UpdateDocuments?datasourceId=7702", request))["errorCode"]);
        }
    }
}
