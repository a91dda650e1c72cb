/*
 * Translates between browse requests and responses and the search, index-operation and filter
 * objects used to serve them. On the request side, helpers pull filter values out of a browse
 * request and append sort parameters, query parameters and filters to a search request, creating
 * each missing container on first use. On the response side, a search or index-operation response
 * is wrapped in a list holding one browse response, with numeric error codes mapped through a
 * fixed lookup table. IsUserMailbox asks the database client for the mailbox type of the request's
 * subclient.
 */
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using databrowseMsg;
using IdaMsg;

namespace CVWebService
{
    public static class BrowseConverterUtils
    {
        /// <summary>
        /// Yields null, not an empty sequence, when the request has no queries. Otherwise it
        /// flattens the values of every criterion whose field matches, across all filtered queries,
        /// skipping null where-clauses, criteria and value lists.
        /// </summary>
        public static IEnumerable<string> GetFilterValues(this BrowseRequest req, FilteredBrowseField field)
            => req.queries?.Where(q => q.type == QueryType.filtered)
                    .SelectMany(w => w.whereClause ?? Enumerable.Empty<Criteria>())
                    .Where(c => c?.criteria?.field == field)
                    .SelectMany(t => t?.criteria?.values ?? Enumerable.Empty<string>());

        /// <summary>
        /// Appends rather than replaces, so repeated calls build several sort entries in call
        /// order.
        /// </summary>
        public static void AddSortParameter(CVSearchReq searchReq, string sortField, SortDir sortOrder)
        {
            searchReq.searchProcessingInfo = searchReq.searchProcessingInfo ?? new SearchProcessingInfo();
            searchReq.searchProcessingInfo.sortParams = searchReq.searchProcessingInfo.sortParams ?? new List<PagingConfig>();
            searchReq.searchProcessingInfo.sortParams.Add(new PagingConfig
            {
                sortField = sortField,
                sortDirection = sortOrder
            });
        }

        /// <summary>
        /// Each call adds a new entry even if the same parameter name is already present.
        /// </summary>
        public static void AddSearchParameter(CVSearchReq searchReq, string parameter, string value)
        {
            searchReq.searchProcessingInfo = searchReq.searchProcessingInfo ?? new SearchProcessingInfo();
            searchReq.searchProcessingInfo.queryParams =
                (searchReq.searchProcessingInfo.queryParams ?? new List<SearchParameters>());
            searchReq.searchProcessingInfo.queryParams.Add(
                new SearchParameters
                {
                    param = parameter,
                    value = value
                }
            );
        }

        /// <summary>
        /// The operator argument is stored as intraFieldOp, and the values list is assigned by
        /// reference, so later changes to it show in the FieldValue.
        /// </summary>
        public static FieldValue CreateFieldValue(string fieldName, List<string> values, IRBooleanOperator interFieldOp, int groupType = 0)
            => new FieldValue
            {
                field = fieldName,
                groupType = groupType,
                fieldValues = new Value
                {
                    values = values
                },
                intraFieldOp = interFieldOp
            };

        /// <summary>
        /// filterOp is used only when the group has no filter yet; an existing filter keeps its own
        /// interFilterOP.
        /// </summary>
        public static void AddFilter(CVSearchGroup group, FieldValue fieldValue, IRBooleanOperator filterOp = IRBooleanOperator.op_AND)
        {
            group.filter = group.filter ?? new CVSearchFilter
            {
                interFilterOP = filterOp
            };
            group.filter.filters = group.filter.filters ?? new List<FieldValue>();
            group.filter.filters.Add(fieldValue);
        }

        /// <summary>
        /// Missing options count as false; the same holds for ShowOnlyDeletedItems.
        /// </summary>
        public static bool ShowDeletedItems(BrowseRequest browseRequest)
            => browseRequest.options?.showDeletedFiles ?? false;

        public static bool ShowOnlyDeletedItems(BrowseRequest browseRequest)
            => browseRequest.options?.showOnlyDeleted ?? false;

        /// <summary>
        /// Always builds exactly one BrowseResponse. A null response gives zero hits and null
        /// messages. transactionId is the first job id, or 0 when jobIds is null or empty.
        /// </summary>
        public static BrowseResponseList ConvertResp(CVIndexOperationResp opResp)
            => new BrowseResponseList
            {
                browseResponses = new List<BrowseResponse>
                {
                    new BrowseResponse
                    {
                        browseResult = new BrowseResult
                        {
                            totalItemsFound = opResp?.processingInfo?.totalHits ?? 0
                        },
                        messages = ConvertErrorList(opResp?.errList),
                        transactionId = opResp?.jobIds?.Count > 0 ? opResp.jobIds[0] : 0
                    }
                }
            };

        /// <summary>
        /// Returns null, not an empty list, when the input is null or empty; otherwise each error
        /// is converted in its original order.
        /// </summary>
        public static List<BrowseError> ConvertErrorList(List<Error> searchRespErrors)
        {
            List<BrowseError> errors = null;
            if (searchRespErrors?.Count > 0)
            {
                errors = new List<BrowseError>();
                searchRespErrors.ForEach(
                    error =>
                    {
                        errors.Add(
                            new BrowseError
                            {
                                errorCode = ConvertErrorCode(error.errorCode),
                                errorMessage = error.errLogMessage
                            }
                        );
                    }
                );
            }

            return errors;
        }

        /// <summary>
        /// Two search codes, 10359 and 3013, both map to indexaccessdenied.
        /// </summary>
        private static Dictionary<int, BrowseErrorCode> errorCodes
            = new Dictionary<int, BrowseErrorCode>
            {
                {1003, BrowseErrorCode.generalError},
                {3011, BrowseErrorCode.indexnotexist},
                {3014, BrowseErrorCode.indexnotsearchable},
                {3001, BrowseErrorCode.invalidquerygroup},
                {10359, BrowseErrorCode.indexaccessdenied},
                {3013, BrowseErrorCode.indexaccessdenied}
            };

        /// <summary>
        /// Unlisted positive codes fall back to generalError, and zero or negative ones to none.
        /// For example, 3011 gives indexnotexist, 5000 gives generalError and 0 gives none.
        /// </summary>
        public static BrowseErrorCode ConvertErrorCode(int searchErrorCode)
        {
            BrowseErrorCode ret = searchErrorCode > 0 ? BrowseErrorCode.generalError : BrowseErrorCode.none;
            if (errorCodes.ContainsKey(searchErrorCode))
            {
                ret = errorCodes[searchErrorCode];
            }

            return ret;
        }

        /// <summary>
        /// Same shape as the index-operation overload, but without a transactionId.
        /// </summary>
        public static BrowseResponseList ConvertResp(CVSearchResp searchResp)
        {
            return new BrowseResponseList
            {
                browseResponses = new List<BrowseResponse>
                {
                    new BrowseResponse
                    {
                        browseResult = new BrowseResult
                        {
                            totalItemsFound = searchResp?.proccessingInfo?.totalHits ?? 0
                        },
                        messages = ConvertErrorList(searchResp?.errList)
                    }
                }
            };
        }

        /// <summary>
        /// A missing or non-positive subclient id is replaced by the default subclient of the
        /// backupset, whose id is 0 when the entity is missing. The result is true only for
        /// INDIVIDUAL_MAILBOX, so a null type gives false.
        /// </summary>
        public static bool IsUserMailbox(BrowseRequest browseRequest)
        {
            bool userMailbox = false;
            int backupsetId = browseRequest.entity?.backupsetId??0;
            int subclientId = (browseRequest.entity?.subclientId ?? 0);
            if (subclientId <= 0)
            {
                subclientId = new DM2WebDB.dmClient().GetDefaultSubclient(backupsetId);
            }
            MailboxType? mbt = new DM2WebDB.dmClient().GetVirtualExchangeMailBoxType(subclientId);

            if (mbt != null && mbt == MailboxType.INDIVIDUAL_MAILBOX)                     
            { 
                userMailbox = true;
            }
            return userMailbox;
        }
   }
}
