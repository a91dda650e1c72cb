/*
 * Runs the CacheUtilHandler endpoints against CacheImpl, the in-process cache the host also uses,
 * so entries added here show up in the handler's answers. Covers listing, removing by key,
 * clearing and emptying the cache, and dumping it behind an encrypted token. Two endpoints are
 * gated: a setting switches cache metadata listing on or off, and Dump requires a token whose
 * CommServe name and timestamp are accepted.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using DM2WebLib.DM2Cache;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class CacheUtilTests
    {
        private readonly HostFixture host;

        public CacheUtilTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Encrypts the JSON {"cs","ts"} with AES-CBC under a fixed key and a fresh IV, puts the IV
        /// in front of the ciphertext, then Base64-encodes and URL-escapes the result so that '+',
        /// '/' and '=' survive the query string.
        /// </summary>
        private static string Token(string commServe, DateTime timeStamp)
        {
            using Aes aes = Aes.Create();
            aes.Key = Convert.FromHexString("00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff");
            // The timestamp is local time with no zone; the host compares it with its own clock.
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes($"{{\"cs\":\"{commServe}\",\"ts\":\"{timeStamp:yyyy-MM-ddTHH:mm:ss}\"}}"), aes.IV);
            return Uri.EscapeDataString(Convert.ToBase64String(aes.IV.Concat(cipher).ToArray()));
        }

        [Fact]
        public async Task CACHE_1_CacheInfoListsLiveEntriesAndDumpWritesThem()
        {
            // With no expiration, the entry is still live when the listing is requested.
            CacheImpl.AddWithNoExpiration("cache1-key", true);

            var info = await HostFixture.Json(await host.Get("/CacheUtilHandler/GetWebServerCacheInfo"));
            Assert.NotNull(info["cache1-key"]);

            var dump = await HostFixture.Json(await host.Get("/CacheUtilHandler/Dump?token=" + Token("cs.test.local", DateTime.Now)));
            Assert.Equal(0, (int)dump["errorCode"]);
            Assert.Equal("Dumped all data", (string)dump["errLogMessage"]);
        }

        [Fact]
        public async Task CACHE_2_RemoveKeysAndEmptyCacheDropEntries()
        {
            CacheImpl.Add("cache2-a", 1);
            CacheImpl.Add("cache2-b", 2);
            CacheImpl.Add("cache2-c", 3);

            var removed = await HostFixture.Json(await host.Get("/CacheUtilHandler/RemoveCacheKeys?removeKeys=cache2-a,cache2-b"));
            Assert.Equal(0, (int)removed["errorCode"]);
            Assert.Null(CacheImpl.Get("cache2-a"));
            // Without a token, the request is refused before any key is removed, so cache2-c
            // survives.
            Assert.Equal(HttpStatusCode.Forbidden, (await host.Get("/CacheUtilHandler/RemoveCacheKeys?removeKeys=cache2-c", null)).StatusCode);
            Assert.NotNull(CacheImpl.Get("cache2-c"));

            var cleared = await HostFixture.Json(await host.Post("/CacheUtilHandler/ClearCache", "{\"keys\":[\"cache2-c\"]}"));
            Assert.Equal(0, (int)cleared["errorCode"]);
            Assert.Null(CacheImpl.Get("cache2-c"));

            CacheImpl.Add("cache2-d", 4);
            // EmptyCache drops every entry, including ones added after the earlier removals.
            await host.Get("/CacheUtilHandler/EmptyCache");
            Assert.Null(CacheImpl.Get("cache2-d"));
        }

        [Fact]
        public async Task DumpRefusesTokensOfOtherCommServesOldDatesOrGarbage()
        {
            // One token names another CommServe, one is six days old, and one is not a token of
            // this form; each gets 403 with code 1010.
            foreach (string token in new[] { Token("other.cs", DateTime.Now), Token("cs.test.local", DateTime.Now.AddDays(-6)), "bm90LWEtdG9rZW4=" })
            {
                HttpResponseMessage response = await host.Get("/CacheUtilHandler/Dump?token=" + token);
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.Equal(1010, (int)(await HostFixture.Json(response))["errorCode"]);
            }
        }

        [Fact]
        public async Task CacheInfoIsRefusedWhenMetaInfoIsDisabled()
        {
            // The row is changed in place and restored in finally, so later tests still see
            // metadata enabled.
            var setting = CommServe.Store.Table("settings").First(r => (string)r["name"] == "EnableCacheMetaInfo");
            setting["value"] = "false";
            try
            {
                Assert.Equal(HttpStatusCode.Forbidden, (await host.Get("/CacheUtilHandler/GetWebServerCacheInfo")).StatusCode);
            }
            finally
            {
                setting["value"] = "true";
            }
        }

        [Fact]
        public async Task EmptyKeyListsAreReported()
        {
            // An empty key list gets 1001 from the GET endpoint and 99 from the POST endpoint.
            var empty = await HostFixture.Json(await host.Get("/CacheUtilHandler/RemoveCacheKeys?removeKeys="));
            Assert.Equal(1001, (int)empty["errorCode"]);

            var nothing = await HostFixture.Json(await host.Post("/CacheUtilHandler/ClearCache", "{\"keys\":[]}"));
            Assert.Equal(99, (int)nothing["errorCode"]);
        }
    }
}
