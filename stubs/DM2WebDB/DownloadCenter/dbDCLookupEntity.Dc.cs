// Stand-in for the Download Center database layer: package repositories, packages and lookup entities in the store's
// repositories, packages and lookupentities rows.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB.DownloadCenter
{
    public partial class dbDCLookupEntity
    {
        private const string Repositories = "repositories";
        private const string Entities = "lookupentities";
        private const string EntityKeySeparator = "CV0X12";

        /// <summary>Adds the repository, or changes the one of its id.</summary>
        public AppMsg.GenericResp AddPackageRepository(AppMsg.DCPackageRepository repository)
        {
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            if (string.IsNullOrEmpty(repository.respositoryName))
            {
                return Error(resp, 10419, "Repository name is empty");
            }
            if (!Enum.IsDefined(typeof(AppMsg.DCServerType), repository.serverType))
            {
                return Error(resp, 10420, "Invalid repository type [" + repository.serverType + "]");
            }
            if (repository.serverType == (int)AppMsg.DCServerType.Network)
            {
                if (string.IsNullOrEmpty(repository.networkPath))
                {
                    return Error(resp, 10422, "Network repository path is empty");
                }
                if (string.IsNullOrEmpty(repository.domainAndUserName) || string.IsNullOrEmpty(repository.encodedPassword))
                {
                    return Error(resp, 10423, "Network repository user credentials are empty");
                }
            }
            JObject row = JObject.FromObject(repository);
            row.Remove("errorDetail");
            lock (Store.Sync)
            {
                List<JObject> rows = Store.Table(Repositories);
                if (rows.Any(r => string.Equals((string)r["respositoryName"], repository.respositoryName, StringComparison.OrdinalIgnoreCase) && (int)r["repositoryId"] != repository.repositoryId))
                {
                    return Error(resp, 10418, "Repository [" + repository.respositoryName + "] already exists");
                }
                int index = rows.FindIndex(r => (int)r["repositoryId"] == repository.repositoryId);
                if (repository.repositoryId > 0 && index >= 0)
                {
                    rows[index] = row;
                }
                else
                {
                    Store.Insert(Repositories, row, "repositoryId");
                }
            }
            return resp;
        }

        /// <summary>The repositories the client can use: its own local ones and the network and Akamai ones.</summary>
        public AppMsg.DCPackageRepositoryResp GetAvailableRepositories(int clientId)
        {
            return new AppMsg.DCPackageRepositoryResp
            {
                repositories = Store.Rows(Repositories)
                    .Where(r => (int)r["serverType"] != (int)AppMsg.DCServerType.Local || (int)r["clientId"] == clientId)
                    .Select(r => r.ToObject<AppMsg.DCPackageRepository>()).ToList()
            };
        }

        public AppMsg.DCPackageRepositoryResp GetConfiguredRepositories()
        {
            return new AppMsg.DCPackageRepositoryResp
            {
                repositories = Store.Rows(Repositories).Select(r => r.ToObject<AppMsg.DCPackageRepository>()).ToList()
            };
        }

        public AppMsg.DCPackageRepository getPackageRepository(int repositoryId)
        {
            return Repository(r => (int)r["repositoryId"] == repositoryId, "Repository [" + repositoryId + "] not found");
        }

        public AppMsg.DCPackageRepository getLocalPackageRepository(int clientId)
        {
            return Repository(r => (int)r["serverType"] == (int)AppMsg.DCServerType.Local && (int)r["clientId"] == clientId,
                "No local repository on client [" + clientId + "]");
        }

        public AppMsg.GenericResp getPackageRepositoryCount(ref int count)
        {
            count = Store.Rows(Repositories).Count;
            return new AppMsg.GenericResp();
        }

        public AppMsg.GenericResp getSavedPackagesCount(ref int count)
        {
            count = Store.Rows("packages").Count;
            return new AppMsg.GenericResp();
        }

        /// <summary>The web console URL of the repository's client; null when it has none.</summary>
        public string GetWebconsoleUrl(int repositoryId)
        {
            JObject repository = Store.Rows(Repositories).FirstOrDefault(r => (int)r["repositoryId"] == repositoryId);
            JObject client = Store.Rows("clients").FirstOrDefault(c => repository != null && (int?)c["clientId"] == (int)repository["clientId"]);
            return (string)client?["webconsoleUrl"];
        }

        /// <summary>The value of one property for each entity of the type, by entity id.</summary>
        public Dictionary<int, object> GetEntityProperties(int entityType, string propName)
        {
            return EntitiesOf(entityType, 0).Where(e => e[propName] != null && e[propName].Type != JTokenType.Null)
                .ToDictionary(e => (int)e["id"], e => (object)(string)e[propName]);
        }

        /// <summary>Every property of the entities of the type (of one entity when entityId is set), keyed "id CV0X12 name".</summary>
        public Dictionary<string, string> GetAllEntityProperties(int entityType, int entityId)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (JObject entity in EntitiesOf(entityType, entityId))
            {
                foreach (JProperty property in entity.Properties().Where(p => p.Name != "entityType" && p.Name != "id"))
                {
                    properties[entity["id"] + EntityKeySeparator + property.Name] = (string)property.Value;
                }
            }
            return properties;
        }

        /// <summary>Saves each entity: changes the one of its type and id, or adds it under a new id.</summary>
        public AppMsg.GenericResp SaveEntityProperties(AppMsg.DCSaveLookupEntityReq request)
        {
            if (request?.entitiesToSave == null || request.entitiesToSave.Count == 0)
            {
                return Error(new AppMsg.GenericResp(), 1001, "No entities to save");
            }
            lock (Store.Sync)
            {
                foreach (AppMsg.DCLookupEntity entity in request.entitiesToSave)
                {
                    JObject row = Store.Table(Entities).FirstOrDefault(e => (int)e["entityType"] == (int)entity.entityType && (int)e["id"] == entity.id);
                    if (entity.id <= 0 || row == null)
                    {
                        row = new JObject { ["entityType"] = (int)entity.entityType };
                        Store.Insert(Entities, row);
                    }
                    row["name"] = entity.name;
                    row["description"] = entity.description;
                }
            }
            return new AppMsg.GenericResp();
        }

        internal static List<JObject> EntitiesOf(int entityType, int entityId)
        {
            return Store.Rows(Entities).Where(e => (int)e["entityType"] == entityType && (entityId <= 0 || (int)e["id"] == entityId)).ToList();
        }

        private static AppMsg.DCPackageRepository Repository(Func<JObject, bool> match, string notFound)
        {
            JObject row = Store.Rows(Repositories).FirstOrDefault(match);
            return row != null ? row.ToObject<AppMsg.DCPackageRepository>()
                : new AppMsg.DCPackageRepository { errorDetail = Error(new AppMsg.GenericResp(), 10413, notFound) };
        }

        internal static AppMsg.GenericResp Error(AppMsg.GenericResp resp, int errorCode, string errorMessage)
        {
            resp.errorCode = errorCode;
            resp.errorMessage = errorMessage;
            return resp;
        }
    }
}
