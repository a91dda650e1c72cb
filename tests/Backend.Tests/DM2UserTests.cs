/*
 * Covers user-facing lookups of the DM2 messages handler: client lists by name or GUID, domains, a
 * request signature check, permission and subclient setting lookups, and delivery of a
 * client-delete event to the handler's static sink. The Json and Text helpers assert a 200 status
 * before reading, so tests that expect a failing status call host.Get directly. SignedRequest
 * sends a signature computed by Sign in a cookie, so one test signs with jdoe's secret and another
 * with a different one.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using com.pelvevel.biz.Ediscovery;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class DM2UserTests
    {
        private const string JdoeToken = "QSDK jdoe-token";
        private const string JdoeGuid = "22222222-2222-2222-2222-222222222222";
        private readonly HostFixture host;

        public DM2UserTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Fails the test at once on any status other than 200, so an error page is never parsed as
        /// a result.
        /// </summary>
        private async Task<JToken> Json(string path, string token = HostFixture.AdminToken)
        {
            HttpResponseMessage response = await host.Get(path, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await HostFixture.Json(response);
        }

        private async Task<string> Text(string path, string token = HostFixture.AdminToken)
        {
            HttpResponseMessage response = await host.Get(path, token);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Ids are sorted so the asserts do not depend on list order.
        /// </summary>
        private static int[] ClientIds(JToken clients)
        {
            return clients["searchClient"].Select(c => (int)c["id"]).OrderBy(id => id).ToArray();
        }

        /// <summary>
        /// Built by hand rather than through host.Get so the Cookie header can carry the signature;
        /// stringToSign is URL-escaped because it contains newlines.
        /// </summary>
        private Task<HttpResponseMessage> SignedRequest(string stringToSign, string signature)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get,
                "/DM2MessagesHandler/isAwsSignatureValid?userName=jdoe&clientIP=10.0.0.5&stringToSign=" + Uri.EscapeDataString(stringToSign));
            request.Headers.Add("Authtoken", JdoeToken);
            request.Headers.Add("Cookie", "Signature=" + signature);
            return host.Client.SendAsync(request);
        }

        /// <summary>
        /// HMAC-SHA256 keyed with the UTF-8 bytes of the secret over the UTF-8 text, returned as
        /// standard base64.
        /// </summary>
        private static string Sign(string secret, string text)
        {
            using HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        [Fact]
        public async Task DM2_20_ClientsDomainsAndSignature()
        {
            // Looking up by user name and by jdoe's GUID both give client ids 2 and 9.
            Assert.Equal(new[] { 2, 9 }, ClientIds(await Json("/DM2MessagesHandler/GetClientList?userName=jdoe&domain=&siteMode=2")));
            Assert.Equal(new[] { 2, 9 }, ClientIds(await Json($"/DM2MessagesHandler/GetClientListFromGuid?userguid={JdoeGuid}&siteMode=2")));

            JToken domains = await Json("/DM2MessagesHandler/getActiveDirectoryAndCommCellDomains");
            // Domains are compared in the order returned, not sorted.
            Assert.Equal(new[] { "cs.test.local", "corp.test.local" }, domains["domains"].Select(d => (string)d["domainName"]).ToArray());

            string stringToSign = "GET\n/bucket/report.pdf\n20260101T000000Z";
            // A signature made with jdoe-secret-key is accepted, which shows as a missing or empty
            // errList.
            JToken valid = await HostFixture.Json(await SignedRequest(stringToSign, Sign("jdoe-secret-key", stringToSign)));
            Assert.True(valid["errList"] == null || !valid["errList"].HasValues);
        }

        [Fact]
        public async Task DM2_20_WrongSignatureIsRefused()
        {
            string stringToSign = "GET\n/bucket/report.pdf\n20260101T000000Z";
            // The same text signed with another secret is refused with 1126.
            JToken refused = await HostFixture.Json(await SignedRequest(stringToSign, Sign("another-secret", stringToSign)));
            Assert.Equal(1126, (int)refused["errList"][0]["errorCode"]);
        }

        [Fact]
        public async Task DM2_20_UnknownUserGetsAnErrorNotClients()
        {
            // An unknown user still gets status 200, with 1137 in errList.
            JToken resp = await Json("/DM2MessagesHandler/GetClientList?userName=nobody&domain=&siteMode=2");
            Assert.Equal(1137, (int)resp["errList"][0]["errorCode"]);
        }

        [Fact]
        public async Task DM2_21_LookupsAnswerFromTheStore()
        {
            // Plain-text lookups return bare values such as "3" and "33", while group ids come
            // back as a JSON array.
            Assert.Equal("3", await Text("/DM2MessagesHandler/GetPublicSharingUserId"));
            Assert.Equal(new[] { 3 }, (await Json("/DM2MessagesHandler/GetGroupIdsOfUser?userId=2"))["groupIds"].Values<int>().ToArray());
            Assert.Equal("33", await Text("/DM2MessagesHandler/GetAllowedAppTypesForAdminDelete"));

            // On entity 9 of type 3, one of jdoe's client ids, jdoe has Browse and Restore; on
            // entity 3 the list is empty.
            JToken permissions = await Json("/DM2MessagesHandler/GetUserPermissionsOnEntity?entityType=3&entityId=9", JdoeToken);
            Assert.Equal(new[] { "Browse", "Restore" }, permissions["permissions"].Select(p => (string)p["permissionName"]).ToArray());

            Assert.Equal("Email", await Text("/DM2MessagesHandler/GetIndexingClientType?subclientId=201"));
            Assert.Equal("/", await Text("/DM2MessagesHandler/GetDelimiter?subclientId=101"));
            // GetEnablePermissionCheck returns a JSON boolean read by casting the token, while
            // GetCaseSensitivity returns the text "True".
            Assert.True((bool)await Json("/DM2MessagesHandler/GetEnablePermissionCheck?subclientId=101"));
            Assert.Equal("True", await Text("/DM2MessagesHandler/GetCaseSensitivity?subclientId=101"));
            Assert.Equal("500", await Text("/DM2MessagesHandler/GetBulkDeleteThreshold?subclientId=101"));
            Assert.Contains("VMDetails", await Text("/DM2MessagesHandler/GetVMDetails?subclientId=101"));
        }

        [Fact]
        public async Task DM2_21_PermissionsOfAnotherUsersClientAreEmpty()
        {
            JToken permissions = await Json("/DM2MessagesHandler/GetUserPermissionsOnEntity?entityType=3&entityId=3", JdoeToken);
            Assert.Empty(permissions["permissions"]);
        }

        [Fact]
        public async Task DM2_21_UnknownSubclientIsAServerError()
        {
            // An unknown subclient gives 500 rather than an error list.
            HttpResponseMessage response = await host.Get("/DM2MessagesHandler/GetDelimiter?subclientId=999");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public async Task DcubeEventsReachTheHandlersSink()
        {
            await host.Get("/DM2MessagesHandler/GetPublicSharingUserId");
            // The event is raised directly on the static handler with this test as sender; its
            // answer is written into DeleteResponse, and client 7 must be gone from the clients
            // table afterwards.
            ClientDeleteEventArgs forced = DeleteEvent(userId: 1, force: true);
            StaticEventUtilities.DcubeEventHandler(this, forced);
            Assert.Contains("errorCode=\"0\"", forced.DeleteResponse);
            Assert.DoesNotContain(CommServe.Store.Table("clients"), c => (int)c["clientId"] == 7);
        }

        /// <summary>
        /// Builds a delete event whose only associated entity is client 7, passing userId and force
        /// through unchanged.
        /// </summary>
        private static ClientDeleteEventArgs DeleteEvent(int userId, bool force)
        {
            return new ClientDeleteEventArgs
            {
                Associations = new AppMsg.Associations { entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { _type_ = CvEntitiesMsg.EntityType.CLIENT, clientId = 7 } } },
                UserId = userId,
                ForceDelete = force
            };
        }
    }
}
