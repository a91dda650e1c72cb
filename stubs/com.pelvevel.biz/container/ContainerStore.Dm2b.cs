// Stand-in for the container tables of the CommServe: containers, their items and tags, and who may use them.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.container
{
    internal static partial class ContainerStore
    {
        public const string Containers = "containers";
        public const string Items = "containeritems";
        public const string Tags = "tags";

        /// <summary>The container row named by id (when positive) or GUID.</summary>
        public static JObject Find(int containerId, string containerGuid)
        {
            return Store.Rows(Containers).FirstOrDefault(c => containerId > 0 ? (int?)c["containerId"] == containerId
                : !string.IsNullOrEmpty(containerGuid) && string.Equals((string)c["containerGuid"], containerGuid, StringComparison.OrdinalIgnoreCase));
        }

        public static JObject Find(ContainerDO.Container container)
        {
            return container == null ? null : Find(container.containerId, container.containerGuid);
        }

        public static bool IsOwner(JObject container, string userGuid)
        {
            return string.Equals((string)container["ownerGuid"], userGuid, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The owner and the users the container is shared with may use it.</summary>
        public static bool CanUse(JObject container, string userGuid)
        {
            return container != null && !string.IsNullOrEmpty(userGuid) && (IsOwner(container, userGuid)
                || (container["sharedWith"]?.Values<string>().Any(g => string.Equals(g, userGuid, StringComparison.OrdinalIgnoreCase)) ?? false));
        }

        /// <summary>The container row that the user may use, or a CustomException (3018 not found, 1010 not allowed).</summary>
        public static JObject Usable(ContainerDO.Container container, string userGuid)
        {
            JObject row = Find(container);
            if (row == null)
            {
                throw new DM2WebLib.CustomException(3018, "Container not found");
            }
            if (!CanUse(row, userGuid))
            {
                throw new DM2WebLib.CustomException(1010, "User does not have access to the container");
            }
            return row;
        }

        public static ContainerDO.Container ToContainer(JObject row)
        {
            return row == null ? null : IndexServer.ToMessage<ContainerDO.Container>(row);
        }

        public static JObject Create(DM2ContentIndexingMsg.ContainerType type, string name, string description, string ownerGuid)
        {
            JObject row = new JObject
            {
                ["containerGuid"] = Guid.NewGuid().ToString(),
                ["containerName"] = name,
                ["containerType"] = (int)type,
                ["description"] = description,
                ["ownerGuid"] = ownerGuid,
                ["sharedWith"] = new JArray()
            };
            Store.Insert(Containers, row, "containerId");
            return row;
        }

        /// <summary>The user's container of that type and name.</summary>
        public static JObject Named(DM2ContentIndexingMsg.ContainerType type, string name, string ownerGuid)
        {
            return Store.Rows(Containers).FirstOrDefault(c => (int?)c["containerType"] == (int)type && IsOwner(c, ownerGuid)
                && (name == null || string.Equals((string)c["containerName"], name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Adds the content ids to the container, leaving out those already in it; returns how many were added.</summary>
        public static int AddItems(string containerGuid, IEnumerable<string> contentIds)
        {
            int added = 0;
            lock (Store.Sync)
            {
                HashSet<string> present = new HashSet<string>(Store.Table(Items).Where(i => (string)i["containerGuid"] == containerGuid).Select(i => (string)i["contentId"]));
                foreach (string contentId in contentIds.Where(id => !string.IsNullOrEmpty(id)))
                {
                    if (present.Add(contentId))
                    {
                        Store.Insert(Items, new JObject { ["containerGuid"] = containerGuid, ["contentId"] = contentId }, "itemId");
                        added++;
                    }
                }
            }
            return added;
        }

        public static List<JObject> ItemsOf(string containerGuid)
        {
            return Store.Rows(Items).Where(i => string.Equals((string)i["containerGuid"], containerGuid, StringComparison.OrdinalIgnoreCase))
                .OrderBy(i => (int?)i["itemId"] ?? 0).ToList();
        }

        /// <summary>Adds a running job of that type to the jobs table; returns its id.</summary>
        public static int StartJob(string jobType, JObject details)
        {
            details["jobType"] = jobType;
            details["status"] = "Running";
            details["startTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Store.Insert("jobs", details, "jobId");
        }

        public static void EndJob(int jobId, string status = "Completed")
        {
            lock (Store.Sync)
            {
                JObject job = Store.Table("jobs").First(j => (int?)j["jobId"] == jobId);
                job["status"] = status;
                job["endTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
        }
    }
}
