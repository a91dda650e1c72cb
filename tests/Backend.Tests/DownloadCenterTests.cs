/*
 * Drives the download-center repository, browse, upload, package, readme, lookup-entity and
 * DownloadCenterOperations endpoints with an admin token, a viewer token and no token. It checks
 * answer fields and error codes, and for uploads, readmes and package listings also the files on
 * disk. xUnit constructs the class for each test, so the constructor recreates the repo/agents,
 * repo/tools and upload folders under Root before every test. Get and Post assert 200 and parse
 * JSON. Text returns the raw body without a status check, for endpoints whose answer is plain
 * text. The settings row and the malformed repository row added below are removed in finally
 * blocks.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Shares the "host" xUnit collection, so these tests do not run in parallel with the other
    /// classes that change the same store.
    /// </summary>
    [Collection("host")]
    public class DownloadCenterTests
    {
        /// <summary>
        /// Default token of Get and Post; calls expected to succeed use it.
        /// </summary>
        private const string DcAdmin = "QSDK dc8001-token";
        /// <summary>
        /// Second token: the tests below expect 3012 from it on repository, package, readme and
        /// entity-save calls, while GetLocalPackageRepository still answers it.
        /// </summary>
        private const string DcViewer = "QSDK dc8002-token";
        private const string Dc = "/DownloadCenterMessagesHandler/";
        /// <summary>
        /// Absolute local folder whose subfolders serve as browse and upload targets; it is also
        /// passed as a network path.
        /// </summary>
        private const string Root = "/tmp/dc8000test";
        private readonly HostFixture host;

        public DownloadCenterTests(HostFixture host)
        {
            this.host = host;
            // CreateDirectory does nothing when the folder exists, so repeated construction per
            // test is harmless.
            Directory.CreateDirectory(Root + "/repo/agents");
            Directory.CreateDirectory(Root + "/repo/tools");
            Directory.CreateDirectory(Root + "/upload");
        }

        private async Task<JToken> Get(string path, string token = DcAdmin)
        {
            HttpResponseMessage response = await host.Get(path, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        /// <summary>
        /// JToken.FromObject keeps the anonymous objects' property names as written, so wire names
        /// such as respositoryName reach the handler exactly.
        /// </summary>
        private async Task<JToken> Post(string path, object body, string token = DcAdmin)
        {
            HttpResponseMessage response = await host.Post(path, JToken.FromObject(body).ToString(), token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        /// <summary>
        /// There is no status assertion, so plain-text error bodies such as DC_ERROR_1002 can be
        /// compared.
        /// </summary>
        private async Task<string> Text(string path, string token = DcAdmin)
        {
            return await (await host.Get(path, token)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Reads one string field per list element, giving null where the field is absent.
        /// </summary>
        private static string[] Names(JToken list, string field)
        {
            return list.Select(r => (string)r[field]).ToArray();
        }

        [Fact]
        public async Task DC_1_RepositoryAddedListedConfiguredAndLocalFound()
        {
            // The name "DC8000 Mirror A" is listed as "DC8000MirrorA" afterwards, so the stored
            // repository name has its spaces removed. The available list then has DC8000WebLocal
            // and DC8000Share but not DC8000Local, and the viewer token gets repository 8003 as
            // the local one.
            JToken added = await Post(Dc + "AddPackageRepository", new { respositoryName = "DC8000 Mirror A", serverType = 0, clientId = 8001 });
            Assert.Equal(0, (int)added["errorCode"]);

            Assert.Contains("DC8000MirrorA", Names((await Get(Dc + "GetConfiguredRepositories"))["repositories"], "respositoryName"));
            string[] available = Names((await Get(Dc + "GetAvailablePackageRepositories"))["repositories"], "respositoryName");
            Assert.Contains("DC8000WebLocal", available);
            Assert.Contains("DC8000Share", available);
            Assert.DoesNotContain("DC8000Local", available);
            Assert.Equal(8003, (int)(await Get(Dc + "GetLocalPackageRepository", DcViewer))["repositoryId"]);
        }

        [Fact]
        public async Task RepositoriesNeedTheDmTaskCapabilityAndValidInput()
        {
            // The viewer token is refused with 3012 when adding, and so is a null token on the
            // available list, where the code sits under error. The check that the name was not
            // stored uses the space-free form.
            Assert.Equal(3012, (int)(await Post(Dc + "AddPackageRepository", new { respositoryName = "DC8000 Refused", serverType = 0 }, DcViewer))["errorCode"]);
            Assert.Equal(3012, (int)(await Get(Dc + "GetConfiguredRepositories", DcViewer))["error"]["errorCode"]);
            Assert.Equal(3012, (int)(await Get(Dc + "GetAvailablePackageRepositories", null))["error"]["errorCode"]);
            Assert.DoesNotContain("DC8000Refused", Names((await Get(Dc + "GetConfiguredRepositories"))["repositories"], "respositoryName"));

            // "DC8000 Local" becomes DC8000Local once its space is removed, the name of an
            // existing repository, and adding it yields 10418. A share type (serverType 1) without
            // networkPath yields 10422.
            Assert.Equal(10418, (int)(await Post(Dc + "AddPackageRepository", new { respositoryName = "DC8000 Local", serverType = 0 }))["errorCode"]);
            Assert.Equal(10422, (int)(await Post(Dc + "AddPackageRepository", new { respositoryName = "DC8000 NoPath", serverType = 1 }))["errorCode"]);
        }

        [Fact]
        public async Task ConfiguredRepositoriesReportAStoreFailure()
        {
            // A serverType that is not a number makes reading the repositories fail as a whole.
            // The call then returns 10403 under error instead of a list, and the row is removed in
            // finally.
            JObject bad = new JObject { ["repositoryId"] = 8099, ["respositoryName"] = "DC8000Broken", ["serverType"] = "not a number" };
            CommServe.Store.Table("repositories").Add(bad);
            try
            {
                Assert.Equal(10403, (int)(await Get(Dc + "GetConfiguredRepositories"))["error"]["errorCode"]);
            }
            finally
            {
                CommServe.Store.Table("repositories").Remove(bad);
            }
        }

        [Fact]
        public async Task DC_2_NetworkShareUserIsSignedInThenTheShareAclIsWindowsOnly()
        {
            // Passwords travel base64-encoded in encodedPassword.
            string password = Convert.ToBase64String(Encoding.UTF8.GetBytes("Share-8000"));
            // Correct domain credentials on this path give 10427 with accessRights 0. A wrong
            // password gives 1117, a user name without a domain gives 1006, and serverType 0 with
            // no other fields gives 1001.
            JToken valid = await Post(Dc + "ValidateNetworkShareRepository", new { serverType = 1, domainAndUserName = "DC8000CORP\\dcsmith", encodedPassword = password, networkPath = Root + "/repo" });
            Assert.Equal(10427, (int)valid["error"]["errorCode"]);
            Assert.Equal(0, (int)valid["accessRights"]);

            string wrong = Convert.ToBase64String(Encoding.UTF8.GetBytes("wrong"));
            Assert.Equal(1117, (int)(await Post(Dc + "ValidateNetworkShareRepository", new { serverType = 1, domainAndUserName = "DC8000CORP\\dcsmith", encodedPassword = wrong, networkPath = Root }))["error"]["errorCode"]);
            Assert.Equal(1006, (int)(await Post(Dc + "ValidateNetworkShareRepository", new { serverType = 1, domainAndUserName = "dcsmith", encodedPassword = password, networkPath = Root }))["error"]["errorCode"]);
            Assert.Equal(1001, (int)(await Post(Dc + "ValidateNetworkShareRepository", new { serverType = 0 }))["error"]["errorCode"]);
        }

        [Fact]
        public async Task DC_3_BrowseListsRepositoryFoldersInsideTheAllowedLocation()
        {
            // Full paths are expected, in the order agents then tools.
            string[] expected = { Root + "/repo/agents", Root + "/repo/tools" };
            Assert.Equal(expected, Names((await Get(Dc + "DownloadCenterBrowse?serverType=0&serverId=8001&browsePath=" + Uri.EscapeDataString(Root + "/repo")))["browseItems"], "name"));

            // With WebServerRepositoryBrowsePath set to Root/repo, browsing /etc still returns the
            // two repository folders, so the answer is bound to the configured location.
            JObject allowed = new JObject { ["name"] = "WebServerRepositoryBrowsePath", ["value"] = Root + "/repo" };
            CommServe.Store.Table("settings").Add(allowed);
            try
            {
                Assert.Equal(expected, Names((await Get(Dc + "DownloadCenterBrowse?serverType=0&serverId=8001&browsePath=/etc"))["browseItems"], "name"));
            }
            finally
            {
                CommServe.Store.Table("settings").Remove(allowed);
            }

            // Browsing the restore folder returns a JSON null for browseItems; Value<JArray>()
            // turns that into a C# null.
            string restore = Uri.EscapeDataString(DM2WebLib.dmConf.getRestoreFolderPath());
            Assert.Null((await Get(Dc + "DownloadCenterBrowse?serverType=0&serverId=8001&browsePath=" + restore))["browseItems"].Value<JArray>());
        }

        /// <summary>
        /// The body is "1 1 &lt;length&gt;\n", then the XML header, then the file bytes. The length
        /// is request.Length, which equals the byte count only because the header is ASCII. The
        /// message is sent directly on host.Client so the octet-stream type and the Authtoken
        /// header can be set, and a refused reply is parsed without a status check.
        /// </summary>
        private async Task<JToken> Upload(string query, string fileName, string content, string token)
        {
            string request = $"<UploadFileReq><fileContent fileName=\"{fileName}\"/></UploadFileReq>";
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, Dc + "UploadToDC?" + query)
            {
                Content = new ByteArrayContent(Encoding.ASCII.GetBytes($"1 1 {request.Length}\n{request}{content}"))
            };
            message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            message.Headers.Add("Authtoken", token);
            return await HostFixture.Json(await host.Client.SendAsync(message));
        }

        [Fact]
        public async Task DC_4_UploadWritesThePackageFileIntoTheRepositoryFolder()
        {
            string folder = Root + "/upload";
            // The file is deleted first so that one left from an earlier run cannot satisfy the
            // content check; the folder exists from the constructor.
            File.Delete(folder + "/dc8000.tar.gz");
            JToken resp = await Upload("repositoryIdStr=8003&waitForCopy=true&browsePath=" + Uri.EscapeDataString(folder), "dc8000.tar.gz", "PKG-8000", DcAdmin);
            Assert.Equal(0, (int)resp["errorCode"]);
            Assert.Equal("PKG-8000", File.ReadAllText(folder + "/dc8000.tar.gz"));

            // The viewer's upload into Root/refused returns 2003, and no file appears there.
            JToken refused = await Upload("repositoryIdStr=8003&waitForCopy=true&browsePath=" + Uri.EscapeDataString(Root + "/refused"), "dc8000.tar.gz", "X", DcViewer);
            Assert.Equal(2003, (int)refused["errorCode"]);
            Assert.False(File.Exists(Root + "/refused/dc8000.tar.gz"));
        }

        [Fact]
        public async Task DC_5_PackageDetailsAndLookupDataForCreatingOne()
        {
            // Package 8001 is returned with its name and each platform's repository. The viewer
            // gets 3012 and the unknown id 8999 gets 1002, both under errorDetail.
            JToken package = await Get(Dc + "getDownloadCenterPackage?packageId=8001");
            Assert.Equal("DC8000 File Agent", (string)package["name"]);
            Assert.Equal("DC8000Local", (string)package["platforms"][0]["pkgRepository"]["respositoryName"]);
            Assert.Equal(3012, (int)(await Get(Dc + "getDownloadCenterPackage?packageId=8001", DcViewer))["errorDetail"]["errorCode"]);
            Assert.Equal(1002, (int)(await Get(Dc + "getDownloadCenterPackage?packageId=8999"))["errorDetail"]["errorCode"]);

            // The lookup call takes an empty JSON object as its body.
            JToken lookup = await Post(Dc + "getDownloadCenterLookupData", new { });
            Assert.Contains("Backup Agents", Names(lookup["lookupEntities"], "name"));
            Assert.Contains("DC8000Share", Names(lookup["repositories"], "respositoryName"));
        }

        [Fact]
        public async Task DC_6_ReadmeIsPreviewedAndSavedWithTheCapability()
        {
            // The readme for package 8002 / platform 8002 is written as snap-agent_readme.txt in
            // repo/agents, and the preview returns its text. An unknown platform yields the plain
            // text DC_ERROR_1002.
            File.WriteAllText(Root + "/repo/agents/snap-agent_readme.txt", "Snapshot readme 8002");
            Assert.Equal("Snapshot readme 8002", await Text(Dc + "GetReadmePreview?packageId=8002&platformId=8002"));
            Assert.Equal("DC_ERROR_1002", await Text(Dc + "GetReadmePreview?packageId=8002&platformId=8999"));

            // The viewer's save is refused with 3012 in errList, and the preview of 8003 still
            // gives DC_ERROR_1002, so nothing was written.
            var save = new { packageId = 8003, platforms = new[] { new { id = 8003, readMeFileContent = "Report tool readme" } } };
            Assert.Equal(3012, (int)(await Post(Dc + "SaveReadmeContent", save, DcViewer))["errList"][0]["errorCode"]);
            Assert.Equal("DC_ERROR_1002", await Text(Dc + "GetReadmePreview?packageId=8003&platformId=8003"));

            // The admin's save gives a null errList, while a platforms array holding only null
            // gives a non-empty one. The final preview shows the text saved by the first request.
            Assert.Null((await Post(Dc + "SaveReadmeContent", save))["errList"].Value<JArray>());
            var unsaved = new { packageId = 8003, platforms = new object[] { null } };
            Assert.NotEmpty((await Post(Dc + "SaveReadmeContent", unsaved))["errList"]);
            Assert.Equal("Report tool readme", await Text(Dc + "GetReadmePreview?packageId=8003&platformId=8003"));
        }

        [Fact]
        public async Task DC_7_LookupEntitiesAreReadSavedAndListedForAnonymousUsers()
        {
            // Name properties of entity type 1 include id 8001 described "Backup Agents". All
            // properties of type-3 entity 8003 come back as name/description pairs in this order.
            JToken names = (await Get(Dc + "GetEntityProperties?entityType=1&propName=name"))["entitiesToSave"];
            Assert.Contains(names, e => (int)e["id"] == 8001 && (string)e["description"] == "Backup Agents");
            JToken all = (await Get(Dc + "GetAllEntityProperties?entityType=3&entityId=8003"))["entitiesToSave"];
            Assert.Equal(new[] { "name=Linux x64", "description=64-bit Linux" }, all.Select(e => e["name"] + "=" + e["description"]).ToArray());

            // Saving a new type-3 entity is refused for the viewer with 3012, accepted for the
            // admin with 0, and an empty list yields 1001. The anonymous listing, requested
            // without a token, then contains the saved entity.
            var save = new { entitiesToSave = new[] { new { entityType = 3, name = "DC8000 ARM", description = "ARM boards" } } };
            Assert.Equal(3012, (int)(await Post(Dc + "SaveEntityProperties", save, DcViewer))["errorCode"]);
            Assert.Equal(0, (int)(await Post(Dc + "SaveEntityProperties", save))["errorCode"]);
            Assert.Equal(1001, (int)(await Post(Dc + "SaveEntityProperties", new { entitiesToSave = new object[0] }))["errorCode"]);

            JToken anonymous = (await Get(Dc + "GetDownloadCenterAnonymousEntities", null))["entitiesToSave"];
            Assert.Contains(anonymous, e => (string)e["name"] == "DC8000 ARM" && (int)e["entityType"] == 3);
        }

        [Fact]
        public async Task DCO_1_WebconsoleUrlOfARepository()
        {
            // The whole body is compared, so the URL must match exactly, including the trailing
            // slash.
            Assert.Equal("http://127.0.0.1:5088/webconsole/", await Text("/DownloadCenterOperations/GetWebconsoleUrl?repositoryId=8001"));
        }

        [Fact]
        public async Task DCO_2_PackagesAreVisibleByLoginCommCellGroupsAndDirectoryGroups()
        {
            // Each package file has a .describe XML beside it. visibleToAll, visibleToUsers,
            // visibleToGroups and visibleToExternalGroups decide which users the listing shows it
            // to.
            string folder = Path.GetFullPath("TempMedia/DC8000Home") + "\\Packages";
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "/all.tar.gz", "all");
            File.WriteAllText(folder + "/all.tar.gz.describe", "<DownloadPackageDescription visibleToAll=\"true\"/>");
            File.WriteAllText(folder + "/all.tar_readme.txt", "readme");
            File.WriteAllText(folder + "/viewer.zip", "viewer");
            File.WriteAllText(folder + "/viewer.zip.describe", "<DownloadPackageDescription visibleToAll=\"false\"><visibleToUsers userName=\"DCADMIN\"/><visibleToGroups userGroupName=\"DC8000 Publishers\"/></DownloadPackageDescription>");
            File.WriteAllText(folder + "/engineers.zip", "engineers");
            File.WriteAllText(folder + "/engineers.zip.describe", "<DownloadPackageDescription visibleToAll=\"false\"><visibleToExternalGroups externalGroupName=\"DC8000 Engineers\" providerDomainName=\"dc8000corp\"/></DownloadPackageDescription>");

            // A missing or JSON-null browseItems counts as no packages. Names are sorted so the
            // listing order does not affect the comparison.
            async Task<string[]> Visible(int userId)
            {
                JToken items = (await Post("/DownloadCenterOperations/GetDownloadPackages", new { user = new { userId } }, null))["browseItems"];
                return items == null || items.Type == JTokenType.Null ? new string[0] : Names(items, "name").OrderBy(n => n).ToArray();
            }

            // Users 8001 and 8002 see all.tar.gz and viewer.zip, while 8003 sees all.tar.gz and
            // engineers.zip. The description of all.tar.gz names all.tar_readme.txt as its readme.
            // A request without a user, or with unknown user 28900, gets a null list.
            Assert.Equal(new[] { "all.tar.gz", "viewer.zip" }, await Visible(8001));
            Assert.Equal(new[] { "all.tar.gz", "viewer.zip" }, await Visible(8002));
            Assert.Equal(new[] { "all.tar.gz", "engineers.zip" }, await Visible(8003));
            JToken items = (await Post("/DownloadCenterOperations/GetDownloadPackages", new { user = new { userId = 8003 } }, null))["browseItems"];
            Assert.Contains("readMeFile=\"all.tar_readme.txt\"", (string)items.First(i => (string)i["name"] == "all.tar.gz")["description"]);
            Assert.Null((await Post("/DownloadCenterOperations/GetDownloadPackages", new { }, null))["browseItems"].Value<JArray>());
            Assert.Null((await Post("/DownloadCenterOperations/GetDownloadPackages", new { user = new { userId = 28900 } }, null))["browseItems"].Value<JArray>());
        }
    }
}
