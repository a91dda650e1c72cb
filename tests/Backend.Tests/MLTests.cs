/*
 * Runs the host's MLHandler endpoints against a Content Analyzer app started in the same process.
 * Each outcome is checked in the host's JSON answer and again in what the analyzer or
 * CommServe.Store recorded. ContentAnalyzerFixture starts the analyzer once for the whole MLTests
 * class and can read a model record back from either analyzer URL. Every request carries CAList,
 * and the cloud id in the query selects one of its entries.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Two Content Analyzers on 127.0.0.1: the primary on 5191, a synced one on 5192.</summary>
    public sealed class ContentAnalyzerFixture : IDisposable
    {
        public const string Primary = "http://127.0.0.1:5191";
        public const string Synced = "http://127.0.0.1:5192";
        private readonly WebApplication app;
        /// <summary>
        /// A fresh folder name per fixture instance, built from a GUID in "N" form (32 hex digits,
        /// no hyphens), so runs never share analyzer files.
        /// </summary>
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "ca-tests-" + Guid.NewGuid().ToString("N"));
        public HttpClient Client { get; } = new HttpClient();

        public ContentAnalyzerFixture()
        {
            // One WebApplication is bound to both URLs through the semicolon-separated --urls
            // value. Tests tell the two analyzers apart only by the base URL they call, and
            // uploads land in a per-port folder under DataDir (see ML_3).
            app = ContentAnalyzer.Listener.Build(new[] { "--urls", Primary + ";" + Synced, "--data-dir", DataDir });
            // Blocks because a constructor cannot await; the server must be listening before the
            // first test uses the fixture.
            app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>The analyzer's model record of the entity, or null when it has none.</summary>
        public async Task<JObject> Model(string ca, string entityKey, int entityId)
        {
            HttpResponseMessage response = await Client.GetAsync($"{ca}/CvContentPreviewGenApp/rest/messagequeue/classifier/model/{entityKey}/{entityId}");
            // Any status other than 200 yields null, which is how the tests assert that a model
            // was deleted.
            return response.StatusCode == HttpStatusCode.OK ? JObject.Parse(await response.Content.ReadAsStringAsync()) : null;
        }

        public void Dispose()
        {
            // The app is stopped before DataDir is deleted, and the recursive delete also removes
            // the per-port subfolders.
            app.StopAsync().GetAwaiter().GetResult();
            Client.Dispose();
            if (Directory.Exists(DataDir))
            {
                Directory.Delete(DataDir, true);
            }
        }
    }

    [Collection("host")]
    public class MLTests : IClassFixture<ContentAnalyzerFixture>
    {
        /// <summary>
        /// cloudId equals clientId in each entry. Train and UploadToCA wrap this array as the
        /// CACloudList property of an object, while CancelTraining and DeleteTrainingArtifacts
        /// receive the bare array.
        /// </summary>
        private const string CAList = "[{\"cloudId\":4001,\"clientId\":4001,\"caUrl\":\"" + ContentAnalyzerFixture.Primary + "\"},"
            + "{\"cloudId\":4002,\"clientId\":4002,\"caUrl\":\"" + ContentAnalyzerFixture.Synced + "\"}]";
        private readonly HostFixture host;
        private readonly ContentAnalyzerFixture ca;

        public MLTests(HostFixture host, ContentAnalyzerFixture ca)
        {
            this.host = host;
            this.ca = ca;
        }

        private async Task<JToken> Train(int cloudId, int entityId)
        {
            // Asserts only HTTP 200. Analyzer-side errors, such as the 409 in CAErrorsAreAnswered,
            // arrive inside that 200 body under err.
            HttpResponseMessage response = await host.Post($"/MLHandler/InitModelTrainingForClassification?CACloudID={cloudId}&entityID={entityId}", "{\"CACloudList\":" + CAList + "}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        private static JToken Status(JToken entityResp)
        {
            return entityResp["entityDetails"][0]["entityXML"]["classifierDetails"]["trainingStatus"];
        }

        [Fact]
        public async Task ML_1_TrainingStartsOnTheCAAndIsCancelled()
        {
            JToken started = await Train(4001, 4001);
            Assert.Equal(JTokenType.Null, started["err"].Type);
            Assert.Equal((int)DM2ContentIndexingMsg.ModelTrainingStatus.STARTED, (int)Status(started));
            Assert.Equal("STARTED", (string)(await ca.Model(ContentAnalyzerFixture.Primary, "ml_invoice", 4001))["status"]);
            // Last is used because other tests in the class may already have written audit rows
            // for entity 4001.
            JObject audit = CommServe.Store.Rows("audits").Last(r => (int)r["entityId"] == 4001);
            Assert.Equal("MODIFY", (string)audit["operation"]);
            Assert.Equal("Invoice classifier", (string)audit["auditParams"][1]["paramDatas"][0]);

            JToken cancelled = await HostFixture.Json(await host.Post("/MLHandler/CancelTraining?CACloudID=4001&entityID=4001", CAList));
            Assert.Equal(4001, (int)cancelled["entityDetails"][0]["entityId"]);
            Assert.Equal("CANCELLED", (string)(await ca.Model(ContentAnalyzerFixture.Primary, "ml_invoice", 4001))["status"]);
        }

        [Fact]
        public async Task ML_2_DeleteRemovesTheModelOnThePrimaryAndEachSyncedCA()
        {
            // Training entity 4003 on cloud 4001 and then on 4002 puts an ml_resume model on both
            // analyzers.
            await Train(4001, 4003);
            await Train(4002, 4003);
            Assert.NotNull(await ca.Model(ContentAnalyzerFixture.Synced, "ml_resume", 4003));

            // A single delete through cloud 4001 must also clear the synced analyzer's copy.
            JToken deleted = await HostFixture.Json(await host.Post("/MLHandler/DeleteTrainingArtifacts?CACloudID=4001&entityID=4003", CAList));
            Assert.Equal(0, (int)deleted["errorCode"]);
            Assert.Null(await ca.Model(ContentAnalyzerFixture.Primary, "ml_resume", 4003));
            Assert.Null(await ca.Model(ContentAnalyzerFixture.Synced, "ml_resume", 4003));
        }

        [Fact]
        public async Task CAErrorsAreAnswered()
        {
            await Train(4002, 4002);
            // A second start of the same training answers 409 under err, and the host then stores
            // FAILED in the entity row.
            JToken again = await Train(4002, 4002);
            Assert.Equal(409, (int)again["err"]["errorCode"]);
            Assert.Contains("already running", (string)again["err"]["errLogMessage"]);
            Assert.Equal((int)DM2ContentIndexingMsg.ModelTrainingStatus.FAILED, (int)CommServe.Store.Rows("entities").Single(r => (int)r["entityId"] == 4002)["entityXML"]["classifierDetails"]["trainingStatus"]);

            // Entity 4002 was trained only on cloud 4002, so the primary reports 404: at the top
            // level for delete, and under err for cancel.
            JToken noModel = await HostFixture.Json(await host.Post("/MLHandler/DeleteTrainingArtifacts?CACloudID=4001&entityID=4002", CAList));
            Assert.Equal(404, (int)noModel["errorCode"]);
            JToken noTraining = await HostFixture.Json(await host.Post("/MLHandler/CancelTraining?CACloudID=4001&entityID=4002", CAList));
            Assert.Equal(404, (int)noTraining["err"]["errorCode"]);
        }

        private async Task<JToken> UploadToCA(int cloudId, string type, string fileName, string content)
        {
            string request = $"<UploadFileReq><destEntity _type_=\"{type}\"/><fileContent fileName=\"{fileName}\"/></UploadFileReq>";
            // The decoded text is a header line whose last number is the character length of the
            // XML request, followed by the request and then the raw file content. For SEARe and
            // invoices.csv the request is 97 characters, so the text starts "1 1 97\n". That
            // length equals the byte count only while the XML stays ASCII.
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes($"1 1 {request.Length}\n{request}{content}"));
            return await HostFixture.Json(await host.Post($"/MLHandler/uploadFileToCA?CACloudID={cloudId}&entityId=4001&entityKey=ml_invoice&waitForCopy=true",
                "{\"CACloudList\":" + CAList + ",\"payload\":\"" + payload + "\"}"));
        }

        [Fact]
        public async Task ML_3_UploadLandsTheDataSetWhereTheCAExpectsIt()
        {
            JToken resp = await UploadToCA(4001, "SEARe", "invoices.csv", "text,label\ninvoice 4001,invoice\n");
            // Uploads are stored under DataDir, then a folder named for the primary's port, then
            // entityKey_entityId; fileGUID is this full path.
            string file = Path.Combine(ca.DataDir, "5191", "ml_invoice_4001", "invoices.csv");
            Assert.Equal(0, (int)resp["errorCode"]);
            Assert.Equal(file, (string)resp["fileGUID"]);
            Assert.Equal("text,label\ninvoice 4001,invoice\n", File.ReadAllText(file));
            Assert.True((long)CommServe.Store.Rows("entities").Single(r => (int)r["entityId"] == 4001)["entityXML"]["classifierDetails"]["lastUploadTime"] > 0);
        }

        [Fact]
        public async Task CANotInTheListIsAnError()
        {
            // Cloud 4999 is absent from CAList, and training then fails as an HTTP 500 rather than
            // as an error inside a 200 body.
            HttpResponseMessage response = await host.Post("/MLHandler/InitModelTrainingForClassification?CACloudID=4999&entityID=4001", "{\"CACloudList\":" + CAList + "}");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Exception occurred while processing the request.", await response.Content.ReadAsStringAsync());

            JToken upload = await UploadToCA(4999, "SEARe", "other.csv", "x");
            Assert.Equal(400, (int)upload["errorCode"]);
            // Type CLIENT is refused with 400 even for a listed analyzer, and neither refused
            // upload leaves other.csv on disk.
            JToken notForCA = await UploadToCA(4001, "CLIENT", "other.csv", "x");
            Assert.Equal(400, (int)notForCA["errorCode"]);
            Assert.False(File.Exists(Path.Combine(ca.DataDir, "5191", "ml_invoice_4001", "other.csv")));
        }
    }
}
