/*
 * Exercises the download-center search, status, audit, repository sign-in and result-metadata
 * endpoints through the shared host fixture, mostly by sending authenticated GETs and reading the
 * JSON answers. Several tests change rows of CommServe.Store (settings, ciservers,
 * packagedocuments, packages) before calling the handler, then undo those changes in finally
 * blocks or at the end so other tests see the seeded rows again. Get asserts a 200 reply before
 * parsing it. Related reduces a related-packages answer to its ids. WithSetting scopes one
 * settings row to a single call. StartEngine opens a loopback listener that answers 200, so that a
 * ciservers row can point at a reachable URL.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Being in the "host" xUnit collection keeps these tests from running in parallel with the
    /// other classes in it, which matters because all of them mutate the same store tables.
    /// </summary>
    [Collection("host")]
    public class DownloadCenterSearchTests
    {
        /// <summary>
        /// Token that Get sends unless a caller passes another; every request in this class uses
        /// it.
        /// </summary>
        private const string DcAdmin = "QSDK dc8001-token";
        private const string Dc = "/DownloadCenterMessagesHandler/";
        /// <summary>
        /// Settings row name that WithSetting inserts, so a status call uses a chosen client id
        /// (8001, 9999 and 9 below).
        /// </summary>
        private const string IndexClientParam = "DOWNLOAD_CENTER_INDEX_SERVER_CLIENTID";
        private readonly HostFixture host;

        public DownloadCenterSearchTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Asserting 200 before parsing makes an error reply fail the test as a status mismatch
        /// rather than as a JSON parse error.
        /// </summary>
        private async Task<JToken> Get(string path, string token = DcAdmin)
        {
            HttpResponseMessage response = await host.Get(path, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        /// <summary>
        /// Category and subcategory are escaped because the test values contain spaces ("Backup
        /// Agents", "File System"). The ids are returned in reply order, which the array equality
        /// below depends on.
        /// </summary>
        private async Task<int[]> Related(string category, string subcategory, int packageId)
        {
            JToken resp = await Get(Dc + $"GetRelatedDownloadCenterPackages?category={Uri.EscapeDataString(category)}&subcategory={Uri.EscapeDataString(subcategory)}&packageId={packageId}");
            return resp["searchResult"]["packages"].Select(p => (int)p["packageId"]).ToArray();
        }

        /// <summary>
        /// The row is inserted at index 0 and the same object is removed in finally, so it is gone
        /// again even when the call throws or an assertion inside it fails.
        /// </summary>
        private static async Task<T> WithSetting<T>(string name, string value, Func<Task<T>> call)
        {
            JObject setting = new JObject { ["name"] = name, ["value"] = value };
            CommServe.Store.Table("settings").Insert(0, setting);
            try
            {
                return await call();
            }
            finally
            {
                CommServe.Store.Table("settings").Remove(setting);
            }
        }

        /// <summary>A search engine on 127.0.0.1 that answers every request (the ping) with 200.</summary>
        private static TcpListener StartEngine()
        {
            // Port 0 lets the OS pick a free port; callers read it back from LocalEndpoint to
            // build the server URL.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The discarded background task serves one connection at a time. Stop() on the
            // listener makes the pending accept throw, which ends the loop.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    NetworkStream stream = client.GetStream();
                    // A single read consumes whatever arrives first; the request is never parsed,
                    // because every request gets the same reply.
                    await stream.ReadAsync(new byte[4096]);
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK"));
                }
            });
            return listener;
        }

        /// <summary>
        /// The forced sync comes first so the index matches the store. Asking for packages related
        /// to 8001 in Backup Agents / File System yields only 8002, so the requested id is left
        /// out. The Tools / Reports pair with 8003 yields nothing.
        /// </summary>
        [Fact]
        public async Task DC_8_RelatedPackagesShareCategoryAndSubcategoryButNotTheId()
        {
            Assert.Equal(0, (int)(await Get(Dc + "SyncDownloadCenterPackagesWithSearchServer?force=true"))["errorCode"]);
            JToken resp = await Get(Dc + "GetRelatedDownloadCenterPackages?category=Backup%20Agents&subcategory=File%20System&packageId=8001");
            Assert.Equal(new[] { 8002 }, resp["searchResult"]["packages"].Select(p => (int)p["packageId"]));
            Assert.Equal("DC8000 Snapshot Agent", (string)resp["searchResult"]["packages"][0]["name"]);
            // Result items come back without a category value, while name is filled.
            Assert.Null((string)resp["searchResult"]["packages"][0]["category"]);
            Assert.Empty(await Related("Tools", "Reports", 8003));
        }

        [Fact]
        public async Task DC_9_SyncIndexesTheStorePackagesOnlyWhenNeededUnlessForced()
        {
            // Clearing packagedocuments under the store's Sync lock empties the index. Related
            // then finds nothing, which shows results are read from that table. A non-forced sync
            // then fills it again, and 8001 is listed for 8002.
            lock (CommServe.Store.Sync)
            {
                CommServe.Store.Table("packagedocuments").Clear();
            }
            Assert.Empty(await Related("Backup Agents", "File System", 8002));
            Assert.Equal(0, (int)(await Get(Dc + "SyncDownloadCenterPackagesWithSearchServer?force=false"))["errorCode"]);
            Assert.Equal(new[] { 8001 }, await Related("Backup Agents", "File System", 8002));
        }

        [Fact]
        public async Task DC_10_StatusCreatesTheEngineCloudOfThisWebServerTheFirstTime()
        {
            // The first status call adds exactly one ciservers row for client 3000 with the
            // Download Center role, reports status 7 (1+2+4) and no errors.
            JToken first = await Get(Dc + "GetDownloadCenterStatusAndInit");
            Assert.Equal(3000, (int)first["analyticsEngineClientId"]);
            Assert.Equal(1 + 2 + 4, (int)first["status"]);
            Assert.Empty(first["errors"]);
            Assert.Single(CommServe.Store.Rows("ciservers"), r => (int)r["clientId"] == 3000 && r["roles"].Values<string>().Contains("Download Center"));

            // A second call still reports 7 and leaves a single row for 3000, so the engine is
            // created only once.
            Assert.Equal(7, (int)(await Get(Dc + "GetDownloadCenterStatusAndInit"))["status"]);
            Assert.Single(CommServe.Store.Rows("ciservers"), r => (int)r["clientId"] == 3000);
            // The created row is removed so other status tests start without an engine for client
            // 3000.
            lock (CommServe.Store.Sync)
            {
                CommServe.Store.Table("ciservers").RemoveAll(r => (int)r["clientId"] == 3000);
            }
        }

        [Fact]
        public async Task DC_10_ReachableEngineIsSearchedAndAChangedPackageAsksForImport()
        {
            // The ciservers row below points at this listener's port, so the handler gets a 200
            // from the engine URL.
            TcpListener engine = StartEngine();
            JObject server = JObject.FromObject(new { cloudID = 8001, clientId = 8001, isIndexServer = false, roles = new[] { "Download Center" }, siteModes = new string[0], context = "downloadcenter" });
            server["cIServerURL"] = "http://127.0.0.1:" + ((IPEndPoint)engine.LocalEndpoint).Port;
            CommServe.Store.Table("ciservers").Add(server);
            JObject package = CommServe.Store.Table("packages").First(p => (int)p["packageId"] == 8003);
            try
            {
                // The forced sync runs before the first status call. With the setting pointing at
                // client 8001, the status is 31 (1+2+4+8+16) and reports 8001 as the engine
                // client.
                await Get(Dc + "SyncDownloadCenterPackagesWithSearchServer?force=true");
                JToken status = await WithSetting(IndexClientParam, "8001", () => Get(Dc + "GetDownloadCenterStatusAndInit"));
                Assert.Equal(1 + 2 + 4 + 8 + 16, (int)status["status"]);
                Assert.Equal(8001, (int)status["analyticsEngineClientId"]);

                package["modifiedTime"] = 1800000000;
                Assert.Equal(63, (int)(await WithSetting(IndexClientParam, "8001", () => Get(Dc + "GetDownloadCenterStatusAndInit")))["status"]);
            }
            finally
            {
                package.Remove("modifiedTime");
                // Removing the row and stopping the listener in finally keeps the unreachable port
                // out of later tests; stopping also ends the accept loop.
                CommServe.Store.Table("ciservers").Remove(server);
                engine.Stop();
            }
        }

        [Fact]
        public async Task DC_10_InitErrorIsReportedBesideTheStatus()
        {
            // With the setting pointing at client 9999, errors holds one entry with code 10412 and
            // the status is 3 (1+2), without the 4 seen when creation succeeds.
            JToken status = await WithSetting(IndexClientParam, "9999", () => Get(Dc + "GetDownloadCenterStatusAndInit"));
            Assert.Equal(new[] { 10412 }, status["errors"].Select(e => (int)e["errorCode"]));
            Assert.Equal(1 + 2, (int)status["status"]);
        }

        [Fact]
        public async Task DC_10_StatusCreatesTheEngineOnTheConfiguredIndexServerClient()
        {
            // Comparing a tuple checks the engine client id (9) and the status (7) in one
            // assertion.
            JToken status = await WithSetting(IndexClientParam, "9", () => Get(Dc + "GetDownloadCenterStatusAndInit"));
            Assert.Equal((9, 1 + 2 + 4), ((int)status["analyticsEngineClientId"], (int)status["status"]));
            lock (CommServe.Store.Sync)
            {
                // RemoveAll returns how many rows matched, so asserting 1 both proves a single
                // Download Center row was created on client 9 and deletes it.
                Assert.Equal(1, CommServe.Store.Table("ciservers").RemoveAll(r => (int)r["clientId"] == 9 && r["roles"].Values<string>().Contains("Download Center")));
            }
        }

        [Fact]
        public async Task DC_11_DownloadIsAuditedAndReported()
        {
            // The escaped filePath %2Fagents%2Fa.tar.gz is stored decoded as /agents/a.tar.gz. One
            // audit row with userId 8001 and one packagedownloads row with the package and
            // platform ids must result.
            JToken resp = await Get(Dc + "auditFileDownload?sourceServer=dcfiler8011&destinationClient=laptop8011&filePath=%2Fagents%2Fa.tar.gz&packageIdStr=8001&platformIdStr=8001&downloadType=DIRECT");
            Assert.Equal(0, (int)resp["errorCode"]);
            Assert.Single(CommServe.Store.Rows("audits"), a => (int)a["userId"] == 8001 && (string)a["sourceServer"] == "dcfiler8011" && (string)a["filePath"] == "/agents/a.tar.gz");
            Assert.Single(CommServe.Store.Rows("packagedownloads"), d => (string)d["destinationClient"] == "laptop8011" && (int)d["packageId"] == 8001 && (int)d["platformId"] == 8001);

            // With sourceServer=1 the audit row is still written, but no packagedownloads row is
            // added for that destination.
            await Get(Dc + "auditFileDownload?sourceServer=1&destinationClient=laptop8012&filePath=b&packageIdStr=8001&platformIdStr=8001&downloadType=DIRECT");
            Assert.Single(CommServe.Store.Rows("audits"), a => (string)a["destinationClient"] == "laptop8012");
            Assert.DoesNotContain(CommServe.Store.Rows("packagedownloads"), d => (string)d["destinationClient"] == "laptop8012");
        }

        [Fact]
        public async Task DC_12_RepositoryContentStoreSignsInWithItsStoredCredentials()
        {
            // Repository 8002 signs in with an empty errList, and the unknown id 8999 yields 10413
            // as the first error.
            Assert.Empty((await Get(Dc + "DCLoginContentStore?PackageRepositoryId=8002"))["errList"]);
            Assert.Equal(10413, (int)(await Get(Dc + "DCLoginContentStore?PackageRepositoryId=8999"))["errList"][0]["errorCode"]);

            // A share repository is added with a base64-encoded wrong password; its reply is not
            // checked. Its id is found by name, and sign-in then fails with 1117, the same code
            // ValidateNetworkShareRepository gives for a wrong password.
            string wrong = Convert.ToBase64String(Encoding.UTF8.GetBytes("not-the-password"));
            await host.Post(Dc + "AddPackageRepository", JToken.FromObject(new { respositoryName = "DC8012Share", serverType = 1, networkPath = "\\\\dcfiler8012\\p", domainAndUserName = "DC8000CORP\\dcsmith", encodedPassword = wrong }).ToString(), DcAdmin);
            int id = (int)CommServe.Store.Rows("repositories").First(r => (string)r["respositoryName"] == "DC8012Share")["repositoryId"];
            Assert.Equal(1117, (int)(await Get(Dc + "DCLoginContentStore?PackageRepositoryId=" + id))["errList"][0]["errorCode"]);
        }

        [Fact]
        public async Task DC_13_MetadataOfASearchResultItem()
        {
            // Lookup by resultItemID must return exactly one item, whose sizeKB is read as long
            // and equals 8000.
            JToken item = (await Get(Dc + "GetResultItemsMetaData?resultItemID=doc-8001&commcellNo=2"))["resultItem"].Single();
            Assert.Equal("dc8000-manual.pdf", (string)item["fileName"]);
            Assert.Equal(8000, (long)item["sizeKB"]);
            // The aFileId/aFileOffset pair 8001/8002 finds the same item, while the same file id
            // with offset 7 finds none, so both values must match.
            Assert.Equal("doc-8001", (string)(await Get(Dc + "GetResultItemsMetaData?aFileId=8001&aFileOffset=8002&commcellNo=0"))["resultItem"].Single()["ResultItemID"]);
            Assert.Empty((await Get(Dc + "GetResultItemsMetaData?aFileId=8001&aFileOffset=7&commcellNo=0"))["resultItem"]);
        }
    }
}
