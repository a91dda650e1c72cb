/*
 * Starts the real web-server host in memory, on a test data file, and gives tests helpers that
 * send authenticated GET and POST requests to it. One instance is shared by every test class in
 * the "host" collection, so all of them see and change the same data.
 */
using System.Net.Http.Headers;
using System.Text;
using GALLANIX.WebServer.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The web-server host, in process, on the tests' own data file.</summary>
    public sealed class HostFixture : IDisposable
    {
        public const string AdminToken = "QSDK admin-token";
        private readonly WebApplication app;
        public HttpClient Client { get; }

        public HostFixture()
        {
            // The data file is looked up in the test output folder, so testdata.json must be
            // copied there next to the test binaries.
            WebApplicationBuilder builder = WebServerHost.CreateBuilder(new[] { "--data", Path.Combine(AppContext.BaseDirectory, "testdata.json") });
            // Replaces the network server with an in-memory test server, so requests from Client
            // never open a socket.
            builder.WebHost.UseTestServer();
            app = WebServerHost.Build(builder);
            // Blocks on start because xUnit builds fixtures through a synchronous constructor.
            app.StartAsync().GetAwaiter().GetResult();
            Client = app.GetTestClient();
        }

        public Task<HttpResponseMessage> Get(string path, string token = AdminToken)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, path), token);
        }

        /// <summary>
        /// The body is always labelled application/json, even when a caller sends XML text.
        /// </summary>
        public Task<HttpResponseMessage> Post(string path, string json, string token = AdminToken)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") }, token);
        }

        public static async Task<JToken> Json(HttpResponseMessage response)
        {
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        private Task<HttpResponseMessage> Send(HttpRequestMessage request, string token)
        {
            // A null token sends the request with no Authtoken header at all.
            if (token != null)
            {
                request.Headers.Add("Authtoken", token);
            }
            return Client.SendAsync(request);
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// xUnit creates one HostFixture for this collection, and classes marked with it don't run in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
