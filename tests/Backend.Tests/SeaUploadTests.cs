/*
 * Tests of datasource uploads through /SeaUploadMessages/, in two forms. SimpleUploadToDatasource
 * takes the raw file as the body and its name, end-of-file flag, size and time as headers.
 * UploadToDataSource takes one framed body: a header line, an XML request and the file bytes.
 * Folder resolves the upload directory for data source 3001. Each test deletes its target file
 * first, so reading it afterwards proves what that upload wrote. Chunked uploads hold data until
 * the chunk flagged as last, and the second call finds the first by the requestId it returned.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class SeaUploadTests
    {
        private readonly HostFixture host;

        public SeaUploadTests(HostFixture host)
        {
            this.host = host;
            // xUnit builds a new instance per test, so the folder exists before any File.Delete,
            // which would throw DirectoryNotFoundException on a missing directory.
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Evaluated on each access; 3001 is the data source every test here uploads to.
        /// </summary>
        private static string Folder => new com.pelvevel.biz.sea.DatasourceHandler().GetUploadInfoPath(1, 20, 3001, false).uploadPath;

        /// <summary>
        /// Sends a raw octet-stream POST. FileName switches on the file headers, and size adds
        /// FileSize with a fixed modified time. It returns the HTTP status together with the parsed
        /// body.
        /// </summary>
        private async Task<(HttpStatusCode, JToken)> Send(string path, byte[] body, string fileName = null, string eof = null, string token = HostFixture.AdminToken, string size = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new ByteArrayContent(body) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            request.Headers.Add("Authtoken", token);
            if (fileName != null)
            {
                request.Headers.Add("FileName", fileName);
                // Without an explicit eof the chunk is marked last ("1"), so single-call uploads
                // complete at once.
                request.Headers.Add("FileEOF", eof ?? "1");
            }
            if (size != null)
            {
                request.Headers.Add("FileSize", size);
                // This fixed value is later looked for in the stored upload request.
                request.Headers.Add("FileModifiedtime", "1765400000");
            }
            HttpResponseMessage response = await host.Client.SendAsync(request);
            return (response.StatusCode, await HostFixture.Json(response));
        }

        [Fact]
        public async Task UPL_1_SimpleUploadLandsFileInDataSourceFolder()
        {
            File.Delete(Path.Combine(Folder, "ds3002.csv"));

            // waitForCopy=true makes the file readable as soon as the call returns. The body is 8
            // + 12 = 20 ASCII bytes, matching the FileSize of "20".
            var (status, resp) = await Send("/SeaUploadMessages/SimpleUploadToDatasource?datasourceIdStr=3001&type=fullFile&waitForCopy=true",
                Encoding.ASCII.GetBytes("id,name\n3002,simple\n"), "ds3002.csv", size: "20");

            Assert.Equal(HttpStatusCode.OK, status);
            // The upload is recorded in the store's "uploads" rows under the returned requestId,
            // and Single fails if that id is missing or repeated.
            JObject row = CommServe.Store.Rows("uploads").Single(r => (long)r["requestId"] == (long)resp["requestId"]);
            Assert.Equal(20, (long)row["fileSize"]);
            Assert.Contains("1765400000", (string)row["request"]);
            // fileGUID holds the full destination path, not an opaque id.
            Assert.Equal(Path.Combine(Folder, "ds3002.csv"), (string)resp["fileGUID"]);
            Assert.Equal("id,name\n3002,simple\n", File.ReadAllText(Path.Combine(Folder, "ds3002.csv")));
        }

        [Fact]
        public async Task UPL_1_UploadMessageLandsFileInDataSourceFolder()
        {
            File.Delete(Path.Combine(Folder, "ds3003.csv"));
            // The framed body is "requestType eof length\n" followed by this XML and then the file
            // bytes. req.Length tells the server where the XML ends, which works because every
            // character is one ASCII byte.
            string req = "<UploadFileReq><destEntity _type_=\"SE_DATASOURCE\"/><fileContent fileName=\"ds3003.csv\"/></UploadFileReq>";

            var (status, resp) = await Send("/SeaUploadMessages/UploadToDataSource?datasourceIdStr=3001&waitForCopy=true",
                Encoding.ASCII.GetBytes($"1 1 {req.Length}\n{req}id,name\n3003,message\n"));

            Assert.Equal(0, (int)resp["errorCode"]);
            Assert.Equal("id,name\n3003,message\n", File.ReadAllText(Path.Combine(Folder, "ds3003.csv")));
        }

        [Fact]
        public async Task SimpleUploadRefusesUnknownTypeAndDataSourceWithoutPermission()
        {
            // Only types the endpoint knows are accepted, and zipFile is refused with 400.
            var (status, resp) = await Send("/SeaUploadMessages/SimpleUploadToDatasource?datasourceIdStr=3001&type=zipFile", new byte[] { 1 }, "ds3004.csv");
            Assert.Equal(HttpStatusCode.BadRequest, status);

            (status, resp) = await Send("/SeaUploadMessages/SimpleUploadToDatasource?datasourceIdStr=3001&type=fullFile", new byte[] { 1 }, "ds3004.csv", token: "QSDK jdoe-token");
            // A permission failure is a 500 whose errorString carries the reason.
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Contains("not available for the current user [2]", (string)resp["errorString"]);

            (status, resp) = await Send("/SeaUploadMessages/UploadToDataSource?datasourceIdStr=3001&waitForCopy=true", new byte[0]);
            // An empty framed body fails before any parsing with code 1001 and that message.
            Assert.Equal((HttpStatusCode.InternalServerError, 1001, "Upload data is empty"), (status, (int)resp["errorCode"], (string)resp["errorMessage"]));
            // None of the refused calls may have written the file.
            Assert.False(File.Exists(Path.Combine(Folder, "ds3004.csv")));
        }

        [Fact]
        public async Task SimpleChunkedUploadResumesByRequestId()
        {
            File.Delete(Path.Combine(Folder, "ds3005.csv"));

            // FileEOF "0" marks a non-final chunk, so nothing is written yet.
            var (_, first) = await Send("/SeaUploadMessages/SimpleUploadToDatasource?datasourceIdStr=3001&type=chunkedFile", Encoding.ASCII.GetBytes("id,name\n"), "ds3005.csv", "0");
            Assert.False(File.Exists(Path.Combine(Folder, "ds3005.csv")));

            // Passing the first reply's requestId appends to that upload. FileEOF "1" closes it,
            // and the two chunks land in order.
            var (status, last) = await Send("/SeaUploadMessages/SimpleUploadToDatasource?datasourceIdStr=3001&type=chunkedFile&requestId=" + (string)first["requestId"],
                Encoding.ASCII.GetBytes("3005,chunked\n"), "ds3005.csv", "1");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal("id,name\n3005,chunked\n", File.ReadAllText(Path.Combine(Folder, "ds3005.csv")));
        }
    }
}
