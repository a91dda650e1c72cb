/*
 * Converts browse requests over mailbox backups into search requests. Only the erase variants and
 * export are supported, each handed to an email-specific operation converter. The filter-building
 * methods consult that converter for folder-as-link handling and data types. Request paths are
 * split into item links, owner addresses and folders. When all paths name a single mailbox GUID,
 * the search is also pinned to that subclient's index, and SharePoint-type mailboxes get a routing
 * key. Where-clause handling rewrites folder paths, attachment flags and GUIDs before they become
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IdaMsg;
using DM2WebLib;
using CvEntitiesMsg;
using DM2WebLib.Utils;
using databrowseMsg;

namespace CVWebService
{
    public class EmailBrowseConverter : BrowseConverter
    {
        protected const char pathDelimiter = '\\';
        /// <summary>
        /// Wildcard suffixes stripped from folder-path filter values, tried in this order.
        /// </summary>
        protected List<string> folderPathRemovePattern = new List<string> { @"\**\*", @"\**\", @"\*" };
        public EmailBrowseConverter(BrowseRequest browseRequest) : base(browseRequest)
        { }

        /// <summary>
        /// Other operation types throw CustomException 1012 instead of returning a converter.
        /// </summary>
        protected override BrowseConverterForOperation CreateOperatorConverter(BrowseRequest browseRequest)
        {
            switch (browseRequest.opType)
            {
                case BrowseOperation.ERASE:
                case BrowseOperation.ERASE_FOR_COPIES:
                case BrowseOperation.ERASE_MAILBOX_ITEM_OP:
                    return new EmailBrowseConverterForErase(browseRequest);

                case BrowseOperation.EXPORT:
                    return new EmailBrowseConverterForExport(browseRequest);
            }

            throw new DM2WebLib.CustomException(1012,
                    string.Format("Current operation type [{0}] if not supported for new way of conversion", browseRequest.opType));
        }

        protected override bool IsEmailType    => true;
        protected override bool IsFileType     => false;

        /// <summary>
        /// Adds a CI server only when the paths name exactly one distinct mailbox GUID, compared
        /// case-insensitively; zero or several GUIDs leave the server list untouched. Any exception
        /// is logged and swallowed, so the search still runs without the server entry.
        /// </summary>
        protected override void SetCIServerInformation()
        {
            try
            {
                var mailboxType = new DM2WebDB.dmClient().GetVirtualExchangeMailBoxType(currentSubclientId);
                var distinctGuids = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                browseRequest.paths?.ForEach(path =>
                {
                    var mailboxGuid = ExchangeUtil.GetMailboxGUIDFromPath(path?.path);
                    if (!string.IsNullOrWhiteSpace(mailboxGuid))
                    {
                        distinctGuids.Add(mailboxGuid);
                    }
                });
                if (distinctGuids.Count == 1)
                {
                    var parentGuid = distinctGuids.First();
                    var ciServer = new DM2ContentIndexingMsg.CIServer()
                    {
                        entityType = EntityType.DM2_SUBCLIENT_TYPE,
                        entityGUID = parentGuid
                    };
                    // The list may still be null at this point, so it is created before appending.
                    searchReq.listOfCIServer = searchReq.listOfCIServer ?? new List<DM2ContentIndexingMsg.CIServer>();
                    searchReq.listOfCIServer.Add(ciServer);
                    // SharePoint-type mailboxes also route the query by the same GUID.
                    if (mailboxType == MailboxType.O365SHAREPOINT)
                    {
                        BrowseConverterUtils.AddSearchParameter(searchReq, "INDEX_ROUTING_KEY", parentGuid);
                    }
                }
            }
            catch (Exception e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("SetCIServerInformation", 1, "Error in setting ciserver information [" + e.Message + "]");
            }
        }
        protected override void SetSearchParameters()
        {
            base.SetSearchParameters();
            BrowseConverterUtils.AddSearchParameter(searchReq, "SHOW_EMAILS_ONLY", "true");
        }
        /// <summary>
        /// True when any non-empty value is given for the parent-GUID filter.
        /// </summary>
        protected bool IsParentGUIDPresent()
        {
            var filters = BrowseConverterUtils.GetFilterValues(browseRequest, FilteredBrowseField.FIELD_BROWSE_PARENT_GUID);
            if (filters == null) return false;
            return filters?.Any(g => !string.IsNullOrEmpty(g)) ?? false;
        }
        /// <summary>
        /// Each path becomes an item link, an owner address, a folder, or nothing; it becomes
        /// nothing when a parent-GUID filter is set and the path is not an item. Folders go in as
        /// links when the operation converter asks for it, so operationBrowseConverter has to exist
        /// by now. Non-empty lists become ANDed LINKS, OWNER and FOLDER filters, added before the
        /// base filters.
        /// </summary>
        protected override void SetAppTypeFilters()
        {
            var links = new List<string>();
            var owners = new List<string>();
            var folders = new List<string>();

            browseRequest.paths?.ForEach(path =>
            {
                if (isPathforEmail(path.path))  //if it is email path
                {
                    links.Add(path.path);
                }
                else                         //else create owners and folders
                {
                    if (!IsParentGUIDPresent())
                    {
                        string strSmtpAddr, strFolder;
                        ExchangeUtil.GetOwnerFolderFromPath(path.path, out strSmtpAddr, out strFolder);

                        // With folder-as-link handling, a path that has a folder part is kept
                        // whole as a link and adds neither an owner nor a folder filter.
                        if (!string.IsNullOrEmpty(strFolder) && this.operationBrowseConverter.HandleFolderPathsAsLinks)
                        {
                            links.Add(path.path);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(strSmtpAddr))
                            {
                                owners.Add(strSmtpAddr);
                            }
                            if (!string.IsNullOrEmpty(strFolder))
                            {
                                folders.Add(strFolder);
                            }
                        }
                    }
                }
            });

            if (links?.Count > 0)
            {
                AddAppTypeFilter("LINKS", links, DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_AND);
            }

            if (owners?.Count > 0)
            {
                AddAppTypeFilter("OWNER", owners, DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_AND);
            }

            if (folders?.Count > 0)
            {
                AddAppTypeFilter("FOLDER", folders, DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_AND);
            }

            base.SetAppTypeFilters();

            // File and unknown item queries exclude AFILEID 0 and add a wildcard AFILEID
            // condition.
            if (currentItemType == itemType.FILE || currentItemType == itemType.UNKNOWN_TYPE)
            {
                AddAppTypeFilter("AFILEID", "0", DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_NOT);
                AddAppTypeFilter("AFILEID", new List<string>() { "*", "*" }, DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_OR, 1);
            }
        }

        /// <summary>
        /// A path counts as an item when it contains the "^|*" marker, or when the text after its
        /// last backslash is exactly 64 characters long. For example, \box\Inbox ends in "Inbox",
        /// five characters, so it is not an item. A path with no backslash is never an item.
        /// </summary>
        private bool isPathforEmail(string strPath)
        {
            var retvalue = false;
            int index; ;

            index = strPath.IndexOf("^|*");
            if (index != -1)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("EmailBrowseConverter:isPathForEmail", 4, "This is an email path " + strPath);

                retvalue = true;
            }
            else
            {
                index = strPath.LastIndexOf(pathDelimiter);
                if (index != -1)
                {
                    //Mail name is alwayws fixed size of totally 64 bytes
                    var sampleemail = strPath.Substring(index + 1);
                    if (sampleemail.Length == 64)
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("EmailBrowseConverter:isPathForEmail", 4, "This is an email path " + strPath + ", Name " + sampleemail);

                        retvalue = true;
                    }
                    else
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("EmailBrowseConverter:isPathForEmail", 4, "This is NOT an email path " + strPath + ", Name " + sampleemail);

                        retvalue = false;
                    }
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("EmailBrowseConverter:isPathForEmail", 4, "This is not an email path" + strPath, strPath);

                    retvalue = false;
                }
            }
            return retvalue;
        }

        /// <summary>
        /// Email items use data type "2" for file queries.
        /// </summary>
        protected override List<string> GetFileDataTypes()
        {
            return new List<string>() { "2" };
        }

        /// <summary>
        /// The operation converter's list wins: export gives ["2"] and erase on a volume gives
        /// ["2","4","5"], each ANDed as DATA_TYPE with the base logic skipped. A null or empty list
        /// falls back to the base.
        /// </summary>
        protected override void SetDataTypeFilters()
        {
            var dataTypes = this.operationBrowseConverter.GetDataTypes(this.currentItemType);
            if (dataTypes?.Count > 0)
            {
                AddAppTypeFilter("DATA_TYPE", dataTypes, DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_AND);
                return;
            }

            base.SetDataTypeFilters();
        }

        /// <summary>
        /// Folder path, attached, has-attachment and parent or folder GUID fields with at least one
        /// value get special handling; anything else goes to the base.
        /// </summary>
        protected override void ProcessWhereClause(Criteria criteria)
        {
            var specialFilter = false;
            if (criteria?.criteria.values?.Count > 0)
            {
                var field = criteria.criteria.field;
                switch (field)
                {
                    case FilteredBrowseField.FIELD_BROWSE_FOLDER_PATH:
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("EmailBrowseConverter:ProcessWhereClause", 10, "Before handling folder path " + string.Join(",", criteria.criteria.values));
                        // Values are rewritten in place in the criteria before the filter is built
                        // from it.
                        HandleFolderPath(criteria.criteria.values);
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("EmailBrowseConverter:ProcessWhereClause", 10, "After handling folder path " + string.Join(",", criteria.criteria.values));
                        AddAppTypeFilter(criteria.criteria);
                        specialFilter = true;
                        break;
                    case FilteredBrowseField.FIELD_BROWSE_ATTACHED:
                        var values = new List<string>();
                        var booleanOperator = DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_OR;
                        // Only the first value is read: "1" becomes a NOT filter over "0" and "2",
                        // and any other value is passed on with OR.
                        if (criteria.criteria.values[0] == "1")
                        {
                            booleanOperator = DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_NOT;
                            values.Add("0");
                            values.Add("2");
                        }
                        else
                        {
                            values.Add(criteria.criteria.values[0]);
                        }

                        AddAppTypeFilter(criteria.criteria.field, values, booleanOperator);
                        specialFilter = true;
                        break;
                    case FilteredBrowseField.FIELD_BROWSE_HAS_ATTACHMENT:
                        // The base filter is built first; EXISTS then adds a "*" value as well.
                        base.ProcessWhereClause(criteria);
                        if (criteria.criteria.dataOperator == DataOperator.EXISTS)
                        {
                            AddAppTypeFilter(criteria.criteria.field, "*", DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_OR);
                        }
                        specialFilter = true;
                        break;
                    case FilteredBrowseField.FIELD_BROWSE_PARENT_GUID:
                    case FilteredBrowseField.FIELD_BROWSE_FOLDER_GUID:
                        var gUIDs = criteria.criteria.values;

                        // In cloud mode the criteria's own GUID list is decorated in place before
                        // being ANDed.
                        if (IsCloudMode)
                        {
                            DecorateGUIDs(gUIDs);
                        }
                        AddAppTypeFilter(criteria.criteria.field, gUIDs, DM2ContentIndexingMsg.IRBooleanOperator.ENUM_IRBO_AND);
                        specialFilter = true;
                        break;
                }
            }

            if (!specialFilter)
            {
                base.ProcessWhereClause(criteria);
            }
        }

        /// <summary>
        /// Acts only for SharePoint-type mailboxes with at least one path, and uses the mailbox
        /// GUID from the first path alone. Each GUID without "!", other than the fixed value below,
        /// gets the lowercased mailbox GUID and "!" prefixed; for example, mailbox "AB12" and GUID
        /// "x9" give "ab12!x9". GUIDs already holding "!" are left alone, so a second pass changes
        /// nothing. It throws if a GUID needs a prefix but no mailbox GUID is found.
        /// </summary>
        protected void DecorateGUIDs(List<string> guids)
        {
            //Virtual SharePoint Subclient
            var mailboxType = new DM2WebDB.dmClient().GetVirtualExchangeMailBoxType(currentSubclientId);

            if (mailboxType == MailboxType.O365SHAREPOINT)
            {
                if (browseRequest?.paths?.Count > 0)
                {
                    var mailboxGuid = ExchangeUtil.GetMailboxGUIDFromPath(browseRequest.paths[0].path);
                    for (int i = 0; i < guids.Count; i++)
                    {
                        if (!guids[i].Contains("!")
                        && guids[i] != "00000000000000000000000000000001")
                        {
                            if (string.IsNullOrEmpty(mailboxGuid))
                            {
                                throw new Exception("Failed to find mailbox GUID from source for deocrating the parent GUID");
                            }

                            guids[i] = mailboxGuid.ToLower() + "!" + guids[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pattern removes at most its first occurrence, in list order. For example,
        /// "Inbox\**\*" loses "\**\*" and becomes "Inbox"; trying "\*" first would instead leave
        /// "Inbox*\*".
        /// </summary>
        protected void HandleFolderPath(List<string> values)
        {
            for (int i = 0; i < values.Count; i++)
            {
                var value = values[i];
                folderPathRemovePattern.ForEach(pattern =>
                {
                    var idx = value.IndexOf(pattern);
                    if (idx != -1)
                    {
                        value = value.Remove(idx, pattern.Length);
                    }
                });
                values[i] = value;
            }
        }
    }
}
