/*
 * Covers the eDiscovery handler: projects stored as clients, nodes and client groups, data
 * sources, crawl jobs, inventories and their assets, SharePoint browsing, audit rows, analytics
 * engines, security associations, summaries and archive rules. Get and Post prefix
 * /EdiscoveryHandler/, send HostFixture.AdminToken unless told otherwise, and assert 200 before
 * parsing. Calls that expect 400, 404 or 500 go to host directly instead. Most tests check both
 * the JSON answer and the rows left in Store, such as removed clients, backupsets and subclients
 * or added jobs, so the effect on the store is verified and not only the reply.
 */
using System.Net;
using CommServe;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Shares the "host" xUnit collection, so these tests run serially with the other classes that
    /// change the same store.
    /// </summary>
    [Collection("host")]
    public class EdiscoveryProjectTests
    {
        /// <summary>
        /// Second token; deleting project 7004 with it yields errorCode 5, while the admin token
        /// succeeds.
        /// </summary>
        private const string JdoeToken = "QSDK jdoe-token";
        private readonly HostFixture host;

        public EdiscoveryProjectTests(HostFixture host)
        {
            this.host = host;
        }

        private async Task<JToken> Get(string call, string token = HostFixture.AdminToken)
        {
            HttpResponseMessage response = await host.Get("/EdiscoveryHandler/" + call, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        /// <summary>
        /// The body is serialized with JToken.FromObject, so anonymous property names become the
        /// JSON field names unchanged.
        /// </summary>
        private async Task<JToken> Post(string call, object body, string token = HostFixture.AdminToken)
        {
            HttpResponseMessage response = await host.Post("/EdiscoveryHandler/" + call, JToken.FromObject(body).ToString(), token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        /// <summary>
        /// SelectToken accepts dotted paths such as "eDiscoveryClient.clientName", so nested fields
        /// can be read in one step.
        /// </summary>
        private static IEnumerable<T> Values<T>(JToken list, string field)
        {
            return list.Select(i => i.SelectToken(field).Value<T>());
        }

        [Fact]
        public async Task ED_10_ProjectsAreListedReadChangedCreatedAndDeleted()
        {
            // The FSO listing includes project-7003, and an unknown subtype name is answered with
            // 400 rather than a JSON error.
            Assert.Contains("project-7003", Values<string>((await Get("GetEDiscoveryClients?ediscoverySubType=EDiscoveryFSO"))["eDiscoveryClientProps"], "eDiscoveryClient.clientName"));
            Assert.Equal(HttpStatusCode.BadRequest, (await host.Get("/EdiscoveryHandler/GetEDiscoveryClients?ediscoverySubType=Unknown")).StatusCode);

            // This reply is checked as text for errorCode="0" instead of being parsed. The new
            // description is then read back, and unknown client 7999 gives 404.
            HttpResponseMessage saved = await host.Post("/EdiscoveryHandler/SetEDiscoveryClientProperties?clientId=7003", "{\"eDiscoveryClientProp\":{\"description\":\"Shares 7003\"}}");
            Assert.Contains("errorCode=\"0\"", await saved.Content.ReadAsStringAsync());
            Assert.Equal("Shares 7003", (string)(await Get("GetEDiscoveryClientProperties?clientId=7003"))["eDiscoveryClientProps"][0]["description"]);
            Assert.Equal(HttpStatusCode.NotFound, (await host.Get("/EdiscoveryHandler/GetEDiscoveryClientProperties?clientId=7999")).StatusCode);

            // A project created with subtype 3 appears in the FSO listing by its new id, and
            // creating the same name again returns errorCode 1.
            JToken created = await Post("CreateEdiscoveryClient", new { entity = new { clientName = "project-7-new" }, clientInfo = new { eDiscoveryInfo = new { eDiscoverySubType = 3 } } });
            int clientId = (int)created["response"]["entity"]["clientId"];
            Assert.Contains(clientId, Values<int>((await Get("GetEDiscoveryClients?ediscoverySubType=EDiscoveryFSO"))["eDiscoveryClientProps"], "eDiscoveryClient.clientId"));
            Assert.Equal(1, (int)(await Post("CreateEdiscoveryClient", new { entity = new { clientName = "project-7-new" } }))["response"]["errorCode"]);

            // The non-admin delete returns 5 and leaves the client. The admin delete returns 0 and
            // removes the row from the clients table.
            Assert.Equal(5, (int)(await Get("EDiscoveryDeleteClient?clientId=7004", JdoeToken))["response"][0]["errorCode"]);
            Assert.Equal(0, (int)(await Get("EDiscoveryDeleteClient?clientId=7004"))["response"][0]["errorCode"]);
            Assert.DoesNotContain(Store.Rows("clients"), c => (int)c["clientId"] == 7004);
        }

        [Fact]
        public async Task ED_11_NodesByTypeGroupPagingAndFilters()
        {
            // Group 7801 holds two nodes. With sortDir=1 the page at offset 1, limit 1, is
            // node7020, so the nodes are ordered node7021, node7020 before paging. totalCount
            // still reports 2, the count before the page is cut.
            Assert.Equal(new[] { "node7020" }, Values<string>((await Get("GetEdiscoveryClients?datasourceType=FileSystem&clientGroup=7801"))["nodes"], "clientName"));
            JToken page = await Get("GetEdiscoveryClients?clientGroup=7801&offset=1&limit=1&sortDir=1");
            Assert.Equal(2, (int)page["totalCount"]);
            Assert.Equal(new[] { "node7020" }, Values<string>(page["nodes"], "clientName"));
            // clientGroup=0 with a name filter finds the node outside any group restriction.
            Assert.Equal(new[] { "node7021" }, Values<string>((await Get("GetEdiscoveryClients?clientGroup=0&clientNameFilter=node7021"))["nodes"], "clientName"));

            // Exchange-type details of project 7003 give one node with docCount 2. clientId 0
            // yields error 3. Group 7801's details list clients 7020 and 7021 in that order.
            JToken details = await Get("GetEdiscoveryClientDetails?clientId=7003&includeDocCount=1&datasourceType=DM2_CLIENTTYPE_EDISCEXCHANGE");
            Assert.Equal(new[] { 2 }, Values<int>(details["nodes"], "docCount"));
            Assert.Equal(3, (int)(await Get("GetEdiscoveryClientDetails?clientId=0&includeDocCount=0"))["error"]["errorCode"]);
            Assert.Equal(new[] { 7020, 7021 }, Values<int>((await Get("GetEdiscoveryClientGroupDetails?clientGroupId=7801&includeDocCount=0"))["nodes"], "clientId"));

            // Both fields are compared at once through an object array.
            JToken role = await Get("GetProxyRole?clientId=7020&filerName=filer7030&isPseudoClient=false");
            Assert.Equal(new object[] { "AccessNode", true }, new object[] { (string)role["roleName"], (bool)role["isProxy"] });
        }

        [Fact]
        public async Task ED_12_DataSourcesAreCreatedEditedListedCountedAndDeleted()
        {
            // Creating with plan 7601 stores planName archive-plan-7601 on the data source row,
            // plus a subclient in that row's backupset. The partial filter "archive-plan" then
            // returns only this new data source for project 7003.
            JToken created = await Post("CreateEDiscoveryDatasource", new { clientId = 7003, planId = 7601, datasource = new { datasourceName = "new-7", datasourceType = "DM2_CLIENTTYPE_EDISCMANAGER" } });
            int id = (int)created["collections"][0]["datasources"][0]["datasourceId"];
            JObject row = Store.Rows("datasources").Single(d => (int)d["datasourceId"] == id);
            Assert.Equal("archive-plan-7601", (string)row["planName"]);
            Assert.Contains(Store.Rows("subclients"), s => (int)s["subclientId"] == (int)row["subclientId"] && (int)s["backupsetId"] == (int)row["backupsetId"]);
            Assert.Equal(new[] { id }, Values<int>((await Get("GetEdiscoveryClientDetails?clientId=7003&includeDocCount=0&planNameFilter=archive-plan"))["nodes"], "datasourceId"));
            // Editing renames the data source. Creating another with the now-taken name
            // "renamed-7" returns 2 under error.
            var edit = new { datasource = new { datasourceId = id, datasourceName = "renamed-7", properties = new[] { new { propertyName = "crawltype", propertyValue = "DCUBED_CRAWLTYPE_INCREMENTAL" } } } };
            Assert.Equal("renamed-7", (string)(await Post("EditEDiscoveryDatasource", edit))["collections"][0]["datasources"][0]["datasourceName"]);
            Assert.Equal(2, (int)(await Post("CreateEDiscoveryDatasource", new { clientId = 7003, datasource = new { datasourceName = "renamed-7" } }))["error"]["errorCode"]);

            // For data source 7701 the mailboxcount property is the string "2", GetMailBoxCount
            // returns the bare number 2, and stats searched with "mail" report totalDocuments "2".
            JToken exchange = await Get("GetDataSources?datasourceId=7701&coreId=0&datasourcetype=9&summary=0&retrieveOnlyIfHandlerExists=false&ignoreFedSearch=false&isEditStr=false");
            JToken props = exchange["collections"][0]["datasources"][0]["properties"];
            Assert.Equal("2", (string)props.Single(p => (string)p["propertyName"] == "mailboxcount")["propertyValue"]);
            Assert.Equal(2, (int)await Get("GetMailBoxCount?datasourceId=7701&userId=1"));
            JToken stats = (await Get("GetEDiscoveryDatasourceStats?id=7003&type=0&start=0&count=0&search=mail"))["statusResp"]["collections"][0]["datasources"].Single();
            Assert.Equal("2", (string)stats["properties"].Single(p => (string)p["propertyName"] == "totalDocuments")["propertyValue"]);

            // Deleting 7702 also removes backupset 7901. Deleting the new data source removes its
            // subclient, and deleting it a second time gives 500.
            Assert.Equal(0, (int)(await Get("DeleteEDiscoveryDatasource?clientId=7003&datasourceId=7702"))["errorCode"]);
            Assert.DoesNotContain(Store.Rows("backupsets"), b => (int)b["backupsetId"] == 7901);
            Assert.Equal(0, (int)(await Get("DeleteEDiscoveryDatasource?clientId=7003&datasourceId=" + id))["errorCode"]);
            Assert.DoesNotContain(Store.Rows("subclients"), s => (int)s["subclientId"] == (int)row["subclientId"]);
            Assert.Equal(HttpStatusCode.InternalServerError, (await host.Get("/EdiscoveryHandler/DeleteEDiscoveryDatasource?clientId=7003&datasourceId=" + id)).StatusCode);
        }

        [Fact]
        public async Task ED_13_CrawlJobIsStartedAndReadBack()
        {
            // The crawl returns the new job id as text in errorMessage, which is parsed. The job
            // row has token 14 and shows up in history and status. An unknown data source gives
            // 404 on status and errorCode 2 on crawl.
            JToken crawl = await Get("EDiscoveryCrawl?clientId=7003&type=0&datasourceId=7701&operation=0");
            Assert.Equal(0, (int)crawl["errorCode"]);
            int jobId = int.Parse((string)crawl["errorMessage"]);
            Assert.Equal(14, (int)Store.Rows("jobs").Single(j => (int)j["jobId"] == jobId)["token"]);
            Assert.Contains(jobId, Values<int>((await Get("EDiscoveryCrawlHistory?clientId=7003&type=0&datasourceId=7701"))["jobs"], "jobId"));
            Assert.Equal(jobId, (int)(await Get("EDiscoveryStatus?clientId=7003&type=0&datasourceId=7701"))["job"]["jobId"]);
            Assert.Equal(HttpStatusCode.NotFound, (await host.Get("/EdiscoveryHandler/EDiscoveryStatus?clientId=7003&type=0&datasourceId=7799")).StatusCode);
            Assert.Equal(2, (int)(await Get("EDiscoveryCrawl?clientId=7003&type=0&datasourceId=7799&operation=0"))["errorCode"]);
        }

        [Fact]
        public async Task ED_14_InventoriesAndTheirAssets()
        {
            // Asset builds an edit request adding one type-3 asset whose name value is the given
            // node name.
            Assert.Contains(7851, Values<int>((await Get("ListInventories"))["inventoryList"], "inventoryId"));
            int id = (int)(await Post("CreateInventoryV2", new { inventoryName = "inventory-7-new" }))["inventoryList"][0]["inventoryId"];
            object Asset(string name) => new { inventoryId = id, assets = new[] { new { type = 3, propertyValues = new { nameValues = new[] { new { name = "name", value = name } } } } } };
            // Adding node7021 leaves one asset, and sending the same request again through
            // host.Post is answered with 400.
            Assert.Single((await Post("EditInventory", Asset("node7021")))["inventoryList"][0]["assets"]);
            Assert.Equal(HttpStatusCode.BadRequest, (await host.Post("/EdiscoveryHandler/EditInventory", JToken.FromObject(Asset("node7021")).ToString())).StatusCode);

            // The object-store client is created with a positive id. The inventory then lists
            // node7021 and objstore-7, in that order, by their first name value.
            JToken store = await Post("AddObjectStoreAssets?inventoryId=" + id, new { entity = new { clientName = "objstore-7" }, clientInfo = new { cloudClonnectorProperties = new { instanceType = 0 } } });
            Assert.True((int)store["response"]["entity"]["clientId"] > 0);
            JToken assets = (await Get("InventoryDetails?inventoryId=" + id))["inventoryList"][0]["assets"];
            Assert.Equal(new[] { "node7021", "objstore-7" }, assets.Select(a => (string)a["propertyValues"]["nameValues"][0]["value"]));
            // Creating <temp>/objstore-7/invoices and taking its Parent makes bucket
            // <temp>/objstore-7, so browsing it must list the invoices folder as a full path.
            string bucket = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "objstore-7", "invoices")).Parent.FullName;
            JToken folders = (await Post("BrowseAsset?inventoryId=" + id, new { clientId = (int)store["response"]["entity"]["clientId"], path = bucket }))["folders"];
            Assert.Equal(new[] { Path.Combine(bucket, "invoices") }, folders.Values<string>());

            // Removing node7021 leaves one asset. Deleting the inventory returns 0, and deleting
            // it again gives 404.
            Assert.Single((await Post("RemoveAssets?inventoryId=" + id, Asset("node7021")))["inventoryList"][0]["assets"]);
            Assert.Equal(0, (int)(await Get("DeleteInventory?inventoryId=" + id))["errorResp"]["errorCode"]);
            Assert.Equal(HttpStatusCode.NotFound, (await host.Get("/EdiscoveryHandler/DeleteInventory?inventoryId=" + id)).StatusCode);

            // The plain form lists the two folders under the given path, while the browseRequest
            // form returns a non-empty browseResponses list.
            JToken browse = await Post("BrowseAsset?inventoryId=7851", new { clientId = 2, path = "/home/jdoe" });
            Assert.Equal(new[] { "/home/jdoe/finance", "/home/jdoe/projects" }, browse["folders"].Values<string>());
            JToken mail = await Post("BrowseAsset?inventoryId=7851", new { browseRequest = new { entity = new { clientId = 2, subclientId = 101, applicationId = 33 }, paths = new[] { new { path = "/home/jdoe/finance" } } } });
            Assert.NotEmpty(mail["browseResponse"]["browseResponses"]);
        }

        [Fact]
        public async Task ED_14_SharepointAssetSitesSearchAndAccessNodes()
        {
            // Browse type 0 lists every site, type 1 searches by key (the lowercase key "hr"
            // matches "HR site 7120"), type 3 lists the team hub, and type 2 lists access nodes.
            async Task<JToken> Sharepoint(int type, string key = null) => await Post("BrowseAsset?inventoryId=7851", new { backupSetId = 7902, sharepointBrowseType = type, searchKey = key });
            Assert.Equal(new[] { "Finance site 7120", "HR site 7120" }, Values<string>((await Sharepoint(0))["sites"]["sites"], "displayName"));
            Assert.Equal(new[] { "HR site 7120" }, Values<string>((await Sharepoint(1, "hr"))["sites"]["sites"], "displayName"));
            Assert.Equal(new[] { "Team hub 7120" }, Values<string>((await Sharepoint(3))["sites"]["sites"], "displayName"));
            Assert.Equal(new[] { "node7021" }, Values<string>((await Sharepoint(2))["accessNodes"]["memberServers"], "clientName"));
        }

        [Fact]
        public async Task ED_15_AuditRowsOfAnEntity()
        {
            // Entity 7301 with type 160 has one audit row, an edit. The same id with type 7 yields
            // status code 3.
            Assert.Equal(new[] { "CM_DEFINITION_OP_EDIT" }, Values<string>((await Get("AuditById?entityId=7301&entityType=160"))["auditDetails"], "operation"));
            Assert.Equal(3, (int)(await Get("AuditById?entityId=7301&entityType=7"))["status"]["errorCode"]);
        }

        [Fact]
        public async Task ED_16_AnalyticsEnginesServersAndNodeStatistics()
        {
            // Only engine cloudID 20 has package 7402. Index server client 5 reports a single
            // node, cloudId 10 with role EdgeRole, holding documents.
            Assert.Equal(new[] { 20 }, Values<int>((await Get("GetAllAnalyticsEngineWithSimPackageInstalledType?simPackageId=7402&appType=0"))["listOfCIServer"], "cloudID"));
            Assert.Contains(10, Values<int>((await Get("GetSupportedServers"))["servers"], "cloudID"));
            JToken node = (await Get("GetIndexServerNodeStats?fetchStatsByRole=true&indexServerClientId=5"))["nodes"].Single();
            Assert.Equal(new object[] { 10, "EdgeRole" }, new object[] { (int)node["cloudId"], (string)node["role"] });
            Assert.True((int)node["docCount"] > 0);
        }

        [Fact]
        public async Task ED_17_SecurityAssociationsAreStoredAndRead()
        {
            // Adding a View association for user 2 makes it appear in the project's properties,
            // and sending remove=true empties the list again, leaving the project as it was.
            var add = new { entityId = 7003, associations = new[] { new { userId = 2, permissionName = "View", remove = false } } };
            Assert.Equal(0, (int)(await Post("EditSecurity?appType=0", add))["response"][0]["errorCode"]);
            JToken security = (await Get("GetEDiscoveryClientProperties?clientId=7003"))["eDiscoveryClientProps"][0]["securityAssociations"];
            Assert.Contains(security, s => (int)s["userId"] == 2 && (string)s["permissionName"] == "View");
            await Post("EditSecurity?appType=0", new { entityId = 7003, associations = new[] { new { userId = 2, permissionName = "View", remove = true } } });
            Assert.Empty((await Get("GetEDiscoveryClientProperties?clientId=7003"))["eDiscoveryClientProps"][0]["securityAssociations"]);
        }

        [Fact]
        public async Task ED_18_SummariesCountFromTheStore()
        {
            // Expected values are counted from Store at run time, so earlier tests that add or
            // delete clients do not break the check. The handler reports counts as strings.
            JToken summary = (await Get("getEDiscoverySummary?summaryType=Activate"))["summary"]["nameValues"];
            Assert.Equal(Store.Rows("clients").Count(c => c["eDiscoverySubType"] != null).ToString(), (string)summary.Single(n => (string)n["name"] == "projects")["value"]);
            JToken cases = (await Get("getEDiscoverySummary?summaryType=CaseManager"))["summary"]["nameValues"];
            Assert.Equal(Store.Rows("clients").Count(c => (string)c["eDiscoverySubType"] == "EDiscoveryCaseManager").ToString(), (string)cases.Single(n => (string)n["name"] == "cases")["value"]);
        }

        [Fact]
        public async Task ED_19_ArchiveRuleSubclientJobAndReads()
        {
            // Builds an archive request for client 7030 on data source 7703; only the rule name
            // and search vary.
            object Archive(string name, string search) => new
            {
                clientId = 7030, planId = 7601, applicationId = 33, dataSourceId = 7703, osName = "Windows", clientName = "fileserver7030",
                archiveName = name, continuousArchive = true, executeJobImmediately = true, archiveRequest = new { searchRequest = search }
            };
            // The first rule adds an ActivateArchiveSet backupset for client 7030, a subclient
            // named rule-7 whose adHocRules is "q=" plus the search, and an EDiscoveryAction job
            // for it. The int? casts give null for rows lacking those fields, where int would
            // throw.
            Assert.Equal(0, (int)(await Post("ArchiveData", Archive("rule-7", "FILE_NAME:*.pst")))["errorCode"]);
            JObject backupset = Store.Rows("backupsets").Single(b => (int)b["clientId"] == 7030 && (string)b["backupsetName"] == "ActivateArchiveSet");
            JObject rule = Store.Rows("subclients").Single(s => (int?)s["backupsetId"] == (int)backupset["backupsetId"] && (string)s["subclientName"] == "rule-7");
            int subclientId = (int)rule["subclientId"];
            Assert.Equal("q=FILE_NAME:*.pst", (string)rule["archivingProperties"]["adHocRules"]);
            Assert.Contains(Store.Rows("jobs"), j => (string)j["jobType"] == "EDiscoveryAction" && (int?)j["subclientId"] == subclientId);

            // A second rule with the same search but the name rule-7b adds no subclient. A lookup
            // with the same search under another name returns the first subclient's id.
            Assert.Equal(0, (int)(await Post("ArchiveData", Archive("rule-7b", "FILE_NAME:*.pst")))["errorCode"]);
            Assert.DoesNotContain(Store.Rows("subclients"), s => (string)s["subclientName"] == "rule-7b");
            Assert.Equal(subclientId, (int)(await Post("GetArchivingSubclientForRule", Archive("other", "FILE_NAME:*.pst")))["subClientInfo"]["subClientEntity"]["subclientId"]);

            // Updating the search to *.msg is read back as q=FILE_NAME:*.msg. Subclient 7110
            // yields error 7.
            var update = new { clientId = 7030, planId = 7601, applicationId = 33, dataSourceId = 7703, archiveRequest = new { subClientId = subclientId, searchRequest = "FILE_NAME:*.msg" } };
            Assert.Equal(0, (int)(await Post("UpdateArchiveData", update))["errorCode"]);
            Assert.Equal("q=FILE_NAME:*.msg", (string)(await Get("GetArchiveRule?subCLientId=" + subclientId))["subClientInfo"]["adHocRuleProp"]);
            Assert.Equal(7, (int)(await Get("GetArchiveRule?subCLientId=7110"))["error"]["errorCode"]);
            // Data source 7703 counts as archive-associated, lists only this rule's subclient, and
            // client 7030 counts as archived.
            Assert.Contains(7703, Values<int>((await Get("GetArchAssociatedDatasources"))["dataSources"], "datasourceId"));
            Assert.Equal(new[] { subclientId }, Values<int>((await Get("GetArchivingSubclientsInfo?datasourceId=7703"))["subClientProperties"], "subClientEntity.subclientId"));
            Assert.Contains(7030, Values<int>((await Get("GetArchivedClients"))["clients"], "clientId"));
            // The comma-separated ids become q=CONTENTID:("doc-1" OR "doc-2"), each quoted and
            // joined with OR.
            HttpResponseMessage query = await host.Post("/EdiscoveryHandler/buildSolrQueryFromSearchRequest", "{\"files\":\"doc-1,doc-2\"}");
            Assert.Equal("q=CONTENTID:(\"doc-1\" OR \"doc-2\")", await query.Content.ReadAsStringAsync());

            // A NAS rule with access node 7020 is created. The default subclient of client 31901
            // must then hold an impersonation password that decrypts to the expected text.
            var nas = new { clientId = 31901, planId = 7601, applicationId = 33, dataSourceId = 31901, osName = "NAS", clientName = "filer31901", accessNodes = new[] { new { clientId = 7020 } },
                archiveName = "nas-rule", continuousArchive = true, executeJobImmediately = true, archiveRequest = new { searchRequest = "FILE_NAME:*.pst" } };
            Assert.Equal(0, (int)(await Post("ArchiveData", nas))["errorCode"]);
            JObject nasDefault = Store.Rows("subclients").Single(s => (int)s["clientId"] == 31901 && (string)s["subclientName"] == "default");
            Assert.Equal("filer-secret", DM2WebLib.dmConf.GetDecryptedPassword((string)nasDefault["impersonatePassword"]));
        }
    }
}
