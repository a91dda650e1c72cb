// Stand-in for com.pelvevel.biz.container: containers (review sets, tag sets, query sets, download and export sets) and their items.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;
using ContainerType = DM2ContentIndexingMsg.ContainerType;

namespace com.pelvevel.biz.container
{
    public partial class ContainerManagement
    {
        /// <summary>The containers the user owns or that are shared with him, of the asked type (all types when none).</summary>
        public ContainerDO.GetContainersResp getContainers(ContainerDO.GetContainersReq req)
        {
            return new ContainerDO.GetContainersResp
            {
                containers = Store.Rows(ContainerStore.Containers)
                    .Where(c => ContainerStore.CanUse(c, req.userGuid) && (req.containerType == 0 || (int?)c["containerType"] == (int)req.containerType))
                    .Select(ContainerStore.ToContainer).ToList()
            };
        }

        /// <summary>The users a container is shared with.</summary>
        public ContainerDO.GetUserAndGroupListForSharingResp getSharedObjectsOnEntity(ContainerDO.GetUserAndGroupListForSharingReq req)
        {
            JObject container = ContainerStore.Usable(new ContainerDO.Container { containerId = req.entityId }, req.userGuid);
            return new ContainerDO.GetUserAndGroupListForSharingResp
            {
                users = container["sharedWith"].Values<string>().Select(DM2WebDB.UserDirectory.UserByGuid).Where(u => u != null)
                    .Select(u => new ContainerDO.UserInfo { userGuid = (string)u["userGUID"], userName = (string)u["userName"] }).ToList()
            };
        }

        /// <summary>Creates, renames, shares or unshares a container; only its owner may change it.</summary>
        public ContainerDO.ContainerOperationResp performContainerOperation(ContainerDO.ContainerOperationReq req)
        {
            ContainerDO.Container input = req.container ?? throw new DM2WebLib.CustomException(1001, "No container provided");
            JObject row;
            if (req.operationType == ContainerDO.ContainerOpType.CREATE)
            {
                if (string.IsNullOrWhiteSpace(input.containerName))
                {
                    throw new DM2WebLib.CustomException(1001, "Container name is empty");
                }
                if (ContainerStore.Named(input.containerType, input.containerName, req.userGuid) != null)
                {
                    throw new DM2WebLib.CustomException(3019, "A container of that name already exists");
                }
                row = ContainerStore.Create(input.containerType, input.containerName, input.description, req.userGuid);
            }
            else
            {
                row = ContainerStore.Usable(input, req.userGuid);
                if (!ContainerStore.IsOwner(row, req.userGuid))
                {
                    throw new DM2WebLib.CustomException(1010, "Only the owner may change the container");
                }
                lock (Store.Sync)
                {
                    JArray shared = (JArray)row["sharedWith"];
                    List<string> users = (req.users ?? new List<ContainerDO.UserInfo>())
                        .Select(u => (string)(DM2WebDB.UserDirectory.UserByGuid(u.userGuid) ?? DM2WebDB.UserDirectory.UserByName(u.userName ?? string.Empty))?["userGUID"])
                        .Where(g => g != null).ToList();
                    switch (req.operationType)
                    {
                        case ContainerDO.ContainerOpType.RENAME:
                            row["containerName"] = string.IsNullOrWhiteSpace(input.containerName) ? throw new DM2WebLib.CustomException(1001, "Container name is empty") : input.containerName;
                            break;
                        case ContainerDO.ContainerOpType.SHARE:
                            users.Where(g => !shared.Values<string>().Contains(g)).ToList().ForEach(g => shared.Add(g));
                            break;
                        case ContainerDO.ContainerOpType.UNSHARE:
                            shared.Where(g => users.Contains((string)g)).ToList().ForEach(g => g.Remove());
                            break;
                        default:
                            throw new DM2WebLib.CustomException(1001, "Unknown container operation");
                    }
                }
            }
            return new ContainerDO.ContainerOperationResp { container = ContainerStore.ToContainer(row) };
        }

        /// <summary>Adds items (listed, or all results of a search run as a job) to a container, removes items, or adds and edits the tags of a tag set.</summary>
        public ContainerDO.GenericResp PerformContainerItemOperation(ContainerDO.ContainerItemOpearationReq req, bool resend = false)
        {
            if (!string.IsNullOrEmpty(req.container?.legalHold?.id))
            {
                return LegalHold(req);
            }
            string userGuid = req.userInfo?.userGuid;
            JObject container = ContainerStore.Usable(req.container, userGuid);
            string containerGuid = (string)container["containerGuid"];
            List<string> listed = req.resultItems?.resultItem?.Select(i => i.ResultItemID).ToList() ?? new List<string>();
            ContainerDO.GenericResp resp = new ContainerDO.GenericResp { errList = new List<ContainerDO.Error>() };
            switch (req.operationType)
            {
                case ContainerDO.ContainerItemOpType.ADD:
                    if (!string.IsNullOrEmpty(req.searchRequest))
                    {
                        DM2ContentIndexingMsg.CVSearchReq search = (DM2ContentIndexingMsg.CVSearchReq)XmlManagedMsg.XMLDecoder.ReadXml(req.searchRequest, new DM2ContentIndexingMsg.CVSearchReq());
                        List<string> hits = IndexServer.Search(search).Hits.Select(h => IndexServer.Text(IndexServer.Field(h, "CONTENTID"))).ToList();
                        int jobId = ContainerStore.StartJob("AddToContainer", new JObject { ["containerGuid"] = containerGuid, ["items"] = new JArray(hits) });
                        ContainerStore.AddItems(containerGuid, hits);
                        ContainerStore.EndJob(jobId);
                        resp.errList.Add(new ContainerDO.Error { errorCode = 9999, errLogMessage = "9901CV0X12" + jobId });
                    }
                    else
                    {
                        resp.genericRespObject = ContainerStore.AddItems(containerGuid, listed).ToString();
                    }
                    break;
                case ContainerDO.ContainerItemOpType.DELETE:
                    lock (Store.Sync)
                    {
                        resp.genericRespObject = Store.Table(ContainerStore.Items).RemoveAll(i => (string)i["containerGuid"] == containerGuid && listed.Contains((string)i["contentId"])).ToString();
                    }
                    break;
                case ContainerDO.ContainerItemOpType.ADDTAG:
                case ContainerDO.ContainerItemOpType.EDITTAG:
                    resp.messageName = "Tag";
                    resp.genericRespObject = XmlManagedMsg.XMLEncoder.encode(SaveTag(container, req.tag, req.operationType == ContainerDO.ContainerItemOpType.EDITTAG));
                    break;
            }
            return resp;
        }

        /// <summary>Starts the legal-hold job: the listed items, or all results of the search, are put on the hold (LEGALHOLD field); the job id.</summary>
        private static ContainerDO.GenericResp LegalHold(ContainerDO.ContainerItemOpearationReq req)
        {
            string holdId = req.container.legalHold.id;
            List<string> items = !string.IsNullOrEmpty(req.searchRequest)
                ? IndexServer.Search(XmlManagedMsg.XMLDecoder.ReadXml(req.searchRequest, new DM2ContentIndexingMsg.CVSearchReq())).Hits.Select(h => IndexServer.Text(IndexServer.Field(h, "CONTENTID"))).ToList()
                : req.resultItems.resultItem.Select(i => i.ResultItemID).ToList();
            int jobId = ContainerStore.StartJob("LegalHold", new JObject { ["legalHoldId"] = holdId, ["items"] = new JArray(items) });
            lock (Store.Sync)
            {
                Store.Table(IndexServer.Table).Where(d => items.Contains(IndexServer.Text(IndexServer.Field(d, "CONTENTID")))).ToList().ForEach(d => d["LEGALHOLD"] = holdId);
            }
            ContainerStore.EndJob(jobId);
            return new ContainerDO.GenericResp { genericRespObject = jobId.ToString(), errList = new List<ContainerDO.Error>() };
        }

        private static ContainerDO.Tag SaveTag(JObject tagSet, ContainerDO.Tag tag, bool edit)
        {
            if (string.IsNullOrWhiteSpace(tag?.name))
            {
                throw new DM2WebLib.CustomException(1001, "Tag name is empty");
            }
            int tagSetId = (int)tagSet["containerId"];
            lock (Store.Sync)
            {
                List<JObject> tags = Store.Table(ContainerStore.Tags);
                if (tags.Any(t => (int?)t["tagSetId"] == tagSetId && (int?)t["tagId"] != tag.tagId && string.Equals((string)t["name"], tag.name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new DM2WebLib.CustomException(3508, "A tag of that name already exists in the tag set");
                }
                JObject row = edit ? tags.FirstOrDefault(t => (int?)t["tagId"] == tag.tagId && (int?)t["tagSetId"] == tagSetId) : new JObject { ["tagSetId"] = tagSetId };
                if (row == null)
                {
                    throw new DM2WebLib.CustomException(3506, "Tag not found");
                }
                row["name"] = tag.name;
                row["description"] = tag.description;
                if (!edit)
                {
                    Store.Insert(ContainerStore.Tags, row, "tagId");
                }
                return row.ToObject<ContainerDO.Tag>();
            }
        }

        /// <summary>Deletes the listed containers that the user owns, with their items and tags; one error per container that is refused.</summary>
        public ContainerDO.GenericResp deleteContainers(ContainerDO.ContainerDeleteRequest req)
        {
            ContainerDO.GenericResp resp = new ContainerDO.GenericResp { errList = new List<ContainerDO.Error>() };
            foreach (ContainerDO.Container input in req.containers ?? new List<ContainerDO.Container>())
            {
                JObject row = ContainerStore.Find(input);
                if (row == null || !ContainerStore.IsOwner(row, req.userInfo?.userGuid))
                {
                    resp.errList.Add(new ContainerDO.Error { errorCode = row == null ? 3018 : 1010, errLogMessage = "Cannot delete container " + (input.containerGuid ?? input.containerId.ToString()) });
                    continue;
                }
                lock (Store.Sync)
                {
                    Store.Table(ContainerStore.Containers).Remove(row);
                    Store.Table(ContainerStore.Items).RemoveAll(i => (string)i["containerGuid"] == (string)row["containerGuid"]);
                    Store.Table(ContainerStore.Tags).RemoveAll(t => (int?)t["tagSetId"] == (int)row["containerId"]);
                }
            }
            return resp;
        }

        /// <summary>The items of a container the user may use: downloads of a download or export set, documents of the others.</summary>
        public ContainerDO.GetContainerItemResp GetItems(ContainerDO.GetContainerItemReq req)
        {
            JObject container = ContainerStore.Usable(req.containerOpReq?.container, req.containerOpReq?.userGuid);
            string containerGuid = (string)container["containerGuid"];
            ContainerDO.GetContainerItemResp resp = new ContainerDO.GetContainerItemResp();
            int type = (int?)container["containerType"] ?? 0;
            if (type == (int)ContainerType.DOWNLOADSET || type == (int)ContainerType.EXPORTSET)
            {
                List<JObject> downloads = Store.Rows("downloads").Where(d => (string)d["containerGuid"] == containerGuid).ToList();
                resp.downloadItems = new ContainerDO.DownloadItems { items = downloads.Select(d => d.ToObject<ContainerDO.DownloadItem>()).ToList() };
                resp.totalHits = downloads.Count;
            }
            else
            {
                List<JObject> items = ContainerStore.ItemsOf(containerGuid);
                resp.resultItems = new ContainerDO.GResultItems { resultItem = items.Select(i => new ContainerDO.GResultItem { ResultItemID = (string)i["contentId"] }).ToList() };
                resp.totalHits = items.Count;
            }
            return resp;
        }

        /// <summary>The users and groups that containers can be shared with, other than the asking user.</summary>
        public ContainerDO.GetAllUserAndGroupListResp getUserAndGroupsForSharing(ContainerDO.GetAllUserAndGroupListReq req, ContainerDO.SiteMode mode)
        {
            return new ContainerDO.GetAllUserAndGroupListResp
            {
                users = Store.Rows("users").Where(u => !string.Equals((string)u["userGUID"], req.user.userGuid, StringComparison.OrdinalIgnoreCase))
                    .Select(u => new ContainerDO.UserInfo { userGuid = (string)u["userGUID"], userName = (string)u["userName"] }).ToList(),
                groups = Store.Rows("usergroups").Select(g => (string)g["userGroupName"]).ToList()
            };
        }
    }
}

namespace com.pelvevel.biz.container.type
{
    public partial class ReviewSet
    {
        /// <summary>How many items of the review set's index (copied by CopyItemsFromDBToRSolr) hold each value of the asked field, as JSON.</summary>
        public DM2ContentIndexingMsg.GenericResp analyseReviewSetData(DM2ContentIndexingMsg.AnalyzeDataReq req, string userGuid)
        {
            JObject container = ContainerStore.Usable(new ContainerDO.Container { containerGuid = req.containerGuid }, userGuid);
            if (string.IsNullOrEmpty(req.fieldName))
            {
                throw new DM2WebLib.CustomException(1001, "No field to analyse");
            }
            JObject counts = new JObject();
            foreach (JObject doc in Store.Rows("reviewsetdocuments").Where(d => (string)d["CONTAINERGUID"] == (string)container["containerGuid"]))
            {
                string value = IndexServer.Text(IndexServer.Field(doc, req.fieldName)) ?? string.Empty;
                counts[value] = ((int?)counts[value] ?? 0) + 1;
            }
            return new DM2ContentIndexingMsg.GenericResp { genericRespObject = counts.ToString(Newtonsoft.Json.Formatting.None) };
        }
    }

    public partial class QuerySet
    {
        /// <summary>Saves the query into its query set (a new query when its id is unknown), stamped with the time it ran.</summary>
        public DM2ContentIndexingMsg.GenericResp UpdateSearchQuery(DM2ContentIndexingMsg.SearchQuery searchQuery)
        {
            JObject container = ContainerStore.Find(0, searchQuery.containerGuid);
            if (container == null || (int?)container["containerType"] != (int)ContainerType.QUERYSET)
            {
                throw new DM2WebLib.CustomException(3018, "Query set not found");
            }
            lock (Store.Sync)
            {
                JObject row = Store.Table("queries").FirstOrDefault(q => !string.IsNullOrEmpty(searchQuery.queryId) && (string)q["queryId"] == searchQuery.queryId);
                if (row == null)
                {
                    row = new JObject { ["queryId"] = string.IsNullOrEmpty(searchQuery.queryId) ? Guid.NewGuid().ToString() : searchQuery.queryId };
                    Store.Table("queries").Add(row);
                }
                row["containerGuid"] = (string)container["containerGuid"];
                row["userGuid"] = (string)container["ownerGuid"];
                row["searchTerms"] = searchQuery.searchTerms;
                row["queryXml"] = searchQuery.queryXml;
                row["totalHits"] = searchQuery.totalHits;
                row["execTime"] = DateTime.UtcNow.ToString("s") + "Z";
                return new DM2ContentIndexingMsg.GenericResp { genericRespObject = (string)row["queryId"] };
            }
        }
    }

    public partial class AsyncExportSet
    {
        /// <summary>The GUID of the user's export set; null when he has none.</summary>
        public string GetContainerGuid(string userGuid)
        {
            return (string)ContainerStore.Named(ContainerType.EXPORTSET, null, userGuid)?["containerGuid"];
        }
    }
}
