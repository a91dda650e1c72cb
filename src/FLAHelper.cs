/*
 * Builds analytics client-group results for a user and merges results gathered from several
 * commcells. getAnalyticsDetails loads the user's groups through dmSecurity and turns empty or
 * null outcomes into error codes. It then calls getDataAnalyticsSizeForClients, which fills client
 * and group sizes from a per-user cached dictionary or from a stats search built by
 * GetSearchRequestForDataAnalyticsClientSize and run by submitSearch. GetAnalyticsGroupMultiCS and
 * GetFLAAggregatedData each start two tasks sharing a BlockingCollection: one task calls the
 * remote commcells in parallel over HTTP and queues the decoded replies, and the other merges them
 * as they arrive, with the caller waiting on both. For search replies, the Build*Dict methods
 * index the first reply, Aggregate folds each later reply into those indexes, and
 * RebuildSearchRequest writes the merged stats back into the reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using com.pelvevel.biz.search;
using com.pelvevel.biz.sea;
using GALLANIX.WebServer.Services;
using databrowseMsg;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using static DM2WebLib.HttpUtil;
using XmlManagedMsg;
using SiteMode = DM2ContentIndexingMsg.SiteMode;
using UserInfo = DM2ContentIndexingMsg.UserInfo;
using CVSearchReq = DM2ContentIndexingMsg.CVSearchReq;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Helper derived from CVWebHandlerBase that declares no fields of its own. Each method works
    /// only on its arguments, its locals and entries shared through CacheImpl, so calls do not
    /// depend on one another except through those cache entries.
    /// </summary>
    public class FLAHelper : CVWebHandlerBase
    {
        /// <summary>
        /// Returns an AnalyticsGroupResp for the user guid and reports problems through its err
        /// member with a numeric code, without throwing. clientId and clientGrpId default to the
        /// string "0" and are passed unchanged to getGroupForAnalytics.
        /// </summary>
        internal DM2ContentIndexingDataContract.AnalyticsGroupResp getAnalyticsDetails(string userguid, int siteMode, 
                                                        int analyticsReqType, string clientId = "0", string clientGrpId = "0")
        {
            string logMsg = string.Empty;
            logMsg = string.Format("Input: userGuid [{0}], siteMode [{1}], analyticsReqType [{2}], clientId [{3}] , clientGrpId[{4}]", userguid, siteMode, analyticsReqType,clientId,clientGrpId);
            Logger.Write(Severity.Debug, logMsg, "getAnalyticsDetails");
            // Created before the try block so that the catch at the end has an object to set err
            // on if an exception occurs before getGroupForAnalytics returns.
            DM2ContentIndexingDataContract.AnalyticsGroupResp respMsg = new DM2ContentIndexingDataContract.AnalyticsGroupResp();

            try
            {
                // The lookup passes an empty first argument and only the guid. When no user info
                // comes back, the method returns at once with code 10202 and never asks for groups
                // or sizes.
                UserInfo userInfo = _Login.GetUserInfoObject(string.Empty, userguid);
                if (userInfo == null)
                {
                    logMsg = string.Format("User information could not be retrieved for userguid [{0}]", userguid);
                    Logger.Write(Severity.Error, logMsg, "getAnalyticsDetails");
                    respMsg.err = new DM2ContentIndexingDataContract.Error();
                    respMsg.err.errorCode = 10202;
                    respMsg.err.errLogMessage = "User information could not be retrieved";
                    return respMsg;
                }

                // Replaces the placeholder response with the backend result. That result may be
                // null, and the else branch below handles that case.
                respMsg = new dmSecurity().getGroupForAnalytics(userguid, siteMode, analyticsReqType,clientId,clientGrpId);

                if (respMsg != null)
                {
                    // An empty or null group list becomes an error only when the backend reported
                    // no error of its own. An existing nonzero errorCode is returned as it came
                    // back.
                    if (respMsg.analyticsGroups == null || respMsg.analyticsGroups.Count == 0)
                    {
                        if (respMsg.err == null || respMsg.err.errorCode == 0)
                        {
                            respMsg.err = new DM2ContentIndexingDataContract.Error();
                            // analyticsReqType chooses the code and message. Type 2 gives 10209,
                            // type 0 gives 3013, and any other value gives 10201. For example,
                            // type 1 with no groups and no backend error returns code 10201.
                            if (analyticsReqType == 2)
                            {
                                respMsg.err.errLogMessage = "No Email Server found.";
                                respMsg.err.errorCode = 10209;

                            }
                            else if (analyticsReqType == 0)
                            {
                                respMsg.err.errLogMessage = "No client is associated for the specified user";
                                respMsg.err.errorCode = 3013;
                            }
                            else
                            {
                                respMsg.err.errorCode = 10201;
                                respMsg.err.errLogMessage = "No client group are associated for the specified user";
                            }

                            logMsg = string.Format("No client group are associated for the userName={0} ", userInfo.userName);
                            Logger.Write(Severity.Debug, logMsg, "getAnalyticsDetails");
                        }
                    }

                }
                else
                {
                    // A null result from getGroupForAnalytics is swapped for a new response
                    // carrying code 10203. The size step and the caller therefore receive an
                    // object instead of null.
                    respMsg = new DM2ContentIndexingDataContract.AnalyticsGroupResp();
                    respMsg.err = new DM2ContentIndexingDataContract.Error();
                    respMsg.err.errorCode = 10203;
                    respMsg.err.errLogMessage = "Empty response is returned for client groups";

                    logMsg = string.Format("Empty response is returned for client groups for userName={0} ", userInfo.userName);
                    Logger.Write(Severity.Debug, logMsg, "getAnalyticsDetails");
                }

                // Called for every outcome, including error responses.
                // getDataAnalyticsSizeForClients does nothing unless groups exist and no nonzero
                // error code is set, so error responses pass through unchanged.
                getDataAnalyticsSizeForClients(respMsg,analyticsReqType,siteMode, userguid);


            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged and reported as code 10211. It is
                // set on whatever object respMsg holds at that point, which may already contain
                // groups.
                Logger.Write(Severity.Error, ex, "getAnalyticsDetails");
                respMsg.err = new DM2ContentIndexingDataContract.Error();
                respMsg.err.errorCode = 10211;
                respMsg.err.errLogMessage = "Client groups could not be retrieved";
            }
            return respMsg;
        }


        /// <summary>
        /// Sets sizeInBytes on each client in place and adds it to the client's group total. Sizes
        /// come from a dictionary of client id to size that is read from the cache or filled by a
        /// stats search. Returns nothing; a failure is logged and leaves any sizes already set.
        /// </summary>
        private void getDataAnalyticsSizeForClients(DM2ContentIndexingDataContract.AnalyticsGroupResp respMsg, 
                                                    Int32 analyticsReqType, int siteMode, string userguid )
        {
            


            if (respMsg != null)
            {

                // Uses the same key format as submitSearch, so a dictionary that submitSearch
                // caches for this user guid is the one read back here.
                string cacheKey = string.Format("FLA_CLIENT_STATS_{0}_{1}", userguid, 1);

                // Local dictionary keyed by client id as a string. It is used when the cache has
                // no entry, and submitSearch fills it in place.
                Dictionary<string, Int64> statsDict = new Dictionary<string, long>();

                if (respMsg.analyticsGroups != null && respMsg.analyticsGroups.Count > 0)
                {
                    if (respMsg.err == null || respMsg.err.errorCode == 0)
                    {
                        // Only request types 0 and 1 get sizes. Any other type, for example 2,
                        // leaves every group untouched.
                        if (analyticsReqType == 0 || analyticsReqType == 1)
                        {
                            List<AnalyticsGroup> analyticsGroups = respMsg.analyticsGroups;
                            List<AnalyticsGroup> analyticsGroupsExcluded = new List<AnalyticsGroup>();

                            try
                            {
                                // Type 0 searches for all clients before the cache is read. A
                                // successful search therefore refreshes the cached dictionary that
                                // the next line picks up.
                                if (analyticsReqType == 0)
                                {
                                    submitSearch(analyticsGroups, siteMode, userguid, statsDict);
                                }

                                // A cache hit replaces the local dictionary; on a miss the local
                                // one is kept, possibly already filled by the type 0 search. The
                                // cache is read once to test for an entry and again to cast it.
                                statsDict = CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.CLIENT_DATA_SIZE) != null ? (Dictionary<string, Int64>)CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.CLIENT_DATA_SIZE) : statsDict;

                                // Type 1 reuses cached sizes and searches only for groups that
                                // have at least one client missing from the dictionary.
                                if (analyticsReqType == 1)
                                {
                                    foreach (AnalyticsGroup analyticsGroup in analyticsGroups)
                                    {
                                        // A group is added once for each of its clients that lacks
                                        // a size, so the same group can appear in the exclusion
                                        // list more than once.
                                        analyticsGroup.analyticsClients.ForEach(delegate (AnalyticsClient analyticsClient)
                                        {
                                            string clientId = analyticsClient.clientId.ToString();
                                            if (!statsDict.ContainsKey(clientId))
                                            {
                                                analyticsGroupsExcluded.Add(analyticsGroup);
                                            }
                                        });
                                    }


                                    if (analyticsGroupsExcluded.Count > 0)
                                    {
                                        // submitSearch adds new ids into this same statsDict
                                        // instance, so the assignment loop below sees them without
                                        // another cache read.
                                        submitSearch(analyticsGroupsExcluded, siteMode, userguid, statsDict);
                                    }
                                }

                                // Group totals grow with +=, so any size already on a group is
                                // added to rather than replaced. For example, a group holding
                                // clients 5 and 7 with sizes 100 and 250 gains 350. Clients absent
                                // from the dictionary keep their current size.
                                if (statsDict != null && statsDict.Count > 0)
                                {
                                    analyticsGroups.ForEach(delegate (AnalyticsGroup analyticsGroup)
                                    {
                                        analyticsGroup.analyticsClients.ForEach(delegate (AnalyticsClient analyticsClient)
                                        {
                                            string clientId = analyticsClient.clientId.ToString();
                                            if (statsDict.ContainsKey(clientId))
                                            {
                                                analyticsClient.sizeInBytes = statsDict[clientId];
                                                analyticsGroup.sizeInBytes += analyticsClient.sizeInBytes;
                                            }
                                        });
                                    });
                                }

                            }
                            catch (Exception ex)
                            {
                                // Failures are only logged here; no error code is added to
                                // respMsg, which keeps any sizes set before the exception.
                                Logger.Write(Severity.Error, ex, "getDataAnalyticsSizeForClients");
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the client-size stats search and adds each returned client id and sum to statsDict.
        /// An id already present keeps its existing value. The whole dictionary is then cached
        /// under the per-user key.
        /// </summary>
        private void submitSearch(List<AnalyticsGroup> analyticsGroups, int siteMode, string userguid, Dictionary<string, Int64> statsDict)
        {
            
            // Search request to get client data size from index server
            CVSearchReq cvSearchReq = GetSearchRequestForDataAnalyticsClientSize( analyticsGroups,  siteMode,  userguid);

            // Must match the key read in getDataAnalyticsSizeForClients, or the cached sizes would
            // never be found there.
            string cacheKey = string.Format("FLA_CLIENT_STATS_{0}_{1}", userguid, 1); 

            // A null request means building it failed and was already logged. In that case nothing
            // is searched or cached.
            if (cvSearchReq != null)
            {
                //Get the web search response
                CVSearchResp cvSearchResp = (new SearchImpl()).Search(cvSearchReq);

                List<DM2ContentIndexingMsg.Error> errorlst = cvSearchResp.errList;

                // A null or empty errList counts as success; any listed error leads to the else
                // branch, which caches null.
                if (errorlst == null || (!errorlst.Any())) //No error
                {
                    List<StatsInfo> statsInfoList = cvSearchResp.facetResults.statsResult;

                    // When the search returns no stats, nothing is written to the cache in this
                    // branch, so an earlier entry for the key is left as it is.
                    if (statsInfoList != null && statsInfoList.Count > 0)
                    {
                        statsInfoList.ForEach(delegate (StatsInfo stats)
                        {
                            List<StatsGroup> statsGrpList = stats.statsGroup;

                            if (statsGrpList != null && statsGrpList.Count > 0)
                            {
                                statsGrpList.ForEach(delegate (StatsGroup groupItems)
                                {
                                    groupItems.groupItem.ForEach(delegate (GroupItem groupItm)
                                    {

                                        // Each group item name is taken as a client id, matching
                                        // the CLIENTID grouping in the request. The sum is cast to
                                        // Int64, which drops the fraction: 1234.9 becomes 1234.
                                        string clientid = groupItm.groupItemName;
                                        if (!statsDict.ContainsKey(clientid))
                                        {
                                            statsDict.Add(clientid, (Int64)groupItm.statistics.sum);
                                        }
                                    });
                                });
                            }
                        });

                        // Caches the full dictionary, including entries that were already in it
                        // before this search added the new ones.
                        CacheImpl.AddWithExpiry(cacheKey, statsDict, CacheImpl.CacheEntity.CLIENT_DATA_SIZE); //default expiry time 30 mins (this is handled internally) 

                    }
                }
                else
                {
                    CacheImpl.AddWithExpiry(cacheKey, null, CacheImpl.CacheEntity.CLIENT_DATA_SIZE); //cache null values if response null or any error to avoid cs service calls for 30 mins (Default expiry interval)
                }
            }
        }

        /// <summary>
        /// Builds a stats-only search request. It holds a filter listing every client of the given
        /// groups, the keyword szkb:*, and a stats facet that sums SIZE_KB_ROUND grouped by
        /// CLIENTID. Returns null if any step throws.
        /// </summary>
        public CVSearchReq GetSearchRequestForDataAnalyticsClientSize(List<AnalyticsGroup> analyticsGroups, int siteMode, string userguid)
        {
            try
            {
                CVGalaxySecurityGroup galaxySecurityGroup = new CVGalaxySecurityGroup();
                List<CVGalaxySecurityGroup> galaxyFilterLst = new List<CVGalaxySecurityGroup>() { };

                // One security group collects the clients of all input groups. A client listed in
                // two groups, or a group passed twice, is added more than once.
                List<CVGalaxySecurityClient> galaxySecurityClntLst = new List<CVGalaxySecurityClient>();

                analyticsGroups.ForEach(delegate (AnalyticsGroup analyticsGroup)
                {
                    analyticsGroup.analyticsClients.ForEach(delegate (AnalyticsClient analyticsClient)
                    {

                        CVGalaxySecurityClient clnt = new CVGalaxySecurityClient();
                        clnt.clientId = analyticsClient.clientId;
                        clnt.clientName = analyticsClient.clientName;
                        clnt.ccn = analyticsClient.commcellNumber;
                        galaxySecurityClntLst.Add(clnt);
                    });
                });

                galaxySecurityGroup.clients = galaxySecurityClntLst;

                // The client filter is limited to the Filesystem application type.
                galaxySecurityGroup.applicationType = CVSearchType.Filesystem;

                galaxyFilterLst = new List<CVGalaxySecurityGroup>() { galaxySecurityGroup };

                CVSearchReq cvSearchReq = new CVSearchReq();

                CvAdvancedSearchGroup advSearchGrp = new CvAdvancedSearchGroup();

                advSearchGrp.galaxyFilter = galaxyFilterLst;

                // Only the guid is filled in on this user info object.
                UserInfo userInfo = new UserInfo();
                userInfo.userGuid = userguid;     


                // Processing flags are sent as name and value string pairs, so true and false are
                // the strings "true" and "false".
                List<SearchParameters> queryParams = new List<SearchParameters>();

                SearchParameters searchParam = new SearchParameters();
                searchParam.param = "FLA_SEARCH_REQUEST";
                searchParam.value = "true";
                queryParams.Add(searchParam);

                searchParam = new SearchParameters();
                searchParam.param = "ENABLE_HIGHLIGHTING";
                searchParam.value = "false";
                queryParams.Add(searchParam);

                searchParam = new SearchParameters();
                searchParam.param = "ENABLE_DEFAULTFACETS";
                searchParam.value = "false";
                queryParams.Add(searchParam);

                searchParam = new SearchParameters();
                searchParam.param = "SUPPORT_SOLR_ONLY";
                searchParam.value = "true";
                queryParams.Add(searchParam);

                databrowseMsg.StatsInfo statsInfo = new databrowseMsg.StatsInfo();

                // The field whose values are aggregated. Only the sum is asked for in the response
                // fields.
                statsInfo.statsField = "SIZE_KB_ROUND";

                List<string> responseFields = new List<string>() { "sum" };

                statsInfo.responseFields = responseFields;

                databrowseMsg.StatsGroup statsGroup = new databrowseMsg.StatsGroup();

                // count is set to the number of client entries collected, with offset 0. For
                // example, two groups of three clients give a count of 6.
                statsGroup.count = galaxySecurityClntLst.Count; 
                statsGroup.offset = 0;
                statsGroup.groupName = "CLIENTID";

                SearchProcessingInfo srchPrcsInfo = new SearchProcessingInfo();

                srchPrcsInfo.queryParams = queryParams;

                List<databrowseMsg.StatsGroup> statsGroupLst = new List<databrowseMsg.StatsGroup>(1) { statsGroup };

                List<databrowseMsg.StatsInfo> statsInfoLst = new List<databrowseMsg.StatsInfo>();

                statsInfo.statsGroup = statsGroupLst;

                statsInfoLst.Add(statsInfo);

                databrowseMsg.FacetRequests facetRequest = new databrowseMsg.FacetRequests();

                facetRequest.statsRequest = statsInfoLst;

                CVSearchKeyword searchKeyword = new CVSearchKeyword();

                // Produces the keyword szkb:*, joined with AND inside the advanced search group.
                string keyword = string.Format("{0}:*", "szkb");

                searchKeyword.keyword = keyword;

                searchKeyword.keywordIntraOperator = IRBooleanOperator.AND;

                advSearchGrp.cvSearchKeyword = searchKeyword;


                // Any siteMode integer that matches neither PRIMARY nor SECONDARY falls back to
                // ALL.
                SiteMode mode = SiteMode.ALL;

                if (siteMode == (int)SiteMode.PRIMARY)
                {
                    mode = SiteMode.PRIMARY;
                }
                else if (siteMode == (int)SiteMode.SECONDARY)
                {
                    mode = SiteMode.SECONDARY;
                }


                cvSearchReq.advSearchGrp = advSearchGrp;

                cvSearchReq.userInformation = userInfo;

                cvSearchReq.facetRequests = facetRequest;

                cvSearchReq.mode = mode;

                cvSearchReq.searchProcessingInfo = srchPrcsInfo;

                return cvSearchReq;
            }
            catch (Exception ex)
            {
                // Any exception, such as a group whose client list is null, is logged, and the
                // method returns null. submitSearch then skips the search for that call.
                Logger.Write(Severity.Error, ex, "GetSearchRequestForDataAnalyticsClientSize");
            }

            return null;
        }
        /// <summary>
        /// Asks every remote commcell for its analytics groups and merges them into a dictionary
        /// keyed by lower-cased client group name. Only names in the configured aggregate list are
        /// included. Returns null when no configured group was found.
        /// </summary>
        internal Dictionary<string, DM2ContentIndexingDataContract.AnalyticsGroup> GetAnalyticsGroupMultiCS(Int32 userId, string authToken, 
                                                                                        Int32 analyticsReqType)
        {
            // setup variables
            BlockingCollection<DM2ContentIndexingDataContract.AnalyticsGroupResp> outputMsg = new BlockingCollection<DM2ContentIndexingDataContract.AnalyticsGroupResp>();
            // Holds only the first reply received. Its Count tells the consumer whether the seed
            // step has already run.
            List<DM2ContentIndexingDataContract.AnalyticsGroupResp> aggregatedResp = new List<DM2ContentIndexingDataContract.AnalyticsGroupResp>();
            Dictionary<string, DM2ContentIndexingDataContract.AnalyticsGroup> analyticsGrpDic = new Dictionary<string, DM2ContentIndexingDataContract.AnalyticsGroup>();
            // The configured value is split on commas only, without trimming or lower-casing. An
            // entry matches only if it equals a lower-cased group name exactly.
            List<string> clientGroups = DM2WebLib.dmConf.GetClientGroupsForFLAAggregate().Split(',').ToList();
            string logMsg = string.Empty;

            // process the requests asynchronously
            Task processCommcellReq = new TaskFactory().StartNew(delegate ()
            {
                try
                {
                    logMsg = string.Format("Get registered commcells for user with id {0} ", userId);
                    Logger.Write(Severity.Notice, logMsg, "GetAnalyticsGroupMultiCS");
                    // The commcell list is cached per user under RemoteCSList_{userId}. On a miss
                    // it is fetched and stored with CacheImpl.Add rather than AddWithExpiry.
                    object registeredCommcellsCache = DM2WebLib.DM2Cache.CacheImpl.Get(string.Format("RemoteCSList_{0}", userId));
                    com.pelvevel.biz.sea.DCubeDataContract.SECommcellInfoResp respMsg = registeredCommcellsCache == null ? new SECommcellHandler().GetSECommcellWithWebconsoleUrl(userId) : (com.pelvevel.biz.sea.DCubeDataContract.SECommcellInfoResp)registeredCommcellsCache;

                    if (registeredCommcellsCache == null)
                    {
                        DM2WebLib.DM2Cache.CacheImpl.Add(string.Format("RemoteCSList_{0}", userId), respMsg);
                    }

                    List<com.pelvevel.biz.sea.DCubeDataContract.SECommcell> registeredCommcells = respMsg.commcellList;
                    logMsg = string.Format("Recieved {0} commcells ", registeredCommcells.Count);
                    Logger.Write(Severity.Notice, logMsg, "GetAnalyticsGroupMultiCS");

                    // Each commcell is queried concurrently. The workers share only outputMsg, and
                    // BlockingCollection.Add may be called from several threads.
                    Parallel.ForEach(registeredCommcells, delegate (com.pelvevel.biz.sea.DCubeDataContract.SECommcell commcell)
                    {
                        // Declared inside the worker so parallel iterations each build their own
                        // message.
                        string logMsg = string.Empty;
                        try
                        {
                            int id = commcell.id;
                            string webConsoleUrl = commcell.WebconsoleUrl; //comes with appended slash "/" 
                            // The commcell with id 2 is not called over HTTP, and neither is any
                            // commcell whose webconsole URL is null or empty.
                            bool isCurrentCSId = id == 2;

                            logMsg = string.Format("Commcell [{0}] WebconsoleUrl [{1}] isLocalCS [{2}]", commcell.aliasName, commcell.WebconsoleUrl, isCurrentCSId);
                            Logger.Write(Severity.Debug, logMsg, "GetAnalyticsGroupMultiCS");

                            if (!isCurrentCSId && !String.IsNullOrEmpty(webConsoleUrl))
                            {
                                // The base URL already ends with a slash, so the relative path
                                // api/getAnalyticsGroups/?analyticsReqType=N is appended directly.
                                string srchRequestUrl = webConsoleUrl
                                            + String.Format("api/getAnalyticsGroups/?analyticsReqType={0}", analyticsReqType);

                                NameValueCollection heardersParms = new NameValueCollection();
                                // The caller's token is forwarded in a Cookie2 header only when it
                                // is not null or whitespace.
                                if (!string.IsNullOrWhiteSpace(authToken))
                                {
                                    heardersParms.Add("Cookie2", authToken);
                                }

                                HttpResp resp = DM2WebLib.HttpUtil.HttpGet(new HttpReq
                                {
                                    inputUrl = srchRequestUrl,
                                    headerParams = heardersParms
                                });


                                // A non-OK status is logged, and that commcell adds nothing. The
                                // other parallel iterations carry on.
                                if (resp.statusCode != System.Net.HttpStatusCode.OK)
                                {
                                    logMsg = string.Format("Url {0} returned status {1} ", srchRequestUrl, resp.statusCode);
                                    Logger.Write(Severity.Notice, logMsg, "GetAnalyticsGroupMultiCS");
                                    return;
                                }

                                string outputXml = resp.responseString;
                                DM2ContentIndexingDataContract.AnalyticsGroupResp resMessage = new DM2ContentIndexingDataContract.AnalyticsGroupResp();

                                // The XML body is decoded into a fresh response object and queued
                                // for the consumer task.
                                resMessage = (DM2ContentIndexingDataContract.AnalyticsGroupResp)XMLDecoder.ReadXml(
                                                                                    outputXml, resMessage);
                                outputMsg.Add(resMessage);
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure for one commcell is logged with its stack trace and
                            // skipped; the other commcells are not affected.
                            logMsg = string.Format("Something went wrong getting list of client groups {0}", ex.StackTrace);
                            Logger.Write(Severity.Error, logMsg, "GetAnalyticsGroupMultiCS");
                        }
                    });

                }
                catch (Exception ex)
                {
                    logMsg = string.Format("Something went wrong getting list of client groups {0}", ex.StackTrace);
                    Logger.Write(Severity.Error, logMsg, "GetAnalyticsGroupMultiCS");
                }
                finally
                {
                    // Runs even if fetching the commcell list throws. This lets the consumer's
                    // IsCompleted loop end instead of waiting for items that will never come.
                    outputMsg.CompleteAdding();
                }
            });

            // Consumer task that merges replies as the producer queues them. It runs alongside the
            // producer, not after it.
            Task processResults = new TaskFactory().StartNew(delegate () {
                string logMsg = string.Empty;
                try
                {
                    // The loop ends once adding is complete and the queue is empty.
                    while (!outputMsg.IsCompleted)
                    {
                        try
                        {
                            // If adding completes while Take is waiting, Take throws
                            // InvalidOperationException. The catch below logs it, and the loop
                            // test then ends the loop.
                            DM2ContentIndexingDataContract.AnalyticsGroupResp consumedItem = outputMsg.Take(); // while will run loop again if Take() throws InvalidOperationException
                            // The first reply seeds the dictionary. Only its groups whose
                            // lower-cased name is in the configured list are added.
                            if (aggregatedResp.Count() == 0)
                            {
                                aggregatedResp.Add(consumedItem);

                                foreach (DM2ContentIndexingDataContract.AnalyticsGroup analyticsGrpPair in aggregatedResp[0].analyticsGroups)
                                {
                                    if (clientGroups.Contains(analyticsGrpPair.clientGroupName.ToLower()))
                                    {
                                        analyticsGrpDic.Add(analyticsGrpPair.clientGroupName.ToLower(), analyticsGrpPair);
                                    }
                                }
                            }
                            else if (aggregatedResp.Count() == 1)
                            {
                                foreach (DM2ContentIndexingDataContract.AnalyticsGroup analyticsGrpPair in consumedItem.analyticsGroups)
                                {
                                    string groupKey = analyticsGrpPair.clientGroupName.ToLower();
                                    if (analyticsGrpDic.ContainsKey(groupKey)) //client groups on different CS sometimes have different character cases. To manage this use case, chnages are made to use clintgroup name in lower character cases to create analyticsGrp Dictionary
                                    {
                                        // Keeps the later lastAnalyticsTime and adds the sizes.
                                        // Groups the first reply did not seed are ignored.
                                        // Example: seeded size 100 and time 50, with an incoming
                                        // size 40 and time 70, give 140 and 70.
                                        analyticsGrpDic[groupKey].lastAnalyticsTime = analyticsGrpDic[groupKey].lastAnalyticsTime > analyticsGrpPair.lastAnalyticsTime ? analyticsGrpDic[groupKey].lastAnalyticsTime : analyticsGrpPair.lastAnalyticsTime;
                                        analyticsGrpDic[groupKey].sizeInBytes += analyticsGrpPair.sizeInBytes;
                                    }
                                }
                            }
                        }
                        catch (InvalidOperationException ioe)
                        {
                            logMsg = string.Format("Something went wrong getting list of client groups {0}", ioe.Message);
                            Logger.Write(Severity.Error, logMsg, "GetAnalyticsGroupMultiCS");
                        }
                    }
                }
                catch (Exception ex)
                {
                    logMsg = string.Format("Error adding client groups {0}", ex.Message);
                    Logger.Write(Severity.Error, logMsg, "GetAnalyticsGroupMultiCS");
                }
            });  // process available results

            // Both tasks are awaited before the dictionary is read, so every queued reply has been
            // merged when it is returned.
            processCommcellReq.Wait();
            processResults.Wait();

            // Returns null instead of an empty dictionary when no configured group was found.
            if (analyticsGrpDic.Count() > 0)
            {
                return analyticsGrpDic;
            }

            return null;
        }

        /// <summary>
        /// Merges remote group totals into the local response in place. Each local group whose
        /// lower-cased name is a key gets the later lastAnalyticsTime and the summed size. If any
        /// group matched, the group list is replaced by the matched groups only; if none matched,
        /// the original list stays.
        /// </summary>
        internal DM2ContentIndexingDataContract.AnalyticsGroupResp GetAggregatedClientGrpResp(
                                                                Dictionary<string, DM2ContentIndexingDataContract.AnalyticsGroup> clientGrpRespDict,
                                                                DM2ContentIndexingDataContract.AnalyticsGroupResp analyticsGrpMsgLocal, Int32 userId, 
                                                                string authToken, Int32 analyticsReqType)
        {

            string logMsg = string.Empty;
            List<DM2ContentIndexingDataContract.AnalyticsGroup> analyticsGroupLst  = new List<DM2ContentIndexingDataContract.AnalyticsGroup>();
            try
            {
                foreach (DM2ContentIndexingDataContract.AnalyticsGroup analyticsGrpLocal in analyticsGrpMsgLocal.analyticsGroups)
                {
                    // Lower-cased so that it matches the keys built in GetAnalyticsGroupMultiCS,
                    // which are lower case.
                    string clientGroupNameToCheck = analyticsGrpLocal.clientGroupName.ToLower();
                    if (clientGrpRespDict.ContainsKey(clientGroupNameToCheck))
                    {
                        analyticsGrpLocal.lastAnalyticsTime = (clientGrpRespDict[clientGroupNameToCheck].lastAnalyticsTime > analyticsGrpLocal.lastAnalyticsTime ? clientGrpRespDict[clientGroupNameToCheck].lastAnalyticsTime : analyticsGrpLocal.lastAnalyticsTime);
                        // Adds the remote total to the local size. For example, local 200 plus
                        // remote 300 gives 500 bytes.
                        analyticsGrpLocal.sizeInBytes += clientGrpRespDict[clientGroupNameToCheck].sizeInBytes;
                        analyticsGroupLst.Add(analyticsGrpLocal);
                    }
                }
                if (analyticsGroupLst.Count() > 0)
                {
                    analyticsGrpMsgLocal.analyticsGroups = analyticsGroupLst;
                }

            }
            catch(Exception ex)
            {
                // On an exception, the local response is still returned, with the groups processed
                // so far already changed and its list not yet replaced.
                logMsg = string.Format("Error aggregating client groups {0}",ex.StackTrace);
                Logger.Write(Severity.Error, logMsg, "GetAggregatedClientGrpResp");
            }
            return analyticsGrpMsgLocal;
        }

        /// <summary>
        /// Posts the caller's search body to every remote commcell's api/doWebSearch and merges the
        /// decoded CVSearchResp replies into one. Returns the merged reply, or null when no reply
        /// was kept.
        /// </summary>
        internal CVSearchResp GetFLAAggregatedData(Int32 userId, string authToken, string inputMessage)
        {
            // setup variables
            string logMsg = string.Empty;
            // Holds at most one element, the running merged reply, which each merge step replaces.
            List<CVSearchResp> aggregatedSearchResp = new List<CVSearchResp>();

            BlockingCollection<CVSearchResp> outputMsg = new BlockingCollection<CVSearchResp>();

            // process the requests asynchronously
            Task processCommcellReq = new TaskFactory().StartNew(delegate () {
                try
                {
                    logMsg = string.Format("Get registered commcells for user with id {0} ", userId);
                    Logger.Write(Severity.Notice, logMsg, "GetFLAAggregatedData");
                    object registeredCommcellsCache = DM2WebLib.DM2Cache.CacheImpl.Get(string.Format("RemoteCSList_{0}", userId));
                    // Uses the same per-user cached commcell list as GetAnalyticsGroupMultiCS,
                    // fetching and caching it on a miss.
                    com.pelvevel.biz.sea.DCubeDataContract.SECommcellInfoResp respMsg = registeredCommcellsCache == null ? new SECommcellHandler().GetSECommcellWithWebconsoleUrl(userId) : (com.pelvevel.biz.sea.DCubeDataContract.SECommcellInfoResp)registeredCommcellsCache;

                    if (registeredCommcellsCache == null)
                    {
                        DM2WebLib.DM2Cache.CacheImpl.Add(string.Format("RemoteCSList_{0}", userId), respMsg);
                    }

                    List<com.pelvevel.biz.sea.DCubeDataContract.SECommcell> registeredCommcells = respMsg.commcellList;
                    logMsg = string.Format("Recieved {0} commcells ", registeredCommcells.Count);
                    Logger.Write(Severity.Notice, logMsg, "GetFLAAggregatedData");

                    Parallel.ForEach(registeredCommcells, delegate (com.pelvevel.biz.sea.DCubeDataContract.SECommcell commcell) {
                        string logMsg = string.Empty;
                        try
                        {
                            int id = commcell.id;
                            string webConsoleUrl = commcell.WebconsoleUrl; //comes with appended slash "/" 
                            // As in GetAnalyticsGroupMultiCS, the commcell with id 2 and commcells
                            // without a URL are not called.
                            bool isCurrentCSId = id == 2;

                            logMsg = string.Format("Commcell [{0}] WebconsoleUrl [{1}] isLocalCS [{2}]", commcell.aliasName, commcell.WebconsoleUrl, isCurrentCSId);
                            Logger.Write(Severity.Notice, logMsg, "GetFLAAggregatedData");

                            if (!isCurrentCSId && !String.IsNullOrEmpty(webConsoleUrl))
                            {
                                string srchRequestUrl = webConsoleUrl
                                            + "api/doWebSearch";

                                NameValueCollection heardersParms = new NameValueCollection();
                                if (!string.IsNullOrWhiteSpace(authToken))
                                {
                                    heardersParms.Add("Cookie2", authToken);
                                }

                                // Every commcell receives the same body text, posted with the
                                // optional Cookie2 token header.
                                HttpResp resp = DM2WebLib.HttpUtil.HttpPostString(new HttpReq
                                {
                                    inputUrl = srchRequestUrl,
                                    bodyData = inputMessage,
                                    headerParams = heardersParms
                                });

                                logMsg = string.Format("Final url to get search response is {0}", srchRequestUrl);
                                Logger.Write(Severity.Notice, logMsg, "GetFLAAggregatedData");

                                string outputXml = resp.responseString;

                                logMsg = string.Format("Search Result recieved from [{0}] : reponse {1} ", commcell.aliasName, outputXml);
                                Logger.Write(Severity.Debug, logMsg, "GetFLAAggregatedData");

                                // Acceptance here depends only on a non-null body. A body that
                                // fails to decode is logged in the catch below, and that commcell
                                // is skipped.
                                if (outputXml != null)
                                {
                                    CVSearchResp resMessage = new CVSearchResp();

                                    resMessage = (CVSearchResp)XMLDecoder.ReadXml(
                                       outputXml, resMessage);
                                    outputMsg.Add(resMessage);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            logMsg = string.Format("Error occured while completing parallel searches across registered commcells. {0}", ex.Message);
                            Logger.Write(Severity.Debug, logMsg, "GetFLAAggregatedData");
                        }
                    });
                }
                catch (Exception)
                {
                    Logger.Write(Severity.Debug, "Unable to retrieve search results.", "GetFLAAggregatedData");
                }
                finally
                {
                    // Marks the queue complete whether or not the parallel calls succeeded, so the
                    // consumer loop can finish.
                    outputMsg.CompleteAdding();
                }
            });

            Task processResults = new TaskFactory().StartNew(delegate () {
                string logMsg = string.Empty;
                try
                {
                    // These three indexes are built from the base reply and updated by Aggregate.
                    // Date, range and string parameters are keyed by a pair of strings, stats
                    // groups by group name, and summary stats by stats field.
                    Dictionary<Tuple<string, string>, object> searchStatsDict = new Dictionary<Tuple<string, string>, object>();
                    Dictionary<string, StatsGroup> groupItemStatsDict = new Dictionary<string, StatsGroup>();
                    Dictionary<string, Stats> statsGroupStats = new Dictionary<string, Stats>();

                    while (!outputMsg.IsCompleted)
                    {
                        // Reset on each pass, so a failed Take leaves null and the merge check
                        // below does not reuse the previous item.
                        CVSearchResp consumedItem = null;
                        try
                        {
                            consumedItem = outputMsg.Take(); // while will run loop again if Take() throws InvalidOperationException
                            // The first reply with a non-empty queryId becomes the base. While no
                            // base exists, a reply without a queryId is skipped.
                            if (aggregatedSearchResp.Count() == 0 && !string.IsNullOrEmpty(consumedItem.queryId))
                            {
                                logMsg = string.Format("Adding search query Id {0}", consumedItem.queryId);
                                Logger.Write(Severity.Debug, logMsg, "GetFLAAggregatedData");
                                aggregatedSearchResp.Add(consumedItem);


                                //Most of the responses will only differ in the false clients with no client group and will hold the same 
                                //summary stat values. To avoid corect submission of fields from a non aggregated search response were being copied on every aggregate object
                                //We will need to build the recreate the object comining the responses in memory. The below dictionaries will be stored in memory once and the aggregated object will be rebuilt after
                                //Aggregation.

                                BuildSearchStatsDict(consumedItem, searchStatsDict);
                                // Indexes the base's stats groups by name so later replies can be
                                // merged into them.
                                BuildGroupItemStatsDict(consumedItem, groupItemStatsDict);
                                // Indexes the base's summary stats by stats field.
                                BuildStatsResultDict(consumedItem, statsGroupStats);
                            }
                        }
                        catch (InvalidOperationException ioe)
                        {
                            Logger.Write(Severity.Error, ioe.Message, "GetFLAAggregatedData");
                        }

                        // A reply is merged only when its queryId differs from the base's. The
                        // base itself reaches this check right after being added and is skipped
                        // because its queryId matches.
                        if (aggregatedSearchResp.Count > 0 && consumedItem != null && !aggregatedSearchResp[0].queryId.Equals(consumedItem.queryId))
                        {
                            logMsg = string.Format("Merging search reponse with queryid {0} with queryid {1}", aggregatedSearchResp[0].queryId, consumedItem.queryId);
                            Logger.Write(Severity.Notice, logMsg, "GetFLAAggregatedData");

                            // Folds the item into the shared indexes and rewrites the item's
                            // statsResult from them.
                            Aggregate(searchStatsDict, groupItemStatsDict, statsGroupStats, consumedItem);

                            // Carries the running totals forward onto the new item. For example,
                            // base 10 hits plus item 4 gives 14.
                            consumedItem.proccessingInfo.totalHits += aggregatedSearchResp[0].proccessingInfo.totalHits;

                            consumedItem.proccessingInfo.totalSize += aggregatedSearchResp[0].proccessingInfo.totalSize;

                            // The merged item becomes the new base, so the last merged reply
                            // supplies the fields outside the stats.
                            aggregatedSearchResp[0] = consumedItem;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception outside the Take try ends merging. Replies still queued are not
                    // taken, and the producer can still finish because the default collection is
                    // unbounded.
                    logMsg = string.Format("Unable to aggregate search results {0}", ex.Message);
                    Logger.Write(Severity.Error, logMsg, "GetFLAAggregatedData");
                }
            });  // process available results

            processCommcellReq.Wait();
            processResults.Wait();

            if (aggregatedSearchResp.Any())
            {
                return aggregatedSearchResp[0];
            }

            return null;
        }

        /// <summary>
        /// Folds one reply into the dictionaries built from the base. It then replaces the reply's
        /// statsResult with a single StatsInfo rebuilt from them. Counts are added, and sums are
        /// added through decimal: 0.1 plus 0.2 gives 0.3 after the conversion back to double.
        /// </summary>
        public CVSearchResp Aggregate(Dictionary<Tuple<string, string>, object> searchStatsDict,
                                            Dictionary<string, StatsGroup> groupItemStatsDict,
                                            Dictionary<string, Stats> statsGroupStats,
                                            CVSearchResp searchRespToAggregate)
        {
            string logMsg = string.Empty;

            // Records group items in this reply that are missing from the matching base group.
            // Keys are a pair of strings, either (group name, item name) or (date start, range
            // start or string name, group name).
            Dictionary<Tuple<string,string>, List<GroupItem>> missingGroupItemDict = new Dictionary<Tuple<string, string>, List<GroupItem>>();

            //rebuild summary stats on search response
            foreach (StatsInfo statsInfo in searchRespToAggregate.facetResults.statsResult)
            {
                // Only stats fields already in the base are summed; a stats field seen for the
                // first time here is ignored.
                if (statsGroupStats.ContainsKey(statsInfo.statsField))
                {
                    statsGroupStats[statsInfo.statsField].count += statsInfo.statistics.count;
                    statsGroupStats[statsInfo.statsField].sum = Convert.ToDouble(Convert.ToDecimal(statsGroupStats[statsInfo.statsField].sum) + Convert.ToDecimal(statsInfo.statistics.sum));
                }
            }


            //rebuild the response facet results

            //Record any missing groupItems
            foreach (StatsInfo statsInfo in searchRespToAggregate.facetResults.statsResult)
            {
                if (statsInfo.statsGroup != null && statsInfo.statsGroup.Count() > 0)
                {
                    foreach (StatsGroup statsGroup in statsInfo.statsGroup)
                    {
                        // A group name not yet known is stored with this reply's group object
                        // unchanged, so its items need no missing-item handling.
                        if(groupItemStatsDict.ContainsKey(statsGroup.groupName))
                        {
                            StatsGroup existingStatsGroup = groupItemStatsDict[statsGroup.groupName];
                            // offset and count are both summed. For example, counts 5 and 3 give
                            // 8.
                            existingStatsGroup.offset += statsGroup.offset;
                            existingStatsGroup.count +=statsGroup.count;
                            foreach (GroupItem groupItem in statsGroup.groupItem)
                            {
                                // For each incoming item, the existing items are walked. A name
                                // match adds count and sum. When no existing item has that name,
                                // the item is recorded as missing under (group name, item name).
                                foreach (GroupItem existingGroupItem in existingStatsGroup.groupItem)
                                {
                                    if(existingGroupItem.groupItemName.Equals(groupItem.groupItemName))
                                    {
                                        existingGroupItem.statistics.count += groupItem.statistics.count;
                                        existingGroupItem.statistics.sum = Convert.ToDouble(Convert.ToDecimal(existingGroupItem.statistics.sum) + Convert.ToDecimal(groupItem.statistics.sum));
                                    }
                                    else if (!existingStatsGroup.groupItem.Any(e => e.groupItemName.Equals(groupItem.groupItemName)))
                                    {
                                        missingGroupItemDict[Tuple.Create(statsGroup.groupName, groupItem.groupItemName)] = new List<GroupItem> { groupItem };
                                    }
                                }
                            }
                        }
                        else
                        {
                            groupItemStatsDict.Add(statsGroup.groupName, statsGroup);
                        }
                    }
                }

                // Date parameters are keyed by display name and startUnixDate as a string, the
                // same key BuildSearchStatsDict uses.
                if (statsInfo.dateParameter != null && statsInfo.dateParameter.Count() > 0)
                {
                    foreach (StatsDateParameter statsDateParameter in statsInfo.dateParameter)
                    {
                        string statsDysplayName = statsDateParameter.displayName;
                        string statsUnixTime = null;

                        statsUnixTime = statsDateParameter.startUnixDate.ToString();

                        Stats statistics = statsDateParameter.statistics;

                        List<StatsGroup> statsGroup = statsDateParameter.statsGroup;

                        Tuple<string, string> keyTulpe = Tuple.Create(statsDysplayName, statsUnixTime);

                        // A matching key that holds a date parameter is updated in place. If the
                        // key holds another parameter type, nothing is merged.
                        if (searchStatsDict.ContainsKey(keyTulpe))
                        {
                            object existingEntry = searchStatsDict[keyTulpe];
                            if (existingEntry is StatsDateParameter)
                            {
                                StatsDateParameter existingStatsDatetime = (StatsDateParameter)existingEntry;

                                // Sum and count are added before the try, so they stay added even
                                // if the group merge below fails.
                                existingStatsDatetime.statistics.sum = Convert.ToDouble(Convert.ToDecimal(existingStatsDatetime.statistics.sum) + Convert.ToDecimal(statistics.sum));

                                existingStatsDatetime.statistics.count += statistics.count;

                                try
                                {
                                    // If the base entry has no groups, it takes this reply's
                                    // groups whole. Otherwise, groups with equal names are merged
                                    // item by item.
                                    if (existingStatsDatetime.statsGroup == null && statsGroup != null)
                                    {
                                        existingStatsDatetime.statsGroup = statsGroup;
                                    }
                                    else
                                    {
                                        foreach (StatsGroup exisitingStatsGroups in existingStatsDatetime.statsGroup)
                                        {

                                            string existingGrpName = exisitingStatsGroups.groupName;

                                            List<GroupItem> exisitingGroupItemList = exisitingStatsGroups.groupItem;

                                            foreach (StatsGroup statsGrp in statsGroup)
                                            {
                                                if (existingGrpName.Equals(statsGrp.groupName))
                                                {
                                                    // Each existing item stops at its first incoming
                                                    // item with the same name.
                                                    foreach (GroupItem exisitingGroupItem in exisitingGroupItemList)
                                                    {
                                                        foreach (GroupItem groupItem in statsGrp.groupItem)
                                                        {
                                                            if (exisitingGroupItem.groupItemName.Equals(groupItem.groupItemName))
                                                            {
                                                                exisitingGroupItem.statistics.sum = Convert.ToDouble(Convert.ToDecimal(exisitingGroupItem.statistics.sum) + Convert.ToDecimal(groupItem.statistics.sum));
                                                                exisitingGroupItem.statistics.count += groupItem.statistics.count;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // Incoming items with no existing match are recorded
                                                    // under (start time, group name) for
                                                    // RebuildSearchRequest to append to that group.
                                                    missingGroupItemDict[Tuple.Create(statsUnixTime, statsGrp.groupName)] = statsGrp.groupItem.Where(g => !exisitingGroupItemList.Any(e => e.groupItemName.Equals(g.groupItemName))).ToList();
                                                }
                                            }

                                        }
                                    }

                                    // Stores the same object back; the changes above were already
                                    // made to it in place.
                                    searchStatsDict[keyTulpe] = existingStatsDatetime;
                                }
                                catch (Exception ex)
                                {

                                    logMsg = string.Format("Error updating stats dict for [{0}] [{1}] [{2}]", statsDysplayName, ex.Message, ex.StackTrace);
                                    Logger.Write(Severity.Error, logMsg, "Aggregate");

                                    //Keep the old response if we couldn't update the dictionary
                                }

                            }
                        }
                        else
                        {
                            // A key absent from the base is added with this reply's object, so it
                            // appears in the rebuilt result.
                            logMsg = string.Format("Key not found with displayName {0} and startTime {1}", statsDysplayName, statsUnixTime);
                            Logger.Write(Severity.Error, logMsg, "Aggregate");

                            searchStatsDict.Add(Tuple.Create(statsDysplayName, statsUnixTime), statsDateParameter);
                        }
                    }
                }

                // Range parameters follow the same steps as date parameters, keyed by display name
                // and start as a string.
                if (statsInfo.rangeParameter != null && statsInfo.rangeParameter.Count() > 0)
                {
                    foreach (StatsRangeParameter statsRangeParameter in statsInfo.rangeParameter)
                    {
                        string statsDysplayName = statsRangeParameter.displayName;
                        string start = statsRangeParameter.start.ToString();
                        Stats statistics = statsRangeParameter.statistics;
                        List<StatsGroup> statsGroup = statsRangeParameter.statsGroup;

                        Tuple<string, string> keyTulpe = Tuple.Create(statsDysplayName, start);

                        if (searchStatsDict.ContainsKey(keyTulpe))
                        {
                            object existingEntry = searchStatsDict[keyTulpe];
                            if (existingEntry is StatsRangeParameter)
                            {
                                StatsRangeParameter existingStatsRangeParameter = (StatsRangeParameter)existingEntry;

                                existingStatsRangeParameter.statistics.sum = Convert.ToDouble(Convert.ToDecimal(existingStatsRangeParameter.statistics.sum) + Convert.ToDecimal(statistics.sum));

                                existingStatsRangeParameter.statistics.count += statistics.count;

                                try
                                {
                                    if (existingStatsRangeParameter.statsGroup == null && statsGroup != null)
                                    {
                                        existingStatsRangeParameter.statsGroup = statsGroup;
                                    }
                                    else
                                    {
                                        foreach (StatsGroup exisitingStatsGroups in existingStatsRangeParameter.statsGroup)
                                        {
                                            string existingGrpName = exisitingStatsGroups.groupName;

                                            List<GroupItem> exisitingGroupItemList = exisitingStatsGroups.groupItem;

                                            foreach (StatsGroup statsGrp in statsGroup)
                                            {
                                                if (existingGrpName.Equals(statsGrp.groupName))
                                                {
                                                    foreach (GroupItem exisitingGroupItem in exisitingGroupItemList)
                                                    {
                                                        foreach (GroupItem groupItem in statsGrp.groupItem)
                                                        {
                                                            if (exisitingGroupItem.groupItemName.Equals(groupItem.groupItemName))
                                                            {
                                                                exisitingGroupItem.statistics.sum = Convert.ToDouble(Convert.ToDecimal(exisitingGroupItem.statistics.sum) + Convert.ToDecimal(groupItem.statistics.sum));
                                                                exisitingGroupItem.statistics.count += groupItem.statistics.count;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // Unmatched items are recorded under (range start,
                                                    // group name).
                                                    missingGroupItemDict[Tuple.Create(start, statsGrp.groupName)] = statsGrp.groupItem.Where(g => !exisitingGroupItemList.Any(e => e.groupItemName.Equals(g.groupItemName))).ToList();
                                                }
                                            }

                                        }
                                    }

                                    searchStatsDict[keyTulpe] = existingStatsRangeParameter;

                                }
                                catch (Exception ex)
                                {
                                    logMsg = string.Format("Error updating stats dict for [{0}] [{1}] [{2}]", statsDysplayName, ex.Message, ex.StackTrace);
                                    Logger.Write(Severity.Error, logMsg, "Aggregate");
                                    //Keep the old response if we couldn't update the dictionary
                                }
                            }
                        }
                        else
                        {
                            logMsg = string.Format("Key not found with displayName {0} and start {1}", statsDysplayName, start);
                            Logger.Write(Severity.Error, logMsg, "Aggregate");
                            searchStatsDict.Add(Tuple.Create(statsDysplayName, start), statsRangeParameter);
                        }
                    }
                }

                // String parameters follow the same steps, keyed by display name and name.
                if (statsInfo.stringParameter != null && statsInfo.stringParameter.Count() > 0)
                {
                    foreach (StatsStringParameter statsStringParameter in statsInfo.stringParameter)
                    {
                        string statsDysplayName = statsStringParameter.displayName;
                        string name = statsStringParameter.name.ToString();
                        Stats statistics = statsStringParameter.statistics;
                        List<StatsGroup> statsGroup = statsStringParameter.statsGroup;

                        Tuple<string, string> keyTulpe = Tuple.Create(statsDysplayName, name);

                        if (searchStatsDict.ContainsKey(keyTulpe))
                        {
                            object existingEntry = searchStatsDict[keyTulpe];
                            if (existingEntry is StatsStringParameter)
                            {
                                StatsStringParameter existingStatsStringParameter = (StatsStringParameter)existingEntry;

                                existingStatsStringParameter.statistics.sum = Convert.ToDouble(Convert.ToDecimal(existingStatsStringParameter.statistics.sum) + Convert.ToDecimal(statistics.sum));

                                existingStatsStringParameter.statistics.count += statistics.count;

                                try
                                {
                                    if (existingStatsStringParameter.statsGroup == null && statsGroup != null)
                                    {
                                        existingStatsStringParameter.statsGroup = statsGroup;
                                    }
                                    else
                                    {

                                        foreach (StatsGroup exisitingStatsGroups in existingStatsStringParameter.statsGroup)
                                        {
                                            string existingGrpName = exisitingStatsGroups.groupName;

                                            List<GroupItem> exisitingGroupItemList = exisitingStatsGroups.groupItem;

                                            foreach (StatsGroup statsGrp in statsGroup)
                                            {
                                                if (existingGrpName.Equals(statsGrp.groupName))
                                                {
                                                    foreach (GroupItem exisitingGroupItem in exisitingGroupItemList)
                                                    {
                                                        foreach (GroupItem groupItem in statsGrp.groupItem)
                                                        {
                                                            if (exisitingGroupItem.groupItemName.Equals(groupItem.groupItemName))
                                                            {
                                                                exisitingGroupItem.statistics.sum = Convert.ToDouble(Convert.ToDecimal(exisitingGroupItem.statistics.sum) + Convert.ToDecimal(groupItem.statistics.sum));
                                                                exisitingGroupItem.statistics.count += groupItem.statistics.count;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // Unmatched items are recorded under (string name,
                                                    // group name).
                                                    missingGroupItemDict[Tuple.Create(name, statsGrp.groupName)] = statsGrp.groupItem.Where(g => !exisitingGroupItemList.Any(e => e.groupItemName.Equals(g.groupItemName))).ToList();
                                                }
                                            }

                                        }
                                    }

                                    searchStatsDict[keyTulpe] = existingStatsStringParameter;

                                }
                                catch (Exception ex)
                                {
                                    //Keep the old response if we couldn't update the dictionary
                                    logMsg = string.Format("Error updating stats dict for [{0}] [{1}] [{2}]", statsDysplayName, ex.Message, ex.StackTrace);
                                    Logger.Write(Severity.Error, logMsg, "Aggregate");

                                }
                            }
                        }
                        else
                        {
                            logMsg = string.Format("Key not found with displayName {0} and name {1}", statsDysplayName, name);
                            Logger.Write(Severity.Error, logMsg, "Aggregate");
                            searchStatsDict.Add(Tuple.Create(statsDysplayName, name), statsStringParameter);
                        }
                    }
                }
            }

            // Writes the merged dictionaries back onto the reply being aggregated, which becomes
            // the new base in GetFLAAggregatedData.
            RebuildSearchRequest(searchStatsDict, statsGroupStats, groupItemStatsDict, missingGroupItemDict, searchRespToAggregate);

            return searchRespToAggregate;
        }

        /// <summary>
        /// Replaces the reply's statsResult with a list holding one StatsInfo built entirely from
        /// the dictionaries, then appends the recorded missing group items.
        /// </summary>
        internal void RebuildSearchRequest(Dictionary<Tuple<string, string>, object> searchStatsDict,
                                            Dictionary<string, Stats> statsGroupStats, 
                                            Dictionary<string, StatsGroup> groupItemStatsDict,
                                            Dictionary<Tuple<string, string>, List<GroupItem>> missingGroupItemDict,
                                            CVSearchResp searchRespToAggregate)
        {
            string logMsg = string.Empty;
            List<StatsInfo> statsInfoLst = new List<StatsInfo>(1);

            StatsInfo statsinfo = new StatsInfo();

            statsinfo.dateParameter = new List<StatsDateParameter>();

            statsinfo.rangeParameter = new List<StatsRangeParameter>();

            statsinfo.stringParameter = new List<StatsStringParameter>();

            statsinfo.statsGroup = new List<StatsGroup>();

            // Read outside any try, so the existing statsResult must hold at least one entry or
            // the exception reaches the caller.
            statsinfo.statsField = searchRespToAggregate.facetResults.statsResult[0].statsField;
            try
            {
                //Rebuild the whole statsInfo Object
                foreach (KeyValuePair<Tuple<string, string>, object> paramPair in searchStatsDict)
                {

                    // Each dictionary value is sorted by its runtime type into one of the three
                    // parameter lists.
                    if (paramPair.Value is StatsDateParameter)
                    {
                        statsinfo.dateParameter.Add((StatsDateParameter)paramPair.Value);
                    }

                    if (paramPair.Value is StatsRangeParameter)
                    {
                        statsinfo.rangeParameter.Add((StatsRangeParameter)paramPair.Value);
                    }

                    if (paramPair.Value is StatsStringParameter)
                    {
                        statsinfo.stringParameter.Add((StatsStringParameter)paramPair.Value);
                    }
                }

                foreach (KeyValuePair<string, StatsGroup> groupItemPair in groupItemStatsDict)
                {
                    statsinfo.statsGroup.Add(groupItemPair.Value);
                }
               
                //Copy rest of the aggregated results
                foreach (KeyValuePair<string, Stats> stasGrpPair in statsGroupStats)
                {
                    statsinfo.statistics = stasGrpPair.Value;
                }

            }
            catch (Exception ex)
            {
                logMsg = string.Format("Unable to rebuild search response [{0}] [{1}]", ex.Message, ex.StackTrace);
                Logger.Write(Severity.Error, logMsg, "RebuildSearchRequest");
            }

            try
            {
                
                //Update StatsGroups with missing group items
                for (int j = statsinfo.statsGroup.Count - 1; j >= 0; j--) //To avoid iteration issues in foreach loop
                    {
                        // The flat list of all recorded items is rebuilt for each group.
                        List<GroupItem> groupItemsList = missingGroupItemDict.Values.SelectMany(v => v).ToList();
                        for(int k = groupItemsList.Count -1; k >= 0; k--) 
                        {
                            GroupItem groupItem = groupItemsList[k];
                            Tuple<string, string> findMe = Tuple.Create(statsinfo.statsGroup[j].groupName, groupItem.groupItemName);

                            // find your item
                            if (missingGroupItemDict.ContainsKey(findMe) && missingGroupItemDict[findMe].Contains(groupItem))
                            {
                                statsinfo.statsGroup[j].groupItem.Add(groupItem);
                            }
                        }
                    }

                    // search through date time parametes for missing groups
                    for (int j = statsinfo.dateParameter.Count - 1; j >= 0; j--) //To avoid iteration issues in foreach loop
                    {
                        StatsDateParameter dateParams = statsinfo.dateParameter[j];
                        string dateTime = dateParams.startUnixDate.ToString();
                        if(dateParams.statsGroup != null)
                        {
                            for (int k = dateParams.statsGroup.Count -1; k >= 0; k--) // to avoid iteration issues in foreach loop
                            {
                                string groupName = dateParams.statsGroup[k].groupName;

                                Tuple<string, string> findMe = Tuple.Create(dateTime, groupName);

                                // find your item
                                if (missingGroupItemDict.ContainsKey(findMe))
                                {
                                    dateParams.statsGroup[k].groupItem.AddRange(missingGroupItemDict[findMe]);
                                }
                            }
                        }
                    }

                    // search through range parametes for missing groups
                    for (int j = statsinfo.rangeParameter.Count - 1; j >= 0; j--) //To avoid iteration issues in foreach loop
                    {
                        StatsRangeParameter rangeParams = statsinfo.rangeParameter[j];
                        string rangeStart = rangeParams.start.ToString();
                        if (rangeParams.statsGroup != null)
                        {
                            for (int k = rangeParams.statsGroup.Count -1; k >= 0; k--) // to avoid iteration issues in foreach loop
                            {
                                string groupName = rangeParams.statsGroup[k].groupName;

                                Tuple<string, string> findMe = Tuple.Create(rangeStart, groupName);
                                
                                // find your item
                                if (missingGroupItemDict.ContainsKey(findMe))
                                {
                                    rangeParams.statsGroup[k].groupItem.AddRange(missingGroupItemDict[findMe]);
                                }
                            }
                        }

                    }

                    // search through string group parameters for missing groups
                    for (int j = statsinfo.stringParameter.Count - 1; j >= 0; j--) //To avoid iteration issues in foreach loop
                    {
                        StatsStringParameter stringParam = statsinfo.stringParameter[j];
                        string name = stringParam.name.ToString();
                        if (stringParam.statsGroup != null)
                        {
                            for(int k = stringParam.statsGroup.Count -1 ; k >= 0; k--) // to avoid iteration issues in foreach loop
                            {
                                string groupName = stringParam.statsGroup[k].groupName;

                                Tuple<string, string> findMe = Tuple.Create(name, groupName);

                                // find your item
                                if (missingGroupItemDict.ContainsKey(findMe))
                                {
                                    stringParam.statsGroup[k].groupItem.AddRange(missingGroupItemDict[findMe]);
                                }
                            }
                        }
                    }

                


            }
            catch (Exception ex)
            {
                logMsg = string.Format("Unable to rebuild search response [{0}] [{1}]", ex.Message, ex.StackTrace);
                Logger.Write(Severity.Error, logMsg, "RebuildSearchRequest");
            }

            // The rebuilt StatsInfo is attached even if one of the try blocks above stopped
            // partway.
            statsInfoLst.Add(statsinfo);

            searchRespToAggregate.facetResults.statsResult = statsInfoLst;
        }

        /// <summary>
        /// Indexes the base reply's stats groups by group name, storing the reply's own objects so
        /// that later merges change the base in place. A duplicate name makes Add throw. That stops
        /// indexing for the rest and is logged.
        /// </summary>
        public void BuildGroupItemStatsDict(CVSearchResp searchMsg, Dictionary<string, StatsGroup> groupItemStatsDict)
        {
            string logMsg = string.Empty;
            try
            {
                foreach (StatsInfo statsInfo in searchMsg.facetResults.statsResult)
                {
                    List<StatsGroup> statsGroupList = statsInfo.statsGroup;
                    if (statsGroupList != null && statsGroupList.Count() > 0)
                    {
                        foreach (StatsGroup statsGroup in statsGroupList)
                        {
                            groupItemStatsDict.Add(statsGroup.groupName, statsGroup);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logMsg = string.Format("Unable to construct dictionary from group item stats [{0}] [{1}]", ex.Message, ex.StackTrace);
                Logger.Write(Severity.Error, logMsg, "BuildGroupItemStatsDict");
            }
        }
        /// <summary>
        /// Indexes date, range and string parameters by (display name, value as string). Each kind
        /// has its own try, so a duplicate key stops only the rest of that kind within the current
        /// StatsInfo.
        /// </summary>
        public void BuildSearchStatsDict(CVSearchResp searchMsg, Dictionary<Tuple<string, string>, object> searchStatsDict)
        {
            string logMsg = string.Empty;
            //constructing a keyHash to avoid only relying on timestamp since we can have a time stamps that same but misses the timezone diff
            foreach (StatsInfo statsInfo in searchMsg.facetResults.statsResult) // contains date, range and string parameters
            {
                try //Usin try catch within each if statement to make sure that the exception while building search stats dictionary wont interfere with other stats groups.
                {
                    if (statsInfo.dateParameter != null && statsInfo.dateParameter.Count() > 0)
                    {
                        foreach (StatsDateParameter statsDateParameter in statsInfo.dateParameter)
                        {
                            string statsDysplayName = statsDateParameter.displayName;
                            string statsUnixTime = null;

                            statsUnixTime = statsDateParameter.startUnixDate.ToString();

                            searchStatsDict.Add(Tuple.Create(statsDysplayName, statsUnixTime), statsDateParameter);
                        }
                    }

                }
                catch (Exception ex)
                {
                    logMsg = string.Format("Unable to construct dictionary from search stats [{0}] [{1}]", ex.Message, ex.StackTrace);
                    Logger.Write(Severity.Error, logMsg, "BuildSearchStatsDict");
                }


                try
                {
                    if (statsInfo.rangeParameter != null && statsInfo.rangeParameter.Count() > 0)
                    {
                        foreach (StatsRangeParameter statsRangeParameter in statsInfo.rangeParameter)
                        {
                            string statsDysplayName = statsRangeParameter.displayName;
                            string start = statsRangeParameter.start.ToString();

                            searchStatsDict.Add(Tuple.Create(statsDysplayName, start), statsRangeParameter);

                        }
                    }
                }
                catch (Exception ex)
                {
                    logMsg = string.Format("Unable to construct dictionary from search stats [{0}] [{1}]", ex.Message, ex.StackTrace);
                    Logger.Write(Severity.Error, logMsg, "BuildSearchStatsDict");
                }

                try
                {
                    if (statsInfo.stringParameter != null && statsInfo.stringParameter.Count() > 0)
                    {
                        foreach (StatsStringParameter statsStringParameter in statsInfo.stringParameter)
                        {
                            string statsDysplayName = statsStringParameter.displayName;
                            string name = statsStringParameter.name.ToString();

                            searchStatsDict.Add(Tuple.Create(statsDysplayName, name), statsStringParameter);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logMsg = string.Format("Unable to construct dictionary from search stats [{0}] [{1}]", ex.Message, ex.StackTrace);
                    Logger.Write(Severity.Error, logMsg, "BuildSearchStatsDict");
                }
            }
        }

        /// <summary>
        /// Maps each statsField to its summary Stats. It has no catch of its own, so a duplicate
        /// field or a null list throws to the caller.
        /// </summary>
        public void BuildStatsResultDict(CVSearchResp searchMsg, Dictionary<string, Stats> statsResultDict)
        {

            foreach (StatsInfo statsInfo in searchMsg.facetResults.statsResult)
            {
                statsResultDict.Add(statsInfo.statsField, statsInfo.statistics);
            }
        }
    }
}
