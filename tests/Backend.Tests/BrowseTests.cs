/*
 * Runs the browse endpoints of the shared test host against its seeded store: browsing, finding,
 * exporting, erasing and comparing mailbox and directory items, plus their error codes and the
 * EraseDocs path. Every request goes through Browse, which posts to /CVBrowse/DoBrowse and keeps
 * the first browse response; Names and Error then pull out what the assertions check. The erase
 * tests remove items from the store the host serves. The tests that change a setting put it back
 * in a finally block so that other tests see it unchanged.
 */
using CommServe;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    [Collection("host")]
    public class BrowseTests
    {
        /// <summary>
        /// JSON fragments spliced into request bodies. The EraseDocs test filters on APPTYPE 54 and
        /// APPID 6101, which match this entity's applicationId and subclientId.
        /// </summary>
        private const string Mailbox = "\"entity\":{\"clientId\":6001,\"subclientId\":6101,\"applicationId\":54}";
        private const string Directory = "\"entity\":{\"clientId\":6002,\"subclientId\":6102,\"applicationId\":141}";
        private readonly HostFixture host;

        public BrowseTests(HostFixture host)
        {
            this.host = host;
        }

        /// <summary>
        /// Wraps the fragment in braces and sends it with the admin token unless another is given.
        /// Passing null sends no token, which the error test expects to get code 1006.
        /// </summary>
        private async Task<JToken> Browse(string body, string token = HostFixture.AdminToken)
        {
            return (await HostFixture.Json(await host.Post("/CVBrowse/DoBrowse", "{" + body + "}", token)))["browseResponses"][0];
        }

        private static string[] Names(JToken response)
        {
            // Mail items carry a name; directory objects fall back to the display name under
            // azureADDataV2. A response without dataResultSet yields an empty array, so
            // Assert.Empty holds when nothing matches.
            return (response["browseResult"]["dataResultSet"] ?? new JArray()).Select(d => (string)d["name"] ?? (string)d["advancedData"]["browseMetaData"]["azureADDataV2"]["commonData"]["displayName"]).ToArray();
        }

        private static int Error(JToken response)
        {
            return (int)response["messages"][0]["errorCode"];
        }

        [Fact]
        public async Task BRW_1_BrowseSearchCarriesSubclientJobPagingSortAndTypeFilters()
        {
            // A plain Inbox export returns two mails, but browsing by job 6302 leaves only the one
            // in that job.
            JToken byJob = await Browse("\"opType\":\"EXPORT\"," + Mailbox + ",\"paths\":[{\"path\":\"\\\\alice@test.local\\\\Inbox\"}],\"advOptions\":{\"advConfig\":{\"browseAdvancedConfigBrowseByJob\":{\"jobId\":6302}}}");
            Assert.Equal(new[] { "Offsite logistics" }, Names(byJob));
            // All three directory objects are FILE items, so totalItemsFound is 3. Sorted by name
            // they run Alice Adams-Baker, Bruno Bell, Payroll Team, and skipNode 1 with pageSize 1
            // returns only the second one.
            JToken page = await Browse("\"opType\":\"BROWSE\"," + Directory + ",\"queries\":[{\"type\":\"DATA_TYPE\",\"fileOrFolder\":\"FILE\",\"dataParam\":{\"paging\":{\"pageSize\":1,\"skipNode\":1},\"issortParamSet\":true,\"sortParam\":{\"ascending\":true,\"sortBy\":[\"FIELD_BROWSE_DISPLAY_NAME\"]}}}]");
            Assert.Equal(3, (int)page["browseResult"]["totalItemsFound"]);
            Assert.Equal(new[] { "Bruno Bell" }, Names(page));
            // Builds an Archive-folder export filtered on one field against 1766900000 with the
            // given operator, spelled as the converter expects.
            Func<string, string, Task<JToken>> archive = (field, op) => Browse("\"opType\":\"EXPORT\"," + Mailbox + ",\"paths\":[{\"path\":\"\\\\alice@test.local\\\\Archive\"}],\"queries\":[{\"type\":\"DATA_TYPE\",\"whereClause\":[{\"criteria\":{\"field\":\"" + field + "\",\"values\":[\"1766900000\"],\"dataOperator\":\"" + op + "\"}}]}]");
            Assert.Equal(new[] { "Archived minutes" }, Names(await archive("receivedTime", "greatertThan")));
            Assert.Empty(Names(await archive("cachingStartTime", "equal")));
        }

        [Fact]
        public async Task BRW_2_EraseOfMailboxItemsRemovesExactlyThem()
        {
            string sent = "\"paths\":[{\"path\":\"\\\\alice@test.local\\\\Sent Items\"}]";
            // The path ends with a single item, mail-6003 under Sent Items. Afterwards Sent Items
            // is empty and the Inbox still holds its two mails.
            JToken erased = await Browse("\"opType\":\"ERASE\"," + Mailbox + ",\"paths\":[{\"path\":\"\\\\alice@test.local\\\\Sent Items\\\\^|*mail-6003\"}]");
            Assert.Equal(1, (int)erased["browseResult"]["totalItemsFound"]);
            Assert.False(erased["messages"].HasValues);
            Assert.Empty(Names(await Browse("\"opType\":\"EXPORT\"," + Mailbox + "," + sent)));
            Assert.Equal(2, Names(await Browse("\"opType\":\"EXPORT\"," + Mailbox + ",\"paths\":[{\"path\":\"\\\\alice@test.local\\\\Inbox\"}]")).Length);
        }

        [Fact]
        public async Task BRW_3_ExportListsAllMatchingMailsUnpaged()
        {
            // pageSize is 1 here, yet both Inbox mails come back, so EXPORT does not apply paging.
            JToken export = await Browse("\"opType\":\"EXPORT\"," + Mailbox + ",\"paths\":[{\"path\":\"\\\\alice@test.local\\\\Inbox\"}],\"queries\":[{\"type\":\"DATA_TYPE\",\"fileOrFolder\":\"FILE\",\"dataParam\":{\"paging\":{\"pageSize\":1}}}]");
            Assert.Equal(new[] { "Quarterly figures", "Offsite logistics" }, Names(export));
            Assert.Equal(61, (int)export["browseResult"]["dataResultSet"][0]["advancedData"]["archiveFileId"]);
        }

        [Fact]
        public async Task BRW_4_AzureADBrowseFindAndVersionsListDirectoryObjectsWithMetadata()
        {
            // With no queries, objects come back in stored order rather than sorted by name.
            JToken browse = await Browse("\"opType\":\"BROWSE\"," + Directory);
            Assert.Equal(new[] { "Alice Adams-Baker", "Payroll Team", "Bruno Bell" }, Names(browse));
            Assert.Equal("Payroll staff", (string)browse["browseResult"]["dataResultSet"][1]["advancedData"]["browseMetaData"]["azureADDataV2"]["properties"]["AD_DESCRIPTION"]);
            string users = "\"queries\":[{\"type\":\"DATA_TYPE\",\"whereClause\":[{\"criteria\":{\"field\":\"FIELD_BROWSE_OBJECT_TYPE\",\"values\":[\"USER\"]}}]}]";
            // Filtering on object type USER leaves out the group.
            Assert.Equal(new[] { "Alice Adams-Baker", "Bruno Bell" }, Names(await Browse("\"opType\":\"FIND\"," + Directory + "," + users)));
            string alice = "\"queries\":[{\"type\":\"DATA_TYPE\",\"whereClause\":[{\"criteria\":{\"field\":\"FIELD_BROWSE_OBJECT_GUID\",\"values\":[\"u-6001\"]}}]}]";
            // For one GUID, each stored version is listed: the current display name first, then
            // the earlier one.
            Assert.Equal(new[] { "Alice Adams-Baker", "Alice Adams" }, Names(await Browse("\"opType\":\"VERSIONS_OF_OBJECT\"," + Directory + ",\"timeRange\":{\"fromTime\":1}," + alice)));
        }

        [Fact]
        public async Task BRW_5_PointInTimeCompareMarksEachObject()
        {
            // Both ranges start at the same time and the second ends later. An object found only
            // in the second is Added, and one whose data differs between them is Modified.
            string body = "{\"opType\":\"BROWSE\"," + Directory + ",\"timeRange1\":{\"fromTime\":1767000000,\"toTime\":1767050000},\"timeRange2\":{\"fromTime\":1767000000,\"toTime\":1767200000}}";
            JArray rows = JArray.Parse(await (await host.Post("/CVBrowse/PITCompareBrowse?outputType=1", body)).Content.ReadAsStringAsync());
            Assert.Equal(new[] { "g-6001 Unchanged", "u-6001 Modified", "u-6002 Added" }, rows.Select(r => (string)r["PATH"] + " " + (string)r["STATUS"]));
        }

        [Fact]
        public async Task BrowseAnswersTheConvertersErrorsForUnsupportedOperationMissingUserAndMissingRights()
        {
            // The three requests differ only in the operation or the token: export of a directory
            // entity, no token, and a token whose user lacks rights.
            Assert.Equal(1012, Error(await Browse("\"opType\":\"EXPORT\"," + Directory)));
            Assert.Equal(1006, Error(await Browse("\"opType\":\"BROWSE\"," + Directory, null)));
            Assert.Equal(3, Error(await Browse("\"opType\":\"BROWSE\"," + Directory, "QSDK jdoe-token")));
        }

        [Fact]
        public async Task DeletedItemOptionsShowDeletedMailsWithTheirFlag()
        {
            string inbox = "\"opType\":\"EXPORT\"," + Mailbox + ",\"paths\":[{\"path\":\"\\\\alice@test.local\\\\Inbox\"}]";
            // showDeletedFiles adds the deleted mail after the live ones; showOnlyDeleted returns
            // it alone, with its deleted flag set.
            JToken all = await Browse(inbox + ",\"options\":{\"showDeletedFiles\":true}");
            Assert.Equal(new[] { "Quarterly figures", "Offsite logistics", "Old newsletter" }, Names(all));
            JToken deleted = await Browse(inbox + ",\"options\":{\"showOnlyDeleted\":true}");
            Assert.Equal(new[] { "Old newsletter" }, Names(deleted));
            Assert.True((bool)deleted["browseResult"]["dataResultSet"][0]["flags"]["deleted"]);
        }

        [Fact]
        public async Task EraseDocsOfClassicMailboxGoesThroughTheBrowseConverter()
        {
            string group = "{\"filter\":{\"filters\":[{\"field\":\"APPTYPE\",\"fieldValues\":{\"values\":[\"54\"]}},{\"field\":\"APPID\",\"fieldValues\":{\"values\":[\"6101\"]}}" +
                ",{\"field\":\"LINKS\",\"fieldValues\":{\"values\":[\"\\\\bob@test.local\\\\Inbox\\\\^|*mail-6004\"]}}]}}";
            // Single throws if the setting row is missing or duplicated. The row is changed in
            // place in the live store.
            JObject setting = Store.Rows("settings").Single(s => (string)s["name"] == "EnableEmailEndUserErase");
            setting["value"] = "1";
            try
            {
                // The value "true" is refused with 1003, while "1" lets the erase through, so the
                // handler does not read the setting as a boolean.
                setting["value"] = "true";
                Assert.Equal(1003, (int)(await HostFixture.Json(await host.Post("/DM2MessagesHandler/EraseDocs", group)))["errList"][0]["errorCode"]);
                setting["value"] = "1";
                JToken resp = await HostFixture.Json(await host.Post("/DM2MessagesHandler/EraseDocs", group));
                Assert.False(resp["errList"].HasValues);
                Assert.Empty(Names(await Browse("\"opType\":\"EXPORT\"," + Mailbox + ",\"paths\":[{\"path\":\"\\\\bob@test.local\\\\Inbox\"}]")));
                // The same filter with LINKS renamed to FOLDER names no items, and EraseDocs
                // answers 3009.
                JToken noLinks = await HostFixture.Json(await host.Post("/DM2MessagesHandler/EraseDocs", group.Replace("LINKS", "FOLDER")));
                Assert.Equal(3009, (int)noLinks["errList"][0]["errorCode"]);
            }
            finally
            {
                setting["value"] = "0";
            }
        }
    }
}
