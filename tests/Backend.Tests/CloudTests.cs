/*
 * Exercises the cloud operations endpoints of the shared test host over HTTP, then checks their
 * effect directly in the CommServe Store tables. Each test creates its own cloud and deletes it in
 * a finally block, or restores any rows and settings it changed, so the shared store stays as the
 * next test expects. The laptop history tests start a private Solr listener and point cloud 6401
 * at it. They also add index documents and a job record under Store.Sync, and remove them again
 * after the single request that reads them.
 */
using System.Globalization;
using CommServe;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Being in the "host" collection shares one HostFixture with the other test classes there, and
    /// xUnit runs classes in one collection one after another, not in parallel.
    /// </summary>
    [Collection("host")]
    public class CloudTests
    {
        private const string Cloud = "/DM2CloudOperations/";
        /// <summary>
        /// Appended to most calls; a few endpoints below take userId or authorId alone instead.
        /// </summary>
        private const string User = "authorId=1&localeId=0";
        private readonly HostFixture host;

        public CloudTests(HostFixture host)
        {
            this.host = host;
        }

        private async Task<JToken> Get(string pathAndQuery)
        {
            return await HostFixture.Json(await host.Get(pathAndQuery));
        }

        private async Task<JToken> Post(string pathAndQuery, string json)
        {
            return await HostFixture.Json(await host.Post(pathAndQuery, json));
        }

        /// <summary>
        /// Reads the ciservers row straight from the store. It gives null once the cloud is
        /// deleted, and SingleOrDefault throws if two rows share the id.
        /// </summary>
        private static JObject CloudRow(int cloudId)
        {
            return Store.Rows("ciservers").SingleOrDefault(c => (int?)c["cloudID"] == cloudId);
        }

        [Fact]
        public async Task CLOUD_1_CloudIsCreatedUpdatedReconfiguredAndDeleted()
        {
            // Nodes may be named by clientName, as here, or by clientId, as in the reconfigure
            // call.
            JToken created = await Post(Cloud + "CreateCloud?" + User, "{\"cloudName\":\"ca6910\",\"serverType\":2,\"nodes\":[{\"clientName\":\"canode6006\"}],\"roles\":[\"Content Extraction\"]}");
            int cloudId = (int)created["cloudId"];
            Assert.False((bool)CloudRow(cloudId)["isIndexServer"]);
            // A second create that reuses the name "ca6910" answers error 12701 inside
            // genericResp.
            Assert.Equal(12701, (int)(await Post(Cloud + "CreateCloud?" + User, "{\"cloudName\":\"ca6910\",\"serverType\":2}"))["genericResp"]["errorCode"]);
            await Post(Cloud + "UpdateCloud?" + User, "{\"cloudId\":" + cloudId + ",\"cloudName\":\"ca6911\"}");
            Assert.Equal("ca6911", (string)CloudRow(cloudId)["engineName"]);
            // Reconfigure replaces the node list rather than adding to it, so canode6006 is gone
            // and only 6005 remains.
            Assert.Equal(0, (int)(await Post(Cloud + "ReConfigureCloud?" + User, "{\"cloudId\":" + cloudId + ",\"nodes\":[{\"clientId\":6005}],\"roles\":[\"Entity Extraction\"]}"))["errorCode"]);
            Assert.Equal(new[] { 6005 }, CloudRow(cloudId)["nodes"].Values<int>());
            Assert.Equal(0, (int)(await Post(Cloud + "DeleteCloud?" + User, "{\"cloudId\":" + cloudId + "}"))["genericResp"]["errorCode"]);
            Assert.Null(CloudRow(cloudId));
            // Deleting the same id again answers 12702, so delete is not silently idempotent.
            Assert.Equal(12702, (int)(await Post(Cloud + "DeleteCloud?" + User, "{\"cloudId\":" + cloudId + "}"))["genericResp"]["errorCode"]);
        }

        [Fact]
        public async Task CLOUD_2_RolesAndNodesOfACloudChange()
        {
            int cloudId = (int)(await Post(Cloud + "CreateCloud?" + User, "{\"cloudName\":\"is6920\",\"serverType\":1,\"nodes\":[{\"clientId\":6004}],\"roles\":[\"FileSystem Index\"]}"))["cloudId"];
            // The finally block deletes the cloud even when an assertion fails, so later tests do
            // not find an extra cloud or configured node.
            try
            {
                await Post(Cloud + "UpdateRole?" + User, "{\"opType\":1,\"cloudId\":" + cloudId + ",\"roles\":[\"Exchange Index\"]}");
                // As the next assertion shows, opType 1 adds roles and opType 3 removes them:
                // after both calls only "Exchange Index" is left.
                await Post(Cloud + "UpdateRole?" + User, "{\"opType\":3,\"cloudId\":" + cloudId + ",\"roles\":[\"FileSystem Index\"]}");
                Assert.Equal(new[] { "Exchange Index" }, CloudRow(cloudId)["roles"].Values<string>());
                await Post(Cloud + "UpdateNode?" + User, "{\"opType\":1,\"cloudId\":" + cloudId + ",\"nodes\":[{\"clientName\":\"indexnode6005\"}]}");
                // The node named indexnode6005 resolves to client 6005 and is appended after the
                // existing 6004.
                Assert.Equal(new[] { 6004, 6005 }, CloudRow(cloudId)["nodes"].Values<int>());
                // An unknown client name answers 12712 at the top level of the reply, not inside
                // genericResp.
                Assert.Equal(12712, (int)(await Post(Cloud + "UpdateNode?" + User, "{\"opType\":1,\"cloudId\":" + cloudId + ",\"nodes\":[{\"clientName\":\"nosuch\"}]}"))["errorCode"]);
            }
            finally
            {
                await Post(Cloud + "DeleteCloud?" + User, "{\"cloudId\":" + cloudId + "}");
            }
        }

        [Fact]
        public async Task CLOUD_3_CloudClientsAreThoseWithTheServerPackage()
        {
            Func<JToken, IEnumerable<string>> names = r => r["clientProperties"].Select(c => (string)c["clientName"]);
            // The server type and includeConfigured decide the list. Type 1 without configured
            // clients gives only indexnode6005, and type 5 with them gives both index nodes.
            Assert.Equal(new[] { "indexnode6005" }, names(await Get(Cloud + "GetCloudClients?serverTypeId=1&includeConfigured=false&" + User)));
            Assert.Equal(new[] { "indexnode6004", "indexnode6005" }, names(await Get(Cloud + "GetCloudClients?serverTypeId=5&includeConfigured=true&" + User)));
            Assert.Equal(new[] { "canode6006" }, names(await Get(Cloud + "GetCloudClients?serverTypeId=2&includeConfigured=false&" + User)));
            // Server type 3 yields no list, only error 12722 in the errors array.
            Assert.Equal(12722, (int)(await Get(Cloud + "GetCloudClients?serverTypeId=3&includeConfigured=true&" + User))["errors"][0]["errorCode"]);
        }

        /// <summary>The laptop's index on a Solr listener, with backups one and three days ago, a job record, and rows the query leaves out.</summary>
        private async Task<JToken> LaptopHistory(string query)
        {
            // Port 0 lets the OS choose a free port; the address actually bound is read back after
            // start.
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            WebApplication solr = builder.Build();
            SolrEndpoint.Map(solr);
            await solr.StartAsync();
            JObject cloud = CloudRow(6401);
            // Kept so the finally block can point cloud 6401 back to its real URL.
            string url = (string)cloud["cIServerURL"];
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Formats midnight UTC n days ago; it is parsed back below with InvariantCulture and
            // AdjustToUniversal, so the stored day does not move with local culture or zone.
            Func<int, string> day = n => DateTime.UtcNow.Date.AddDays(-n).ToString("yyyy-MM-ddT00:00:00Z");
            // Tuples are (days ago, Size, SizeOnDisk, IdxViewId). The two day-1 documents should
            // sum to Size 400, SizeOnDisk 100 and 2 files. The JOBINFO row and the 40-day row,
            // outside numDays=7, should add nothing.
            List<JObject> docs = new[] { (1, 100, 40, ""), (1, 300, 60, ""), (3, 50, 10, ""), (3, 9, 9, "JOBINFO"), (40, 70, 20, "") }
                .Select(d => new JObject { ["DocumentType"] = 1, ["ApplicationId"] = 6103, ["BackupStartDay"] = DateTime.Parse(day(d.Item1), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal), ["Size"] = d.Item2, ["SizeOnDisk"] = d.Item3, ["IdxViewId"] = d.Item4 }).ToList();
            // A synthetic full job two days ago, counted only because the request sends
            // includeSynthFull=true.
            JObject job = new JObject { ["jobId"] = 6330, ["clientId"] = 6003, ["jobType"] = "SYNTH_FULL", ["status"] = "Completed", ["startTime"] = now - 2 * 86400, ["endTime"] = now - 2 * 86400 + 600, ["sizeOfApplication"] = 5000, ["totalNumOfFiles"] = 50, ["dataWritten"] = 700 };
            lock (Store.Sync)
            {
                // Cloud 6401 now points at the private listener, and /solr/laptop6401 is added to
                // its bound address.
                cloud["cIServerURL"] = solr.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/solr/laptop6401";
                Store.Table("documents").AddRange(docs);
                Store.Table("jobs").Add(job);
            }
            try
            {
                return await Get(Cloud + "GetCloudLaptopBackupHistory?clientId=6003&numDays=7&commcellId=2&includeSynthFull=true&" + User + query);
            }
            finally
            {
                // The same lock guards the undo, which removes exactly the added document objects
                // and the job record.
                lock (Store.Sync)
                {
                    cloud["cIServerURL"] = url;
                    Store.Table("documents").RemoveAll(docs.Contains);
                    Store.Table("jobs").Remove(job);
                }
                // The listener is stopped only after the store is restored.
                await solr.StopAsync();
            }
        }

        /// <summary>
        /// Midnight UTC daysAgo days back, in Unix seconds, matching the jobStartTime the endpoint
        /// reports for an index day.
        /// </summary>
        private static long Day(int daysAgo)
        {
            return new DateTimeOffset(DateTime.UtcNow.Date.AddDays(-daysAgo)).ToUnixTimeSeconds();
        }

        [Fact]
        public async Task CLOUD_4_LaptopHistoryGivesOneSummaryPerBackupDaySortedAndPaged()
        {
            // With pageSize 0 all three summaries come back; descending by day they are day 1
            // (400), the job on day 2 (5000) and day 3 (50).
            JToken all = await LaptopHistory("&sortDirection=DESCENDING&pageSize=0&offset=0");
            Assert.Equal(3, (int)all["totalRecordsWithoutPaging"]);
            Assert.Equal(new[] { 400L, 5000L, 50L }, all["jobs"].Select(j => (long)j["jobSummary"]["sizeOfApplication"]));
            Assert.Equal(Day(1), (long)all["jobs"][0]["jobSummary"]["jobStartTime"]);
            // dataWritten is the summed SizeOnDisk (40+60) and totalNumOfFiles counts the two
            // documents. The job row instead reports its own dataWritten of 700.
            Assert.Equal(new[] { 100L, 2L }, new[] { (long)all["jobs"][0]["jobSummary"]["dataWritten"], (long)all["jobs"][0]["jobSummary"]["totalNumOfFiles"] });
            Assert.Equal(700, (long)all["jobs"][1]["jobSummary"]["dataWritten"]);
            // Ascending, the order is 50, 5000, 400. Offset counts pages here: page 1 of size 2
            // holds only the third item, 400.
            JToken page = await LaptopHistory("&sortDirection=ASCENDING&pageSize=2&offset=1");
            Assert.Equal(new[] { 400L }, page["jobs"].Select(j => (long)j["jobSummary"]["sizeOfApplication"]));
        }

        [Fact]
        public async Task LaptopHistoryReadsIndexDaysWhateverTheCulture()
        {
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // Threads created from now on default to en-GB, which orders dates day-first; the
            // finally block puts the previous default back for other tests.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-GB");
            try
            {
                JToken history = await LaptopHistory("&sortDirection=ASCENDING&pageSize=0&offset=0");
                // The job row is filtered out so only the two index days remain, and each must
                // still land on its UTC midnight.
                Assert.Equal(new[] { Day(3), Day(1) }, history["jobs"].Where(j => (long)j["jobSummary"]["sizeOfApplication"] != 5000).Select(j => (long)j["jobSummary"]["jobStartTime"]));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public async Task CLOUD_5_SchemaSyncPutsTheDataSourceFieldsInTheCache()
        {
            Assert.Equal(0, (int)(await Get(Cloud + "SyncSchemaByDSId?datasourceId=6501&authorId=1&forceSync=true"))["errorCode"]);
            // The schema sync caches the data source's field names under CloudSchema_6501, and
            // they must come back in ordinal order.
            Assert.Equal(new[] { "CONTENTID", "DATASOURCEID", "DATA_TYPE", "CISTATE", "EMPLOYEE_NAME", "FILE_NAME" }.OrderBy(f => f, StringComparer.Ordinal), (DM2WebLib.DM2Cache.CacheImpl.Get("CloudSchema_6501") as List<string>));
            Assert.Equal(0, (int)(await Get(Cloud + "SyncSchema?cloudId=6401&collection=hr&authorId=1"))["errorCode"]);
            // An unknown collection, like the unknown data source below, answers 1001.
            Assert.Equal(1001, (int)(await Get(Cloud + "SyncSchema?cloudId=6401&collection=none&authorId=1"))["errorCode"]);
            Assert.Equal(1001, (int)(await Get(Cloud + "SyncSchemaByDSId?datasourceId=6599&authorId=1"))["errorCode"]);
        }

        [Fact]
        public async Task CLOUD_6_ConfigureClusterIndexServerSetsItsNodes()
        {
            string nodes = "\"nodes\":[{\"clientName\":\"indexnode6004\",\"indexLocation\":\"/idx\",\"diskCapacity\":1000,\"networkInterface\":\"eth0\"}]";
            // This endpoint takes userId rather than authorId in its query.
            JToken resp = await Post(Cloud + "ConfigureClusterIndexServer?userId=1&localeId=0", "{\"cloudName\":\"cluster6930\"," + nodes + "}");
            int cloudId = (int)resp["cloudId"];
            try
            {
                Assert.Equal("/idx", (string)CloudRow(cloudId)["nodeProperties"][0]["indexLocation"]);
                // The server type is stored as the name CLUSTER_INDEXSERVER, not as a number.
                Assert.Equal("CLUSTER_INDEXSERVER", (string)CloudRow(cloudId)["serverType"]);
                // Naming a cloudId that does not exist answers 1003 inside genericResp instead of
                // creating a cluster.
                Assert.Equal(1003, (int)(await Post(Cloud + "ConfigureClusterIndexServer?userId=1&localeId=0", "{\"cloudId\":6999," + nodes + "}"))["genericResp"]["errorCode"]);
            }
            finally
            {
                await Post(Cloud + "DeleteCloud?" + User, "{\"cloudId\":" + cloudId + "}");
            }
        }

        [Fact]
        public async Task CLOUD_7_ScaleIndexOperationStartsTheAutoscaleJob()
        {
            JToken resp = await Get(Cloud + "ScaleIndexOperation?indexServerClientName=cluster6007&destNodeClientName=indexnode6005&userId=1&localeId=0");
            // The reply carries only the job id, so the job's fields are read from the jobs table.
            JObject job = Store.Rows("jobs").Single(j => (long)j["jobId"] == (long)resp["jobId"]);
            // The client ids are compared as strings: 6007 is the index server and 6005 the
            // destination node.
            Assert.Equal(new[] { "Index Autoscale", "6007", "6005" }, new[] { (string)job["jobType"], (string)job["clientId"], (string)job["destinationClientId"] });
            // Errors from this endpoint sit under err rather than genericResp.
            Func<string, Task<int>> error = async q => (int)(await Get(Cloud + "ScaleIndexOperation?" + q + "&userId=1&localeId=0"))["err"]["errorCode"];
            // A laptop is not a scalable index server (12743). An unknown server name reuses
            // 12712, an unknown destination gives 12742 and an empty name gives 1001.
            Assert.Equal(12743, await error("indexServerClientName=laptop6003"));
            Assert.Equal(12712, await error("indexServerClientName=nosuch"));
            Assert.Equal(12742, await error("indexServerClientName=cluster6007&destNodeClientName=nosuch"));
            Assert.Equal(1001, await error("indexServerClientName="));
        }
    }
}
