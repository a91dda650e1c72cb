/*
 * Exposes web handler operations for indexing clouds, index server roles and nodes, cluster index
 * server setup and scaling, schema syncing and cloud laptop backup history. Most public methods
 * hand the request to a lower layer, such as CloudConfigurationFactory, CloudUtils,
 * CloudSchemaManager or ManagedCVAnalyticsOperation. They turn any exception into an error code
 * and message inside the returned response rather than letting it escape. The backup history
 * method is the most involved. It merges synthetic full jobs from the job manager database with
 * per-day backup buckets from a Solr facet query into one set ordered by start time, then pages
 * that set into the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.DM2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DM2WebLib;
using static DM2WebLib.CVJavaCallMgr;
using GALLANIX.WebServer;
using com.pelvevel.biz.common;
using com.pelvevel.biz.cloud;
using DM2WebDB;
using com.pelvevel.biz.indexing.datacontract;
using CommonUtils = com.pelvevel.biz.common.utils;
using CVCICliWrapper;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Handler class whose methods share no instance state. Each call builds its own helpers, such
    /// as CloudUtils, CloudSchemaManager, dmClient or DM2MessagesHandler, so calls can come in any
    /// order.
    /// </summary>
    public class DM2CloudOperations : CVWebHandlerBase
    {

        public AppMsg.CloudOperationResp CreateCloud(AppMsg.CloudInfo cloudReq, int authorId, int localeId)
        {
            // Create, update and delete differ only in the function name used in error messages
            // and the operation type stamped on the request; CloudOperation does the rest.
            return CloudOperation("CvIndexingMessage:CreateCloud", CommonMsg.OperationType.OP_CREATE, cloudReq, authorId);
        }

        public AppMsg.CloudOperationResp UpdateCloud(AppMsg.CloudInfo cloudReq, int authorId, int localeId)
        {
            return CloudOperation("CvIndexingMessage:UpdateCloud", CommonMsg.OperationType.OP_EDIT, cloudReq, authorId);
        }

        public AppMsg.CloudOperationResp DeleteCloud(AppMsg.CloudInfo cloudReq, int authorId, int localeId)
        {
            return CloudOperation("CvIndexingMessage:DeleteCloud", CommonMsg.OperationType.OP_DELETE, cloudReq, authorId);
        }

        public AppMsg.GenericResp ReConfigureCloud(AppMsg.CloudInfo cloudReq, int authorId, int localeId)
        {
            // Used as the source tag of any error message built below, so the caller can tell
            // which operation failed.
            string functionName = "CvIndexingMessage:ReConfigureCloud";
            AppMsg.GenericResp ret = null;
            try
            {
                // Reconfiguring is sent as an edit, and the type is set on the request before it
                // is passed to the factory and to ReconfigureCloud.
                cloudReq.opType = CommonMsg.OperationType.OP_EDIT;
                ret = CloudConfigurationFactory.GetInstance(cloudReq).ReconfigureCloud(authorId, cloudReq);
            }
            catch (CustomException e)
            {
                if (ret == null)
                {
                    ret = new AppMsg.GenericResp();
                }

                // Errors raised as CustomException keep their own code and message and are not
                // logged; only unexpected exceptions are logged below.
                ret = CommonUtils.AddMsgGenericResp(e.ErrorCode, e.Message, functionName);
            }
            catch (Exception e)
            {
                if (ret == null)
                {
                    ret = new AppMsg.GenericResp();
                }
                Logger.Write(Severity.Error, e, "ReConfigureCloud");
                // Any other exception is reported with the common unknown-exception code and the
                // exception text, after the full exception is written to the log.
                ret = CommonUtils.AddMsgGenericResp(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, e.Message, functionName);
            }
            return ret;
        }

        /// <summary>
        /// Shared body for create, update and delete: stamps the operation type, lets the factory
        /// pick a configuration handler for the request and calls UpdateCloudInfo with it.
        /// </summary>
        private AppMsg.CloudOperationResp CloudOperation(string functionName, CommonMsg.OperationType operationType, AppMsg.CloudInfo cloudReq, int userId)
        {
            AppMsg.CloudOperationResp cloudOperationResp = null;
            try
            {
                // The operation type must be on the request before GetInstance and UpdateCloudInfo
                // receive it, because this is the only place the three public callers pass it in.
                cloudReq.opType = operationType;
                cloudOperationResp = CloudConfigurationFactory.GetInstance(cloudReq).UpdateCloudInfo(userId, cloudReq, true);
            }
            catch (CustomException e)
            {
                if (cloudOperationResp == null)
                {
                    cloudOperationResp = new AppMsg.CloudOperationResp();
                }

                // On failure only genericResp is filled; a response object is created first if the
                // call never returned one.
                cloudOperationResp.genericResp = CommonUtils.AddMsgGenericResp(e.ErrorCode, e.Message, functionName);
            }
            catch (Exception e)
            {
                if (cloudOperationResp == null)
                {
                    cloudOperationResp = new AppMsg.CloudOperationResp();
                }
                Logger.Write(Severity.Error, e, "CloudOperation");
                // Unexpected exceptions get the common unknown-exception code, with the message
                // tagged by the public operation's function name.
                cloudOperationResp.genericResp = CommonUtils.AddMsgGenericResp(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, e.Message, functionName);
            }
            return cloudOperationResp;
        }

        public AppMsg.GenericResp UpdateRole(AppMsg.RoleOperation roleReq, int authorId, int localeId)
        {
            string functionName = "CvIndexingMessage:UpdateRole";
            AppMsg.GenericResp ret = null;
            try
            {
                // The factory is also given the role request itself to choose the handler that
                // applies the role change.
                ret = CloudConfigurationFactory.GetInstance(roleReq).UpdateRoles(authorId, roleReq);
            }
            catch (CustomException e)
            {
                if (ret == null)
                {
                    ret = new AppMsg.GenericResp();
                }

                ret = CommonUtils.AddMsgGenericResp(e.ErrorCode, e.Message, functionName);
            }
            catch (Exception e)
            {
                if (ret == null)
                {
                    ret = new AppMsg.GenericResp();
                }
                Logger.Write(Severity.Error, e, "UpdateRole");
                ret = CommonUtils.AddMsgGenericResp(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, e.Message, functionName);
            }
            return ret;
        }

        public AppMsg.GenericResp UpdateNode(AppMsg.NodeOperation roleReq, int authorId, int localeId)
        {
            string functionName = "CvIndexingMessage:UpdateNode";
            AppMsg.GenericResp ret = null;
            try
            {
                // Same pattern as UpdateRole, but for node operations; the parameter name roleReq
                // holds a node request here.
                ret = CloudConfigurationFactory.GetInstance(roleReq).UpdateNodeOperation(authorId, roleReq);
            }
            catch (CustomException e)
            {
                if (ret == null)
                {
                    ret = new AppMsg.GenericResp();
                }

                ret = CommonUtils.AddMsgGenericResp(e.ErrorCode, e.Message, functionName);
            }
            catch (Exception e)
            {
                if (ret == null)
                {
                    ret = new AppMsg.GenericResp();
                }
                Logger.Write(Severity.Error, e, "UpdateNode");
                ret = CommonUtils.AddMsgGenericResp(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, e.Message, functionName);
            }
            return ret;
        }

        /// <summary>
        /// Retrieve the client details based on the filter specified for appType
        /// </summary>
        /// <param name="serverTypeId">
        /// Index Server Type
        /// 1 for Standalone Index Server
        /// 2 Content Analyzer
        /// 5 Cluster Index Server
        /// </param>
        /// <param name="includeConfigured">
        /// To Get the List of Configured Client, In case of Content Analyzer only Front End Clients are use
        /// and for the Cluster Index Server it retrieves the backup or front end clients
        /// </param>
        public AppMsg.GetClientPropertiesResponse GetCloudClients(int serverTypeId, bool includeConfigured, int authorId, int localeId)
        {
            AppMsg.GetClientPropertiesResponse getClientPropertiesResponse = new AppMsg.GetClientPropertiesResponse();
            try
            {
                // The integer is cast to the enum without a range check, so any value is accepted
                // here and filtered by the comparison below.
                AppMsg.CloudServerType cloudServerType = (AppMsg.CloudServerType)serverTypeId;
                // Only standalone index server, content analyzer and cluster index server types go
                // on to the lookup. For example, 3 fails all three checks and falls to the error
                // branch.
                if (cloudServerType == AppMsg.CloudServerType.OS_INDEXSERVER || cloudServerType == AppMsg.CloudServerType.OS_CONTENTANALYZER || cloudServerType == AppMsg.CloudServerType.CLUSTER_INDEXSERVER)
                {
                    getClientPropertiesResponse = new CloudUtils().GetCloudClients(authorId, cloudServerType, includeConfigured);
                }
                else
                {
                    AppMsg.GenericEntityResponse gr = new AppMsg.GenericEntityResponse();
                    // A fixed error code and a message listing the accepted values, 1, 2 and 5,
                    // are returned in the errors list instead of throwing.
                    gr.errorCode = 12722;
                    gr.errorString = "Invalid Server Type is provided. Supported server type is: 1 (Standalone Index Server), 2 (Content Analyzer Server) or 5 (Cluster Index Server)";
                    getClientPropertiesResponse.errors = new List<AppMsg.GenericEntityResponse>();
                    getClientPropertiesResponse.errors.Add(gr);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, "GetCloudClients");
                AppMsg.GenericEntityResponse gr = new AppMsg.GenericEntityResponse();
                gr.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                gr.errorString = ex.Message;
                // On an exception the errors list is replaced, not appended to, so it carries just
                // this one entry.
                getClientPropertiesResponse.errors = new List<AppMsg.GenericEntityResponse>();
                getClientPropertiesResponse.errors.Add(gr);
            }
            return getClientPropertiesResponse;
        }

        /// <summary>
        /// get a list of jobs for a laptop backup cloud client
        /// </summary>
        public JobManagerMsg.JobListResponse GetCloudLaptopBackupHistory(int clientId, int numDays, JobManagerMsg.SortDir sortDirection, int pageSize, int offset, int commcellId, bool includeSynthFull, int authorId, int localeId)
        {
            // The response starts with empty jobs and errors lists and a zero total, so every path
            // below can append to them without null checks.
            JobManagerMsg.JobListResponse response = new JobManagerMsg.JobListResponse
            {
                jobs = new List<JobManagerMsg.Job>(),
                errors = new List<JobManagerMsg.GenericResp>(),
                totalRecordsWithoutPaging = 0
            };
            // Every error or success entry is added to this single GenericResp, which is then
            // added to response.errors.
            JobManagerMsg.GenericResp resp = new JobManagerMsg.GenericResp()
            {
                errList = new List<JobManagerMsg.Error>()
            };
            // The comparer orders by start time in the requested direction. A SortedSet rejects an
            // item that compares equal to one already present, so two summaries with the same
            // start second keep only the first added.
            SortedSet<JobManagerMsg.JobSummary> backupSummaryJobSet = new SortedSet<JobManagerMsg.JobSummary>(new ByJobStartTime(sortDirection));

            try
            {
                //pull backups from jobDetails tdOne if synthetic full's need to be included
                if (includeSynthFull)
                {
                    // Only synthetic full jobs are requested from the job manager; other backups
                    // come from the Solr buckets further down.
                    List<JobManagerMsg.EJobType> jobTypeList = new List<JobManagerMsg.EJobType>
                    {
                        JobManagerMsg.EJobType.JOBTYPE_SYNTH_FULL
                    };

                    CvEntitiesMsg.ClientEntity client = new CvEntitiesMsg.ClientEntity
                    {
                        clientId = clientId
                    };

                    CvEntitiesMsg.CommCellEntity commCell = new CvEntitiesMsg.CommCellEntity
                    {
                        commCellId = commcellId
                    };

                    // Only jobs that finished in one of these completed states are listed.
                    List<string> statusList = new List<string>
                    {
                        "Completed",
                        "Completed w/ one or more errors",
                        "Completed w/ one or more warnings"
                    };

                    JobManagerMsg.JobFilter filter = new JobManagerMsg.JobFilter
                    {
                        completedJobLookupTime = numDays * 24 * 60 * 60,
                        jobTypeList = jobTypeList,
                        client = client,
                        showAgedJobs = false,
                        statusList = statusList
                    };

                    // No page size is set here, so paging is applied later over the merged set
                    // rather than in this query.
                    JobManagerMsg.PagingConfig pagingConfig = new JobManagerMsg.PagingConfig
                    {
                        sortField = "jobStartTime",
                        sortDirection = sortDirection
                    };

                    JobManagerMsg.JobListRequest jobListRequest = new JobManagerMsg.JobListRequest
                    {
                        scope = JobManagerMsg.JobListScope.LIST_COMPLETED_ONLY,
                        category = JobManagerMsg.JobListCategory.LIST_ALL,
                        jobFilter = filter,
                        pagingConfig = pagingConfig,
                        localeId = localeId
                    };

                    IJobManagerDbContext jobMgrDbContext = GetService<IJobManagerDbContext>();
                    JobManagerMsg.JobListResponse jobListResponse = jobMgrDbContext.GetRunningJobSummary(authorId, jobListRequest);

                    //add to total aggregate response count
                    if (jobListResponse.istotalRecordsWithoutPagingSet)
                    {
                        // The total starts with the number of synthetic full jobs found, and the
                        // Solr bucket count is added to it later.
                        response.totalRecordsWithoutPaging += jobListResponse.totalRecordsWithoutPaging;
                    }

                    //add to host's jobs collection
                    if (jobListResponse.isjobsSet)
                    {
                        //if we have a job collection, then fetch the jobdetails for each job to cull the dataWritten
                        foreach (JobManagerMsg.Job job in jobListResponse.jobs)
                        {
                            // Jobs without a summary are skipped entirely: they add no detail
                            // lookup and no set entry.
                            if (job.isjobSummarySet)
                            {
                                JobManagerMsg.JobDetailRequest jobDetailRequest = new JobManagerMsg.JobDetailRequest
                                {
                                    jobId = job.jobSummary.jobId,
                                    commcell = commCell,
                                    locale = localeId
                                };

                                // One detail query per job, used only to copy dataWritten from the
                                // detail record onto the summary.
                                JobManagerMsg.JobDetailResponse jobDetailResponse = jobMgrDbContext.GetRunningJobDetails(authorId, jobDetailRequest);
                                if (jobDetailResponse.isjobSet && jobDetailResponse.job.isjobDetailSet)
                                {
                                    // If the detail record is missing, dataWritten keeps whatever
                                    // value the summary already had.
                                    job.jobSummary.dataWritten = Convert.ToInt64(jobDetailResponse.job.jobDetail.detailInfo.dataWritten);
                                }

                                // A trimmed copy goes into the sorted set, so entries from this
                                // path and from Solr have the same shape before paging.
                                backupSummaryJobSet.Add(new JobManagerMsg.JobSummary
                                {
                                    jobStartTime = job.jobSummary.jobStartTime,
                                    jobStartTimeString = job.jobSummary.jobStartTime.FromUnixTime().ToString(),
                                    sizeOfApplication = job.jobSummary.sizeOfApplication,
                                    dataWritten = job.jobSummary.dataWritten,
                                    totalNumOfFiles = job.jobSummary.totalNumOfFiles
                                });
                            }
                        }
                    }
                }

                // Filled by reference from the client database; it stays 0 if the lookup does not
                // set it.
                int subclientId = 0;
                //pull the data from solr for backups in last X days
                ICVClientDbContext clientDbContext = GetService<ICVClientDbContext>();
                // The backup set id of the laptop client is looked up here and used both to find
                // the index server and as the ApplicationId filter in the Solr query.
                clientDbContext.GetCloudLaptopBackupSetId(clientId, ref subclientId);

                //get the solr cloud server for the client
                DM2ContentIndexingMsg.CIServerReq cIServerReq = new DM2ContentIndexingMsg.CIServerReq
                {
                    subclientId = subclientId,
                    role = "FileSystem Index",
                    includeSearchEngine = 0,
                    cloudId = 0
                };

                DM2MessagesHandler dM2MessagesHandler = new DM2MessagesHandler();
                // The index server is requested by subclient and role name, with the search engine
                // and cloud id left at 0.
                DM2ContentIndexingMsg.CIServers cIServers = dM2MessagesHandler.GetCIServer(cIServerReq);

                // Exactly one server must come back. A null result, a null list, zero or several
                // servers all take the error branch, and no Solr query is made.
                if (cIServers?.listOfCIServer?.Count != 1)
                {
                    JobManagerMsg.Error jobMgrErr = new JobManagerMsg.Error
                    {
                        errorCode = 10552,
                        errLogMessage = $"Failed to retrieve SOLR cloud index server for subclient Id input: [{subclientId}] for cloud laptop backup history"
                    };
                    resp.errList.Add(jobMgrErr);
                    // In this case any synthetic full jobs already in the set are still paged and
                    // returned below, next to the error entry.
                    response.errors.Add(resp);

                }
                else
                {
                    string baseUrl = cIServers.listOfCIServer[0].cIServerURL;
                    // A format template: {0} is filled with the subclient id and {1} with the day
                    // count, and doubled braces stay as literal braces for the JSON facet. rows=0
                    // asks only for the facet, whose names must match FacetResponseConstants.
                    const string queryParams = @"select?q=DocumentType:1%20AND%20ApplicationId:{0}%20AND%20(BackupStartDay:[NOW/DAY-{1}DAYS%20TO%20NOW/DAY])%20AND%20NOT((IdxViewId:Troubleshooting)%20OR%20(IdxViewId:JOBINFO))&json.facet={{backups:{{type:terms,field:BackupStartDay,sort:%22index%20desc%22,limit:-1,numBuckets:true,facet:{{ApplicationSize:%22sum(Size)%22,BytesWritten:%22sum(SizeOnDisk)%22,%20totalFiles:%22count%22}}}}}}&rows=0&wt=json";
                    // For example, subclientId 42 and numDays 7 put ApplicationId:42 and
                    // NOW/DAY-7DAYS into the query.
                    string subString = string.Format(queryParams, subclientId, numDays);
                    // The query path is joined to the server URL found above.
                    string queryUrl = HttpUtil.CombineUrl(baseUrl, subString);

                    HttpUtil.HttpResp httpResp = HttpUtil.HttpGet(new HttpUtil.HttpReq { inputUrl = queryUrl });

                    // Only HTTP 200 is parsed; any other status is reported with its numeric code
                    // and response body.
                    if (httpResp.statusCode == HttpStatusCode.OK)
                    {
                        JObject oResult = JObject.Parse(httpResp.responseString);
                        // A response missing the facets or backups object adds nothing to the set,
                        // but the success entry below is still added.
                        if (oResult != null && oResult[FacetResponseConstants.FACETS] != null && oResult[FacetResponseConstants.FACETS][FacetResponseConstants.BACKUPS] != null)
                        {
                            JToken oBackupFacet = oResult[FacetResponseConstants.FACETS][FacetResponseConstants.BACKUPS];

                            //add the number of backup buckets to the count
                            if (oBackupFacet[FacetResponseConstants.NUMBUCKETS] != null)
                            {
                                // numBuckets counts the day buckets matched by the query and is
                                // added to the synthetic full count, giving the total before
                                // paging.
                                response.totalRecordsWithoutPaging += oBackupFacet.Value<int>(FacetResponseConstants.NUMBUCKETS);
                            }

                            //pull the data and add to the backup summary job set
                            if (oBackupFacet[FacetResponseConstants.BUCKETS] != null)
                            {
                                DateTime unixStart = DateTime.UnixEpoch;

                                foreach (JToken item in oBackupFacet.Value<JArray>(FacetResponseConstants.BUCKETS))
                                {
                                    string value = item.Value<string>(FacetResponseConstants.VAL);
                                    // The bucket value is parsed as UTC and taken from the Unix
                                    // epoch, so start times match the seconds-based synthetic full
                                    // entries. For example, a value exactly one day past the epoch
                                    // gives 86400.
                                    TimeSpan startTimeSpan = (DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal) - unixStart);
                                    // Missing or null sums default to 0, and the doubles are
                                    // rounded to whole numbers when the summary is built.
                                    double bytesWritten = item.Value<double?>(FacetResponseConstants.BYTESWRITTEN) ?? 0;
                                    double appSize = item.Value<double?>(FacetResponseConstants.APPLICATIONSIZE) ?? 0;
                                    long numFiles = item.Value<long?>(FacetResponseConstants.TOTALFILES) ?? 0;

                                    backupSummaryJobSet.Add(new JobManagerMsg.JobSummary
                                    {
                                        jobStartTime = (long)startTimeSpan.TotalSeconds,
                                        jobStartTimeString = value,
                                        sizeOfApplication = Convert.ToInt64(appSize),
                                        dataWritten = Convert.ToInt64(bytesWritten),
                                        totalNumOfFiles = numFiles
                                    });
                                }
                            }
                        }

                        // Code 0 with Success is added whenever the HTTP call returned 200, even
                        // if no buckets were found.
                        JobManagerMsg.Error error = new JobManagerMsg.Error()
                        {
                            errorCode = 0,
                            errLogMessage = "Success"
                        };

                        resp.errList.Add(error);
                        response.errors.Add(resp);
                    }
                    else
                    {
                        JobManagerMsg.Error error = new JobManagerMsg.Error()
                        {
                            errorCode = Convert.ToInt32(httpResp.statusCode),
                            errLogMessage = httpResp.responseString
                        };
                        resp.errList.Add(error);
                        response.errors.Add(resp);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, "GetCloudLaptopBackupHistory");
                JobManagerMsg.Error jobMgrErr = new JobManagerMsg.Error
                {
                    errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION,
                    errLogMessage = ex.Message
                };
                resp.errList.Add(jobMgrErr);
                response.errors.Add(resp);
            }

            // Paging over the merged set: by default every entry, from position 0 to Count - 1, is
            // returned.
            int lowerLimit = 0;
            int upperLimit = backupSummaryJobSet.Count - 1;
            int counter = 0;

            // A page size of 0 or less disables paging, and all entries are returned.
            if (pageSize > 0)
            {
                // Offset is a page index, not a row index, and a zero or negative offset starts at
                // the first page.
                if (offset > 0)
                {
                    lowerLimit = pageSize * offset;
                }

                //inclusive upperLimit based on lowerLimit as our starting point
                upperLimit = lowerLimit + (pageSize - 1);
            }

            //dump the backupSummaryJobSet into the jobs returned from the response in sorted order
            foreach (JobManagerMsg.JobSummary job in backupSummaryJobSet)
            {
                // Entries are walked in set order, so the page follows the start time sort chosen
                // by sortDirection.
                if (counter >= lowerLimit && counter <= upperLimit)
                {
                    // The returned summary carries start time, sizes and file count only; the
                    // start time string kept in the set is not copied.
                    response.jobs.Add(new JobManagerMsg.Job
                    {
                        jobSummary = new JobManagerMsg.JobSummary
                        {
                            jobStartTime = job.jobStartTime,
                            sizeOfApplication = job.sizeOfApplication,
                            dataWritten = job.dataWritten,
                            totalNumOfFiles = job.totalNumOfFiles
                        }
                    });
                }

                // The counter counts every entry walked, returned or not, and the loop stops once
                // it passes the upper limit. An empty set gives an upperLimit of -1, and the loop
                // body never runs.
                if (++counter > upperLimit)
                {
                    break;
                }
            }

            return response;
        }

        /// <summary>
        /// To Trigger schema cache sync on cloud store.
        /// </summary>
        /// <param name="datasourceId">datasourceId to be synced</param>
        /// <param name="authorId">Request User</param>
        /// <param name="forceSync">true Sync schema from datasource and refresh cache. false to fetch from cache, if cache is null it will retrieve from the datasource</param>
        /// <returns>Error object</returns>
        public ErrorInfo SyncSchemaByDSId(int datasourceId, int authorId, bool forceSync = false)
        {
            // Schema sync keyed by data source id; the result of CloudSchemaManager is returned as
            // it is.
            CloudSchemaManager cloudSchemaManager = new CloudSchemaManager();
            return cloudSchemaManager.SyncSchemaInfo(authorId, datasourceId, forceSync);
        }

        /// <summary>
        /// To Trigger schema cache sync on cloud store.
        /// </summary>
        /// <param name="cloudId">cloudId for datasourceId to be synced</param>
        /// <param name="authorId">Request User</param>
        /// <param name="forceSync">
        /// true Sync schema from datasource and refresh cache.
        /// false to fetch from cache, if cache is null it will retrieve from the datasource
        /// </param>
        /// <returns>Error object</returns>
        public ErrorInfo SyncSchema(int cloudId, string collection, int authorId, bool forceSync = false)
        {
            // Same sync, but the data source is identified by cloud id together with a collection
            // name.
            CloudSchemaManager cloudSchemaManager = new CloudSchemaManager();
            return cloudSchemaManager.SyncSchemaInfo(authorId, cloudId, collection, forceSync);
        }

        public ErrorInfo DevSyncSchema(int datasourceId, string solrUrl, int authorId)
        {
            CloudSchemaManager cloudSchemaManager = new CloudSchemaManager();
            // Fetches the schema from the given Solr URL instead of from the configured cloud.
            ErrorInfo errorInfo = cloudSchemaManager.FetchSchemaDevMode(authorId, datasourceId, solrUrl);
            // A null result is replaced by a new ErrorInfo, so callers of this method never
            // receive null.
            return errorInfo ?? new ErrorInfo();
        }

        /// <summary>
        /// API Handler for configuring the Index Server
        /// Enables specifying the CI Properties after commcell registration with interrogation parameters
        /// Enables specifying Network Interface Card Info, Disk Mount Paths and Disk Capacity Info for Cluster Index Server
        /// </summary>
        /// <param name="indexServerReq">Input request parameters</param>
        /// <param name="userId">Defines the indexing api user id</param>
        public AppMsg.CloudOperationResp ConfigureClusterIndexServer(AppMsg.IndexServerInfo indexServerReq, int userId, int localeId)
        {
            AppMsg.CloudOperationResp resp = new AppMsg.CloudOperationResp();
            try
            {
                // The whole response comes from CloudUtils. On success the response created above
                // is replaced, and on failure the exception details are written into it.
                resp = new CloudUtils().IndexServerConfigure(userId, indexServerReq);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, "ConfigureClusterIndexServer");
                resp.genericResp.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                resp.genericResp.errorMessage = ex.Message;
            }
            return resp;
        }

        /// <summary>
        /// API handler for Scaling the Index Server Job
        /// </summary>
        /// <param name="indexServerClientName">Cluster Client Name Identifier</param>
        /// <param name="destNodeClientName">Client Name of the Scale target node in the cluster</param>
        public DM2ContentIndexingMsg.ScaleIndexResp ScaleIndexOperation(string indexServerClientName, string destNodeClientName, int userId, int localeId)
        {
            // Used as the source tag for every error this method returns.
            string functionName = "ScaleIndexOperation";
            DM2ContentIndexingMsg.ScaleIndexResp resp = new DM2ContentIndexingMsg.ScaleIndexResp();
            ManagedCVAnalyticsOperation scaleOperation = new ManagedCVAnalyticsOperation();
            int errorCode = 0;
            string errMsg = string.Empty;
            try
            {
                // An empty or null cluster name returns an invalid-input error without any client
                // lookup.
                if (string.IsNullOrEmpty(indexServerClientName))
                {
                    resp.err = CommonUtils.AddMsgError(COMMON_ERROR_CODES.INVALID_INPUT, $"Input Index Server client name is empty", functionName);
                }
                else
                {
                    int clusterClientId = 0;

                    //validates the Cluster Client Name
                    bool success = new dmClient().GetClientID(indexServerClientName, ref clusterClientId);
                    if (success && clusterClientId > 0)
                    {
                        int destinationClientId = 0;
                        // The destination node is optional. If it is omitted, destinationClientId
                        // stays 0 and is passed as 0 to the scale job.
                        if (!string.IsNullOrEmpty(destNodeClientName))
                        {
                            new dmClient().GetClientID(destNodeClientName, ref destinationClientId);
                            // A destination name that resolves to id 0 ends the call early with an
                            // error, and no job is started.
                            if (destinationClientId == 0)
                            {
                                resp.err = CommonUtils.AddMsgError(12742, $"Invalid destination client display name [{destNodeClientName}]", functionName);
                                return resp;
                            }
                        }
                        UInt64 scaleJobId = 0;
                        // The job id, error code and error message all come back by reference from
                        // the scale call.
                        scaleOperation.StartIndexAutoscaleJob(clusterClientId, destinationClientId, ref scaleJobId, ref errorCode, ref errMsg);

                        resp.jobId = (long)scaleJobId;
                        // The error is set from whatever the scale call returned, including a zero
                        // code when it reports no error.
                        resp.err = CommonUtils.AddMsgError(errorCode, errMsg, functionName);
                    }
                    else
                    {
                        resp.err = CommonUtils.AddMsgError(12712, $"Invalid Index Server client Name [{indexServerClientName}]", functionName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, "ScaleIndexOperation");
                resp.err = CommonUtils.AddMsgError(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, ex.Message, functionName);
            }

            return resp;
        }

        /// <summary>
        /// Orders job summaries by start time. A lower time sorts first when the direction is
        /// ASCENDING and last for any other direction, and equal times compare as 0 in both
        /// directions.
        /// </summary>
        public class ByJobStartTime : IComparer<JobManagerMsg.JobSummary>
        {
            /// <summary>
            /// Fixed when the comparer is built, so one SortedSet keeps a single order for its
            /// lifetime.
            /// </summary>
            private readonly JobManagerMsg.SortDir sortDirection;

            public ByJobStartTime(JobManagerMsg.SortDir sortDirection)
            {
                this.sortDirection = sortDirection;
            }

            public int Compare(JobManagerMsg.JobSummary x, JobManagerMsg.JobSummary y)
            {
                if (x.jobStartTime < y.jobStartTime)
                {
                    // x starts earlier: -1 puts it first when ascending, and 1 puts it after y
                    // otherwise.
                    return sortDirection == JobManagerMsg.SortDir.ASCENDING ? -1 : 1;
                }

                if (x.jobStartTime == y.jobStartTime)
                {
                    // Equal start times compare as 0, which makes the SortedSet treat the two
                    // summaries as the same entry.
                    return 0;
                }

                //default case return 1 for x > y
                return sortDirection == JobManagerMsg.SortDir.ASCENDING ? 1 : -1;
            }
        }

        /// <summary>
        /// JSON keys read from the Solr facet response. The facet names here (backups,
        /// ApplicationSize, BytesWritten, totalFiles) must match the names written in the query
        /// template, while buckets, numBuckets and val are the structure keys of the facet
        /// response.
        /// </summary>
        struct FacetResponseConstants
        {
            public const string FACETS = "facets";
            public const string BACKUPS = "backups";
            public const string BUCKETS = "buckets";
            public const string NUMBUCKETS = "numBuckets";
            public const string VAL = "val";
            public const string COUNT = "count";
            public const string BYTESWRITTEN = "BytesWritten";
            public const string APPLICATIONSIZE = "ApplicationSize";
            public const string TOTALFILES = "totalFiles";
        }
    }
}
