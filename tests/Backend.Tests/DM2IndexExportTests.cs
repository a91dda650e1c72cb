/*
 * Exercises the indexing, maintenance, task, export and download endpoints of the DM2 messages
 * handler. Tests write documents and then confirm them through processSearchRequest via Found, so
 * each search result depends on what earlier steps stored in the shared store. The task tests
 * follow a create or begin, work, end order and check that a task refuses work once ended. The
 * export and download tests read one job through several endpoints: a JSON progress list, a CSV
 * stream, a base64 chunk reader, and a binary stream whose short header comes before a zip
 * archive.
 */
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class DM2IndexExportTests
    {
        private const string Handler = "/DM2MessagesHandler/";
        private const string JdoeToken = "QSDK jdoe-token";
        private const string Admin = "11111111-1111-1111-1111-111111111111";
        private const string ReviewSet = "c0001502-0000-0000-0000-000000000000";
        /// <summary>
        /// This is the XML form of the keyword search; it is URL-escaped before going into a query
        /// string.
        /// </summary>
        private const string QuokkaXml = "<CVSearchReq><advSearchGrp><cvSearchKeyword keyword=\"quokka\" /></advSearchGrp></CVSearchReq>";
        private readonly HostFixture host;

        public DM2IndexExportTests(HostFixture host)
        {
            this.host = host;
        }

        private async Task<JToken> Post(string method, string json, string token = HostFixture.AdminToken)
        {
            return await HostFixture.Json(await host.Post(Handler + method, json, token));
        }

        /// <summary>
        /// Unlike the container tests' Text, this takes a token, defaulting to the admin's.
        /// </summary>
        private async Task<string> Text(string pathAndQuery, string token = HostFixture.AdminToken)
        {
            return await (await host.Get(Handler + pathAndQuery, token)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Runs a keyword search and returns the matching document ids sorted, so comparisons do
        /// not depend on result order.
        /// </summary>
        private async Task<string[]> Found(string keyword)
        {
            JToken resp = await Post("processSearchRequest", "{\"advSearchGrp\":{\"cvSearchKeyword\":{\"keyword\":\"" + keyword + "\"}}}");
            return resp["searchResult"]["resultItem"].Select(i => (string)i["documentId"]).OrderBy(i => i).ToArray();
        }

        /// <summary>
        /// Items("doc-1513","doc-1511") gives
        /// {"items":[{"contentId":"doc-1513"},{"contentId":"doc-1511"}]}.
        /// </summary>
        private static string Items(params string[] ids)
        {
            return "{\"items\":[" + string.Join(",", ids.Select(id => "{\"contentId\":\"" + id + "\"}")) + "]}";
        }

        [Fact]
        public async Task DM2_8_InsertedItemsAreFoundAndEdgeIndexingMarksThem()
        {
            // On success these indexing and maintenance calls report "1" in errorMessage rather
            // than an error code.
            JToken insert = await Post("InsertNewItems", "{\"clientId\":1504,\"appId\":1504,\"items\":[{\"contentId\":\"doc-1551\",\"fields\":[{\"name\":\"FILE_NAME\",\"value\":\"okapi.txt\"},{\"name\":\"CONTENT\",\"value\":\"okapi seen\"}]}]}");
            Assert.Equal("1", (string)insert["errorMessage"]);
            // An extent stored for the same client is found by search like a new item, so both ids
            // come back for "okapi".
            await Post("InsertExtents", "{\"clientId\":1504,\"items\":[{\"contentId\":\"doc-1552\",\"fields\":[{\"name\":\"FILE_NAME\",\"value\":\"okapi-part2.txt\"}]}]}");
            Assert.Equal(new[] { "doc-1551", "doc-1552" }, await Found("okapi"));
            // An empty items list is refused with 3009.
            Assert.Equal(3009, (int)(await Post("InsertNewItems", "{\"items\":[]}"))["errorCode"]);

            // Edge indexing returns the items with a CISTATE field, "1" here, and the sent CONTENT
            // becomes the preview text read next.
            JToken edge = await Post("IndexContentForEdge", "{\"items\":[{\"contentId\":\"doc-1552\",\"fields\":[{\"name\":\"CONTENT\",\"value\":\"okapi stripes\"}]}]}");
            Assert.Equal("1", (string)edge["items"][0]["fields"].Single(f => (string)f["name"] == "CISTATE")["value"]);
            Assert.Equal("okapi stripes", await Text("GetDocPreview?user=admin&mode=2&docid=doc-1552&keyword=&cloudId=10"));
            // Preview retention on the item clears its preview, so the same preview request then
            // returns an empty body.
            Assert.Equal("1", (string)(await Post("ProcessCIPreviewRetention", Items("doc-1552")))["errorMessage"]);
            Assert.Equal(string.Empty, await Text("GetDocPreview?user=admin&mode=2&docid=doc-1552&keyword=&cloudId=10"));
        }

        [Fact]
        public async Task DM2_8_MaintenanceChangesAndCountsTheRowsOfItsClient()
        {
            // For client 1502 the Exchange rules succeed with 365 days, while the index rules fail
            // with 1001 for 0 days.
            Assert.Equal("1", (string)(await Post("ProcessExchangeIdxRetentionRules", "{\"clientId\":1502,\"retentionDays\":365}"))["errorMessage"]);
            Assert.Equal(1001, (int)(await Post("ProcessIdxRetentionRules", "{\"clientId\":1502,\"retentionDays\":0}"))["errorCode"]);
            Assert.Equal("1", (string)(await Post("StartSpaceReclamation", "{\"clientId\":1502}"))["errorMessage"]);
            // After space reclamation "wombat" still finds only doc-1513, which the inheritance
            // and collect steps below act on.
            Assert.Equal(new[] { "doc-1513" }, await Found("wombat"));
            Assert.Equal("1", (string)(await Post("ProcessExchangeIdxReparation", "{\"clientId\":1502}"))["errorMessage"]);
            Assert.Equal("1", (string)(await Post("PopulateIdxStats", "{\"clientId\":1502,\"appId\":1502}"))["errorMessage"]);
            // Here errorMessage carries a row count, 4 for client 1501, rather than "1".
            Assert.Equal("4", (string)(await Post("ProcessExchangeIdxStats", "{\"clientId\":1501}"))["errorMessage"]);

            Assert.Equal("1", (string)(await Post("EnableInheritance", Items("doc-1513")))["errorMessage"]);
            await Post("ProcessCollect", Items("doc-1513"));
            // Polling two ids must return only doc-1513; Single throws if doc-1511 also comes
            // back.
            JToken fields = (await Post("PollCollectStatus", Items("doc-1513", "doc-1511")))["items"].Single()["fields"];
            // Each field value is read as a string: CISTATE "0", and "true" for
            // INHERIT_PERMISSIONS and COLLECTED.
            Assert.Equal(new[] { "0", "true", "true" }, new[] { "CISTATE", "INHERIT_PERMISSIONS", "COLLECTED" }.Select(n => (string)fields.Single(f => (string)f["name"] == n)["value"]));
        }

        [Fact]
        public async Task DM2_9_CITaskIndexesItsItemsUntilItEnds()
        {
            // taskId is read as a string but spliced unquoted into later bodies, so it must be
            // numeric.
            JToken task = await Post("CreateCITask", "{\"taskType\":\"CI\",\"clientId\":1505,\"appId\":1505}");
            string id = (string)task["taskId"];
            JToken done = await Post("DoCITask", "{\"taskId\":" + id + ",\"items\":[{\"contentId\":\"doc-1561\",\"fields\":[{\"name\":\"CONTENT\",\"value\":\"numbat\"}]}]}");
            // The task stays Running after a batch and counts processed items, and the content is
            // already searchable before the task ends.
            Assert.Equal(("Running", 1), ((string)done["state"], (int)done["itemsProcessed"]));
            Assert.Equal(new[] { "doc-1561" }, await Found("numbat"));
            Assert.Equal("Completed", (string)(await Post("EndCITask", "{\"taskId\":" + id + "}"))["state"]);
            // After EndCITask the same id is refused with 1003 and a message naming the id.
            JToken late = await Post("DoCITask", "{\"taskId\":" + id + ",\"items\":[{\"contentId\":\"doc-1562\"}]}");
            Assert.Equal(1003, (int)late["status"]["errorCode"]);
            Assert.Equal("CI task " + id + " not found or already ended", (string)late["status"]["errorMessage"]);
        }

        [Fact]
        public async Task DM2_10_AsyncTaskRunsUntilEnded()
        {
            JToken begun = await Post("BeginAsyncTask", "{\"taskType\":\"Export\"}");
            // The quoted task id is wrapped once in a JSON object reused for polling and for both
            // end calls.
            string id = "{\"taskId\":\"" + (string)begun["taskId"] + "\"}";
            // Progress is read from the begin reply, status from the poll.
            Assert.Equal(("Running", 0), ((string)(await Post("PollAsyncTaskStatus", id))["status"], (int)begun["progress"]));
            JToken ended = await Post("EndAsyncTask", id);
            Assert.Equal(("Completed", 100), ((string)ended["status"], (int)ended["progress"]));
            // A second end fails with 1001, and polling an unknown id fails with 3018.
            Assert.Equal(1001, (int)(await Post("EndAsyncTask", id))["errList"][0]["errorCode"]);
            Assert.Equal(3018, (int)(await Post("PollAsyncTaskStatus", "{\"taskId\":\"none\"}"))["errList"][0]["errorCode"]);
        }

        [Fact]
        public async Task DM2_11_ExportWritesMatchingDocumentsAndCompletesTheDownload()
        {
            // The query string selects export type, writer, name and file type; genericRespObject
            // returns the download id matched below against downLoadID.
            JToken resp = await Post("ExportSearchResults?exportType=0&writer=0&exportName=quokka-export&fileType=1", "{\"advSearchGrp\":{\"cvSearchKeyword\":{\"keyword\":\"quokka\"}}}");
            string guid = (string)resp["genericRespObject"];
            JToken items = (await Post("GetAnalyticsExportItems", "{}"))["downloadItems"]["items"];
            JToken item = items.Single(i => (string)i["downLoadID"] == guid);
            // Once listed, the export is expected at status 2 and 100 percent under its export
            // name.
            Assert.Equal((2, 100, "quokka-export"), ((int)item["status"], (int)item["percent"], (string)item["name"]));
            // Without a token the listing still returns a body, with 1137 in errList.
            Assert.Equal(1137, (int)(await Post("GetAnalyticsExportItems", "{}", null))["errList"][0]["errorCode"]);

            // The CSV stream has a header line, skipped here, then one line per match with the id
            // in the first column; empty lines, such as one after a trailing newline, are dropped.
            string csv = await Text("ExportSearchResultsStream?writer=0&searchReqStr=" + Uri.EscapeDataString(QuokkaXml));
            Assert.Equal(new[] { "doc-1501", "doc-1502", "doc-1503", "doc-1504" }, csv.Split('\n').Skip(1).Where(l => l.Length > 0).Select(l => l.Split(',')[0]));

            // jobState 3 answers "True" and moves the listed status to 3, while jobState 9 answers
            // "False" and leaves it at 3.
            Assert.Equal("True", await Text("SaveAsyncProcProgress?jobID=" + guid + "&jobState=3&percent=50&size=10&processName=export&exportLocation="));
            Assert.Equal("False", await Text("SaveAsyncProcProgress?jobID=" + guid + "&jobState=9&percent=50&size=10&processName=export&exportLocation="));
            Assert.Equal(3, (int)(await Post("GetAnalyticsExportItems", "{}"))["downloadItems"]["items"].Single(i => (string)i["downLoadID"] == guid)["status"]);
        }

        [Fact]
        public async Task DM2_11_ExportChecksItsInputs()
        {
            // exportType=1 gives 5507, and an empty exportName gives 5502.
            Assert.Equal(5507, (int)(await Post("ExportSearchResults?exportType=1&writer=0&exportName=stats&fileType=1", "{}"))["errList"][0]["errorCode"]);
            Assert.Equal(5502, (int)(await Post("ExportSearchResults?exportType=0&writer=0&exportName=&fileType=1", "{}"))["errList"][0]["errorCode"]);
            // errorCode is 0 for a known set with a relative path, 3018 for an unknown set id, and
            // 1001 for a path that starts with "..".
            Assert.Equal(0, (int)(await Post("ValidateExportInputs", "{\"downLoadSetID\":\"" + ReviewSet + "\",\"destinationPath\":\"exports/q\",\"fileType\":\"CSV\"}"))["errorCode"]);
            Assert.Equal(3018, (int)(await Post("ValidateExportInputs", "{\"downLoadSetID\":\"none\",\"destinationPath\":\"exports/q\",\"fileType\":\"CSV\"}"))["errorCode"]);
            Assert.Equal(1001, (int)(await Post("ValidateExportInputs", "{\"downLoadSetID\":\"" + ReviewSet + "\",\"destinationPath\":\"../q\",\"fileType\":\"CSV\"}"))["errorCode"]);
        }

        [Fact]
        public async Task DM2_11_PointInTimeCompareGivesEachPathsChange()
        {
            // Both ranges start at 0 and differ only in their end time, so the comparison shows
            // how each path changed between the two cut-offs.
            string req = "{\"searchReq\":{\"advSearchGrp\":{\"cvSearchKeyword\":{\"keyword\":\"quokka\"}}},\"timeRange1\":{\"fromTime\":0,\"toTime\":1768000000},\"timeRange2\":{\"fromTime\":0,\"toTime\":1770000000}}";
            // The body is parsed as a JSON array of rows, whose order the assert below depends on.
            JToken rows = JToken.Parse(await (await host.Post(Handler + "PITCompareSearchResults?outputType=1", req)).Content.ReadAsStringAsync());
            Assert.Equal(new[] { "Unchanged", "Modified", "Added" }, rows.Select(r => (string)r["STATUS"]));
            // With a null token the same request gives 500 rather than 401.
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, (await host.Post(Handler + "PITCompareSearchResults?outputType=1", req, null)).StatusCode);
        }

        [Fact]
        public async Task DM2_12_DownloadIsReadInChunksAndPostProcessed()
        {
            // downloadId and jobId from this reply are used by every later step.
            JToken dl = await Post("Download", "{\"listOfItems\":{\"resultItem\":[{\"ResultItemID\":\"doc-1501\"},{\"ResultItemID\":\"doc-1504\"}]}}");
            string id = (string)dl["downloadId"];
            // isDownloadComplete answers "2" for the new download, and GetEmailRestoreStatus
            // answers "3" for dl-1501.
            Assert.Equal("2", await Text("isDownloadComplete?downloadId=" + id));
            Assert.Equal("3", await Text("GetEmailRestoreStatus?downloadId=dl-1501"));
            JToken first = await Post("_getDownloadFile", "{\"downloadId\":\"" + id + "\",\"offset\":0,\"length\":10}");
            // Reading 10 bytes at offset 0 returns exactly 10 decoded bytes with endFile false, so
            // the file is longer than one chunk.
            Assert.Equal((0, false, 10), ((int)first["fileContent"]["offset"], (bool)first["fileContent"]["endFile"], Convert.FromBase64String((string)first["fileContent"]["data"]).Length));
            // jdoe reading the admin's download gets 3018.
            Assert.Equal(3018, (int)(await Post("_getDownloadFile", "{\"downloadId\":\"" + id + "\"}", JdoeToken))["errList"][0]["errorCode"]);

            byte[] stream = await (await host.Post(Handler + "DownloadFileStream", "{\"downloadId\":\"" + id + "\"}")).Content.ReadAsByteArrayAsync();
            // The stream begins with an 8-byte Int64 offset and a 1-byte end flag, read by
            // BitConverter in machine byte order, so the zip is read from byte 9 onward.
            Assert.Equal((0L, true), (BitConverter.ToInt64(stream, 0), BitConverter.ToBoolean(stream, 8)));
            using (ZipArchive zip = new ZipArchive(new MemoryStream(stream, 9, stream.Length - 9)))
            {
                // The zip holds one entry per requested document, named by its file name.
                Assert.Equal(new[] { "quokka-a.txt", "quokka-c.txt" }, zip.Entries.Select(e => e.Name));
            }
            // The post-processed path ends in Download-<jobId>.zip; for dl-1501 the 1001 error
            // comes under "error" rather than "errList".
            Assert.EndsWith("Download-" + (int)dl["jobId"] + ".zip", (string)(await Post("PostProcessDownload", "{\"downloadId\":\"" + id + "\"}"))["filePath"]);
            Assert.Equal(1001, (int)(await Post("PostProcessDownload", "{\"downloadId\":\"dl-1501\"}"))["error"]["errorCode"]);
        }
    }
}
