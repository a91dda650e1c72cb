// Stand-in for com.pelvevel.biz.sea.DatasourceHandler: custom entities read from and written to the store's entities rows.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        public const int ENTITY_NOT_FOUND = 1002;

        /// <summary>The entity of that id as a one-item list; an empty list and err when there is none.</summary>
        public EntityDetailsResp GetEntity(int userId, int entityId)
        {
            JObject row = Store.Rows("entities").FirstOrDefault(r => (int?)r["entityId"] == entityId);
            if (row == null)
            {
                return new EntityDetailsResp { entityDetails = new List<EntityDetails>(), err = new Error { errorCode = ENTITY_NOT_FOUND, errLogMessage = $"Entity [{entityId}] not found." } };
            }
            return new EntityDetailsResp { entityDetails = new List<EntityDetails> { row.ToObject<EntityDetails>() } };
        }

        /// <summary>
        /// Replaces the entity's row by the given details (entity id 0 adds a row, flags 1 removes it); code is 0 on success and
        /// the return value the entity's id.
        /// </summary>
        public int UpdateEntityById(int userId, int entityId, EntityDetails entityDetails, int flags, ref int code, ref string msg)
        {
            lock (Store.Sync)
            {
                List<JObject> rows = Store.Table("entities");
                int index = rows.FindIndex(r => (int?)r["entityId"] == entityId);
                if (entityId == 0 && flags != 1)
                {
                    entityId = Store.Insert("entities", JObject.FromObject(entityDetails), "entityId");
                }
                else if (index < 0)
                {
                    code = ENTITY_NOT_FOUND;
                    msg = $"Entity [{entityId}] not found.";
                    return code;
                }
                else if (flags == 1)
                {
                    rows.RemoveAt(index);
                }
                else
                {
                    JObject row = JObject.FromObject(entityDetails);
                    row["entityId"] = entityId;
                    rows[index] = row;
                }
            }
            code = 0;
            msg = string.Empty;
            return entityId;
        }
    }
}
