/*
 * Drives the host's SeaMessagesHandler endpoints end to end, checking their JSON answers and, in
 * places, the rows left in Store. Get and Post prefix the handler path and send
 * HostFixture.AdminToken unless a test passes JdoeToken or null. They return the parsed body, or
 * null for an empty one, so tests that need the HTTP status call host directly. Most tests act on
 * ids in the 5001–5004 range that they read without creating. Depending on the endpoint, errorCode
 * sits at the top level or under error.
 */
using System.Net;
using CommServe;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class SeaConfigTests
    {
        private const string Handler = "/SeaMessagesHandler/";
        /// <summary>
        /// Sent instead of the admin token wherever a test checks what a second caller may see or
        /// change.
        /// </summary>
        private const string JdoeToken = "QSDK jdoe-token";
        private readonly HostFixture host;

        public SeaConfigTests(HostFixture host)
        {
            this.host = host;
        }

        private async Task<JToken> Get(string pathAndQuery, string token = HostFixture.AdminToken)
        {
            string text = await (await host.Get(Handler + pathAndQuery, token)).Content.ReadAsStringAsync();
            // An empty body becomes null instead of reaching JToken.Parse, which throws on empty
            // text; the HTTP status is dropped.
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        private async Task<JToken> Post(string pathAndQuery, string body, string token = HostFixture.AdminToken)
        {
            string text = await (await host.Post(Handler + pathAndQuery, body, token)).Content.ReadAsStringAsync();
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        private async Task<List<int>> DataSources(string token = HostFixture.AdminToken)
        {
            JToken resp = await Get("GetDataSources?datasourceId=0&coreId=0&datasourcetype=0&summary=0&retrieveOnlyIfHandlerExists=false&ignoreFedSearch=false&isEditStr=false", token);
            // Flattens the datasources arrays of every collection into one id list, so a test can
            // ask whether an id is visible to a given token.
            return resp["collections"].SelectMany(c => c["datasources"]).Select(d => (int)d["datasourceId"]).ToList();
        }

        private async Task<long> Found(int datasourceId, string q)
        {
            // Escaped because queries such as Amount:[70 TO 90] or a quoted phrase with a comma
            // contain spaces, brackets, quotes and commas.
            return (long)(await Get($"PerformSearch?datasourceIdStr={datasourceId}&handler=&q={Uri.EscapeDataString(q)}"))["response"]["numFound"];
        }

        [Fact]
        public async Task SEA_8_DataSourcesAreCreatedListedScheduledAndDeleted()
        {
            JToken created = await Post("CreateDataSource", "{\"dataSource\":{\"datasourceName\":\"tickets\",\"datasourceType\":\"JSON\",\"cloudId\":5001,\"clientId\":5001,\"properties\":[{\"propertyName\":\"team\",\"propertyValue\":\"support\"}]}}");
            JToken ds = created["collections"][0]["datasources"][0];
            int id = (int)ds["datasourceId"];
            // The core name is the data source name, an underscore and the new id, so an id of 7
            // would give tickets_7.
            Assert.Equal("tickets_" + id, (string)ds["coreName"]);
            // Creation also writes a subclient row tied to client 5001 from the request.
            Assert.Contains(Store.Rows("subclients"), s => (int)s["subclientId"] == (int)ds["subclientId"] && (int)s["clientId"] == 5001);
            Assert.Contains(id, await DataSources());
            JToken basic = await Get($"GetDataSourcesBasicInfo?datasourceId={id}&coreId=0&type=json&cloudId=5001&retrieveSolrUrl=true&retrieveOnlyIfHandlersExist=false");
            // The first basic-info property is the core URL: the engine's solr base followed by
            // the core name.
            Assert.Equal("http://127.0.0.1:5194/solr/tickets_" + id, (string)basic["dataSources"][0]["properties"][0]["propertyValue"]);
            // This lookup answers the bare id as a JSON string, not an object.
            Assert.Equal(id.ToString(), (string)await Get("GetDataSourceByCloudId?cloudIdStr=5001&propName=team&propValue=support"));
            // Asking for TICKETS finds tickets, so the name check ignores case; 10554 is the same
            // code a duplicate create gets below.
            Assert.Equal(10554, (int)(await Get("isDataSourceNameExists?datasourceName=TICKETS"))["errorCode"]);
            Assert.Equal(",", (string)(await Get("GetApplicationDetails?datasourceType=csv"))["properties"][0]["propertyValue"]);
            await Post("UpdateSchedule", "{\"datasourceId\":" + id + ",\"schedule\":\"daily 02:00\"}");
            // Scheduling is checked through a jobs row of type AnalyticsSchedule for client 5001
            // that carries the submitted schedule text.
            Assert.Contains(Store.Rows("jobs"), j => (string)j["jobType"] == "AnalyticsSchedule" && (int)j["clientId"] == 5001 && (string)j["schedule"] == "daily 02:00");
            int jobId = (int)(await Post($"StartJob?datasourceIdStr={id}&jobId=0&jobOp=FULL", ""))["job"]["jobId"];
            // The history holds exactly the one job just started.
            Assert.Equal(new[] { jobId }, (await Get($"GetDataSourceHistory?datasourceIdStr={id}"))["jobs"].Select(j => (int)j["jobId"]));
            // Without forceDelete the delete is refused with 10555; with forceDelete=true it
            // succeeds and the id drops out of the list.
            Assert.Equal(10555, (int)(await Get($"DeleteDatasource?datasourceIdStr={id}&forceDelete=false"))["errorCode"]);
            Assert.Equal(0, (int)(await Get($"DeleteDatasource?datasourceIdStr={id}&forceDelete=true"))["errorCode"]);
            Assert.DoesNotContain(id, await DataSources());
        }

        [Fact]
        public async Task SEA_8_DuplicateNamesAndOtherUsersDataSourcesAreRefused()
        {
            // hr-records already exists, so create fails with 10554 under error, whereas delete
            // reports errorCode at the top level.
            Assert.Equal(10554, (int)(await Post("CreateDataSource", "{\"dataSource\":{\"datasourceName\":\"hr-records\"}}"))["error"]["errorCode"]);
            // JdoeToken sees no data sources and cannot delete 5001; a request with no token is
            // refused with 1137.
            Assert.Empty(await DataSources(JdoeToken));
            Assert.Equal(10552, (int)(await Get("DeleteDatasource?datasourceIdStr=5001&forceDelete=true", JdoeToken))["errorCode"]);
            Assert.Equal(1137, (int)(await Post("CreateDataSource", "{\"dataSource\":{\"datasourceName\":\"anon\"}}", null))["error"]["errorCode"]);
        }

        [Fact]
        public async Task SEA_9_ConnectionsAreStoredAndDriversListed()
        {
            int id = (int)(await Post("CreateConnection", "{\"connectionName\":\"pg\",\"connectionType\":\"JDBC\",\"url\":\"jdbc:postgresql://127.0.0.1/hr\"}"))["connections"][0]["connectionId"];
            // The stored URL reads back unchanged for the admin, while JdoeToken gets an empty
            // connections array rather than an error.
            Assert.Equal("jdbc:postgresql://127.0.0.1/hr", (string)(await Get($"GetConnection?connectionId={id}"))["connections"].Single()["url"]);
            Assert.Empty((await Get($"GetConnection?connectionId={id}", JdoeToken))["connections"]);
            // The driver class names must come back in exactly this order.
            Assert.Equal(new[] { "org.postgresql.Driver", "com.mysql.cj.jdbc.Driver" }, (await Get("GetJDBCDrivers?cloudIdStr=5001"))["drivers"].Values<string>());
        }

        [Fact]
        public async Task SEA_10_CrawlJobsStartStopAndStatusSyncs()
        {
            JToken started = await Post("StartJob?datasourceIdStr=5004&jobId=0&jobOp=FULL", "");
            int jobId = (int)started["job"]["jobId"];
            // With a jobId the status sits under job; with an empty jobId, as below, it sits at
            // the top level.
            Assert.Equal("Running", (string)(await Get($"GetStatus?datasourceIdStr=5004&jobId={jobId}"))["job"]["status"]);
            // A refresh call from the admin answers "1" in genericRespObject and leaves the job
            // Running.
            Assert.Equal("1", (string)(await Get("SyncDataSource?authCode=&isRefreshCall=true"))["genericRespObject"]);
            Assert.Equal("Running", (string)(await Get("GetStatus?datasourceIdStr=5004&jobId="))["status"]);
            Assert.Equal("Killed", (string)(await Get($"StopJob?datasourceIdStr=5004&jobId={jobId}&jobOp=FULL"))["status"]);
            // Stopping a job that is already stopped fails with 10552 instead of answering Killed
            // again.
            Assert.Equal(10552, (int)(await Get($"StopJob?datasourceIdStr=5004&jobId={jobId}&jobOp=FULL"))["error"]["errorCode"]);
            // SetStatus takes the new status from the JSON body, and GetStatus then reports it.
            Assert.Equal(0, (int)(await Post("SetStatus?datasourceIdStr=5004", "{\"status\":\"Idle\"}"))["errorCode"]);
            Assert.Equal("Idle", (string)(await Get("GetStatus?datasourceIdStr=5004&jobId="))["status"]);
        }

        [Fact]
        public async Task SEA_10_SyncNeedsUserOrCommServeGuidAndSetStatusChecksInput()
        {
            // Without a token, an empty or different authCode gets Forbidden in errList, while the
            // GUID-form code used below is accepted.
            Assert.Equal("Forbidden", (string)(await Get("SyncDataSource?authCode=&isRefreshCall=false", null))["errList"][0]["errLogMessage"]);
            Assert.Equal("Forbidden", (string)(await Get("SyncDataSource?authCode=wrong&isRefreshCall=false", null))["errList"][0]["errLogMessage"]);
            Assert.Equal("true", (string)(await Get("SyncDataSource?authCode=5000CCCC-0000-0000-0000-000000005000&isRefreshCall=false", null))["messageName"]);
            // An unknown data source, 5999, yields 400 with 10627 in the body.
            HttpResponseMessage unknown = await host.Post(Handler + "SetStatus?datasourceIdStr=5999", "{\"status\":\"Idle\"}");
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Contains("10627", await unknown.Content.ReadAsStringAsync());
            // A GET with an empty jsonDataStream parameter is also a 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.Get(Handler + "SetStatus?datasourceIdStr=5004&jsonDataStream=")).StatusCode);
        }

        [Fact]
        public async Task SEA_11_PushedRowsAreFoundAndPurged()
        {
            // The quoted field "North, Central" keeps its comma, so the CSV yields 2 rows; the
            // count comes back as text in errLogMessage.
            Assert.Equal("2", (string)(await Post("PostCsvData?datasourceIdStr=5004", "Region,Amount\nLATAM,75\n\"North, Central\",80\n"))["errLogMessage"]);
            Assert.Equal("1", (string)(await Post("PostJsonData?datasourceIdStr=5004", "[{\"Region\":\"NA\",\"Amount\":500}]"))["errLogMessage"]);
            // The range 70 to 90 matches the rows with 75 and 80 but not the JSON row with 500.
            // The phrase query finds the comma-bearing region as one value.
            Assert.Equal(2, await Found(5004, "Amount:[70 TO 90]"));
            Assert.Equal(1, await Found(5004, "Region:\"North, Central\""));
            // The counter sums both pushes: 2 CSV rows plus 1 JSON row gives 3.
            Assert.Equal("3", (string)(await Get("GetPushCounter?datasourceIdStr=5004"))["errLogMessage"]);
            // The query delete removes those 2 rows and leaves only NA, which the delete by data
            // source then removes as the last 1.
            Assert.Equal("2", (string)(await Get("DeleteDataSourceData?datasourceIdStr=5004&deleteQuery=" + Uri.EscapeDataString("Amount:[70 TO 90]")))["errLogMessage"]);
            Assert.Equal(0, await Found(5004, "Amount:[70 TO 90]"));
            Assert.Equal(1, await Found(5004, "Region:NA"));
            Assert.Equal("1", (string)(await Get("DeleteDataSourceData?datasourceIdStr=5004&deleteQuery=&deleteByDataSource=true"))["errLogMessage"]);
            string path = (string)(await Get("GetUploadInfoPath?cloudId=5001&datasourceId=5004&parentFolder=false"))["uploadPath"];
            // Path.Combine keeps the check independent of the directory separator; the path ends
            // in the cloud id, then the data source id.
            Assert.EndsWith(Path.Combine("5001", "5004"), path);
            // JdoeToken may not push into 5004 and gets 10552.
            Assert.Equal(10552, (int)(await Post("PostJsonData?datasourceIdStr=5004", "[{\"Region\":\"X\"}]", JdoeToken))["errorCode"]);
        }

        [Fact]
        public async Task SEA_12_SchemasAreReadAndChanged()
        {
            // Without internal copy fields, the schema of 5001 is exactly these three, the last a
            // wildcard field; the handler schema with copy fields includes all_text.
            Assert.Equal(new[] { "Employee", "Department", "*_s" }, (await Get("GetDataSourceSchema?datasourceIdStr=5001&retrieveInternalCopyFieldStr=false"))["schema"].Select(f => (string)f["fieldName"]));
            Assert.Contains("all_text", (await Get("GetHandlerSchema?handlerIdStr=5001&retrieveInternalCopyFieldStr=true"))["schema"].Select(f => (string)f["fieldName"]));
            Assert.Equal(3, (await Get("GetFederatedSchema?federatedIdStr=5001&retrieveInternalCopyFieldStr="))["schema"].Count());
            JToken dynamic = await Get("GetDynamicFederatedSchema?entityType=DATASOURCE&entityId=5001&handler=hr-default&retrieveInternalCopyField=false&dsTypeId=0&applyExtendedFileSecurityFilter=false&isVirtualServerData=false");
            Assert.Equal(3, dynamic["schema"].Count());
            // Salary is added once. Adding it again with isEditStr=false gives 10554, while
            // isEditStr=true changes its type to pdouble.
            Assert.Equal(0, (int)(await Post("UpdateSchema?isEditStr=false", "{\"datasourceId\":5001,\"fields\":[{\"fieldName\":\"Salary\",\"type\":\"plong\"}]}"))["errorCode"]);
            Assert.Equal(10554, (int)(await Post("UpdateSchema?isEditStr=false", "{\"datasourceId\":5001,\"fields\":[{\"fieldName\":\"Salary\",\"type\":\"plong\"}]}"))["errorCode"]);
            Assert.Equal(0, (int)(await Post("UpdateSchema?isEditStr=true", "{\"datasourceId\":5001,\"fields\":[{\"fieldName\":\"Salary\",\"type\":\"pdouble\"}]}"))["errorCode"]);
            // The new field type is stored on the datasources row as its first fieldTypes entry.
            Assert.Equal(0, (int)(await Post("UpdateSchemaAddFieldTypes?datasourceIdStr=5001", "{\"nameValues\":[{\"name\":\"currency\",\"value\":\"solr.CurrencyFieldType\"}]}"))["errorCode"]);
            Assert.Equal("currency", (string)Store.Rows("datasources").Single(d => (int)d["datasourceId"] == 5001)["fieldTypes"][0]["name"]);
            // A second delete of the same field fails with 10552.
            Assert.Equal(0, (int)(await Get("DeleteField?datasourceIdstr=5001&fieldName=Salary"))["errorCode"]);
            Assert.Equal(10552, (int)(await Get("DeleteField?datasourceIdstr=5001&fieldName=Salary"))["errorCode"]);
        }

        [Fact]
        public async Task SEA_13_HandlersAreListedSavedFoundAndDeleted()
        {
            Assert.Equal(new[] { "hr-default" }, (await Get("GetHandlers?datasourceId=5001&searchViewId=0&start=0&offset=10"))["handlerInfos"].Select(h => (string)h["handlerName"]));
            JToken basic = await Get("GetHandlersBasicInfo?datasourceId=0&handlerId=0&start=0&offset=0&permission=0&type=3");
            // The basic listing with type=3 returns parameters as null rather than an array.
            Assert.Equal(JTokenType.Null, basic["handlerInfos"].Single()["parameters"].Type);
            // Lookup by name ignores case: HR-DEFAULT finds handler 5001.
            Assert.Equal(5001, (int)(await Get("GetHandlerByHandlerName?dsIdStr=5001&handlerName=HR-DEFAULT"))["handler"]["handlerId"]);
            // Saving with isDefault true makes this handler the one GetDefaultHandler returns for
            // 5002.
            JToken saved = await Post("UpdateHandlers", "{\"handlerName\":\"default\",\"datasourceId\":5002,\"isDefault\":true,\"parameters\":[{\"name\":\"fq\",\"value\":\"Amount:[200 TO *]\"}]}");
            int id = (int)saved["handlerInfos"][0]["handlerId"];
            Assert.Equal(id, (int)(await Get("GetDefaultHandler?datasourceIdStr=5002"))["handlerInfos"][0]["handlerId"]);
            // A second handler named default on 5002 gets 10554; JdoeToken cannot add one there
            // and gets 10553.
            Assert.Equal(10554, (int)(await Post("UpdateHandlers", "{\"handlerName\":\"default\",\"datasourceId\":5002}"))["error"]["errorCode"]);
            Assert.Equal(10553, (int)(await Post("UpdateHandlers", "{\"handlerName\":\"mine\",\"datasourceId\":5002}", JdoeToken))["error"]["errorCode"]);
            Assert.Equal(0, (int)(await Get($"DeleteHandlers?handlerIdStr={id}"))["errorCode"]);
            // Once that handler is deleted, 5002 has no default and the lookup answers 10552.
            Assert.Equal(10552, (int)(await Get("GetDefaultHandler?datasourceIdStr=5002"))["error"]["errorCode"]);
        }

        [Fact]
        public async Task SEA_14_SearchAndReportViewsAreListedUpdatedAndDeleted()
        {
            Assert.Equal(new[] { "HR view" }, (await Get("GetSearchViews?datasourceId=5001&searchViewId=0&start=0&offset=10"))["views"].Select(v => (string)v["viewName"]));
            Assert.Equal(new[] { "HR report" }, (await Get("GetReportViews?datasourceId=5001&reportsViewId=0&start=0&offset=10"))["views"].Select(v => (string)v["viewName"]));
            // GetReportHandlers answers a bare JSON array of handler ids, hence Values on the root
            // token.
            Assert.Equal(new[] { 5001 }, (await Get("GetReportHandlers?reportIdStr=5002")).Values<int>());
            int search = (int)(await Post("UpdateSearchView", "{\"viewName\":\"Sales view\",\"datasourceId\":5002,\"handlerId\":5002}"))["views"][0]["viewId"];
            int report = (int)(await Post("UpdateReportView", "{\"viewName\":\"Sales report\",\"datasourceId\":5002,\"handlerIds\":[5002]}"))["views"][0]["viewId"];
            Assert.Equal(new[] { 5002 }, (await Get($"GetReportHandlers?reportIdStr={report}")).Values<int>());
            // A search view id passed to DeleteReportView is refused with 10552, so each delete
            // checks the kind of view.
            Assert.Equal(10552, (int)(await Get($"DeleteReportView?reportViewIdStr={search}"))["errorCode"]);
            Assert.Equal(0, (int)(await Get($"DeleteSearchView?searchViewIdStr={search}"))["errorCode"]);
            Assert.Equal(0, (int)(await Get($"DeleteReportView?reportViewIdStr={report}"))["errorCode"]);
            Assert.Empty((await Get("GetSearchViews?datasourceId=5002&searchViewId=0&start=0&offset=10"))["views"]);
        }

        [Fact]
        public async Task SEA_14_ViewsAndFederatedDefinitionsNeedTheirDataSources()
        {
            // Without access to 5001, JdoeToken gets empty lists, 10552 on delete and 10553 on
            // create, including for a federated definition over handler 5001.
            Assert.Empty((await Get("GetSearchViews?datasourceId=5001&searchViewId=0&start=0&offset=10", JdoeToken))["views"]);
            Assert.Equal(10552, (int)(await Get("DeleteSearchView?searchViewIdStr=5001", JdoeToken))["errorCode"]);
            Assert.Equal(10553, (int)(await Post("UpdateSearchView", "{\"viewName\":\"Mine\",\"datasourceId\":5001}", JdoeToken))["error"]["errorCode"]);
            Assert.Empty((await Get("GetFederatedHandlers?datasourceId=0&handlerId=0", JdoeToken))["federatedSearchInfo"]);
            Assert.Equal(10553, (int)(await Post("UpdateFederatedInfo", "{\"federatedName\":\"mine\",\"handlerIds\":[5001]}", JdoeToken))["error"]["errorCode"]);
        }

        [Fact]
        public async Task SEA_15_FederatedDefinitionsAndParametersAreReadAndUpdated()
        {
            JToken basic = await Get("GetFederatedBasicInfos?datasourceId=5001&handlerId=0");
            // Basic infos leave handlers null, while the full listing filtered by handler 5002
            // returns one definition naming both default handlers.
            Assert.Equal(JTokenType.Null, basic["federatedSearchInfo"].Single()["handlers"].Type);
            Assert.Equal(new[] { "hr-default", "sales-default" }, (await Get("GetFederatedHandlers?datasourceId=0&handlerId=5002"))["federatedSearchInfo"].Single()["handlers"].Select(h => (string)h["handlerName"]));
            int id = (int)(await Post("UpdateFederatedInfo", "{\"federatedName\":\"sales-only\",\"handlerIds\":[5002]}"))["federatedId"];
            // After sales-only is added, two definitions include handler 5002.
            Assert.Equal(2, (await Get("GetFederatedHandlers?datasourceId=0&handlerId=5002"))["federatedSearchInfo"].Count());
            // Only the presence of an errorCode is checked for unknown handler 5999, not its
            // value.
            Assert.NotNull((await Post("UpdateFederatedInfo", "{\"federatedName\":\"broken\",\"handlerIds\":[5999]}"))["error"]["errorCode"]);
            Assert.Contains("json.facet", (await Get("GetSearchParams"))["paramNames"].Values<string>());
            Assert.Contains("fq", (await Get("GetFederatedSearchParams"))["paramNames"].Values<string>());
            // The dynamic parameter list is exactly these two placeholders, in order.
            Assert.Equal(new[] { "${USER_ID}", "${USER_NAME}" }, (await Get("GetDynamicParams"))["row"].Values<string>());
            Assert.True(id > 0);
        }

        [Fact]
        public async Task SEA_16_SharingStoresAssociationsThatReadsShow()
        {
            // Sharing 5002 with user 2 makes it the one data source JdoeToken sees, and the remove
            // association hides it again, so the test treats that token as user 2.
            JToken shared = await Post("ShareDatasource", "{\"entityId\":5002,\"associations\":[{\"userId\":2,\"permissionName\":\"View\"}]}");
            Assert.Equal(0, (int)shared["response"][0]["errorCode"]);
            Assert.Equal(new[] { 5002 }, await DataSources(JdoeToken));
            await Post("ShareDatasource", "{\"entityId\":5002,\"associations\":[{\"userId\":2,\"permissionName\":\"View\",\"remove\":true}]}");
            Assert.Empty(await DataSources(JdoeToken));
            await Post("ShareHandler", "{\"entityId\":5001,\"associations\":[{\"userGroupId\":3,\"permissionName\":\"Execute\"}]}");
            await Post("ShareReport", "{\"entityId\":5002,\"associations\":[{\"userId\":2,\"permissionName\":\"View\"}]}");
            await Post("ShareCVApp", "{\"entityId\":5001,\"associations\":[{\"userId\":2,\"permissionName\":\"Use\"}]}");
            // While the handler, report and CVApp shares exist, Store holds exactly one permission
            // row for each of those entity types, compared after sorting.
            Assert.Equal(new[] { "CVAPP", "SE_HANDLER", "SE_REPORT" }, Store.Rows("permissions").Where(p => new[] { "SE_HANDLER", "SE_REPORT", "CVAPP" }.Contains((string)p["entityType"])).Select(p => (string)p["entityType"]).OrderBy(t => t));
            // The group 3 share is expected to reach JdoeToken, which now sees hr-default and the
            // shared report, and can run handler 5001 with Statuscode 200 in the body.
            Assert.Equal(new[] { "hr-default" }, (await Get("GetHandlers?datasourceId=0&searchViewId=0&start=0&offset=10", JdoeToken))["handlerInfos"].Select(h => (string)h["handlerName"]));
            Assert.Equal(new[] { "HR report" }, (await Get("GetReportViews?datasourceId=0&reportsViewId=0&start=0&offset=10", JdoeToken))["views"].Select(v => (string)v["viewName"]));
            Assert.Equal((int)HttpStatusCode.OK, (int)(await Get("PerformHandlerSearchById?handlerId=5001", JdoeToken))["Statuscode"]);
            await Post("ShareHandler", "{\"entityId\":5001,\"associations\":[{\"userGroupId\":3,\"permissionName\":\"Execute\",\"remove\":true}]}");
            await Post("ShareReport", "{\"entityId\":5002,\"associations\":[{\"userId\":2,\"permissionName\":\"View\",\"remove\":true}]}");
            // With the shares removed, JdoeToken's report list is empty again.
            Assert.Empty((await Get("GetReportViews?datasourceId=0&reportsViewId=0&start=0&offset=10", JdoeToken))["views"]);
            // JdoeToken cannot share 5001; the 10553 refusal is reported per association, in
            // response[0].
            Assert.Equal(10553, (int)(await Post("ShareDatasource", "{\"entityId\":5001,\"associations\":[{\"userId\":2,\"permissionName\":\"View\"}]}", JdoeToken))["response"][0]["errorCode"]);
            Assert.Equal(10553, (int)(await Post("ShareHandler", "{\"entityId\":5001,\"associations\":[{\"userId\":2,\"permissionName\":\"Execute\"}]}", JdoeToken))["response"][0]["errorCode"]);
            foreach (string share in new[] { "ShareCVApp", "ShareDatasource", "ShareHandler", "ShareReport" })
            {
                // An empty body on any share endpoint is an HTTP 500 rather than an error in JSON.
                Assert.Equal(HttpStatusCode.InternalServerError, (await host.Post(Handler + share, "")).StatusCode);
            }
        }

        [Fact]
        public async Task SEA_17_CustomEntitiesAreAddedUpdatedListedAndDeleted()
        {
            JToken added = await Post("AddEntity", "{\"entityName\":\"Project Code #2\",\"sensitivity\":\"high\"}");
            JToken entity = added["entityDetails"].Single();
            int id = (int)entity["entityId"];
            // The key is derived from the name: Project Code #2 becomes project_code_2.
            Assert.Equal("project_code_2", (string)entity["entityKey"]);
            // The update sets name and key together, and the read below checks the name.
            await Post($"UpdateEntityById?entityIdStr={id}", "{\"entityName\":\"Project Code\",\"entityKey\":\"project_code\",\"sensitivity\":\"high\"}");
            Assert.Equal("Project Code", (string)(await Get($"GetEntityById?entityIdStr={id}"))["entityDetails"][0]["entityName"]);
            // Disabled entity 5002 appears only when getDisabled=true, and the classifier list
            // here holds just 5003.
            Assert.DoesNotContain(5002, (await Get("GetAllEntities?getDisabled=false"))["entityDetails"].Select(e => (int)e["entityId"]));
            Assert.Contains(5002, (await Get("GetAllEntities?getDisabled=true"))["entityDetails"].Select(e => (int)e["entityId"]));
            Assert.Equal(new[] { 5003 }, (await Get("GetClassifiers?getDisabled=false"))["entityDetails"].Select(e => (int)e["entityId"]));
            // Under high, 5001 and the new entity appear in that order.
            Assert.Equal(new[] { 5001, id }, (await Get("GetEntitiesBySensitivity"))["high"].Select(e => (int)e["entityId"]));
            Assert.Equal(0, (int)(await Get($"DeleteEntity?entityIdStr={id}"))["errorCode"]);
            // A deleted or unknown entity reports 1002: under err for a read, at the top level for
            // a delete.
            Assert.Equal(1002, (int)(await Get($"GetEntityById?entityIdStr={id}"))["err"]["errorCode"]);
            // Each change writes one audit row, so exactly add, modify and delete appear, in that
            // order.
            Assert.Equal(new[] { "CUSTOM_ENTITY_ADD", "CUSTOM_ENTITY_MODIFY", "CUSTOM_ENTITY_DELETE" }, Store.Rows("audits").Where(a => (int)a["entityId"] == id).Select(a => (string)a["operation"]));
            Assert.Equal(1002, (int)(await Get("DeleteEntity?entityIdStr=5999"))["errorCode"]);
        }

        [Fact]
        public async Task SEA_18_MathAnalyticsJobsAreCreatedConfiguredStartedAndDeleted()
        {
            // The job id from creation keys every later call; the edit replaces avg(Size) with
            // sum(Size).
            int id = (int)(await Post("MathAnalyticsJobCreation", "{\"datasourceId\":5001,\"jobName\":\"avg-size\",\"config\":\"avg(Size)\"}"))["jobs"][0]["jobId"];
            await Post("MathAnalyticsEditJobConfig", "{\"jobId\":" + id + ",\"datasourceId\":5001,\"config\":\"sum(Size)\"}");
            Assert.Equal("sum(Size)", (string)(await Get($"MathAnalyticsGetJobConfig?datasourceIdstr=5001&jobIdstr={id}"))["jobs"][0]["config"]);
            Assert.Equal("Running", (string)(await Get($"MathAnalyticsStartJob?datasourceIdstr=5001&jobIdstr={id}"))["status"]);
            Assert.Equal("Running", (string)(await Get($"MathAnalyticsGetJobStatus?datasourceIdStr=5001&jobIdStr={id}"))["status"]);
            // Starting the job adds a jobs row whose analyticsJobId points to it; the nullable
            // cast gives null for rows without that field.
            Assert.Contains(Store.Rows("jobs"), j => (int?)j["analyticsJobId"] == id);
            Assert.Contains(id, (await Get("MathAnalyticsGetJobDetails?datasourceIdstr=5001"))["jobs"].Select(j => (int)j["jobId"]));
            // JdoeToken gets an empty jobs array, so FirstOrDefault is null.
            Assert.Null((await Get($"MathAnalyticsGetJobDetails?datasourceIdstr=5001", JdoeToken))["jobs"].FirstOrDefault());
            await Get($"MathAnalyticsDeleteJob?datasourceIdstr=5001&jobIdstr={id}");
            // After deletion the config read fails with 10552.
            Assert.Equal(10552, (int)(await Get($"MathAnalyticsGetJobConfig?datasourceIdstr=5001&jobIdstr={id}"))["error"]["errorCode"]);
        }

        [Fact]
        public async Task SEA_19_AnalyticsEnginesAreListedPingedAndCounted()
        {
            using HttpListener engine = new HttpListener();
            // A local listener stands in for the analytics engine on the port the solr URLs in
            // this file use.
            engine.Prefixes.Add("http://127.0.0.1:5194/");
            engine.Start();
            Task serve = Task.Run(async () =>
            {
                // Exactly three requests are answered: one server ping for the empty coreNames
                // call, then one per core in hr-records_5001,gone_9. A fourth request would go
                // unanswered, and fewer would leave await serve waiting.
                for (int i = 0; i < 3; i++)
                {
                    HttpListenerContext context = await engine.GetContextAsync();
                    string path = context.Request.Url.AbsolutePath;
                    // Only the root ping and the hr-records_5001 core ping get 200, so gone_9
                    // reads as 404.
                    context.Response.StatusCode = path == "/solr/ping" || path == "/solr/hr-records_5001/admin/ping" ? 200 : 404;
                    context.Response.Close();
                }
            });
            Assert.Equal(new[] { 5001 }, (await Get("GetAllAnalyticsEngine?retrieveAllEngine=true"))["listOfCIServer"].Select(s => (int)s["cloudID"]));
            // With retrieveAllEngine=false, JdoeToken sees no engines.
            Assert.Empty((await Get("GetAllAnalyticsEngine?retrieveAllEngine=false", JdoeToken))["listOfCIServer"]);
            JToken server = await Get("PingCheckAnalyticsEngine?cloudId=5001&coreNames=");
            Assert.Equal(new[] { ("http://127.0.0.1:5194/solr", 200) }, server["indexServerStatus"].Select(s => ((string)s["serverUrl"], (int)s["statusCode"])));
            JToken cores = await Get("PingCheckAnalyticsEngine?cloudId=5001&coreNames=hr-records_5001,gone_9");
            Assert.Equal(new[] { 200, 404 }, cores["indexServerStatus"].Select(s => (int)s["statusCode"]));
            // Awaited here so all three pings are answered, and any listener exception surfaces,
            // before the checks that follow, which must not reach the listener.
            await serve;
            JToken stats = await Get("GetEngineStatsInfo?cloudId=5001&datasource=hr-records");
            // hr-records reports 3 documents and 60 KB, and after the sync the ciservers row
            // stores the same 3 documents for core hr-records_5001.
            Assert.Equal((3, 60), ((int)stats["numDocs"], (int)stats["sizeInKB"]));
            Assert.Equal(0, (int)(await Get("SyncIndexServerStats?indexServerClientId=5001"))["errorCode"]);
            Assert.Equal(3, (int)Store.Rows("ciservers").Single(s => (int)s["cloudID"] == 5001)["stats"].Single(c => (string)c["coreName"] == "hr-records_5001")["numDocs"]);
            Assert.Equal(new[] { "dcubenode01", "dcubeaccess02" }, (await Get("GetSEAccessNodes?indexServerClientId=5001&datasourceType=CSV&datasourceCrawlType="))["entities"].Select(e => (string)e["name"]));
            // Without a token, the access node list is refused with 1137.
            Assert.Equal(1137, (int)(await Get("GetSEAccessNodes?indexServerClientId=5001&datasourceType=CSV&datasourceCrawlType=", null))["error"]["errorCode"]);
        }

        [Fact]
        public async Task SEA_20_RegisteredCommCellsAreListed()
        {
            // Only aliases starting with cc- are compared, so other commcell rows do not affect
            // the test; isFLAReq=true narrows the list to cc-east.
            Assert.Equal(new[] { "cc-east", "cc-west" }, (await Get("GetSECommcell?commcellId=0&isFLAReq=false"))["commcellList"].Select(c => (string)c["aliasName"]).Where(n => n.StartsWith("cc-")));
            Assert.Equal(new[] { "cc-east" }, (await Get("GetSECommcell?commcellId=0&isFLAReq=true"))["commcellList"].Select(c => (string)c["aliasName"]).Where(n => n.StartsWith("cc-")));
            // A specific commcellId returns that one commcell, so no filter is needed.
            Assert.Equal(new[] { "cc-west" }, (await Get("GetSECommcell?commcellId=5002&isFLAReq=false"))["commcellList"].Select(c => (string)c["aliasName"]));
        }

        [Fact]
        public async Task SEA_21_MetaInfoIsFilledAndCrawlerPackageWritten()
        {
            JToken info = await Post("PopulateMetaInfoInfo", "{\"infoType\":\"DataSourceTypes\"}");
            // The answer is a name/value list with string values, here FILE_SYSTEM with 5; an
            // unknown infoType gives 10551.
            Assert.Contains(info["info"], i => (string)i["name"] == "FILE_SYSTEM" && (string)i["value"] == "5");
            Assert.Equal(10551, (int)(await Post("PopulateMetaInfoInfo", "{\"infoType\":\"Nothing\"}"))["error"]["errorCode"]);
            // DownloadFSCrawler writes a package file and returns its path in errLogMessage; its
            // postUrl points crawled data back to PostJsonData for data source 5004.
            string package = (string)(await Get("DownloadFSCrawler?datasourceIdStr=5004"))["errLogMessage"];
            Assert.Equal("http://127.0.0.1:5085/SeaMessagesHandler/PostJsonData?datasourceIdStr=5004", (string)JObject.Parse(File.ReadAllText(package))["postUrl"]);
            // The same call for 5001 is refused with 10552.
            Assert.Equal(10552, (int)(await Get("DownloadFSCrawler?datasourceIdStr=5001"))["errorCode"]);
        }
    }
}
