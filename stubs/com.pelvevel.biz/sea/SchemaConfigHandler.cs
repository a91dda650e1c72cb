// Stand-in for com.pelvevel.biz.sea.SchemaConfigHandler: the schema of data sources (their rows' schema and fieldTypes), handlers and federated searches.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class SchemaConfigHandler
    {
        public GetCollectionsResp GetSchemaFieldForDataSource(int userId, int datasourceId, bool includeDynamic, bool internalCopy)
        {
            return Schema(userId, new[] { datasourceId }, includeDynamic, internalCopy);
        }

        public GetCollectionsResp GetSchemaFieldForHandler(int userId, int handlerId, bool includeDynamic, bool internalCopy, FederatedSearchInfos federated)
        {
            return Schema(userId, SeaStore.Rows("handlers", "handlerId", handlerId).Select(h => SeaStore.Int(h, "datasourceId")), includeDynamic, internalCopy);
        }

        public GetCollectionsResp GetSchemaFieldForFederated(int userId, int federatedId, bool includeDynamic, bool internalCopy)
        {
            FederatedSearchInfos infos = new FederatedSearchInfos { federatedSearchInfo = SeaStore.Rows("federatedsearches", "federatedId", federatedId).Select(f => f.ToObject<FederatedSearchInfo>()).ToList() };
            return getFederatedSchemaFields(userId, includeDynamic, internalCopy, infos);
        }

        /// <summary>The fields of the data sources of every handler of the federated definitions, each once.</summary>
        public GetCollectionsResp getFederatedSchemaFields(int userId, bool includeDynamic, bool internalCopy, FederatedSearchInfos federated)
        {
            IEnumerable<int> handlers = federated.federatedSearchInfo.SelectMany(f => f.handlerIds);
            return Schema(userId, handlers.SelectMany(h => SeaStore.Rows("handlers", "handlerId", h)).Select(h => SeaStore.Int(h, "datasourceId")), includeDynamic, internalCopy);
        }

        /// <summary>The JDBC drivers of the cloud's analytics engines (their jdbcDrivers).</summary>
        public GetJDBCDriversResp GetJDBCDrivers(int cloudId)
        {
            return new GetJDBCDriversResp { drivers = Store.Rows("ciservers").Where(s => SeaStore.Int(s, "cloudID") == cloudId).SelectMany(s => s["jdbcDrivers"]?.Values<string>() ?? Enumerable.Empty<string>()).Distinct().ToList() };
        }

        public Error DeleteField(int userId, int datasourceId, string field)
        {
            return Change(userId, datasourceId, fields =>
            {
                int removed = fields.RemoveAll(f => f.fieldName == field);
                return removed > 0 ? null : SeaStore.Fail(SeaStore.NotFound, $"Field [{field}] not found");
            });
        }

        /// <summary>Adds the field types (name, class) to the data source's fieldTypes, replacing those of the same name.</summary>
        public Error UpdateSchemaAddFieldType(int userId, int datasourceId, NameValuePairsLst fieldTypes)
        {
            JObject ds = Usable(userId, datasourceId);
            if (ds == null)
            {
                return SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found");
            }
            lock (Store.Sync)
            {
                List<NameValue> types = ds["fieldTypes"]?.ToObject<List<NameValue>>() ?? new List<NameValue>();
                types.RemoveAll(t => fieldTypes.nameValues.Any(n => n.name == t.name));
                types.AddRange(fieldTypes.nameValues);
                ds["fieldTypes"] = JArray.FromObject(types);
            }
            return new Error();
        }

        /// <summary>Adds the fields (none may exist yet) or, editing, changes them (each must exist).</summary>
        public Error UpdateSchema(int userId, ManageSchemaReq request, bool isEdit)
        {
            return Change(userId, request.datasourceId, fields =>
            {
                foreach (SESchemaField field in request.fields)
                {
                    int index = fields.FindIndex(f => f.fieldName == field.fieldName);
                    if (isEdit == index < 0)
                    {
                        return SeaStore.Fail(isEdit ? SeaStore.NotFound : SeaStore.Exists, $"Field [{field.fieldName}] {(isEdit ? "not found" : "already exists")}");
                    }
                    if (isEdit)
                    {
                        fields[index] = field;
                    }
                    else
                    {
                        fields.Add(field);
                    }
                }
                return null;
            });
        }

        private static JObject Usable(int userId, int datasourceId)
        {
            JObject ds = SeaStore.Rows("datasources", "datasourceId", datasourceId).FirstOrDefault();
            return SeaStore.CanUse(userId, ds) ? ds : null;
        }

        private static Error Change(int userId, int datasourceId, System.Func<List<SESchemaField>, Error> change)
        {
            JObject ds = Usable(userId, datasourceId);
            if (ds == null)
            {
                return SeaStore.Fail(SeaStore.NotFound, $"Data source [{datasourceId}] not found");
            }
            lock (Store.Sync)
            {
                List<SESchemaField> fields = ds["schema"]?.ToObject<List<SESchemaField>>() ?? new List<SESchemaField>();
                Error error = change(fields);
                if (error == null)
                {
                    ds["schema"] = JArray.FromObject(fields);
                }
                return error ?? new Error();
            }
        }

        /// <summary>The schema fields of the data sources the user may use, dynamic and internal-copy fields only when asked.</summary>
        private static GetCollectionsResp Schema(int userId, IEnumerable<int> datasourceIds, bool includeDynamic, bool internalCopy)
        {
            List<JObject> sources = datasourceIds.Distinct().Select(id => Usable(userId, id)).Where(d => d != null).ToList();
            if (sources.Count == 0)
            {
                return new GetCollectionsResp { error = SeaStore.Fail(SeaStore.NotFound, "No data source of the user found") };
            }
            List<SESchemaField> fields = sources.SelectMany(d => d["schema"]?.ToObject<List<SESchemaField>>() ?? new List<SESchemaField>())
                .Where(f => (includeDynamic || !f.dynamic) && (internalCopy || !f.internalCopy)).GroupBy(f => f.fieldName).Select(g => g.First()).ToList();
            return new GetCollectionsResp { schema = fields };
        }
    }
}
