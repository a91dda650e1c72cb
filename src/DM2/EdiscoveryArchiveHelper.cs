/*
 * Creates and updates the archiving backup set, its archive subclients and its default subclient
 * through CVClient and CVSubclient calls. Each request is built from an EdiscoveryArchiveReq and
 * from datasource properties read through DatasourceHandler: the source subclient id, include
 * directories and, for NAS clients, stored credentials. checkForArchiveBackupset returns the
 * backup set id, or 0 if none is found, and the subclient methods and setDefaultSubclientProp take
 * that id as their backupsetId argument. checkifArchivingRuleExists compares a name and a query
 * against existing archiving subclients. A second namespace holds static helpers that forward
 * browse, search and delete calls, and a factory that picks a browse converter by application id.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using DM2WebLib;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.Ediscovery;

using DM2WebDB;
using DM2WebLib.Utils;
using System.Web;
using Newtonsoft.Json;
using System.Linq.Expressions;
using CvEntitiesMsg;
using AppMsg;
using System.Security.Principal;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Services;
using System.Security.Cryptography.X509Certificates;
using XmlManagedMsg;

using GALLANIX.WebServer.Handlers.DM2;


namespace GALLANIX.WebServer.Handlers.DM2
{
    /// <summary>
    /// Handler-based helper, so Logger, ProcessMessage, GetService and the web session user and
    /// locale all come from CVWebHandlerBase; every method builds a fresh request object, and the
    /// only instance state is the session service resolved in the constructor.
    /// </summary>
    class EdiscoveryArchiveHelper : CVWebHandlerBase
    {
        /// <summary>
        /// Name of the default archiving subclient; checkifArchivingRuleExists never reports this
        /// subclient as a query match, even when its rule text is equal to the query.
        /// </summary>
        public static string ActivateArchivngDefaultSubclient = "ActivateArchive";
        /// <summary>
        /// Backup set name given to a backup set when it is created and searched for by
        /// checkForArchiveBackupset, so the two must stay equal for the lookup to find sets this
        /// class creates.
        /// </summary>
        public static string ActivateArchivingBakupSet = "ActivateArchiveSet";
        /// <summary>
        /// Resolved once per instance and used by createArchiveSubclient; the two update methods
        /// resolve their own copy instead of using this field.
        /// </summary>
        private IWebSessionInfoService webSessionInfo;

        public EdiscoveryArchiveHelper()
        {
            this.webSessionInfo = this.GetService<IWebSessionInfoService>();
        }
        /// <summary>
        /// Creates the archiving backup set for request.clientId and returns the raw
        /// GenericResponse; a nonzero errorCode in the first response element is raised as a
        /// HandlerException carrying that code, string and entity, and any other failure is wrapped
        /// as an InternalServerError.
        /// </summary>
        public GenericResponse createArchiveBackupSet(EdiscoveryArchiveReq request)
        {
          
            CreateBackupSetRequest createBackupsetRequest = getArchiveBaskupSetRequestObject(request);
            GenericResponse createBackupSetWS = null;
            try
            {
                // Indexing setup for the request runs before the backup set message is sent; if it
                // throws, no backup set request is sent and the exception is wrapped by the catch
                // below.
                new CVClient().ProcessEntityForIndexingSetup(request);
                createBackupSetWS = this.ProcessMessage<GenericResponse>(createBackupsetRequest);

                // A null response or null list counts as success here (errorCode falls back to 0),
                // so the method returns normally with whatever came back.
                if ((createBackupSetWS?.response?[0]?.errorCode ?? 0) != 0)
                {
                    string errorStr = String.Empty;
                    int errorCode = 0;
                    CvEntitiesMsg.GenericEntity entity = null;

                    if (createBackupSetWS.response?.Count > 0)
                    {
                        errorStr = createBackupSetWS.response[0].errorString;
                        errorCode = createBackupSetWS.response[0].errorCode;
                        if (createBackupSetWS.response[0].entity != null)
                        {
                            entity = createBackupSetWS.response[0].entity;
                        }
                    }
                    else
                    {
                        errorStr = "Create Backupset request processing failed";
                    }

                    // This HandlerException is excluded by the catch filter, so the caller sees
                    // the server's own errorCode and errorString rather than the generic wrapper.
                    throw new HandlerException(HttpStatusCode.InternalServerError, errorCode, errorStr, entity);
                }

                this.Logger.Write(Severity.Info, String.Format("Archive backupset created successfully for client : [{0}].", request.clientId));
            }

            catch (Exception ex) when (!(ex is HandlerException))
            {
                // Only non-HandlerException failures reach here; the message uses the first
                // response's errorString if a response exists, otherwise "Unknown error".
                throw new HandlerException(HttpStatusCode.InternalServerError, (int)Severity.Info,
                                           String.Format("Archive backupset creation failed for client [{0}] ", request.clientId) +
                                           "with error [" + (createBackupSetWS?.response?[0]?.errorString ?? "Unknown error")  + "].", null);
            }

            // The full response is returned, so callers must read the new backup set id from it
            // themselves.
            return createBackupSetWS;
        }

        /// <summary>
        /// Creates a new archive subclient named archiveName under backupsetId with solrQuery as
        /// its ad hoc rule and returns the new subclient id; it returns 0 if the server reports
        /// success but sends no entity.
        /// </summary>
        public Int32 createArchiveSubclient(EdiscoveryArchiveReq request, int backupsetId, string archiveName, String solrQuery)
        {
            CreateSubClientResponse createSubclient = null;
            Int32 archiveSubClientID = 0;
            try
            {
                Int32 userId;
                String userGuid;
                String userName;
                // The logged-in user's id is needed because building the request reads the source
                // subclient's content on that user's behalf.
                webSessionInfo.GetLoggedInUserInfo(out userGuid, out userId, out userName);

                CreateSubClientRequest createSubclientRequest = getArchiveSubClientRequestObject(userId, this.WebSessionLocale.localeId, request,
                   backupsetId, archiveName, solrQuery);
                this.Logger.Write(Severity.Info, String.Format("ActivateArchiving subclient not present. Creating new for client - {0}.", request.clientId));

                // A null response or null response body and a nonzero errorCode are both turned
                // into HandlerExceptions below.
                createSubclient = new CVSubclient().CreateSubclient(createSubclientRequest);
                if ((createSubclient != null) && (createSubclient.response != null))
                {
                    if (createSubclient.response.errorCode == 0)
                    {
                        this.Logger.Write(Severity.Info, String.Format("Archive sucblclient created successfully for client : [{0}].", request.clientId));
                        if (createSubclient.response.entity != null)
                        {
                            // Subclient id stays 0 when entity is null even though errorCode was
                            // 0.
                            archiveSubClientID = createSubclient.response.entity.subclientId;
                        }
                    }
                    else
                    {
                        throw new HandlerException(HttpStatusCode.InternalServerError, (int)Severity.Info,
                                                   String.Format("Archive subclient creation failed for client [{0}] ", request.clientId) +
                                                   "with error [" + (createSubclient?.response?.errorString ?? "Unknown error") + "].", null);
                    }
                }
                else
                {
                    throw new HandlerException(HttpStatusCode.InternalServerError, (int)Severity.Info,
                                                   String.Format("Archive subclient creation failed for client [{0}] ", request.clientId) +
                                                   "with error [" + (createSubclient?.response?.errorString ?? "Unknown error") + "].", null);
                }
            }

            catch (Exception e)
            {
                // This catch also receives the HandlerExceptions thrown above and the BadRequest
                // from request building, and rethrows all of them as InternalServerError with the
                // inner exception's message, so a caller never sees the original status code.
                throw new HandlerException(HttpStatusCode.InternalServerError, (int)Severity.Info,
                                           String.Format("Archive subclient creation failed for client [{0}] ", request.clientId) +
                                           "with error [" + e.Message + "].", null);
            }

            // Reached only on errorCode 0; the value is the created subclient id or 0.
            return archiveSubClientID;
        }

        /// <summary>
        /// Builds the create request for a non-default backup set named by
        /// ActivateArchivingBakupSet on the request's client, application and plan, with archiving
        /// enabled and one initial subclient; NAS clients also get access nodes and, when stored,
        /// datasource credentials.
        /// </summary>
        private CreateBackupSetRequest getArchiveBaskupSetRequestObject(EdiscoveryArchiveReq request)
        {            
            string FUNCTION_NAME = "EdiscoveryArchiveHelper:getArchiveBaskupSetRequestObject";

            CreateBackupSetRequest createBackupsetRequest = new
            CreateBackupSetRequest()
            {
                backupSetInfo = new BackupSetInfo()
                {
                    useContentFromPlan = false,
                    planEntity = new PlanEntity()
                    {
                        planId = request.planId
                    },
                    commonBackupSet = new CommonBackupSetProps()
                    {
                        isArchivingEnabled = true,
                        isDefaultBackupSet = false,
                        isNasTurboBackupSet = request.isNasTurboBackupset
                    },
                    backupSetEntity = new BackupSetEntity()
                    {
                        _type_ = EntityType.BACKUPSET,
                        clientId = request.clientId,
                        backupsetName = ActivateArchivingBakupSet,
                        applicationId = request.applicationId
                    },
                    subClientList = new List<SubClientInfo> 
                    {     
                        new SubClientInfo () 
                        {
                            // The single initial subclient is added with forced archiving,
                            // rule-based archiving enabled, no global filter association and
                            // backup enabled after delay.
                            contentOperationType = ListOperationType.ADD,
                            fsSubClientProp = new FSSubclientProp()
                            {
                                useGlobalFilters = GlobalFilters.USE_NO_ASSOCIATION,
                                forcedArchiving = true,
                                diskCleanupRules = new RulesInformation ()
                                {
                                    enableArchivingWithRules = true
                                }
                            },
                            commonProperties = new SubClientCommonProp ()
                            {
                                enableBackup = true,
                                enableBackupAfterDelay = true
                            }
                        }
                    }
                }
            };
            
                // Taken back out of the built request so the NAS settings below are applied to the
                // subclient that is actually sent.
                SubClientInfo subClientInfo = createBackupsetRequest.backupSetInfo.subClientList[0];

                // Exact, case-sensitive match on "NAS"; any other osName skips access nodes and
                // credentials entirely.
                if(request.osName == "NAS")
                {
                    subClientInfo.fsSubClientProp.backupConfiguration = new BackupConfigurationNodes()
                    {
                        backupDataAccessNodes = request.accessNodes
                    };  
                    if(request.dataSourceId > 0)
                    {
                        DatasourceHandler datasourceHandler = new DatasourceHandler();
                        // Credentials are fetched only when a datasource id is positive, and are
                        // applied only if both username and password are non-empty.
                        Dictionary<string, string> Properties = datasourceHandler.GetDataSourceProperties(request.dataSourceId, new List<string>() { "username", "password" });
                        string username = DatasourceHandler.GetPropertyUtil(Properties, "username");
                        string password = DatasourceHandler.GetPropertyUtil(Properties, "password");
                        if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                        {
                        // The stored password is decrypted through dmConf and sent as its UTF-8
                        // bytes.
                        subClientInfo.impersonateUser = new UserPassword()
                        {
                            userName = username,
                            password = System.Text.Encoding.UTF8.GetBytes(dmConf.GetDecryptedPassword(password))
                        };
                    }
                   }
                    else
                    {
                    // Without a positive dataSourceId the NAS subclient is still built, only
                    // without impersonation credentials.
                    LogUtil.getLogger().DebugLvl(FUNCTION_NAME, 1, "DataSourceId not set in request for client, hence UserCreds not set :", request.clientId);
                     }
                }

                // Logged while only the request has been built; nothing has been sent to the
                // server at this point.
                LogUtil.getLogger().DebugLvl(FUNCTION_NAME, 2, "Archive backupset created successfully for client [{0}] :", request.clientId);
                // The whole request is logged at debug level after passing through
                // XMLEncoder.encodeForLogging.
                LogUtil.getLogger().DebugLvl(FUNCTION_NAME, 1, "create backupset request [{0}]", XMLEncoder.encodeForLogging(createBackupsetRequest));
            
                 return createBackupsetRequest;
        }

        /// <summary>
        /// Builds the create request for an archive subclient that archives from the datasource's
        /// source subclient; it throws BadRequest "Invalid source data" when the datasource has no
        /// usable "subclientid", before any other work is done.
        /// </summary>
        public static CreateSubClientRequest getArchiveSubClientRequestObject(Int32 userId, Int32 localeId, EdiscoveryArchiveReq request,
            Int32 backupsetID, string subclientNm, String solrQuery)
        {

            string FUNCTION_NAME = "EdiscoveryArchiveHelper:getArchiveSubClientRequestObject";
            DatasourceHandler datasourceHandler = new DatasourceHandler();
            Dictionary<string, string> Properties = datasourceHandler.GetDataSourceProperties(request.dataSourceId, new List<string>() { "subclientid", "includedirectoriespath" });
            int numericSubclientVal;
            // Parsing example: property "57" gives 57 and passes; a missing, empty or non-numeric
            // value such as "abc" gives 0, and so does "-3" after the check below, both rejected.
            var subclientId = int.TryParse(DatasourceHandler.GetPropertyUtil(Properties, "subclientid"), out numericSubclientVal) ? numericSubclientVal : 0;
            if (subclientId <= 0)
            {
                throw new HandlerException(HttpStatusCode.BadRequest, (int)Severity.Info, "Invalid source data", null);
            }

            // Content is REPLACEd with the source subclient's content, local content and local
            // archival rules are used, the query goes in adHocRules (empty string when null), the
            // archive is one-time unless continuousArchive is set, and liveCrawlSubClientId links
            // the rule to the source subclient.
            CreateSubClientRequest createSubclientRequest = new CreateSubClientRequest
            {
                subClientProperties = new SubClientInfo
                {   
                     contentOperationType = ListOperationType.REPLACE,
                     useLocalContent = true,
                     useLocalArchivalRules = true,
                     subClientEntity = new SubClientEntity
                    {
                        clientName = request.clientName,
                        _type_ = EntityType.SUBCLIENT,
                        backupsetId = backupsetID,
                        applicationId = request.applicationId,
                        subclientName = subclientNm
                    },
                    fsSubClientProp = new FSSubclientProp()
                    {
                        backupFilesQualifiedForArchive = true,
                        backupRetention = false,
                        archiverRetentionMode = ArchiverRetentionMode.BACKUP_AS_LONG_AS_STORED_IN_ADDITIONAL_COPY,
                        extendStoragePolicyRetention = true,
                        archiverRetention = true,
                        forcedArchiving = true,
                        diskCleanupRules = new RulesInformation()
                        {
                            enableArchivingWithRules = true,
                            adHocRules = solrQuery ?? "",
                            adHocOneTimeArchive = !request.continuousArchive,
                            liveCrawlSubClientId = subclientId,
                            afterArchivingRule = AfterArchivingRule.DELETE_WITH_DATA_AVAILABLE_FOR_PARTIAL,
                            activateURLCriteria = request?.archiveRequest?.activateURLCriteria
                        }
                    },
                    planEntity = new PlanEntity()
                    {
                        _type_ = EntityType.PLAN,
                        planId = request.planId
                    },
                    commonProperties = new SubClientCommonProp()
                    {
                        enableBackup = true,
                        enableBackupAfterDelay = true
                    },
                    content = GetSubclientContent(subclientId, request.applicationId, userId, localeId)
                }  
            };

            // Held in locals so the directory and NAS adjustments below modify the same objects
            // inside the request.
            SubClientInfo subClientInfo = createSubclientRequest.subClientProperties;
            FSSubclientProp fsSubClientProp = subClientInfo.fsSubClientProp;

            var directory = DatasourceHandler.GetPropertyUtil(Properties, "includedirectoriespath");
            if(!string.IsNullOrEmpty(directory))
            {
                // Entries may be separated by commas, line feeds or CRLF pairs; for example
                // "/data/a,/data/b" yields "/data/a" and "/data/b".
                string[] incDirs = directory.Split(new[] { ",", "\n", "\r\n" }, StringSplitOptions.None);
                // Only the first entry decides: if it is neither a Windows path as judged by
                // EdiscoveryHelper.isWindowsPath nor starts with "/", network share auto-mount is
                // enabled; "/data/a" leaves it off.
                if(!EdiscoveryHelper.isWindowsPath(incDirs[0]) && !incDirs[0].StartsWith("/"))
                {
                    fsSubClientProp.enableNetworkShareAutoMount = true;
                }
            }

            // Same NAS handling as the backup set request: access nodes always, credentials only
            // with a positive dataSourceId and both values non-empty.
            if(request.osName == "NAS")
            {
                fsSubClientProp.backupConfiguration = new BackupConfigurationNodes()
                {
                    backupDataAccessNodes = request.accessNodes
                };  
                if(request.dataSourceId > 0)
                {
                    Dictionary<string, string> nasProperties = datasourceHandler.GetDataSourceProperties(request.dataSourceId, new List<string>() { "username", "password" });
                    string username = DatasourceHandler.GetPropertyUtil(nasProperties, "username");
                    String password = DatasourceHandler.GetPropertyUtil(nasProperties, "password");
                    if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
                    {
                        // Encoding to Base64 and decoding again yields the same UTF-8 bytes of the
                        // decrypted password, so the result matches what the backup set request
                        // sends.
                        String passwordBase64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(dmConf.GetDecryptedPassword(password)));
                        subClientInfo.impersonateUser = new UserPassword()
                        {
                            userName = username,
                            password = System.Convert.FromBase64String(passwordBase64)
                        };
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(FUNCTION_NAME, 1, "DataSourceId not set in request for client, hence UserCreds not set :", request.clientId);
                }
            }

            // Like the backup set builder, this logs before anything is sent, and the full request
            // is logged at debug level 10.
            LogUtil.getLogger().DebugLvl(FUNCTION_NAME, 2, "Archive subclient created successfully for client [{0}] :", request.clientId);
            LogUtil.getLogger().DebugLvl(FUNCTION_NAME, 10, "create subclient request [{0}]", XMLEncoder.encodeForLogging(createSubclientRequest));
            
            return createSubclientRequest;
        }

        /// <summary>
        /// Returns the content list of source subclient scId as read through
        /// GetSubclientProperties, falling back to a single root path when no properties come back.
        /// </summary>
        public static List<SubClientContents> GetSubclientContent(Int32 scId, Int32 applicationId, Int32 userId, Int32 localeId)
        {
            string FUNCTION_NAME = "EdiscoveryArchiveHelper:GetSubclientContent";

            List<SubClientContents> subclientContent = new List<SubClientContents>()
                {
                    new SubClientContents() 
                    {
                        // Fallback root: when applicationId is 29 it is "/", for any other id it
                        // is "\".
                        path = (applicationId == 29) ? "/" : "\\"
                    }
                };

            Associations association = new Associations()
            {
                entity = new List<GenericEntity>()
                                      {
                                          new GenericEntity()
                                              {
                                                 subclientId = scId
                                              }
                                      }
            };
            
            // Properties are read as the given user and locale, so what comes back depends on that
            // user's access.
            GetSubClientPropertiesResponse subClientPropResp = new CVSubclient().GetSubclientProperties(association, userId, localeId);

            if (subClientPropResp?.subClientProperties?.Count > 0)
            {
                // Only the first returned subclient's content is used, even if more than one entry
                // comes back.
                subclientContent = subClientPropResp.subClientProperties[0].content;
            }
            else
            {
                LogUtil.getLogger().DebugLvl(FUNCTION_NAME, 1, String.Format("Empty properties list for source subclient id: [{0}]", scId));
            }
            return subclientContent;
        }

        /// <summary>
        /// Returns the backupset id of existing backupset with name "ActivateArchiveSet" using GetBackupsetProperties; 
        /// returns 0 if the backupset is not found.        
        /// </summary>
        /// <returns></returns>
        public Int32 checkForArchiveBackupset(Int32 clientId, Int32 applicationId)
        {
            // Stays 0 unless a backup set with the expected name and a non-null entity is found.
            int backupSetId = 0;
            // Several of these initial values are reassigned below before use; the values in
            // effect when the request is built are the later ones.
            bool hiddenclients = false, includeVMClients = false, hideLaptopAndDummyClients = true,
                    excludeInfrastructureClients = false, getArchiverClients = true;

            OSTypeForTools unixOs = OSTypeForTools.Unix;
            unixOs = OSTypeForTools.Unix;
             
                    // The request therefore goes out with hidden clients, VM clients and
                    // infrastructure exclusion all off, and with laptop and dummy clients not
                    // hidden.
                    hiddenclients = false;
                    includeVMClients = false;
                    excludeInfrastructureClients = false;
                    hideLaptopAndDummyClients = false;

           // CONTENT level and getArchiverClients are set for the listing request built below.
           ListPropertyLevels listProp = ListPropertyLevels.CONTENT;
           getArchiverClients = true;
            
            GetBackupsetPropertiesRequest getBackupsetPropertiesRequest = new GetBackupsetPropertiesRequest
            {
                extendedFilter = new ExtendedClientFilter
                {
                    excludeInfrastructureClients = excludeInfrastructureClients,
                    includeVMClients = includeVMClients,
                    hiddenclients = hiddenclients,
                    fsType = unixOs,
                    propertiesFilter = new ClientPropertiesFilter
                    {
                        hideLaptopAndDummyClients = hideLaptopAndDummyClients
                    }
                },
                filterOptions = new ListOptions
                {
                    propertyLevel = listProp,
                    getArchiverClients = getArchiverClients
                },
                association = new Associations
                {
                    entity = new List<GenericEntity>()
                    {
                        new GenericEntity()
                        {
                            // Scopes the listing to the backup sets of one client and application.
                            clientId = clientId,
                            applicationId = applicationId,
                            _type_ = EntityType.BACKUPSET  ,

                        }
                    }
                }
            };

            // A null response simply yields 0, as does an empty or null backupsetProperties list.
            GetBackupsetPropertiesResponse getBackupSetPropertiesResponse =
               new CVClient().GetBackupsetList(getBackupsetPropertiesRequest);

            if (getBackupSetPropertiesResponse != null)
            {
                if (getBackupSetPropertiesResponse.backupsetProperties?.Count > 0)
                {
                   // Find returns the first backup set whose name compares equal to
                   // ActivateArchivingBakupSet, so if two match, the earlier one in the list wins.
                   var backupset = getBackupSetPropertiesResponse.backupsetProperties.Find(x => x.backupSetEntity.backupsetName.CompareTo(ActivateArchivingBakupSet) == 0);

                    if (backupset != null)
                    {
                        var backupsetEntity = backupset.backupSetEntity;

                        if (backupsetEntity != null)
                        {
                            backupSetId = backupsetEntity.backupsetId;
                        }
                    }
                }
             }            
        
        // Callers treat 0 as "no archive backup set"; example: sets named "defaultBackupSet" and
        // "ActivateArchiveSet" with id 12 return 12.
        return backupSetId;
        }

        /// <summary>
        /// Updates an existing archive subclient's rule, plan and content from the datasource's
        /// source subclient and returns true only when the server answers errorCode 0; every
        /// exception, including the BadRequest for an invalid source subclient, is logged and
        /// reported as false.
        /// </summary>
        public bool updateSubClientProperties(int backupsetID, int subClientID, EdiscoveryArchiveReq request, string solrQuery)
        {
            bool isSuccess = false;

            UpdateSubClientPropertiesResponse updateSubClientPropertiesResponse = null;

            // A local copy of the session service hides the field for the rest of this method.
            IWebSessionInfoService webSessionInfo = this.GetService<IWebSessionInfoService>();
            string userGuid;
            int userId;
            string userName;
            webSessionInfo.GetLoggedInUserInfo(out userGuid, out userId, out userName);

            try
            {
                int numericSubclientVal;
                // The same rule as request building: a missing or non-numeric "subclientid"
                // becomes 0 and is rejected.
                var subclientId = int.TryParse(getSourceSubclientIdForDS(request.dataSourceId), out numericSubclientVal) ? numericSubclientVal : 0;
                if (subclientId <= 0)
                {
                    throw new HandlerException(HttpStatusCode.BadRequest, (int)Severity.Info, "Invalid source data", null);
                }

                // Content is ADDed, not replaced, taken from the source subclient, and the
                // association targets subClientID so the server updates that subclient.
                UpdateSubClientPropertiesRequest updateSubClientPropertiesRequest
                    = new UpdateSubClientPropertiesRequest()
                    {
                        subClientProperties = new SubClientInfo()
                        {
                            subClientEntity = new SubClientEntity()
                            {
                                clientName = request.clientName,
                                _type_ = EntityType.SUBCLIENT,
                                backupsetId = backupsetID,
                                applicationId = request.applicationId,
                                subclientId = subClientID
                            },
                            fsSubClientProp = new FSSubclientProp() {
                                diskCleanupRules = new RulesInformation() {
                                    enableArchivingWithRules = true,
                                    adHocRules = solrQuery ?? "",
                                    liveCrawlSubClientId = subclientId,
                                    activateURLCriteria= request?.archiveRequest?.activateURLCriteria
                            },

                            },
                            planEntity = new PlanEntity()
                            {
                                _type_ = EntityType.PLAN,
                                planId = request.planId
                            },
                            content = GetSubclientContent(subclientId, request.applicationId, userId, this.WebSessionLocale.localeId),
                            fsContentOperationType = ListOperationType.ADD
                        },                  
                        association = new Associations()
                        {
                            entity = new List<GenericEntity>()
                                                  {
                                                      new GenericEntity()
                                                          {
                                                              _type_ = EntityType.SUBCLIENT,
                                                              subclientId = subClientID
                                                          }
                                                  }
                        },
                    };
                    // The response is kept, not checked here; the success test after the catch
                    // decides the return value.
                    updateSubClientPropertiesResponse =
                    new CVSubclient().SetSubclientProperties(updateSubClientPropertiesRequest, userId, 
                    (Int32)webSessionInfo.LocaleId);

                LogUtil.getLogger().DebugLvl("updateSubClientProperties", 2, "update subclient request [{0}]", 
                    XMLEncoder.encodeForLogging(updateSubClientPropertiesRequest));
            }
            catch (Exception)
            {
                // Once control reaches this catch the response is still null, so the check below
                // returns false.
                isSuccess = false;
                this.Logger.Write(Severity.Error, "Error while updating subclient property for adhok rules]");
            }

            // A null response or null list makes the comparison null == 0, which is false; only an
            // explicit errorCode of 0 in the first element sets true.
            if (updateSubClientPropertiesResponse?.response?[0]?.errorCode == 0)
            {
                isSuccess = true;
            }            

            return isSuccess;

        }

        /// <summary>
        /// Looks in subClientInfoLst for a subclient named archiveName or one whose ad hoc rule
        /// equals solrQuery, and returns a response whose errorCode is 0 in every case; callers
        /// tell the outcomes apart by errLogMessage and by whether subClientInfo is set.
        /// </summary>
        public DM2ContentIndexingMsg.ArchivingSubclientInfoResp checkifArchivingRuleExists(List<ArchivingSubclientInfo> subClientInfoLst, Int32 clientId, string archiveName, String solrQuery)
        {
            SubClientEntity sce = null;
            var archivingSubClientInfoResp = new DM2ContentIndexingMsg.ArchivingSubclientInfoResp();
            archivingSubClientInfoResp.error = new DM2ContentIndexingMsg.Error();
            ArchivingSubclientInfo archivingInfoSubclient = null;
            // With a null or empty list or an empty query, no entry is examined and the not-found
            // result below is returned.
            if (subClientInfoLst != null && subClientInfoLst.Count > 0 && !string.IsNullOrEmpty(solrQuery))
            {
                foreach (ArchivingSubclientInfo archivingInfo in subClientInfoLst)
                {
                    // Each entry is first checked for a name match; a match stops the loop, so a
                    // later entry's query match is never considered.
                    if(archivingInfo.subClientEntity.subclientName.Equals(archiveName))
                    {
                        sce = new SubClientEntity();
                        sce.subclientId = archivingInfo.subClientEntity?.subclientId ?? 0;
                        sce.subclientName = archivingInfo.subClientEntity?.subclientName;
                        archivingInfoSubclient = new ArchivingSubclientInfo();
                        archivingInfoSubclient.subClientEntity = sce;
                        archivingSubClientInfoResp.subClientInfo = archivingInfoSubclient;
                        archivingSubClientInfoResp.error.errorCode = 0;
                        archivingSubClientInfoResp.error.errLogMessage = "SubcientNamePresent";
                        this.Logger.Write(Severity.Info, string.Format("Archiving subclient exists for client - {0}, and subcbclient - {1} . ", clientId, sce.subclientId));
                        break;
                    }

                    string adHocRuleProp = archivingInfo.adHocRuleProp;
                    // A query match needs equal length and an ordinal, case-sensitive equality,
                    // and is skipped for the default archiving subclient; example: stored "a:1"
                    // against query "A:1" does not match.
                    if (adHocRuleProp.Length==solrQuery.Length && archivingInfo.subClientEntity.subclientName != ActivateArchivngDefaultSubclient && string.Compare(adHocRuleProp, solrQuery, StringComparison.Ordinal) == 0)
                    {
                        sce = new SubClientEntity();
                        sce.subclientId = archivingInfo.subClientEntity?.subclientId ?? 0;
                        sce.subclientName = archivingInfo.subClientEntity?.subclientName;
                        archivingInfoSubclient = new ArchivingSubclientInfo();
                        archivingInfoSubclient.subClientEntity = sce;
                        archivingSubClientInfoResp.subClientInfo = archivingInfoSubclient;
                        archivingSubClientInfoResp.error.errorCode = 0;
                        archivingSubClientInfoResp.error.errLogMessage = "SubcientRulePresent";
                        this.Logger.Write(Severity.Info, string.Format("Archiving rule exists for client - {0}, and subcbclient - {1} . ", clientId, sce.subclientId));
                        break;
                    }
                }
            }

            // sce is set only on a match, so null here means neither the name nor the query
            // matched.
            if (sce == null)
            {
                this.Logger.Write(Severity.Info, string.Format("Selected rule does not exists for client - {0}", clientId));
                archivingSubClientInfoResp.error.errorCode = 0;
                archivingSubClientInfoResp.error.errLogMessage = "Selected rule does not exists for client";
            }

            return archivingSubClientInfoResp;
        }

        /// <summary>
        /// Turns off backup on the backup set's default subclient and sets its one-time flag from
        /// continuousArchive; failures, including a missing default subclient, are only logged and
        /// never thrown.
        /// </summary>
        public void setDefaultSubclientProp(int backupSetId, EdiscoveryArchiveReq request)
        {
            try
            {
                DM2WebDB.dmClient db = new DM2WebDB.dmClient();
                // Id comes from the database; 0 or less is treated as no default subclient.
                int defaultSubclientId = db.GetDefaultSubclient(backupSetId);

                if (defaultSubclientId > 0)
                {
                    // Only the one-time flag and enableBackup are sent for the default subclient
                    // found above.
                    UpdateSubClientPropertiesRequest updateSubClientPropertiesRequest
                         = new UpdateSubClientPropertiesRequest()
                         {
                             subClientProperties = new SubClientInfo()
                             {
                                 subClientEntity = new SubClientEntity()
                                 {
                                     clientName = request.clientName,
                                     _type_ = EntityType.SUBCLIENT,
                                     backupsetId = backupSetId,
                                     applicationId = request.applicationId,
                                     subclientId = defaultSubclientId
                                 },
                                 fsSubClientProp = new FSSubclientProp()
                                 {  
                                    diskCleanupRules = new RulesInformation()
                                    {
                                        adHocOneTimeArchive = !request.continuousArchive
                                    }
                                 },
                                 commonProperties = new SubClientCommonProp()
                                 {
                                     enableBackup = false,
                                 }
                             },

                             association = new Associations()
                             {
                                 entity = new List<GenericEntity>()
                                                      {
                                                          new GenericEntity()
                                                              {
                                                                  _type_ = EntityType.SUBCLIENT,
                                                                  subclientId = defaultSubclientId
                                                              }
                                                      }
                             },
                         };
                        // Sent as the web session's user and locale; the response is only logged,
                        // not checked for an error code.
                        UpdateSubClientPropertiesResponse updateSubClientPropertiesResponse =
                        new CVSubclient().SetSubclientProperties(updateSubClientPropertiesRequest, this.WebSessionUser.userId, this.WebSessionLocale.localeId);

                        this.Logger.Write(Severity.Info, String.Format("Update default subclient [{0}], response: [{1}]", defaultSubclientId, XMLEncoder.encodeForLogging(updateSubClientPropertiesResponse)));
                }
                else
                {
                    this.Logger.Write(Severity.Error, String.Format("Unable to get default subclient for this backup set: [{0}]", backupSetId));
                }
            }
            catch(Exception ex)
            {
                // Any exception here, from the database lookup or the update call, is logged and
                // swallowed.
                this.Logger.Write(Severity.Error, ex);
            }
        }

        /// <summary>
        /// Reads the datasource's "subclientid" property as a string, which may be null or
        /// non-numeric; callers parse it and treat failure as 0.
        /// </summary>
        public string getSourceSubclientIdForDS(int dataSourceId)

        {
            string sourceSubclientId = null;
            DatasourceHandler datasourceHandler = new DatasourceHandler(); 
            sourceSubclientId = datasourceHandler.GetDataSourceProperty(dataSourceId, "subclientid");          
            this.Logger.Write(Severity.Verbose, String.Format("Source SubclientID for datasource [{0}] is [{1}]", dataSourceId, sourceSubclientId));
            return sourceSubclientId;
        }

        /// <summary>
        /// Replaces only the ad hoc rule, its URL criteria and rule-based archiving on an existing
        /// subclient, leaving plan, content and source link untouched, and returns true only for
        /// errorCode 0 in the first response element.
        /// </summary>
        public bool updateArchiveSubClientProperties(int backupsetID, int subClientID, EdiscoveryArchiveReq request, string solrQuery)
        {
            UpdateSubClientPropertiesRequest updateSubClientPropertiesRequest = null;

            UpdateSubClientPropertiesResponse updateSubClientPropertiesResponse = null;
            bool isSuccess = false;
            string userGuid;
            int userId;
            string userName;
            

            try
            {
                // Unlike updateSubClientProperties, no plan, content or liveCrawlSubClientId is
                // sent here.
                updateSubClientPropertiesRequest = new UpdateSubClientPropertiesRequest()
            {
                subClientProperties = new SubClientInfo()
                {
                    subClientEntity = new SubClientEntity()
                    {
                        clientName = request.clientName,
                        _type_ = EntityType.SUBCLIENT,
                        backupsetId = backupsetID,
                        applicationId = request.applicationId,
                        subclientId = subClientID
                    },
                    fsSubClientProp = new FSSubclientProp() {
                        diskCleanupRules = new RulesInformation() {
                            enableArchivingWithRules = true, 
                            adHocRules = solrQuery ?? "",
                            activateURLCriteria = request.archiveRequest.activateURLCriteria
                        }
                             
                    }
                },

                association = new Associations()
                {
                    entity = new List<GenericEntity>()
                    {
                        new GenericEntity()
                        {
                            _type_ = EntityType.SUBCLIENT,
                            subclientId = subClientID
                        }
                    }
                },
            };

                // User info is resolved after the request is built; any exception from here on
                // also ends in a false result.
                var webSessionInfo = this.GetService<IWebSessionInfoService>();

                webSessionInfo.GetLoggedInUserInfo(out userGuid, out userId, out userName);

                updateSubClientPropertiesResponse =
                    new CVSubclient().SetSubclientProperties(updateSubClientPropertiesRequest, userId, (Int32)webSessionInfo.LocaleId);


                LogUtil.getLogger().DebugLvl("updateSubClientProperties", 2, "update subclient request [{0}]", XMLEncoder.encodeForLogging(updateSubClientPropertiesRequest));
            }
            catch (Exception)
            {
                isSuccess = false;
                this.Logger.Write(Severity.Error, "Error while updating subclient property for adhok rules]");
            }            

            // Same success rule as the other update: a null response yields false.
            if (updateSubClientPropertiesResponse?.response?[0]?.errorCode == 0)
            {
                isSuccess = true;
            }

            return isSuccess;

        }
    }
}

namespace CVWebService
{
    /// <summary>
    /// Static bridges from the CVWebService namespace into the DM2 handlers and the native security
    /// checker.
    /// </summary>
    public class BrowseConverterHelper
    {
        /// <summary>
        /// Returns the native checker's canBrowse result for the given user and entity ids.
        /// </summary>
        public static Boolean CanBrowse(UInt32 userId, UInt32 commcellId, UInt32 clientId, UInt32 applicationId, UInt32 instanceId, UInt32 backupsetId, UInt32 subclientid, Boolean endUser)
        {
            // The checker is created per call inside using, so it is disposed as soon as the
            // answer is returned.
            using (EvSecurityMgrCppSharp.EvSecurityCheckCppSharp evChk = new EvSecurityMgrCppSharp.EvSecurityCheckCppSharp(0))
            {
                return evChk.canBrowse(userId, commcellId, clientId, applicationId, instanceId, backupsetId, 0, false, "");
            }
        }

        /// <summary>
        /// Each call constructs a new DM2MessagesHandler and returns its DeleteDocuments result as
        /// is.
        /// </summary>
        public static CVIndexOperationResp DeleteDocuments(CVIndexOperationReq opReq)
        {
            return new GALLANIX.WebServer.Handlers.DM2.DM2MessagesHandler().DeleteDocuments(opReq);
        }


        /// <summary>
        /// Forwards to processSearchRequest on a fresh DM2MessagesHandler.
        /// </summary>
        public static CVSearchResp DoSearch(CVSearchReq searchReq)
        {
            return new GALLANIX.WebServer.Handlers.DM2.DM2MessagesHandler().processSearchRequest(searchReq);
        }
        /// <summary>
        /// Returns the stream produced by PITCompareSearchResults, with outputType passed through.
        /// </summary>
        public static System.IO.Stream PITCompareSearch(PITCompareSearchReq compareReq, int outputType)
        {
            return new GALLANIX.WebServer.Handlers.DM2.DM2MessagesHandler().PITCompareSearchResults(compareReq, outputType);
        }
    }

    /// <summary>
    /// Chooses a browse converter from the browse request's application id.
    /// </summary>
    public class BrowseConverterFactory
    {
        /// <summary>
        /// Returns an EmailBrowseConverter for EXCHANGE_PRIVATE, an AzureADBrowseConverter for
        /// HYBRID_AZURE_AD, and null for anything else.
        /// </summary>
        public static BrowseConverter Create(databrowseMsg.BrowseRequest browseReq)
        {
            BrowseConverter retVal = null;

            try
            {
                // A null request or null entity fails both comparisons, so the result stays null.
                if (browseReq != null && browseReq.entity?.applicationId == (int)ApplicationTypeApiResp.EXCHANGE_PRIVATE)
                {
                    LogUtil.getLogger().DebugLvl("BrowseConverterFactory:Create", 10, "Creating EmailBrowseConverter");
                    retVal = new CVWebService.EmailBrowseConverter(browseReq);
                }
                else if (browseReq != null && browseReq.entity?.applicationId == (int)ApplicationTypeApiResp.HYBRID_AZURE_AD)
                {
                    LogUtil.getLogger().DebugLvl("BrowseConverterFactory:Create", 10, "Creating AzureADBrowseConverter");
                    retVal = new CVWebService.AzureADBrowseConverter(browseReq);
                }
            }
            catch (Exception ex)
            {
                // Constructor failures are logged and swallowed, so callers also get null in that
                // case.
                LogUtil.getLogger().DebugLvl("BrowseConverterFactory:Create", 10, "Failed to create browseconverter [" + ex.Message + "]");
            }
            // Callers must handle null, which means no converter exists for this application or
            // one could not be built.
            return retVal;
        }
    }
}
