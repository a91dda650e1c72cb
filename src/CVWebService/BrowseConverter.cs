/*
 * Turns a data-browse request into a content-index search request and then hands it on: to an
 * operation-specific converter to run, to a point-in-time compare search, or back to the caller.
 * Each public entry point stores the user, then calls ConvertRequest. ConvertRequest resolves
 * subclient and cloud ids first, then fills the shared searchReq step by step. Filters build up in
 * two groups, appTypeFilterGroup and commonFilterGroup, and are attached to the request's advanced
 * search group. The per-operation BrowseConverterForOperation, picked from the request's opType,
 * supplies site mode, CI state filters, search parameters, paging/sorting permission and graph
 * options.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CoreUtils = DM2WebLib.Utils;
using System.IO;
using DM2WebDB;

namespace CVWebService
{
    /// <summary>
    /// There are 2 parts to the flow when performing browse.
    /// 1. Convert the browse request to search request. This is where the task of determining the app types, data types are done.
    /// 2. Performing the actual auery operation.
    /// This is the base class responsible for handling the conversion from browse request to search request
    /// Different operation will have different browse converter but all of them inherit from 
    /// this base class
    /// </summary>
    public abstract class BrowseConverter
    {
        protected const int ER_NOIMAGE = 16;
        /// <summary>
        /// Maps browse fields to search column names, and several browse fields share a column:
        /// file and backupFileName both map to FILE_NAME, and fileSize, backupFileSize and
        /// fileSizeInKB all map to SIZEINKB.
        /// </summary>
        protected static Dictionary<databrowseMsg.FilteredBrowseField, string> browseToSearchField;
        /// <summary>
        /// Looked up before browseToSearchField in GetSearchFieldName, so an entry here overrides
        /// the shared table. In the shown code it is created empty.
        /// </summary>
        protected static Dictionary<databrowseMsg.FilteredBrowseField, string> privateBrowseToSearchField;
        /// <summary>
        /// GetSortBy checks this first, before the search-field tables. It is created empty here.
        /// </summary>
        protected static Dictionary<databrowseMsg.FilteredBrowseField, string> sortFieldMapping; 

        /// <summary>
        /// The single request object every Set step writes into. GetSearchReq returns this same
        /// instance, and PerformOperation and PITCompareSearchResults pass it on.
        /// </summary>
        protected DM2ContentIndexingMsg.CVSearchReq searchReq = new DM2ContentIndexingMsg.CVSearchReq();
        /// <summary>
        /// Collects field filters, each ANDed into the group. SetAppTypeFilters attaches it as the
        /// email filter or the file filter.
        /// </summary>
        protected DM2ContentIndexingMsg.CVSearchGroup appTypeFilterGroup = new DM2ContentIndexingMsg.CVSearchGroup();
        /// <summary>
        /// Gets CI state filters and an optional JOBID filter, and is attached as the common filter
        /// by SetCommonFilters.
        /// </summary>
        protected DM2ContentIndexingMsg.CVSearchGroup commonFilterGroup = new DM2ContentIndexingMsg.CVSearchGroup();
        protected BrowseConverterForOperation operationBrowseConverter;
        protected databrowseMsg.BrowseRequest browseRequest;
        protected CvEntitiesMsg.UserEntity currentUserInfo;
        /// <summary>
        /// Stays file unless a DATA_TYPE query sets it. SetDataTypeFilters reads it, so that step
        /// must run after the queries are processed.
        /// </summary>
        protected databrowseMsg.itemType currentItemType = databrowseMsg.itemType.file;
        /// <summary>
        /// Holds -1 until Initialize replaces it with the request's id or a default subclient.
        /// </summary>
        protected int currentSubclientId = -1;
        protected int currentCloudId;
        /// <summary>
        /// In the shown code only PITCompareBrowse sets this, to true.
        /// </summary>
        protected bool SkipBackupTimeFilter = false;
        
        static BrowseConverter()
        {
            browseToSearchField = null;
            privateBrowseToSearchField = new Dictionary<databrowseMsg.FilteredBrowseField, string>();
            sortFieldMapping = new Dictionary<databrowseMsg.FilteredBrowseField, string>();
            browseToSearchField = new Dictionary<databrowseMsg.FilteredBrowseField, string>()
            {
                {databrowseMsg.FilteredBrowseField.accessTime, "FILE_ACCESSEDTIME"},
                {databrowseMsg.FilteredBrowseField.archiveFileId, "AFILEID"},
                {databrowseMsg.FilteredBrowseField.archiveFileOffset, "AFILEOFFSET"},
                {databrowseMsg.FilteredBrowseField.attachmentName, "EMAIL_ATTACHMENTNAME"},
                {databrowseMsg.FilteredBrowseField.cachingTime, "CACHING_TIME"},
                {databrowseMsg.FilteredBrowseField.category, "EMAIL_CATEGORY"},
                {databrowseMsg.FilteredBrowseField.changeTime, "FILE_CHANGE_TIME"},
                {databrowseMsg.FilteredBrowseField.cloudStatus, "CI_STATUS"},
                {databrowseMsg.FilteredBrowseField.contentId, "CONTENTID"},
                {databrowseMsg.FilteredBrowseField.encryptionStatus, "EE_STATUS"},
                {databrowseMsg.FilteredBrowseField.file, "FILE_NAME"},
                {databrowseMsg.FilteredBrowseField.backupFileName, "FILE_NAME"},
                {databrowseMsg.FilteredBrowseField.fileSize, "SIZEINKB"},
                {databrowseMsg.FilteredBrowseField.backupFileSize, "SIZEINKB"},
                {databrowseMsg.FilteredBrowseField.folder, "FOLDER"},
                {databrowseMsg.FilteredBrowseField.from, "EMAIL_FROM"},
                {databrowseMsg.FilteredBrowseField.hasAttachment, "HAS_ATTACHMENT"},
                {databrowseMsg.FilteredBrowseField.importance, "EMAIL_IMPORTANCE"},
                {databrowseMsg.FilteredBrowseField.cachingStartTime, "EXTRACTING_AT"},
                {databrowseMsg.FilteredBrowseField.isCached, "CACHE_STATUS"},
                {databrowseMsg.FilteredBrowseField.mediaDate, "GLOBAL_TICKS"},                
                {databrowseMsg.FilteredBrowseField.custodian, "CUSTODIAN_NAME"},
                {databrowseMsg.FilteredBrowseField.fileSizeInKB, "SIZEINKB"},
                {databrowseMsg.FilteredBrowseField.modificationTime, "MODIFIEDTIME"},
                {databrowseMsg.FilteredBrowseField.backupFileModificationTime, "MODIFIEDTIME"},
                {databrowseMsg.FilteredBrowseField.blockId, "CONTENTID"},
                {databrowseMsg.FilteredBrowseField.cvParentGUID, "PARENT_GUID"},
                {databrowseMsg.FilteredBrowseField.receivedTime, "EMAIL_RECEIVED_TIME"},
                {databrowseMsg.FilteredBrowseField.isStub, "CVSTUB"},
                {databrowseMsg.FilteredBrowseField.pageLevelStub, "CVSTUB"},
                {databrowseMsg.FilteredBrowseField.subject, "EMAIL_SUBJECT"},
                {databrowseMsg.FilteredBrowseField.to, "EMAIL_TO"},
                {databrowseMsg.FilteredBrowseField.turboContentId, "CV_TURBO_GUID"},
                {databrowseMsg.FilteredBrowseField.dateDeleted, "DATE_DELETED"},
                {databrowseMsg.FilteredBrowseField.backupTime, "BACKUPTIME"},
                {databrowseMsg.FilteredBrowseField.backupEndTime, "BACKUPENDTIME"}
            };

        }

        protected bool IsCloudMode
        {
            get
            {
                // Depends on currentCloudId, which is 0 until Initialize has run, so this is only
                // meaningful during or after ConvertRequest.
                return com.pelvevel.biz.common.AnalyticsEngineImpl.IsCloudMode(currentCloudId);
            }
        }

        /// <summary>
        /// The default false makes SetAppTypeFilters put appTypeFilterGroup into fileFilter. An
        /// override returning true sends it to emailFilter instead.
        /// </summary>
        protected virtual bool IsEmailType
        {
            get
            {
                return false;
            }
        }

        protected virtual bool IsFileType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// CreateOperatorConverter is virtual and is called from this constructor, so a derived
        /// override runs before the derived constructor body. An unsupported opType makes
        /// construction throw.
        /// </summary>
        public BrowseConverter(databrowseMsg.BrowseRequest browseReq)
        {
            browseRequest = browseReq;
            operationBrowseConverter = CreateOperatorConverter(browseReq);
        }

        protected virtual void Initialize()
        {
            // A missing entity yields 0 for both ids.
            int backupsetId = browseRequest.entity?.backupsetId ?? 0;
            currentSubclientId = browseRequest.entity?.subclientId ?? 0;
            if(currentSubclientId <= 0)
            {
                // A non-positive subclient id is replaced by the backupset's default subclient,
                // even when backupsetId is also 0.
                currentSubclientId = new dmClient().GetDefaultSubclient(backupsetId);
            }

            // The check comes after the default lookup, so a request with no subclient but a valid
            // backupset passes if a default was found.
            if ( backupsetId <=0 && currentSubclientId <=0 )
            {
                throw new Exception("Both backupset id and subclient id are missing in the request");
            }

            // The cloud id comes from the resolved subclient and backupset. A value of 0 or less
            // aborts the conversion, because SetCIServerInformation and IsCloudMode both depend on
            // it.
            currentCloudId = new dmFastServer().getCloudId(currentSubclientId, backupsetId);
            if(currentCloudId <=0)
            {
                throw new Exception("Cannot determine cloud id from request");
            }
        }

        /// <summary>
        /// Base class method for complete conversion of a browse request to search request
        /// </summary>
        protected void ConvertRequest()
        {
            CoreUtils.LogUtil.getLogger().DebugLvl("BrowseConverter:ConvertRequest", 4, "Converting the browse request to search request in webservice layer");
            // The request is serialized to XML only at verbose level, so normal runs skip that
            // cost.
            if (CoreUtils.LogUtil.getLogger().IsVerbose)
            {
                CoreUtils.LogUtil.getLogger().DebugLvl("BrowseConverter:ConvertRequest", 5, "Input databrowse request: [{0}] ", DM2WebLib.XMLHelper.encode(browseRequest));
            }

            // The order of the steps matters. Initialize sets the ids used by the CI server and
            // galaxy steps. SetAppTypeFilters processes queries that set currentItemType before
            // SetDataTypeFilters reads it. SetGraphFilter runs last because SetCaching walks the
            // filter lists attached by the earlier steps. Each step appends to the same groups, so
            // converting twice on one instance adds the filters again.
            Initialize();

            SetUserInformation();
            SetCIServerInformation();
            SetGalaxyFilters();
            SetCommonFilters();
            SetSearchParameters();
            SetAppTypeFilters();
            SetDataTypeFilters();
            SetGraphFilter();

            if (CoreUtils.LogUtil.getLogger().IsVerbose)
            {
                CoreUtils.LogUtil.getLogger().DebugLvl("BrowseConverter:ConvertRequest", 5, "Output CVSearchReq: [{0}]", DM2WebLib.XMLHelper.encode(searchReq));
            }
        }

        protected void SetGraphFilter()
        {
            // A graph filter is added only when the operation converter asks for the all-children
            // query.
            if ( operationBrowseConverter.BuildAllChildrenQuery )
            {
                BuildGraphFilter();
                if(operationBrowseConverter.HandleFolderPathsAsLinks)
                {
                    // Every filter in the email, file and common groups gets useCaching set to
                    // true, except filters on the LINKS field, which get false.
                    SetCaching(searchReq.advSearchGrp?.emailFilter, "LINKS");
                    SetCaching(searchReq.advSearchGrp?.fileFilter, "LINKS");
                    SetCaching(searchReq.advSearchGrp?.commonFilter, "LINKS");
                }
            }
        }

        protected void SetCaching(List<DM2ContentIndexingMsg.CVSearchGroup> group, string exceptfieldName)
        {
            // The comparison is ordinal and case-sensitive. With exceptfieldName "LINKS", a FOLDER
            // filter gets true and a LINKS filter gets false. A null group list or null filter is
            // skipped.
            group?.ForEach(g => g.filter?.filters.ForEach(f => f.useCaching = !string.Equals(f.field, exceptfieldName)));
        }

        protected void BuildGraphFilter(bool allChildren = true)
        {
            // With allChildren true the graph walks from PARENT_GUID to CONTENTID. With false the
            // direction is reversed, from CONTENTID to PARENT_GUID.
            string fromField = allChildren ? "PARENT_GUID" : "CONTENTID";
            string toField = allChildren ? "CONTENTID" : "PARENT_GUID";
            searchReq.advSearchGrp = searchReq.advSearchGrp ?? new DM2ContentIndexingMsg.CvAdvancedSearchGroup();;
            // Replaces any existing graph filter list with exactly one group.
            searchReq.advSearchGrp.graphFilter = new List<DM2ContentIndexingMsg.CVGraphSearchGroup>()
            {
                new DM2ContentIndexingMsg.CVGraphSearchGroup() 
                {
                    fromField = fromField,
                    toField = toField
                }
            };
        }

        /// <summary>
        /// Base class method to call the conversion of a browse request to search request and then call the search operation on converted search request
        /// </summary>
        protected void PrepareToPerformOperation()
        {
            // PerformOperation dereferences the operation converter, so conversion stops early if
            // an override of CreateOperatorConverter returned null.
            if (operationBrowseConverter == null)
            {
                throw new DM2WebLib.CustomException(1012, "Operation convertor is null. Cannot perform the operation");
            }

            ConvertRequest();
        }

        protected virtual BrowseConverterForOperation CreateOperatorConverter(databrowseMsg.BrowseRequest browseRequest)
        {
            // browse maps to the browse converter and search to the find converter. All three
            // erase variants share the erase converter, and any other operation type throws.
            var opType = browseRequest.opType;
            switch (opType)
            {
                case databrowseMsg.BrowseOperation.browse:
                    {
                        return new BrowseConverterForBrowse(browseRequest);
                    }
                case databrowseMsg.BrowseOperation.search:
                    {
                        return new BrowseConverterForFind(browseRequest);
                    }
                case databrowseMsg.BrowseOperation.erase:
                case databrowseMsg.BrowseOperation.erase_version:
                case databrowseMsg.BrowseOperation.rws_erase_offline_browse:
                    {
                        return new BrowseConverterForErase(browseRequest);
                    }
                default:
                    {
                        throw new DM2WebLib.CustomException(1012, 
                            $"Current operation type [{browseRequest.opType}] if not supported for new way of conversion");
                    }
            }
        }

        protected virtual BrowseConverterForOperation CreateCompareBrowseConverter()
        {
            return new BrowseConverterForCompare(browseRequest);

        }

        /// <summary>
        /// This path goes straight to ConvertRequest without PrepareToPerformOperation. The compare
        /// converter replaces the one chosen in the constructor, so site mode, CI state filters and
        /// search parameters come from the compare converter.
        /// </summary>
        public Stream PITCompareBrowse(CvEntitiesMsg.UserEntity userInfo, databrowseMsg.PITCompareBrowseRequest compareBrowseReq, int outputType)
        {
            // Validate input
            if (userInfo == null)
            {
                throw new DM2WebLib.CustomException(1006, "UserInformation is missing");
            }
            currentUserInfo = userInfo;

            //The PIT query, should not perform SetBackup
            SkipBackupTimeFilter = true;

            //This will actually set the operation converter to compare converter instead of browse converter
            //everything else would be same
            operationBrowseConverter = CreateCompareBrowseConverter();

            ConvertRequest();

            return PITCompareSearchResults(compareBrowseReq.timeRange1, compareBrowseReq.timeRange2, outputType);
        }

        protected Stream PITCompareSearchResults(CvEntitiesMsg.CVTimeRange timeRange1, CvEntitiesMsg.CVTimeRange timeRange2, int outputType)
        {
            // Both time ranges travel with the fully converted searchReq, and the compare search
            // uses them instead of a single backup time.
            var pitCompSearchReq = new DM2ContentIndexingMsg.PITCompareSearchReq()
            {
                timeRange1 = timeRange1,
                timeRange2 = timeRange2,
                searchReq = searchReq
            };

            return BrowseConverterHelper.PITCompareSearch(pitCompSearchReq, outputType);
        }

        /// <summary>
        /// Runs the conversion without performing any operation. The returned object is the
        /// converter's own searchReq, not a copy.
        /// </summary>
        public DM2ContentIndexingMsg.CVSearchReq GetSearchReq(CvEntitiesMsg.UserEntity userInfo)
        {
            // Validate input
            if (userInfo == null)
            {
                throw new DM2WebLib.CustomException(1006, "UserInformation is missing");
            }
            currentUserInfo = userInfo;

            ConvertRequest();

            return searchReq;
        }

        /// <summary>
        /// Converts the request, then delegates execution of the converted request to the operation
        /// converter chosen in the constructor.
        /// </summary>
        public databrowseMsg.BrowseResponseList PerformOperation(CvEntitiesMsg.UserEntity userInfo)
        {
            // Validate input
            if (userInfo == null)
            {
                throw new DM2WebLib.CustomException(1006, "UserInformation is missing");
            }
            currentUserInfo = userInfo;

            PrepareToPerformOperation();

            return operationBrowseConverter.PerformOperation(searchReq);
        }

        protected virtual void SetUserInformation()
        {
            this.searchReq.userInformation = new DM2ContentIndexingMsg.UserInfo()
            {
                userGuid = currentUserInfo.userGUID
            };

            // A user name without a backslash counts as a local logon. For example, "admin" gives
            // true and "DOMAIN\\admin" gives false. A null user name compares null with -1 and
            // gives false.
            bool isUserLocalLogon = currentUserInfo.userName?.IndexOf("\\") == -1;

            // The operation converter decides the site mode. NO_ACCESS aborts the conversion
            // before any filters are built.
            searchReq.mode = operationBrowseConverter.GetSiteMode(currentUserInfo.userId, isUserLocalLogon); 

            if (searchReq.mode == DM2ContentIndexingMsg.SiteMode.NO_ACCESS)
            {
                throw new DM2WebLib.CustomException(3, "User doesnt have necessary (browse or enduser ) rights on the client");
            }
        }

        protected virtual void SetCIServerInformation()
        {
            // Replaces the server list with exactly one entry for the cloud resolved in
            // Initialize.
            searchReq.listOfCIServer = new List<DM2ContentIndexingMsg.CIServer>();

            searchReq.listOfCIServer.Add(new DM2ContentIndexingMsg.CIServer()
            {
                cloudID = currentCloudId
            });
        }

        protected virtual void SetCommonFilters()
        {
            operationBrowseConverter.SetCIStateFilters(commonFilterGroup);
            // The null-conditional chain makes the comparison false when any link is missing, so
            // no JOBID filter is added. For example, jobId 42 adds JOBID ["42"], ANDed into the
            // common group.
            if(browseRequest?.advOptions?.advConfig?.browseAdvancedConfigBrowseByJob?.jobId > 0)
            {
                var fieldName = "JOBID";
                var fieldValue = new List<string> { browseRequest.advOptions.advConfig.browseAdvancedConfigBrowseByJob.jobId.ToString() };
                var jobFilter = BrowseConverterUtils.CreateFieldValue(fieldName, fieldValue, DM2ContentIndexingMsg.IRBooleanOperator.OP_AND, 0);
                BrowseConverterUtils.AddFilter(commonFilterGroup, jobFilter, DM2ContentIndexingMsg.IRBooleanOperator.OP_AND);
            }

            searchReq.advSearchGrp = searchReq.advSearchGrp ?? new DM2ContentIndexingMsg.CvAdvancedSearchGroup();
            // Replaces any earlier common filter list with this single group.
            searchReq.advSearchGrp.commonFilter = new List<DM2ContentIndexingMsg.CVSearchGroup>() { commonFilterGroup };
        }

        protected virtual void SetDataTypeFilters()
        {
            List<string> dataTypeValues = new List<string> ();
            // A value not handled below leaves dataTypeValues empty, yet a DATA_TYPE filter is
            // still added with no values.
            switch (currentItemType)
            {
                case databrowseMsg.itemType.both:
                case databrowseMsg.itemType.file:
                    {
                        // GetFileDataTypes returns a new list on each call, so adding to it here
                        // changes no shared data. With the default, both gives ["1","2","3","4"]
                        // and file gives ["1","2","3"].
                        dataTypeValues = GetFileDataTypes();
                        if(currentItemType == databrowseMsg.itemType.both)
                        {
                            dataTypeValues.Add("4");
                        }
                        break;
                    }
                case databrowseMsg.itemType.directory:
                    {
                        dataTypeValues.Add("4");
                        break;
                    }
                case databrowseMsg.itemType.email:
                    {
                        dataTypeValues.Add("5");
                        break;
                    }
                case databrowseMsg.itemType.SharePointObject:
                    {
                        // Produces the strings "1" through "8".
                        dataTypeValues = Enumerable.Range(1, 8).Select(x => x.ToString()).ToList();
                        break;
                    }
            }

            // The data type values are ORed with each other and the whole filter is ANDed into
            // appTypeFilterGroup.
            AddAppTypeFilter("DATA_TYPE", dataTypeValues, DM2ContentIndexingMsg.IRBooleanOperator.OP_OR, 0);
        }
        /// <summary>
        /// Override point for the data type values that file and both item types start from.
        /// </summary>
        protected virtual List<string> GetFileDataTypes()
        {
            return new List<string>()
            {
                "1",
                "2",
                "3"
            };
        }
        protected virtual void SetSearchParameters()
        {
            operationBrowseConverter.SetSearchParameters(searchReq);
        }

        protected virtual void SetGalaxyFilters()
        {
            // The galaxy group is only added when the request names an entity. It uses the
            // subclient id resolved in Initialize.
            if(browseRequest.entity != null)
            {
                searchReq.advSearchGrp = searchReq.advSearchGrp ?? new DM2ContentIndexingMsg.CvAdvancedSearchGroup(); 
                searchReq.advSearchGrp.galaxyFilter = searchReq.advSearchGrp.galaxyFilter ?? new List<DM2ContentIndexingMsg.CVGalaxySecurityGroup>();
                // Appends to the galaxy list rather than replacing it.
                searchReq.advSearchGrp.galaxyFilter.Add(new DM2ContentIndexingMsg.CVGalaxySecurityGroup()
                {
                    appIdList = new List<int>() { currentSubclientId }
                });
            }
        }

        protected virtual void SetAppTypeFilters()
        {
            // Including aged data disables the default visibility query through a search
            // parameter. Otherwise an explicit IS_VISIBLE=true filter restricts results.
            if (browseRequest?.options?.includeAgedData == true)
            {
                BrowseConverterUtils.AddSearchParameter(searchReq, BrowseConverterSearchParams.DEFAULT_VISIBLE_QUERY, "false");
            }
            else
            {
                AddAppTypeFilter("IS_VISIBLE", "true", DM2ContentIndexingMsg.IRBooleanOperator.OP_AND);
            }

            browseRequest?.queries?.ForEach(query =>
                                            {
                                                // DATA_TYPE queries set item type, paging, sorting
                                                // and where-clause filters. AGGREGATE queries go to
                                                // a hook that does nothing by default.
                                                if (query.type == databrowseMsg.QueryType.DATA_TYPE)
                                                {
                                                    ProcessDataTypeQuery(query);
                                                }
                                                else if (query.type == databrowseMsg.QueryType.AGGREGATE)
                                                {
                                                    ProcessAggregateQuery(query);
                                                }
                                                // When several queries carry facet requests, the
                                                // last one processed replaces the earlier ones.
                                                if (query.isFacet == 1 && query.facetRequests?.facetRequest?.Count > 0)
                                                {
                                                    searchReq.facetRequests = query.facetRequests;
                                                }
                                            });
            searchReq.advSearchGrp = searchReq.advSearchGrp ?? new DM2ContentIndexingMsg.CvAdvancedSearchGroup();
            // Reassigned on every call, so only the chosen list holds the group.
            if (IsEmailType)
            {
                searchReq.advSearchGrp.emailFilter = new List<DM2ContentIndexingMsg.CVSearchGroup>() { appTypeFilterGroup };
            }
            else
            {
                searchReq.advSearchGrp.fileFilter = new List<DM2ContentIndexingMsg.CVSearchGroup>() { appTypeFilterGroup };
            }
        }

        /// <summary>
        /// Empty hook. Subclasses may add aggregate handling.
        /// </summary>
        protected virtual void ProcessAggregateQuery(databrowseMsg.Query query)
        { }

        protected virtual void ProcessDataTypeQuery(databrowseMsg.Query query)
        {
            // With several DATA_TYPE queries the last one decides the item type, while filters
            // from every query still accumulate.
            currentItemType = query.fileOrFolder;

            // Paging and sorting are applied only if the operation converter allows them.
            if (operationBrowseConverter.AllowPagination)
            {
                SetPagingParameter(query.dataParam);
            }

            if (operationBrowseConverter.AllowSorting)
            {
                SetSortingParameter(query.dataParam);
            }

            SetFilterCriteria(query.whereClause);
        }

        protected void SetPagingParameter(databrowseMsg.DataParam dataParam)
        {
            searchReq.searchProcessingInfo = searchReq.searchProcessingInfo ?? new DM2ContentIndexingMsg.SearchProcessingInfo();
            // A missing paging block falls back to the default page size and offset. A later call
            // overwrites earlier values.
            searchReq.searchProcessingInfo.pageSize = dataParam?.paging?.pageSize ?? BrowseConverterConstants.DEFAULT_PAGE_SIZE;
            searchReq.searchProcessingInfo.resultOffset = dataParam?.paging?.skipNode ?? BrowseConverterConstants.DEFAULT_RESULT_OFFSET;
        }

        protected void SetSortingParameter(databrowseMsg.DataParam dataParam)
        {
            if(dataParam?.issortParamSet == true)
            {
                // Any value other than true for ascending sorts descending, and every sortBy field
                // shares that one direction, added in list order.
                var sortOrder = dataParam?.sortParam.ascending == true ? DM2ContentIndexingMsg.SortDir.ASC : DM2ContentIndexingMsg.SortDir.DESC;
                dataParam?.sortParam?.sortBy?.ForEach(sortField => BrowseConverterUtils.AddSortParameter(searchReq, GetSortBy(sortField), sortOrder));
            }
        }

        /// <summary>
        /// Lookup order is sortFieldMapping, then the private and shared search-field tables. A
        /// field found in none of them sorts by MODIFIEDTIME and the fallback is logged.
        /// </summary>
        private string GetSortBy(databrowseMsg.FilteredBrowseField browseField)
        {
            string fieldName = null;
            if (sortFieldMapping?.ContainsKey(browseField) == true)
            {
                fieldName = sortFieldMapping[browseField];
            }
            else
            {
                fieldName = GetSearchFieldName(browseField);
            }

            if(string.IsNullOrWhiteSpace(fieldName))
            {
                CoreUtils.LogUtil.getLogger().DebugLvl("browseConverter:GetSortBy", 1, "SortField cannot be found for browseField [" + browseField.ToString() + "]. So using ModifiedTime for sorting");
                fieldName = "MODIFIEDTIME";
            }

            return fieldName;
        }

        protected virtual void SetFilterCriteria(List<databrowseMsg.Criteria> whereClauses)
        {
            // A null or empty where clause adds no filters.
            if (whereClauses?.Count > 0)
            {
                whereClauses.ForEach(criteria => ProcessWhereClause(criteria));
            }
        }

        protected virtual void ProcessWhereClause(databrowseMsg.Criteria criteria)
        {
            // Clauses with no values are skipped entirely. The keyword, size/time, stub and source
            // cases below read only the first value.
            if (criteria?.criteria.values?.Count > 0)
            {
                switch (criteria.criteria.field)
                {
                    case databrowseMsg.FilteredBrowseField.searchString:
                    case databrowseMsg.FilteredBrowseField.contentSearchString:
                    case databrowseMsg.FilteredBrowseField.sharePoint_libraryId:
                        {
                                // AddKeyword replaces any earlier keyword, so the last such clause
                                // wins.
                                AddKeyword(criteria.criteria.values[0]);
                                break;
                        }
                    case databrowseMsg.FilteredBrowseField.fileSize:
                    case databrowseMsg.FilteredBrowseField.fileSizeInKB:
                    case databrowseMsg.FilteredBrowseField.receivedTime:
                    case databrowseMsg.FilteredBrowseField.cachingStartTime:
                        {
                                // Convert a size in KB to bytes before passing it to PdumpSrv; a time value is passed as it is.
                                List<string> fieldValue = new List<string>();
                                bool isTime = criteria.criteria.field == databrowseMsg.FilteredBrowseField.receivedTime || criteria.criteria.field == databrowseMsg.FilteredBrowseField.cachingStartTime;
                                // For example, fileSize "10" becomes "10240", while receivedTime
                                // "500" stays "500".
                                string fileSizeInBytes = (Convert.ToInt64(criteria.criteria.values[0]) * (isTime ? 1 : 1024)).ToString();
                                // Greater-than operators give a range [value, null] with an open
                                // upper end. Every other operator gives [0, value], so 10 KB
                                // less-than becomes ["0","10240"].
                                if (criteria.criteria.dataOperator == databrowseMsg.DataOperator.greatertThan ||
                                    criteria.criteria.dataOperator == databrowseMsg.DataOperator.greateThanEqualTo)
                                {
                                    fieldValue.Add(fileSizeInBytes);
                                    fieldValue.Add(null);
                                }
                                else
                                {
                                    fieldValue.Add("0");
                                    fieldValue.Add(fileSizeInBytes);
                                }
                                AddAppTypeFilter(criteria.criteria.field, fieldValue);
                                break;
                            }
                    case databrowseMsg.FilteredBrowseField.pageLevelStub:
                    case databrowseMsg.FilteredBrowseField.isStub:
                            {
                                // Only the exact, case-sensitive string "stub" maps to "1". Any
                                // other value maps to "0".
                                var value = criteria.criteria.values[0] == "stub" ? "1" : "0";
                                AddAppTypeFilter(criteria.criteria.field, value);
                                break;
                            }
                    case databrowseMsg.FilteredBrowseField.source:
                    case databrowseMsg.FilteredBrowseField.browseSourceLiteral:
                            {
                                // The value is passed as the LANGUAGE search parameter instead of
                                // becoming a field filter.
                                BrowseConverterUtils.AddSearchParameter(searchReq, "LANGUAGE", criteria.criteria.values[0]);
                                break;
                            }
                    default:
                            {
                                // All other fields go through the generic mapping. Unmapped fields
                                // are logged and dropped.
                                AddAppTypeFilter(criteria.criteria);
                                break;
                            }
                }
            }
        }

        protected void AddAppTypeFilter(databrowseMsg.FilteredBrowseCriteriaValue criteria)
        {
            string fieldName = GetSearchFieldName(criteria.field);
            if (!string.IsNullOrEmpty(fieldName))
            {
                // notIn becomes OP_NOT. Every other operator ORs the values together, and the
                // resulting filter is ANDed into the group.
                DM2ContentIndexingMsg.IRBooleanOperator irOp = criteria.dataOperator == databrowseMsg.DataOperator.notIn ? DM2ContentIndexingMsg.IRBooleanOperator.OP_NOT : DM2ContentIndexingMsg.IRBooleanOperator.OP_OR;
                var fieldValue = BrowseConverterUtils.CreateFieldValue(fieldName, criteria.values, irOp);
                BrowseConverterUtils.AddFilter(appTypeFilterGroup, fieldValue, DM2ContentIndexingMsg.IRBooleanOperator.OP_AND);
            }
            else
            {
                CoreUtils.LogUtil.getLogger().DebugLvl("BrowseConverter:AddAppTypeFilter", 2,
                string.Format("Cannot find mapping for field {0} .. Ignoring it in searchreq", criteria.field));
            }
        }

        /// <summary>
        /// The string overloads use the field name as given, without table lookup. Their operator
        /// defaults to OP_AND.
        /// </summary>
        protected void AddAppTypeFilter(string field, string value, DM2ContentIndexingMsg.IRBooleanOperator queryOp = DM2ContentIndexingMsg.IRBooleanOperator.OP_AND)
        {
            AddAppTypeFilter(field, new List<string> { value }, queryOp);
        }

        protected void AddAppTypeFilter(string field, List<string> values, DM2ContentIndexingMsg.IRBooleanOperator queryOp = DM2ContentIndexingMsg.IRBooleanOperator.OP_AND, int groupType = 0)
        {
            DM2ContentIndexingMsg.FieldValue fieldValue = BrowseConverterUtils.CreateFieldValue(field, values, queryOp, groupType);
            BrowseConverterUtils.AddFilter(appTypeFilterGroup, fieldValue, DM2ContentIndexingMsg.IRBooleanOperator.OP_AND);
        }

        /// <summary>
        /// The enum overloads translate the field through GetSearchFieldName. A field without a
        /// mapping is logged at level 2 and not added.
        /// </summary>
        protected void AddAppTypeFilter(databrowseMsg.FilteredBrowseField field, List<string> values, DM2ContentIndexingMsg.IRBooleanOperator queryOp = DM2ContentIndexingMsg.IRBooleanOperator.OP_AND)
        {
            string fieldName = GetSearchFieldName(field);
            if (!string.IsNullOrEmpty(fieldName))
            {
                DM2ContentIndexingMsg.FieldValue fieldValue = BrowseConverterUtils.CreateFieldValue(fieldName, values, queryOp);
                BrowseConverterUtils.AddFilter(appTypeFilterGroup, fieldValue, DM2ContentIndexingMsg.IRBooleanOperator.OP_AND);
            }
            else
            {
                CoreUtils.LogUtil.getLogger().DebugLvl("BrowseConverter:AddAppTypeFilter", 2,
                string.Format("Cannot find mapping for field {0} .. Ignoring it in searchreq", field));
            }
        }

        protected void AddAppTypeFilter(databrowseMsg.FilteredBrowseField field, string value, DM2ContentIndexingMsg.IRBooleanOperator queryOp = DM2ContentIndexingMsg.IRBooleanOperator.OP_AND)
        {
            AddAppTypeFilter(field, new List<string> { value } , queryOp);
        }

        /// <summary>
        /// The private table wins over the shared one. Null is returned when neither table has the
        /// field, and callers treat that as unmapped.
        /// </summary>
        private string GetSearchFieldName(databrowseMsg.FilteredBrowseField browseField)
        {
            string fieldName = null;
            if (privateBrowseToSearchField.ContainsKey(browseField))
            {
                fieldName = privateBrowseToSearchField[browseField];
            }
            else if (browseToSearchField.ContainsKey(browseField))
            {
                fieldName = browseToSearchField[browseField];
            }

            return fieldName;
        }

        /// <summary>
        /// Creates the advanced search group if no earlier step did, and replaces any previous
        /// keyword object.
        /// </summary>
        private void AddKeyword(string keyword)
        {
            searchReq.advSearchGrp = searchReq.advSearchGrp ?? new DM2ContentIndexingMsg.CvAdvancedSearchGroup();
            searchReq.advSearchGrp.cvSearchKeyword = new DM2ContentIndexingMsg.CVSearchKeyword()
            {
                keyword = keyword
            };
        }
    }
}
