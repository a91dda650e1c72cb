/*
 * Turns a browse request into search-engine parameters and runs the operation for each request
 * type. The abstract base fixes the common search parameters, the CISTATE filter, the site mode
 * chosen by browse permission, and the mapping of search hits into browse data. Subclasses choose
 * the response field list, extra parameters and what PerformOperation does. Browse, find, export
 * and compare run a search and convert the hits, while erase sends a delete request built around
 * the same search. Virtual properties and hooks such as HandleFolderPathsAsLinks, GetDataTypes,
 * AllowPagination, AllowSorting and BuildAllChildrenQuery let callers adjust the query per
 * operation.
 */
using DM2ContentIndexingMsg;
using System.Collections.Generic;
using System.Linq;
using DM2WebDB;
using DM2WebLib;
using databrowseMsg;
using DM2WebLib.Utils;
using BrowseData = databrowseMsg.BrowseData;

namespace CVWebService
{
    public abstract class BrowseConverterForOperation
    {
        protected BrowseConverterForOperation(BrowseRequest browseRequest)
        {
            browseReq = browseRequest;
        }

        /// <summary>
        /// The request this converter was built for; read by the permission, CI-state and erase
        /// logic.
        /// </summary>
        protected BrowseRequest browseReq;

        public abstract BrowseResponseList PerformOperation(CVSearchReq req);

        protected abstract List<string> GetSearchFieldValues();

        /// <summary>
        /// Null means the operation imposes no data-type list of its own.
        /// </summary>
        public virtual List<string> GetDataTypes(itemType itemType)
        {
            return null;
        }

        /// <summary>
        /// Turns off highlighting, navigation, folder browse and default facets, runs the flag
        /// hook, and then asks only for the fields listed by GetSearchFieldValues. A null or empty
        /// list adds no RESPONSE_FIELD_LIST, as with export and erase.
        /// </summary>
        public virtual void SetSearchParameters(CVSearchReq req)
        {
            BrowseConverterUtils.AddSearchParameter(req, "ENABLE_HIGHLIGHTING", "false");
            BrowseConverterUtils.AddSearchParameter(req, "ENABLE_NAVIGATION", "off");
            BrowseConverterUtils.AddSearchParameter(req, "ENABLE_FOLDERBROWSE", "off");
            BrowseConverterUtils.AddSearchParameter(req, "ENABLE_DEFAULTFACETS", "false");
            this.AddSearchParamForAddlnFlags(req);
            var fieldValues = this.GetSearchFieldValues();
            if (fieldValues?.Count > 0)
            {
                BrowseConverterUtils.AddSearchParameter(req, "RESPONSE_FIELD_LIST", string.Join(",", fieldValues));
            }
        }

        protected virtual void AddSearchParamForAddlnFlags(CVSearchReq req)
        {

        }

        /// <summary>
        /// CISTATE codes: "1" for active items, the three below for deleted ones.
        /// </summary>
        protected List<string> activeCIStates = new List<string>() { "1" };
        protected List<string> deletedCIStates = new List<string>() {
            "3333",
            "3334",
            "3335"
        };

        /// <summary>
        /// Values are never empty. By default they are ["1"], show-deleted gives
        /// ["1","3333","3334","3335"], and only-deleted gives just the three deleted codes. The
        /// CISTATE field is then ANDed into the shared filter group.
        /// </summary>
        public virtual void SetCIStateFilters(CVSearchGroup commonFilterGroup)
        {
            var values = new List<string>();
            if (!BrowseConverterUtils.ShowOnlyDeletedItems(browseReq))
            {
                values.AddRange(activeCIStates);
            }

            if (BrowseConverterUtils.ShowDeletedItems(browseReq) || BrowseConverterUtils.ShowOnlyDeletedItems(browseReq))
            {
                values.AddRange(deletedCIStates);
            }

            var fieldValue = BrowseConverterUtils.CreateFieldValue("CISTATE", values, IRBooleanOperator.ENUM_IRBO_AND, 0);
            BrowseConverterUtils.AddFilter(commonFilterGroup, fieldValue, IRBooleanOperator.ENUM_IRBO_AND);
        }

        public virtual bool HandleFolderPathsAsLinks
        {
            get { return false; }
        }

        public virtual bool AllowPagination
        {
            get => true;
        }

        public virtual bool AllowSorting
        {
            get => true;
        }

        /// <summary>
        /// Set to true by subclasses as a side effect (see email export); defaults to false.
        /// </summary>
        public virtual bool BuildAllChildrenQuery { get; protected set; } = false;

        /// <summary>
        /// Full browse permission gives restore mode. Failing that, a non-CommCell user is
        /// rechecked with the last CanBrowse flag set, and success gives browse mode; otherwise the
        /// explore default stays. Non-CommCell users therefore cost a second permission call when
        /// the first one fails.
        /// </summary>
        public virtual SiteMode GetSiteMode(int userId, bool commcellUser)
        {
            SiteMode mode = SiteMode.SITE_MODE_EXPLORE;
            var canBrowseAsSecurityAssociate = false;
            var canBrowse = BrowseConverterHelper.CanBrowse(((uint)userId), ((uint)browseReq?.entity?.commCellId),
                ((uint)browseReq.entity?.clientId), ((uint)browseReq.entity?.applicationId),
                ((uint)browseReq.entity?.instanceId), ((uint)browseReq.entity.backupsetId), 0, false);

            if (canBrowse)
            {
                mode = SiteMode.SITE_MODE_RESTORE;
            }
            else if (!commcellUser)
            {
                canBrowseAsSecurityAssociate = BrowseConverterHelper.CanBrowse(((uint)userId), ((uint)browseReq?.entity?.commCellId),
                ((uint)browseReq.entity?.clientId), ((uint)browseReq.entity?.applicationId),
                ((uint)browseReq.entity?.instanceId), ((uint)browseReq.entity.backupsetId), 0, true);
                if (canBrowseAsSecurityAssociate)
                {
                    mode = SiteMode.SITE_MODE_BROWSE;
                }
            }

            LogUtil.getLogger().DebugLvl($"BrowseConverterForOperation:SetMode", (int)LogUtil.LogLvl.CVLogLvl_Brief, $"canBrowse : {canBrowse}   CanBrowseAsEndUser: {canBrowseAsSecurityAssociate}  commcellUser: {commcellUser} ");
            LogUtil.getLogger().DebugLvl($"BrowseConverterForOperation:SetMode", (int)LogUtil.LogLvl.CVLogLvl_Brief, $"Based on current user's browse capbailities, the site mode is determined as {mode}");

            return mode;
        }

        /// <summary>
        /// A null response, result or item list yields an empty result set with a total of zero,
        /// and error entries are carried over as messages. Items keep their search order. Both the
        /// raw and the converted responses are logged as encoded XML at the higher level.
        /// </summary>
        protected BrowseResponse ConvertSearchResponse(CVSearchResp searchResp)
        {
            LogUtil.getLogger().DebugLvl($"BrowseConverterForOperation:ConvertSearchResponse", (int)LogUtil.LogLvl.CVLogLvl_Higher,
                "Search Response to be converted [{0}]", XMLHelper.encode(searchResp));
            var browseResponse = new BrowseResponse
            {
                browseResult = new BrowseResult()
                {
                    totalItemsFound = searchResp?.proccessingInfo?.totalHits ?? 0,
                    dataResultSet = new List<BrowseData>()
                },
                messages = BrowseConverterUtils.ConvertErrorList(searchResp?.errList)
            };
            searchResp?.searchResult?.resultItem?.ForEach(resultItem =>
            {
                browseResponse.browseResult.dataResultSet.Add(ConvertResultItem(resultItem));
            });

            LogUtil.getLogger().DebugLvl($"BrowseConverterForOperation:ConvertSearchResponse", (int)LogUtil.LogLvl.CVLogLvl_Higher,
                "Converted Browse Response [{0}]", XMLHelper.encode(browseResponse));
            return browseResponse;
        }

        /// <summary>
        /// Data type 1 maps to FILE and 4 to FOLDER; every other code becomes UNKNOWN_TYPE.
        /// </summary>
        protected itemType GetItemType(GResultItem resultItem)
        {
            switch (resultItem.dataType)
            {
                case 1:
                    return itemType.FILE;

                case 4:
                    return itemType.FOLDER;
            }

            return itemType.UNKNOWN_TYPE;
        }

        /// <summary>
        /// Copies identity, location and version fields one to one. aFileId is narrowed to int and
        /// commcellNo to uint, and the deleted flag defaults to false when app-specific flags are
        /// absent.
        /// </summary>
        protected BrowseData ConvertResultItem(GResultItem resultItem)
        {
            return new BrowseData()
            {
                path = resultItem.filePath,
                name = resultItem.fileName,
                flags = new BrowseItemFlags
                {
                    ItemType = GetItemType(resultItem),
                    deleted = resultItem?.appSpecific?.appSpecificFlags?.deleted ?? false
                },
                advancedData = new BrowseAdvancedData()
                {
                    archiveFileId = (int)resultItem.aFileId,
                    backupJobId = resultItem.jobId,
                    backupTime = resultItem.backupTime,
                    objectGuid = resultItem.documentId,
                    offset = resultItem.aFileOffset,
                    subclient = new CvEntitiesMsg.SubClientEntity
                    {
                        applicationId = resultItem.appId
                    },
                    versionGuid = resultItem.turboGuid,
                    browseMetaData = GetIdxMetaData(resultItem),
                    deletedTime = resultItem.dateDeleted,
                    advConfig = new BrowseAdvancedConfig()
                    {
                        browseAdvancedConfigResp = new BrowseAdvancedConfigResp()
                        {
                            commcellNumber = (uint)resultItem.commcellNo
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Hook for subclasses; returning null leaves browseMetaData unset.
        /// </summary>
        protected virtual IdxMetadataMsg.IdxMetaData GetIdxMetaData(GResultItem resultItem)
        {
            return null;
        }
    }

    public class BrowseConverterForBrowse : BrowseConverterForOperation
    {
        public BrowseConverterForBrowse(BrowseRequest browseRequest) : base(browseRequest)
        {
        }

        /// <summary>
        /// Browse adds mixed view on top of the common parameters.
        /// </summary>
        public override void SetSearchParameters(CVSearchReq req)
        {
            base.SetSearchParameters(req);
            BrowseConverterUtils.AddSearchParameter(req, "ENABLE_MIXEDVIEW", "true");
        }

        /// <summary>
        /// Builds a fresh list on every call, so subclasses such as compare may append to it.
        /// </summary>
        protected override List<string> GetSearchFieldValues()
        {
            return new List<string>() {
                "CONTENTID",
                "CV_TURBO_GUID",
                "PARENT_GUID",
                "AFILEID",
                "AFILEOFFSET",
                "COMMCELLNO",
                "MODIFIEDTIME",
                "SIZEINKB",
                "DATA_TYPE",
                "APPID" };
        }

        /// <summary>
        /// Runs one search and wraps its converted result as the single response in the list.
        /// </summary>
        public override BrowseResponseList PerformOperation(CVSearchReq req)
        {
            CVSearchResp searchResp = BrowseConverterHelper.DoSearch(req);
            return new BrowseResponseList()
            {
                browseResponses = new List<BrowseResponse>() { ConvertSearchResponse(searchResp) }
            };
        }
    }

    public class BrowseConverterForFind : BrowseConverterForBrowse
    {
        public BrowseConverterForFind(BrowseRequest browseRequest) : base(browseRequest)
        {
        }

        /// <summary>
        /// Find keeps the browse field list and mixed view, and also turns on mixed-view search.
        /// </summary>
        public override void SetSearchParameters(CVSearchReq req)
        {
            base.SetSearchParameters(req);
            BrowseConverterUtils.AddSearchParameter(req, "ENABLE_MIXEDVIEWSEARCH", "true");
        }
    }

    /// <summary>
    /// Export sends no field list, restricts the data type to "2" for every item type, and disables
    /// paging and sorting.
    /// </summary>
    public class BrowseConverterForExport : BrowseConverterForFind
    {
        public BrowseConverterForExport(BrowseRequest browseRequest) : base(browseRequest)
        {
        }

        protected override List<string> GetSearchFieldValues()
        {
            return null;
        }

        public override List<string> GetDataTypes(itemType itemType)
        {
            return new List<string> { "2" };
        }

        public override bool AllowPagination => false;
        public override bool AllowSorting => false;
    }


    /// <summary>
    /// Derives from the base directly, so unlike find it gets mixed-view search without
    /// ENABLE_MIXEDVIEW and sends no field list.
    /// </summary>
    public class BrowseConverterForErase : BrowseConverterForOperation
    {
        public BrowseConverterForErase(BrowseRequest browseRequest) : base(browseRequest)
        {
        }

        public override void SetSearchParameters(CVSearchReq req)
        {
            base.SetSearchParameters(req);
            BrowseConverterUtils.AddSearchParameter(req, "ENABLE_MIXEDVIEWSEARCH", "true");
        }

        protected override List<string> GetSearchFieldValues()
        {
            return null;
        }

        /// <summary>
        /// Wraps the prepared search in a delete request. Bulk mode, folder delete and
        /// prune-from-source come from the request options and default to false when options are
        /// absent.
        /// </summary>
        public override BrowseResponseList PerformOperation(CVSearchReq req)
        {
            var deleteDocReq = new CVIndexOperationReq()
            {
                searchReq = req,
                bulkMode = browseReq.options?.bulkOperation ?? false,
                deleteOption = new 
                    CVDeleteOption {
                        folderDelete = browseReq.options?.folderDelete ?? false,
                        pruneFromSource = browseReq.options?.pruneFromSource ?? false
                    }
            };
            var deleteDocResp = BrowseConverterHelper.DeleteDocuments(deleteDocReq);
            return BrowseConverterUtils.ConvertResp(deleteDocResp);
        }

        /// <summary>
        /// Site mode is fixed by operation type with no permission check: restore for
        /// ERASE_FOR_COPIES, browse for any other erase.
        /// </summary>
        public override SiteMode GetSiteMode(int userId, bool commcellUser)
        {
            if (browseReq.opType == BrowseOperation.ERASE_FOR_COPIES)
            {
                return SiteMode.SITE_MODE_RESTORE;
            }
            else
            {
                return SiteMode.SITE_MODE_BROWSE;
            }
        }
    }

    public class BrowseConverterForCompare : BrowseConverterForBrowse
    {
        public BrowseConverterForCompare(BrowseRequest browseRequest) : base(browseRequest)
        {
        }

        /// <summary>
        /// Appends COMPARE_RESULT to the browse field list, so ten fields become eleven.
        /// </summary>
        protected override List<string> GetSearchFieldValues()
        {
            var retValue = base.GetSearchFieldValues();
            retValue.Add("COMPARE_RESULT");
            return retValue;
        }
    }
}
