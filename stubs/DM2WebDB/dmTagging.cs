// Stand-in for DM2WebDB.dmTagging: the tags of the store's tags table and who may use them.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmTagging
    {
        /// <summary>
        /// The tags named by id or GUID. accessIssue: a tag the user neither owns nor holds a permission on (entity type TAG);
        /// componentsDisabled is set when every requested tag was found.
        /// </summary>
        public List<DM2ContentIndexingMsg.Tag> validateTagInformation(int userId, string intIds, string guidIds, ref bool accessIssue, ref bool componentsDisabled)
        {
            List<string> wanted = (intIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries).Concat((guidIds ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries)).ToList();
            List<JObject> rows = Store.Rows("tags");
            List<DM2ContentIndexingMsg.Tag> tags = new List<DM2ContentIndexingMsg.Tag>();
            foreach (string id in wanted)
            {
                JObject row = rows.FirstOrDefault(t => (string)t["tagId"] == id || string.Equals((string)t["tagGuid"], id, StringComparison.OrdinalIgnoreCase));
                if (row == null)
                {
                    continue;
                }
                int tagId = (int)row["tagId"];
                if ((int?)row["ownerId"] != userId && UserDirectory.PermissionsOf(userId, "TAG", 0, tagId).Count == 0)
                {
                    accessIssue = true;
                }
                tags.Add(new DM2ContentIndexingMsg.Tag { id = (string)row["tagGuid"], tagId = tagId, tagName = (string)row["tagName"] });
            }
            componentsDisabled = wanted.Count > 0 && tags.Count == wanted.Count;
            return tags;
        }
    }
}
