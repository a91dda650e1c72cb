/*
 * Tests of /MetricsUploadHandler/UploadFile, which reads a framed body: a "requestType eof length"
 * line, a request of that length, then the payload. Type 1 carries an UploadFileReq naming the
 * file. Type 2 carries the requestId returned by an earlier call and continues that upload. A
 * Public UploadType with an alphanumeric CommCellID puts the file in a subfolder beside the
 * metrics path, and other values leave it in the metrics path itself. Results are read from
 * errorCode in the JSON reply.
 */
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class UploadTests
    {
        private readonly HostFixture host;

        public UploadTests(HostFixture host)
        {
            this.host = host;
            // Both target directories must exist before the tests delete or check files in them.
            Directory.CreateDirectory(Path.Combine(Directory.GetParent(MetricsPath).FullName, "Public", "CC3001"));
            Directory.CreateDirectory(MetricsPath);
        }

        private static byte[] Message(int requestType, int eof, string request, string payload)
        {
            // The length is the request's character count, which equals its byte count under
            // ASCII: Message(1, 1, "<x/>", "ab") gives "1 1 4\n<x/>ab".
            return Encoding.ASCII.GetBytes($"{requestType} {eof} {request.Length}\n{request}{payload}");
        }

        private static string Request(string fileName)
        {
            // The file name is inserted as is, so it must not contain XML special characters.
            return $"<UploadFileReq><fileContent fileName=\"{fileName}\"/></UploadFileReq>";
        }

        private async Task<JToken> Upload(string path, byte[] body, string token = HostFixture.AdminToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new ByteArrayContent(body) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            request.Headers.Add("Authtoken", token);
            return await HostFixture.Json(await host.Client.SendAsync(request));
        }

        /// <summary>
        /// Read from the configuration on every access.
        /// </summary>
        private static string MetricsPath => DM2WebLib.dmConf.GetMetricsUploadPath();

        [Fact]
        public async Task MET_1_UploadPutsFileUnderUploadTypeAndCommCell()
        {
            // The Public and CommCellID folders sit under the parent of the metrics path, not
            // inside it.
            string file = Path.Combine(Directory.GetParent(MetricsPath).FullName, "Public", "CC3001", "met3001.xml");
            File.Delete(file);
            var resp = await Upload("/MetricsUploadHandler/UploadFile?UploadType=Public&CommCellID=CC3001", Message(1, 1, Request("met3001.xml"), "<metrics id=\"3001\"/>"));

            Assert.Equal(0, (int)resp["errorCode"]);
            Assert.Equal("<metrics id=\"3001\"/>", File.ReadAllText(file));
        }

        [Fact]
        public async Task MetricsRefusesExtensionNotAllowedAndWritesNothing()
        {
            // The .exe extension is refused with 2003 before anything is written.
            var resp = await Upload("/MetricsUploadHandler/UploadFile?UploadType=Public&CommCellID=CC3002", Message(1, 1, Request("met3002.exe"), "MZ"));

            Assert.Equal(2003, (int)resp["errorCode"]);
            Assert.False(File.Exists(Path.Combine(Directory.GetParent(MetricsPath).FullName, "Public", "CC3002", "met3002.exe")));
        }

        [Fact]
        public async Task MetricsIgnoresUnknownUploadTypeAndNonAlphanumericCommCell()
        {
            // Neither parameter is honoured: Private is not a routed type and the hyphen makes the
            // id non-alphanumeric, so the file falls back to the metrics path and the upload still
            // succeeds.
            var resp = await Upload("/MetricsUploadHandler/UploadFile?UploadType=Private&CommCellID=CC-3003", Message(1, 1, Request("met3003.zip"), "PK3003"));

            Assert.Equal(0, (int)resp["errorCode"]);
            Assert.Equal("PK3003", File.ReadAllText(Path.Combine(MetricsPath, "met3003.zip")));
        }

        [Fact]
        public async Task ChunkedUploadResumesByRequestIdOfItsOwnUserOnly()
        {
            File.Delete(Path.Combine(MetricsPath, "met3004.log"));
            // eof 0 keeps the first chunk pending, so the file is not created yet.
            var first = await Upload("/MetricsUploadHandler/UploadFile", Message(1, 0, Request("met3004.log"), "first chunk;"));
            string requestId = (string)first["requestId"];
            Assert.Equal(0, (int)first["errorCode"]);
            Assert.False(File.Exists(Path.Combine(MetricsPath, "met3004.log")));

            // A continuation sent under another user's token is refused with 2003 and adds nothing
            // to the file.
            var other = await Upload("/MetricsUploadHandler/UploadFile", Message(2, 1, requestId, "intruder"), "QSDK jdoe-token");
            Assert.Equal(2003, (int)other["errorCode"]);

            var last = await Upload("/MetricsUploadHandler/UploadFile", Message(2, 1, requestId, "second chunk"));
            Assert.Equal(0, (int)last["errorCode"]);
            // The file is the two chunks joined in order, with no separator added.
            Assert.Equal("first chunk;second chunk", File.ReadAllText(Path.Combine(MetricsPath, "met3004.log")));

            var again = await Upload("/MetricsUploadHandler/UploadFile", Message(2, 1, requestId, "late"));
            // Once the last chunk is in, the requestId is no longer known, so a further chunk gets
            // 404.
            Assert.Equal(404, (int)again["errorCode"]);
        }

        [Fact]
        public async Task MalformedUploadMessageIsRefused()
        {
            // The declared length of 999 exceeds the sixteen characters that follow, so the
            // message is refused with 400.
            var resp = await Upload("/MetricsUploadHandler/UploadFile", Encoding.ASCII.GetBytes("1 1 999\n<UploadFileReq/>"));

            Assert.Equal(400, (int)resp["errorCode"]);
        }
    }
}
